namespace c
{
	// エディタの文字列
	internal static class EditorMessages
	{
		public static string GetSelectionBoxClassName() => "selection-box";
		public static string GetMoveNodesUndoName() => "Move Nodes";
		public static string GetResizeNodeUndoName() => "Resize Node";
		public static string GetCreateStateUndoName() => "Create State";
		public static string GetRerouteUndoName() => "Create Reroute";
		public static string GetConnectDataBranchUndoName() => "Connect DataBranch";
		public static string GetDisconnectDataBranchUndoName() => "Disconnect DataBranch";
		public static string GetRerouteDirectionUndoName() => "Change Reroute Direction";
		public static string GetTransitionTimingUndoName() => "Change Transition Timing";
		public static string GetNewStateName() => "New State";
		public static string GetDragHoverClassName() => "drag-hover";
		public static string GetActiveClassName() => "active";
		public static string GetConnectBranchUndoName() => "Connect Branch";
		public static string GetCreateCompositeUndoName() => "Create Composite";
		public static string GetCreateActionUndoName() => "Create Action";
		public static string GetCantLinkNodeMessage() => "Cannot connect: the branch would make a loop.";
		public static string GetMenuSeparator() => "";
		public static string GetRootNodeTitle() => "Root";

		// StateLinkView
		public static string eoa() => "link-view";
		public static string etn() => "state-link-view";
		public static string dxs() => "state-link-view__content";
		public static string eto() => "state-link-view__transition-timing";
		public static string eji() => "state-link-view__label";
		public static string ehh() => "popup-button";
		public static string etp() => "state-link-view__popup-button";
		public static string dxm() => "Settings";
		public static string enz() => "state-link-view--connected";
		public static string eoc() => "state-link-view--dragging";
		public static string etq() => "--state-link-disconnected-color";
		public static string ehd() => "state-link-view__drag-marker";
		public static string ejj() => "--state-link-drag-line-color";
		public static string dpv() => GetMenuSeparator();
		public static string evt() => "Connect StateLink";
		public static string exh() => "Disconnect StateLink";
	}
}

/*
 * Gathers the editor's fixed strings, each returned by a parameterless method. These are undo
 * names, USS class names, custom style property names, menu and node labels, a settings tooltip,
 * and the message shown when a branch would form a loop. The strings can be changed here in one
 * place, provided any USS or lookup that uses the same names changes with them.
 */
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
		public static string GetLinkViewClassName() => "link-view";
		public static string GetStateLinkViewClassName() => "state-link-view";
		public static string GetStateLinkViewContentClassName() => "state-link-view__content";
		public static string GetStateLinkViewTransitionTimingClassName() => "state-link-view__transition-timing";
		public static string GetStateLinkViewLabelClassName() => "state-link-view__label";
		/// <summary>
		/// PopupButton adds this class to every instance in its constructor.
		/// </summary>
		public static string GetPopupButtonClassName() => "popup-button";
		public static string GetStateLinkViewPopupButtonClassName() => "state-link-view__popup-button";
		public static string GetSettingsTooltip() => "Settings";
		public static string GetStateLinkViewConnectedClassName() => "state-link-view--connected";
		public static string GetStateLinkViewDraggingClassName() => "state-link-view--dragging";
		/// <summary>
		/// Names that begin with a double dash are custom USS property names, the form that
		/// CustomStyleProperty lookups use.
		/// </summary>
		public static string GetStateLinkDisconnectedColorPropertyName() => "--state-link-disconnected-color";
		public static string GetStateLinkViewDragMarkerClassName() => "state-link-view__drag-marker";
		public static string GetStateLinkDragLineColorPropertyName() => "--state-link-drag-line-color";
		public static string GetConnectStateLinkUndoName() => "Connect StateLink";
		public static string GetDisconnectStateLinkUndoName() => "Disconnect StateLink";
	}
}

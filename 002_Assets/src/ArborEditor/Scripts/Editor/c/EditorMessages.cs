namespace c
{
	// エディタの文字列
	internal static class EditorMessages
	{
		public static string GetSelectionBoxClassName() => "selection-box";
		public static string GetMoveNodesUndoName() => "Move Nodes";
		public static string GetResizeNodeUndoName() => "Resize Node";
	}
}

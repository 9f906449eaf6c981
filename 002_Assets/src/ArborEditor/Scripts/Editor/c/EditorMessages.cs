namespace c
{
	// エディタの文字列
	internal static class EditorMessages
	{
		public static string GetSelectionBoxClassName() => "selection-box";
	}
}

namespace ArborEditor
{
	public enum MouseWheelMode
	{
		Zoom,
		Scroll,
	}

	// エディタの設定
	public static class ArborSettings
	{
		public static MouseWheelMode mouseWheelMode { get; set; } = MouseWheelMode.Zoom;

		// アクションキーでズームとスクロールを入れ替える
		public static MouseWheelMode GetMouseWheelMode(bool actionKey)
		{
			if (!actionKey) return mouseWheelMode;
			return mouseWheelMode == MouseWheelMode.Zoom ? MouseWheelMode.Scroll : MouseWheelMode.Zoom;
		}
	}
}

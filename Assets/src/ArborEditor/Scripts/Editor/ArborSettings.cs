/*
 * Holds editor preferences as static properties. GetMouseWheelMode swaps the wheel mode while the
 * action key is held, so Zoom becomes Scroll and Scroll becomes Zoom.
 */
namespace ArborEditor
{
	public enum MouseWheelMode
	{
		Zoom,
		Scroll,
	}

	// データスロットの表示位置
	public enum DataSlotShowMode
	{
		Outside,
		Inside,
	}

	// エディタの設定
	public static class ArborSettings
	{
		public static MouseWheelMode mouseWheelMode { get; set; } = MouseWheelMode.Zoom;
		public static DataSlotShowMode dataSlotShowMode { get; set; } = DataSlotShowMode.Outside;

		// アクションキーでズームとスクロールを入れ替える
		public static MouseWheelMode GetMouseWheelMode(bool actionKey)
		{
			if (!actionKey) return mouseWheelMode;
			return mouseWheelMode == MouseWheelMode.Zoom ? MouseWheelMode.Scroll : MouseWheelMode.Zoom;
		}
	}
}

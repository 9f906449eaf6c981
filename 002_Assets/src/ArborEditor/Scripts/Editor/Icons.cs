using UnityEngine;

namespace ArborEditor
{
	// アイコン（空の画像）
	internal static class Icons
	{
		public static readonly Texture stateLinkPopupIcon = new Texture { name = "StateLinkPopup" };
		public static readonly Texture transitionTimingLateUpdateOverwrite = new Texture { name = "LateUpdateOverwrite" };
		public static readonly Texture transitionTimingImmediate = new Texture { name = "Immediate" };
		public static readonly Texture transitionTimingLateUpdateDontOverwrite = new Texture { name = "LateUpdateDontOverwrite" };
		public static readonly Texture transitionTimingNextUpdateOverwrite = new Texture { name = "NextUpdateOverwrite" };
		public static readonly Texture transitionTimingNextUpdateDontOverwrite = new Texture { name = "NextUpdateDontOverwrite" };
	}
}

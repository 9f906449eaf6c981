/*
 * Provides shared named 1 by 1 textures used as icons for the state link popup and for each
 * transition timing option; each is created once when the type initializes.
 */
using UnityEngine;

namespace ArborEditor
{
	// アイコン（空の画像）
	internal static class Icons
	{
		public static readonly Texture stateLinkPopupIcon = new Texture2D(1, 1) { name = "StateLinkPopup" };
		public static readonly Texture transitionTimingLateUpdateOverwrite = new Texture2D(1, 1) { name = "LateUpdateOverwrite" };
		public static readonly Texture transitionTimingImmediate = new Texture2D(1, 1) { name = "Immediate" };
		public static readonly Texture transitionTimingLateUpdateDontOverwrite = new Texture2D(1, 1) { name = "LateUpdateDontOverwrite" };
		public static readonly Texture transitionTimingNextUpdateOverwrite = new Texture2D(1, 1) { name = "NextUpdateOverwrite" };
		public static readonly Texture transitionTimingNextUpdateDontOverwrite = new Texture2D(1, 1) { name = "NextUpdateDontOverwrite" };
	}
}

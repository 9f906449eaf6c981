/*
 * Holds shared menu labels as GUIContent instances created once when the type initializes and
 * reused by every menu that shows them.
 */
using UnityEngine;

namespace ArborEditor
{
	// メニューの項目
	internal static class EditorContents
	{
		public static readonly GUIContent createState = new GUIContent("Create State");
		/// <summary>
		/// Also the list label for nodes that are not states in the link selector window.
		/// </summary>
		public static readonly GUIContent reroute = new GUIContent("Reroute");
		public static readonly GUIContent nodeListSelection = new GUIContent("Select Node");
		public static readonly GUIContent disconnect = new GUIContent("Disconnect");
		public static readonly GUIContent disconnectAll = new GUIContent("Disconnect All");
		public static readonly GUIContent createComposite = new GUIContent("Create Composite");
		public static readonly GUIContent createAction = new GUIContent("Create Action");
	}
}

/*
 * Data for one tree view row: a fixed id and icon, a changeable display name, and virtual members
 * a subclass can override to allow renaming and to release resources.
 */
using System;
using UnityEngine;

namespace ArborEditor.IMGUI.Controls
{
	// ツリービューの項目
	public class TreeViewItem : IDisposable
	{
		public int id { get; }
		public string displayName { get; set; }
		public Texture icon { get; }

		// 名前を変えられるか
		public virtual bool renamable => false;

		public TreeViewItem(int id, string displayName, Texture icon)
		{
			this.id = id;
			this.displayName = displayName;
			this.icon = icon;
		}

		public virtual void Dispose()
		{
		}
	}
}

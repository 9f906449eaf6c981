/*
 * Keeps a list of items shown as fixed 16-unit rows and handles in-place renaming. A double click
 * on a renamable row places a text field over that row, filled with the item's name, and pressing
 * Return removes the field and reports the item and the typed text through onRenameEnded.
 * Replacing the items disposes the old ones first.
 */
using System;
using System.Collections.Generic;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor.IMGUI.Controls
{
	// 項目を1行ずつ並べるツリービュー（ここでは何も描かない）。行のダブルクリックで名前の入力欄を開き、Enter で onRenameEnded を呼ぶ
	public sealed class TreeView : ImmediateModeElement
	{
		private const float kRowHeight = 16f;

		private readonly List<TreeViewItem> m_Items = new List<TreeViewItem>();
		private readonly TextField m_RenameField = new TextField();
		/// <summary>
		/// Item whose name is being edited; set on double click and passed to onRenameEnded when
		/// Return is pressed.
		/// </summary>
		private TreeViewItem m_RenamingItem;

		public IReadOnlyList<TreeViewItem> items => m_Items;

		public event Action<TreeViewItem, string> onRenameEnded;

		public TreeView()
		{
			RegisterCallback<MouseDownEvent>(OnMouseDown);
			m_RenameField.RegisterCallback<KeyDownEvent>(OnRenameKeyDown);
		}

		// 項目を入れ替える。前の項目は破棄する
		public void SetItems(IEnumerable<TreeViewItem> items)
		{
			foreach (var item in m_Items)
			{
				item.Dispose();
			}
			m_Items.Clear();
			m_Items.AddRange(items);
		}

		private void OnMouseDown(MouseDownEvent e)
		{
			// Row index from the vertical click position, e.g. y = 40 gives row 2; the next line
			// rejects single clicks, rows past the last item and items that cannot be renamed.
			var index = (int)(e.localMousePosition.y / kRowHeight);
			if (e.clickCount != 2 || index < 0 || index >= m_Items.Count || !m_Items[index].renamable) return;

			m_RenamingItem = m_Items[index];
			m_RenameField.value = m_RenamingItem.displayName;
			Add(m_RenameField);
			// Spans the full width of the view at the clicked row's height.
			m_RenameField.SetLayout(new Rect(0f, index * kRowHeight, layout.width, kRowHeight));
			e.StopPropagation();
		}

		private void OnRenameKeyDown(KeyDownEvent e)
		{
			// Other keys are left alone so typing edits the text field.
			if (e.keyCode != KeyCode.Return) return;

			m_RenameField.RemoveFromHierarchy();
			onRenameEnded?.Invoke(m_RenamingItem, m_RenameField.value);
			e.StopPropagation();
		}
	}
}

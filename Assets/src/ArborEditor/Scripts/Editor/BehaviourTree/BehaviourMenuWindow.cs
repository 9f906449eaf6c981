/*
 * Lists every non-abstract type derived from a behaviour base type as a clickable label.
 * ShowWindow moves the window to the activator rect, rebuilds the list and shows it. Clicking a
 * label closes the window and then calls onSelect with the given position and type. OnDestroy
 * calls onClose, so it runs whether or not a type was selected.
 */
using System;
using Arbor.BehaviourTree;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor.BehaviourTree
{
	// 振る舞いの型を並べるウィンドウ。選ぶと閉じて位置と型を渡す。閉じると onClose を呼ぶ
	internal abstract class BehaviourMenuWindow : EditorWindow
	{
		private Action m_OnClose;

		protected abstract Type behaviourType { get; }

		public void ShowWindow(Vector2 position, Rect activatorRect, Action<Vector2, Type> onSelect, object userData, Action onClose)
		{
			// Only the position changes; the window keeps its current size.
			this.position = new Rect(activatorRect.position, this.position.size);
			m_OnClose = onClose;
			rootVisualElement.Clear();
			foreach (var type in TypeCache.GetTypesDerivedFrom(behaviourType))
			{
				if (type.IsAbstract) continue;

				var item = new Label(type.Name);
				item.RegisterCallback<MouseDownEvent>(e =>
				{
					Close();
					onSelect(position, type);
				});
				rootVisualElement.Add(item);
			}
			Show();
		}

		private void OnDestroy()
		{
			m_OnClose?.Invoke();
		}
	}

	internal sealed class CompositeBehaviourMenuWindow : BehaviourMenuWindow
	{
		/// <summary>
		/// GetWindow returns the open window of this type, or creates one if none is open.
		/// </summary>
		public static CompositeBehaviourMenuWindow instance => GetWindow<CompositeBehaviourMenuWindow>();

		protected override Type behaviourType => typeof(CompositeBehaviour);
	}

	internal sealed class ActionBehaviourMenuWindow : BehaviourMenuWindow
	{
		public static ActionBehaviourMenuWindow instance => GetWindow<ActionBehaviourMenuWindow>();

		protected override Type behaviourType => typeof(ActionBehaviour);
	}
}

/*
 * Base for manipulators that, while active, listen for scroll events from the enclosing graph view
 * and pass them to OnChangeGraphView. Registered callbacks receive true on activation and false on
 * deactivation.
 */
using System;
using BranchDrag;

namespace ArborEditor.UIElements
{
	// 操作中にグラフビューの変更を受け取る Manipulator
	internal abstract class ActivatableManipulator : ManipulatorBase
	{
		private GraphView m_GraphView;
		private Action<bool> m_OnActiveChanged;

		public void RegisterActiveChangedCallback(Action<bool> callback)
		{
			m_OnActiveChanged += callback;
		}

		protected override void OnActivate()
		{
			// Found once per activation, so deactivation unregisters from the same view.
			m_GraphView = target.GetFirstOfType<GraphView>();
			m_GraphView.RegisterCallback<ChangeGraphScrollEvent>(OnChangeGraphScroll);
			m_OnActiveChanged?.Invoke(true);
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();

			m_GraphView.UnregisterCallback<ChangeGraphScrollEvent>(OnChangeGraphScroll);
			m_OnActiveChanged?.Invoke(false);
		}

		private void OnChangeGraphScroll(ChangeGraphScrollEvent e)
		{
			OnChangeGraphView(e);
		}

		// 操作中にグラフビューが変更された
		protected virtual void OnChangeGraphView(IChangeGraphViewEvent e)
		{
		}
	}
}

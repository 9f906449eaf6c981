/*
 * Defines a marker interface for graph view changes and the scroll event that carries it.
 */
using UnityEngine.UIElements;

namespace ArborEditor.UIElements
{
	public interface IChangeGraphViewEvent
	{
	}

	// グラフビューがスクロールした
	public sealed class ChangeGraphScrollEvent : EventBase<ChangeGraphScrollEvent>, IChangeGraphViewEvent
	{
	}
}

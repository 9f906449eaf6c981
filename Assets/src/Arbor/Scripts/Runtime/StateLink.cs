/*
 * Describes a state transition, and the attributes that fix the timing of a StateLink field. A new
 * link defaults to white and to LateUpdateDontOverwrite timing.
 */
using System;
using UnityEngine;

namespace Arbor
{
	// ステートの遷移先
	public sealed class StateLink
	{
		public string name;
		public int stateID;
		public Color lineColor = new Color(1f, 1f, 1f);
		public TransitionTiming transitionTiming = TransitionTiming.LateUpdateDontOverwrite;
	}

	// 遷移するタイミング
	public enum TransitionTiming
	{
		/// <summary>
		/// The enum's order sets its underlying values, so adding a member in the middle shifts the
		/// values of the members after it.
		/// </summary>
		LateUpdateOverwrite,
		Immediate,
		LateUpdateDontOverwrite,
		NextUpdateOverwrite,
		NextUpdateDontOverwrite,
	}

	// StateLink のフィールドの遷移タイミングを固定する
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class FixedTransitionTiming : Attribute
	{
		public TransitionTiming transitionTiming { get; }

		public FixedTransitionTiming(TransitionTiming transitionTiming)
		{
			this.transitionTiming = transitionTiming;
		}
	}

	// StateLink のフィールドを即時遷移（または LateUpdateOverwrite）に固定する
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class FixedImmediateTransition : Attribute
	{
		public bool immediate { get; }

		public FixedImmediateTransition(bool immediate)
		{
			this.immediate = immediate;
		}
	}
}

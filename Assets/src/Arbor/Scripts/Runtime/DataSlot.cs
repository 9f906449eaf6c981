/*
 * Defines the slots that behaviours use to pass data, and the branch from an output slot to an
 * input slot. An input slot holds at most one branch. Its accepted type comes from
 * connectableType, or from GetConstraint when connectableType is null.
 */
using System;
using UnityEngine;

namespace Arbor
{
	// 振る舞いのデータの入出力スロット
	public abstract class DataSlot
	{
		// グラフ内の矩形（エディタが設定する）
		public Rect position;

		// スロットの型（null: どの型でも）
		public virtual Type connectableType => null;
	}

	// 入力スロット。出力スロットから1本の枝を受ける
	public abstract class InputSlotBase : DataSlot
	{
		public DataBranch branch { get; internal set; }

		// 型のないスロットの型の制約（null: なし）
		public virtual Type GetConstraint()
		{
			return null;
		}

		// type のデータを受け取れるか
		public bool IsConnectable(Type type)
		{
			var slotType = connectableType ?? GetConstraint();
			// With no slot type, any type is accepted, even a null one; otherwise the incoming
			// type must be assignable. Example: InputSlot<Component> accepts Transform but not a
			// null type.
			return slotType == null || type != null && slotType.IsAssignableFrom(type);
		}
	}

	public sealed class InputSlot<T> : InputSlotBase
	{
		public override Type connectableType => typeof(T);
	}

	// どの型でも受ける入力スロット
	public sealed class InputSlotAny : InputSlotBase
	{
		private readonly Type m_Constraint;

		public InputSlotAny(Type constraint = null)
		{
			m_Constraint = constraint;
		}

		public override Type GetConstraint()
		{
			return m_Constraint;
		}
	}

	public sealed class OutputSlot<T> : DataSlot
	{
		public override Type connectableType => typeof(T);
	}

	// 中継ノードのスロット。出力として枝の先になる
	public sealed class RerouteSlot : DataSlot
	{
		public Type type;

		/// <summary>
		/// A null type leaves the reroute slot untyped.
		/// </summary>
		public override Type connectableType => type;
	}

	// 出力スロットから入力スロットへデータを渡す枝
	public sealed class DataBranch
	{
		public int inNodeID { get; internal set; }
		public InputSlotBase inputSlot { get; internal set; }
		public int outNodeID { get; internal set; }
		public DataSlot outputSlot { get; internal set; }

		public bool enabled = true;
		public Bezier2D lineBezier;
	}

	// データの枝を中継するノード
	public sealed class DataBranchRerouteNode : Node
	{
		public readonly RerouteSlot link = new RerouteSlot();

		// 線の向き
		public Vector2 direction = new Vector2(1f, 0f);
	}
}

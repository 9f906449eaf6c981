/*
 * Bit flags that combine, e.g. Top | Left equals 5.
 */
using System;

namespace ArborEditor
{
	// リサイズする辺（角は2辺の組み合わせ）
	[Flags]
	public enum ResizeDirection
	{
		Top = 1,
		Bottom = 2,
		Left = 4,
		Right = 8,
	}
}

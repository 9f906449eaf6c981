/*
 * A visual element that stores the node editor and behaviour object it was built for, and adds no
 * children of its own.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor
{
	// ノードの振る舞いの行
	internal sealed class BehaviourEditor : VisualElement
	{
		public NodeEditor nodeEditor { get; }
		public Object behaviourObj { get; }

		public BehaviourEditor(NodeEditor nodeEditor, Object behaviourObj)
		{
			this.nodeEditor = nodeEditor;
			this.behaviourObj = behaviourObj;
		}
	}
}

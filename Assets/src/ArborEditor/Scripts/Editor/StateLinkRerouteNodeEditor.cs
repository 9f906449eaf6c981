/*
 * Builds a state link reroute node editor whose background image is tinted once, at creation, with
 * the link's line color.
 */
using Arbor;

namespace ArborEditor
{
	// ステートの遷移の中継ノードのエディタ。リンクの色で表示する
	public sealed class StateLinkRerouteNodeEditor : NodeEditor
	{
		public StateLinkRerouteNodeEditor(NodeGraphEditor graphEditor, StateLinkRerouteNode rerouteNode)
			: base(graphEditor, rerouteNode)
		{
			GetNodeElement().style.unityBackgroundImageTintColor = rerouteNode.link.lineColor;
		}
	}
}

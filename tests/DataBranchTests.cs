/*
 * Drives data-branch edits in the state machine window through mouse and key events on A's slot
 * connectors, then checks the branches, bezier lines, popup menus and undo group names that
 * result. The constructor builds the graph (a branch from C into A's int input, plus an int
 * reroute node) and opens the window. Connector finds a connector element, Drag presses it and
 * moves over the graph content, and Drop adds the release. Lines lists the bezier elements in
 * child order, so during a drag the last one is the line that follows the mouse.
 */
using System.Linq;
using Arbor;
using ArborEditor;
using ArborEditor.UIElements;
using BranchDrag;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// A's input slot (graph 6..294, 40..60) is fed by C's int output (340..360); B holds an int output (406..694, 40..60)
// and a string output (60..80); A's constrained slot of no type lies at 60..80. A reroute node of int lies at (400, 300)
public class DataBranchTests : StateMachineWindowTest
{
    class InputBehaviour : StateBehaviour
    {
        public InputSlot<int> input = new InputSlot<int>();
        public InputSlotAny constrained = new InputSlotAny(typeof(Object));
    }

    class OutputBehaviour : StateBehaviour
    {
        public OutputSlot<int> output = new OutputSlot<int>();
        public OutputSlot<string> text = new OutputSlot<string>();
    }

    readonly InputBehaviour m_Input;
    readonly OutputBehaviour m_OutputB;
    /// <summary>
    /// The branch from C's int output into A's input; the tests check that a drag disables it and
    /// that a replacement or a reroute removes it from dataBranches.
    /// </summary>
    readonly DataBranch m_OldBranch;
    readonly DataBranchRerouteNode m_RerouteNode;

    public DataBranchTests()
    {
        // With slots shown outside, A's input line ends at x 6; the Inside test switches this to
        // the node's edge at 0.
        ArborSettings.dataSlotShowMode = DataSlotShowMode.Outside;
        m_Input = m_StateA.AddBehaviour<InputBehaviour>();
        m_OutputB = m_StateB.AddBehaviour<OutputBehaviour>();
        var outputC = m_StateC.AddBehaviour<OutputBehaviour>();
        m_OldBranch = m_StateMachine.ConnectDataBranch(m_StateA.nodeID, m_Input.input, m_StateC.nodeID, outputC.output);
        m_RerouteNode = m_StateMachine.CreateDataBranchRerouteNode(new Vector2(400f, 300f), typeof(int));
        OpenWindow();
    }

    /// <summary>
    /// Skips child 0 of A's behaviour editor, so index 0 is the int input's connector and index 1
    /// the constrained slot's, in the order InputBehaviour declares them.
    /// </summary>
    VisualElement Connector(int index) => m_GraphView.graphEditor.GetNodeEditor(m_StateA).GetNodeElement().Q<BehaviourEditor>()[index + 1];

    BezierElement[] Lines()
    {
        var content = m_GraphView.contentContainer;
        return Enumerable.Range(0, content.childCount).Select(i => content[i]).OfType<BezierElement>().ToArray();
    }

    void Drag(int index, float x, float y)
    {
        // Presses at (10, 10) inside the connector; the move goes to the content container, so x
        // and y are graph coordinates as in the header comment.
        Send<MouseDownEvent>(Connector(index), 10f, 10f);
        Send<MouseMoveEvent>(m_GraphView.contentContainer, x, y);
    }

    void Drop(int index, float x, float y)
    {
        Drag(index, x, y);
        Send<MouseUpEvent>(m_GraphView.contentContainer, x, y);
    }

    [Fact]
    public void DroppingOnAnOutputOfTheTypeReplacesTheSlotsBranch()
    {
        Drag(0, 500f, 50f);
        Assert.False(m_OldBranch.enabled);
        // Over B's int output the old branch is already disabled, and the new line snaps to B's
        // right edge at x 700 instead of the mouse point.
        Assert.Equal(new Vector2(700f, 50f), Lines().Last().points[0]);
        Send<MouseUpEvent>(m_GraphView.contentContainer, 500f, 50f);

        var branch = m_Input.input.branch;
        Assert.Same(m_OutputB.output, branch.outputSlot);
        Assert.Equal(m_StateB.nodeID, branch.outNodeID);
        Assert.True(branch.enabled);
        Assert.Equal(new[] { branch }, m_StateMachine.dataBranches);
        Assert.Equal("Connect DataBranch", Undo.GetCurrentGroupName());
        // The bezier runs from 700 with a control point 50 further right, to A's input at 6 with
        // one 50 further left (-44); only one line remains because the old branch is gone.
        Assert.Equal(new[] { new Vector2(700f, 50f), new Vector2(750f, 50f), new Vector2(-44f, 50f), new Vector2(6f, 50f) }, Lines().Single().points);
    }

    [Fact]
    public void ConnectingASlotThatHasABranchDisconnectsTheOldOne()
    {
        // Connecting through the API, with no drag, also removes C's branch, so A's input ends up
        // with a single branch.
        var branch = m_StateMachine.ConnectDataBranch(m_StateA.nodeID, m_Input.input, m_StateB.nodeID, m_OutputB.output);
        Assert.Equal(new[] { branch }, m_StateMachine.dataBranches);
    }

    [Fact]
    public void AnOutputOfAnotherTypeIsNoDropTarget()
    {
        // y 70 lies on B's string output, which does not fit the int input, so the drop is handled
        // as if on empty graph and the menu opens.
        Drop(0, 500f, 70f);

        Assert.Same(m_OldBranch, m_Input.input.branch);
        Assert.Contains("Reroute", GenericMenu.shownMenu.items.Select(item => item.text));
    }

    [Fact]
    public void TheEmptyGraphMenuReroutesOrDisconnects()
    {
        Drop(0, 500f, 250f);
        Assert.True(m_OldBranch.enabled);
        // The empty string is the separator; the old branch stays enabled while the menu is open.
        Assert.Equal(new[] { "Reroute", "", "Disconnect" }, GenericMenu.shownMenu.items.Select(item => item.text));
        var group = Undo.GetCurrentGroup();
        GenericMenu.shownMenu.Pick("Reroute");

        var rerouteNode = (DataBranchRerouteNode)m_StateMachine.nodes.Last();
        // The drop point (500, 250) gives a 32 x 32 node at (480, 230), and the node takes the
        // slot's int type.
        Assert.Equal(new Rect(480f, 230f, 32f, 32f), rerouteNode.position);
        Assert.Equal(typeof(int), rerouteNode.link.connectableType);
        Assert.Same(rerouteNode.link, m_Input.input.branch.outputSlot);
        Assert.DoesNotContain(m_OldBranch, m_StateMachine.dataBranches);
        // Creating the reroute, connecting it and removing the old branch make up a single undo
        // group.
        Assert.Equal(group + 1, Undo.GetCurrentGroup());

        Drop(0, 600f, 250f);
        GenericMenu.shownMenu.Pick("Disconnect");
        Assert.Null(m_Input.input.branch);
        Assert.Empty(m_StateMachine.dataBranches);

        // Connector 1, the constrained slot of no type, gets only Reroute, and that item has no
        // callback, so it cannot be picked.
        Drop(1, 600f, 250f);
        var reroute = GenericMenu.shownMenu.items.Single();
        Assert.Equal("Reroute", reroute.text);
        Assert.Null(reroute.func);
    }

    [Fact]
    public void EscapeCancelsTheDrag()
    {
        Drag(0, 500f, 50f);
        Connector(0).SendEvent(new KeyDownEvent { keyCode = KeyCode.Escape });

        Assert.Same(m_OldBranch, m_Input.input.branch);
        Assert.True(m_OldBranch.enabled);
        // Single: the drag line is removed again.
        Assert.Single(Lines());
    }

    [Fact]
    public void InsideTheLineEndsAtTheNodesEdge()
    {
        ArborSettings.dataSlotShowMode = DataSlotShowMode.Inside;

        Drag(0, 500f, 50f);
        // Inside mode ends the line at A's left edge, x 0, both while dragging and after the drop.
        Assert.Equal(new Vector2(0f, 50f), Lines().Last().points[3]);
        Send<MouseUpEvent>(m_GraphView.contentContainer, 500f, 50f);
        Assert.Equal(new Vector2(0f, 50f), Lines().Single().points[3]);
    }

    [Fact]
    public void DraggingTheDirectionFieldTurnsTheRerouteNode()
    {
        // (416, 316) lies inside the reroute node at (400, 300), so the drop connects to its link.
        Drop(0, 416f, 316f);
        Assert.Same(m_RerouteNode.link, m_Input.input.branch.outputSlot);
        var field = m_GraphView.graphEditor.GetNodeEditor(m_RerouteNode).GetNodeElement().Q<DirectionField>();

        Send<MouseDownEvent>(field, 8f, 8f);
        Send<MouseMoveEvent>(field, 8f, 16f);
        // Moving from the field's (8, 8) to (8, 16) points the direction straight down.
        AssertNear(new Vector2(0f, 1f), m_RerouteNode.direction);
        Assert.Equal(Color.cyan, field.dragBorderColor.color);
        Assert.Equal("Change Reroute Direction", Undo.GetCurrentGroupName());
        // The line's first control point lies 50 along the new direction from the node's centre
        // (416, 316).
        Assert.Equal(new Vector2(416f, 366f), Lines().Single().points[1]);

        field.SendEvent(new KeyDownEvent { keyCode = KeyCode.Escape });
        // Escape restores the direction held before the drag, (1, 0), and the border colour.
        Assert.Equal(new Vector2(1f, 0f), m_RerouteNode.direction);
        Assert.Equal(field.GetDefaultBorderColor(), field.dragBorderColor.color);
    }
}

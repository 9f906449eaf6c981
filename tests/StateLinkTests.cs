/*
 * Tests the state-link editor UI in the state machine window. They cover how link views and lines
 * are drawn, dragging a link onto a state or reroute node, the menu shown when a link is dropped
 * on empty graph, Escape cancelling a drag, the marker line during a drag, the transition timing
 * menu, and equality of serialized property keys. Each test drives the window with synthetic mouse
 * and key events through the base class's Send helper. It then checks the behaviour's StateLink
 * fields, the current Undo group, and the BezierElement lines among the graph view's content
 * children. Tests that change the graph or a link's fields call OpenWindow again before reading
 * any view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Arbor;
using ArborEditor;
using ArborEditor.UIElements;
using BranchDrag;
using c;
using PropertyCache;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// state A holds a behaviour with three links; a reroute node lies at (400, 300), a data reroute node at (600, 300)
public class StateLinkTests : StateMachineWindowTest
{
    /// <summary>
    /// Three links that differ only by attribute: a plain link, one with a fixed
    /// NextUpdateOverwrite timing, and one fixed as an immediate transition.
    /// </summary>
    class LinkBehaviour : StateBehaviour
    {
        public StateLink next = new StateLink();
        /// <summary>
        /// The attribute pins this link's timing: the first test sets its transitionTiming to
        /// Immediate, yet the view still shows the NextUpdateOverwrite icon.
        /// </summary>
        [FixedTransitionTiming(TransitionTiming.NextUpdateOverwrite)]
        public StateLink fixedTiming = new StateLink();
        /// <summary>
        /// With this attribute the view shows the Immediate icon, and a right-click gives a timing
        /// menu whose items all have no callback.
        /// </summary>
        [FixedImmediateTransition(true)]
        public StateLink immediate = new StateLink();
    }

    readonly LinkBehaviour m_Behaviour;
    /// <summary>
    /// The data branch reroute node is not kept in a field, because tests only reach it by dropping
    /// onto its position.
    /// </summary>
    readonly StateLinkRerouteNode m_RerouteNode;

    public StateLinkTests()
    {
        m_StateA.name = "A";
        m_StateB.name = "B";
        m_StateC.name = "C";
        m_Behaviour = m_StateA.AddBehaviour<LinkBehaviour>();
        // The node's top-left is at (400, 300). A line that ends on it meets its left edge 16
        // below the top, at (400, 316).
        m_RerouteNode = m_StateMachine.CreateStateLinkRerouteNode(new Vector2(400f, 300f), new Color(0f, 1f, 0f));
        m_StateMachine.CreateDataBranchRerouteNode(new Vector2(600f, 300f), typeof(int));
        // The base constructor opened the window before this behaviour and these nodes existed, so
        // it is opened again here.
        OpenWindow();
    }

    /// <summary>
    /// Looks up the node's editor by nodeID and returns the UI element that editor built.
    /// </summary>
    VisualElement NodeElement(Node node) => m_GraphView.graphEditor.GetNodeEditorFromID(node.nodeID).GetNodeElement();

    // the behaviour's row is the last child of A's element: its header, then a view per link (graph y 40, 60, 80)
    StateLinkView View(int index)
    {
        var nodeElement = NodeElement(m_StateA);
        return (StateLinkView)nodeElement[nodeElement.childCount - 1][index + 1];
    }

    IEnumerable<BezierElement> Lines()
    {
        var content = m_GraphView.contentContainer;
        // Only direct children of the content container are counted, so the marker line that sits
        // inside a link view during a drag is not included.
        return Enumerable.Range(0, content.childCount).Select(i => content[i]).OfType<BezierElement>();
    }

    // from the first link to a graph position
    void DragLink(float x, float y)
    {
        // The press at (100, 10) is in the view's own space. The move is in content space, so x
        // and y are graph positions.
        Send<MouseDownEvent>(View(0), 100f, 10f);
        Send<MouseMoveEvent>(m_GraphView.contentContainer, x, y);
    }

    void DropLink(float x, float y)
    {
        // Releasing where the drag ended either connects the link to whatever lies under the
        // pointer or opens the drop menu.
        DragLink(x, y);
        Send<MouseUpEvent>(m_GraphView.contentContainer, x, y);
    }

    /// <summary>
    /// Labels in menu order; items with empty text appear as empty strings.
    /// </summary>
    static string[] Texts(GenericMenu menu) => menu.items.Select(item => item.text).ToArray();

    [Fact]
    public void TheViewShowsTheLinkNameTimingIconAndColour()
    {
        m_Behaviour.next.name = "Go";
        m_Behaviour.next.lineColor = new Color(1f, 0f, 0f, 0.5f);
        m_Behaviour.next.stateID = m_StateB.nodeID;
        m_Behaviour.next.transitionTiming = TransitionTiming.NextUpdateDontOverwrite;
        m_Behaviour.fixedTiming.transitionTiming = TransitionTiming.Immediate;
        // Reopened so the views are built from the fields set above.
        OpenWindow();

        // A named link shows its name, and an unnamed one shows its field name.
        Assert.Equal(new[] { "Go", "fixedTiming", "immediate" }, Enumerable.Range(0, 3).Select(i => View(i).Q<Label>().text));
        Assert.Equal(new[] { Icons.transitionTimingNextUpdateDontOverwrite, Icons.transitionTimingNextUpdateOverwrite, Icons.transitionTimingImmediate },
            Enumerable.Range(0, 3).Select(i => View(i).Q<Image>().image));
        // The view's tint uses the line colour with alpha forced to 1, while the line itself keeps
        // the 0.5 alpha.
        Assert.Equal(new Color(1f, 0f, 0f, 1f), View(0).style.unityBackgroundImageTintColor.value);
        // Only the first link has a target, so exactly one line is drawn.
        Assert.Equal(new Color(1f, 0f, 0f, 0.5f), Assert.Single(Lines()).color);
    }

    [Fact]
    public void DroppingTheLinkOnAStateOrARerouteNodeConnectsItWithALine()
    {
        // (450, 50) lies inside B, which spans 400..700 by 0..100. B carries the hover class only
        // while the drag is over it.
        DragLink(450f, 50f);
        var hover = EditorMessages.GetDragHoverClassName();
        Assert.True(NodeElement(m_StateB).ClassListContains(hover));
        Send<MouseUpEvent>(m_GraphView.contentContainer, 450f, 50f);
        Assert.False(NodeElement(m_StateB).ClassListContains(hover));
        Assert.Equal(m_StateB.nodeID, m_Behaviour.next.stateID);
        Assert.Equal("Connect StateLink", Undo.GetCurrentGroupName());
        var line = Assert.Single(Lines());
        // The line starts at A's right edge (x 300) and ends at B's left edge (x 400). y 50 is the
        // middle of the first view's row, which starts at graph y 40 with the next row at 60.
        AssertNear(new Vector2(300f, 50f), line.points[0]);
        AssertNear(new Vector2(400f, 50f), line.points[3]);

        // (410, 310) falls inside the reroute node at (400, 300), so the link retargets from B to
        // it.
        DropLink(410f, 310f);
        Assert.Equal(m_RerouteNode.nodeID, m_Behaviour.next.stateID);
        AssertNear(new Vector2(400f, 316f), Assert.Single(Lines()).points[3]);

        // the line follows the reroute node when it is dragged
        var rerouteElement = NodeElement(m_RerouteNode);
        // The press at (16, 16) is the node's centre. Releasing at (516, 316) moves that centre
        // from 416 to 516, so the line's end shifts by 100 to (500, 316).
        Send<MouseDownEvent>(rerouteElement, 16f, 16f);
        Send<MouseMoveEvent>(m_GraphView.contentContainer, 516f, 316f);
        Send<MouseUpEvent>(m_GraphView.contentContainer, 516f, 316f);
        AssertNear(new Vector2(500f, 316f), Assert.Single(Lines()).points[3]);
    }

    [Fact]
    public void DroppingTheLinkOnEmptyGraphOffersCreateStateRerouteSelectNodeAndDisconnect()
    {
        // a data reroute node is no target: as on empty graph
        DropLink(610f, 310f);
        // The link has no target here, so the menu has no Disconnect entry, and the drop leaves
        // stateID at 0.
        Assert.Equal(new[] { "Create State", "Reroute", "", "Select Node" }, Texts(GenericMenu.shownMenu));
        Assert.Equal(0, m_Behaviour.next.stateID);

        // (450, 250) lies outside every node.
        DropLink(450f, 250f);
        var menu = GenericMenu.shownMenu;
        Assert.Equal(new[] { "Create State", "Reroute", "", "Select Node" }, Texts(menu));
        menu.Pick("Create State");
        var state = (State)m_StateMachine.nodes.Last();
        // The new state is placed at (442, 238), offset from the drop point, and becomes the
        // link's target.
        AssertNear(new Vector2(442f, 238f), state.position.position);
        Assert.Equal(state.nodeID, m_Behaviour.next.stateID);
        Assert.Single(Lines());

        // Starting a fresh group and recording it lets the check below show that picking Reroute
        // adds exactly one undo group.
        Undo.IncrementCurrentGroup();
        var group = Undo.GetCurrentGroup();
        DropLink(450f, 450f);
        menu = GenericMenu.shownMenu;
        // The link now has a target, so Disconnect is offered after a second empty-text item.
        Assert.Equal(new[] { "Create State", "Reroute", "", "Select Node", "", "Disconnect" }, Texts(menu));
        menu.Pick("Reroute");
        var rerouteNode = (StateLinkRerouteNode)m_StateMachine.nodes.Last();
        // The new reroute node is 32 by 32 and centred on the drop point: 450 - 16 = 434 on both
        // axes.
        Assert.Equal(new Rect(434f, 434f, 32f, 32f), rerouteNode.position);
        Assert.Equal(m_Behaviour.next.lineColor, rerouteNode.link.lineColor);
        Assert.Equal(rerouteNode.nodeID, m_Behaviour.next.stateID);
        Assert.Equal(group + 1, Undo.GetCurrentGroup());

        // (250, 500) is empty graph below C, which ends at y 400.
        DropLink(250f, 500f);
        GenericMenu.shownMenu.Pick("Select Node");
        var items = EditorWindow.GetWindow<StateLinkSelectorWindow>().rootVisualElement;
        var labels = Enumerable.Range(0, items.childCount).Select(i => (Label)items[i]).ToArray();
        // not A, the link's own state, nor the data reroute node, nor the current target
        Assert.Equal(new[] { "B", "C", "Reroute", "New State" }, labels.Select(label => label.text));
        // A mouse down on a label makes that node the link's target, here B.
        labels[0].SendEvent(new MouseDownEvent());
        Assert.Equal(m_StateB.nodeID, m_Behaviour.next.stateID);

        DropLink(250f, 500f);
        GenericMenu.shownMenu.Pick("Disconnect");
        Assert.Equal(0, m_Behaviour.next.stateID);
        Assert.Equal("Disconnect StateLink", Undo.GetCurrentGroupName());
        // Disconnecting clears stateID to 0, and the line is removed with it.
        Assert.Empty(Lines());
    }

    [Fact]
    public void EscapeCancelsTheDrag()
    {
        // The link starts connected to C, so cancelling can be checked against an existing target.
        m_Behaviour.next.stateID = m_StateC.nodeID;
        OpenWindow();

        DragLink(450f, 50f);
        // During the drag there are two lines: the existing line to C and a second line for the
        // drag.
        Assert.Equal(2, Lines().Count());
        m_GraphView.SendEvent(new KeyDownEvent { keyCode = KeyCode.Escape });
        Assert.False(NodeElement(m_StateB).ClassListContains(EditorMessages.GetDragHoverClassName()));
        Send<MouseUpEvent>(m_GraphView.contentContainer, 450f, 50f);
        // After Escape, the release over B changes nothing: the link keeps C and only its old line
        // remains.
        Assert.Equal(m_StateC.nodeID, m_Behaviour.next.stateID);
        Assert.Single(Lines());
    }

    [Fact]
    public void TheDragMarkerLineJoinsTheMarkerToTheNodeEdgeFromTheFirstMove()
    {
        // held on the left of A, the side the drag starts from
        DragLink(-50f, 45f);
        var view = View(0);
        // The view's last child is the drag marker, and the child before it is the line joining
        // the marker to the node.
        var line = (BezierElement)view[view.childCount - 2];
        AssertNear(view[view.childCount - 1].layout.center, line.points[0]);
        // The second point is on A's left edge (A's origin converted into view space), at the
        // marker's height.
        AssertNear(new Vector2(NodeElement(m_StateA).ChangeCoordinatesTo(view, Vector2.zero).x, line.points[0].y), line.points[1]);
        // Releases the mouse so the drag does not stay open after the test.
        Send<MouseUpEvent>(m_GraphView.contentContainer, -50f, 45f);
    }

    [Fact]
    public void ThePopupButtonOrARightClickOpensTheTransitionTimingMenu()
    {
        // A press on the popup button opens the timing menu instead of starting a link drag, so no
        // line appears.
        Send<MouseDownEvent>(View(0).Q<PopupButton>(), 5f, 5f);
        var menu = GenericMenu.shownMenu;
        Assert.Equal(Enum.GetNames(typeof(TransitionTiming)), Texts(menu));
        // Exactly one item is checked: the link's current timing.
        Assert.Equal(new[] { false, false, true, false, false }, menu.items.Select(item => item.on));
        Assert.Empty(Lines());
        menu.Pick("NextUpdateOverwrite");
        Assert.Equal(TransitionTiming.NextUpdateOverwrite, m_Behaviour.next.transitionTiming);
        Assert.Equal("Change Transition Timing", Undo.GetCurrentGroupName());
        // The icon changes as soon as the menu pick is made, without reopening the window.
        Assert.Same(Icons.transitionTimingNextUpdateOverwrite, View(0).Q<Image>().image);

        // A right-button release on the immediate link's view also opens the timing menu.
        Send<MouseUpEvent>(View(2), 100f, 10f, MouseButton.RightMouse);
        menu = GenericMenu.shownMenu;
        // No item has a callback, so this link's timing cannot be changed from the menu.
        Assert.All(menu.items, item => Assert.Null(item.func));
        // the fixed timing, as the icon shows
        Assert.Equal(new[] { false, true, false, false, false }, menu.items.Select(item => item.on));
    }

    [Fact]
    public void PropertyKeysOfTheSameFieldOfTheSameObjectsAreEqual()
    {
        // Builds each key from a new SerializedObject, so equality is checked across separate
        // SerializedObject instances.
        static SerializedPropertyKey Key(StateBehaviour behaviour, string path) => new SerializedPropertyKey(new SerializedObject(behaviour).FindProperty(path));
        IEquatable<SerializedPropertyKey> key = Key(m_Behaviour, "next");
        var other = m_StateB.AddBehaviour<LinkBehaviour>();

        Assert.True(key.Equals(Key(m_Behaviour, "next")));
        Assert.Equal(key.GetHashCode(), Key(m_Behaviour, "next").GetHashCode());
        // A different field path, or the same field on a different behaviour, gives an unequal
        // key.
        Assert.False(key.Equals(Key(m_Behaviour, "immediate")));
        Assert.False(key.Equals(Key(other, "next")));
        // Resolving the key yields a property with the same path it was built from.
        Assert.Equal("next", ((SerializedPropertyKey)key).ResolveProperty().propertyPath);
    }
}

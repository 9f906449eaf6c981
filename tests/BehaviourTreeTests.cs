/*
 * Drives the behaviour tree graph view with mouse and key events sent to its slots and content
 * container, then checks the tree's branches, node priorities, drawn lines, hover and active
 * classes, menus and undo groups. The constructor builds the four-node tree and opens a window,
 * and xUnit runs it again for each test. The stubs' Undo counters, shown menu and open windows are
 * static and outlive a test, so undo groups are compared with their value just before the step.
 * Creating a node takes two picks: an item of the shown GenericMenu, then a label in the behaviour
 * menu window.
 */
using System;
using System.IO;
using System.Linq;
using Arbor;
using Arbor.BehaviourTree;
using ArborEditor;
using ArborEditor.BehaviourTree;
using ArborEditor.UIElements;
using c;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// root (300, 0) → sequencer (300, 200); actions A (0, 400) and B (600, 400) not connected. Nodes are 300 x 100,
// a node's parent slot lies along its top (centre y + 14) and its child slot along its bottom (centre y + 86)
public class BehaviourTreeTests
{
    class TestSequencer : CompositeBehaviour
    {
    }

    class TestWait : ActionBehaviour
    {
    }

    readonly BehaviourTreeInternal m_Tree = new BehaviourTreeInternal();
    readonly CompositeNode m_Composite;
    readonly ActionNode m_ActionA;
    readonly ActionNode m_ActionB;
    GraphView m_GraphView;

    public BehaviourTreeTests()
    {
        m_Tree.rootNode.position = new Rect(300f, 0f, 300f, 100f);
        m_Composite = m_Tree.CreateComposite(new Vector2(300f, 200f), typeof(TestSequencer));
        m_ActionA = m_Tree.CreateAction(new Vector2(0f, 400f), typeof(TestWait));
        m_ActionB = m_Tree.CreateAction(new Vector2(600f, 400f), typeof(TestWait));
        m_Tree.ConnectBranch(m_Tree.rootNode, m_Composite);
        OpenWindow();
    }

    /// <summary>
    /// Tests that change the tree directly after setup call this again, so their drops run against
    /// a view opened on the changed tree.
    /// </summary>
    void OpenWindow()
    {
        m_GraphView = ArborEditorWindow.Open(m_Tree).graphView;
    }

    TreeNodeBaseEditor Editor(Node node) => (TreeNodeBaseEditor)m_GraphView.graphEditor.GetNodeEditor(node);

    VisualElement ParentSlot(Node node) => Editor(node).parentLinkElement;

    VisualElement ChildSlot(Node node) => Editor(node).childLinkElement;

    /// <summary>
    /// Counts every BezierElement child of the content container, so a line still being dragged
    /// counts along with the drawn branches: with one branch, a drag in progress gives 2.
    /// </summary>
    BezierElement[] Lines()
    {
        var content = m_GraphView.contentContainer;
        return Enumerable.Range(0, content.childCount).Select(i => content[i]).OfType<BezierElement>().ToArray();
    }

    /// <summary>
    /// Presses on the slot at (10, 8), then moves over the content container without releasing, so
    /// the drag stays in progress for the hover and Escape checks.
    /// </summary>
    void Drag(VisualElement slot, float x, float y)
    {
        StateMachineWindowTest.Send<MouseDownEvent>(slot, 10f, 8f);
        StateMachineWindowTest.Send<MouseMoveEvent>(m_GraphView.contentContainer, x, y);
    }

    void Drop(VisualElement slot, float x, float y)
    {
        Drag(slot, x, y);
        StateMachineWindowTest.Send<MouseUpEvent>(m_GraphView.contentContainer, x, y);
    }

    /// <summary>
    /// Casts every child of the window's root to Label, which throws if any child is not one; the
    /// first label with the text gets the mouse-down.
    /// </summary>
    static void Pick<T>(string text) where T : EditorWindow, new()
    {
        var items = EditorWindow.GetWindow<T>().rootVisualElement;
        Enumerable.Range(0, items.childCount).Select(i => (Label)items[i]).First(label => label.text == text).SendEvent(new MouseDownEvent());
    }

    /// <summary>
    /// Null when the node has no parent branch, which the disconnect checks rely on.
    /// </summary>
    NodeBranch ParentBranch(Node node) => ((IParentLinkSlotHolder)node).GetParentBranch();

    [Fact]
    public void DroppingASlotOnANodeConnectsThemAndOrdersTheChildren()
    {
        // (450, 250) lies inside the composite, which spans 300–600 by 200–300, so the composite
        // takes the hover class while the drag is held.
        Drag(ParentSlot(m_ActionB), 450f, 250f);
        Assert.True(m_GraphView.graphEditor.GetNodeEditor(m_Composite).GetNodeElement().ClassListContains(EditorMessages.GetDragHoverClassName()));
        StateMachineWindowTest.Send<MouseUpEvent>(m_GraphView.contentContainer, 450f, 250f);
        Assert.Equal(m_Composite.nodeID, ParentBranch(m_ActionB).parentNodeID);

        var group = Undo.GetCurrentGroup();
        // (150, 450) is inside A, which spans 0–300 by 400–500; the connection must add exactly
        // one undo group.
        Drop(ChildSlot(m_Composite), 150f, 450f);
        Assert.Equal(group + 1, Undo.GetCurrentGroup());
        Assert.Equal("Connect Branch", Undo.GetCurrentGroupName());
        // A is connected after B yet gets priority 2, ahead of B's 3; A lies left of B.
        Assert.Equal(new[] { 1, 2, 3 }, new TreeNodeBase[] { m_Composite, m_ActionA, m_ActionB }.Select(node => node.priority));
        Assert.Equal(3, Lines().Length);
        // The new line runs from the composite's child slot (300 + 150, 200 + 86) to A's parent
        // slot (0 + 150, 400 + 14).
        StateMachineWindowTest.AssertNear(new Vector2(450f, 286f), Lines()[2].points[0]);
        StateMachineWindowTest.AssertNear(new Vector2(150f, 414f), Lines()[2].points[3]);

        // the root's child slot and A's parent slot hold one branch each: both give up their old one
        Drop(ChildSlot(m_Tree.rootNode), 150f, 450f);
        Assert.Null(ParentBranch(m_Composite));
        Assert.Equal(m_Tree.rootNode.nodeID, ParentBranch(m_ActionA).parentNodeID);
        Assert.Equal(new[] { ParentBranch(m_ActionB).branchID }, m_Composite.GetChildrenLinkSlot().branchIDs);
        // The composite, now without a parent, and B under it both get priority 0, while A, now
        // the root's child, takes 1.
        Assert.Equal(new[] { 0, 1, 0 }, new TreeNodeBase[] { m_Composite, m_ActionA, m_ActionB }.Select(node => node.priority));
        Assert.Equal(2, Lines().Length);
    }

    [Fact]
    public void ABranchThatWouldCloseALoopIsRefusedWithAnError()
    {
        // The composite sits above lower, so dropping the composite's parent slot on lower at
        // (450, 650) would make the composite its own ancestor.
        var lower = m_Tree.CreateComposite(new Vector2(300f, 600f), typeof(TestSequencer));
        m_Tree.ConnectBranch(m_Composite, lower);
        OpenWindow();
        var error = new StringWriter();
        var standardError = Console.Error;
        // The stub's Debug.LogError writes to standard error, so redirecting it captures the
        // refusal; finally restores it even if the drop throws.
        Console.SetError(error);
        try
        {
            Drop(ParentSlot(m_Composite), 450f, 650f);
        }
        finally
        {
            Console.SetError(standardError);
        }
        Assert.Contains(EditorMessages.GetCantLinkNodeMessage(), error.ToString());
        Assert.Equal(m_Tree.rootNode.nodeID, ParentBranch(m_Composite).parentNodeID);
        Assert.Equal(2, m_Tree.nodeBranchies.count);
    }

    [Fact]
    public void DroppingOnEmptyGraphOffersToCreateANodeOrToDisconnect()
    {
        Drop(ChildSlot(m_Composite), 450f, 700f);
        Assert.Equal(new[] { "Create Composite", "Create Action" }, GenericMenu.shownMenu.items.Select(item => item.text));
        GenericMenu.shownMenu.Pick("Create Action");
        Pick<ActionBehaviourMenuWindow>(nameof(TestWait));
        var action = (ActionNode)m_Tree.nodes.Last();
        // Created from a child slot, the node is centred on the mouse x (450 − 150 = 300), with
        // its top at the mouse y.
        Assert.Equal(new Vector2(300f, 700f), action.position.position);
        Assert.Equal(m_Composite.nodeID, ParentBranch(action).parentNodeID);

        // from a parent slot: only Create Composite, above the mouse; closing the window creates nothing
        Drop(ParentSlot(m_ActionA), 150f, 700f);
        Assert.Equal(new[] { "Create Composite" }, GenericMenu.shownMenu.items.Select(item => item.text));
        GenericMenu.shownMenu.Pick("Create Composite");
        var nodeCount = m_Tree.nodes.Count;
        // The stub's Close runs the window's OnDestroy, so this checks that dismissing the
        // behaviour window without a pick adds no node.
        EditorWindow.GetWindow<CompositeBehaviourMenuWindow>().Close();
        Assert.Equal(nodeCount, m_Tree.nodes.Count);
        Drop(ParentSlot(m_ActionA), 150f, 700f);
        GenericMenu.shownMenu.Pick("Create Composite");
        Pick<CompositeBehaviourMenuWindow>(nameof(TestSequencer));
        var composite = (CompositeNode)m_Tree.nodes.Last();
        // x 0 centres the 300-wide node on the mouse x of 150, and the node sits above the mouse y
        // of 700.
        Assert.Equal(new Vector2(0f, 607f), composite.position.position);
        Assert.Equal(composite.nodeID, ParentBranch(m_ActionA).parentNodeID);

        Drop(ChildSlot(m_Tree.rootNode), 450f, 900f);
        // The empty text is the separator that AddSeparator records.
        Assert.Equal(new[] { "Create Composite", "Create Action", "", "Disconnect" }, GenericMenu.shownMenu.items.Select(item => item.text));
        GenericMenu.shownMenu.Pick("Disconnect");
        Assert.Null(ParentBranch(m_Composite));

        Drop(ChildSlot(m_Composite), 450f, 900f);
        var group = Undo.GetCurrentGroup();
        // At this point the composite's only child is the action created above; once it is
        // removed, the one line left is the new composite's branch to A.
        GenericMenu.shownMenu.Pick("Disconnect All");
        Assert.Equal(group + 1, Undo.GetCurrentGroup());
        Assert.Empty(m_Composite.GetChildrenLinkSlot().branchIDs);
        Assert.Single(Lines());
    }

    [Fact]
    public void AReopenedTreeNoLongerDrawsOnTheOldView()
    {
        var oldView = m_GraphView;
        OpenWindow();
        // The drop goes to the new view, which draws 2 lines; the old view still shows only
        // root→composite.
        Drop(ChildSlot(m_Composite), 150f, 450f);
        Assert.Equal(2, Lines().Length);
        m_GraphView = oldView;
        Assert.Single(Lines());
    }

    [Fact]
    public void EscapeCancelsTheDrag()
    {
        Drag(ChildSlot(m_Composite), 150f, 450f);
        Assert.Equal(2, Lines().Length);
        m_GraphView.SendEvent(new KeyDownEvent { keyCode = KeyCode.Escape });
        Assert.Single(Lines());
        Assert.False(m_GraphView.graphEditor.GetNodeEditor(m_ActionA).GetNodeElement().ClassListContains(EditorMessages.GetDragHoverClassName()));
        // The release lands on A after Escape, yet connects nothing.
        StateMachineWindowTest.Send<MouseUpEvent>(m_GraphView.contentContainer, 150f, 450f);
        Assert.Null(ParentBranch(m_ActionA));
    }

    [Fact]
    public void MovingANodeMovesTheEndsOfItsBranches()
    {
        // Setup leaves one branch, from the root's child slot (450, 0 + 86) to the composite's
        // parent slot (450, 200 + 14).
        var line = Assert.Single(Lines());
        StateMachineWindowTest.AssertNear(new Vector2(450f, 86f), line.points[0]);
        StateMachineWindowTest.AssertNear(new Vector2(450f, 214f), line.points[3]);

        var element = m_GraphView.graphEditor.GetNodeEditor(m_Composite).GetNodeElement();
        // The press at (150, 50) is the middle of the composite, (450, 250) in the graph; moving
        // to (550, 250) shifts it 100 right, so the branch end goes to (550, 214) and the control
        // point above it to (550, 164).
        StateMachineWindowTest.Send<MouseDownEvent>(element, 150f, 50f);
        StateMachineWindowTest.Send<MouseMoveEvent>(m_GraphView.contentContainer, 550f, 250f);
        StateMachineWindowTest.Send<MouseUpEvent>(m_GraphView.contentContainer, 550f, 250f);
        StateMachineWindowTest.AssertNear(new Vector2(550f, 214f), line.points[3]);
        StateMachineWindowTest.AssertNear(new Vector2(550f, 164f), line.points[2]);
    }

    [Fact]
    public void AnActiveBranchShowsItsSlotsActiveAndTheyDoNotDrag()
    {
        ParentBranch(m_Composite).isActive = true;
        Assert.True(ChildSlot(m_Tree.rootNode).ClassListContains(EditorMessages.GetActiveClassName()));
        Assert.True(ParentSlot(m_Composite).ClassListContains(EditorMessages.GetActiveClassName()));
        Assert.False(ParentSlot(m_ActionA).ClassListContains(EditorMessages.GetActiveClassName()));

        // shownMenu is static and may still hold a menu from an earlier test, so the check is that
        // the drop shows no new menu, not that none is shown.
        var menu = GenericMenu.shownMenu;
        Drop(ParentSlot(m_Composite), 450f, 700f);
        Assert.Single(Lines());
        Assert.Same(menu, GenericMenu.shownMenu);
    }
}

// The example plays Unity's part: it drives the task scheduler frame by frame,
// then opens the Arbor editor window on a state machine and sends it the mouse events of a user.
using System;
using System.Linq;
using Arbor;
using Arbor.BehaviourTree;
using Arbor.TaskSystem;
using ArborEditor;
using ArborEditor.IMGUI.Controls;
using ArborEditor.UIElements;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

// a user's behaviour: its StateLink field is a way out of its state
class Patrol : StateBehaviour
{
    public StateLink next = new StateLink();
}

// a user's behaviours with data slots: Sense gives a distance, MoveTo takes it
class Sense : StateBehaviour
{
    public OutputSlot<float> distance = new OutputSlot<float>();
}

class MoveTo : StateBehaviour
{
    public InputSlot<float> distance = new InputSlot<float>();
}

// a user's behaviour tree behaviours
class Sequence : CompositeBehaviour
{
}

class Walk : ActionBehaviour
{
}

class Rest : ActionBehaviour
{
}

static class Program
{
    static void Main()
    {
        TaskScheduler scheduler = TaskScheduler.Get();

        TimerTask shortTimer = TimerTask.Get();
        shortTimer.duration = 0.5f;
        scheduler.Add(shortTimer);

        TimerTask longTimer = TimerTask.Get();
        longTimer.duration = 1f;
        scheduler.Add(longTimer);

        scheduler.Play();

        for (int frame = 1; scheduler.taskStatus != TaskStatus.Complete; frame++)
        {
            Time.deltaTime = 0.25f;
            scheduler.Update();
            Console.WriteLine($"frame {frame}: progress {scheduler.progress:0.00}");
            Console.WriteLine(scheduler.ToString());
        }

        SelectStates();
        ConnectBranches();
        ConnectData();
        RenameGraphs();
    }

    // a state machine whose state holds a sub state machine: the side panel's tree lists both graphs;
    // the sub graph is renamed in the tree (a double click on its row, the new name and Enter), the graph elsewhere
    static void RenameGraphs()
    {
        var stateMachine = new ArborFSMInternal { graphName = "Player" };
        var subStateMachine = stateMachine.CreateState(new Vector2(0f, 0f)).AddBehaviour<SubStateMachine>();
        subStateMachine.subStateMachine.graphName = "Combat";

        var tree = ArborEditorWindow.Open(stateMachine).rootVisualElement.Q<TreeView>();
        Console.WriteLine($"the hierarchy lists {string.Join(", ", tree.items.Select(item => item.displayName))}");

        tree.SendEvent(new MouseDownEvent { mousePosition = tree.LocalToWorld(new Vector2(20f, 24f)), clickCount = 2 });
        var renameField = tree.Q<TextField>();
        renameField.value = "Fight";
        renameField.SendEvent(new KeyDownEvent { keyCode = KeyCode.Return });
        Console.WriteLine($"renamed the second row to Fight: the sub state machine is named {subStateMachine.subStateMachine.graphName}");

        stateMachine.graphName = "Hero";
        Console.WriteLine($"renamed the graph to Hero: the hierarchy lists {string.Join(", ", tree.items.Select(item => item.displayName))}");
    }

    // a state machine of three states: a selection rectangle dragged over two of them,
    // the two dragged by one of them, the third narrowed from its right edge;
    // then Idle's link dragged onto Walk, and dropped on empty graph to create a state there
    static void SelectStates()
    {
        var stateMachine = new ArborFSMInternal();
        string[] names = { "Idle", "Walk", "Run" };
        Vector2[] positions = { new Vector2(50f, 50f), new Vector2(400f, 50f), new Vector2(50f, 300f) };
        for (int i = 0; i < names.Length; i++)
        {
            stateMachine.CreateState(positions[i]).name = names[i];
        }
        var patrol = ((State)stateMachine.nodes[0]).AddBehaviour<Patrol>();

        var graphView = ArborEditorWindow.Open(stateMachine).graphView;
        Send<MouseDownEvent>(graphView, graphView, new Vector2(20f, 20f));
        Send<MouseMoveEvent>(graphView, graphView, new Vector2(450f, 100f));
        Send<MouseUpEvent>(graphView, graphView, new Vector2(450f, 100f));
        Console.WriteLine("dragged a selection rectangle from (20, 20) to (450, 100)");
        PrintStates(stateMachine, graphView);

        var idle = graphView.graphEditor.GetNodeEditorFromID(stateMachine.nodes[0].nodeID).GetNodeElement();
        Send<MouseDownEvent>(idle, graphView, new Vector2(150f, 100f));
        Send<MouseMoveEvent>(idle, graphView, new Vector2(243f, 142f));
        Send<MouseUpEvent>(idle, graphView, new Vector2(243f, 142f));
        Console.WriteLine("dragged Idle by (93, 42): the selected states move with it, snapped to the grid");
        PrintStates(stateMachine, graphView);

        // the right edge's resize handle is the node element's fourth child
        var runRightEdge = graphView.graphEditor.GetNodeEditorFromID(stateMachine.nodes[2].nodeID).GetNodeElement()[3];
        Send<MouseDownEvent>(runRightEdge, graphView, new Vector2(347f, 350f));
        Send<MouseMoveEvent>(runRightEdge, graphView, new Vector2(248f, 350f));
        Send<MouseUpEvent>(runRightEdge, graphView, new Vector2(248f, 350f));
        Console.WriteLine("dragged Run's right edge 99 to the left");
        PrintStates(stateMachine, graphView);

        // Idle's behaviour row holds the view of its link
        var link = idle.Q("state-link-view");
        Console.WriteLine($"Idle's link \"{link.Q<Label>().text}\", transition timing {link.Q<Image>().image.name}");
        Send<MouseDownEvent>(link, graphView, new Vector2(200f, 140f));
        Send<MouseMoveEvent>(link, graphView, new Vector2(600f, 140f));
        Send<MouseUpEvent>(link, graphView, new Vector2(600f, 140f));
        Console.WriteLine($"dropped the link on Walk: it leads to {LinkTarget(stateMachine, patrol.next)}");

        Send<MouseDownEvent>(link, graphView, new Vector2(200f, 140f));
        Send<MouseMoveEvent>(link, graphView, new Vector2(500f, 450f));
        Send<MouseUpEvent>(link, graphView, new Vector2(500f, 450f));
        Console.WriteLine($"dropped the link on empty graph: the menu offers {string.Join(", ", GenericMenu.shownMenu.items.Select(item => item.text).Where(text => text != ""))}");
        GenericMenu.shownMenu.Pick("Create State");
        Console.WriteLine($"picked Create State: the link leads to {LinkTarget(stateMachine, patrol.next)}");
    }

    // a behaviour tree: the root's child slot dropped on Sequence, Sequence's child slot on Walk and then on Rest,
    // then Sequence's child slot dropped on empty graph, where the menu disconnects all its children
    static void ConnectBranches()
    {
        var tree = new BehaviourTreeInternal();
        tree.rootNode.position = new Rect(300f, 0f, 300f, 100f);
        tree.CreateComposite(new Vector2(300f, 200f), typeof(Sequence));
        tree.CreateAction(new Vector2(600f, 400f), typeof(Walk));
        tree.CreateAction(new Vector2(0f, 400f), typeof(Rest));

        var graphView = ArborEditorWindow.Open(tree).graphView;
        // a node element's children: eight resize handles, the title, then its parent slot and its child slot
        var rootChildSlot = graphView.graphEditor.GetNodeEditor(tree.rootNode).GetNodeElement()[9];
        var sequenceChildSlot = graphView.graphEditor.GetNodeEditor(tree.nodes[1]).GetNodeElement()[10];
        DropSlot(rootChildSlot, graphView, new Vector2(316f, 86f), new Vector2(450f, 250f));
        DropSlot(sequenceChildSlot, graphView, new Vector2(316f, 286f), new Vector2(750f, 450f));
        DropSlot(sequenceChildSlot, graphView, new Vector2(316f, 286f), new Vector2(150f, 450f));
        Console.WriteLine("dropped the root's child slot on Sequence, and Sequence's child slot on Walk, then on Rest");
        PrintTree(tree);

        DropSlot(sequenceChildSlot, graphView, new Vector2(316f, 286f), new Vector2(450f, 700f));
        Console.WriteLine($"dropped Sequence's child slot on empty graph: the menu offers {string.Join(", ", GenericMenu.shownMenu.items.Select(item => item.text).Where(text => text != ""))}");
        GenericMenu.shownMenu.Pick("Disconnect All");
        Console.WriteLine("picked Disconnect All");
        PrintTree(tree);
    }

    // two states: MoveTo's input slot dropped on Sense's output slot, then on empty graph, where the menu
    // puts a reroute node between them; then the reroute node's direction field dragged downwards
    static void ConnectData()
    {
        var stateMachine = new ArborFSMInternal();
        var sensor = stateMachine.CreateState(new Vector2(0f, 0f));
        sensor.name = "Sensor";
        sensor.AddBehaviour<Sense>();
        var mover = stateMachine.CreateState(new Vector2(400f, 0f));
        mover.name = "Mover";
        var moveTo = mover.AddBehaviour<MoveTo>();

        var graphView = ArborEditorWindow.Open(stateMachine).graphView;
        // the behaviour row is the node element's last child: its header, then a connector per slot
        var nodeElement = graphView.graphEditor.GetNodeEditor(mover).GetNodeElement();
        var input = nodeElement[nodeElement.childCount - 1][1];
        DropSlot(input, graphView, new Vector2(450f, 50f), new Vector2(150f, 50f));
        Console.WriteLine($"dropped MoveTo's input slot on Sense's output slot: {DataBranchText(stateMachine, moveTo.distance.branch)}");

        DropSlot(input, graphView, new Vector2(450f, 50f), new Vector2(500f, 300f));
        Console.WriteLine($"dropped it on empty graph: the menu offers {string.Join(", ", GenericMenu.shownMenu.items.Select(item => item.text).Where(text => text != ""))}");
        GenericMenu.shownMenu.Pick("Reroute");
        Console.WriteLine($"picked Reroute: {DataBranchText(stateMachine, moveTo.distance.branch)}");

        var rerouteNode = (DataBranchRerouteNode)stateMachine.nodes.Last();
        // after the eight resize handles
        var directionField = graphView.graphEditor.GetNodeEditor(rerouteNode).GetNodeElement()[8];
        DropSlot(directionField, graphView, new Vector2(496f, 296f), new Vector2(496f, 320f));
        var bezier = moveTo.distance.branch.lineBezier;
        Console.WriteLine($"dragged the reroute node's direction field downwards: direction {rerouteNode.direction}, the line from {bezier.startPosition} (control {bezier.startControl}) to {bezier.endPosition}");
    }

    static string DataBranchText(ArborFSMInternal stateMachine, DataBranch branch)
    {
        var outNode = stateMachine.GetNodeFromID(branch.outNodeID);
        return $"the branch comes from {(outNode is State state ? state.name : "the reroute node at " + outNode.position)}";
    }

    static void DropSlot(VisualElement slot, GraphView graphView, Vector2 from, Vector2 to)
    {
        Send<MouseDownEvent>(slot, graphView, from);
        Send<MouseMoveEvent>(slot, graphView, to);
        Send<MouseUpEvent>(slot, graphView, to);
    }

    // each node with its priority (the order it runs in) and its parent
    static void PrintTree(BehaviourTreeInternal tree)
    {
        foreach (TreeNodeBase node in tree.nodes)
        {
            var name = node is CompositeNode composite ? composite.behaviour.GetType().Name : node is ActionNode action ? action.behaviour.GetType().Name : "Root";
            var parentBranch = (node as IParentLinkSlotHolder)?.GetParentBranch();
            Console.WriteLine($"node {node.nodeID} {name}: priority {node.priority}, parent node {(parentBranch != null ? parentBranch.parentNodeID.ToString() : "none")}");
        }
    }

    static string LinkTarget(ArborFSMInternal stateMachine, StateLink link)
    {
        var state = stateMachine.GetStateFromID(link.stateID);
        return $"{state.name} {state.position}";
    }

    // the mouse at a position in the graph view's space, sent to the element under it
    static void Send<T>(VisualElement element, GraphView graphView, Vector2 position) where T : MouseEventBase<T>, new()
    {
        element.SendEvent(new T { mousePosition = graphView.LocalToWorld(position) });
    }

    static void PrintStates(ArborFSMInternal stateMachine, GraphView graphView)
    {
        foreach (var node in stateMachine.nodes)
        {
            var state = (State)node;
            Console.WriteLine($"{state.name} {state.position}: {(graphView.graphEditor.IsSelection(state) ? "selected" : "not selected")}");
        }
    }
}

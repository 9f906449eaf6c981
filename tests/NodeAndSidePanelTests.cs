/*
 * Checks how states are dragged, selected and resized, and how the side panel's splitter, minimap
 * and height slider work, all through events sent to whatever element lies under a window point.
 * Pick does the hit test, SendAt delivers one event there, DragAt chains press, move and release,
 * and Graph turns a graph point into a window point. This way a test names positions in graph
 * terms and the event reaches the node, handle or panel drawn there. The asserted layouts follow
 * an 800 x 600 window with a 200 wide side panel.
 */
using Arbor;
using ArborEditor;
using ArborEditor.UIElements;
using BranchDrag;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class NodeAndSidePanelTests : StateMachineWindowTest
{
    // the topmost visible element under the point (world space): the host's hit test
    static VisualElement Pick(VisualElement element, Vector2 point)
    {
        // An invisible element hides its whole subtree from the hit.
        if (!element.visible) return null;
        // Children are tried from last to first, since later children are drawn on top, and a hit
        // in a child wins over its parent.
        for (int i = element.childCount - 1; i >= 0; i--)
        {
            var picked = Pick(element[i], point);
            if (picked != null) return picked;
        }
        // Returns null when nothing under this element contains the point.
        return element.worldBound.Contains(point) ? element : null;
    }

    void SendAt<T>(Vector2 point, EventModifiers modifiers = EventModifiers.None) where T : MouseEventBase<T>, new()
    {
        Pick(m_Window.rootVisualElement, point).SendEvent(new T { mousePosition = point, modifiers = modifiers });
    }

    Vector2 Graph(float x, float y) => m_GraphView.contentContainer.LocalToWorld(new Vector2(x, y));

    void DragAt(Vector2 from, Vector2 to, EventModifiers modifiers = EventModifiers.None)
    {
        SendAt<MouseDownEvent>(from, modifiers);
        SendAt<MouseMoveEvent>(to, modifiers);
        SendAt<MouseUpEvent>(to, modifiers);
    }

    static void AssertPosition(float x, float y, State state)
    {
        AssertNear(new Vector2(x, y), state.position.position);
    }

    [Fact]
    public void DraggingAStateMovesTheSelectedStatesSnappedToTheGrid()
    {
        m_GraphView.graphEditor.SetSelection(new Node[] { m_StateA, m_StateB });

        SendAt<MouseDownEvent>(Graph(50f, 50f));
        SendAt<MouseMoveEvent>(Graph(83f, 97f));
        // A moves by (33, 47), snapped to (30, 50), and keeps its 300 x 100 size; B, also
        // selected, moves the same way, while C, not selected, stays.
        Assert.Equal(new Rect(30f, 50f, 300f, 100f), m_StateA.position);
        AssertPosition(430f, 50f, m_StateB);
        AssertPosition(0f, 300f, m_StateC);
        Assert.Equal("Move Nodes", Undo.GetCurrentGroupName());

        // the view scrolls 100 up under the mouse: the states follow it
        var mouse = Graph(83f, 97f);
        // A delta of -5 scrolls 100 up, so the graph point under the mouse goes from y 97 to -3
        // and A follows to y -50.
        m_GraphView.SendEvent(new WheelEvent { mousePosition = mouse, delta = new Vector3(0f, -5f, 0f) });
        AssertPosition(30f, -50f, m_StateA);

        m_GraphView.SendEvent(new KeyDownEvent { keyCode = KeyCode.Escape });
        // Escape puts every moved state back where the drag began, and later moves do nothing.
        AssertPosition(0f, 0f, m_StateA);
        AssertPosition(400f, 0f, m_StateB);
        SendAt<MouseMoveEvent>(mouse + new Vector2(100f, 0f));
        AssertPosition(0f, 0f, m_StateA);

        SendAt<MouseDownEvent>(Graph(50f, 50f));
        SendAt<MouseMoveEvent>(Graph(60f, 50f));
        SendAt<MouseUpEvent>(Graph(150f, 50f));
        // The release point counts: a move to 60 then a release at 150 leaves A at x 100.
        AssertPosition(100f, 0f, m_StateA);
        SendAt<MouseMoveEvent>(Graph(250f, 50f));
        AssertPosition(100f, 0f, m_StateA);
        // The node element's layout follows the new position.
        Assert.Equal(new Rect(100f, 0f, 300f, 100f), m_GraphView.graphEditor.GetNodeEditorFromID(m_StateA.nodeID).GetNodeElement().layout);
    }

    [Fact]
    public void PressingAStateSelectsItAsTheRectangleSelectionDoes()
    {
        var graphEditor = m_GraphView.graphEditor;
        graphEditor.SetSelection(new Node[] { m_StateA });

        DragAt(Graph(50f, 350f), Graph(50f, 350f));
        // A press with no modifiers on C replaces the selection.
        Assert.Equal(new Node[] { m_StateC }, graphEditor.selection);

        DragAt(Graph(50f, 50f), Graph(50f, 50f), EventModifiers.Shift);
        // Shift appends A after C.
        Assert.Equal(new Node[] { m_StateC, m_StateA }, graphEditor.selection);

        // the action key takes C out: only A moves
        DragAt(Graph(50f, 350f), Graph(70f, 350f), EventModifiers.Control);
        Assert.Equal(new Node[] { m_StateA }, graphEditor.selection);
        // The 20 unit drag then moves A alone.
        AssertPosition(20f, 0f, m_StateA);
        AssertPosition(0f, 300f, m_StateC);

        // an alt drag on a state moves it and does not pan
        DragAt(Graph(450f, 50f), Graph(480f, 50f), EventModifiers.Alt);
        // B becomes the only selection and moves 30, while the scroll stays at zero.
        Assert.Equal(new Node[] { m_StateB }, graphEditor.selection);
        AssertPosition(430f, 0f, m_StateB);
        AssertNear(Vector2.zero, m_GraphView.scrollPosition);
    }

    [Fact]
    public void ResizingFromEachSideAndCornerSnapsAndKeepsTheMinimumSize()
    {
        var nodeEditor = m_GraphView.graphEditor.GetNodeEditorFromID(m_StateA.nodeID);
        var nodeElement = nodeEditor.GetNodeElement();
        var start = new Rect(100f, 100f, 300f, 200f);
        // Covers all eight handles, pairing each vertical choice with each horizontal one and
        // skipping the middle of the node.
        foreach (var vertical in new ResizeDirection[] { 0, ResizeDirection.Top, ResizeDirection.Bottom })
        {
            foreach (var horizontal in new ResizeDirection[] { 0, ResizeDirection.Left, ResizeDirection.Right })
            {
                if (vertical == 0 && horizontal == 0) continue;
                bool top = vertical == ResizeDirection.Top, bottom = vertical == ResizeDirection.Bottom;
                bool left = horizontal == ResizeDirection.Left, right = horizontal == ResizeDirection.Right;
                // Every handle starts from the same 300 x 200 rect at (100, 100).
                nodeEditor.SetPosition(start);

                // the handle: 2 pixels inside the side or corner
                var handle = nodeElement.LocalToWorld(new Vector2(left ? 2f : right ? 298f : 150f, top ? 2f : bottom ? 198f : 100f));
                // side points outward along each axis the handle moves.
                var side = new Vector2(left ? -1f : right ? 1f : 0f, top ? -1f : bottom ? 1f : 0f);
                SendAt<MouseDownEvent>(handle);
                SendAt<MouseMoveEvent>(handle + new Vector2(side.x * 23f, side.y * 37f));
                // Moving out by 23 and 37 snaps each moved edge out by 20 and 40: left 77 to 80,
                // top 63 to 60, right 423 to 420, bottom 337 to 340; the other edges stay put.
                Assert.Equal(Rect.MinMaxRect(left ? 80f : 100f, top ? 60f : 100f, right ? 420f : 400f, bottom ? 340f : 300f), m_StateA.position);

                // far inward: not narrower than 150, not lower than 100
                SendAt<MouseMoveEvent>(handle - side * 200f);
                // A left edge stops at 400 minus 150, a right edge at 100 plus 150, a top edge at
                // 300 minus 100 and a bottom edge at 100 plus 100.
                Assert.Equal(Rect.MinMaxRect(left ? 250f : 100f, top ? 200f : 100f, right ? 250f : 400f, bottom ? 200f : 300f), m_StateA.position);
                SendAt<MouseUpEvent>(handle);
                Assert.Equal("Resize Node", Undo.GetCurrentGroupName());
            }
        }
    }

    [Fact]
    public void DraggingTheMinimapViewRectangleScrollsTheGraphViewThere()
    {
        // the minimap (200 x 150) shows the states (0..800, 0..400) at 1 / 4
        m_GraphView.graphEditor.GetNodeEditorFromID(m_StateB.nodeID).SetPosition(new Rect(500f, 0f, 300f, 100f));
        var minimap = m_Window.rootVisualElement.Q<MinimapView>();
        var viewRect = minimap[0];
        // The view rectangle is the minimap's first child and starts at its top left.
        AssertNear(Vector2.zero, viewRect.layout.position);

        var start = viewRect.worldBound.center;
        SendAt<MouseDownEvent>(start);
        SendAt<MouseMoveEvent>(start + new Vector2(20f, 10f));
        // A move of 20 x 10 minimap pixels is 80 x 40 graph units at 1/4, and the rectangle moves
        // with the mouse.
        AssertNear(new Vector2(80f, 40f), m_GraphView.scrollPosition);
        AssertNear(new Vector2(20f, 10f), viewRect.layout.position);

        SendAt<MouseMoveEvent>(start + new Vector2(40f, 20f));
        SendAt<MouseUpEvent>(start + new Vector2(40f, 20f));
        // The later move and the release keep the same scale: (40, 20) gives (160, 80).
        AssertNear(new Vector2(160f, 80f), m_GraphView.scrollPosition);
        AssertNear(new Vector2(40f, 20f), viewRect.layout.position);
    }

    [Fact]
    public void MovingAStateReplacesTheMinimapViewRectangleThatTheDragStartsFrom()
    {
        // A dragged to (-200, 0): the states span -200..700, 0..400, shown at 2 / 9
        DragAt(Graph(50f, 50f), Graph(-150f, 50f));
        var viewRect = m_Window.rootVisualElement.Q<MinimapView>()[0];
        // At 2/9 (200 over 900), the view origin, 200 right of A's new x, lies at 44.44, and the
        // 600 x 600 view is 133.33 on each side.
        AssertNear(new Vector2(44.44f, 0f), viewRect.layout.position);
        AssertNear(new Vector2(133.33f, 133.33f), viewRect.layout.size);

        var start = viewRect.worldBound.center;
        DragAt(start, start + new Vector2(10f, 5f));
        // 10 minimap pixels become 45 graph units at 9/2, so the drag uses the rectangle
        // recomputed after A moved.
        AssertNear(new Vector2(45f, 22f), m_GraphView.scrollPosition);
    }

    [Fact]
    public void AnEmptyStateMachineOpensAndItsMinimapTakesUpTheFirstState()
    {
        m_Window = ArborEditorWindow.Open(new ArborFSMInternal());
        var viewRect = m_Window.rootVisualElement.Q<MinimapView>()[0];
        // With no states, the view rectangle is empty.
        Assert.Equal(new Rect(), viewRect.layout);

        // a state of 300 x 100 at (100, 100): shown at 2 / 3
        ((StateMachineGraphEditor)m_Window.graphView.graphEditor).CreateState(new Vector2(100f, 100f), false, null);
        // The state's 300 width sets the scale to 200/300 (the height would give 1.5); the view
        // origin, 100 left of and above the state, lies at -66.67, and the 600 view spans 400.
        AssertNear(new Vector2(-66.67f, -66.67f), viewRect.layout.position);
        AssertNear(new Vector2(400f, 400f), viewRect.layout.size);
    }

    [Fact]
    public void DraggingTheSplitterSetsTheSidePanelWidthWithinItsLimits()
    {
        SendAt<MouseDownEvent>(new Vector2(200f, 250f));
        SendAt<MouseMoveEvent>(new Vector2(260f, 250f));
        // The splitter lies at x 200, the side panel's right edge; moving it 60 right leaves a 540
        // wide graph view at 260.
        Assert.Equal(new Rect(260f, 0f, 540f, 600f), m_GraphView.layout);

        SendAt<MouseMoveEvent>(new Vector2(50f, 250f));
        // The side panel is held to at least 150 wide.
        Assert.Equal(150f, m_GraphView.layout.xMin);

        SendAt<MouseMoveEvent>(new Vector2(700f, 250f));
        SendAt<MouseUpEvent>(new Vector2(700f, 250f));
        // It is also held to at most 400 wide.
        Assert.Equal(400f, m_GraphView.layout.xMin);
    }

    [Fact]
    public void TheDragSliderSetsTheMinimapHeightFoldsAndUnfolds()
    {
        var slider = m_Window.rootVisualElement.Q<DragSlider>();
        var minimap = m_Window.rootVisualElement.Q<MinimapView>();

        // a click folds, another unfolds to the height before
        DragAt(slider.worldBound.center, slider.worldBound.center);
        // A click without a move folds the minimap: it is hidden and 0 high.
        Assert.False(minimap.visible);
        Assert.Equal(0f, minimap.layout.height);
        DragAt(slider.worldBound.center, slider.worldBound.center);
        Assert.True(minimap.visible);
        // Unfolded at 150, the minimap sits at the bottom of the 600 high panel.
        Assert.Equal(new Rect(0f, 450f, 200f, 150f), minimap.layout);

        var start = slider.worldBound.center;
        SendAt<MouseDownEvent>(start);
        SendAt<MouseMoveEvent>(start - new Vector2(0f, 5f));
        // A 5 pixel move leaves the height at 150.
        Assert.Equal(150f, minimap.layout.height);
        SendAt<MouseMoveEvent>(start - new Vector2(0f, 50f));
        // 50 up gives a height of 200, with its top at 400.
        Assert.Equal(new Rect(0f, 400f, 200f, 200f), minimap.layout);
        SendAt<MouseMoveEvent>(start - new Vector2(0f, 400f));
        // 400 up stops at a height of 300.
        Assert.Equal(300f, minimap.layout.height);

        // under the minimum (100) it stays; under half of it, it folds
        SendAt<MouseMoveEvent>(start + new Vector2(0f, 80f));
        // From the press height of 150, 80 down would give 70, below 100 but above 50, so the
        // height stays at 300; 110 down gives 40 and folds the minimap.
        Assert.Equal(300f, minimap.layout.height);
        SendAt<MouseMoveEvent>(start + new Vector2(0f, 110f));
        SendAt<MouseUpEvent>(start + new Vector2(0f, 110f));
        Assert.False(minimap.visible);
        DragAt(slider.worldBound.center, slider.worldBound.center);
        // After a fold by dragging, a click unfolds the minimap at the minimum of 100, not at the
        // earlier 300.
        Assert.Equal(100f, minimap.layout.height);
    }
}

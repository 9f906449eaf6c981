/*
 * Checks how the graph view pans, zooms and rectangle-selects states in response to wheel, mouse
 * and key events. Wheel, SelectByDrag and the Send calls take view-local points, while
 * GraphPointAt maps a view point to graph coordinates so a test can check that the point under the
 * pointer stays put as the view moves or zooms. AssertSelection reads the selection flags of A, B
 * and C in that order. Each test starts with no scroll at zoom 1, so view points equal graph
 * points: A spans 0..300 x 0..100, B 400..700 x 0..100 and C 0..300 x 300..400.
 */
using Arbor;
using ArborEditor;
using ArborEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// static state of the stand-in (mouse capture, the open window, settings) is shared: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GraphViewTests : StateMachineWindowTest
{
    const string kSelectionBox = "selection-box";

    void Wheel(float x, float y, float deltaY, EventModifiers modifiers = EventModifiers.None)
    {
        // A UI Toolkit event carries its position in panel space, so the view-local point is
        // converted with LocalToWorld; the modifiers select the shift or action-key behaviour.
        m_GraphView.SendEvent(new WheelEvent { mousePosition = m_GraphView.LocalToWorld(new Vector2(x, y)), delta = new Vector3(0f, deltaY, 0f), modifiers = modifiers });
    }

    Vector2 GraphPointAt(float x, float y) => m_GraphView.ElementToGraph(m_GraphView, new Vector2(x, y));

    VisualElement NodeElementOf(State state) => m_GraphView.graphEditor.GetNodeEditorFromID(state.nodeID).GetNodeElement();

    void AssertSelection(bool a, bool b, bool c)
    {
        var graphEditor = m_GraphView.graphEditor;
        Assert.Equal(new[] { a, b, c }, new[] { graphEditor.IsSelection(m_StateA), graphEditor.IsSelection(m_StateB), graphEditor.IsSelection(m_StateC) });
    }

    void SelectByDrag(float fromX, float fromY, float toX, float toY, EventModifiers modifiers = EventModifiers.None)
    {
        Send<MouseDownEvent>(m_GraphView, fromX, fromY, modifiers: modifiers);
        Send<MouseMoveEvent>(m_GraphView, toX, toY, modifiers: modifiers);
        Send<MouseUpEvent>(m_GraphView, toX, toY, modifiers: modifiers);
    }

    [Fact]
    public void WheelInScrollModeMovesTheViewByDeltaTimes20()
    {
        Wheel(100f, 100f, 3f);
        // Each wheel step scrolls 20, so a delta of 3 moves the view 60 down.
        AssertNear(new Vector2(0f, 60f), m_GraphView.scrollPosition);

        // this Unity version does not swap the axes with shift: Arbor does
        Wheel(100f, 100f, 3f, EventModifiers.Shift);
        AssertNear(new Vector2(60f, 60f), m_GraphView.scrollPosition);

        // With the version string set to 2023.2.0f1, Arbor no longer swaps, so the same shift
        // wheel adds 60 to y again and x stays at 60.
        Application.unityVersion = "2023.2.0f1";
        Wheel(100f, 100f, 3f, EventModifiers.Shift);
        AssertNear(new Vector2(60f, 120f), m_GraphView.scrollPosition);

        // the action key switches to zoom
        Wheel(100f, 100f, 3f, EventModifiers.Control);
        Assert.True(m_GraphView.zoomScale < 1f);
    }

    [Fact]
    public void MiddleDragAndAltLeftDragOnTheBackgroundMoveTheViewWithTheMouse()
    {
        var graphPoint = GraphPointAt(100f, 100f);
        Send<MouseDownEvent>(m_GraphView, 100f, 100f, MouseButton.MiddleMouse);
        Send<MouseMoveEvent>(m_GraphView, 150f, 120f, MouseButton.MiddleMouse);
        // The view follows the mouse: a move of (50, 20) sets the scroll to (-50, -20), and the
        // graph point first under the pointer is under it again.
        AssertNear(new Vector2(-50f, -20f), m_GraphView.scrollPosition);
        AssertNear(graphPoint, GraphPointAt(150f, 120f));
        Send<MouseUpEvent>(m_GraphView, 150f, 120f, MouseButton.MiddleMouse);
        // After the release, mouse moves no longer pan.
        Send<MouseMoveEvent>(m_GraphView, 300f, 300f);
        AssertNear(new Vector2(-50f, -20f), m_GraphView.scrollPosition);

        Send<MouseDownEvent>(m_GraphView, 500f, 300f, modifiers: EventModifiers.Alt);
        Send<MouseMoveEvent>(m_GraphView, 480f, 310f, modifiers: EventModifiers.Alt);
        Send<MouseUpEvent>(m_GraphView, 480f, 310f, modifiers: EventModifiers.Alt);
        // An alt-left drag by (-20, 10) pans the same way: (-50, -20) minus the move gives (-30,
        // -30).
        AssertNear(new Vector2(-30f, -30f), m_GraphView.scrollPosition);

        // a middle drag on a node pans in the trickle-down phase
        var nodeElement = NodeElementOf(m_StateA);
        Send<MouseDownEvent>(nodeElement, 100f, 50f, MouseButton.MiddleMouse);
        Send<MouseMoveEvent>(nodeElement, 120f, 50f, MouseButton.MiddleMouse);
        Send<MouseUpEvent>(nodeElement, 120f, 50f, MouseButton.MiddleMouse);
        // The 20 to the right over A takes scroll x from -30 to -50; the node itself does not take
        // the drag.
        AssertNear(new Vector2(-50f, -30f), m_GraphView.scrollPosition);
    }

    [Fact]
    public void WheelInZoomModeAndAltRightDragZoomAboutThePointer()
    {
        ArborSettings.mouseWheelMode = MouseWheelMode.Zoom;
        var graphPoint = GraphPointAt(200f, 100f);
        Wheel(200f, 100f, 10f);
        // A delta of 10 zooms to 0.9, and the graph point under (200, 100) stays there.
        Assert.Equal(0.9f, m_GraphView.zoomScale, 3);
        AssertNear(graphPoint, GraphPointAt(200f, 100f));

        graphPoint = GraphPointAt(300f, 200f);
        Send<MouseDownEvent>(m_GraphView, 300f, 200f, MouseButton.RightMouse, EventModifiers.Alt);
        Send<MouseMoveEvent>(m_GraphView, 280f, 190f, MouseButton.RightMouse, EventModifiers.Alt);
        Send<MouseUpEvent>(m_GraphView, 280f, 190f, MouseButton.RightMouse, EventModifiers.Alt);
        // Dragging by (-20, -10) with alt and the right button zooms from 0.9 to 0.6, again about
        // the press point (300, 200).
        Assert.Equal(0.6f, m_GraphView.zoomScale, 3);
        AssertNear(graphPoint, GraphPointAt(300f, 200f));
    }

    [Fact]
    public void DragOnTheBackgroundSelectsTheStatesTheRectangleTouches()
    {
        Send<MouseDownEvent>(m_GraphView, -50f, -50f);
        Send<MouseMoveEvent>(m_GraphView, 450f, 50f);
        // The box from (-50, -50) to (450, 50) touches A and B but not C at y 300, and the
        // selection updates during the move, before the release.
        AssertSelection(true, true, false);
        Assert.NotNull(m_GraphView.Q(kSelectionBox));

        Send<MouseUpEvent>(m_GraphView, 450f, 50f);
        AssertSelection(true, true, false);
        // The selection box element exists only while the drag lasts.
        Assert.Null(m_GraphView.Q(kSelectionBox));
    }

    [Fact]
    public void ShiftAddsToTheSelectionAndTheActionKeyTakesStatesOut()
    {
        SelectByDrag(10f, 10f, 20f, 20f);
        AssertSelection(true, false, false);

        SelectByDrag(10f, 310f, 20f, 320f, EventModifiers.Shift);
        // The shift drag over C adds it to A.
        AssertSelection(true, false, true);

        SelectByDrag(10f, 10f, 450f, 20f, EventModifiers.Control);
        // The action-key drag touches A and B: A leaves the selection, and B, which was not
        // selected, is not added.
        AssertSelection(false, false, true);

        // no modifier: a new selection
        SelectByDrag(410f, 10f, 420f, 20f);
        AssertSelection(false, true, false);
    }

    [Fact]
    public void EscapeOrLosingTheCaptureDuringTheDragPutsBackTheSelection()
    {
        SelectByDrag(10f, 10f, 20f, 20f);

        Send<MouseDownEvent>(m_GraphView, 350f, -50f);
        Send<MouseMoveEvent>(m_GraphView, 450f, 50f);
        // During the drag, the rectangle over B replaces A's selection.
        AssertSelection(false, true, false);
        m_GraphView.SendEvent(new KeyDownEvent { keyCode = KeyCode.Escape });
        // Escape restores the selection held at the press and removes the box, and later moves
        // change nothing.
        AssertSelection(true, false, false);
        Assert.Null(m_GraphView.Q(kSelectionBox));
        Send<MouseMoveEvent>(m_GraphView, 450f, 350f);
        AssertSelection(true, false, false);

        Send<MouseDownEvent>(m_GraphView, 350f, -50f);
        Send<MouseMoveEvent>(m_GraphView, 450f, 50f);
        var other = new VisualElement();
        // Another element taking and releasing the mouse capture ends the drag the same way Escape
        // does.
        other.CaptureMouse();
        other.ReleaseMouse();
        AssertSelection(true, false, false);
        Assert.Null(m_GraphView.Q(kSelectionBox));
    }

    [Fact]
    public void ScrollDuringTheDragKeepsTheRectangleStartOnTheSameGraphPoint()
    {
        Send<MouseDownEvent>(m_GraphView, -50f, -50f);
        Send<MouseMoveEvent>(m_GraphView, 450f, 50f);

        // the view moves 300 down; the mouse stays, over the graph point (450, 350)
        Wheel(450f, 50f, 15f);
        // 15 steps of 20 scroll 300, so the box now runs from graph (-50, -50) to (450, 350) and
        // touches C as well.
        AssertSelection(true, true, true);
        var box = m_GraphView.Q(kSelectionBox);
        // The start point, graph (-50, -50), lies at view (-50, -350) after the scroll, which
        // gives a 500 x 400 box.
        AssertNear(new Vector2(-50f, -350f), box.layout.position);
        AssertNear(new Vector2(500f, 400f), box.layout.size);
        Send<MouseUpEvent>(m_GraphView, 450f, 50f);
    }
}

/*
 * Base class for the window tests. It builds a state machine with three states at fixed positions
 * and opens the editor window on it. It also provides helpers that send mouse events in an
 * element's local coordinates and compare vectors within a tolerance. A derived constructor runs
 * after this one, so it must call OpenWindow again after adding nodes or behaviours.
 */
using Arbor;
using ArborEditor;
using ArborEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// the window opened on three states: A (0..300, 0..100), B (400..700, 0..100), C (0..300, 300..400); the window is 800 x 600
public abstract class StateMachineWindowTest
{
    protected readonly ArborFSMInternal m_StateMachine = new ArborFSMInternal();
    protected readonly State m_StateA;
    protected readonly State m_StateB;
    protected readonly State m_StateC;
    protected ArborEditorWindow m_Window;
    protected GraphView m_GraphView;

    protected StateMachineWindowTest()
    {
        m_StateA = m_StateMachine.CreateState(new Vector2(0f, 0f));
        m_StateB = m_StateMachine.CreateState(new Vector2(400f, 0f));
        // The vectors are each state's top-left corner. The sizes come from the state creation,
        // giving the ranges noted above.
        m_StateC = m_StateMachine.CreateState(new Vector2(0f, 300f));
        OpenWindow();
        ArborSettings.mouseWheelMode = MouseWheelMode.Scroll;
        Application.unityVersion = "2022.3.0f1";
    }

    // (again, after the graph changed)
    protected void OpenWindow()
    {
        m_Window = ArborEditorWindow.Open(m_StateMachine);
        // The graph view is re-read on every open, so it always belongs to the current window.
        m_GraphView = m_Window.graphView;
    }

    // x, y: the mouse in the element's space
    internal static void Send<T>(VisualElement element, float x, float y, MouseButton button = MouseButton.LeftMouse, EventModifiers modifiers = EventModifiers.None) where T : MouseEventBase<T>, new()
    {
        // LocalToWorld converts the element-space point into the panel-space mousePosition that
        // events carry.
        element.SendEvent(new T { mousePosition = element.LocalToWorld(new Vector2(x, y)), button = (int)button, modifiers = modifiers });
    }

    internal static void AssertNear(Vector2 expected, Vector2 actual)
    {
        // Passes when the two points are less than 0.01 apart.
        Assert.True((expected - actual).magnitude < 0.01f, $"expected {expected}, got {actual}");
    }
}

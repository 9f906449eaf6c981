// The example plays Unity's part: it drives the task scheduler frame by frame,
// then opens the Arbor editor window on a state machine and sends it the mouse events of a user.
using System;
using Arbor;
using Arbor.TaskSystem;
using ArborEditor;
using UnityEngine;
using UnityEngine.UIElements;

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
    }

    // a state machine of three states; a selection rectangle dragged over two of them
    static void SelectStates()
    {
        var stateMachine = new ArborFSMInternal();
        string[] names = { "Idle", "Walk", "Run" };
        Vector2[] positions = { new Vector2(50f, 50f), new Vector2(400f, 50f), new Vector2(50f, 300f) };
        for (int i = 0; i < names.Length; i++)
        {
            stateMachine.CreateState(positions[i]).name = names[i];
        }

        var graphView = ArborEditorWindow.Open(stateMachine).graphView;
        graphView.SendEvent(new MouseDownEvent { mousePosition = new Vector2(20f, 20f) });
        graphView.SendEvent(new MouseMoveEvent { mousePosition = new Vector2(450f, 100f) });
        graphView.SendEvent(new MouseUpEvent { mousePosition = new Vector2(450f, 100f) });

        Console.WriteLine("dragged a selection rectangle from (20, 20) to (450, 100)");
        foreach (var node in stateMachine.nodes)
        {
            var state = (State)node;
            Console.WriteLine($"{state.name} {state.position}: {(graphView.graphEditor.IsSelection(state) ? "selected" : "not selected")}");
        }
    }
}

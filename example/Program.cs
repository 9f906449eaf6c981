// The example plays Unity's part: it drives the task scheduler frame by frame.
using System;
using Arbor.TaskSystem;
using UnityEngine;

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
    }
}

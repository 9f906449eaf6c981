/*
 * Tests TaskScheduler from Arbor.TaskSystem: running queued tasks in order, progress, interrupts,
 * Stop, ToString and timer durations. Tasks and schedulers are taken from static Get methods, and
 * Time.deltaTime is set directly so that each Update advances by a fixed step. ProbeTask writes
 * its enter and end calls to a shared static log, which the interrupt test clears before use.
 */
using System;
using System.Collections.Generic;
using Arbor.TaskSystem;
using UnityEngine;
using Xunit;

public class TaskSchedulerTests
{
    /// <summary>
    /// A timer task that also logs when it is entered and ended, tagged with its name.
    /// </summary>
    sealed class ProbeTask : TimerTaskBase<ProbeTask>
    {
        public static readonly List<string> log = new List<string>();
        public string name;

        protected override void OnEnter()
        {
            // The base entry step runs before the log entry is written.
            base.OnEnter();
            log.Add("enter " + name);
        }

        public override void OnEnd()
        {
            log.Add("end " + name);
        }
    }

    static TimerTask Timer(float duration)
    {
        // Takes a task from TimerTask.Get and sets its duration in seconds.
        TimerTask task = TimerTask.Get();
        task.duration = duration;
        return task;
    }

    static TaskScheduler Scheduler(params Task[] tasks)
    {
        TaskScheduler scheduler = TaskScheduler.Get();
        foreach (Task task in tasks)
        {
            // Tasks are added in argument order, which is the order they run in.
            scheduler.Add(task);
        }
        return scheduler;
    }

    [Fact]
    public void QueuedTasksRunInOrderWhileProgressRises()
    {
        TimerTask first = Timer(0.5f), second = Timer(1f);
        TaskScheduler scheduler = Scheduler(first, second);
        // The first task takes two updates of 0.25 and the second four, so the scheduler finishes
        // after six updates.
        Time.deltaTime = 0.25f;

        scheduler.Play();
        Assert.Equal(0f, scheduler.progress);

        var progress = new List<float>();
        for (int frame = 0; frame < 10 && scheduler.taskStatus != TaskStatus.Complete; frame++)
        {
            scheduler.Update();
            progress.Add(scheduler.progress);
            if (frame == 0)
            {
                Assert.Equal(TaskStatus.Running, first.taskStatus);
                Assert.Equal(TaskStatus.Idle, second.taskStatus);
            }
        }

        // Progress is (finished tasks + running task's elapsed/duration) / task count. Update 1
        // gives (0 + 0.25/0.5)/2 = 0.25. Update 3 gives (1 + 0.25/1)/2 = 0.625. Each task counts
        // equally, whatever its duration.
        Assert.Equal(new[] { 0.25f, 0.5f, 0.625f, 0.75f, 0.875f, 1f }, progress);
    }

    [Fact]
    public void InterruptRunsAtOnceAndTheInterruptedTaskRestartsAfter()
    {
        ProbeTask.log.Clear();
        ProbeTask interrupted = ProbeTask.Get(), interrupting = ProbeTask.Get();
        interrupted.name = "interrupted";
        interrupted.duration = 1f;
        interrupting.name = "interrupting";
        interrupting.duration = 0.5f;
        TaskScheduler scheduler = Scheduler(interrupted);
        Time.deltaTime = 0.25f;
        scheduler.Play();
        // One update lets the first task enter before it is interrupted.
        scheduler.Update();

        // The interrupting task is running after the very next update.
        scheduler.Interrupt(interrupting);
        scheduler.Update();
        Assert.Equal(TaskStatus.Running, interrupting.taskStatus);

        for (int frame = 0; frame < 10 && scheduler.taskStatus != TaskStatus.Complete; frame++)
        {
            scheduler.Update();
            // Progress stays within 0..1 while a task is interrupted and later re-entered.
            Assert.InRange(scheduler.progress, 0f, 1f);
        }

        Assert.Equal(TaskStatus.Complete, scheduler.taskStatus);
        // The interrupted task is ended when the interrupt starts and is entered again after it.
        Assert.Equal(new[] { "enter interrupted", "end interrupted", "enter interrupting", "enter interrupted" }, ProbeTask.log);
    }

    [Fact]
    public void StopReleasesEveryTaskAndResetsProgress()
    {
        TimerTask running = Timer(1f), queued = Timer(1f);
        TaskScheduler scheduler = Scheduler(running, queued);
        Time.deltaTime = 0.25f;
        scheduler.Play();
        scheduler.Update();

        scheduler.Stop();

        Assert.Equal(0f, scheduler.progress);
        Assert.Equal(TaskStatus.Idle, running.taskStatus);
        // Stop returns both tasks to the pool: the next two TimerTask.Get calls yield exactly
        // these two.
        Assert.Equal(new HashSet<TimerTask> { running, queued }, new HashSet<TimerTask> { TimerTask.Get(), TimerTask.Get() });

        scheduler.Play();
        scheduler.Update();
        // After Stop the scheduler holds no tasks, so playing again completes at the first update.
        Assert.Equal(TaskStatus.Complete, scheduler.taskStatus);
        scheduler.Stop();
        // Stop also resets progress on a scheduler that has already completed.
        Assert.Equal(0f, scheduler.progress);
    }

    [Fact]
    public void ToStringShowsTheRunningTaskAndTheProgressLineForMoreThanOneTask()
    {
        TimerTask task = Timer(1f);
        TaskScheduler single = Scheduler(task);
        single.Play();
        // With one task the text is just the running task's text.
        Assert.Equal(task.ToString(), single.ToString());

        TaskScheduler two = Scheduler(Timer(1f), Timer(1f));
        two.Play();
        // With more than one task, a line follows giving finished over total tasks. No update has
        // run, so it reads 0/2.
        Assert.Equal(task.ToString() + Environment.NewLine + "Progress 0/2", two.ToString());
    }

    [Fact]
    public void TimerTaskCompletesOnlyOnceItsDurationHasPassed()
    {
        TimerTask timer = Timer(1f);
        TaskScheduler scheduler = Scheduler(timer);
        Time.deltaTime = 0.3f;
        scheduler.Play();
        for (int frame = 0; frame < 3; frame++)
        {
            scheduler.Update();
        }
        Assert.Equal(TaskStatus.Running, timer.taskStatus);
        // Three updates of 0.3 give 0.9 of the 1-second duration, so the task is still running.
        Assert.Equal(0.9f, scheduler.progress, 0.001f);

        scheduler.Update();
        // The fourth update brings the elapsed time to 1.2, which reaches the duration and
        // completes the task.
        Assert.Equal(TaskStatus.Complete, scheduler.taskStatus);

        // no duration: done at the first update, its progress never NaN
        TaskScheduler zeroFirst = Scheduler(Timer(0f), Timer(0.5f));
        zeroFirst.Play();
        Assert.Equal(0f, zeroFirst.progress);
        zeroFirst.Update();
        // The zero-length timer finishes at the first update, counting as one task of two. The
        // second timer is at 0, so progress is (1 + 0)/2 = 0.5.
        Assert.Equal(0.5f, zeroFirst.progress);
    }
}

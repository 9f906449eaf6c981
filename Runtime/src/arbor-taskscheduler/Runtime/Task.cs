/*
 * Drives a task through its states. Init sets the task to Idle and runs the subclass's init hook;
 * Start sets it to Running and calls OnEnter. OnUpdate runs only while the task is Running, until
 * the subclass calls Complete. OnRelease returns the task to Idle, and Setup only stores the
 * scheduler.
 */
using System;

namespace Arbor.TaskSystem
{
    /// <summary>
    /// タスク
    /// </summary>
    public abstract class Task : IDisposable
    {
        public TaskStatus taskStatus { get; private set; }

        public TaskScheduler scheduler { get; private set; }

        public virtual float progress
        {
            get
            {
                // Progress jumps from 0 to 1 on completion unless a subclass reports finer steps.
                return taskStatus == TaskStatus.Complete ? 1f : 0f;
            }
        }

        public void Setup(TaskScheduler scheduler)
        {
            this.scheduler = scheduler;
        }

        public void Init()
        {
            taskStatus = TaskStatus.Idle;
            OnInit();
        }

        private protected abstract void OnInit();

        public void Start()
        {
            taskStatus = TaskStatus.Running;
            OnEnter();
        }

        public void Restart()
        {
            Start();
        }

        public void Update()
        {
            // An idle task is started on its first Update and gets OnUpdate in that same call, so
            // Start need not be called first.
            if (taskStatus == TaskStatus.Idle)
            {
                Start();
            }

            if (taskStatus == TaskStatus.Running)
            {
                OnUpdate();
            }
        }

        protected void Complete()
        {
            taskStatus = TaskStatus.Complete;
        }

        protected virtual void OnEnter()
        {
        }

        protected abstract void OnUpdate();

        public virtual void OnEnd()
        {
        }

        public void OnRelease()
        {
            taskStatus = TaskStatus.Idle;
        }

        public abstract void Dispose();
    }
}

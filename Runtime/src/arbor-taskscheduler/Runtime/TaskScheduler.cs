/*
 * Runs a series of tasks one at a time and reports them as a single task. Add queues a task, while
 * Interrupt suspends the current task onto a stack and makes the new one current. Each update
 * advances only the current task. When that task completes, a suspended task is restarted first,
 * otherwise the next queued task starts, and the scheduler completes once both are empty. Stop
 * disposes every held task and resets the counters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Pool;

namespace Arbor.TaskSystem
{
    public class TaskScheduler : Task<TaskScheduler>
    {
        protected override void Init()
        {
            base.Init();

            _totalTaskCount = 0;
            _queueTaskCompleteCount = 0;
        }

        public override float progress
        {
            get
            {
                switch (taskStatus)
                {
                    case TaskStatus.Idle:
                        return 0f;
                    case TaskStatus.Complete:
                        return 1f;
                    default:
                        if (_totalTaskCount > 0)
                        {
                            float innerProgress = _task?.progress ?? 0f;
                            // Progress is the count of completed tasks plus the current task's
                            // fraction, divided by all tasks added or interrupted. With 4 in
                            // total, 1 done and the current task at 0.5, this gives 1.5 / 4 =
                            // 0.375.
                            return (_queueTaskCompleteCount + innerProgress) / _totalTaskCount;
                        }
                        else
                        {
                            return 0f;
                        }
                }
            }
        }

        public void Add(Task task)
        {
            // Tasks are bound to this scheduler and initialized when they are added, not when they
            // start.
            task.Setup(this);
            task.Init();

            _taskQueue.Enqueue(task);

            _totalTaskCount++;
        }

        public void Interrupt(Task task)
        {
            task.Setup(this);
            task.Init();

            if (_task != null)
            {
                // The displaced task gets OnEnd but not OnRelease or Dispose, so it can resume
                // later through Restart in OnUpdate.
                _task.OnEnd();
                _stackTask.Push(_task);
            }

            _task = task;
            _totalTaskCount++;
        }

        /// <summary>
        /// 再生
        /// </summary>
        public void Play()
        {
            Start();
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            if (_task != null)
            {
                _task.OnRelease();
                _task.Dispose();
                _task = null;
            }

            while (_stackTask.Count > 0)
            {
                Task task = _stackTask.Pop();
                task.Dispose();
            }

            while (_taskQueue.Count > 0)
            {
                Task task = _taskQueue.Dequeue();
                task.Dispose();
            }

            // Clearing the counters lets a later Play report progress from zero.
            _totalTaskCount = 0;
            _queueTaskCompleteCount = 0;

            OnRelease();
        }

        bool RunNextTask()
        {
            if (_taskQueue.Count > 0)
            {
                _task = _taskQueue.Dequeue();
                _task.Start();

                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void OnEnter()
        {
            // With an empty queue no task starts, so the first OnUpdate finds no current task and
            // completes.
            RunNextTask();
        }

        protected override void OnUpdate()
        {
            if (_task == null)
            {
                Complete();
                return;
            }

            _task.Update();

            if (_task.taskStatus == TaskStatus.Complete)
            {
                // Counts every finished task, interrupting ones included, which matches the total
                // used by progress.
                _queueTaskCompleteCount++;
                _task.OnRelease();
                _task.Dispose();
                _task = null;

                // Suspended tasks resume before queued ones, so an interrupted task finishes
                // before any later queued task runs.
                if (_stackTask.Count != 0)
                {
                    _task = _stackTask.Pop();
                    _task.Restart();
                }
                else if (!RunNextTask())
                {
                    Complete();
                }
            }
        }

        public override string ToString()
        {
            using var pool = GenericPool<StringBuilder>.Get(out var stringBuilder);

            // The pooled builder may still hold earlier text, so it is cleared here. The using
            // returns it to the pool on exit.
            stringBuilder.Length = 0;

            if (_task != null)
            {
                stringBuilder.Append(_task.ToString());
            }

            // The Progress line appears only when more than one task has been scheduled.
            if (_totalTaskCount > 1)
            {
                if (stringBuilder.Length != 0)
                {
                    stringBuilder.Append(Environment.NewLine);
                }

                stringBuilder.Append(String.Format("Progress {0}/{1}", _queueTaskCompleteCount, _totalTaskCount));
            }

            return stringBuilder.ToString();
        }

        private Task _task;
        private Stack<Task> _stackTask = new Stack<Task>();
        private Queue<Task> _taskQueue = new Queue<Task>();

        private int _totalTaskCount = 0;
        private int _queueTaskCompleteCount = 0;
    }
}

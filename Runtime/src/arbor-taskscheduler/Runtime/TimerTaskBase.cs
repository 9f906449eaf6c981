/*
 * Completes once the frame time added up since the last start reaches duration, and while running
 * it reports elapsed time over duration as progress.
 */
using System;
using UnityEngine;

namespace Arbor.TaskSystem
{
    /// <summary>
    /// 一定時間が経過するまで待機するタスクの基本クラス
    /// </summary>
    public abstract class TimerTaskBase<T> : Task<T> where T : TimerTaskBase<T>, new()
    {
        public float duration { get; set; }

        public override float progress
        {
            get
            {
                // With duration 1 and 0.25-second frames, progress is 0.5 after two updates; a
                // duration of zero or less falls back to the base value.
                return taskStatus == TaskStatus.Running && duration > 0f ? Math.Min(_elapsedTime / duration, 1f) : base.progress;
            }
        }

        protected override void OnEnter()
        {
            _elapsedTime = 0f;
        }

        protected override void OnUpdate()
        {
            _elapsedTime += Time.deltaTime;

            // A duration of zero or less completes on the first update.
            if (_elapsedTime >= duration)
            {
                Complete();
            }
        }

        private float _elapsedTime = 0f;
    }
}

/*
 * Pooled task: Get takes an instance from Unity's GenericPool and Dispose returns it to the pool.
 * The base Init reaches the hiding Init hook, where subclasses reset pooled state.
 */
using UnityEngine.Pool;

namespace Arbor.TaskSystem
{
    /// <summary>
    /// プールから取得するタスク
    /// </summary>
    public abstract class Task<T> : Task where T : Task<T>, new()
    {
        public static T Get()
        {
            return GenericPool<T>.Get();
        }

        private protected sealed override void OnInit()
        {
            Init();
        }

        protected new virtual void Init()
        {
        }

        public sealed override void Dispose()
        {
            GenericPool<T>.Release((T)this);
        }
    }
}

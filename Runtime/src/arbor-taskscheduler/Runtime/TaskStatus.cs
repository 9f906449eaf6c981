/*
 * A task's states: idle before starting, running, then complete.
 */
namespace Arbor.TaskSystem
{
    /// <summary>
    /// タスクの状態
    /// </summary>
    public enum TaskStatus
    {
        Idle,
        Running,
        Complete,
    }
}

namespace Arbor.TaskSystem
{
    /// <summary>
    /// 一定時間が経過するまで待機するタスク
    /// </summary>
    public sealed class TimerTask : TimerTaskBase<TimerTask>
    {
    }
}

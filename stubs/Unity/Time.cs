// Stand-in for UnityEngine.Time (Unity can't be had here): the host's frame loop sets deltaTime.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; set; }
    }
}

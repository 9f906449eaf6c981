// Stand-in for UnityEngine (Unity can't be had here): objects, the platform and the input enums that the project reads.
using System;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class MonoBehaviour : Object
    {
    }

    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        WindowsPlayer,
        WindowsEditor,
        LinuxPlayer,
        LinuxEditor,
    }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;

        // read-only in Unity; settable here so that the host can pick the version
        public static string unityVersion { get; set; } = "2022.3.0f1";
    }

    [Flags]
    public enum EventModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Command = 8,
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
    }
}

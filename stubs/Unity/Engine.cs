// Stand-in for UnityEngine (Unity can't be had here): objects (with their hide flags), textures, GUI contents, the error log (standard error), the platform and the input enums that the project reads.
using System;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceID;
        readonly int m_InstanceID = ++s_NextInstanceID;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;
    }

    // blank: nothing is drawn here
    public class Texture : Object
    {
        protected Texture()
        {
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
        }
    }

    public class GUIContent
    {
        public string text { get; set; }

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public class MonoBehaviour : Object
    {
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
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
        /// <summary>
        /// Always LinuxEditor in this stub; Unity reports the platform that is actually running.
        /// </summary>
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

    [Flags]
    public enum HideFlags
    {
        None = 0,
        NotEditable = 8,
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
    }
}

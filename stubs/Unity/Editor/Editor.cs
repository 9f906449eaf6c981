// Stand-in for the UnityEditor parts that the project calls (Unity can't be had here): windows, undo groups and their names, the Unity version.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public class EditorWindow : UnityEngine.Object
    {
        static readonly List<EditorWindow> s_OpenWindows = new List<EditorWindow>();

        public VisualElement rootVisualElement { get; } = new VisualElement();
        public Rect position { get; set; } = new Rect(0f, 0f, 800f, 600f);

        // the open window of the type, or a new one
        public static T GetWindow<T>() where T : EditorWindow, new()
        {
            foreach (var window in s_OpenWindows)
            {
                if (window is T found) return found;
            }
            var newWindow = new T();
            s_OpenWindows.Add(newWindow);
            return newWindow;
        }

        public void Show()
        {
        }

        public void Close()
        {
            s_OpenWindows.Remove(this);
        }
    }

    public static class Undo
    {
        static int s_CurrentGroup;
        static string s_CurrentGroupName = "";

        public static void IncrementCurrentGroup()
        {
            s_CurrentGroup++;
            s_CurrentGroupName = "";
        }

        // records only the name: the objects are not copied
        public static void RecordObject(UnityEngine.Object objectToUndo, string name)
        {
            s_CurrentGroupName = name;
        }

        public static string GetCurrentGroupName() => s_CurrentGroupName;
    }

    public static class EditorGUIUtility
    {
        // no effect: there is no real mouse here
        public static void SetWantsMouseJumping(int wants)
        {
        }
    }
}

namespace UnityEditorInternal
{
    public static class InternalEditorUtility
    {
        // "2022.3.6f1" → 2022.3.6
        public static Version GetUnityVersion()
        {
            var match = Regex.Match(Application.unityVersion, @"^(\d+)\.(\d+)\.(\d+)");
            return new Version(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value));
        }
    }
}

// Stand-in for the UnityEditor parts that the project calls (Unity can't be had here): windows, menus, undo groups and their names,
// serialized objects over an object's public fields, the types of the loaded assemblies, the Unity version.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public class EditorWindow : UnityEngine.Object
    {
        static readonly List<EditorWindow> s_OpenWindows = new List<EditorWindow>();

        public VisualElement rootVisualElement { get; } = new VisualElement { isPanelRoot = true };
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

        // as Unity, calls the window's OnDestroy message
        public void Close()
        {
            s_OpenWindows.Remove(this);
            GetType().GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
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

        public static int GetCurrentGroup() => s_CurrentGroup;

        // the groups after groupIndex become one with it
        public static void CollapseUndoOperations(int groupIndex)
        {
            s_CurrentGroup = groupIndex;
        }
    }

    public static class TypeCache
    {
        // the types of the loaded assemblies that derive from parentType
        public static IList<Type> GetTypesDerivedFrom(Type parentType)
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(GetTypes).Where(type => type != parentType && parentType.IsAssignableFrom(type)).ToList();
        }

        static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }
    }

    public static class EditorUtility
    {
        // nothing is saved here
        public static void SetDirty(UnityEngine.Object target)
        {
        }
    }

    public static class DragAndDrop
    {
        // no effect: nothing is dragged out of the window here
        public static void PrepareStartDrag()
        {
        }
    }

    // the menu is not drawn: the one last shown stays in shownMenu, and the host picks an item of it by its text
    public sealed class GenericMenu
    {
        public delegate void MenuFunction();

        // a disabled item has no function; a separator is an item of its path with no function
        public sealed class MenuItem
        {
            public string text;
            public bool on;
            public MenuFunction func;
        }

        readonly List<MenuItem> m_Items = new List<MenuItem>();

        public static GenericMenu shownMenu { get; private set; }

        public IReadOnlyList<MenuItem> items => m_Items;

        public void AddItem(GUIContent content, bool on, MenuFunction func)
        {
            m_Items.Add(new MenuItem { text = content.text, on = on, func = func });
        }

        public void AddDisabledItem(GUIContent content, bool on = false)
        {
            m_Items.Add(new MenuItem { text = content.text, on = on });
        }

        public void AddSeparator(string path)
        {
            m_Items.Add(new MenuItem { text = path });
        }

        public void ShowAsContext()
        {
            shownMenu = this;
        }

        public void DropDown(Rect position)
        {
            shownMenu = this;
        }

        // the host picks the enabled item of the text: the menu closes and calls its function
        public void Pick(string text)
        {
            shownMenu = null;
            m_Items.Find(item => item.text == text && item.func != null).func();
        }
    }

    public class SerializedObject
    {
        public UnityEngine.Object[] targetObjects { get; }

        public SerializedObject(UnityEngine.Object obj)
        {
            targetObjects = new[] { obj };
        }

        // the public field of the name, or null
        public SerializedProperty FindProperty(string propertyPath)
        {
            return targetObjects[0].GetType().GetField(propertyPath) != null ? new SerializedProperty(this, propertyPath) : null;
        }
    }

    public class SerializedProperty
    {
        public SerializedObject serializedObject { get; }
        public string propertyPath { get; }

        internal SerializedProperty(SerializedObject serializedObject, string propertyPath)
        {
            this.serializedObject = serializedObject;
            this.propertyPath = propertyPath;
        }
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

/*
 * Checks the window's hierarchy tree: it lists the open graph and its sub state machines, renames
 * a graph through a double click and a text field, and keeps each item's name in sync with its
 * graph until the window that made it is reopened or closed.
 */
using System.Linq;
using Arbor;
using ArborEditor;
using ArborEditor.IMGUI.Controls;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// the open graph "Main": A holds a sub state machine "Sub" inside it, B one "Ext" external to it; the tree's rows are 16 high
public class HierarchyTests : StateMachineWindowTest
{
    readonly SubStateMachine m_Sub;

    public HierarchyTests()
    {
        m_StateMachine.graphName = "Main";
        m_Sub = m_StateA.AddBehaviour<SubStateMachine>();
        m_Sub.subStateMachine.graphName = "Sub";
        var external = m_StateB.AddBehaviour<SubStateMachine>();
        external.subStateMachine.graphName = "Ext";
        external.isExternal = true;
        OpenWindow();
    }

    TreeView Tree() => m_Window.rootVisualElement.Q<TreeView>();

    string[] Names() => Tree().items.Select(item => item.displayName).ToArray();

    void Rename(int row, string name)
    {
        // Double-clicks at x 10 in the middle of the row (row times 16 plus 8); if no text field
        // appears, the item is not editable and nothing is typed.
        Tree().SendEvent(new MouseDownEvent { mousePosition = Tree().LocalToWorld(new Vector2(10f, row * 16f + 8f)), clickCount = 2 });
        var field = Tree().Q<TextField>();
        if (field == null) return;
        field.value = name;
        // Return commits the typed name to the graph and closes the field.
        field.SendEvent(new KeyDownEvent { keyCode = KeyCode.Return });
    }

    [Fact]
    public void TheTreeShowsTheGraphAndItsSubGraphs()
    {
        Assert.Equal(new[] { "Main", "Sub", "Ext" }, Names());
    }

    [Fact]
    public void RenamingAnItemRenamesItsGraphWhereItIsEditable()
    {
        Rename(1, "Child");
        Assert.Equal("Child", m_Sub.subStateMachine.graphName);
        Assert.Null(Tree().Q<TextField>());

        // Neither the external graph at row 2 nor the main graph at row 0, once marked
        // NotEditable, takes the new name.
        Rename(2, "Other");
        m_StateMachine.hideFlags = HideFlags.NotEditable;
        Rename(0, "Other");
        Assert.Equal(new[] { "Main", "Child", "Ext" }, Names());
    }

    [Fact]
    public void ItemsFollowTheirGraphsNamesUntilDisposed()
    {
        var oldItem = Tree().items[0];
        m_StateMachine.graphName = "Renamed";
        Assert.Equal("Renamed", oldItem.displayName);

        OpenWindow();
        var item = Tree().items[0];
        m_Window.Close();
        m_StateMachine.graphName = "Again";
        // Once their window has been reopened and closed, items no longer follow renames, so both
        // items keep Renamed.
        Assert.Equal("Renamed", oldItem.displayName);
        Assert.Equal("Renamed", item.displayName);

        // a window that Unity restores closes without having opened a graph
        new ArborEditorWindow().Close();
    }
}

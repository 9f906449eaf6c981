/*
 * Lets the user drag a link out of a behaviour-tree node port with the left mouse button, drawing
 * a temporary Bezier curve that follows the pointer. On release, the curve either connects the
 * port's node to the hovered node or opens a menu to create a new node linked to the port.
 * OnMouseDown starts the branch drag and fixes one end of the curve at the port. OnMouseMove and
 * graph-view changes pass through OnChangeGraph, which moves the free end, snaps it to a hovered
 * node's slot and records that node's ID. OnMouseUp reads the recorded ID, and deactivation or
 * Escape ends the drag. The curve and the drag flag are shared across all these handlers.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEditor;
using UnityEditorInternal;
using ArborEditor;
using ArborEditor.UIElements;
using ArborEditor.BehaviourTree;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using Manipulators;
using Arbor.BehaviourTree;
using Arbor;
using c;

namespace BranchDrag
{
	abstract partial class NodePortElement : VisualElement
	{
		private sealed class BranchDragManipulator : ActivatableManipulator
		{
			public BranchDragManipulator()
			{
				m_BezierTemp = new Bezier2D();
				m_DragMode = false;

				// Only the left mouse button can activate the manipulator.
				activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
			}

			protected override void RegisterCallbacksOnTarget()
			{
				base.RegisterCallbacksOnTarget();

				// The Escape key aborts an active drag, so the key handler is registered and
				// unregistered alongside the base mouse callbacks.
				target.RegisterCallback<KeyDownEvent>(OnKeyDown);
			}

			protected override void UnregisterCallbacksFromTarget()
			{
				base.UnregisterCallbacksFromTarget();

				target.UnregisterCallback<KeyDownEvent>(OnKeyDown);
			}

			protected override void OnChangeGraphView(IChangeGraphViewEvent evt)
			{
				// The view reports its own current mouse position, so the curve and hover target
				// are recomputed even when no mouse move event arrives.
				var graphView = (evt as EventBase).target as GraphView;
				OnChangeGraph(graphView.mousePosition);
			}

			protected override void OnMouseDown(MouseDownEvent evt)
			{
				NodePortElement linkEditor = target as NodePortElement;
				if (linkEditor == null)
				{
					return;
				}

				BehaviourTreeGraphEditor graphEditor = linkEditor.GetGraphEditor();
				// When there is no graph editor or the port is not draggable, m_DragMode stays
				// false, so the later move and up handlers do nothing.
				if (graphEditor != null && linkEditor.IsDraggable())
				{
					// ドラッグ操作を開始する.
					// ドロップ時に実行する処理を記録する.
					graphEditor.BeginDragBranch(linkEditor.link.nodeID, linkEditor.isParentLink);

					// The slot center comes from the port's layout in its parent's coordinates, so
					// it is converted from the parent, while the mouse position is local to the
					// port itself.
					Vector2 fixedPosition = NodePortElement.GetSlotCenter(linkEditor.layout);
					fixedPosition = graphEditor.graphView.ElementToGraph(linkEditor.parent, fixedPosition);
					Vector2 draggablePosition = graphEditor.graphView.ElementToGraph(linkEditor, evt.localMousePosition);

					// A parent-link curve runs from the dragged end to this port, and a child-link
					// curve runs from this port to the dragged end. The offset is added at the
					// start and subtracted at the end, which bends the curve outward from both
					// ends.
					if (linkEditor.isParentLink)
					{
						m_BezierTemp.startPosition = draggablePosition;
						m_BezierTemp.endPosition = fixedPosition;
					}
					else
					{
						m_BezierTemp.startPosition = fixedPosition;
						m_BezierTemp.endPosition = draggablePosition;
					}
					m_BezierTemp.startControl = m_BezierTemp.startPosition + NodePortElement.linkControlOffset;
					m_BezierTemp.endControl = m_BezierTemp.endPosition - NodePortElement.linkControlOffset;

					// ドラッグ中のリンクを描画する.
					graphEditor.DragBranchBezier(m_BezierTemp);

					m_DragMode = true;
				}
				else
				{
					m_DragMode = false;
				}

				// イベントの伝搬を止める.
				evt.StopPropagation();
			}

			void OnChangeGraph(Vector2 mousePosition)
			{
				NodePortElement linkEditor = target as NodePortElement;
				if (linkEditor == null)
				{
					return;
				}

				BehaviourTreeGraphEditor graphEditor = linkEditor.GetGraphEditor();

				Node hoverNode = null;
				// The search runs in the port's direction: a parent port looks for a parent
				// candidate, and a child port looks for a child candidate.
				if (linkEditor.isParentLink)
				{
					hoverNode = graphEditor.GetHoverParentNode(linkEditor.link.treeNode, mousePosition);
				}
				else
				{
					hoverNode = graphEditor.GetHoverChildNode(linkEditor.link.treeNode, mousePosition);
				}

				// ドラッグ操作中のリンクの位置を更新する.
				Vector2 fixedPosition = Vector2.zero;
				// Over a node, the free end snaps to the hovered node's opposite slot. Otherwise
				// the hover ID is set to 0 and the end follows the mouse.
				if (hoverNode != null)
				{
					graphEditor.DragBranchHoverID(hoverNode.nodeID);

					var nodeLinkEditor = graphEditor.GetNodeEditor(hoverNode) as TreeNodeBaseEditor;

					if (linkEditor.isParentLink)
					{
						fixedPosition = NodePortElement.GetSlotCenter(nodeLinkEditor.childLinkSlotPosition);
					}
					else
					{
						fixedPosition = NodePortElement.GetSlotCenter(nodeLinkEditor.parentLinkSlotPosition);
					}
				}
				else
				{
					graphEditor.DragBranchHoverID(0);
					fixedPosition = mousePosition;
				}

				// Only the end chosen as draggable in OnMouseDown moves, together with its control
				// point. The port end keeps its position.
				if (linkEditor.isParentLink)
				{
					m_BezierTemp.startPosition = fixedPosition;
					m_BezierTemp.startControl = m_BezierTemp.startPosition + NodePortElement.linkControlOffset;
				}
				else
				{
					m_BezierTemp.endPosition = fixedPosition;
					m_BezierTemp.endControl = m_BezierTemp.endPosition - NodePortElement.linkControlOffset;
				}

				graphEditor.DragBranchBezier(m_BezierTemp);
			}

			protected override void OnMouseMove(MouseMoveEvent evt)
			{
				NodePortElement linkEditor = target as NodePortElement;
				if (linkEditor == null)
				{
					return;
				}

				BehaviourTreeGraphEditor graphEditor = linkEditor.GetGraphEditor();
				// Updates happen only while a drag started by OnMouseDown is in progress.
				if (graphEditor != null && m_DragMode)
				{
					// ドラッグ操作を始める段取りを整える.
					DragAndDrop.PrepareStartDrag();

					GraphView graphView = graphEditor.graphView;
					Vector2 mousePosition = graphView.ElementToGraph(linkEditor, evt.localMousePosition);

					OnChangeGraph(mousePosition);
				}

				// イベントの伝搬を止める.
				evt.StopPropagation();
			}

			protected override void OnMouseUp(MouseUpEvent evt)
			{
				NodePortElement linkEditor = target as NodePortElement;
				if (linkEditor == null)
				{
					return;
				}

				BehaviourTreeGraphEditor graphEditor = linkEditor.GetGraphEditor();
				if (graphEditor != null && m_DragMode)
				{
					var bt = graphEditor.nodeGraph as BehaviourTreeInternal;

					// This is the ID recorded by the last OnChangeGraph call. If the lookup yields
					// no TreeNodeBase, the creation menu is shown instead.
					var hoverID = graphEditor.GetDragBranchHoverID();
					var node = bt.GetNodeFromID(hoverID) as TreeNodeBase;
					if (node != null)
					{
						// リンク位置にノードが存在する場合は、ノードとノードを接続する.
						if (!linkEditor.IsLinked(hoverID))
						{
							// The direction follows the port. For example, dropping the parent
							// port of node A onto node B makes B the parent and A the child.
							var parent = linkEditor.isParentLink ? node : linkEditor.link.treeNode;
							var child = linkEditor.isParentLink ? linkEditor.link.treeNode : node;

							// A link that would create a cycle is refused with an error log
							// instead of being made.
							if (bt.CheckLoop(parent, child))
							{
								Debug.LogError(EditorMessages.GetCantLinkNodeMessage());
							}
							else
							{
								linkEditor.LinkNode(parent, child, m_BezierTemp);
							}
						}
					}
					else
					{
						// リンク位置にノードが存在しない場合は、ノード作成メニューを表示する.
						var menu = new GenericMenu();

						// The menu is anchored at the pointer's screen position, and the same
						// point is converted back to graph coordinates as the place to create the
						// node.
						Vector2 pointerPosition = linkEditor.LocalToScreen(evt.localMousePosition);
						Vector2 createPosition = graphEditor.graphView.ScreenToGraph(pointerPosition);
						Rect buttonRect = new Rect(pointerPosition, Vector2.zero);

						GenericMenu.MenuFunction onClick = () =>
						{
							graphEditor.ClearSelection();
							graphEditor.isSelectionChanged = true;

							// EndDrag is passed to the creation window as a callback, so the
							// branch drag can be ended from there.
							CompositeBehaviourMenuWindow.instance.ShowWindow(createPosition, buttonRect, OnSelectCreateNode, null, EndDrag);
						};

						GenericMenu.MenuFunction onClickAction = () =>
						{
							graphEditor.ClearSelection();
							graphEditor.isSelectionChanged = true;

							ActionBehaviourMenuWindow.instance.ShowWindow(createPosition, buttonRect, OnSelectCreateActionNode, null, EndDrag);
						};

						menu.AddItem(EditorContents.createComposite, false, onClick);
						// Action nodes are offered only for child ports, because
						// OnSelectCreateActionNode always links the new node as the child.
						if (!linkEditor.isParentLink)
						{
							menu.AddItem(EditorContents.createAction, false, onClickAction);
						}

						if (linkEditor.CanSetFragmentNode()) {
							menu.AddSeparator(EditorMessages.GetMenuSeparator());
							menu.AddItem(linkEditor.GetFragmentMenuContent(), false, linkEditor.OnSelectFragmentMenu);
						}

						menu.ShowAsContext();
					}
				}
			}

			protected override void OnDeactivate()
			{
				// The base deactivation runs first, then the graph's branch drag is ended and the
				// drag flag is cleared.
				base.OnDeactivate();

				NodePortElement linkEditor = target as NodePortElement;
				if (linkEditor == null)
				{
					return;
				}

				BehaviourTreeGraphEditor graphEditor = linkEditor.GetGraphEditor();
				if (graphEditor != null)
				{
					// ドラッグ操作を終了する.
					graphEditor.EndDragBranch();
				}

				m_DragMode = false;
			}

			void OnKeyDown(KeyDownEvent evt)
			{
				// Escape is handled only while a drag is active. Otherwise the key event
				// propagates normally.
				if (!IsActive())
				{
					return;
				}

				if (evt.keyCode == KeyCode.Escape)
				{
					Abort();

					// イベントの伝搬を止める.
					evt.StopPropagation();
				}
			}

			/// <summary>
			/// Only the graph's drag state is ended here. m_DragMode is left for OnDeactivate to
			/// clear.
			/// </summary>
			void EndDrag()
			{
				NodePortElement linkEditor = target as NodePortElement;
				if (linkEditor == null)
				{
					return;
				}

				BehaviourTreeGraphEditor graphEditor = linkEditor.GetGraphEditor();

				// ドラッグ操作を終了する.
				graphEditor.EndDragBranch();
			}

			void OnSelectCreateNode(Vector2 position, Type nodeType)
			{
				NodePortElement linkEditor = target as NodePortElement;
				if (linkEditor == null)
				{
					return;
				}

				BehaviourTreeGraphEditor graphEditor = linkEditor.GetGraphEditor();

				// undoの操作対象を記録する.
				Undo.IncrementCurrentGroup();
				// Creating the node and linking it are gathered into one undo group and collapsed
				// at the end, so a single undo reverts both.
				int undoGroup = Undo.GetCurrentGroup();

				// ノードを作成して、リンクを接続する.
				position -= new Vector2(Node.defaultWidth * 0.5f, linkEditor.isParentLink ? 93f : 0f);
				var newNode = graphEditor.CreateComposite(position, nodeType);

				// The parent and child roles follow the port direction, as in OnMouseUp.
				var parent = linkEditor.isParentLink ? newNode as TreeNodeBase : linkEditor.link.treeNode;
				var child = linkEditor.isParentLink ? linkEditor.link.treeNode : newNode as TreeNodeBase;

				linkEditor.LinkNode(parent, child, m_BezierTemp);

				// undoの操作をマージする.
				Undo.CollapseUndoOperations(undoGroup);
			}

			void OnSelectCreateActionNode(Vector2 position, Type nodeType)
			{
				NodePortElement linkEditor = target as NodePortElement;
				if (linkEditor == null)
				{
					return;
				}

				BehaviourTreeGraphEditor graphEditor = linkEditor.GetGraphEditor();

				// undoの操作対象を記録する.
				Undo.IncrementCurrentGroup();
				int undoGroup = Undo.GetCurrentGroup();

				// ノードを作成して、リンクを接続する.
				position -= new Vector2(Node.defaultWidth * 0.5f, 0);
				var newNode = graphEditor.CreateAction(position, nodeType);

				// The new action node always becomes the child of this port's node.
				linkEditor.LinkNode(linkEditor.link.treeNode, newNode, m_BezierTemp);

				// undoの操作をマージする.
				Undo.CollapseUndoOperations(undoGroup);
			}

			/// <summary>
			/// The in-progress curve: it is set in OnMouseDown, updated by OnChangeGraph and handed
			/// to LinkNode.
			/// </summary>
			Bezier2D m_BezierTemp;
			/// <summary>
			/// This flag is true only after a mouse down on a draggable port, and it is cleared on
			/// deactivation.
			/// </summary>
			bool m_DragMode;
		}
	}
}

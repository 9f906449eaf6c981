/*
 * A left-button drag manipulator lets the user draw a new branch from a link slot of a
 * behaviour-tree node view. A mouse press starts a drag only when the link's branch is inactive,
 * and it seeds a Bezier curve between the slot and the cursor. Mouse moves and graph-view changes
 * move the free end of the curve, snapping it to a hovered node's slot and storing that node's ID
 * in the editor. On release, the link connects to the stored node after a loop check, or a context
 * menu offers to create and link a composite or action node, or to disconnect. Deactivation,
 * Escape and closing the menu end the editor's drag state.
 */
using App.ParentLinks;
using Arbor;
using Arbor.BehaviourTree;
using ArborEditor.BehaviourTree;
using ArborEditor.UIElements;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using c;

namespace App.BranchLinks
{
	abstract partial class BranchLinkElement : VisualElement
	{
		sealed class BranchDragManipulator : ActivatableManipulator
		{
			public BranchDragManipulator()
			{
				bezier = new Bezier2D();
				isDragging = false;

				// Only the left mouse button activates the drag.
				activators.Add(new ManipulatorActivationFilter { button = UnityEngine.UIElements.MouseButton.LeftMouse });
			}

			protected override void RegisterCallbacksOnTarget()
			{
				base.RegisterCallbacksOnTarget();

				// Key events are watched so that Escape can cancel a drag that is in progress.
				target.RegisterCallback<KeyDownEvent>(OnKeyDownEvent);
			}

			protected override void UnregisterCallbacksFromTarget()
			{
				base.UnregisterCallbacksFromTarget();

				target.UnregisterCallback<KeyDownEvent>(OnKeyDownEvent);
			}

			/// <summary>
			/// When the graph view changes during a drag, the free end is recomputed from the
			/// view's stored mouse position, so the curve stays under the cursor in graph
			/// coordinates.
			/// </summary>
			protected override void OnChangeGraphView(IChangeGraphViewEvent evt)
			{
				EventBase eventBase = evt as EventBase;
				GraphView graphView = eventBase.target as GraphView;

				OnDrag(graphView.mousePosition);
			}

			protected override void OnMouseDown(MouseDownEvent evt)
			{
				BranchLinkElement nodeViewConnector = target as BranchLinkElement;
				if (nodeViewConnector == null)
				{
					return;
				}

				BehaviourTreeGraphEditor editor = nodeViewConnector.GetTreeGraphEditor();
				// A drag starts only when an editor exists and the branch is inactive; otherwise
				// isDragging stays false, so later moves and the release do nothing.
				if (editor != null && nodeViewConnector.IsBranchInactive())
				{
					editor.BeginDragBranch(nodeViewConnector.viewParent.nodeID, nodeViewConnector.isChildLink);

					Vector2 localSlotPosition = GetSlotLocalPosition(nodeViewConnector.layout);
					Vector2 slotPosition = editor.graphView.ElementToGraph(nodeViewConnector.parent, localSlotPosition);
					Vector2 mousePosition = editor.graphView.ElementToGraph(nodeViewConnector, evt.localMousePosition);

					// A child link draws from the cursor toward its own slot, so the slot is the
					// curve's end; a parent-side link starts at its slot.
					if (nodeViewConnector.isChildLink)
					{
						bezier.startPosition = mousePosition;
						bezier.endPosition = slotPosition;
					}
					else
					{
						bezier.startPosition = slotPosition;
						bezier.endPosition = mousePosition;
					}
					// The two controls are offset by bezierVector in opposite directions from
					// their endpoints; OnDrag and UpdateBranchEndPoint use the same rule.
					bezier.startControl = bezier.startPosition + bezierVector;
					bezier.endControl = bezier.endPosition - bezierVector;
					editor.DragBranchBezier(bezier);

					isDragging = true;
				}
				else
				{
					isDragging = false;
				}

				evt.StopPropagation();
			}

			void OnDrag(Vector2 mousePosition)
			{
				BranchLinkElement nodeViewConnector = target as BranchLinkElement;
				if (nodeViewConnector == null)
				{
					return;
				}

				BehaviourTreeGraphEditor editor = nodeViewConnector.GetTreeGraphEditor();

				// A child link can only attach to a hovered parent candidate, and a parent-side
				// link only to a hovered child candidate.
				Node hoverNode = nodeViewConnector.isChildLink ? editor.GetHoverParentNode(nodeViewConnector.viewParent.treeNode, mousePosition) : editor.GetHoverChildNode(nodeViewConnector.viewParent.treeNode, mousePosition);
				Vector2 slotPosition = Vector2.zero;
				if (hoverNode != null)
				{
					editor.DragBranchHoverID(hoverNode.nodeID);

					TreeNodeBaseEditor viewNode = editor.GetNodeEditor(hoverNode) as TreeNodeBaseEditor;
					if (nodeViewConnector.isChildLink)
					{
						slotPosition = GetSlotLocalPosition(viewNode.childLinkSlotPosition);
					}
					else
					{
						slotPosition = GetSlotLocalPosition(viewNode.parentLinkSlotPosition);
					}
				}
				else
				{
					// Hover ID 0 marks "no target", so the moving end follows the raw mouse
					// position.
					editor.DragBranchHoverID(0);
					slotPosition = mousePosition;
				}

				// Only the end that follows the cursor changes; the end fixed at mouse down stays
				// put.
				if (nodeViewConnector.isChildLink)
				{
					bezier.startPosition = slotPosition;
					bezier.startControl = bezier.startPosition + bezierVector;
				}
				else
				{
					bezier.endPosition = slotPosition;
					bezier.endControl = bezier.endPosition - bezierVector;
				}

				editor.DragBranchBezier(bezier);
			}

			protected override void OnMouseMove(MouseMoveEvent evt)
			{
				BranchLinkElement nodeViewConnector = target as BranchLinkElement;
				if (nodeViewConnector == null)
				{
					return;
				}

				BehaviourTreeGraphEditor editor = nodeViewConnector.GetTreeGraphEditor();
				if (editor != null && isDragging)
				{
					DragAndDrop.PrepareStartDrag();

					GraphView graphView = editor.graphView;

					Vector2 mousePosition = graphView.ElementToGraph(nodeViewConnector, evt.localMousePosition);
					OnDrag(mousePosition);
				}

				evt.StopPropagation();
			}

			protected override void OnMouseUp(MouseUpEvent evt)
			{
				BranchLinkElement nodeViewConnector = target as BranchLinkElement;
				if (nodeViewConnector == null)
				{
					return;
				}

				BehaviourTreeGraphEditor editor = nodeViewConnector.GetTreeGraphEditor();
				if (editor != null && isDragging)
				{
					BehaviourTreeInternal behaviourTree = editor.nodeGraph as BehaviourTreeInternal;

					// The target is the hover ID stored by the last OnDrag, not a fresh hit test
					// at the release point; if no tree node matches it, the menu branch runs
					// instead.
					int dragHoverNodeID = editor.GetDragBranchHoverID();
					TreeNodeBase hoverNode = behaviourTree.GetNodeFromID(dragHoverNodeID) as TreeNodeBase;

					if (hoverNode != null)
					{
						if (!nodeViewConnector.CheckHilightConnect(dragHoverNodeID))
						{
							// The hovered node becomes the parent for a child link and the child
							// otherwise; if CheckLoop returns true, an error is logged and nothing
							// is connected.
							TreeNodeBase parentNode = nodeViewConnector.isChildLink ? hoverNode : nodeViewConnector.viewParent.treeNode;
							TreeNodeBase childNode = nodeViewConnector.isChildLink ? nodeViewConnector.viewParent.treeNode : hoverNode;
							if (behaviourTree.CheckLoop(parentNode, childNode))
							{
								Debug.LogError(EditorMessages.GetCantLinkNodeMessage());
							}
							else
							{
								nodeViewConnector.ConnectBranch(parentNode, childNode, bezier);
							}
						}
					}
					else
					{
						GenericMenu contextMenu = new GenericMenu();

						// The screen position anchors the popup windows through a zero-size rect,
						// and its graph-space conversion is where a new node is placed.
						Vector2 menuPosition = nodeViewConnector.LocalToScreen(evt.localMousePosition);
						Vector2 mousePosition = editor.graphView.ScreenToGraph(menuPosition);
						Rect activatorRect = new Rect(menuPosition, Vector2.zero);
						contextMenu.AddItem(ArborEditor.EditorContents.createComposite, false, () =>
						{
							editor.ClearSelection();
							editor.isSelectionChanged = true;

							CompositeBehaviourMenuWindow.instance.ShowWindow(mousePosition, activatorRect, OnCompositeMenu, null, OnMenuClosed);
						});
						// Creating an action is offered only for a parent-side link, because
						// OnActionMenu always makes this view's node the parent of the new action.
						if (!nodeViewConnector.isChildLink)
						{
							contextMenu.AddItem(ArborEditor.EditorContents.createAction, false, () =>
							{
								editor.ClearSelection();
								editor.isSelectionChanged = true;

								ActionBehaviourMenuWindow.instance.ShowWindow(mousePosition, activatorRect, OnActionMenu, null, OnMenuClosed);
							});
						}
						// Disconnect appears only when the link is already connected, after a
						// separator.
						if (nodeViewConnector.IsConnected())
						{
							contextMenu.AddSeparator(EditorMessages.GetMenuSeparator());

							contextMenu.AddItem(nodeViewConnector.GetContextMenuDisconnectLabel(), false, nodeViewConnector.RemoveBranch);
						}
						contextMenu.ShowAsContext();
					}
				}
			}

			/// <summary>
			/// Deactivating clears both the editor's drag state and isDragging, so moves made
			/// without a new press are ignored.
			/// </summary>
			protected override void OnDeactivate()
			{
				base.OnDeactivate();

				BranchLinkElement nodeViewConnector = target as BranchLinkElement;
				if (nodeViewConnector == null)
				{
					return;
				}

				BehaviourTreeGraphEditor editor = nodeViewConnector.GetTreeGraphEditor();
				if (editor != null)
				{
					editor.EndDragBranch();
				}

				isDragging = false;
			}

			void OnKeyDownEvent(KeyDownEvent evt)
			{
				// Escape is handled only while the manipulator is active, and its propagation is
				// stopped so nothing else reacts to it.
				if (!IsActive() || evt.keyCode != KeyCode.Escape)
				{
					return;
				}

				Abort();

				evt.StopPropagation();
			}

			void OnMenuClosed()
			{
				BranchLinkElement nodeViewConnector = target as BranchLinkElement;
				if (nodeViewConnector == null)
				{
					return;
				}

				BehaviourTreeGraphEditor editor = nodeViewConnector.GetTreeGraphEditor();

				// Closing a creation window ends the drag that was left open when the menu was
				// shown.
				editor.EndDragBranch();
			}

			void OnCompositeMenu(Vector2 position, Type type)
			{
				BranchLinkElement nodeViewConnector = target as BranchLinkElement;
				if (nodeViewConnector == null)
				{
					return;
				}

				BehaviourTreeGraphEditor editor = nodeViewConnector.GetTreeGraphEditor();

				// Creating the node and connecting it are collapsed into one undo group, so a
				// single undo removes both.
				Undo.IncrementCurrentGroup();
				int undoGroup = Undo.GetCurrentGroup();

				// The new node is centred horizontally on the drop point; for a child link it is
				// also shifted up by 93, so the new parent sits above the cursor.
				Vector2 createPosition = position - new Vector2(Node.defaultWidth * 0.5f, nodeViewConnector.isChildLink ? 93f : 0f);

				CompositeNode compositeNode = editor.CreateComposite(createPosition, type);

				TreeNodeBase parentNode = nodeViewConnector.isChildLink ? compositeNode : nodeViewConnector.viewParent.treeNode;
				TreeNodeBase childNode = nodeViewConnector.isChildLink ? nodeViewConnector.viewParent.treeNode : compositeNode;

				// The curve reused here is the one last shaped by OnDrag.
				nodeViewConnector.ConnectBranch(parentNode, childNode, bezier);

				Undo.CollapseUndoOperations(undoGroup);
			}

			void OnActionMenu(Vector2 position, Type type)
			{
				BranchLinkElement nodeViewConnector = target as BranchLinkElement;
				if (nodeViewConnector == null)
				{
					return;
				}

				BehaviourTreeGraphEditor editor = nodeViewConnector.GetTreeGraphEditor();

				Undo.IncrementCurrentGroup();
				int undoGroup = Undo.GetCurrentGroup();

				// An action is always a child, so it is only centred horizontally, with no
				// vertical shift.
				Vector2 createPosition = position - new Vector2(Node.defaultWidth * 0.5f, 0f);

				ActionNode actionNode = editor.CreateAction(createPosition, type);

				TreeNodeBase parentNode = nodeViewConnector.viewParent.treeNode;
				TreeNodeBase childNode = actionNode;

				nodeViewConnector.ConnectBranch(parentNode, childNode, bezier);

				Undo.CollapseUndoOperations(undoGroup);
			}

			/// <summary>
			/// The curve is shared across the press, the drag and the menu callbacks for one
			/// gesture.
			/// </summary>
			Bezier2D bezier;

			bool isDragging;
		}
	}
}

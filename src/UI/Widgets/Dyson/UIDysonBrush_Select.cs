/*
 * Picks Dyson sphere nodes, frames and shells under the mouse, highlights the one hovered, keeps
 * the one clicked as the selection, and deletes it on the Delete key. Each update does ray casts
 * over the sphere's layers and stores the hit as a layer id plus one of a node, frame or shell id,
 * where 0 means none. The cast and selected gizmo properties pass their old and new objects to the
 * sphere's UpdateStates, with flag 1 for hover and 2 for selection. The selection ids then decide
 * what the panel shows and what the delete methods remove.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class UIDysonBrush_Select : UIDysonBrush
{
	/// <summary>
	/// Layer id of the current selection; 0 means no selection. It is set together with at most one
	/// nonzero node, frame or shell id.
	/// </summary>
	public int selectedLayerId;

	public int selectedNodeId;

	public int selectedFrameId;

	public int selectedShellId;

	private const float kMaxFrameLen = 0.518f;

	/// <summary>
	/// Radius of the sphere around each node that the mouse ray must hit, measured where nodes sit
	/// on a unit sphere.
	/// </summary>
	private const float kTestRadius = 0.017f;

	/// <summary>
	/// Squared distance limit for picking a frame; it equals kTestRadius squared (0.017 × 0.017 =
	/// 0.000289).
	/// </summary>
	private const float kTestRadius2 = 0.00028900002f;

	/// <summary>
	/// Scratch lists reused on each update; each pick clears them before and after use.
	/// </summary>
	private List<DysonFrame> _tmp_frame_list;

	private List<DysonShell> _tmp_shell_list;

	/// <summary>
	/// Ids of shells that a frame deletion must remove first.
	/// </summary>
	private List<int> _del_shell_list;

	/// <summary>
	/// Hover targets, written only through the castXxxGizmo properties so that the sphere's state
	/// flags follow them.
	/// </summary>
	private DysonNode _castNodeGizmo;

	private DysonFrame _castFrameGizmo;

	private DysonShell _castShellGizmo;

	/// <summary>
	/// Selection targets, written only through the selectedXxxGizmo properties, which pass state
	/// flag 2 to the sphere.
	/// </summary>
	private DysonNode _selectedNodeGizmo;

	private DysonFrame _selectedFrameGizmo;

	private DysonShell _selectedShellGizmo;

	public UIDysonBrush_Select()
	{
	}

	protected override bool _OnInit()
	{
		this._tmp_frame_list = new List<DysonFrame>();
		this._tmp_shell_list = new List<DysonShell>();
		this._del_shell_list = new List<int>();
		return true;
	}

	protected override void _OnFree()
	{
		this._tmp_frame_list.Clear();
		this._tmp_frame_list = null;
		this._tmp_shell_list.Clear();
		this._tmp_shell_list = null;
		this._del_shell_list.Clear();
		this._del_shell_list = null;
	}

	/// <summary>
	/// Going through the setters, not the fields, lets the sphere receive the clearing calls for
	/// any gizmo still held.
	/// </summary>
	protected override void _OnOpen()
	{
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
		this.selectedNodeGizmo = null;
		this.selectedFrameGizmo = null;
		this.selectedShellGizmo = null;
	}

	/// <summary>
	/// Deselect(false) skips the panel calls, so the panel is cleared directly just after.
	/// </summary>
	protected override void _OnClose()
	{
		this.Deselect(false);
		this.selectedNodeId = 0;
		this.selectedFrameId = 0;
		this.selectedShellId = 0;
		this.dysonPanel.SetSelectedNode(null);
		this.dysonPanel.SetSelectedFrame(null);
		this.dysonPanel.SetSelectedShell(null);
		this._tmp_frame_list.Clear();
		this._tmp_shell_list.Clear();
		this._del_shell_list.Clear();
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
		this.selectedNodeGizmo = null;
		this.selectedFrameGizmo = null;
		this.selectedShellGizmo = null;
	}

	/// <summary>
	/// Runs every frame: first finds the hover target and applies clicks, then pushes the stored
	/// selection to the panel and gizmos and handles Delete.
	/// </summary>
	protected override void _OnUpdate()
	{
		UIDysonDrawingGrid[] drawingGrids = this.dysonPanel.drawingGrids;
		Camera screenCamera = this.dysonPanel.screenCamera;
		// While the UI block zone is active, only the hover is cleared; the existing selection
		// stays.
		if (!UIBlockZone.blocked)
		{
			// Largest ray distance still accepted; each node hit narrows it so that later
			// candidates must lie within the last hit.
			float maxValue = 20000f;
			// num is the layer id of the hit, num2 the node id, num3 the frame id, num4 the shell
			// id; 0 means nothing found.
			int num = 0;
			int num2 = 0;
			int num3 = 0;
			int num4 = 0;
			DysonSphereLayer dysonSphereLayer = null;
			// First pass walks layersSorted from last to first, stops at the first layer with any
			// hit, and tests only elements facing the camera.
			for (int i = this.dysonSphere.layersSorted.Length - 1; i >= 0; i--)
			{
				DysonSphereLayer dysonSphereLayer2 = this.dysonSphere.layersSorted[i];
				if (dysonSphereLayer2 != null)
				{
					int id = dysonSphereLayer2.id;
					Ray ray = screenCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);
					Ray ray2 = ray;
					// Dividing the origin by orbitRadius × 0.00025 moves the ray into the space
					// where node positions are unit vectors, so one kTestRadius serves every
					// layer.
					ray2.origin /= (float)((double)dysonSphereLayer2.orbitRadius * 0.00025);
					for (int j = 1; j < dysonSphereLayer2.nodeCursor; j++)
					{
						// Slot 0 is skipped, and a slot counts only when its node's id matches its
						// index.
						if (dysonSphereLayer2.nodePool[j] != null && dysonSphereLayer2.nodePool[j].id == j)
						{
							Vector3 normalized = dysonSphereLayer2.currentRotation * dysonSphereLayer2.nodePool[j].pos.normalized;
							// A negative dot product means the node's rotated direction faces
							// against the ray, so only nodes on the near side are tried here.
							if (Vector3.Dot(ray2.direction, normalized) < 0f)
							{
								RCHCPU rchcpu;
								if (Phys.RayCastSphere(ray2.origin, ray2.direction, maxValue, normalized, kTestRadius, out rchcpu))
								{
									// The hit distance is scaled back by the same layer factor
									// before it becomes the new limit.
									maxValue = rchcpu.dist * (float)((double)dysonSphereLayer2.orbitRadius * 0.00025);
									num2 = j;
									num = id;
									dysonSphereLayer = dysonSphereLayer2;
								}
							}
						}
					}
					// Frames and shells are tried only when this layer gave no node hit, so nodes
					// take priority over them.
					if (num2 == 0)
					{
						this._tmp_frame_list.Clear();
						this._tmp_shell_list.Clear();
						UIDysonDrawingGrid uidysonDrawingGrid = drawingGrids[0];
						Vector3 vector;
						// The grid ray cast gets this layer's rotation and radius and yields a
						// point compared with unrotated unit node positions; the last argument is
						// true here and false in the second pass.
						if (uidysonDrawingGrid.RayCast(ray, dysonSphereLayer2.currentRotation, dysonSphereLayer2.orbitRadius, out vector, true))
						{
							// Only nodes within this squared distance of the hit point supply
							// candidate frames and shells; Contains keeps each candidate once even
							// when it borders several nearby nodes.
							double num5 = 0.1609944041496277;
							for (int k = 1; k < dysonSphereLayer2.nodeCursor; k++)
							{
								DysonNode dysonNode = dysonSphereLayer2.nodePool[k];
								if (dysonNode != null && dysonNode.id == k)
								{
									Vector3 normalized2 = dysonSphereLayer2.nodePool[k].pos.normalized;
									float num6 = (normalized2 - vector).sqrMagnitude;
									if ((double)num6 < num5)
									{
										List<DysonFrame> frames = dysonNode.frames;
										for (int l = 0; l < frames.Count; l++)
										{
											if (!this._tmp_frame_list.Contains(frames[l]))
											{
												this._tmp_frame_list.Add(frames[l]);
											}
										}
										List<DysonShell> shells = dysonNode.shells;
										for (int m = 0; m < shells.Count; m++)
										{
											if (!this._tmp_shell_list.Contains(shells[m]))
											{
												this._tmp_shell_list.Add(shells[m]);
											}
										}
									}
								}
							}
							// Each frame is tested segment by segment on unit-length points; the
							// closest segment under kTestRadius2 wins.
							float num7 = kTestRadius2;
							DysonFrame dysonFrame = null;
							DysonShell dysonShell = null;
							foreach (DysonFrame dysonFrame2 in this._tmp_frame_list)
							{
								List<Vector3> segments = dysonFrame2.GetSegments();
								for (int n = 0; n < segments.Count - 1; n++)
								{
									Vector3 normalized3 = segments[n].normalized;
									Vector3 normalized4 = segments[n + 1].normalized;
									float num8 = UIDysonBrush_Select.PointToSegmentSqr(normalized3, normalized4, vector);
									if (num8 < num7)
									{
										num7 = num8;
										dysonFrame = dysonFrame2;
									}
								}
							}
							// A frame hit takes priority; shells are tested only when no frame was
							// close enough.
							if (dysonFrame != null)
							{
								num3 = dysonFrame.id;
								num = id;
								dysonSphereLayer = dysonSphereLayer2;
							}
							else
							{
								foreach (DysonShell dysonShell2 in this._tmp_shell_list)
								{
									// The unit hit point is scaled by orbitRadius before testing,
									// and the first shell that contains it is taken.
									VectorLF3 p = (VectorLF3)(vector * dysonSphereLayer2.orbitRadius);
									if (dysonShell2.IsPointInShell(p))
									{
										dysonShell = dysonShell2;
										break;
									}
								}
								if (dysonShell != null)
								{
									num4 = dysonShell.id;
									num = id;
									dysonSphereLayer = dysonSphereLayer2;
								}
							}
						}
						this._tmp_frame_list.Clear();
						this._tmp_shell_list.Clear();
					}
				}
				// Stopping at the first layer with any hit means a hit in a later layer of
				// layersSorted hides layers before it.
				if (dysonSphereLayer != null)
				{
					break;
				}
			}
			// Second pass runs only when the first found nothing: it walks layersSorted from first
			// to last and repeats the same tests for the far side.
			if (dysonSphereLayer == null)
			{
				for (int num9 = 0; num9 < this.dysonSphere.layersSorted.Length; num9++)
				{
					DysonSphereLayer dysonSphereLayer3 = this.dysonSphere.layersSorted[num9];
					if (dysonSphereLayer3 != null)
					{
						int id2 = dysonSphereLayer3.id;
						Ray ray3 = screenCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);
						Ray ray4 = ray3;
						ray4.origin /= (float)((double)dysonSphereLayer3.orbitRadius * 0.00025);
						for (int num10 = 1; num10 < dysonSphereLayer3.nodeCursor; num10++)
						{
							if (dysonSphereLayer3.nodePool[num10] != null && dysonSphereLayer3.nodePool[num10].id == num10)
							{
								Vector3 normalized5 = dysonSphereLayer3.currentRotation * dysonSphereLayer3.nodePool[num10].pos.normalized;
								// A positive dot product picks nodes facing away from the camera,
								// the ones the first pass skipped.
								if (Vector3.Dot(ray4.direction, normalized5) > 0f)
								{
									RCHCPU rchcpu2;
									if (Phys.RayCastSphere(ray4.origin, ray4.direction, maxValue, normalized5, kTestRadius, out rchcpu2))
									{
										maxValue = rchcpu2.dist * (float)((double)dysonSphereLayer3.orbitRadius * 0.00025);
										num2 = num10;
										num = id2;
										dysonSphereLayer = dysonSphereLayer3;
									}
								}
							}
						}
						if (num2 == 0)
						{
							this._tmp_frame_list.Clear();
							this._tmp_shell_list.Clear();
							UIDysonDrawingGrid uidysonDrawingGrid2 = drawingGrids[0];
							Vector3 vector2;
							// Same grid cast as in the first pass but with false as the last
							// argument.
							if (uidysonDrawingGrid2.RayCast(ray3, dysonSphereLayer3.currentRotation, dysonSphereLayer3.orbitRadius, out vector2, false))
							{
								double num11 = 0.1609944041496277;
								for (int num12 = 1; num12 < dysonSphereLayer3.nodeCursor; num12++)
								{
									DysonNode dysonNode2 = dysonSphereLayer3.nodePool[num12];
									if (dysonNode2 != null && dysonNode2.id == num12)
									{
										Vector3 normalized6 = dysonSphereLayer3.nodePool[num12].pos.normalized;
										float num13 = (normalized6 - vector2).sqrMagnitude;
										if ((double)num13 < num11)
										{
											List<DysonFrame> frames2 = dysonNode2.frames;
											for (int num14 = 0; num14 < frames2.Count; num14++)
											{
												if (!this._tmp_frame_list.Contains(frames2[num14]))
												{
													this._tmp_frame_list.Add(frames2[num14]);
												}
											}
											List<DysonShell> shells2 = dysonNode2.shells;
											for (int num15 = 0; num15 < shells2.Count; num15++)
											{
												if (!this._tmp_shell_list.Contains(shells2[num15]))
												{
													this._tmp_shell_list.Add(shells2[num15]);
												}
											}
										}
									}
								}
								float num16 = kTestRadius2;
								DysonFrame dysonFrame3 = null;
								DysonShell dysonShell3 = null;
								foreach (DysonFrame dysonFrame4 in this._tmp_frame_list)
								{
									List<Vector3> segments2 = dysonFrame4.GetSegments();
									for (int num17 = 0; num17 < segments2.Count - 1; num17++)
									{
										Vector3 normalized7 = segments2[num17].normalized;
										Vector3 normalized8 = segments2[num17 + 1].normalized;
										float num18 = UIDysonBrush_Select.PointToSegmentSqr(normalized7, normalized8, vector2);
										if (num18 < num16)
										{
											num16 = num18;
											dysonFrame3 = dysonFrame4;
										}
									}
								}
								if (dysonFrame3 != null)
								{
									num3 = dysonFrame3.id;
									num = id2;
									dysonSphereLayer = dysonSphereLayer3;
								}
								else
								{
									foreach (DysonShell dysonShell4 in this._tmp_shell_list)
									{
										VectorLF3 p2 = (VectorLF3)(vector2 * dysonSphereLayer3.orbitRadius);
										if (dysonShell4.IsPointInShell(p2))
										{
											dysonShell3 = dysonShell4;
											break;
										}
									}
									if (dysonShell3 != null)
									{
										num4 = dysonShell3.id;
										num = id2;
										dysonSphereLayer = dysonSphereLayer3;
									}
								}
							}
							this._tmp_frame_list.Clear();
							this._tmp_shell_list.Clear();
						}
					}
					if (dysonSphereLayer != null)
					{
						break;
					}
				}
			}
			// Only one hover gizmo is set, in the order node, frame, shell; a left or right mouse
			// press turns the hover into the selection.
			if (num > 0 && dysonSphereLayer != null)
			{
				if (num2 > 0)
				{
					this.castNodeGizmo = dysonSphereLayer.nodePool[num2];
					this.castFrameGizmo = null;
					this.castShellGizmo = null;
					if (UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Input.GetMouseButtonDown(1))
					{
						this.selectedLayerId = num;
						this.selectedNodeId = num2;
						this.selectedFrameId = 0;
						this.selectedShellId = 0;
					}
				}
				else if (num3 > 0)
				{
					this.castNodeGizmo = null;
					this.castFrameGizmo = dysonSphereLayer.framePool[num3];
					this.castShellGizmo = null;
					if (UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Input.GetMouseButtonDown(1))
					{
						this.selectedLayerId = num;
						this.selectedNodeId = 0;
						this.selectedFrameId = num3;
						this.selectedShellId = 0;
					}
				}
				else if (num4 > 0)
				{
					this.castNodeGizmo = null;
					this.castFrameGizmo = null;
					this.castShellGizmo = dysonSphereLayer.shellPool[num4];
					if (UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Input.GetMouseButtonDown(1))
					{
						this.selectedLayerId = num;
						this.selectedNodeId = 0;
						this.selectedFrameId = 0;
						this.selectedShellId = num4;
					}
				}
				else
				{
					this.castNodeGizmo = null;
					this.castFrameGizmo = null;
					this.castShellGizmo = null;
				}
			}
			else
			{
				this.castNodeGizmo = null;
				this.castFrameGizmo = null;
				this.castShellGizmo = null;
				// A left or right press on empty space clears the whole selection, layer id
				// included.
				if (UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Input.GetMouseButtonDown(1))
				{
					this.selectedLayerId = 0;
					this.selectedNodeId = 0;
					this.selectedFrameId = 0;
					this.selectedShellId = 0;
				}
			}
		}
		else
		{
			this.castNodeGizmo = null;
			this.castFrameGizmo = null;
			this.castShellGizmo = null;
		}
		// The selection is reapplied every frame, so the panel and the selected gizmo follow ids
		// changed by clicks, deletions or Deselect.
		DysonSphereLayer layer = this.dysonSphere.GetLayer(this.selectedLayerId);
		if (this.selectedLayerId > 0 && layer != null)
		{
			// Assigning the same object again still runs the setter, passing it to UpdateStates as
			// the old value and then as the new one.
			if (this.selectedNodeId > 0)
			{
				this.dysonPanel.SetSelectedNode(layer.nodePool[this.selectedNodeId]);
				this.selectedNodeGizmo = layer.nodePool[this.selectedNodeId];
				this.selectedFrameGizmo = null;
				this.selectedShellGizmo = null;
				if (UnityEngine.Input.GetKeyDown(KeyCode.Delete))
				{
					this.DeleteSelectedNode();
				}
			}
			else if (this.selectedFrameId > 0)
			{
				this.selectedNodeGizmo = null;
				this.selectedFrameGizmo = layer.framePool[this.selectedFrameId];
				this.selectedShellGizmo = null;
				this.dysonPanel.SetSelectedFrame(layer.framePool[this.selectedFrameId]);
				if (UnityEngine.Input.GetKeyDown(KeyCode.Delete))
				{
					this.DeleteSelectedFrame();
				}
			}
			else if (this.selectedShellId > 0)
			{
				this.selectedNodeGizmo = null;
				this.selectedFrameGizmo = null;
				this.selectedShellGizmo = layer.shellPool[this.selectedShellId];
				this.dysonPanel.SetSelectedShell(layer.shellPool[this.selectedShellId]);
				if (UnityEngine.Input.GetKeyDown(KeyCode.Delete))
				{
					this.DeleteSelectedShell();
				}
			}
			else
			{
				this.selectedNodeGizmo = null;
				this.selectedFrameGizmo = null;
				this.selectedShellGizmo = null;
			}
		}
		else
		{
			this.dysonPanel.SetSelectedNode(null);
			this.dysonPanel.SetSelectedFrame(null);
			this.dysonPanel.SetSelectedShell(null);
			this.selectedNodeGizmo = null;
			this.selectedFrameGizmo = null;
			this.selectedShellGizmo = null;
		}
	}

	/// <summary>
	/// Removes the selected node after first removing each frame and shell attached to it, then
	/// clears the selection ids and every gizmo whether or not anything was removed.
	/// </summary>
	public void DeleteSelectedNode()
	{
		DysonSphereLayer layer = this.dysonSphere.GetLayer(this.selectedLayerId);
		if (this.selectedNodeId > 0 && this.selectedLayerId > 0 && layer != null)
		{
			DysonNode dysonNode = layer.nodePool[this.selectedNodeId];
			if (dysonNode != null)
			{
				int num = 0;
				// Always removes index 0, which relies on RemoveDysonFrame taking the frame out of
				// dysonNode.frames; the counter stops the loop after a few thousand rounds if the
				// list does not shrink.
				while (dysonNode.frames.Count > 0)
				{
					layer.RemoveDysonFrame(dysonNode.frames[0].id);
					// The counter is shared by both loops, so frames and shells together are
					// capped by the same limit.
					if (num++ > 4096)
					{
						Assert.CannotBeReached();
						break;
					}
				}
				while (dysonNode.shells.Count > 0)
				{
					layer.RemoveDysonShell(dysonNode.shells[0].id);
					if (num++ > 4096)
					{
						Assert.CannotBeReached();
						break;
					}
				}
				// Read before removal because the node is gone afterwards; the scenario is
				// notified only when sp equaled spMax.
				bool flag = dysonNode.sp == dysonNode.spMax;
				layer.RemoveDysonNode(dysonNode.id);
				this.dysonPanel.modified = true;
				if (flag)
				{
					GameMain.gameScenario.NotifyOnDeleteDysonNode();
				}
			}
		}
		// selectedLayerId is left as it was; with all element ids 0 the next update selects
		// nothing.
		this.selectedNodeId = 0;
		this.selectedFrameId = 0;
		this.selectedShellId = 0;
		this.dysonPanel.SetSelectedNode(null);
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
		this.selectedNodeGizmo = null;
		this.selectedFrameGizmo = null;
		this.selectedShellGizmo = null;
	}

	/// <summary>
	/// Removes the selected frame together with every shell that uses it, then resets the selection
	/// the same way node deletion does.
	/// </summary>
	public void DeleteSelectedFrame()
	{
		DysonSphereLayer layer = this.dysonSphere.GetLayer(this.selectedLayerId);
		if (this.selectedFrameId > 0 && this.selectedLayerId > 0 && layer != null)
		{
			DysonFrame dysonFrame = layer.framePool[this.selectedFrameId];
			if (dysonFrame != null)
			{
				// Shells can only use a frame whose end nodes they touch, so both end nodes' shell
				// lists are searched; ids are collected first and removed afterwards, outside
				// those foreach loops.
				this._del_shell_list.Clear();
				List<DysonShell> shells = dysonFrame.nodeA.shells;
				List<DysonShell> shells2 = dysonFrame.nodeB.shells;
				foreach (DysonShell dysonShell in shells)
				{
					if (dysonShell.frames.Contains(dysonFrame) && !this._del_shell_list.Contains(dysonShell.id))
					{
						this._del_shell_list.Add(dysonShell.id);
					}
				}
				foreach (DysonShell dysonShell2 in shells2)
				{
					if (dysonShell2.frames.Contains(dysonFrame) && !this._del_shell_list.Contains(dysonShell2.id))
					{
						this._del_shell_list.Add(dysonShell2.id);
					}
				}
				foreach (int shellId in this._del_shell_list)
				{
					layer.RemoveDysonShell(shellId);
				}
				// Read before removal; for example spA 15 plus spB 10 gives 25, which is over 20
				// and notifies the scenario.
				bool flag = dysonFrame.spA + dysonFrame.spB > 20;
				layer.RemoveDysonFrame(dysonFrame.id);
				this.dysonPanel.modified = true;
				if (flag)
				{
					GameMain.gameScenario.NotifyOnDeleteDysonFrame();
				}
				this._del_shell_list.Clear();
			}
		}
		this.selectedNodeId = 0;
		this.selectedFrameId = 0;
		this.selectedShellId = 0;
		this.dysonPanel.SetSelectedFrame(null);
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
		this.selectedNodeGizmo = null;
		this.selectedFrameGizmo = null;
		this.selectedShellGizmo = null;
	}

	/// <summary>
	/// Removes only the selected shell; its frames and nodes stay.
	/// </summary>
	public void DeleteSelectedShell()
	{
		DysonSphereLayer layer = this.dysonSphere.GetLayer(this.selectedLayerId);
		if (this.selectedShellId > 0 && this.selectedLayerId > 0 && layer != null)
		{
			DysonShell dysonShell = layer.shellPool[this.selectedShellId];
			if (dysonShell != null)
			{
				// Read before removal; a shell with cellPoint 21 or more notifies the scenario.
				bool flag = dysonShell.cellPoint > 20;
				layer.RemoveDysonShell(dysonShell.id);
				this.dysonPanel.modified = true;
				if (flag)
				{
					GameMain.gameScenario.NotifyOnDeleteDysonShell();
				}
			}
		}
		this.selectedNodeId = 0;
		this.selectedFrameId = 0;
		this.selectedShellId = 0;
		this.dysonPanel.SetSelectedShell(null);
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
		this.selectedNodeGizmo = null;
		this.selectedFrameGizmo = null;
		this.selectedShellGizmo = null;
	}

	/// <summary>
	/// Clears every selection id, layer included; the panel is told only when callback is true,
	/// while the gizmos follow on the next update.
	/// </summary>
	public void Deselect(bool callback)
	{
		this.selectedLayerId = 0;
		this.selectedNodeId = 0;
		this.selectedFrameId = 0;
		this.selectedShellId = 0;
		if (callback)
		{
			this.dysonPanel.SetSelectedNode(null);
			this.dysonPanel.SetSelectedFrame(null);
			this.dysonPanel.SetSelectedShell(null);
		}
	}

	/// <summary>
	/// Returns the squared distance from point to the projection of point on segment begin–end,
	/// pushed back onto the unit sphere. Example: begin (1,0,0), end (0,1,0), point
	/// (0.7071,0.7071,0) gives t = 1/2, projection (0.5,0.5,0), normalized to the point itself, so
	/// 0.
	/// </summary>
	public static float PointToSegmentSqr(Vector3 begin, Vector3 end, Vector3 point)
	{
		Vector3 vector = end - begin;
		float sqrMagnitude = vector.sqrMagnitude;
		// A segment of nearly zero length has no direction, so the distance to begin is returned
		// without normalizing.
		if ((double)sqrMagnitude < 1E-10)
		{
			return (point - begin).sqrMagnitude;
		}
		// t is the projection parameter along the segment, clamped to 0..1 so that points beyond
		// either end measure to that end.
		float num = Mathf.Clamp01(Vector3.Dot(point - begin, vector) / sqrMagnitude);
		return ((begin + num * vector).normalized - point).sqrMagnitude;
	}

	/// <summary>
	/// Hover setters pass the previous target to dysonSphere.UpdateStates with flag 1 and (false,
	/// true) and the new one with flag 1 and (true, false); with no sphere the field changes and no
	/// calls are made.
	/// </summary>
	public DysonNode castNodeGizmo
	{
		get
		{
			return this._castNodeGizmo;
		}
		set
		{
			if (this.dysonSphere != null)
			{
				if (this._castNodeGizmo != null)
				{
					this.dysonSphere.UpdateStates(this._castNodeGizmo, 1u, false, true);
				}
				if (value != null)
				{
					this.dysonSphere.UpdateStates(value, 1u, true, false);
				}
			}
			this._castNodeGizmo = value;
		}
	}

	public DysonFrame castFrameGizmo
	{
		get
		{
			return this._castFrameGizmo;
		}
		set
		{
			if (this.dysonSphere != null)
			{
				if (this._castFrameGizmo != null)
				{
					this.dysonSphere.UpdateStates(this._castFrameGizmo, 1u, false, true);
				}
				if (value != null)
				{
					this.dysonSphere.UpdateStates(value, 1u, true, false);
				}
			}
			this._castFrameGizmo = value;
		}
	}

	public DysonShell castShellGizmo
	{
		get
		{
			return this._castShellGizmo;
		}
		set
		{
			if (this.dysonSphere != null)
			{
				if (this._castShellGizmo != null)
				{
					this.dysonSphere.UpdateStates(this._castShellGizmo, 1u, false, true);
				}
				if (value != null)
				{
					this.dysonSphere.UpdateStates(value, 1u, true, false);
				}
			}
			this._castShellGizmo = value;
		}
	}

	/// <summary>
	/// Selection setters make the same pair of calls as the hover setters, with flag 2.
	/// </summary>
	public DysonNode selectedNodeGizmo
	{
		get
		{
			return this._selectedNodeGizmo;
		}
		set
		{
			if (this.dysonSphere != null)
			{
				if (this._selectedNodeGizmo != null)
				{
					this.dysonSphere.UpdateStates(this._selectedNodeGizmo, 2u, false, true);
				}
				if (value != null)
				{
					this.dysonSphere.UpdateStates(value, 2u, true, false);
				}
			}
			this._selectedNodeGizmo = value;
		}
	}

	public DysonFrame selectedFrameGizmo
	{
		get
		{
			return this._selectedFrameGizmo;
		}
		set
		{
			if (this.dysonSphere != null)
			{
				if (this._selectedFrameGizmo != null)
				{
					this.dysonSphere.UpdateStates(this._selectedFrameGizmo, 2u, false, true);
				}
				if (value != null)
				{
					this.dysonSphere.UpdateStates(value, 2u, true, false);
				}
			}
			this._selectedFrameGizmo = value;
		}
	}

	public DysonShell selectedShellGizmo
	{
		get
		{
			return this._selectedShellGizmo;
		}
		set
		{
			if (this.dysonSphere != null)
			{
				if (this._selectedShellGizmo != null)
				{
					this.dysonSphere.UpdateStates(this._selectedShellGizmo, 2u, false, true);
				}
				if (value != null)
				{
					this.dysonSphere.UpdateStates(value, 2u, true, false);
				}
			}
			this._selectedShellGizmo = value;
		}
	}

	/// <summary>
	/// The gizmos are reset after the base call, so the setters pass the objects they held to
	/// whatever dysonSphere refers to by then.
	/// </summary>
	public override void OnDysonSphereChange()
	{
		base.OnDysonSphereChange();
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
		this.selectedNodeGizmo = null;
		this.selectedFrameGizmo = null;
		this.selectedShellGizmo = null;
	}
}

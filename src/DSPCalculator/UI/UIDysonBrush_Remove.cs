/*
 * Erases Dyson sphere nodes, frames and shells. Each _OnUpdate first casts the mouse ray against
 * the near side of every layer, walking layersSorted from its end. If nothing is hit, it repeats
 * against the far side, walking from the start. Within a layer a node sphere wins, then the
 * closest frame segment, then a shell containing the grid point. The three gizmo properties
 * highlight the hit by moving a state flag from the old object to the new one. A click passes the
 * hit to DeleteSelectedNode, DeleteSelectedFrame or DeleteSelectedShell, which remove dependent
 * shells or frames before the object itself. The scratch lists are created in _OnInit, and
 * _OnClose and _OnFree rely on them existing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIDysonBrush_Remove : UIDysonBrush
{
	protected override bool _OnInit()
	{
		// Allocated here because _OnFree, _OnClose and _OnUpdate use these lists without null
		// checks.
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

	protected override void _OnOpen()
	{
		// Assigning through the properties, not the backing fields, also clears any highlight left
		// on the previously cast object.
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

	protected override void _OnClose()
	{
		// Drops the panel's selection and all three highlights so nothing stays marked after the
		// brush closes.
		this.dysonPanel.SetSelectedNode(null);
		this.dysonPanel.SetSelectedFrame(null);
		this.dysonPanel.SetSelectedShell(null);
		this._tmp_frame_list.Clear();
		this._tmp_shell_list.Clear();
		this._del_shell_list.Clear();
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

	protected override void _OnUpdate()
	{
		if (Input.GetMouseButtonDown(1))
		{
			this.dysonPanel.brushMode = UIDysonPanel.EBrushMode.Select;
			return;
		}
		UIDysonDrawingGrid[] drawingGrids = this.dysonPanel.drawingGrids;
		Camera screenCamera = this.dysonPanel.screenCamera;
		if (!UIBlockZone.blocked)
		{
			UICursor.SetCursor(ECursor.Delete);
			// castDist is the maximum ray length for the node sphere casts; each hit replaces it
			// with that hit's distance scaled by the layer's factor.
			float castDist = 20000f;
			// An id of 0 means nothing was found; pools are scanned from index 1, so a real hit
			// always has an id above 0.
			int layerId = 0;
			int nodeId = 0;
			int frameId = 0;
			int shellId = 0;
			DysonSphereLayer castLayer = null;
			// The first pass walks layersSorted from the last entry down and stops at the first
			// layer that yields any hit.
			for (int i = this.dysonSphere.layersSorted.Length - 1; i >= 0; i--)
			{
				DysonSphereLayer sortedLayer = this.dysonSphere.layersSorted[i];
				if (sortedLayer != null)
				{
					int curLayerId = sortedLayer.id;
					Ray ray = screenCamera.ScreenPointToRay(Input.mousePosition);
					Ray localRay = ray;
					// Dividing the origin by orbitRadius × 0.00025 moves the ray into the layer's
					// unit-sphere space, where nodes sit at their normalized directions.
					localRay.origin /= (float)((double)sortedLayer.orbitRadius * 0.00025);
					for (int j = 1; j < sortedLayer.nodeCursor; j++)
					{
						if (sortedLayer.nodePool[j] != null && sortedLayer.nodePool[j].id == j)
						{
							Vector3 center = sortedLayer.currentRotation * sortedLayer.nodePool[j].pos.normalized;
							RCHCPU hit;
							// A negative dot product means the node's outward direction faces
							// against the ray, so only near-side nodes are tested here. The test
							// sphere radius is kTestRadius.
							if (Vector3.Dot(localRay.direction, center) < 0f && Phys.RayCastSphere(localRay.origin, localRay.direction, castDist, center, 0.017f, out hit))
							{
								// Converts the hit distance back out of unit space with the same
								// layer factor used on the origin.
								castDist = hit.dist * (float)((double)sortedLayer.orbitRadius * 0.00025);
								nodeId = j;
								layerId = curLayerId;
								castLayer = sortedLayer;
							}
						}
					}
					// Frames and shells are searched only when no node was hit; nodeId is never
					// reset between layers, but the pass stops once a layer yields a hit.
					if (nodeId == 0)
					{
						this._tmp_frame_list.Clear();
						this._tmp_shell_list.Clear();
						UIDysonDrawingGrid grid = drawingGrids[0];
						Vector3 gridPos;
						// The true argument asks the grid for its near-side intersection; the
						// far-side pass below passes false.
						if (grid.RayCast(ray, sortedLayer.currentRotation, (float)sortedLayer.orbitRadius, out gridPos, true))
						{
							// Only nodes whose unit direction lies within this squared radius of
							// gridPos contribute frames and shells to test.
							double nearRadiusSqr = 0.1609944041496277;
							for (int k = 1; k < sortedLayer.nodeCursor; k++)
							{
								DysonNode dysonNode = sortedLayer.nodePool[k];
								if (dysonNode != null && dysonNode.id == k)
								{
									Vector3 nodeDir = sortedLayer.nodePool[k].pos.normalized;
									float sqrMagnitude = (nodeDir - gridPos).sqrMagnitude;
									if (sqrMagnitude < nearRadiusSqr)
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
							// Starts at kTestRadius2, so a segment must pass within 0.017 of
							// gridPos to be picked, and each closer segment replaces the current
							// best.
							float bestDistSqr = 0.00028900002f;
							DysonFrame castFrame = null;
							DysonShell castShell = null;
							foreach (DysonFrame frame in this._tmp_frame_list)
							{
								List<Vector3> segments = frame.GetSegments();
								for (int n = 0; n < segments.Count - 1; n++)
								{
									Vector3 segBegin = segments[n].normalized;
									Vector3 segEnd = segments[n + 1].normalized;
									float distSqr = UIDysonBrush_Remove.PointToSegmentSqr(segBegin, segEnd, gridPos);
									if (distSqr < bestDistSqr)
									{
										bestDistSqr = distSqr;
										castFrame = frame;
									}
								}
							}
							if (castFrame != null)
							{
								frameId = castFrame.id;
								layerId = curLayerId;
								castLayer = sortedLayer;
							}
							else
							{
								// Shells are tried only when no frame is close enough, and the
								// first shell in list order that contains the point is taken.
								foreach (DysonShell shell in this._tmp_shell_list)
								{
									// Unlike the frame test, the shell test is given gridPos
									// scaled out to the layer's orbit radius.
									VectorLF3 position = gridPos * sortedLayer.orbitRadius;
									if (shell.IsPointInShell(position))
									{
										castShell = shell;
										break;
									}
								}
								if (castShell != null)
								{
									shellId = castShell.id;
									layerId = curLayerId;
									castLayer = sortedLayer;
								}
							}
						}
						// The scratch lists are emptied whether or not the grid cast hit.
						this._tmp_frame_list.Clear();
						this._tmp_shell_list.Clear();
					}
				}
				if (castLayer != null)
				{
					break;
				}
			}
			// The far-side pass runs only when the near-side pass found nothing, walks layers in
			// forward order and keeps castDist from the first pass.
			if (castLayer == null)
			{
				for (int i = 0; i < this.dysonSphere.layersSorted.Length; i++)
				{
					DysonSphereLayer sortedLayer = this.dysonSphere.layersSorted[i];
					if (sortedLayer != null)
					{
						int curLayerId = sortedLayer.id;
						Ray ray = screenCamera.ScreenPointToRay(Input.mousePosition);
						Ray localRay = ray;
						localRay.origin /= (float)((double)sortedLayer.orbitRadius * 0.00025);
						for (int j = 1; j < sortedLayer.nodeCursor; j++)
						{
							if (sortedLayer.nodePool[j] != null && sortedLayer.nodePool[j].id == j)
							{
								Vector3 center = sortedLayer.currentRotation * sortedLayer.nodePool[j].pos.normalized;
								RCHCPU hit;
								// A positive dot product selects nodes whose outward direction
								// points along the ray, i.e. the side facing away from the camera.
								if (Vector3.Dot(localRay.direction, center) > 0f && Phys.RayCastSphere(localRay.origin, localRay.direction, castDist, center, 0.017f, out hit))
								{
									castDist = hit.dist * (float)((double)sortedLayer.orbitRadius * 0.00025);
									nodeId = j;
									layerId = curLayerId;
									castLayer = sortedLayer;
								}
							}
						}
						if (nodeId == 0)
						{
							this._tmp_frame_list.Clear();
							this._tmp_shell_list.Clear();
							UIDysonDrawingGrid grid = drawingGrids[0];
							Vector3 gridPos;
							if (grid.RayCast(ray, sortedLayer.currentRotation, (float)sortedLayer.orbitRadius, out gridPos, false))
							{
								double nearRadiusSqr = 0.1609944041496277;
								for (int k = 1; k < sortedLayer.nodeCursor; k++)
								{
									DysonNode dysonNode = sortedLayer.nodePool[k];
									if (dysonNode != null && dysonNode.id == k)
									{
										Vector3 nodeDir = sortedLayer.nodePool[k].pos.normalized;
										float sqrMagnitude = (nodeDir - gridPos).sqrMagnitude;
										if (sqrMagnitude < nearRadiusSqr)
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
								float bestDistSqr = 0.00028900002f;
								DysonFrame castFrame = null;
								DysonShell castShell = null;
								foreach (DysonFrame frame in this._tmp_frame_list)
								{
									List<Vector3> segments = frame.GetSegments();
									for (int n = 0; n < segments.Count - 1; n++)
									{
										Vector3 segBegin = segments[n].normalized;
										Vector3 segEnd = segments[n + 1].normalized;
										float distSqr = UIDysonBrush_Remove.PointToSegmentSqr(segBegin, segEnd, gridPos);
										if (distSqr < bestDistSqr)
										{
											bestDistSqr = distSqr;
											castFrame = frame;
										}
									}
								}
								if (castFrame != null)
								{
									frameId = castFrame.id;
									layerId = curLayerId;
									castLayer = sortedLayer;
								}
								else
								{
									foreach (DysonShell shell in this._tmp_shell_list)
									{
										VectorLF3 position = gridPos * sortedLayer.orbitRadius;
										if (shell.IsPointInShell(position))
										{
											castShell = shell;
											break;
										}
									}
									if (castShell != null)
									{
										shellId = castShell.id;
										layerId = curLayerId;
										castLayer = sortedLayer;
									}
								}
							}
							this._tmp_frame_list.Clear();
							this._tmp_shell_list.Clear();
						}
					}
					if (castLayer != null)
					{
						break;
					}
				}
			}
			// Node takes priority over frame, and frame over shell. The cursor text is formatted
			// with the layer id and the chosen object's id.
			if (layerId > 0 && castLayer != null)
			{
				if (nodeId > 0)
				{
					this.castNodeGizmo = castLayer.nodePool[nodeId];
					this.castFrameGizmo = null;
					this.castShellGizmo = null;
					this.dysonPanel.ShowBrushCursorError(string.Format(StringTranslate.Translate("删除节点号"), layerId, nodeId));
					// Deletion returns straight away, because the delete method has already reset
					// the gizmos.
					if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
					{
						this.DeleteSelectedNode(layerId, nodeId);
						return;
					}
				}
				else if (frameId > 0)
				{
					this.castNodeGizmo = null;
					this.castFrameGizmo = castLayer.framePool[frameId];
					this.castShellGizmo = null;
					this.dysonPanel.ShowBrushCursorError(string.Format(StringTranslate.Translate("删除框架号"), layerId, frameId));
					if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
					{
						this.DeleteSelectedFrame(layerId, frameId);
						return;
					}
				}
				else if (shellId > 0)
				{
					this.castNodeGizmo = null;
					this.castFrameGizmo = null;
					this.castShellGizmo = castLayer.shellPool[shellId];
					this.dysonPanel.ShowBrushCursorError(string.Format(StringTranslate.Translate("删除壳面号"), layerId, shellId));
					if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
					{
						this.DeleteSelectedShell(layerId, shellId);
						return;
					}
				}
				else
				{
					this.castNodeGizmo = null;
					this.castFrameGizmo = null;
					this.castShellGizmo = null;
				}
				return;
			}
			this.castNodeGizmo = null;
			this.castFrameGizmo = null;
			this.castShellGizmo = null;
			return;
		}
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

	public void DeleteSelectedNode(int selectedLayerId, int selectedNodeId)
	{
		// Does nothing to the layer when either id is not positive or the layer is missing, but
		// still clears the selection and highlights.
		DysonSphereLayer layer = this.dysonSphere.GetLayer(selectedLayerId);
		if (selectedNodeId > 0 && selectedLayerId > 0 && layer != null)
		{
			DysonNode dysonNode = layer.nodePool[selectedNodeId];
			if (dysonNode != null)
			{
				int guard = 0;
				// Always removes frames[0] and relies on RemoveDysonFrame shrinking this list. The
				// guard counter is shared with the shell loop below, so together they stop after
				// about 4,100 removals and trip the assertion.
				while (dysonNode.frames.Count > 0)
				{
					layer.RemoveDysonFrame(dysonNode.frames[0].id);
					if (guard++ > 4096)
					{
						Assert.CannotBeReached();
						break;
					}
				}
				while (dysonNode.shells.Count > 0)
				{
					layer.RemoveDysonShell(dysonNode.shells[0].id);
					if (guard++ > 4096)
					{
						Assert.CannotBeReached();
						break;
					}
				}
				// Read before removal because the node is gone afterwards; the scenario is
				// notified only for a node whose sp reached spMax.
				bool fullyBuilt = dysonNode.sp == dysonNode.spMax;
				layer.RemoveDysonNode(dysonNode.id);
				this.dysonPanel.modified = true;
				if (fullyBuilt)
				{
					GameMain.gameScenario.NotifyOnDeleteDysonNode();
				}
			}
		}
		this.dysonPanel.SetSelectedNode(null);
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

	public void DeleteSelectedFrame(int selectedLayerId, int selectedFrameId)
	{
		DysonSphereLayer layer = this.dysonSphere.GetLayer(selectedLayerId);
		if (selectedFrameId > 0 && selectedLayerId > 0 && layer != null)
		{
			DysonFrame dysonFrame = layer.framePool[selectedFrameId];
			if (dysonFrame != null)
			{
				// Collects every shell on either end node whose frames include this frame,
				// deduplicated by id, so each is removed once before the frame itself.
				this._del_shell_list.Clear();
				List<DysonShell> shellsA = dysonFrame.nodeA.shells;
				List<DysonShell> shellsB = dysonFrame.nodeB.shells;
				foreach (DysonShell dysonShell in shellsA)
				{
					if (dysonShell.frames.Contains(dysonFrame) && !this._del_shell_list.Contains(dysonShell.id))
					{
						this._del_shell_list.Add(dysonShell.id);
					}
				}
				foreach (DysonShell dysonShell2 in shellsB)
				{
					if (dysonShell2.frames.Contains(dysonFrame) && !this._del_shell_list.Contains(dysonShell2.id))
					{
						this._del_shell_list.Add(dysonShell2.id);
					}
				}
				foreach (int id in this._del_shell_list)
				{
					layer.RemoveDysonShell(id);
				}
				// Read before removal. With spA 15 and spB 10 the sum 25 exceeds 20, so the
				// scenario is notified.
				bool hadProgress = dysonFrame.spA + dysonFrame.spB > 20;
				layer.RemoveDysonFrame(dysonFrame.id);
				this.dysonPanel.modified = true;
				if (hadProgress)
				{
					GameMain.gameScenario.NotifyOnDeleteDysonFrame();
				}
				this._del_shell_list.Clear();
			}
		}
		this.dysonPanel.SetSelectedFrame(null);
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

	public void DeleteSelectedShell(int selectedLayerId, int selectedShellId)
	{
		DysonSphereLayer layer = this.dysonSphere.GetLayer(selectedLayerId);
		if (selectedShellId > 0 && selectedLayerId > 0 && layer != null)
		{
			DysonShell dysonShell = layer.shellPool[selectedShellId];
			if (dysonShell != null)
			{
				// Read before removal; the scenario hears about the deletion only when cellPoint
				// is above 20.
				bool hadProgress = dysonShell.cellPoint > 20;
				layer.RemoveDysonShell(dysonShell.id);
				this.dysonPanel.modified = true;
				if (hadProgress)
				{
					GameMain.gameScenario.NotifyOnDeleteDysonShell();
				}
			}
		}
		this.dysonPanel.SetSelectedShell(null);
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

	/// <summary>
	/// Same projection as the node brush: the closest chord point is normalized back onto the unit
	/// sphere before measuring, and a near-zero chord falls back to the distance to begin.
	/// </summary>
	public static float PointToSegmentSqr(Vector3 begin, Vector3 end, Vector3 point)
	{
		Vector3 dir = end - begin;
		float sqrMagnitude = dir.sqrMagnitude;
		if (sqrMagnitude < 1E-10f)
		{
			return (point - begin).sqrMagnitude;
		}
		float t = Mathf.Clamp01(Vector3.Dot(point - begin, dir) / sqrMagnitude);
		return ((begin + t * dir).normalized - point).sqrMagnitude;
	}

	public DysonNode castNodeGizmo
	{
		get
		{
			return this._castNodeGizmo;
		}
		// Passes state 4 with opposite flag pairs, first to the previous object and then to the
		// new one. Reassigning the same object therefore ends with the new-value call. The field
		// is updated even when dysonSphere is null, with no state change.
		set
		{
			if (this.dysonSphere != null)
			{
				if (this._castNodeGizmo != null)
				{
					this.dysonSphere.UpdateStates(this._castNodeGizmo, 4U, false, true);
				}
				if (value != null)
				{
					this.dysonSphere.UpdateStates(value, 4U, true, false);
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
		// Same flag hand-over as castNodeGizmo, applied to frames.
		set
		{
			if (this.dysonSphere != null)
			{
				if (this._castFrameGizmo != null)
				{
					this.dysonSphere.UpdateStates(this._castFrameGizmo, 4U, false, true);
				}
				if (value != null)
				{
					this.dysonSphere.UpdateStates(value, 4U, true, false);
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
		// Same flag hand-over as castNodeGizmo, applied to shells.
		set
		{
			if (this.dysonSphere != null)
			{
				if (this._castShellGizmo != null)
				{
					this.dysonSphere.UpdateStates(this._castShellGizmo, 4U, false, true);
				}
				if (value != null)
				{
					this.dysonSphere.UpdateStates(value, 4U, true, false);
				}
			}
			this._castShellGizmo = value;
		}
	}

	public override void OnDysonSphereChange()
	{
		// Resets the highlights so no object of the previous sphere stays referenced by the gizmo
		// fields.
		base.OnDysonSphereChange();
		this.castNodeGizmo = null;
		this.castFrameGizmo = null;
		this.castShellGizmo = null;
	}

	private const float kMaxFrameLen = 0.518f;

	private const float kTestRadius = 0.017f;

	/// <summary>
	/// Square of kTestRadius (0.017 × 0.017), used as the starting best distance for frame picking.
	/// </summary>
	private const float kTestRadius2 = 0.00028900002f;

	private List<DysonFrame> _tmp_frame_list;

	private List<DysonShell> _tmp_shell_list;

	/// <summary>
	/// Ids of shells to remove with a frame, filled and emptied within DeleteSelectedFrame.
	/// </summary>
	private List<int> _del_shell_list;

	private DysonNode _castNodeGizmo;

	private DysonFrame _castFrameGizmo;

	private DysonShell _castShellGizmo;
}

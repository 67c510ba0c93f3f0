/*
 * Lets the player plan a Dyson shell by hovering over a closed loop of frames on the drawing grid
 * and left-clicking. Each update, _OnUpdate snaps the cursor ray to the grid and gathers nearby
 * nodes and frames. It keeps a running node_list of nodes the cursor can reach without crossing a
 * frame, asks the nearest of them for a cycle, and grades that cycle through a chain of
 * BuildCondition checks. The result sets the line preview, the colours of the hover gizmos managed
 * by AddNodeGizmo and RemoveNodeGizmo, and whether a click creates the shell. _OnInit must run
 * first, because updates use its collections without null checks; _OnClose empties them and
 * _OnFree destroys them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDysonBrush_Shell : UIDysonBrush
{
	/// <summary>
	/// Creates both preview objects and allocates every scratch collection. The line renderer
	/// starts with no points, draws in world space, and is half as wide as lineWidth.
	/// </summary>
	protected override bool _OnInit()
	{
		float lineWidth = 0.025f;
		this.preview = new GameObject("preview");
		this.preview.transform.parent = base.transform;
		this.preview.layer = 21;
		this.previewMeshFilter = this.preview.AddComponent<MeshFilter>();
		this.previewRenderer = this.preview.AddComponent<MeshRenderer>();
		this.preview.transform.localScale = new Vector3(1f, 1f, 1f);
		this.previewMeshFilter.mesh = null;
		this.preview2 = new GameObject("preview2");
		this.preview2.transform.parent = base.transform;
		this.preview2.layer = 21;
		this.previewRenderer2 = this.preview2.AddComponent<LineRenderer>();
		this.previewRenderer2.positionCount = 0;
		this.previewRenderer2.startWidth = lineWidth * 0.5f;
		this.previewRenderer2.endWidth = lineWidth * 0.5f;
		this.previewRenderer2.useWorldSpace = true;
		this._tmp_wall_list = new List<DysonFrame>();
		this._tmp_node_test_list = new List<DysonNode>();
		this.node_list = new List<DysonNode>();
		this.cycle_list = new List<DysonNode>();
		this.cycle_ids = new List<int>();
		this.cycle_polygons = new List<Vector3>();
		this.cycle_polyn = new List<VectorLF3>();
		this.cycle_polynu = new List<double>();
		this.del_list = new List<DysonNode>();
		this.nodeGizmos = new Dictionary<DysonNode, UIDysonNodeHoverGizmo>();
		this.nodeGizmoPool = new List<UIDysonNodeHoverGizmo>();
		return true;
	}

	/// <summary>
	/// Destroys the preview objects and every pooled gizmo, then drops all collections, so the
	/// brush cannot update again until it is initialised.
	/// </summary>
	protected override void _OnFree()
	{
		if (this.previewMesh != null)
		{
			UnityEngine.Object.Destroy(this.previewMesh);
			this.previewMesh = null;
		}
		if (this.preview != null)
		{
			UnityEngine.Object.Destroy(this.preview);
			this.preview = null;
			this.previewMeshFilter = null;
			this.previewRenderer = null;
		}
		if (this.preview2 != null)
		{
			UnityEngine.Object.Destroy(this.preview2);
			this.preview2 = null;
			this.previewRenderer2 = null;
		}
		foreach (UIDysonNodeHoverGizmo gizmo in this.nodeGizmoPool)
		{
			UnityEngine.Object.Destroy(gizmo.gameObject);
		}
		this._tmp_wall_list.Clear();
		this._tmp_wall_list = null;
		this._tmp_node_test_list.Clear();
		this._tmp_node_test_list = null;
		this.node_list.Clear();
		this.node_list = null;
		this.cycle_list.Clear();
		this.cycle_list = null;
		this.cycle_ids.Clear();
		this.cycle_ids = null;
		this.cycle_polygons.Clear();
		this.cycle_polygons = null;
		this.cycle_polyn.Clear();
		this.cycle_polyn = null;
		this.cycle_polynu.Clear();
		this.cycle_polynu = null;
		this.nodeGizmos.Clear();
		this.nodeGizmos = null;
		this.nodeGizmoPool.Clear();
		this.nodeGizmoPool = null;
		this.del_list.Clear();
		this.del_list = null;
	}

	/// <summary>
	/// Hides everything and empties the scratch state but keeps the gizmo pool, so pooled gizmos
	/// are only deactivated and can be reused when the brush reopens. Resetting last_snapped_pos
	/// makes the next update treat the cursor as freshly placed.
	/// </summary>
	protected override void _OnClose()
	{
		this.preview.SetActive(false);
		this.preview2.SetActive(false);
		this._tmp_wall_list.Clear();
		this._tmp_node_test_list.Clear();
		this.node_list.Clear();
		this.cycle_list.Clear();
		this.cycle_ids.Clear();
		this.cycle_polygons.Clear();
		this.cycle_polyn.Clear();
		this.cycle_polynu.Clear();
		this.del_list.Clear();
		this.last_snapped_pos = Vector3.zero;
		foreach (KeyValuePair<DysonNode, UIDysonNodeHoverGizmo> keyValuePair in this.nodeGizmos)
		{
			keyValuePair.Value.gameObject.SetActive(false);
		}
		foreach (UIDysonNodeHoverGizmo gizmo in this.nodeGizmoPool)
		{
			gizmo.gameObject.SetActive(false);
		}
		this.nodeGizmos.Clear();
	}

	protected override void _OnUpdate()
	{
		// A right click leaves the brush by switching the panel back to Select mode.
		if (Input.GetMouseButtonDown(1))
		{
			this.dysonPanel.brushMode = UIDysonPanel.EBrushMode.Select;
			return;
		}
		UIDysonDrawingGrid[] drawingGrids = this.dysonPanel.drawingGrids;
		Camera screenCamera = this.dysonPanel.screenCamera;
		bool blocked = UIBlockZone.blocked;
		// While the pointer is over a blocking UI zone, the previews are hidden and the gathered
		// nodes are forgotten; unlike the failed-snap path below, gizmos are left as they are.
		if (blocked)
		{
			this.preview.transform.position = Vector3.zero;
			this.preview.transform.rotation = Quaternion.identity;
			this.preview.SetActive(false);
			this.previewRenderer.sharedMaterial = this.previewErrMat;
			this.preview2.SetActive(false);
			this.node_list.Clear();
			this.cycle_list.Clear();
			this.last_snapped_pos = Vector3.zero;
			return;
		}
		UICursor.SetCursor(ECursor.DysonNodeCreate);
		Ray ray = screenCamera.ScreenPointToRay(Input.mousePosition);
		Vector3 point = ray.GetPoint(screenCamera.transform.localPosition.magnitude * 0.5f);
		Quaternion identity = Quaternion.identity;
		UIDysonDrawingGrid drawingGrid = drawingGrids[0];
		Vector3 snappedPos;
		// If the ray misses the grid, the same reset happens and every shown gizmo is also faded
		// out.
		if (!drawingGrid.RaySnap(ray, out snappedPos))
		{
			this.preview.transform.position = Vector3.zero;
			this.preview.transform.rotation = Quaternion.identity;
			this.preview.SetActive(false);
			this.previewRenderer.sharedMaterial = this.previewErrMat;
			this.preview2.SetActive(false);
			this.node_list.Clear();
			this.cycle_list.Clear();
			this.last_snapped_pos = Vector3.zero;
			foreach (KeyValuePair<DysonNode, UIDysonNodeHoverGizmo> keyValuePair in this.nodeGizmos)
			{
				keyValuePair.Value.FadeOut();
			}
			return;
		}
		UIDysonBrush_Shell.BuildCondition buildCondition = UIDysonBrush_Shell.BuildCondition.Ok;
		this._tmp_wall_list.Clear();
		this._tmp_node_test_list.Clear();
		// These are squared-distance thresholds between a node's unit direction and the snapped
		// point. Every frame of a node inside the wider one becomes a candidate wall, and only
		// nodes inside the narrower one are tested for reach.
		float wallRangeSqr = 0.26832402f;
		float nodeRangeSqr = 0.16099441f;
		// Slot 0 is skipped, and a slot counts only when its node's id matches the index, so empty
		// or reused pool entries are ignored.
		for (int i = 1; i < this.layer.nodeCursor; i++)
		{
			DysonNode dysonNode = this.layer.nodePool[i];
			if (dysonNode != null && dysonNode.id == i)
			{
				Vector3 nodeDir = dysonNode.pos.normalized;
				float distSqr = (nodeDir - snappedPos).sqrMagnitude;
				if (distSqr < wallRangeSqr)
				{
					for (int j = 0; j < dysonNode.frames.Count; j++)
					{
						if (!this._tmp_wall_list.Contains(dysonNode.frames[j]))
						{
							this._tmp_wall_list.Add(dysonNode.frames[j]);
						}
					}
					if (distSqr < nodeRangeSqr)
					{
						this._tmp_node_test_list.Add(dysonNode);
					}
				}
			}
		}
		// Adds to node_list each nearby node with at least two frames that the cursor can reach
		// along a great-circle arc without crossing any gathered frame segment. node_list is not
		// cleared each update, so a node stays listed after the cursor moves away, until a reset
		// or a wall crossing.
		for (int k = 0; k < this._tmp_node_test_list.Count; k++)
		{
			DysonNode node = this._tmp_node_test_list[k];
			if (!this.node_list.Contains(node))
			{
				if (node.frames.Count >= 2)
				{
					Vector3 testPos = node.pos.normalized;
					Vector3 pathNormal = Vector3.Cross(testPos, snappedPos);
					// The start point is nudged slightly toward the cursor so that the node's own
					// frames, which pass exactly through it, do not count as a crossing.
					testPos += (snappedPos - testPos).normalized * 0.001f;
					bool blockedByWall = false;
					for (int l = 0; l < this._tmp_wall_list.Count; l++)
					{
						List<Vector3> segments = this._tmp_wall_list[l].GetSegments();
						for (int m = 0; m < segments.Count - 1; m++)
						{
							Vector3 wallNormal = Vector3.Cross(segments[m], segments[m + 1]);
							// Two great-circle arcs intersect when each arc's endpoints lie on
							// opposite sides of the other arc's plane through the origin. The
							// small negative bound ignores touching or near-tangent cases.
							if (Vector3.Dot(testPos, wallNormal) * Vector3.Dot(snappedPos, wallNormal) < -1E-09 && Vector3.Dot(segments[m], pathNormal) * Vector3.Dot(segments[m + 1], pathNormal) < -1E-09)
							{
								blockedByWall = true;
								break;
							}
						}
						if (blockedByWall)
						{
							break;
						}
					}
					if (!blockedByWall)
					{
						this.node_list.Add(node);
					}
				}
			}
		}
		// A near-zero last position means the cursor was just placed after a reset or close. It
		// becomes the reference point, and no earlier nodes carry over.
		if (this.last_snapped_pos.sqrMagnitude < 0.01f)
		{
			this.last_snapped_pos = snappedPos;
			this.node_list.Clear();
		}
		// When the cursor moves, this checks whether the step from the previous position to the
		// current one crossed a frame. It uses the same arc test with non-strict bounds, so even
		// touching a frame counts, and a crossing clears node_list so nodes beyond that frame drop
		// out of the cycle search.
		if ((this.last_snapped_pos - snappedPos).sqrMagnitude >= 1E-06)
		{
			Vector3 moveNormal = Vector3.Cross(this.last_snapped_pos, snappedPos);
			bool crossedWall = false;
			for (int n = 0; n < this._tmp_wall_list.Count; n++)
			{
				List<Vector3> segments2 = this._tmp_wall_list[n].GetSegments();
				for (int s = 0; s < segments2.Count - 1; s++)
				{
					Vector3 wallNormal2 = Vector3.Cross(segments2[s], segments2[s + 1]);
					if (Vector3.Dot(this.last_snapped_pos, wallNormal2) * Vector3.Dot(snappedPos, wallNormal2) <= 0f && Vector3.Dot(segments2[s], moveNormal) * Vector3.Dot(segments2[s + 1], moveNormal) <= 0f)
					{
						crossedWall = true;
						break;
					}
				}
				if (crossedWall)
				{
					break;
				}
			}
			if (crossedWall)
			{
				this.node_list.Clear();
			}
			this.last_snapped_pos = snappedPos;
		}
		// Matches the gizmos to node_list: newly listed nodes get a gizmo and gizmos of unlisted
		// nodes fade out. Removals are collected in del_list first because the dictionary cannot
		// change while it is being enumerated.
		foreach (DysonNode listedNode in this.node_list)
		{
			if (!this.nodeGizmos.ContainsKey(listedNode))
			{
				this.AddNodeGizmo(listedNode);
			}
		}
		this.del_list.Clear();
		foreach (KeyValuePair<DysonNode, UIDysonNodeHoverGizmo> keyValuePair2 in this.nodeGizmos)
		{
			if (!this.node_list.Contains(keyValuePair2.Key))
			{
				this.del_list.Add(keyValuePair2.Key);
			}
		}
		foreach (DysonNode node2 in this.del_list)
		{
			this.RemoveNodeGizmo(node2);
		}
		this.del_list.Clear();
		foreach (KeyValuePair<DysonNode, UIDysonNodeHoverGizmo> keyValuePair3 in this.nodeGizmos)
		{
			keyValuePair3.Value.SetColor(this.preColor);
		}
		// Only listed nodes with two or more frames qualify, and the one nearest the cursor by
		// squared distance becomes the start of the cycle search.
		float minDistSqr = 100f;
		DysonNode nearestNode = null;
		for (int idx = 0; idx < this.node_list.Count; idx++)
		{
			float candidateDistSqr = (this.node_list[idx].pos.normalized - snappedPos).sqrMagnitude;
			if (this.node_list[idx].frames.Count >= 2)
			{
				if (candidateDistSqr < minDistSqr)
				{
					minDistSqr = candidateDistSqr;
					nearestNode = this.node_list[idx];
				}
			}
		}
		this.cycle_list.Clear();
		this.cycle_ids.Clear();
		int cycleResult = 0;
		if (nearestNode != null)
		{
			// Only a result of 1 counts as a found cycle. Any other value, no start node, or fewer
			// than three nodes in cycle_list leaves the condition at NoCycle.
			cycleResult = nearestNode.FindCycle(this.cycle_list, this.node_list);
		}
		buildCondition = UIDysonBrush_Shell.BuildCondition.NoCycle;
		if (cycleResult == 1)
		{
			buildCondition = UIDysonBrush_Shell.BuildCondition.Ok;
		}
		if (buildCondition == UIDysonBrush_Shell.BuildCondition.Ok && this.cycle_list.Count < 3)
		{
			buildCondition = UIDysonBrush_Shell.BuildCondition.NoCycle;
		}
		if (buildCondition == UIDysonBrush_Shell.BuildCondition.Ok)
		{
			// The cycle's centre is the normalised sum of its node positions. If any node's
			// direction lies farther from the centre than 0.6 of the wall range (squared), the
			// loop is rejected as CycleTooLarge.
			Vector3 center = Vector3.zero;
			for (int c = 0; c < this.cycle_list.Count; c++)
			{
				center += this.cycle_list[c].pos;
			}
			center.Normalize();
			for (int c2 = 0; c2 < this.cycle_list.Count; c2++)
			{
				if ((center - this.cycle_list[c2].pos.normalized).sqrMagnitude > wallRangeSqr * 0.6f)
				{
					buildCondition = UIDysonBrush_Shell.BuildCondition.CycleTooLarge;
					break;
				}
			}
		}
		if (buildCondition == UIDysonBrush_Shell.BuildCondition.Ok)
		{
			// Builds the shell outline as a closed polygon from frame segment points, walking each
			// frame in cycle order. Each frame adds all its points except the last in the walk
			// direction, because that point is the next frame's first. For example, a five-point
			// frame walked forward adds points 0 to 3, and walked backward adds points 4 down to
			// 1.
			this.cycle_polygons.Clear();
			this.cycle_polyn.Clear();
			this.cycle_polynu.Clear();
			for (int ci = 0; ci < this.cycle_list.Count; ci++)
			{
				DysonNode nodeA = this.cycle_list[ci];
				DysonNode nodeB = this.cycle_list[(ci + 1) % this.cycle_list.Count];
				DysonFrame frame = DysonNode.FrameBetween(nodeA, nodeB);
				List<Vector3> segments3 = frame.GetSegments();
				if (nodeA == frame.nodeA)
				{
					for (int si = 0; si < segments3.Count - 1; si++)
					{
						this.cycle_polygons.Add(segments3[si]);
					}
				}
				else
				{
					for (int si2 = segments3.Count - 1; si2 >= 1; si2--)
					{
						this.cycle_polygons.Add(segments3[si2]);
					}
				}
			}
			// Every outline point is rescaled to the length of the first point, so all vertices
			// sit on one sphere.
			float radius = 1f;
			for (int pi = 0; pi < this.cycle_polygons.Count; pi++)
			{
				radius = this.cycle_polygons[0].magnitude;
				this.cycle_polygons[pi] = this.cycle_polygons[pi].normalized * radius;
			}
			// Builds two unit axes perpendicular to snappedPos, falling back to +Z when snappedPos
			// is nearly parallel to up, and mixes them into a fixed ray direction that is also
			// perpendicular to snappedPos. Each edge's plane normal, and that normal's dot product
			// with the ray, are cached at the same index for the crossing loop.
			VectorLF3 axisU = VectorLF3.Cross(snappedPos, Vector3.up).normalized;
			if (axisU.magnitude < 0.1)
			{
				axisU = new VectorLF3(0f, 0f, 1f);
			}
			VectorLF3 axisV = VectorLF3.Cross(axisU, snappedPos).normalized;
			VectorLF3 rayDir = axisU * 0.915662593339561 + axisV * 0.40194777665596015;
			int polyCount = this.cycle_polygons.Count;
			for (int ei = 0; ei < polyCount; ei++)
			{
				Vector3 edgeStart = this.cycle_polygons[ei];
				Vector3 edgeEnd = this.cycle_polygons[(ei + 1) % polyCount];
				VectorLF3 edgeNormal = VectorLF3.Cross(edgeStart, edgeEnd).normalized;
				this.cycle_polyn.Add(edgeNormal);
				this.cycle_polynu.Add(edgeNormal.x * rayDir.x + edgeNormal.y * rayDir.y + edgeNormal.z * rayDir.z);
			}
			// Even-odd point-in-polygon test on the sphere: index -1 tests the cursor itself, then
			// each nearby node not in the cycle. For each edge, the ray from the test point meets
			// the edge's plane at rayT, the hit is projected back onto the sphere, and it counts
			// when it lies between the edge's endpoints, shown by a negative dot product of the
			// vectors to them. The cursor needs an odd count or the condition falls back to
			// NoCycle; any other node with an odd count, such as one crossing, lies inside the
			// outline and gives OthersInCycle.
			for (int ti = -1; ti < this._tmp_node_test_list.Count; ti++)
			{
				if (ti < 0 || !this.cycle_list.Contains(this._tmp_node_test_list[ti]))
				{
					VectorLF3 testPoint = ((ti < 0) ? snappedPos : this._tmp_node_test_list[ti].pos).normalized * radius;
					int crossings = 0;
					for (int ej = 0; ej < polyCount; ej++)
					{
						VectorLF3 normal = this.cycle_polyn[ej];
						double planeDist = normal.x * testPoint.x + normal.y * testPoint.y + normal.z * testPoint.z;
						double rayT = -planeDist / this.cycle_polynu[ej];
						if (rayT >= 0.0)
						{
							VectorLF3 hit = new VectorLF3(testPoint.x + rayT * rayDir.x, testPoint.y + rayT * rayDir.y, testPoint.z + rayT * rayDir.z).normalized;
							hit.x *= radius;
							hit.y *= radius;
							hit.z *= radius;
							VectorLF3 toStart = this.cycle_polygons[ej] - hit;
							VectorLF3 toEnd = this.cycle_polygons[(ej + 1) % polyCount] - hit;
							double dot = toStart.x * toEnd.x + toStart.y * toEnd.y + toStart.z * toEnd.z;
							if (dot < 0.0 || (dot == 0.0 && toStart.x == 0.0 && toStart.y == 0.0 && toStart.z == 0.0))
							{
								crossings++;
							}
						}
					}
					if (ti < 0)
					{
						if ((crossings & 1) != 1)
						{
							buildCondition = UIDysonBrush_Shell.BuildCondition.NoCycle;
						}
					}
					else if ((crossings & 1) == 1)
					{
						buildCondition = UIDysonBrush_Shell.BuildCondition.OthersInCycle;
					}
				}
			}
		}
		// If an existing shell has all of its nodes in the cycle, the condition becomes Exist, so
		// that shell is not planned twice.
		if (buildCondition == UIDysonBrush_Shell.BuildCondition.Ok)
		{
			for (int shellId = 1; shellId < this.layer.shellCursor; shellId++)
			{
				DysonShell dysonShell = this.layer.shellPool[shellId];
				if (dysonShell != null && dysonShell.id == shellId)
				{
					bool allInCycle = true;
					List<DysonNode> nodes = dysonShell.nodes;
					int nodeCount = nodes.Count;
					for (int ni = 0; ni < nodeCount; ni++)
					{
						if (!this.cycle_list.Contains(nodes[ni]))
						{
							allInCycle = false;
							break;
						}
					}
					if (allInCycle)
					{
						buildCondition = UIDysonBrush_Shell.BuildCondition.Exist;
						break;
					}
				}
			}
		}
		// Draws each cycle frame as 17 line points (steps 0 to 16 inclusive), so a three-node
		// cycle needs 51 positions. Points run backward when the frame's nodeA is not the current
		// node, which keeps the line continuous around the loop. The points get the same rotation
		// and scale as the hover gizmos.
		if (this.cycle_list.Count > 0)
		{
			if (this.previewRenderer2.positionCount != this.cycle_list.Count * 17)
			{
				this.previewRenderer2.positionCount = this.cycle_list.Count * 17;
			}
			// Ok uses the ok material, Exist uses the over material, and every other condition
			// uses the error material; the cycle nodes' gizmo colours below follow the same
			// choice.
			this.previewRenderer2.sharedMaterial = ((buildCondition == UIDysonBrush_Shell.BuildCondition.Ok) ? this.preview2OkMat : ((buildCondition == UIDysonBrush_Shell.BuildCondition.Exist) ? this.preview2OverMat : this.preview2ErrMat));
			for (int li = 0; li < this.cycle_list.Count; li++)
			{
				DysonNode cycleNode = this.cycle_list[li];
				DysonNode nodeB2 = this.cycle_list[(li + 1) % this.cycle_list.Count];
				DysonFrame frame2 = DysonNode.FrameBetween(cycleNode, nodeB2);
				for (int step = 0; step <= 16; step++)
				{
					float t = (float)step / 16f;
					if (frame2.nodeA == cycleNode)
					{
						this.previewRenderer2.SetPosition(li * 17 + step, this.layer.currentRotation * frame2.Interpolate(t) * 0.00025f);
					}
					else
					{
						this.previewRenderer2.SetPosition(li * 17 + step, this.layer.currentRotation * frame2.Interpolate(1f - t) * 0.00025f);
					}
				}
				if (this.nodeGizmos.ContainsKey(cycleNode))
				{
					this.nodeGizmos[cycleNode].SetColor((buildCondition == UIDysonBrush_Shell.BuildCondition.Ok) ? this.okColor : ((buildCondition == UIDysonBrush_Shell.BuildCondition.Exist) ? this.overColor : this.errColor));
				}
			}
			this.previewRenderer2.enabled = true;
			this.preview2.SetActive(true);
		}
		else
		{
			this.preview2.SetActive(false);
			this.previewRenderer2.enabled = false;
		}
		// Only OthersInCycle and CycleTooLarge show a cursor error text; NoCycle and Exist show
		// none.
		if (buildCondition == UIDysonBrush_Shell.BuildCondition.OthersInCycle)
		{
			this.dysonPanel.ShowBrushCursorError("壳中有节点");
		}
		else if (buildCondition == UIDysonBrush_Shell.BuildCondition.CycleTooLarge)
		{
			this.dysonPanel.ShowBrushCursorError("壳面太大");
		}
		// A left click on a valid cycle collects its node ids in cycle order and asks the layer to
		// create the shell. cycle_ids was cleared earlier in this update, so it holds only this
		// cycle.
		if (Input.GetMouseButtonDown(0) && buildCondition == UIDysonBrush_Shell.BuildCondition.Ok)
		{
			for (int idIndex = 0; idIndex < this.cycle_list.Count; idIndex++)
			{
				this.cycle_ids.Add(this.cycle_list[idIndex].id);
			}
			this.layer.NewDysonShell(0, this.cycle_ids);
			GameMain.gameScenario.NotifyOnPlanDysonShell();
			this.dysonPanel.modified = true;
		}
		this.preview.transform.position = point;
		this.preview.transform.rotation = identity;
		this.preview.SetActive(true);
	}

	/// <summary>
	/// Finds a gizmo for the node in this order: one already mapped to it, a pooled one still
	/// tracking this node (for example one that is fading out), any inactive pooled one, or a new
	/// copy of the prefab under the prefab's parent, which then joins the pool. The pool grows only
	/// here and is emptied only in _OnFree.
	/// </summary>
	private void AddNodeGizmo(DysonNode node)
	{
		if (this.nodeGizmos.ContainsKey(node))
		{
			this.nodeGizmos[node].FadeIn(this.layer, node);
			return;
		}
		for (int i = 0; i < this.nodeGizmoPool.Count; i++)
		{
			if (this.nodeGizmoPool[i].node == node)
			{
				this.nodeGizmoPool[i].FadeIn(this.layer, node);
				this.nodeGizmos[node] = this.nodeGizmoPool[i];
				return;
			}
		}
		for (int j = 0; j < this.nodeGizmoPool.Count; j++)
		{
			if (!this.nodeGizmoPool[j].gameObject.activeSelf)
			{
				this.nodeGizmoPool[j].FadeIn(this.layer, node);
				this.nodeGizmos[node] = this.nodeGizmoPool[j];
				return;
			}
		}
		UIDysonNodeHoverGizmo gizmo = UnityEngine.Object.Instantiate<UIDysonNodeHoverGizmo>(this.nodeGizmoPrefab, this.nodeGizmoPrefab.transform.parent);
		gizmo.FadeIn(this.layer, node);
		this.nodeGizmos[node] = gizmo;
		this.nodeGizmoPool.Add(gizmo);
	}

	/// <summary>
	/// Fades the gizmo out and unmaps it but leaves it in the pool for reuse.
	/// </summary>
	private void RemoveNodeGizmo(DysonNode node)
	{
		if (this.nodeGizmos.ContainsKey(node))
		{
			this.nodeGizmos[node].FadeOut();
			this.nodeGizmos.Remove(node);
		}
	}

	private GameObject preview;

	private MeshFilter previewMeshFilter;

	private MeshRenderer previewRenderer;

	private Mesh previewMesh;

	public Material previewOkMat;

	public Material previewErrMat;

	public Material preview2OkMat;

	public Material preview2ErrMat;

	public Material preview2OverMat;

	private GameObject preview2;

	private LineRenderer previewRenderer2;

	public UIDysonNodeHoverGizmo nodeGizmoPrefab;

	/// <summary>
	/// Nodes that currently show a gizmo; every gizmo in this map is also in nodeGizmoPool.
	/// </summary>
	private Dictionary<DysonNode, UIDysonNodeHoverGizmo> nodeGizmos;

	private List<UIDysonNodeHoverGizmo> nodeGizmoPool;

	private const float kMaxFrameLen = 0.518f;

	public Color okColor;

	public Color errColor;

	public Color preColor;

	public Color overColor;

	private List<DysonFrame> _tmp_wall_list;

	private List<DysonNode> _tmp_node_test_list;

	/// <summary>
	/// Nodes the cursor has reached without crossing a frame, kept across updates.
	/// </summary>
	private List<DysonNode> node_list;

	private List<DysonNode> cycle_list;

	private List<int> cycle_ids;

	private List<Vector3> cycle_polygons;

	/// <summary>
	/// Each edge of cycle_polygons has its unit plane normal here and that normal's dot product
	/// with the test ray in cycle_polynu, so the same index refers to the same edge.
	/// </summary>
	private List<VectorLF3> cycle_polyn;

	private List<double> cycle_polynu;

	/// <summary>
	/// Snapped cursor position from the previous update; Vector3.zero means unset.
	/// </summary>
	private Vector3 last_snapped_pos;

	private List<DysonNode> del_list;

	/// <summary>
	/// Outcome of the build checks, evaluated in order each update; only Ok allows a click to
	/// build.
	/// </summary>
	private enum BuildCondition
	{
		Ok,
		NoCycle,
		CycleTooLarge,
		OthersInCycle,
		Exist
	}
}

/*
 * Places new Dyson sphere nodes with a preview. _OnInit builds a small preview object. Each
 * _OnUpdate snaps the mouse ray onto the active layer's drawing grid and checks three things:
 * latitude, crowding against existing nodes, and nearby shells and frames. It then tints the
 * preview, and a left click adds a node to the layer. RecalcCollides caches its answer in
 * lastCalcPos and the two collide flags, so an unmoved cursor is not rechecked. CheckCondition
 * reuses two scratch lists that are allocated on first use and emptied by _OnClose. A right click
 * hands control back to the select brush.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIDysonBrush_Node : UIDysonBrush
{
	protected override bool _OnInit()
	{
		this.preview = new GameObject("preview");
		this.preview.transform.parent = base.transform;
		this.preview.layer = 21;
		this.previewMesh = this.preview.AddComponent<MeshFilter>();
		this.previewRenderer = this.preview.AddComponent<MeshRenderer>();
		// Uniform scale of the preview mesh; the same shrink is used for every node model loaded
		// into it.
		float scale = 0.025f;
		this.preview.transform.localScale = new Vector3(scale, scale, scale);
		this.LoadNodeModel(this.nodeProtoId);
		return true;
	}

	protected override void _OnFree()
	{
		if (this.preview != null)
		{
			UnityEngine.Object.Destroy(this.preview);
			this.preview = null;
			this.previewMesh = null;
			this.previewRenderer = null;
		}
		this._tmp_frame_list = null;
		this._tmp_shell_list = null;
	}

	protected override void _OnClose()
	{
		// Zeroing lastCalcPos makes the next RecalcCollides call recompute instead of trusting a
		// stale cached result.
		this.lastCalcPos = Vector3.zero;
		this.collideWithOtherNodes = false;
		// Assumes _OnInit has run, since preview is created there and only nulled by _OnFree.
		this.preview.SetActive(false);
		if (this._tmp_frame_list != null)
		{
			this._tmp_frame_list.Clear();
		}
		if (this._tmp_shell_list != null)
		{
			this._tmp_shell_list.Clear();
		}
	}

	private void LoadNodeModel(int protoId)
	{
		// The preview starts white; _OnUpdate later swaps in the ok or error material.
		this.previewMesh.mesh = DysonSphereSegmentRenderer.GetNodeProtoMesh(protoId);
		this.previewRenderer.sharedMaterial = this.previewWhiteMat;
	}

	/// <summary>
	/// Sets collideWithOtherNodes when an existing node's unit direction lies close to pos, and
	/// overrideWithOtherNodes when it sits practically on top of it.
	/// </summary>
	private void RecalcCollides(Vector3 pos)
	{
		// Skips the scan when pos moved less than 1E-08 in squared distance, keeping the flags
		// from the last real check.
		if ((this.lastCalcPos - pos).sqrMagnitude > 1E-08f)
		{
			this.collideWithOtherNodes = false;
			this.overrideWithOtherNodes = false;
			// Slot 0 is never scanned, and a slot counts only when its node's id equals its index,
			// so empty or recycled entries are ignored.
			for (int i = 1; i < base.layer.nodeCursor; i++)
			{
				if (base.layer.nodePool[i] != null && base.layer.nodePool[i].id == i)
				{
					float sqrMagnitude = (base.layer.nodePool[i].pos.normalized - pos).sqrMagnitude;
					// The threshold is a squared distance between unit directions, so a neighbour
					// within roughly 0.0715 of pos counts as a collision.
					if (sqrMagnitude < 0.005112250285595655f)
					{
						this.collideWithOtherNodes = true;
						if (sqrMagnitude < 1E-08f)
						{
							this.overrideWithOtherNodes = true;
						}
						// Stops at the first colliding node in pool order, so
						// overrideWithOtherNodes reflects that node only, not the nearest one.
						break;
					}
				}
			}
		}
		this.lastCalcPos = pos;
	}

	protected override void _OnUpdate()
	{
		// A right click leaves the node brush at once, before any preview or build work this
		// frame.
		if (Input.GetMouseButtonDown(1))
		{
			this.dysonPanel.brushMode = UIDysonPanel.EBrushMode.Select;
			return;
		}
		UIDysonDrawingGrid[] drawingGrids = this.dysonPanel.drawingGrids;
		Camera screenCamera = this.dysonPanel.screenCamera;
		if (!UIBlockZone.blocked)
		{
			UICursor.SetCursor(ECursor.DysonNodeCreate);
			Ray ray = screenCamera.ScreenPointToRay(Input.mousePosition);
			// Fallback preview position when the ray misses the grid: halfway along the ray to the
			// camera's distance from its parent origin.
			Vector3 previewPos = ray.GetPoint(((Component)screenCamera).transform.localPosition.magnitude * 0.5f);
			Quaternion previewRot = Quaternion.identity;
			// Uses the layer's gridMode as an index only when it is in range; zero or an
			// out-of-range value falls back to grid 0.
			UIDysonDrawingGrid grid = (base.layer.gridMode > 0 && base.layer.gridMode < drawingGrids.Length) ? drawingGrids[base.layer.gridMode] : drawingGrids[0];
			Vector3 snapPos;
			if (grid.RaySnap(ray, out snapPos))
			{
				// Converts the snapped point's height to degrees of latitude, treating snapPos as
				// a unit vector; for y = 0.5, asin gives 30°.
				int latitude = Mathf.RoundToInt(Mathf.Asin(Mathf.Clamp01(Mathf.Abs(snapPos.y))) * 57.29578f);
				int maxLatitude = Mathf.RoundToInt(GameMain.history.dysonNodeLatitude);
				// position is in the layer's own units and is what NewDysonNode receives; the
				// preview uses a shrunk copy of it.
				Vector3 position = snapPos * (float)base.layer.orbitRadius;
				// The 0.00025 factor maps layer units into the editor's display space, the same
				// scale the remove brush applies to orbitRadius.
				previewPos = position * 0.00025f;
				previewRot = Maths.SphericalRotation(snapPos, 0f);
				// Both the preview position and rotation are turned by the layer's current
				// rotation so the preview lines up with the rotated layer.
				previewPos = base.layer.currentRotation * previewPos;
				previewRot = base.layer.currentRotation * previewRot;
				this.RecalcCollides(snapPos);
				UIDysonBrush_Node.BuildCondition buildCondition = this.CheckCondition(snapPos);
				// Latitude overrides whatever CheckCondition found: with a limit of 30, a snap at
				// 31° becomes StressExceed.
				if (latitude > maxLatitude)
				{
					buildCondition = UIDysonBrush_Node.BuildCondition.StressExceed;
					grid.highlight = true;
				}
				// Any condition other than Ok (value 0) counts as an error. The message priority
				// is shell first, then stress, then crowding.
				if (this.collideWithOtherNodes || buildCondition > UIDysonBrush_Node.BuildCondition.Ok)
				{
					if (buildCondition == UIDysonBrush_Node.BuildCondition.InShell)
					{
						this.dysonPanel.ShowBrushCursorError("不能位于壳上");
					}
					else if (buildCondition == UIDysonBrush_Node.BuildCondition.StressExceed)
					{
						this.dysonPanel.ShowBrushCursorError("超出应力系统");
					}
					else if (!this.overrideWithOtherNodes)
					{
						this.dysonPanel.ShowBrushCursorError("布局太拥挤");
					}
				}
				this.previewRenderer.sharedMaterial = ((this.collideWithOtherNodes || buildCondition > UIDysonBrush_Node.BuildCondition.Ok) ? this.previewErrMat : this.previewOkMat);
				// Building needs a left click, no node collision and an Ok condition in the same
				// frame.
				if (Input.GetMouseButtonDown(0) && !this.collideWithOtherNodes && buildCondition == UIDysonBrush_Node.BuildCondition.Ok)
				{
					base.layer.NewDysonNode(this.nodeProtoId, position);
					GameMain.gameScenario.NotifyOnPlanDysonNode();
					this.dysonPanel.modified = true;
					// Forces the next frame to rescan, so the node just added is counted as a
					// neighbour.
					this.lastCalcPos = Vector3.zero;
				}
			}
			else
			{
				// Clears the cached collision state, so a later successful snap always recomputes.
				this.lastCalcPos = Vector3.zero;
				this.collideWithOtherNodes = false;
				this.previewRenderer.sharedMaterial = this.previewWhiteMat;
				this.dysonPanel.ShowBrushCursorError("超出绘制范围");
				grid.highlight = true;
			}
			this.preview.transform.position = previewPos;
			this.preview.transform.rotation = previewRot;
			this.preview.SetActive(true);
			return;
		}
		// With the UI blocked, the preview is parked at the origin, hidden and reset to white, and
		// the cache is cleared.
		this.preview.transform.position = Vector3.zero;
		this.preview.transform.rotation = Quaternion.identity;
		this.preview.SetActive(false);
		this.lastCalcPos = Vector3.zero;
		this.collideWithOtherNodes = false;
		this.previewRenderer.sharedMaterial = this.previewWhiteMat;
		UIDysonDrawingGrid idleGrid = (base.layer.gridMode > 0 && base.layer.gridMode < drawingGrids.Length) ? drawingGrids[base.layer.gridMode] : drawingGrids[0];
		idleGrid.highlight = true;
	}

	/// <summary>
	/// Returns the squared distance from point to the chord begin–end after pushing the closest
	/// chord point back onto the unit sphere. For begin (1,0,0), end (0,1,0) and point
	/// (0.7071,0.7071,0), t is 0.5 and the normalized midpoint equals point, giving 0.
	/// </summary>
	public static float PointToSegmentSqr(Vector3 begin, Vector3 end, Vector3 point)
	{
		Vector3 dir = end - begin;
		float sqrMagnitude = dir.sqrMagnitude;
		// A chord with almost no length is treated as the single point begin, without normalizing
		// it.
		if (sqrMagnitude < 1E-10f)
		{
			return (point - begin).sqrMagnitude;
		}
		float t = Mathf.Clamp01(Vector3.Dot(point - begin, dir) / sqrMagnitude);
		return ((begin + t * dir).normalized - point).sqrMagnitude;
	}

	/// <summary>
	/// Returns InShell when posn lies in a shell of a nearby node and TooClose when it is too near
	/// any such frame. Only nodes within the search radius of posn contribute shells and frames.
	/// </summary>
	private UIDysonBrush_Node.BuildCondition CheckCondition(Vector3 posn)
	{
		if (this._tmp_frame_list == null)
		{
			this._tmp_frame_list = new List<DysonFrame>(64);
		}
		this._tmp_frame_list.Clear();
		if (this._tmp_shell_list == null)
		{
			this._tmp_shell_list = new List<DysonShell>(64);
		}
		this._tmp_shell_list.Clear();
		// Equals kMinNodeDist squared (0.0525 × 0.0525).
		float minFrameDistSqr = 0.0027562499f;
		float searchRadiusSqr = 0.13443032f;
		for (int i = 1; i < base.layer.nodeCursor; i++)
		{
			DysonNode dysonNode = base.layer.nodePool[i];
			if (dysonNode != null && dysonNode.id == i)
			{
				Vector3 nodeDir = dysonNode.pos.normalized;
				float sqrMagnitude = (nodeDir - posn).sqrMagnitude;
				// Only nodes whose unit direction lies inside the squared search radius are
				// gathered, which bounds the shell and frame tests below.
				if (sqrMagnitude < searchRadiusSqr)
				{
					for (int j = 0; j < dysonNode.frames.Count; j++)
					{
						// Frames and shells are shared between nodes, so Contains keeps each one
						// listed once.
						if (!this._tmp_frame_list.Contains(dysonNode.frames[j]))
						{
							this._tmp_frame_list.Add(dysonNode.frames[j]);
						}
					}
					for (int k = 0; k < dysonNode.shells.Count; k++)
					{
						if (!this._tmp_shell_list.Contains(dysonNode.shells[k]))
						{
							this._tmp_shell_list.Add(dysonNode.shells[k]);
						}
					}
				}
			}
		}
		// Shells are tested before frames, so a point both inside a shell and near a frame reports
		// InShell.
		for (int l = 0; l < this._tmp_shell_list.Count; l++)
		{
			DysonShell dysonShell = this._tmp_shell_list[l];
			if (dysonShell.IsPointInShell(posn))
			{
				return UIDysonBrush_Node.BuildCondition.InShell;
			}
		}
		for (int m = 0; m < this._tmp_frame_list.Count; m++)
		{
			DysonFrame dysonFrame = this._tmp_frame_list[m];
			if (dysonFrame != null)
			{
				List<Vector3> segments = dysonFrame.GetSegments();
				if (segments != null)
				{
					int count = segments.Count;
					if (count > 0)
					{
						// Segments join consecutive frame points, so a frame with a single point
						// yields no segment to test.
						for (int n = 1; n < segments.Count; n++)
						{
							Vector3 segBegin = segments[n - 1].normalized;
							Vector3 segEnd = segments[n].normalized;
							if (UIDysonBrush_Node.PointToSegmentSqr(segBegin, segEnd, posn) < minFrameDistSqr)
							{
								return UIDysonBrush_Node.BuildCondition.TooClose;
							}
						}
					}
				}
			}
		}
		// The early returns above leave the lists filled; they are cleared again at the start of
		// the next call and in _OnClose.
		this._tmp_frame_list.Clear();
		this._tmp_shell_list.Clear();
		return UIDysonBrush_Node.BuildCondition.Ok;
	}

	private GameObject preview;

	private MeshFilter previewMesh;

	private MeshRenderer previewRenderer;

	public Material previewWhiteMat;

	public Material previewOkMat;

	public Material previewErrMat;

	public int nodeProtoId;

	/// <summary>
	/// Unit direction at which RecalcCollides last ran; zero marks the cache as stale.
	/// </summary>
	private Vector3 lastCalcPos = Vector3.zero;

	private const float kMaxFrameLen = 0.518f;

	/// <summary>
	/// Its square is the frame-clearance threshold in CheckCondition.
	/// </summary>
	private const float kMinNodeDist = 0.0525f;

	/// <summary>
	/// True when RecalcCollides found an existing node within the collision radius; it blocks
	/// building.
	/// </summary>
	private bool collideWithOtherNodes;

	/// <summary>
	/// True when the colliding node sits practically at the same point; it only silences the
	/// crowding message.
	/// </summary>
	private bool overrideWithOtherNodes;

	private List<DysonFrame> _tmp_frame_list;

	private List<DysonShell> _tmp_shell_list;

	/// <summary>
	/// Ok must stay 0, because _OnUpdate treats any value greater than Ok as a failure.
	/// </summary>
	private enum BuildCondition
	{
		Ok,
		OutOfRange,
		TooLong,
		Cross,
		TooClose,
		InShell,
		Exist,
		StressExceed
	}
}

/*
 * Runs the Dyson-layer editor brush that places frames: each update it snaps the mouse ray to the
 * layer's drawing grid, reuses a nearby existing node or offers a new node position, previews the
 * connecting arc, and validates it with CheckCondition. A left click on a valid target goes
 * through CastAndClick, which starts a chain at that node or links it by a new frame to the
 * previous node, so consecutive clicks draw a path of frames. The cursor preview, the chain's
 * anchor-node preview and the arc line are child objects that exist between _OnInit and _OnFree.
 * CheckCondition and GetSegments share the pooled lists held as fields, and CheckCondition reads
 * the sampled points that GetSegments has just written.
 */
#pragma warning disable CS0472

using UnityEngine;
using System;
using System.Collections.Generic;

public class UIDysonBrush_Frame : UIDysonBrush
{
    /// <summary>
    /// Chooses the arc shape for previews, validation and new frames: true uses Maths.Elerp
    /// sampling and a multi-point segment list, false uses Vector3.Slerp and a single straight
    /// segment.
    /// </summary>
    public bool isEuler;
    GameObject preview0;
    MeshFilter previewMesh0;
    MeshRenderer previewRenderer0;
    GameObject preview1;
    MeshFilter previewMesh1;
    MeshRenderer previewRenderer1;
    GameObject preview2;
    LineRenderer previewRenderer2;
    public Material previewOkMat;
    public Material previewCoverMat;
    public Material previewErrMat;
    public Material previewLineOkMat;
    public Material previewLineErrMat;

    /// <summary>
    /// Id of the node the chain currently starts from; 0 means no chain is active, so the next
    /// valid click only records a start node.
    /// </summary>
    int prevNodeId = 0;

    /// <summary>
    /// Last position RecalcNearestNode searched from; callers reset it to zero so the next search
    /// is not skipped.
    /// </summary>
    Vector3 lastCalcPos = Vector3.zero;

    /// <summary>
    /// Upper limit on the straight-line distance between a frame's two unit-sphere endpoints;
    /// longer requests are rejected as TooLong.
    /// </summary>
    const float kMaxFrameLen = 0.5180f;
    /// <summary>
    /// Clearance used by CheckCondition; it is squared there, so comparisons are made against
    /// 0.00275625.
    /// </summary>
    const float kMinNodeDist = 0.0525f;
    /// <summary>
    /// Cached result of RecalcNearestNode, or null when no node lies within its search radius.
    /// </summary>
    DysonNode nearestNode = null;

    /// <summary>
    /// Scratch lists reused across frames to avoid per-update allocation; CheckCondition clears and
    /// refills them on every call.
    /// </summary>
    List<Vector3> _tmp_vector_list;
    List<DysonFrame> _tmp_frame_list;
    List<DysonShell> _tmp_shell_list;

    /// <summary>
    /// Node prototype taken from the panel's brush at index 2, so the preview meshes and nodes
    /// created here follow that brush's selection.
    /// </summary>
    public int nodeProtoId => (dysonPanel.brushes[2] as UIDysonBrush_Node).nodeProtoId;

    /// <summary>
    /// Builds the three preview objects under this brush: preview0 follows the cursor, preview1
    /// marks the chain's start node, and preview2 draws the candidate arc.
    /// </summary>
    protected override bool _OnInit()
    {
        float num = 0.025f;

        preview0 = new GameObject("preview0");
        preview0.transform.parent = this.transform;
        preview0.layer = 21;
        previewMesh0 = preview0.AddComponent<MeshFilter>();
        previewRenderer0 = preview0.AddComponent<MeshRenderer>();
        preview0.transform.localScale = new Vector3(num, num, num);

        preview1 = new GameObject("preview1");
        preview1.transform.parent = this.transform;
        preview1.layer = 21;
        previewMesh1 = preview1.AddComponent<MeshFilter>();
        previewRenderer1 = preview1.AddComponent<MeshRenderer>();
        preview1.transform.localScale = new Vector3(num, num, num);

        preview2 = new GameObject("preview2");
        preview2.transform.parent = this.transform;
        preview2.layer = 21;
        previewRenderer2 = preview2.AddComponent<LineRenderer>();
        // Holds 33 points, matching the 0..32 loop in SetLineSegs that fills one point per step.
        previewRenderer2.positionCount = 33;
        previewRenderer2.startWidth = num * 0.3f;
        previewRenderer2.endWidth = num * 0.3f;
        previewRenderer2.useWorldSpace = true;
        
        // Both node previews start with the mesh for prototype 0; in the shown code these setters
        // are never called with any other id.
        SetNodeModel0(0);
        SetNodeModel1(0);

        return true;
    }

    /// <summary>
    /// Destroys the preview objects and drops every reference so a later _OnInit starts from
    /// scratch; the scratch lists are released and recreated lazily when needed.
    /// </summary>
    protected override void _OnFree()
    {
        if(preview0 != null)
        {
            UnityEngine.Object.Destroy(preview0);
            preview0 = null;
            previewMesh0 = null;
            previewRenderer0 = null;
        }
        if(preview1 != null)
        {
            UnityEngine.Object.Destroy(preview1);
            preview1 = null;
            previewMesh1 = null;
            previewRenderer1 = null;
        }
        if(preview2 != null)
        {
            UnityEngine.Object.Destroy(preview2);
            preview2 = null;
            previewRenderer2 = null;
        }
        _tmp_frame_list = null;
        _tmp_shell_list = null;
        _tmp_vector_list = null;
    }

    /// <summary>
    /// Each time the brush opens, it starts without a chain, so the first click picks a start node.
    /// </summary>
    protected override void _OnOpen()
    {
        this.prevNodeId = 0;
    }

    /// <summary>
    /// Hides all previews and clears the cached nearest node and scratch lists, so no stale state
    /// carries over to the next opening.
    /// </summary>
    protected override void _OnClose()
    {
        this.lastCalcPos = Vector3.zero;
        this.nearestNode = null;
        this.preview0.SetActive(false);
        this.preview1.SetActive(false);
        this.preview2.SetActive(false);
        if(this._tmp_frame_list != null)
        {
            this._tmp_frame_list.Clear();
        }
        if(this._tmp_vector_list != null)
        {
            this._tmp_vector_list.Clear();
        }
        if(this._tmp_shell_list != null)
        {
            this._tmp_shell_list.Clear();
        }
    }

    void SetNodeModel0(int protoId)
    {
        this.previewMesh0.mesh = DysonSphereSegmentRenderer.GetNodeProtoMesh(protoId);
    }

    void SetNodeModel1(int protoId)
    {
        this.previewMesh1.mesh = DysonSphereSegmentRenderer.GetNodeProtoMesh(protoId);
    }

    /// <summary>
    /// Finds the node whose normalized position is closest to pos, within a squared distance of
    /// 0.0051122503, and stores it in nearestNode.
    /// </summary>
    void RecalcNearestNode(Vector3 pos)
    {
        // The search is skipped when pos has barely moved since the last call, so a still cursor
        // does not rescan the pool every frame.
        if((lastCalcPos - pos).sqrMagnitude > 1e-8)
        {
            float minDist = 0.0051122503f;
            nearestNode = null;
            // Slot 0 is never used and entries whose id does not match their index are skipped, so
            // only live nodes are considered.
            for(int i = 1; i < layer.nodeCursor; i++)
            {
                if(layer.nodePool[i] == null) continue;
                if(layer.nodePool[i].id != i) continue;
                float dist = (layer.nodePool[i].pos.normalized - pos).sqrMagnitude;
                if(dist < minDist)
                {
                    minDist = dist;
                    nearestNode = layer.nodePool[i];
                }
            }
        }
        lastCalcPos = pos;
    }

    /// <summary>
    /// Per-frame driver: handles right-click cancel, positions the start-node and line previews,
    /// snaps the cursor, picks an existing or new end node, validates the arc, acts on a left
    /// click, and finally shows the error state and message.
    /// </summary>
    protected override void _OnUpdate()
    {
        // A right click first drops the current chain; with no chain, it leaves the brush by
        // switching the panel to Select mode.
        if(Input.GetMouseButtonDown(1))
        {
            if(this.prevNodeId > 0)
            {
                this.prevNodeId = 0;
            }
            else
            {
                dysonPanel.brushMode = UIDysonPanel.EBrushMode.Select;
            }
            return;
        }
        UIDysonDrawingGrid[] drawingGrids = dysonPanel.drawingGrids;
        Camera screenCamera = dysonPanel.screenCamera;
        
        Vector3 standardAnchor = Vector3.zero;
        // standardAnchor becomes the unit direction of the chain's start node, so the arc preview
        // and validation begin there.
        if(this.prevNodeId > 0)
        {
            DysonNode node0 = layer.nodePool[prevNodeId];
            if(node0 != null)
            {
                Vector3 position = node0.pos * 0.00025f;
                Quaternion rotation = Maths.SphericalRotation(node0.pos, 0f);
                standardAnchor = node0.pos.normalized;
                position = layer.currentRotation * position;
                rotation = layer.currentRotation * rotation;
                this.preview1.transform.position = position;
                this.preview1.transform.rotation = rotation;
                this.preview1.SetActive(true);
                this.previewRenderer1.sharedMaterial = this.previewCoverMat;
                this.preview2.transform.position = Vector3.zero;
                this.preview2.transform.rotation = Quaternion.identity;
                this.preview2.SetActive(true);
                this.previewRenderer2.sharedMaterial = this.previewLineOkMat;
            }
            else
            {
                this.preview1.transform.position = Vector3.zero;
                this.preview1.transform.rotation = Quaternion.identity;
                this.preview1.SetActive(false);
                this.previewRenderer1.sharedMaterial = this.previewErrMat;
                this.preview2.transform.position = Vector3.zero;
                this.preview2.transform.rotation = Quaternion.identity;
                this.preview2.SetActive(false);
                this.previewRenderer2.sharedMaterial = this.previewLineErrMat;
                // The stored start node no longer exists, so the chain is dropped and the next
                // click starts a new one.
                this.prevNodeId = 0;
            }
        }
        else
        {
            this.preview1.transform.position = Vector3.zero;
            this.preview1.transform.rotation = Quaternion.identity;
            this.preview1.SetActive(false);
            this.previewRenderer1.sharedMaterial = this.previewErrMat;
            this.preview2.transform.position = Vector3.zero;
            this.preview2.transform.rotation = Quaternion.identity;
            this.preview2.SetActive(false);
            this.previewRenderer2.sharedMaterial = this.previewLineErrMat;
        }
        // Stays OutOfRange unless the ray snaps to the grid, so a blocked UI or a missed snap
        // shows that error.
        BuildCondition condition = BuildCondition.OutOfRange;
        bool blocked = UIBlockZone.blocked;
        if(!blocked)
        {
            Ray ray = screenCamera.ScreenPointToRay(Input.mousePosition);
            // Fallback cursor point halfway to the camera's distance, overwritten whenever the
            // grid snap succeeds.
            Vector3 position2 = ray.GetPoint(screenCamera.transform.localPosition.magnitude * 0.5f);
            Quaternion rotation2 = Quaternion.identity;
            
            // Falls back to grid 0 when gridMode is 0 or outside the array, so the index is always
            // valid.
            UIDysonDrawingGrid drawingGrid = layer.gridMode > 0 && layer.gridMode < drawingGrids.Length ? drawingGrids[layer.gridMode] : drawingGrids[0];
            Vector3 worldTarget;
            if(drawingGrid.RaySnap(ray, out worldTarget))
            {
                // worldTarget is treated as a unit direction; scaling by orbitRadius gives the
                // layer position a new node would take, while 0.00025 and currentRotation map it
                // into the preview's space.
                Vector3 vector = worldTarget * layer.orbitRadius;
                position2 = vector * 0.00025f;
                rotation2 = Maths.SphericalRotation(worldTarget, 0f);
                position2 = layer.currentRotation * position2;
                rotation2 = layer.currentRotation * rotation2;
                RecalcNearestNode(worldTarget);
                if(nearestNode != null)
                {
                    float dist = (nearestNode.pos.normalized - worldTarget).sqrMagnitude;
                    // A node found within the wider search radius but not within this tighter
                    // squared distance yields TooClose instead of a snap, so a new node cannot
                    // crowd an existing one.
                    if(dist < 0.001225f)
                    {
                        position2 = layer.currentRotation * (nearestNode.pos * 0.00025f);
                        rotation2 = layer.currentRotation * Maths.SphericalRotation(nearestNode.pos, 0f);
                        this.previewRenderer0.sharedMaterial = this.previewCoverMat;
                        Vector3 endAnchor = nearestNode.pos.normalized;
                        int beginId = prevNodeId;
                        int endId = nearestNode.id;
                        // Without a chain, begin and end are the same node, so the check covers a
                        // zero-length arc and only tests the node itself.
                        if(prevNodeId == 0)
                        {
                            beginId = endId;
                            standardAnchor = endAnchor;
                        }
                        SetLineSegs(standardAnchor, endAnchor);
                        // A click on an existing node never creates a node; it only extends or
                        // starts the chain through CastAndClick.
                        condition = CheckCondition(standardAnchor, endAnchor, beginId, endId);
                        if (condition == BuildCondition.StressExceed)
                        {
                            drawingGrid.highlight = true;
                        }
                        if(condition == BuildCondition.Ok && Input.GetMouseButtonDown(0))
                        {
                            CastAndClick(nearestNode.id);
                        }
                    }
                    else
                    {
                        // Not close enough to snap but inside the search radius; the arc is still
                        // drawn for feedback, but nothing can be placed.
                        this.previewRenderer0.sharedMaterial = this.previewErrMat;
                        condition = BuildCondition.TooClose;
                        Vector3 endAnchor = worldTarget.normalized;
                        if(prevNodeId == 0)
                        {
                            standardAnchor = endAnchor;
                        }
                        SetLineSegs(standardAnchor, endAnchor);
                    }
                }
                else
                {
                    // No node nearby, so the target is a new node with id 0; CheckCondition then
                    // also tests the new point against nearby shells.
                    this.previewRenderer0.sharedMaterial = this.previewOkMat;
                    Vector3 endAnchor = worldTarget.normalized;
                    int beginId = prevNodeId;
                    int endId = 0;
                    if(prevNodeId == 0)
                    {
                        beginId = endId;
                        standardAnchor = endAnchor;
                    }
                    SetLineSegs(standardAnchor, endAnchor);
                    condition = CheckCondition(standardAnchor, endAnchor, beginId, endId);
                    if (condition == BuildCondition.StressExceed)
                    {
                        drawingGrid.highlight = true;
                    }
                    if(condition == BuildCondition.Ok && Input.GetMouseButtonDown(0))
                    {
                        // The node is created at the unscaled layer position computed from the
                        // snap, then linked like an existing node.
                        int nodeId = layer.NewDysonNode(this.nodeProtoId, vector);
                        GameMain.gameScenario.NotifyOnPlanDysonNode();
                        dysonPanel.modified = true;
                        CastAndClick(nodeId);
                    }
                }

                this.preview0.transform.position = position2;
                this.preview0.transform.rotation = rotation2;
                this.preview0.SetActive(true);
            }
            else
            {
                this.preview0.transform.position = Vector3.zero;
                this.preview0.transform.rotation = Quaternion.identity;
                this.preview0.SetActive(false);
                // Resetting the cache forces a fresh nearest-node search when the cursor returns
                // to the grid.
                this.lastCalcPos = Vector3.zero;
                this.nearestNode = null;
                drawingGrid.highlight = true;
            }
        }
        else
        {
            this.preview0.transform.position = Vector3.zero;
            this.preview0.transform.rotation = Quaternion.identity;
            this.preview0.SetActive(false);
            this.lastCalcPos = Vector3.zero;
            this.nearestNode = null;
            UIDysonDrawingGrid drawingGrid = layer.gridMode > 0 && layer.gridMode < drawingGrids.Length ? drawingGrids[layer.gridMode] : drawingGrids[0];
            drawingGrid.highlight = true;
        }
        // Any condition other than Ok switches every preview to the error materials, even when the
        // start-node preview is hidden.
        if(condition != BuildCondition.Ok)
        {
            this.previewRenderer0.sharedMaterial = this.previewErrMat;
            this.previewRenderer1.sharedMaterial = this.previewErrMat;
            this.previewRenderer2.sharedMaterial = this.previewLineErrMat;
            if(!blocked)
            {
                if(condition == BuildCondition.OutOfRange)
                {
                    dysonPanel.ShowBrushCursorError("超出绘制范围");
                }
                else if(condition == BuildCondition.TooLong)
                {
                    dysonPanel.ShowBrushCursorError("节点距离太远");
                }
                else if(condition == BuildCondition.Cross)
                {
                    dysonPanel.ShowBrushCursorError("框架不能交叉");
                }
                else if(condition == BuildCondition.TooClose)
                {
                    dysonPanel.ShowBrushCursorError("布局太拥挤");
                }
                else if(condition == BuildCondition.InShell)
                {
                    dysonPanel.ShowBrushCursorError("不能位于壳上");
                }
                else if(condition == BuildCondition.Exist)
                {
                    dysonPanel.ShowBrushCursorError("布局重合");
                }
                else if(condition == BuildCondition.StressExceed)
                {
                    dysonPanel.ShowBrushCursorError("超出应力系统");
                }
            }
        }
    }

    /// <summary>
    /// Example: with no chain, clicking node 7 only sets prevNodeId to 7; clicking node 9 then
    /// creates frame 7 to 9 and moves the chain to 9; clicking 9 again does nothing, so no frame
    /// joins a node to itself.
    /// </summary>
    void CastAndClick(int castId)
    {
        if(this.prevNodeId == 0)
        {
            this.prevNodeId = castId;
            return;
        }
        if(this.prevNodeId == castId)
        {
            return;
        }
        layer.NewDysonFrame(0, this.prevNodeId, castId, isEuler);
        GameMain.gameScenario.NotifyOnPlanDysonFrame();
        dysonPanel.modified = true;
        this.prevNodeId = castId;
    }

    /// <summary>
    /// Fills the 33 line points along the arc between two unit directions, scaled and rotated like
    /// the other previews; near-identical endpoints hide the line and zero every point.
    /// </summary>
    void SetLineSegs(Vector3 beginn, Vector3 endn)
    {
        bool tooClose = (beginn - endn).sqrMagnitude < 1e-10;
        this.previewRenderer2.enabled = !tooClose;
        for(int i = 0; i <= 32; i++)
        {
            if(!tooClose)
            {
                float t = (float)i / 32f;
                Vector3 pn;
                if(isEuler)
                {
                    pn = Maths.Elerp(beginn, endn, t);
                }
                else
                {
                    pn = Vector3.Slerp(beginn, endn, t);
                }
                pn *= layer.orbitRadius * 0.00025f;
                previewRenderer2.SetPosition(i, layer.currentRotation * pn);
            }
            else
            {
                previewRenderer2.SetPosition(i, Vector3.zero);
            }
        }
    }

    /// <summary>
    /// Returns the squared distance from point to the normalized closest point on segment
    /// begin-end, so for unit-sphere inputs it measures how far point is from the chord's
    /// projection onto the sphere.
    /// </summary>
    public static float PointToSegmentSqr(Vector3 begin, Vector3 end, Vector3 point)
    {
        Vector3 ba = end - begin;
        float d2ba = ba.sqrMagnitude;
        if(d2ba < 1e-10)
        {
            return (point - begin).sqrMagnitude;
        }
        float t = Mathf.Clamp01(Vector3.Dot(point - begin, ba) / d2ba);
        // Example: begin (1,0,0), end (0,1,0), point (0.7071,0.7071,0) gives t 0.5, closest point
        // (0.5,0.5,0), normalized to (0.7071,0.7071,0), so the result is about 0.
        return ((begin + t * ba).normalized - point).sqrMagnitude;
    }

    /// <summary>
    /// Validates a candidate frame between unit directions beginn and endn, checked in order:
    /// latitude limit, length, clearance from nearby nodes, new endpoints inside shells, duplicate
    /// frame, clearance from and crossing of nearby frames. Ids are 0 for endpoints that would be
    /// new nodes.
    /// </summary>
    BuildCondition CheckCondition(Vector3 beginn, Vector3 endn, int beginId, int endId)
    {
        if(_tmp_frame_list == null)
        {
            _tmp_frame_list = new List<DysonFrame>(64);
        }
        _tmp_frame_list.Clear();
        if(_tmp_vector_list == null)
        {
            _tmp_vector_list = new List<Vector3>(5);
        }
        _tmp_vector_list.Clear();
        if(_tmp_shell_list == null)
        {
            _tmp_shell_list = new List<DysonShell>(64);
        }
        _tmp_shell_list.Clear();
        int maxLatitude = Mathf.RoundToInt(GameMain.history.dysonNodeLatitude);
        // Latitude in degrees from the y component; for example y 0.5 gives asin 0.5236 rad,
        // rounded to 30, which exceeds a limit of 20.
        int lat1 = Mathf.RoundToInt(Mathf.Asin(Mathf.Clamp01(Mathf.Abs(beginn.y))) * 57.29578f);
        if(lat1 > maxLatitude)
        {
            return BuildCondition.StressExceed;
        }
        int lat2 = Mathf.RoundToInt(Mathf.Asin(Mathf.Clamp01(Mathf.Abs(endn.y))) * 57.29578f);
        if(lat2 > maxLatitude)
        {
            return BuildCondition.StressExceed;
        }
        Vector3 vecab = endn - beginn;
        float lenab = vecab.magnitude;
        if(lenab > kMaxFrameLen)
        {
            return BuildCondition.TooLong;
        }
        // A near-zero arc, as when begin and end are the same node, skips the end-point clearance
        // test and the crossing test.
        bool tooSmall = lenab < 1e-5;
        float minFrameDist = kMinNodeDist;
        minFrameDist *= minFrameDist;
        // Nodes whose squared distance to both endpoints is at least this value are ignored, which
        // limits the node, frame and shell checks to the neighborhood of the arc.
        float minFrameDistNode = 0.13443032f;
        Vector3 lastp = beginn;
        GetSegments(beginn, endn);
        int tmpCount = _tmp_vector_list.Count;
        // For Euler arcs with three or more samples, the middle sample is also used as a
        // reference, so nodes near the bulge of a long curved arc are not missed.
        if(tmpCount >= 3)
        {
            lastp = _tmp_vector_list[(int)(tmpCount * 0.5f)];
        }
        for(int i = 1; i < layer.nodeCursor; i++)
        {
            DysonNode node = layer.nodePool[i];
            if(node == null) continue;
            if(node.id != i) continue;
            Vector3 nodeAnchor = node.pos.normalized;
            float dist = (nodeAnchor - beginn).sqrMagnitude;
            float dist2 = (nodeAnchor - endn).sqrMagnitude;
            dist = Mathf.Min(dist, dist2);
            if(dist >= minFrameDistNode)
            {
                if(!isEuler) continue;
                dist2 = (nodeAnchor - lastp).sqrMagnitude;
                if(dist2 >= minFrameDistNode) continue;
            }
            // Only nodes other than the two endpoints must keep clearance from the sampled arc.
            if(node.id != beginId && node.id != endId)
            {
                for(int j = 1; j < tmpCount; j++)
                {
                    if(PointToSegmentSqr(_tmp_vector_list[j - 1], _tmp_vector_list[j], nodeAnchor) < minFrameDist)
                    {
                        return BuildCondition.TooClose;
                    }
                }
            }
            // Frames and shells of every nearby node are gathered without duplicates for the later
            // checks.
            for(int j = 0; j < node.frames.Count; j++)
            {
                if(!_tmp_frame_list.Contains(node.frames[j]))
                {
                    _tmp_frame_list.Add(node.frames[j]);
                }
            }
            for(int j = 0; j < node.shells.Count; j++)
            {
                if(!_tmp_shell_list.Contains(node.shells[j]))
                {
                    _tmp_shell_list.Add(node.shells[j]);
                }
            }
        }
        // Only a brand-new endpoint is tested against shells; existing nodes are allowed to lie on
        // them.
        if(beginId == 0)
        {
            for(int i = 0; i < _tmp_shell_list.Count; ++i)
            {
                var shell = _tmp_shell_list[i];
                if(shell.IsPointInShell(beginn))
                {
                    return BuildCondition.InShell;
                }
            }
        }
        if(endId == 0)
        {
            for(int i = 0; i < _tmp_shell_list.Count; ++i)
            {
                var shell = _tmp_shell_list[i];
                if(shell.IsPointInShell(endn))
                {
                    return BuildCondition.InShell;
                }
            }
        }
        // Consecutive samples closer than twice the clearance are merged into one test segment
        // from tmpBeginIdx, except that the last sample always closes a segment.
        int tmpBeginIdx = 0;
        for(int i = 1; i < tmpCount; ++i)
        {
            Vector3 ba1 = _tmp_vector_list[tmpBeginIdx];
            Vector3 ba2 = _tmp_vector_list[i];
            if((ba1 - ba2).sqrMagnitude < minFrameDist * 2f && i < tmpCount - 1)
            {
                continue;
            }
            tmpBeginIdx = i;
            // ban is the normal of the great-circle plane through the test segment; nan below is
            // the same for each frame segment.
            Vector3 ban = Vector3.Cross(ba1, ba2).normalized;
            for(int j = 0; j < _tmp_frame_list.Count; j++)
            {
                DysonFrame frame = _tmp_frame_list[j];
                if(frame == null)
                {
                    continue;
                }
                List<Vector3> segs = frame.GetSegments();
                if(segs == null)
                {
                    continue;
                }
                int cnt2 = segs.Count - 1;
                if(cnt2 <= 0)
                {
                    continue;
                }
                // A frame already linking the same two nodes, in either direction, rejects the
                // request as Exist.
                if((frame.nodeA.id == beginId && frame.nodeB.id == endId) || 
                   (frame.nodeB.id == beginId && frame.nodeA.id == endId))
                {
                    return BuildCondition.Exist;
                }
                Vector3 anchor0 = segs[0].normalized;
                Vector3 anchorf = segs[cnt2].normalized;
                for(int k = 1; k < segs.Count; k++)
                {
                    Vector3 na1 = segs[k - 1].normalized;
                    Vector3 na2 = segs[k].normalized;
                    // These flags mark the case where the candidate starts or ends at the node
                    // this frame starts or ends at, so touching at a shared node is not counted as
                    // TooClose or Cross.
                    bool crossBegin = beginId == frame.nodeA.id && (na1 - anchor0).sqrMagnitude < minFrameDist && (ba1 - beginn).sqrMagnitude < minFrameDist * 2f;
                    bool crossBegin2 = beginId == frame.nodeB.id && (na2 - anchorf).sqrMagnitude < minFrameDist && (ba1 - beginn).sqrMagnitude < minFrameDist * 2f; 
                    bool crossEnd = endId == frame.nodeA.id && (na1 - anchor0).sqrMagnitude < minFrameDist && (ba2 - endn).sqrMagnitude < minFrameDist * 2f;
                    bool crossEnd2 = endId == frame.nodeB.id && (na2 - anchorf).sqrMagnitude < minFrameDist && (ba2 - endn).sqrMagnitude < minFrameDist * 2f;
                    if(!crossBegin && !crossBegin2 && PointToSegmentSqr(na1, na2, ba1) < minFrameDist)
                    {
                        return BuildCondition.TooClose;
                    }
                    if(!tooSmall && !crossEnd && !crossEnd2 && PointToSegmentSqr(na1, na2, ba2) < minFrameDist)
                    {
                        return BuildCondition.TooClose;
                    }
                    // Shared-endpoint cases and zero-length arcs skip the crossing test.
                    if(crossBegin || crossBegin2 || crossEnd || crossEnd2 || tooSmall)
                    {
                        continue;
                    }
                    Vector3 nan = Vector3.Cross(na1, na2).normalized;
                    // The arcs cross when each segment's endpoints lie on strictly opposite sides
                    // of the other's great-circle plane; the small negative bound ignores
                    // near-zero products.
                    if(Vector3.Dot(ba1, nan) * Vector3.Dot(ba2, nan) < -1e-9 && Vector3.Dot(na1, ban) * Vector3.Dot(na2, ban) < -1e-9)
                    {
                        return BuildCondition.Cross;
                    }
                }
            }
        }
        // Lists are cleared only on success; early returns leave them filled until the next call
        // or _OnClose.
        _tmp_frame_list.Clear();
        _tmp_shell_list.Clear();
        return BuildCondition.Ok;
    }

    /// <summary>
    /// Writes the sample points of the arc into _tmp_vector_list: two points for a Slerp arc, or
    /// cnt+1 evenly spaced Elerp points for an Euler arc.
    /// </summary>
    public void GetSegments(Vector3 beginn, Vector3 endn)
    {
        if(_tmp_vector_list == null)
        {
            _tmp_vector_list = new List<Vector3>(5);
        }
        _tmp_vector_list.Clear();
        if(!isEuler)
        {
            _tmp_vector_list.Add(beginn);
            _tmp_vector_list.Add(endn);
            return;
        }
        int maxn = 16;
        float bias = kMinNodeDist * 0.25f;
        Vector3 lastp = beginn;
        int lastn = 0;
        int cnt = 1;
        // Walks 16 Elerp steps and adds a piece whenever an intermediate point drifts more than
        // bias from the plane through the origin, the last kept point and the current point; an
        // arc that never drifts keeps cnt 1 and yields just its two endpoints.
        for(int i = 1; i < maxn; i++)
        {
            Vector3 pn = Maths.Elerp(beginn, endn, (float)i / maxn);
            Plane plane = new Plane(Vector3.zero, lastp, pn);
            for(int j = lastn + 1; j < i; j++)
            {
                Vector3 p = Maths.Elerp(beginn, endn, (float)j / maxn);
                if(Mathf.Abs(plane.GetDistanceToPoint(p)) > bias)
                {
                    lastp = pn;
                    cnt++;
                    lastn = i;
                    break;
                }
            }
        }
        // The kept count only sets how many pieces are used; the points themselves are resampled
        // evenly, for example cnt 3 gives t 0, 1/3, 2/3 and 1.
        for(int i = 0; i <= cnt; i++)
        {
            _tmp_vector_list.Add(Maths.Elerp(beginn, endn, (float)i / cnt));
        }
    }
    
    /// <summary>
    /// Result of CheckCondition and the cursor state in _OnUpdate; every value except Ok shows an
    /// error message, and StressExceed also highlights the drawing grid.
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

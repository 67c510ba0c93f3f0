/*
 * Draws power-network gizmos on the local planet: coverage discs, connection lines and small
 * markers on consumer plugs. They are drawn for the entity or prebuild under the cursor, the
 * inspected entity and each valid build preview. Lines, discs and markers come from three pools of
 * prefab copies. Each update resets the three counts, the Draw methods reuse or instantiate the
 * next copy and advance its count, and Cleanup hides every copy past the count. _OnInit must run
 * before updates because it caches the player's controller and its inspect and build actions;
 * _OnFree drops them and hides every pooled copy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIPowerGizmo : ManualBehaviour
{
    [SerializeField]
    private LineRenderer lineGizmoPrefab;
    [SerializeField]
    private MeshRenderer areaGizmoPrefab;
    [SerializeField]
    private MeshRenderer coverGizmoPrefab;
    /// <summary>
    /// Pooled instances; entries below the matching count are the ones shown in the current update.
    /// </summary>
    [NonSerialized]
    public List<MeshRenderer> areas;
    [NonSerialized]
    public List<LineRenderer> lines;
    [NonSerialized]
    public List<MeshRenderer> covers;
    private Player player;
    private PlayerController controller;
    private PlayerAction_Inspect inspectAction;
    private PlayerAction_Build buildAction;
    /// <summary>
    /// Number of pooled copies used so far in the current update; it is reset to zero when each
    /// update starts.
    /// </summary>
    private int lineCount;
    private int areaCount;
    private int coverCount;

    protected override void _OnCreate()
    {
        areas = new List<MeshRenderer>();
        lines = new List<LineRenderer>();
        covers = new List<MeshRenderer>();
    }

    protected override void _OnDestroy()
    {
        areas.Clear();
        lines.Clear();
        covers.Clear();
        areas = null;
        lines = null;
        covers = null;
    }

    protected override bool _OnInit()
    {
        this.player = GameMain.mainPlayer;
        this.controller = this.player.controller;
        this.inspectAction = this.controller.actionInspect;
        this.buildAction = this.controller.actionBuild;
        return true;
    }

    protected override void _OnFree()
    {
        this.player = null;
        this.controller = null;
        this.inspectAction = null;
        this.buildAction = null;
        this.lineCount = 0;
        this.areaCount = 0;
        this.coverCount = 0;
        this.Cleanup();
    }

    protected override void _OnUpdate()
    {
        this.lineCount = 0;
        this.areaCount = 0;
        this.coverCount = 0;
        if (GameMain.localPlanet != null)
        {
            PlanetFactory factory = GameMain.localPlanet.factory;
            PowerSystem powerSystem = factory.powerSystem;
            CommandState cmd = this.controller.cmd;
            if (cmd.raycast != null)
            {
                PrefabDesc desc = null;
                Vector3 pos = Vector3.zero;
                RaycastLogic raycast = cmd.raycast;
                if (raycast.castEntity.modelIndex > 0)
                {
                    desc = LDB.models.Select((int)raycast.castEntity.modelIndex)?.prefabDesc;
                    pos = raycast.castEntity.pos;
                }
                else if (raycast.castPrebuild.modelIndex > 0)
                {
                    desc = LDB.models.Select((int)raycast.castPrebuild.modelIndex)?.prefabDesc;
                    pos = raycast.castPrebuild.pos;
                }

                if ((desc != null) && desc.isPowerNode)
                {
                    DrawArea(pos, desc.powerCoverRadius);
                    if (raycast.castEntity.id > 0)
                    {
                        DrawPowerEntityConn(raycast.castEntity.powerNodeId, powerSystem);
                    }
                }
            }
            // With inspectType 0, the inspect id indexes entityPool directly.
            if ((this.inspectAction.inspectType == 0) && (this.inspectAction.inspectId > 0))
            {
                PrefabDesc desc = null;
                Vector3 pos = Vector3.zero;
                EntityData entityData = factory.entityPool[this.inspectAction.inspectId];
                desc = LDB.models.Select(entityData.modelIndex)?.prefabDesc;
                pos = entityData.pos;
                
                if ((desc != null) && desc.isPowerNode)
                {
                    DrawArea(pos, desc.powerCoverRadius);
                    DrawPowerEntityConn(entityData.powerNodeId, powerSystem);
                }
            }
            if ((cmd.type == ECommand.Build) && this.buildAction.cursorValid)
            {
                for (int i = 0; i < this.buildAction.buildPreviews.Count; i++)
                {
                    BuildPreview buildPreview = buildAction.buildPreviews[i];
                    if (buildPreview.condition == EBuildCondition.Ok)
                    {
                        // Preview offsets are local to previewPose, so they are rotated by its
                        // rotation and added to its position to get the planet-space center.
                        Vector3 center = this.buildAction.previewPose.position + (this.buildAction.previewPose.rotation * buildPreview.lpos);
                        Quaternion quaternion = this.buildAction.previewPose.rotation * buildPreview.lrot;
                        if (buildPreview.desc != null && buildPreview.desc.isPowerNode)
                        {
                            DrawArea(center, buildPreview.desc.powerCoverRadius);
                            float radiusSqr = buildPreview.desc.powerCoverRadius * buildPreview.desc.powerCoverRadius;
                            PowerConsumerComponent[] consumers = factory.powerSystem.consumerPool;
                            int consumerCount = factory.powerSystem.consumerCursor;
                            // Slot 0 is skipped, and a slot counts only when its stored id equals
                            // its index, which passes over empty slots below consumerCursor.
                            for (int j = 1; j < consumerCount; j++)
                            {
                                if (consumers[j].id == (int)j)
                                {
                                    float dx = center.x - consumers[j].plugPos.x;
                                    float dy = center.y - consumers[j].plugPos.y;
                                    float dz = center.z - consumers[j].plugPos.z;
                                    // Squared distances are compared, so no square root is needed;
                                    // a plug exactly on the radius is excluded.
                                    if (dx * dx + dy * dy + dz * dz < radiusSqr)
                                    {
                                         DrawCover(consumers[j].plugPos, 0.2f);
                                    }
                                }
                            }
                        }
                        if (buildPreview.nearestPowerObjId != null)
                        {
                            foreach (int targetObjIdx in buildPreview.nearestPowerObjId)
                            {
                                // Zero entries are skipped; positive and negative ids are resolved
                                // by GetObjectPowerPoint.
                                if (targetObjIdx != 0)
                                {
                                    DrawLine(center + quaternion * buildPreview.desc.powerPoint, GetObjectPowerPoint(factory, targetObjIdx));
                                }
                            }
                        }
                    }
                }
            }
        }
        // Hides any pooled copies not used in this update, which means all of them when there is
        // no local planet.
        this.Cleanup();
    }

    /// <summary>
    /// Draws lines from a power node's entity to every node linked to it and a marker on each
    /// consumer it lists. It returns without drawing when the nodePool slot is empty or holds a
    /// different id.
    /// </summary>
    public void DrawPowerEntityConn(int powerNodeId, PowerSystem psys)
    {
        PowerNodeComponent powerNodeComponent = psys.nodePool[powerNodeId];
        if (powerNodeComponent.id == 0 || powerNodeComponent.id != powerNodeId)
        {
            return;
        }
        PowerNetwork network = psys.netPool[powerNodeComponent.networkId];
        if (network != null)
        {
            var networkNodes = network.nodes;
            int powerNodeCountInNetwork = networkNodes.Count;
            PowerNetworkStructures.Node node = null;
            // The network's node list is searched linearly for the entry matching this node id.
            for (int i = 0; i < powerNodeCountInNetwork; i++)
            {
                if (networkNodes[i].id == powerNodeId)
                {
                    node = networkNodes[i];
                    break;
                }
            }
            Assert.NotNull(node);
            if (node != null)
            {
                Vector3 start = GetObjectPowerPoint(psys.factory, powerNodeComponent.entityId);
                for (int i = 0; i < node.lines.Count; i++)
                {
                    Vector3 end = GetObjectPowerPoint(psys.factory, psys.nodePool[node.lines[i].id].entityId);
                    DrawLine(start, end);
                }
                for (int i = 0; i < node.consumers.Count; i++)
                {
                    Vector3 pos = psys.consumerPool[node.consumers[i]].plugPos;
                    DrawCover(pos, 0.2f);
                }
            }
        }
    }

    /// <summary>
    /// Resolves an object id to the planet-space position of its power point. Positive ids index
    /// entityPool, negative ids index prebuildPool by their absolute value, and zero or an unknown
    /// model gives Vector3.zero.
    /// </summary>
    private Vector3 GetObjectPowerPoint(PlanetFactory factory, int objId)
    {
        if (objId == 0)
        {
            return Vector3.zero;
        }
        Vector3 pos;
        Quaternion rot;
        Vector3 powerPoint;
        if (objId > 0)
        {
            pos = factory.entityPool[objId].pos;
            rot = factory.entityPool[objId].rot;
            ModelProto modelProto = LDB.models.Select(factory.entityPool[objId].modelIndex);
            if (modelProto == null)
            {
                return Vector3.zero;
            }
            powerPoint = modelProto.prefabDesc.powerPoint;
        }
        else
        {
            pos = factory.prebuildPool[-objId].pos;
            rot = factory.prebuildPool[-objId].rot;
            ModelProto modelProto = LDB.models.Select(factory.prebuildPool[-objId].modelIndex);
            if (modelProto == null)
            {
                return Vector3.zero;
            }
            powerPoint = modelProto.prefabDesc.powerPoint;
        }
        // The model's local power point is rotated by the object's rotation and then offset by its
        // position.
        return pos + rot * powerPoint;
    }

    public void DrawLine(Vector3 a, Vector3 b)
    {
        // When every pooled line is in use, a new copy is made under the prefab's parent.
        // SetActive is called only when the copy is inactive.
        if (this.lineCount >= this.lines.Count)
        {
            LineRenderer line = UnityEngine.Object.Instantiate<LineRenderer>(this.lineGizmoPrefab, this.lineGizmoPrefab.transform.parent);
            this.lines.Add(line);
        }
        this.lines[this.lineCount].SetPosition(0, a);
        this.lines[this.lineCount].SetPosition(1, b);
        if (!this.lines[this.lineCount].gameObject.activeSelf)
        {
            this.lines[this.lineCount].gameObject.SetActive(true);
        }
        this.lineCount++;
    }

    public void DrawArea(Vector3 center, float radius)
    {
        if (this.areaCount >= this.areas.Count)
        {
            MeshRenderer area = UnityEngine.Object.Instantiate<MeshRenderer>(this.areaGizmoPrefab, this.areaGizmoPrefab.transform.parent);
            this.areas.Add(area);
        }
        // Shrinks the radius by 0.3 and turns it into a diameter with the factor 2.008, e.g.
        // radius 10.5 gives 10.2 × 2.008 ≈ 20.48; radii of 0.3 or less give a scale of zero.
        float num = Mathf.Max(0f, radius - 0.3f) * 2.008f;
        this.areas[this.areaCount].transform.localPosition = center;
        // The disc's forward axis points along the direction from the local origin to its center.
        this.areas[this.areaCount].transform.localRotation = Quaternion.LookRotation(center.normalized);
        this.areas[this.areaCount].transform.localScale = new Vector3(num, num, num);
        if (!this.areas[this.areaCount].gameObject.activeSelf)
        {
            this.areas[this.areaCount].gameObject.SetActive(true);
        }
        this.areaCount++;
    }

    public void DrawCover(Vector3 center, float radius)
    {
        if (this.coverCount >= this.covers.Count)
        {
            MeshRenderer cover = UnityEngine.Object.Instantiate<MeshRenderer>(this.coverGizmoPrefab, this.coverGizmoPrefab.transform.parent);
            this.covers.Add(cover);
        }
        // Uses the same 2.008 factor as DrawArea without the 0.3 shrink, so the 0.2 radius used by
        // callers gives 0.4016.
        float num = radius * 2.008f;
        this.covers[this.coverCount].transform.localPosition = center;
        this.covers[this.coverCount].transform.localRotation = Quaternion.LookRotation(center.normalized);
        this.covers[this.coverCount].transform.localScale = new Vector3(num, num, num);
        if (!this.covers[this.coverCount].gameObject.activeSelf)
        {
            this.covers[this.coverCount].gameObject.SetActive(true);
        }
        this.coverCount++;
    }

    /// <summary>
    /// Must run after all Draw calls of an update, because it reads the counts they advanced.
    /// </summary>
    private void Cleanup()
    {
        for (int i = this.lineCount; i < this.lines.Count; i++)
        {
            this.lines[i].gameObject.SetActive(false);
        }
        for (int j = this.areaCount; j < this.areas.Count; j++)
        {
            this.areas[j].gameObject.SetActive(false);
        }
        for (int k = this.coverCount; k < this.covers.Count; k++)
        {
            this.covers[k].gameObject.SetActive(false);
        }
    }
}

/*
 * Draws a Dyson sphere's nodes, frames and shells with GPU instancing. The static part loads node
 * and frame prototype meshes and materials once into shared arrays, with frames stored after
 * nodes. Each instance then calls Init to make one batch per loaded prototype, and RebuildModels
 * to turn the sphere's layers into segments and upload them to the GPU. DrawModels runs each
 * frame: it sets instance counts and shader values, then issues one indirect instanced draw per
 * non-empty batch and one plain draw per shell. LoadStatic must run before Init, and Init before
 * RebuildModels or DrawModels.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class DysonSphereSegmentRenderer
{
    /// <summary>
    /// Guards LoadStatic so the shared prototype arrays are filled only once until FreeStatic
    /// resets it.
    /// </summary>
    public static bool staticLoaded = false;
    /// <summary>
    /// Node prototypes fill slots 0 to nodeProtoCount-1 of the shared arrays, and frame prototypes
    /// follow straight after them.
    /// </summary>
    public static int nodeProtoCount = 0;
    public static int frameProtoCount = 0;
    public static int totalProtoCount = 0;
    /// <summary>
    /// Sized to kMaxProtoNum, so slots past totalProtoCount stay null.
    /// </summary>
    public static Mesh[] protoMeshes;
    public static Material[] protoMats;
    public const int kMaxProtoNum = 64;
    /// <summary>
    /// Per-instance copies of protoMats, so that per-draw SetBuffer and SetVector calls do not
    /// touch the shared prototype materials.
    /// </summary>
    private Material[] instMats;

    // not own
    public DysonSphere dysonSphere;
    // not own
    public GameData gameData;
    // not own
    public StarData starData;

    // own
    public Batch[] batches;
    /// <summary>
    /// Holds five uints per prototype slot, in the layout DrawMeshInstancedIndirect reads.
    /// </summary>
    private ComputeBuffer argBuffer;
    private uint[] argArr;
    /// <summary>
    /// Indexed directly by layer id 1 to 10, so slot 0 is never written by DrawModels.
    /// </summary>
    private Vector4[] layerRotations;

    // own
    private int _counter;

    /// <summary>
    /// One instance record for the GPU. Its fields must stay in this order and size to match the
    /// buffer stride.
    /// </summary>
    public struct Segment
    {
        public uint layer;
        public uint state;
        public Vector3 pos0;
        public Vector3 pos1;
        public float progress0;
        public float progress1;

        /// <summary>
        /// Two uints (8 bytes), two Vector3 (24 bytes) and two floats (8 bytes) give the 40-byte
        /// stride used for the ComputeBuffer.
        /// </summary>
        public const int dataLen = 40;
    }

    /// <summary>
    /// A growable list of segments for one prototype, mirrored into a ComputeBuffer of the same
    /// capacity.
    /// </summary>
    public class Batch
    {
        public Segment[] segs;
        public ComputeBuffer buffer;

        /// <summary>
        /// The number of valid segments, which is also the instance count DrawModels writes into
        /// the indirect arguments.
        /// </summary>
        public int cursor;
        public int capacity;

        /// <summary>
        /// Returns the slot index of the added segment. Capacity starts at 32 and doubles when
        /// full, so the 33rd add grows it to 64 and returns 32.
        /// </summary>
        public int AddSegment(Segment seg)
        {
            if (capacity == 0)
            {
                SetCapacity(32);
            }
            else if (capacity == cursor)
            {
                SetCapacity(capacity * 2);
            }
            int resultIdx = cursor;
            segs[resultIdx] = seg;
            cursor++;
            return resultIdx;
        }
        /// <summary>
        /// Keeps the arrays and buffer, so later adds reuse the existing capacity.
        /// </summary>
        public void ClearSegments()
        {
            cursor = 0;
        }
        /// <summary>
        /// Copies the old contents but creates a fresh, empty ComputeBuffer, so SyncBufferData must
        /// run before drawing after any growth.
        /// </summary>
        public void SetCapacity(int newCap)
        {
            Segment[] newSegs = new Segment[newCap];
            if (segs != null)
            {
                Array.Copy(segs, newSegs, capacity);
            }
            segs = newSegs;
            capacity = newCap;
            if (buffer != null)
            {
                buffer.Release();
            }
            buffer = new ComputeBuffer(capacity, Segment.dataLen);
        }
        /// <summary>
        /// Uploads the whole segs array, including unused slots past cursor. The draw only reads
        /// the first cursor entries.
        /// </summary>
        public void SyncBufferData()
        {
            if (buffer != null)
            {
                buffer.SetData(segs);
            }
        }
        public void Free()
        {
            if (buffer != null)
            {
                buffer.Release();
                buffer = null;
            }
            segs = null;
            cursor = capacity = 0;
        }
    }

    /// <summary>
    /// Keeps references to the sphere and its game and star data. GPU resources are created later,
    /// in Init.
    /// </summary>
    public DysonSphereSegmentRenderer(DysonSphere _dysonSphere)
    {
        dysonSphere = _dysonSphere;
        gameData = dysonSphere.gameData;
        starData = dysonSphere.starData;
    }

    /// <summary>
    /// Loads resources numbered from 0 upward and stops at the first one that is missing, fails to
    /// load, or has no materials, so the numbering must be gap-free.
    /// </summary>
    public static void LoadStatic()
    {
        if (staticLoaded) return;

        protoMeshes = new Mesh[kMaxProtoNum];
        protoMats = new Material[kMaxProtoNum];

        string protoPathPrefix = "Dyson Sphere/MeshDatas/dyson-node-";
        string protoPathPrefix2 = "Dyson Sphere/MeshDatas/dyson-frame-";
        while (true)
        {
            MeshDataAsset assetData = Resources.Load<MeshDataAsset>(protoPathPrefix + nodeProtoCount);
            if (assetData == null)
            {
                break;
            }
            MeshData meshData = new MeshData();
            if (meshData.Load(assetData) && assetData.materials != null && assetData.materials.Length > 0)
            {
                // Only the first material of each asset is used.
                int idx = nodeProtoCount;
                protoMats[idx] = assetData.materials[0];
                protoMeshes[idx] = new Mesh();
                meshData.FillMesh(protoMeshes[idx]);
                protoMeshes[idx].name = assetData.name;
                nodeProtoCount++;
            }
            else
            {
                break;
            }
        }
        while (true)
        {
            MeshDataAsset assetData = Resources.Load<MeshDataAsset>(protoPathPrefix2 + frameProtoCount);
            if (assetData == null)
            {
                break;
            }
            MeshData meshData = new MeshData();
            if (meshData.Load(assetData) && assetData.materials != null && assetData.materials.Length > 0)
            {
                // Frame prototypes go after every node prototype. With 3 nodes, frame 0 lands in
                // slot 3.
                int idx = nodeProtoCount + frameProtoCount;
                protoMats[idx] = assetData.materials[0];
                protoMeshes[idx] = new Mesh();
                meshData.FillMesh(protoMeshes[idx]);
                protoMeshes[idx].name = assetData.name;
                frameProtoCount++;
            }
            else
            {
                break;
            }
        }
        totalProtoCount = nodeProtoCount + frameProtoCount;
        staticLoaded = true;
    }

    /// <summary>
    /// Destroys the meshes and resets the counts, so a later LoadStatic reloads from resources.
    /// </summary>
    public static void FreeStatic()
    {
        if (protoMeshes != null)
        {
            for (int i = 0; i < protoMeshes.Length; i++)
            {
                UnityEngine.Object.Destroy(protoMeshes[i]);
                protoMeshes[i] = null;
            }
            protoMeshes = null;
        }
        staticLoaded = false; nodeProtoCount = frameProtoCount = totalProtoCount = 0;
    }

    /// <summary>
    /// Node ids map straight to slots. Ids outside 0 to nodeProtoCount-1 give null.
    /// </summary>
    public static Mesh GetNodeProtoMesh(int protoId)
    {
        if (protoId < 0)
            return null;
        if (protoId >= nodeProtoCount)
            return null;
        return protoMeshes[protoId];
    }
    public static Material GetNodeProtoMaterial(int protoId)
    {
        if (protoId < 0)
            return null;
        if (protoId >= nodeProtoCount)
            return null;
        return protoMats[protoId];
    }
    /// <summary>
    /// Frame ids are offset by nodeProtoCount to reach their slots in the shared arrays.
    /// </summary>
    public static Mesh GetFrameProtoMesh(int protoId)
    {
        if (protoId < 0)
            return null;
        if (protoId >= frameProtoCount)
            return null;
        return protoMeshes[protoId + nodeProtoCount];
    }
    public static Material GetFrameProtoMaterial(int protoId)
    {
        if (protoId < 0)
            return null;
        if (protoId >= frameProtoCount)
            return null;
        return protoMats[protoId + nodeProtoCount];
    }
    /// <summary>
    /// Draws one node prototype immediately with a TRS matrix, bypassing the instanced batches.
    /// Out-of-range ids draw nothing.
    /// </summary>
    public static void DrawNodeMesh(int protoId, Vector3 pos, Quaternion rot, Vector3 scl, int layer)
    {
        if (protoId < 0)
            return;
        if (protoId >= nodeProtoCount)
            return;
        Mesh mesh = protoMeshes[protoId];
        Material mat = protoMats[protoId];
        Graphics.DrawMesh(mesh, Matrix4x4.TRS(pos, rot, scl), mat, layer);
    }
    public static void DrawFrameMesh(int protoId, Vector3 pos, Quaternion rot, Vector3 scl, int layer)
    {
        if (protoId < 0)
            return;
        if (protoId >= frameProtoCount)
            return;
        Mesh mesh = protoMeshes[protoId + nodeProtoCount];
        Material mat = protoMats[protoId + nodeProtoCount];
        Graphics.DrawMesh(mesh, Matrix4x4.TRS(pos, rot, scl), mat, layer);
    }

    /// <summary>
    /// Requires LoadStatic to have run, since it reads protoMeshes and protoMats. A batch and
    /// material copy are made only for slots that have both.
    /// </summary>
    public void Init()
    {
        batches = new Batch[protoMeshes.Length];
        argArr = new uint[5 * batches.Length];
        instMats = new Material[protoMats.Length];
        layerRotations = new Vector4[11];
        for (int i = 0; i < batches.Length; i++)
        {
            if (protoMeshes[i] != null && protoMats[i] != null)
            {
                instMats[i] = UnityEngine.Object.Instantiate(protoMats[i]);
                batches[i] = new Batch();
                // Index count, instance count, index start, base vertex and start instance for
                // submesh 0. The instance count is filled in each frame by DrawModels.
                argArr[i * 5 + 0] = protoMeshes[i].GetIndexCount(0);
                argArr[i * 5 + 1] = 0; // instance count
                argArr[i * 5 + 2] = protoMeshes[i].GetIndexStart(0);
                argArr[i * 5 + 3] = protoMeshes[i].GetBaseVertex(0);
                argArr[i * 5 + 4] = 0;
            }
        }
        argBuffer = new ComputeBuffer(argArr.Length, 4, ComputeBufferType.IndirectArguments);
        // Turned on only when the sphere has game data.
        Shader.SetGlobalFloat("_Global_VMapEnabled", this.gameData != null ? 1f : 0f);
        _counter = 0;
    }

    /// <summary>
    /// Releases each batch buffer, the material copies and the argument buffer. The static
    /// prototypes are left for FreeStatic.
    /// </summary>
    public void Free()
    {
        if (batches != null)
        {
            for (int i = 0; i < batches.Length; i++)
            {
                if (batches[i] != null)
                {
                    batches[i].Free();
                    batches[i] = null;
                    UnityEngine.Object.Destroy(instMats[i]);
                    instMats[i] = null;
                }
            }
        }
        batches = null;
        argArr = null;
        instMats = null;
        layerRotations = null;
        if (argBuffer != null)
        {
            argBuffer.Release();
            argBuffer = null;
        }
        _counter = 0;
    }

    /// <summary>
    /// Rebuilds every batch from scratch. Node and frame proto ids index batches directly, so the
    /// id must fall below totalProtoCount and hit a created batch, or the item is skipped.
    /// </summary>
    public void RebuildModels()
    {
        for (int i = 0; i < totalProtoCount; i++)
        {
            if (batches[i] != null)
                batches[i].ClearSegments();
        }
        for (uint layerId = 1; layerId <= 10; layerId++)
        {
            DysonSphereLayer layer = dysonSphere.layersIdBased[layerId];
            if (layer == null)
                continue;
            for (int i = 1; i < layer.nodeCursor; i++)
            {
                DysonNode node = layer.nodePool[i];
                // Pool slots whose id does not match their index are treated as empty and skipped.
                if (node == null || node.id != i)
                    continue;
                Segment seg = new Segment();
                seg.layer = layerId;
                // A node is a segment whose two ends coincide, and its progress is sp divided by
                // spMax at both ends.
                seg.pos0 = seg.pos1 = node.pos;
                seg.progress0 = seg.progress1 = (float)node.sp / (float)node.spMax;
                // Casting to uint makes a negative protoId very large, so the range check below
                // rejects it.
                uint protoIdx = (uint)node.protoId;
                if (protoIdx < totalProtoCount && batches[protoIdx] != null)
                {
                    // Stored one-based, one past the batch slot.
                    node.modelIdx = batches[protoIdx].AddSegment(seg) + 1;
                }
            }
            for (int i = 1; i < layer.frameCursor; i++)
            {
                DysonFrame frame = layer.framePool[i];
                if (frame == null || frame.id != i)
                    continue;

                Vector3 posA = frame.nodeA.pos;
                Vector3 posB = frame.nodeB.pos;
                // Splits the frame into segCnt pieces. With 4 pieces the end points fall at p =
                // 0.25, 0.5, 0.75 and 1, each piece starting where the previous one ended.
                int segCnt = frame.segCount;
                Vector3 posC = posA;
                for (int j = 0; j < segCnt; j++)
                {
                    float p = (j + 1f) / segCnt;
                    Segment seg = new Segment();
                    seg.layer = layerId;
                    seg.pos0 = posC;
                    posC = frame.euler ? Maths.Elerp(posA, posB, p) : Vector3.Slerp(posA, posB, p);
                    seg.pos1 = posC;
                    // Each piece takes 10 units of progress, with spA filling from node A and spB
                    // from node B. With spA = 25 and 4 pieces, progress0 is 1, 1, 0.5, 0.
                    seg.progress0 = Mathf.Clamp01(frame.spA / 10f - j);
                    // Counted from the far end. With spB = 15 and 4 pieces, the last piece gets 1,
                    // the third 0.5, and the rest 0.
                    seg.progress1 = Mathf.Clamp01(frame.spB / 10f - (segCnt - j - 1));
                    uint protoIdx = (uint)frame.protoId;
                    int j2 = 0;
                    if (protoIdx < totalProtoCount && batches[protoIdx] != null)
                    {
                        j2 = batches[protoIdx].AddSegment(seg);
                    }
                    // Only the first piece's slot is recorded. The other pieces follow it in the
                    // same batch because they are added one after another. If the batch is
                    // missing, j2 stays 0 and the index becomes 1.
                    if (j == 0)
                        frame.modelIdx = j2 + 1;
                }
                frame.modelCount = segCnt;
            }
        }
        // Needed because AddSegment may have replaced buffers, and the new segments exist only on
        // the CPU until this upload.
        for (int i = 0; i < totalProtoCount; i++)
        {
            if (batches[i] != null)
            {
                batches[i].SyncBufferData();
            }
        }
        _counter = 0;
    }

    /// <summary>
    /// Sets the sun position and rotations, uploads instance counts, draws each batch indirectly,
    /// then draws each shell. The mask argument is not read.
    /// </summary>
    public void DrawModels(ERenderPlace place, int mask)
    {
        Vector3 sunPos = Vector3.zero;
        Vector4 localRot = new Vector4(0, 0, 0, 1);
        Vector3 sunPosMap = Vector3.zero;
        if (this.starData != null && this.gameData != null)
        {
            PlanetData localPlanet = gameData.localPlanet;
            Player mainPlayer = gameData.mainPlayer;
            if (localPlanet != null)
            {
                // Sun position relative to the local planet and expressed in its rotating frame.
                // With no local planet, it is the plain offset from the player.
                sunPos = (Vector3)Maths.QInvRotateLF(localPlanet.runtimeRotation, this.starData.uPosition - localPlanet.uPosition);
            }
            else
            {
                sunPos = (Vector3)(this.starData.uPosition - mainPlayer.uPosition);
            }
            if (DysonSphere.renderPlace == ERenderPlace.Starmap)
            {
                // Star position relative to the starmap view target, scaled down by 0.00025.
                sunPosMap = (Vector3)((this.starData.uPosition - UIStarmap.viewTargetStatic) * 0.00025);
            }
            if (localPlanet != null)
            {
                localRot = new Vector4(
                    localPlanet.runtimeRotation.x, 
                    localPlanet.runtimeRotation.y, 
                    localPlanet.runtimeRotation.z, 
                    localPlanet.runtimeRotation.w);
            }
        }
        for (int i = 0; i < totalProtoCount; i++)
        {
            if (batches[i] != null)
            {
                // Slot 1 of each five-uint record is the instance count, so only the first cursor
                // segments are drawn.
                argArr[i * 5 + 1] = (uint)batches[i].cursor;
            }
        }
        this.argBuffer.SetData(argArr);
        for (uint i = 1; i <= 10; i++)
        {
            DysonSphereLayer layer = this.dysonSphere.layersIdBased[i];
            if (layer != null)
            {
                layerRotations[i].x = layer.currentRotation.x;
                layerRotations[i].y = layer.currentRotation.y;
                layerRotations[i].z = layer.currentRotation.z;
                layerRotations[i].w = layer.currentRotation.w;
            }
            else
            {
                // Missing layers get the identity quaternion.
                layerRotations[i].x = 0;
                layerRotations[i].y = 0;
                layerRotations[i].z = 0;
                layerRotations[i].w = 1;
            }
        }
        Camera mainCamera = GameCamera.main;
        // The value is passed as the Unity layer for every draw below, and is changed for the
        // starmap and Dyson map views.
        int layerMask = 16;
        if (DysonSphere.renderPlace == ERenderPlace.Starmap)
        {
            mainCamera = UIRoot.instance.uiGame.starmap.screenCamera;
            layerMask = 20;
        }
        else if (DysonSphere.renderPlace == ERenderPlace.Dysonmap)
        {
            mainCamera = UIRoot.instance.uiGame.dysonmap.screenCamera;
            layerMask = 21;
        }
        for (int i = 0; i < totalProtoCount; i++)
        {
            if (batches[i] != null && batches[i].cursor > 0)
            {
                // All per-draw values are set on the instance's material copy before the indirect
                // draw reads them.
                instMats[i].SetBuffer("_InstBuffer", batches[i].buffer);
                instMats[i].SetVectorArray("_LayerRotations", layerRotations);
                instMats[i].SetVector("_SunPosition", sunPos);
                instMats[i].SetVector("_SunPosition_Map", sunPosMap);
                instMats[i].SetVector("_LocalRot", localRot);
                instMats[i].SetColor("_SunColor", dysonSphere.sunColor);
                instMats[i].SetColor("_DysonEmission", dysonSphere.emissionColor);
                // The argument offset is in bytes: five uints of four bytes each per slot, so slot
                // 2 starts at byte 40. The large bounds keep the whole sphere from being culled.
                Graphics.DrawMeshInstancedIndirect(protoMeshes[i],
                    0/*submesh index*/,
                    instMats[i],
                    new Bounds(Vector3.zero, new Vector3(300000, 300000, 300000)),
                    argBuffer,
                    i * 5 * 4,
                    null,
                    ShadowCastingMode.Off,
                    false,
                    layerMask);
            }
        }
        Shader.SetGlobalVector("_Global_DS_SunPosition", sunPos);
        Shader.SetGlobalVector("_Global_DS_SunPosition_Map", sunPosMap);
        for (uint layerId = 1; layerId <= 10; layerId++)
        {
            DysonSphereLayer layer = dysonSphere.layersIdBased[layerId];
            if (layer == null) continue;
            // On every tenth call, one shell per layer re-syncs its cell buffer, chosen in turn.
            // At _counter 30 with shellCursor 4, shell 3 syncs. Otherwise the id is 0, which the
            // loop below never reaches.
            int syncShellId = (_counter % 10) == 0 ? ((_counter / 10) % layer.shellCursor) : 0;
            for (int i2 = 1; i2 < layer.shellCursor; i2++)
            {
                DysonShell shell = layer.shellPool[i2];
                if (shell == null || shell.id != i2)
                    continue;
                if (i2 == syncShellId)
                {
                    shell.SyncCellBuffer();
                }
                shell.material.SetFloat("_State", shell.state);
                if (DysonSphere.renderPlace == ERenderPlace.Spaceport)
                {
                    Graphics.DrawMesh(
                        shell.mesh,
                        Matrix4x4.TRS(sunPos, new Quaternion(localRot.x, localRot.y, localRot.z, -localRot.w) * layer.currentRotation, Vector3.one),
                        shell.material,
                        layerMask,
                        null,
                        0,
                        null,
                        false,
                        false);
                }
                else
                {
                    // In the other views, shells are placed at the scaled map position with only
                    // the layer rotation.
                    Graphics.DrawMesh(
                        shell.mesh, 
                        Matrix4x4.TRS(sunPosMap, layer.currentRotation, Vector3.one),
                        shell.material,
                        layerMask,
                        null,
                        0,
                        null,
                        false,
                        false);
                }
            }
        }
        // Advances the round-robin shell sync. RebuildModels and Init reset it to 0.
        _counter++;
    }
}

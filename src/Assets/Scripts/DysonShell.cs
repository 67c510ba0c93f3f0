/*
 * Builds and tracks a Dyson sphere shell. A polygon of nodes on a sphere is filled with a
 * triangulated lattice of vertices, each vertex is assigned to a node, and each node gets a random
 * flood-fill order of its vertices. GenerateGeometry creates the mesh, the adjacency table, the
 * per-node sequences and a GPU buffer of per-vertex cell points. Construct and Destruct then add
 * or clear cell points in vertcps and upload the array to that buffer, with a recycle list of
 * vertices to reuse. Export and Import write and read the whole state in one fixed order, and
 * Import rebuilds only the render data through GenerateGeometryOnImport. SetEmpty resets
 * everything and frees the mesh, material and buffer, while the static dictionaries and _tmp_
 * members are scratch state for builds and point tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;

public class DysonShell
{
    // References & children
    public DysonSphere dysonSphere;
    public DysonSphereLayer parentLayer;
    public int id;
    public int protoId;
    public int layerId;
    public int randSeed;
    /// <summary>
    /// Points on the sphere that bound the shell, in order; GenerateGeometry rescales them all to
    /// the length of polygon[0], and consecutive pairs, wrapping from last to first, form the edges
    /// used by the ray tests.
    /// </summary>
    public List<Vector3> polygon;
    /// <summary>
    /// Ordered ring of nodes; an index into this list is the nodeIndex used by nodecps and
    /// vertsqOffset, and Import rebuilds frames from consecutive pairs.
    /// </summary>
    public List<DysonNode> nodes;
    public List<DysonFrame> frames;
    public Dictionary<int, int> nodeIndexMap;           // <dyson node id, node index>

    public int vertexCount;             // vertex has 2 cells
    public int triangleCount;
    public Vector3[] verts;             // OS position of geodesic vertex
    public IntVector2[] pqArr;          // This stores the position of each vertex as (p,q) in dymonds.
    public int[] tris;
    public int[] vAdjs;                 // Closely related to the mesh triangles.
                                        // [6 * i + (0 ~ 5)]: indices of nearby vertices
                                        // [6 * i + 0] -> [v0, v1] v2
                                        // [6 * i + 1] -> [v0, v2] v1
                                        // [6 * i + 2] -> [v1, v2] v0
                                        // [6 * i + 3] -> [v1, v0] v2
                                        // [6 * i + 4] -> [v2, v0] v1
                                        // [6 * i + 5] -> [v2, v1] v0

    // vertex logistics
    public int[] vertAttr;
    public int[] vertsq;                // [offset[0], offset[1]) => vertsq[] of dyson node index 0
    /// <summary>
    /// Length nodes.Count + 1: entry i is where node i's range starts in vertsq and the last entry
    /// equals the vertex count, e.g. [0, 3, 8, 10] for three nodes owning 3, 5 and 2 vertices.
    /// </summary>
    public int[] vertsqOffset;
    /// <summary>
    /// Cell points per node, length nodes.Count + 1; the extra last slot holds the shell total
    /// exposed as cellPoint.
    /// </summary>
    public int[] nodecps;
    /// <summary>
    /// Cell points per vertex, from 0 up to kCpPerVertex, uploaded to the GPU buffer by Construct,
    /// Destruct and SyncCellBuffer.
    /// </summary>
    public uint[] vertcps;
    /// <summary>
    /// Only the first vertRecycleCursor entries are live; the array is sized to the vertex count
    /// and Destruct stores a vertex at most once, so appends stay within bounds.
    /// </summary>
    public int[] vertRecycle;
    public int vertRecycleCursor;

    // rendering
    public uint state;
    public Mesh mesh;
    public Material material;
    /// <summary>
    /// One uint per vertex, bound to the material as _StateBuffer.
    /// </summary>
    public ComputeBuffer buffer;
    private static Dictionary<int, Vector3> s_vmap;     // This map+set helps vertex sorting for building vertsq[] -- a variable-length subarray stores all vertices of each dyson node
    private static Dictionary<int, int> s_ivmap;        // Only fully used in CreateGeometry()
    /// <summary>
    /// Triangle key (cell key shifted left once, plus 0 or 1) mapped to the triangle's three vertex
    /// indices, with its kind in w.
    /// </summary>
    private static Dictionary<int, IntVector4> s_tmap;

    public const float kGridSize = 80f;  // [vOS] per grid
    /// <summary>
    /// Cell points a vertex holds when full; Construct uses it both as the cap and to turn a node's
    /// count into a position in its sequence.
    /// </summary>
    public const int kCpPerVertex = 2;

    /// <summary>
    /// SetEmpty allocates the four collections, so they exist right after construction.
    /// </summary>
    public DysonShell(DysonSphereLayer _parentLayer)
    {
        parentLayer = _parentLayer;
        dysonSphere = parentLayer.dysonSphere;
        SetEmpty();
    }

    /// <summary>
    /// Shell-wide total kept in the last nodecps slot; nodecps is null until geometry is generated
    /// or imported, so this can only be used after that.
    /// </summary>
    public int cellPoint { get => nodecps[nodecps.Length - 1]; set => nodecps[nodecps.Length - 1] = value; }

    /// <summary>
    /// Collections are cleared and reused when they exist; the mesh and material are Unity objects
    /// destroyed explicitly, and the ComputeBuffer is released to free its GPU memory before the
    /// reference is dropped.
    /// </summary>
    public void SetEmpty()
    {
        id = 0;
        protoId = 0;
        layerId = 0;
        randSeed = 0;
        if (polygon == null)
            polygon = new List<Vector3>(12);
        else
            polygon.Clear();

        if (nodes == null)
            nodes = new List<DysonNode>(6);
        else
            nodes.Clear();

        if (frames == null)
            frames = new List<DysonFrame>(6);
        else
            frames.Clear();

        if (nodeIndexMap == null)
            nodeIndexMap = new Dictionary<int, int>(6);
        else
            nodeIndexMap.Clear();

        vertexCount = 0;
        triangleCount = 0;
        verts = null;
        pqArr = null;
        tris = null;
        vAdjs = null;
        vertAttr = null;
        vertsq = null;
        vertsqOffset = null;
        nodecps = null;
        vertcps = null;
        vertRecycle = null;
        vertRecycleCursor = 0;
        if (mesh != null)
        {
            UnityEngine.Object.Destroy(mesh);
            mesh = null;
        }
        if (material != null)
        {
            UnityEngine.Object.Destroy(material);
            material = null;
        }
        if (buffer != null)
        {
            buffer.Release();
            buffer = null;
        }
    }

    /// <summary>
    /// Writes a revision int and then every array with its length first, so Import must read in
    /// exactly this order; every array must exist, so geometry has to be generated or imported
    /// first.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        // revision & essential members
        w.Write(0);
        w.Write(id);
        w.Write(protoId);
        w.Write(layerId);
        w.Write(randSeed);

        w.Write(polygon.Count);
        for (int i = 0; i < polygon.Count; i++)
        {
            w.Write(polygon[i].x);
            w.Write(polygon[i].y);
            w.Write(polygon[i].z);
        }

        // Nodes are stored by id only and looked up again on import.
        w.Write(nodes.Count);
        for (int i = 0; i < nodes.Count; i++)
        {
            w.Write(nodes[i].id);
        }

        w.Write(vertexCount);
        w.Write(triangleCount);

        int count = verts.Length;
        w.Write(count);
        for (int i = 0; i < count; i++)
        {
            w.Write(verts[i].x);
            w.Write(verts[i].y);
            w.Write(verts[i].z);
        }
        count = pqArr.Length;
        w.Write(count);
        for (int i = 0; i < count; i++)
        {
            w.Write(pqArr[i].x);
            w.Write(pqArr[i].y);
        }
        count = tris.Length;
        w.Write(count);
        for (int i = 0; i < count; i++)
        {
            w.Write(tris[i]);
        }
        count = vAdjs.Length;
        w.Write(count);
        for (int i = 0; i < count; i++)
        {
            w.Write(vAdjs[i]);
        }
        count = vertAttr.Length;
        w.Write(count);
        for (int i = 0; i < count; i++)
        {
            w.Write(vertAttr[i]);
        }
        count = vertsq.Length;
        w.Write(count);
        for (int i = 0; i < count; i++)
        {
            w.Write(vertsq[i]);
        }
        count = vertsqOffset.Length;
        w.Write(count);
        for (int i = 0; i < count; i++)
        {
            w.Write(vertsqOffset[i]);
        }
        count = nodecps.Length;
        w.Write(count);
        for (int i = 0; i < count; i++)
        {
            w.Write(nodecps[i]);
        }
        count = vertcps.Length;
        w.Write(count);
        for (int i = 0; i < count; i++)
        {
            w.Write(vertcps[i]);
        }
        // Output effective elements only to save space
        count = vertRecycle.Length;
        // The full length is kept so Import can allocate the array at its original size while
        // reading only the cursor's worth of entries.
        w.Write(count);
        w.Write(vertRecycleCursor);
        for (int i = 0; i < vertRecycleCursor; i++)
            w.Write(vertRecycle[i]);

        // nodeIndexMap <dyson node id, shell.node index> is derived from nodes on import
    }

    /// <summary>
    /// SetEmpty clears prior state, then fields are read in Export's order. layerId must be read
    /// before the node ids because FindNode looks nodes up by layer; a node that is not found is
    /// skipped and gets no nodeIndexMap entry.
    /// </summary>
    public void Import(BinaryReader r, DysonSphere dysonSphere)
    {
        SetEmpty();
        int revision = r.ReadInt32();
        id = r.ReadInt32();
        protoId = r.ReadInt32();
        layerId = r.ReadInt32();
        randSeed = r.ReadInt32();

        int polyLength = r.ReadInt32();
        for (int i = 0; i < polyLength; i++)
        {
            Vector3 v = new Vector3();
            v.x = r.ReadSingle();
            v.y = r.ReadSingle();
            v.z = r.ReadSingle();
            polygon.Add(v);
        }

        int nodeLength = r.ReadInt32();
        for (int i = 0; i < nodeLength; i++)
        {
            int nodeId = r.ReadInt32();
            DysonNode node = dysonSphere.FindNode(layerId, nodeId);
            Assert.NotNull(node);
            if (node != null)
            {
                nodeIndexMap[nodeId] = nodes.Count;
                nodes.Add(node);
                // The link is two-way: the node also lists this shell, added only once.
                if (!node.shells.Contains(this))
                    node.shells.Add(this);
            }
        }
        Assert.True(nodeIndexMap.Count == nodes.Count);

        // Frames are not stored; each one joins node i to node i + 1 and the last joins back to
        // the first, e.g. for 4 nodes: 0-1, 1-2, 2-3, 3-0.
        int frameLength = nodes.Count;
        for (int i = 0; i < frameLength; i++)
        {
            int j = i, k = (i + 1) % frameLength;
            DysonFrame frame = DysonNode.FrameBetween(nodes[j], nodes[k]);
            Assert.NotNull(frame);
            frames.Add(frame);
        }

        vertexCount = r.ReadInt32();
        triangleCount = r.ReadInt32();
        int count = r.ReadInt32();
        verts = new Vector3[count];
        for (int i = 0; i < count; i++)
        {
            verts[i].x = r.ReadSingle();
            verts[i].y = r.ReadSingle();
            verts[i].z = r.ReadSingle();
        }
        count = r.ReadInt32();
        pqArr = new IntVector2[count];
        for (int i = 0; i < count; i++)
        {
            pqArr[i].x = r.ReadInt32();
            pqArr[i].y = r.ReadInt32();
        }
        count = r.ReadInt32();
        tris = new int[count];
        for (int i = 0; i < count; i++)
        {
            tris[i] = r.ReadInt32();
        }
        count = r.ReadInt32();
        vAdjs = new int[count];
        for (int i = 0; i < count; i++)
        {
            vAdjs[i] = r.ReadInt32();
        }
        count = r.ReadInt32();
        vertAttr = new int[count];
        for (int i = 0; i < count; i++)
        {
            vertAttr[i] = r.ReadInt32();
        }
        Assert.True(vertAttr.Length == verts.Length);
        count = r.ReadInt32();
        vertsq = new int[count];
        for (int i = 0; i < count; i++)
        {
            vertsq[i] = r.ReadInt32();
        }
        Assert.True(vertsq.Length == verts.Length);
        count = r.ReadInt32();
        vertsqOffset = new int[count];
        for (int i = 0; i < count; i++)
        {
            vertsqOffset[i] = r.ReadInt32();
        }
        Assert.True(vertsqOffset.Length == nodes.Count + 1);
        count = r.ReadInt32();
        nodecps = new int[count];
        for (int i = 0; i < count; i++)
        {
            nodecps[i] = r.ReadInt32();
        }
        Assert.True(nodecps.Length == nodes.Count + 1);
        count = r.ReadInt32();
        vertcps = new uint[count]; // this is the state in GPU, sync with GPU after reconstruction
        for (int i = 0; i < count; i++)
        {
            vertcps[i] = r.ReadUInt32();
        }
        count = r.ReadInt32();
        vertRecycleCursor = r.ReadInt32();
        // Only the live entries were written; the rest of the array stays zero and no shown code
        // reads past the cursor.
        vertRecycle = new int[count];
        for (int i = 0; i < vertRecycleCursor; i++)
        {
            vertRecycle[i] = r.ReadInt32();
        }
        Assert.True(vertRecycle.Length == verts.Length);

        // Rebuilds render data from the loaded arrays without rerunning placement or the random
        // traversal, so sequences and cell points come back exactly as saved.
        GenerateGeometryOnImport();
    }

    /// <summary>
    /// Unlike SetEmpty, this also drops the collections; a later SetEmpty, which Import calls
    /// first, allocates them again.
    /// </summary>
    public void Free()
    {
        SetEmpty();
        polygon = null;
        nodes = null;
        frames = null;
        nodeIndexMap = null;
    }

    /// <summary>
    /// Adds one cell point for the node at nodeIndex and returns false only when the node has no
    /// recycled vertex with room and its sequence is used up.
    /// </summary>
    public bool Construct(int nodeIndex)
    {
        // 1. 尽量从回收站里找
        if (vertRecycleCursor > 0)
        {
            // Recycled vertices of this node that are below kCpPerVertex are refilled first, in
            // list order.
            int attr = nodes[nodeIndex].id;
            for (int i = 0; i < vertRecycleCursor; i++)
            {
                int vertexIndex = vertRecycle[i];
                if (vertAttr[vertexIndex] == attr && vertcps[vertexIndex] < kCpPerVertex)
                { 
                    vertcps[vertexIndex]++;
                    nodecps[nodeIndex]++;
                    cellPoint++;
                    // The whole vertcps array is uploaded on each change so the shader sees it.
                    buffer.SetData(vertcps);
                    if (vertcps[vertexIndex] == kCpPerVertex)
                    {
                        // A vertex that reaches kCpPerVertex leaves the list; later entries shift
                        // down by one to keep their order.
                        if (i < vertRecycleCursor - 1)
                            Array.Copy(vertRecycle, i + 1, vertRecycle, i, vertRecycleCursor - 1 - i);
                        vertRecycleCursor--;
                    }
                    return true;
                }
            }
        }

        // 2. 新建在该结点对应的区域，按照之前生成的随机顺序进行搜索，找到第一个没被使用的造物
        int nodecp = nodecps[nodeIndex];
        // Fresh vertices are used in the node's vertsq order, two cell points each, so nodecp
        // points fill nodecp/2 vertices and the next point goes to that index. Example: nodecp = 5
        // gives offset 2, the third vertex in the range, which already has one point and now gets
        // its second.
        int offset = nodecp / kCpPerVertex;
        int offset0 = vertsqOffset[nodeIndex];
        int offset1 = offset0 + offset;
        // The offset is past the node's range, so every vertex in its sequence has been handed
        // out.
        if (offset1 >= vertsqOffset[nodeIndex + 1])
            return false;

        int bchosen = vertsq[offset1];
        vertcps[bchosen]++;
        nodecps[nodeIndex]++;
        cellPoint++;
        buffer.SetData(vertcps);
        Assert.True(vertcps[bchosen] <= kCpPerVertex);

        return true;
    }

    /// <summary>
    /// Clears all cell points of one vertex, subtracts them from its node and the shell total, and
    /// queues the vertex for reuse; returns false if it had none.
    /// </summary>
    public bool Destruct(int vertexIndex)
    {
        int cellpoint = (int)vertcps[vertexIndex];
        vertcps[vertexIndex] = 0;
        if (cellpoint <= 0)
            return false;
        // vertAttr holds a node id, which nodeIndexMap turns into the nodecps index.
        int nodeIndex = nodeIndexMap[vertAttr[vertexIndex]];
        nodecps[nodeIndex] -= cellpoint;
        cellPoint -= cellpoint;
        // IndexOf searches only the live part, so a vertex is never queued twice.
        if (Array.IndexOf(vertRecycle, vertexIndex, 0, vertRecycleCursor) < 0)
            vertRecycle[vertRecycleCursor++] = vertexIndex;
        buffer.SetData(vertcps);
        return true;
    }

    /// <summary>
    /// Needs polygon, nodes and frames to be set; rebuilds every geometry array from scratch, which
    /// leaves all cell points at zero.
    /// </summary>
    public void GenerateGeometry()
    {
        // clac basic params and variables
        VectorLF3 sumCenter = VectorLF3.zero; // in OS
        // The shell's centre direction is the average of frame midpoints weighted by frame length,
        // e.g. frames of length 1 and 3 with midpoints A and B give (A + 3B) / 4.
        double totalLength = 0;
        for (int i = 0; i < frames.Count; i++)
        {
            float frameLength = Vector3.Distance(frames[i].nodeA.pos, frames[i].nodeB.pos);
            VectorLF3 frameCenter = ((VectorLF3)frames[i].nodeA.pos + (VectorLF3)frames[i].nodeB.pos) * 0.5;
            sumCenter = sumCenter + frameCenter * frameLength;
            totalLength += frameLength;
        }

        // 把一个 shell 的所有 polygon Vector3 的长度统一到相同半径
        float radius = 1;
        // Each point is rescaled to the length of polygon[0]; point 0 is handled first and keeps
        // its length, so all points end up on one sphere.
        for (int i = 0; i < polygon.Count; i++)
        {
            radius = polygon[0].magnitude;
            polygon[i] = polygon[i].normalized * radius;
        }

        VectorLF3 center = sumCenter / totalLength;
        VectorLF3 n = center.normalized;
        // center is moved onto the same sphere so that its distances to polygon points are
        // comparable.
        center = n * radius;

        // light direction and max radius
        float maxr = 0; // maximum distance from a point in polygon[] to center
        for (int i = 0; i < polygon.Count; i++)
        {
            float d = Vector3.Distance((Vector3)center, polygon[i]);
            if (d > maxr)
                maxr = d;
        }

        // Angle in radians that spans kGridSize along the sphere's surface; the lattice step below
        // uses half of it.
        float u_step = kGridSize / radius; // X axis
        float v_step = u_step * 0.5f; // Y axis
        // jmax2 bounds the squared lattice distance of kept points and jmax bounds the loop range.
        // Example: maxr = 400 gives value = 5.25, jmax2 about 27.56 and jmax = (int)(6 + 1.5) = 7.
        float value = maxr / kGridSize * 1.05f; // 想要检查的grid到中心点的距离的最大值
        float jmax2 = value * value;
        int jmax = (int)(maxr * 1.2f / kGridSize + 1.5f);

        // X and Z span the plane tangent to the sphere at center and serve as the lattice's two
        // axes.
        VectorLF3 X = VectorLF3.Cross(n, Vector3.up).normalized;
        if (X.magnitude < 0.1) // n(-1,0,0)
            X = new VectorLF3(0, 0, 1);
        VectorLF3 Z = VectorLF3.Cross(X, n).normalized;

        // anticlockwise rotation (towards y axis) 略微逆时针
        VectorLF3 nslight = X * 0.915662593339561 + Z * 0.40194777665596015;

        // Prepare for Ray tracing
        // Note that edge normal, like "edge", will only be unit vectors.
        // They will be scaled to the same unit vectors as polygon's elements only at the end of this function.
        int edgeCount = polygon.Count;
        // edgeN[i] is the normal of the plane through the origin and edge i, which cuts the sphere
        // along the great circle through the edge's endpoints; udotcs[i] is the dot of that normal
        // with the ray direction nslight.
        VectorLF3[] edgeN = new VectorLF3[edgeCount];
        double[] udotcs = new double[edgeCount];
        for (int i = 0; i < edgeCount; i++)
        {
            Vector3 edge0 = polygon[i];
            Vector3 edge1 = polygon[(i + 1) % edgeCount];
            edgeN[i] = VectorLF3.Cross(edge0, edge1).normalized;
            udotcs[i] = edgeN[i].x * nslight.x + edgeN[i].y * nslight.y + edgeN[i].z * nslight.z;
        }

        // Populate lines vertices
        if (s_vmap == null)
            s_vmap = new Dictionary<int, Vector3>(16384);
        if (s_ivmap == null)
            s_ivmap = new Dictionary<int, int>(16384);
        if (s_tmap == null)
            s_tmap = new Dictionary<int, IntVector4>(16384);
        // The static maps are shared by all shells and cleared at the start of each build.
        s_vmap.Clear();
        s_ivmap.Clear();
        s_tmap.Clear();

        // 4 ------ 1
        //  \      /
        //   \    /
        //    \  /
        //     5 0
        for (int jj = -jmax; jj <= jmax; jj++)
        {
            // Each (jj, ii) is a lattice point; dv and du place it on a skewed lattice and dt is
            // its distance from the centre in lattice steps, e.g. jj = 1, ii = 0 gives dv = 1, du
            // = 0, dt = 1.
            for (int ii = -jmax; ii <= jmax; ii++)
            {
                double dv = jj - ii * 0.5;
                double du = ii * 0.8660254037844386;
                double dts = dv * dv + du * du;
                // Points outside the scaled maxr disc are dropped before the rotation and the ray
                // test.
                if (dts >= jmax2)
                    continue;
                double dt = Math.Sqrt(dts);
                double da = v_step * dt;
                // Normalising is skipped at the centre point, where dt is 0, so there is no
                // division by zero.
                if (dt > 0)
                {
                    dv /= dt;
                    du /= dt;
                }
                // The in-plane direction X*dv + Z*du, the angle da and center are passed to
                // Maths.RotateLF to get the point on the sphere for this lattice position.
                VectorLF3 vec = Maths.RotateLF(X.x * dv + Z.x * du, X.y * dv + Z.y * du, X.z * dv + Z.z * du, da, center);

                // mark: do ray tracing to test whether the point falls inside the polygon
                int rayTest = 0;
                // Even-odd test: a ray from vec along nslight is cut against each edge's plane and
                // the crossings are counted; an odd count means inside.
                for (int g = 0; g < edgeCount; g++)
                {
                    double dot1 = edgeN[g].x * vec.x + edgeN[g].y * vec.y + edgeN[g].z * vec.z;
                    // t is where the ray vec + t*nslight meets the plane of edge g; t < 0 means
                    // that plane lies behind the start of the ray.
                    double t = -dot1 / udotcs[g];
                    if (t < 0)
                        continue;
                    // from the cross product of 2 vector returns normalized vector
                    VectorLF3 v = new VectorLF3(vec.x + t * nslight.x, vec.y + t * nslight.y, vec.z + t * nslight.z).normalized;
                    v.x *= radius;
                    v.y *= radius;
                    v.z *= radius;
                    // The hit, projected back onto the sphere, counts as crossing the edge when
                    // the vectors to the two endpoints form an angle over 90 degrees (negative
                    // dot); hitting the first endpoint exactly also counts.
                    VectorLF3 v0 = (VectorLF3)polygon[g] - v;
                    VectorLF3 v1 = (VectorLF3)polygon[(g + 1) % edgeCount] - v;
                    double c = v0.x * v1.x + v0.y * v1.y + v0.z * v1.z; // dot value
                    if (c < 0 || (c == 0 && v0.x == 0 && v0.y == 0 && v0.z == 0))
                        rayTest++;
                }
                if ((rayTest & 1) == 1)
                {
                    // The key stores jj as p and ii as q, so the lattice coordinates survive into
                    // pqArr.
                    int key = _get_key(jj, ii);
                    s_vmap[key] = (Vector3)vec;
                }
            }
        }

        int nodeCount = s_vmap.Count;
        verts = new Vector3[nodeCount];
        pqArr = new IntVector2[nodeCount];
        Vector3[] norms = new Vector3[nodeCount];
        Vector4[] tans = new Vector4[nodeCount];
        Vector2[] uv = new Vector2[nodeCount];
        Color32[] colors = new Color32[nodeCount];
        vAdjs = new int[nodeCount * 6];
        for (int i = 0; i < vAdjs.Length; i++)
        {
            vAdjs[i] = -1;
        }

        // Vertex indices follow the dictionary's enumeration order; s_ivmap records the
        // key-to-index mapping used to build triangles.
        int index = 0;
        foreach (KeyValuePair<int, Vector3> kv in s_vmap)
        {
            Vector3 vec = kv.Value;
            s_ivmap[kv.Key] = index;
            verts[index] = vec;
            norms[index] = vec.normalized;
            tans[index] = Vector3.Cross(vec, (Vector3)Z).normalized;
            tans[index].w = 1;

            // (p,q) in dymonds = (h,-k) in hexes
            int p = (kv.Key >> 16) - 10000;
            int q = (kv.Key & 0xFFFF) - 10000;
            pqArr[index].x = p;
            pqArr[index].y = q;
            uv[index].x = p;
            uv[index].y = q;
            // (p + q) mod 3 is kept non-negative by adding 3 before a second mod, e.g. p + q = -4
            // gives -1, then 2, which colours the vertex blue; the three classes get red, green
            // and blue.
            int ms3 = (((p + q) % 3) + 3) % 3;
            colors[index].r = (byte)((ms3 == 0) ? 255 : 0);
            colors[index].g = (byte)((ms3 == 1) ? 255 : 0);
            colors[index].b = (byte)((ms3 == 2) ? 255 : 0);
            colors[index].a = 1;
            index++;
        }

        // 6 --- 7 --- 8
        // | '0./ | ./1'|
        // | ../. | /.. |
        // 3 --- 4 --- 5
        // | ./1..| ..0.|
        // | /.0'.| ..1'|
        // 0 --- 1 --- 2
        // Note 1: a square consists of 2 triangles. The diagonal line in a square is defined to be from top-left to bottom-right.
        //         Each triangle has a unique (0 / 1) attribution.
        //         This definition directly gives the triangles array.
        for (int j = -jmax; j <= jmax - 1; j++)
        {
            // Each lattice cell (j, i) has corners 00 = (j, i), 01 = (j, i + 1), 11 = (j + 1, i +
            // 1) and 10 = (j + 1, i); a triangle is kept only where all three of its corners were
            // inside the polygon.
            for (int i = -jmax; i <= jmax - 1; i++)
            {
                int key00 = _get_key(j, i);
                int key01 = _get_key(j, i + 1);
                int key11 = _get_key(j + 1, i + 1);
                int key10 = _get_key(j + 1, i);

                bool has00 = s_ivmap.ContainsKey(key00);
                bool has01 = s_ivmap.ContainsKey(key01);
                bool has11 = s_ivmap.ContainsKey(key11);
                bool has10 = s_ivmap.ContainsKey(key10);
                int i00 = has00 ? s_ivmap[key00] : -1;
                int i01 = has01 ? s_ivmap[key01] : -1;
                int i11 = has11 ? s_ivmap[key11] : -1;
                int i10 = has10 ? s_ivmap[key10] : -1;

                // 三个顶点都存在时才形成三角形
                if (has00 && has01 && has11)
                {
                    // ./0
                    // 0.0
                    // ../
                    s_tmap[(key00 << 1) + 0] = new IntVector4(i00, i01, i11, 0);
                }
                if (has11 && has10 && has00)
                {
                    // 0..
                    // ./0
                    // 0/.
                    s_tmap[(key00 << 1) + 1] = new IntVector4(i11, i10, i00, 1);
                }
            }
        }

        // The low bit of the s_tmap key separates the two triangles that share a cell key, and w
        // records which one it is for the adjacency step.
        int triangleCount = s_tmap.Count;
        tris = new int[triangleCount * 3];
        int t2 = 0;
        foreach (KeyValuePair<int, IntVector4> kv in s_tmap)
        {
            IntVector4 vec = kv.Value;
            tris[t2 * 3 + 0] = vec.x;
            tris[t2 * 3 + 1] = vec.y;
            tris[t2 * 3 + 2] = vec.z;
            // Slot k of a vertex at (p, q) ends up holding the neighbour at a fixed offset: 0 ->
            // (p, q+1), 1 -> (p+1, q+1), 2 -> (p+1, q), 3 -> (p, q-1), 4 -> (p-1, q-1), 5 -> (p-1,
            // q); both triangle kinds fill the same directions, and a slot stays -1 when no
            // triangle has that edge.
            if (vec.w == 0)
            {
                vAdjs[vec.x * 6 + 0] = vec.y;
                vAdjs[vec.x * 6 + 1] = vec.z;
                vAdjs[vec.y * 6 + 2] = vec.z;
                vAdjs[vec.y * 6 + 3] = vec.x;
                vAdjs[vec.z * 6 + 4] = vec.x;
                vAdjs[vec.z * 6 + 5] = vec.y;
            }
            else if (vec.w == 1)
            {
                vAdjs[vec.y * 6 + 0] = vec.x;
                vAdjs[vec.z * 6 + 1] = vec.x;
                vAdjs[vec.z * 6 + 2] = vec.y;
                vAdjs[vec.x * 6 + 3] = vec.y;
                vAdjs[vec.x * 6 + 4] = vec.z;
                vAdjs[vec.y * 6 + 5] = vec.z;
            }
            t2++;
        }

        if (mesh == null)
            mesh = new Mesh();
        else
            mesh.Clear();
        // 16-bit indices cannot address more than 65535 vertices, so larger shells switch to
        // 32-bit indices.
        mesh.indexFormat = (nodeCount > 60000) ? IndexFormat.UInt32 : IndexFormat.UInt16;
        mesh.vertices = verts;
        mesh.normals = norms;
        mesh.tangents = tans;
        mesh.uv = uv;
        mesh.colors32 = colors;
        mesh.SetTriangles(tris, 0);
        // A fixed, very large box around the origin is used instead of bounds computed from the
        // vertices.
        mesh.bounds = new Bounds(Vector3.zero, new Vector3(50000 * 1000, 50000 * 1000, 50000 * 1000));

        // 统计一些数量；
        // 在每个dysonNode各自所占据的范围内，为每个三角形的造物随机分配一个连续编号（[0, n)）；
        // 以 vertsq[] 表示这种随机地造物序列。分配结果在某个时刻即可永久决定，且不随渲染等过程而变化。
        vertAttr = new int[nodeCount];
        vertsq = new int[nodeCount];
        vertsqOffset = new int[nodes.Count + 1]; // 记录每个 dyson node 占据的三角形范围。
        nodecps = new int[nodes.Count + 1];
        vertRecycle = new int[nodeCount];
        vertRecycleCursor = 0;

        // Each vertex goes to the node with the smallest squared distance plus a penalty randRange
        // between 0 and numNodes/2, the circular distance between k and (p + q + constant) mod
        // numNodes, which varies which node wins near equal distances. Example with 4 nodes and a
        // residue of 1: the penalties for k = 0..3 are 1, 0, 1, 2.
        int numNodes = nodes.Count;
        int numNodesH = numNodes / 2;
        for (int i = 0; i < nodeCount; i++)
        {
            Vector3 vertex = verts[i];
            double mindist = double.MaxValue;
            int attr = 0;
            int nodeIndex = 0;
            int randOffset = pqArr[i].x + pqArr[i].y + 479001600;
            for (int k = 0; k < numNodes; k++)
            {
                int randId = ((randOffset % numNodes) - k + numNodes) % numNodes;
                int randRange = (randId <= numNodesH) ? randId : (numNodes - randId);
                double d1 = (double)(vertex - nodes[k].pos).sqrMagnitude + randRange;
                if (d1 < mindist)
                {
                    mindist = d1;
                    attr = nodes[k].id;
                    nodeIndex = k;
                }
            }
            vertAttr[i] = attr;
            // For now vertsqOffset holds per-node vertex counts.
            vertsqOffset[nodeIndex]++;
        }
        int numVerts = 0;
        for (int i = 0; i < vertsqOffset.Length; i++)
        {
            numVerts += vertsqOffset[i];
        }
        Assert.True(numVerts == nodeCount);
        // Turns the counts into start offsets by walking back from the total, e.g. counts [3, 5,
        // 2, 0] give [0, 3, 8, 10]; numVerts has to finish at 0.
        for (int i = vertsqOffset.Length - 1; i >= 0; i--)
        {
            vertsqOffset[i] = numVerts;
            if (i > 0)
                numVerts -= vertsqOffset[i - 1];
        }
        Assert.Zero(numVerts);

        _openListPrepare();
        // One seed is carried across all nodes, so each node's order depends on randSeed and on
        // the traversal of the nodes before it.
        int randseed = randSeed; // uses the shell's seed to generate random points
        for (int ni = 0; ni < numNodes; ni++)
        {
            Vector3 nodepos = nodes[ni].pos;
            int attr = nodes[ni].id;

            // traverse a vertex from kernel of the node
            float mindist = float.MaxValue;
            // The start vertex is this node's vertex nearest the node's position among those with
            // at least one neighbour; a vertex with no neighbour belongs to no triangle.
            int vertsi = -1;
            for (int k = 0; k < nodeCount; k++)
            {
                if (vertAttr[k] == attr)
                {
                    if (vAdjs[k * 6 + 0] >= 0 || vAdjs[k * 6 + 1] >= 0 || vAdjs[k * 6 + 2] >= 0 || vAdjs[k * 6 + 3] >= 0 || vAdjs[k * 6 + 4] >= 0 || vAdjs[k * 6 + 5] >= 0)
                    {
                        Vector3 pos = verts[k];
                        float d = (pos - nodepos).sqrMagnitude;
                        if (d < mindist)
                        {
                            mindist = d;
                            vertsi = k;
                        }
                    }
                }
            }
            if (vertsi >= 0)
                _openListAdd(vertsi);

            int writeOffset = vertsqOffset[ni];
            int seek;
            // Random flood fill: each step takes a random open vertex, writes it into the node's
            // range and opens its unvisited neighbours of the same node.
            for (; ; )
            {
                seek = _traverseRandomVertex(nodes[ni].id, ref randseed);
                if (seek < 0)
                    break;

                vertsq[writeOffset++] = seek;
                if (writeOffset == vertsqOffset[ni + 1])
                {
                    // Once the range is full every vertex of this node is marked, so no vertex can
                    // still be open.
                    Assert.Zero(_tmp_openCount);
                    break;
                }
            }
            // Vertices that are not connected to the start through same-node neighbours are never
            // reached; they fill the rest of the range in index order.
            if (writeOffset < vertsqOffset[ni + 1])
            {
                for (int k = 0; k < nodeCount; k++)
                {
                    if (vertAttr[k] == attr && !_tmp_marked[k])
                    {
                        vertsq[writeOffset++] = k;
                    }
                }
            }
            Assert.False(writeOffset > vertsqOffset[ni + 1]);
            Assert.False(writeOffset < vertsqOffset[ni + 1]);

            // _tmp_marked is not cleared here; each node marks only its own vertices, so marks
            // left by earlier nodes do not interfere.
            _openListClear();
        }
        _openListFree();

        // assign properties
        // static shell
        string path = "Dyson Sphere/Materials/dyson-shell-";
        // A per-shell copy of the material for this protoId is made, so the buffer and colours set
        // below affect only this shell.
        Material sMaterial = Resources.Load<Material>(path + protoId.ToString());
        if (sMaterial != null)
        {
            material = UnityEngine.Object.Instantiate(sMaterial);
        }

        // dynamic state
        if (buffer != null) buffer.Release();
        // One uint per vertex, with stride 4; vertcps starts all zero, so a freshly generated
        // shell has no cell points.
        buffer = new ComputeBuffer(nodeCount, Marshal.SizeOf(typeof(uint)), ComputeBufferType.Default);
        this.vertexCount = nodeCount;
        this.triangleCount = triangleCount;
        vertcps = new uint[vertexCount];
        buffer.SetData(vertcps); // make sure it is stored in VRAM
        material.SetBuffer("_StateBuffer", buffer);
        material.SetColor("_SunColor", dysonSphere.sunColor);
        material.SetColor("_DysonEmission", dysonSphere.emissionColor);
    }

    /// <summary>
    /// Needs verts, pqArr, tris, vertcps and vertexCount from Import. It computes normals,
    /// tangents, uv and colours the same way as GenerateGeometry, then uploads the stored vertcps
    /// through SyncCellBuffer instead of zeros.
    /// </summary>
    public void GenerateGeometryOnImport()
    {
        VectorLF3 sumCenter = VectorLF3.zero; // in OS
        double totalLength = 0;
        for (int i = 0; i < frames.Count; i++)
        {
            float frameLength = Vector3.Distance(frames[i].nodeA.pos, frames[i].nodeB.pos);
            VectorLF3 frameCenter = ((VectorLF3)frames[i].nodeA.pos + (VectorLF3)frames[i].nodeB.pos) * 0.5;
            sumCenter = sumCenter + frameCenter * frameLength;
            totalLength += frameLength;
        }
        // Only Z is needed here, for the tangents.
        VectorLF3 center = sumCenter / totalLength;
        VectorLF3 n = center.normalized;

        VectorLF3 X = VectorLF3.Cross(n, Vector3.up).normalized;
        VectorLF3 Z = VectorLF3.Cross(X, n).normalized;

        // Populate lines vertices
        Vector3[] norms = new Vector3[vertexCount];
        Vector4[] tans = new Vector4[vertexCount];
        Vector2[] uv = new Vector2[vertexCount];
        Color32[] colors = new Color32[vertexCount];

        for (int i = 0; i < vertexCount; i++)
        {
            Vector3 vec = verts[i];
            norms[i] = vec.normalized;
            tans[i] = Vector3.Cross(vec, (Vector3)Z).normalized;
            tans[i].w = 1;

            // (p,q) in dymonds = (h,-k) in hexes
            int p = pqArr[i].x;
            int q = pqArr[i].y;
            uv[i].x = p;
            uv[i].y = q;
            int ms3 = (((p + q) % 3) + 3) % 3;
            colors[i].r = (byte)((ms3 == 0) ? 255 : 0);
            colors[i].g = (byte)((ms3 == 1) ? 255 : 0);
            colors[i].b = (byte)((ms3 == 2) ? 255 : 0);
            colors[i].a = 1;
        }

        if (mesh == null) mesh = new Mesh();
        else mesh.Clear();
        mesh.indexFormat = (vertexCount > 60000) ? IndexFormat.UInt32 : IndexFormat.UInt16;
        mesh.vertices = verts;
        mesh.normals = norms;
        mesh.tangents = tans;
        mesh.uv = uv;
        mesh.colors32 = colors;
        mesh.SetTriangles(tris, 0);
        mesh.bounds = new Bounds(Vector3.zero, new Vector3(50000 * 1000, 50000 * 1000, 50000 * 1000));

        // assign properties
        // static shell
        string path = "Dyson Sphere/Materials/dyson-shell-";
        Material sMaterial = Resources.Load<Material>(path + protoId.ToString());
        if (sMaterial != null)
        {
            material = UnityEngine.Object.Instantiate(sMaterial);
        }

        // dynamic state
        if (buffer != null) buffer.Release();
        buffer = new ComputeBuffer(vertexCount, Marshal.SizeOf(typeof(uint)), ComputeBufferType.Default);
        SyncCellBuffer();
    }

    /// <summary>
    /// Packs a lattice pair into one int: p + 10000 in the high 16 bits and q + 10000 in the low
    /// 16, so the low half decodes correctly only while q + 10000 stays within 0..65535. Example:
    /// (0, 0) gives (10000 &lt;&lt; 16) | 10000.
    /// </summary>
    private static int _get_key(int p, int q)
    {
        return ((p + 10000) << 16) | (q + 10000);
    }

    /// <summary>
    /// Applies the same even-odd ray test as GenerateGeometry to any point after projecting it onto
    /// the shell's radius; the centre here is the normalised sum of polygon points rather than the
    /// frame-weighted centre, so the ray direction can differ.
    /// </summary>
    public bool IsPointInShell(VectorLF3 vertex)
    {
        if (polygon == null || polygon.Count <= 0)
            return false;

        if (vertex.sqrMagnitude < 0.0001) // 如果是传进来center，需要return false;
            return false;
        float radius = polygon[0].magnitude;
        vertex = vertex.normalized * radius;

        int edgeCount = polygon.Count;
        VectorLF3 center = VectorLF3.zero;
        for (int i = 0; i < edgeCount; i++)
        {
            center = center + (VectorLF3)polygon[i];
        }
        center = center.normalized;

        VectorLF3 X = VectorLF3.Cross(center, Vector3.up).normalized;
        if (X.magnitude < 0.1) // n(-1,0,0)
        {
            X = new VectorLF3(0, 0, 1);
        }
        VectorLF3 Z = VectorLF3.Cross(X, center).normalized;

        // anticlockwise rotation (towards y axis) 略微逆时针
        VectorLF3 nslight = X * 0.915662593339561 + Z * 0.40194777665596015;

        // Prepare for Ray tracing
        // Note that edge normal, like "edge", will only be unit vectors.
        // They will be scaled to the same unit vectors as polygon's elements only at the end of this function.
        if (_tmp_polyn == null || _tmp_polynu == null || _tmp_polyn.Length != edgeCount || _tmp_polynu.Length != edgeCount)
        {
            // Edge normals are cached on the instance and rebuilt only when they are missing or
            // the edge count changes.
            _tmp_polyn = new VectorLF3[edgeCount];
            _tmp_polynu = new double[edgeCount];
            for (int i = 0; i < edgeCount; i++)
            {
                Vector3 edge0 = polygon[i];
                Vector3 edge1 = polygon[(i + 1) % edgeCount];
                _tmp_polyn[i] = VectorLF3.Cross(edge0, edge1).normalized;
                _tmp_polynu[i] = _tmp_polyn[i].x * nslight.x + _tmp_polyn[i].y * nslight.y + _tmp_polyn[i].z * nslight.z;
            }
        }

        // Same crossing count as in GenerateGeometry; an odd count means the point is inside.
        int rayTest = 0;
        for (int g = 0; g < edgeCount; g++)
        {
            double dot1 = _tmp_polyn[g].x * vertex.x + _tmp_polyn[g].y * vertex.y + _tmp_polyn[g].z * vertex.z;
            double t = -dot1 / _tmp_polynu[g];
            if (t < 0)
                continue;
            // from the cross product of 2 vector returns normalized vector
            VectorLF3 v = new VectorLF3(vertex.x + t * nslight.x, vertex.y + t * nslight.y, vertex.z + t * nslight.z).normalized;
            v.x *= radius;
            v.y *= radius;
            v.z *= radius;
            VectorLF3 v0 = (VectorLF3)polygon[g] - v;
            VectorLF3 v1 = (VectorLF3)polygon[(g + 1) % edgeCount] - v;
            double c = v0.x * v1.x + v0.y * v1.y + v0.z * v1.z; // dot value
            if (c < 0 || (c == 0 && v0.x == 0 && v0.y == 0 && v0.z == 0))
                rayTest++;
        }
        if ((rayTest & 1) == 1)
            return true;
        return false;
    }

    /// <summary>
    /// Cached edge-plane normals and their dot with nslight, used by IsPointInShell.
    /// </summary>
    private VectorLF3[] _tmp_polyn;
    private double[] _tmp_polynu;

    // 随机遍历顶点用的 open list
    public int[] _tmp_openList;
    /// <summary>
    /// _tmp_opened flags vertices now in the open list; _tmp_marked flags vertices already written
    /// to a sequence.
    /// </summary>
    public bool[] _tmp_opened;
    public bool[] _tmp_marked;
    public int _tmp_openCount;

    /// <summary>
    /// Each array is sized to the vertex count, which bounds the open list because a vertex can be
    /// opened only while it is not already open or marked.
    /// </summary>
    public void _openListPrepare()
    {
        _tmp_openList = new int[verts.Length];
        _tmp_opened = new bool[verts.Length];
        _tmp_marked = new bool[verts.Length];
        _tmp_openCount = 0;
    }

    /// <summary>
    /// Resets the open list between nodes but keeps _tmp_marked.
    /// </summary>
    public void _openListClear()
    {
        System.Array.Clear(_tmp_openList, 0, _tmp_openList.Length);
        System.Array.Clear(_tmp_opened, 0, _tmp_opened.Length);
        _tmp_openCount = 0;
    }

    public void _openListFree()
    {
        _tmp_openList = null;
        _tmp_opened = null;
        _tmp_marked = null;
        _tmp_openCount = 0;
    }

    public void _openListAdd(int vidx)
    {
        if (!_tmp_opened[vidx])
        {
            _tmp_openList[_tmp_openCount++] = vidx;
            _tmp_opened[vidx] = true;
        }
    }

    /// <summary>
    /// Removes an entry by shifting later entries down, which keeps their order, and clears its
    /// opened flag.
    /// </summary>
    public void _openListRemove(int listIndex)
    {
        if (listIndex >= 0 && listIndex < _tmp_openCount)
        {
            int vidx = _tmp_openList[listIndex];
            _tmp_opened[vidx] = false;
            if (listIndex < _tmp_openCount - 1)
            {
                Array.Copy(_tmp_openList, listIndex + 1, _tmp_openList, listIndex, _tmp_openCount - listIndex - 1);
            }
            _tmp_openCount--;
        }
    }

    /// <summary>
    /// Returns -1 once the open list is empty. Otherwise it removes a random open vertex, marks it,
    /// and opens its neighbours in slot order 0 to 5 that are unmarked, not already open and belong
    /// to the node with id attr.
    /// </summary>
    public int _traverseRandomVertex(int attr, ref int seed)
    {
        int findVertex = -1;
        if (_tmp_openCount > 0)
        {
            // The drawn value is used directly as an index into the open list, and seed is
            // advanced through the ref.
            int ri = RandomTable.Integer(ref seed, _tmp_openCount);
            int vi = _tmp_openList[ri]; // found
            _openListRemove(ri);
            _tmp_marked[vi] = true;
            findVertex = vi;

            int r0 = vAdjs[vi * 6 + 0];
            if (r0 >= 0 && !_tmp_marked[r0] && !_tmp_opened[r0] && vertAttr[r0] == attr)
            {
                _tmp_openList[_tmp_openCount++] = r0;
                _tmp_opened[r0] = true;
            }
            int r1 = vAdjs[vi * 6 + 1];
            if (r1 >= 0 && !_tmp_marked[r1] && !_tmp_opened[r1] && vertAttr[r1] == attr)
            {
                _tmp_openList[_tmp_openCount++] = r1;
                _tmp_opened[r1] = true;
            }
            int r2 = vAdjs[vi * 6 + 2];
            if (r2 >= 0 && !_tmp_marked[r2] && !_tmp_opened[r2] && vertAttr[r2] == attr)
            {
                _tmp_openList[_tmp_openCount++] = r2;
                _tmp_opened[r2] = true;
            }
            int r3 = vAdjs[vi * 6 + 3];
            if (r3 >= 0 && !_tmp_marked[r3] && !_tmp_opened[r3] && vertAttr[r3] == attr)
            {
                _tmp_openList[_tmp_openCount++] = r3;
                _tmp_opened[r3] = true;
            }
            int r4 = vAdjs[vi * 6 + 4];
            if (r4 >= 0 && !_tmp_marked[r4] && !_tmp_opened[r4] && vertAttr[r4] == attr)
            {
                _tmp_openList[_tmp_openCount++] = r4;
                _tmp_opened[r4] = true;
            }
            int r5 = vAdjs[vi * 6 + 5];
            if (r5 >= 0 && !_tmp_marked[r5] && !_tmp_opened[r5] && vertAttr[r5] == attr)
            {
                _tmp_openList[_tmp_openCount++] = r5;
                _tmp_opened[r5] = true;
            }
        }
        return findVertex;
    }

    /// <summary>
    /// Uploads vertcps and binds the buffer and the sphere colours again; buffer and material must
    /// exist.
    /// </summary>
    public void SyncCellBuffer()
    {
        buffer.SetData(vertcps);
        material.SetBuffer("_StateBuffer", buffer);
        material.SetColor("_SunColor", dysonSphere.sunColor);
        material.SetColor("_DysonEmission", dysonSphere.emissionColor);
    }
}

/*
 * Renders a test field of GPU-instanced objects and picks each object's LOD with a compute shader.
 * Start builds the instance array, one shared instance buffer, one shared indirect-argument
 * buffer, and a BatchRenderer per LOD mesh that gets both buffers plus its own argument offset.
 * Each Update uploads the instances and binds camera and LOD parameters to the culling kernel. It
 * then resets every batch's ID counter, dispatches the kernel to sort instances into per-LOD ID
 * buffers, and has each batch draw. OnDestroy releases what Start allocated, so it relies on Start
 * having run.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class TestBatchRenderer : MonoBehaviour
{
    [Serializable]
    public struct MaterialArray
    {
        public Material[] mats;
    }

    /// <summary>
    /// One batch per entry of lodMeshes: index i is LOD i, and lodMaterials[i] supplies its
    /// materials, so lodMaterials must be at least as long as lodMeshes.
    /// </summary>
    private BatchRenderer[] batches;

    private ComputeBuffer instBuffer;

    private ComputeBuffer argBuffer;

    public int count = 500;

    public float cullingHeight = 4.5f;

    public MeshDataAsset lod0Asset;

    public string vertaPath;

    private Mesh lod0Mesh;

    private VertaBuffer vertaBuffer;

    public Mesh[] lodMeshes;

    public MaterialArray[] lodMaterials;

    public float[] lodDistances;

    private ComputeShader lodCullingShader;

    private int kernelId;

    private uint lodCullingShaderThreads;

    private GPUOBJECT[] insts;

    private void Start()
    {
        HighStopwatch highStopwatch = new HighStopwatch();
        highStopwatch.Begin();
        // When a mesh asset is given, the mesh built from it replaces lodMeshes[0], so lodMeshes
        // must already have at least one slot.
        if ((UnityEngine.Object)this.lod0Asset != (UnityEngine.Object)null)
        {
            this.lod0Mesh = new Mesh();
            MeshData meshData = new MeshData();
            meshData.Load(this.lod0Asset);
            meshData.FillMesh(this.lod0Mesh);
            meshData.Free();
            this.lodMeshes[0] = this.lod0Mesh;
        }
        if (!string.IsNullOrEmpty(this.vertaPath))
        {
            this.vertaBuffer = new VertaBuffer();
            // A failed load drops the buffer, and the LOD 0 batch is then built without one.
            if (!this.vertaBuffer.LoadFromFile(this.vertaPath))
            {
                this.vertaBuffer = null;
            }
        }
        this.insts = new GPUOBJECT[this.count];
        // The 32-byte stride fits the eight 4-byte fields written per instance below: the id,
        // three position components and four rotation components.
        this.instBuffer = new ComputeBuffer(this.count, 32, ComputeBufferType.Default);
        // Argument offsets advance by 5 per submesh (num * 5 below), so these 50 entries hold at
        // most 10 submeshes summed across all LODs.
        this.argBuffer = new ComputeBuffer(50, 4, ComputeBufferType.IndirectArguments);
        this.batches = new BatchRenderer[this.lodMeshes.Length];
        int num = 0;
        for (int i = 0; i < this.batches.Length; i++)
        {
            // num counts the submeshes of earlier LODs. With a 2-submesh LOD 0, the LOD 1 batch
            // starts at offset 10. Only LOD 0 receives the verta buffer.
            this.batches[i] = new BatchRenderer(this.lodMeshes[i], this.lodMaterials[i].mats, i, this.count, this.instBuffer, this.argBuffer, num * 5, i == 0 ? this.vertaBuffer : null);
            num += this.lodMeshes[i].subMeshCount;
        }
        for (int j = 0; j < this.insts.Length; j++)
        {
            this.insts[j].objId = (uint)j;
            // Instances sit on a sphere of radius 200, the same value passed as _PlanetRadius in
            // Update; each gets a random angle of 0 to 360 for Maths.SphericalRotation.
            Vector3 vector = UnityEngine.Random.onUnitSphere * 200f;
            this.insts[j].posx = vector.x;
            this.insts[j].posy = vector.y;
            this.insts[j].posz = vector.z;
            Quaternion quaternion = Maths.SphericalRotation(vector, UnityEngine.Random.value * 360f);
            this.insts[j].rotx = quaternion.x;
            this.insts[j].roty = quaternion.y;
            this.insts[j].rotz = quaternion.z;
            this.insts[j].rotw = quaternion.w;
        }
        this.lodCullingShader = Configs.GPGPU.LODCullingShader;
        // The kernel is chosen by LOD count, so three batches select "_3LODCulling"; the shader
        // needs a kernel for each count used.
        this.kernelId = this.lodCullingShader.FindKernel("_" + this.batches.Length + "LODCulling");
        this.lodCullingShader.GetKernelThreadGroupSizes(this.kernelId, out this.lodCullingShaderThreads, out uint num2, out uint num3);
        // The duration is scaled by 1000, so setup time is logged in milliseconds (IconSet logs
        // the same duration as seconds).
        UnityEngine.Debug.Log(highStopwatch.duration * 1000.0);
    }

    private void OnDestroy()
    {
        for (int i = 0; i < this.batches.Length; i++)
        {
            this.batches[i].Free();
        }
        this.instBuffer.Release();
        this.argBuffer.Release();
        if ((UnityEngine.Object)this.lod0Mesh != (UnityEngine.Object)null)
        {
            UnityEngine.Object.Destroy(this.lod0Mesh);
        }
        if (this.vertaBuffer != null)
        {
            this.vertaBuffer.Free();
        }
    }

    private void Update()
    {
        this.instBuffer.SetData(this.insts, 0, 0, this.count);
        for (int i = 0; i < 1; i++)
        {
            this.lodCullingShader.SetVector("_CameraPos", Camera.main.transform.position);
            this.lodCullingShader.SetVector("_CameraFwd", Camera.main.transform.forward);
            this.lodCullingShader.SetFloat("_PlanetRadius", 200f);
            this.lodCullingShader.SetFloat("_CullingHeight", this.cullingHeight);
            this.lodCullingShader.SetInt("_LODCount", this.lodMeshes.Length);
            // Missing distances default to 0. The kernel has parameters for only four LODs, so a
            // LOD past index 3 gets neither a distance nor a bound ID buffer.
            this.lodCullingShader.SetFloat("_LOD_0_Dist", (this.lodDistances.Length > 0) ? this.lodDistances[0] : 0f);
            this.lodCullingShader.SetFloat("_LOD_1_Dist", (this.lodDistances.Length > 1) ? this.lodDistances[1] : 0f);
            this.lodCullingShader.SetFloat("_LOD_2_Dist", (this.lodDistances.Length > 2) ? this.lodDistances[2] : 0f);
            this.lodCullingShader.SetFloat("_LOD_3_Dist", (this.lodDistances.Length > 3) ? this.lodDistances[3] : 0f);
            this.lodCullingShader.SetBuffer(this.kernelId, "_InstBuffer", this.instBuffer);
            if (this.batches.Length > 0)
            {
                this.lodCullingShader.SetBuffer(this.kernelId, "_LOD_0_ID_Buffer", this.batches[0].idBuffer);
            }
            if (this.batches.Length > 1)
            {
                this.lodCullingShader.SetBuffer(this.kernelId, "_LOD_1_ID_Buffer", this.batches[1].idBuffer);
            }
            if (this.batches.Length > 2)
            {
                this.lodCullingShader.SetBuffer(this.kernelId, "_LOD_2_ID_Buffer", this.batches[2].idBuffer);
            }
            if (this.batches.Length > 3)
            {
                this.lodCullingShader.SetBuffer(this.kernelId, "_LOD_3_ID_Buffer", this.batches[3].idBuffer);
            }
            for (int j = 0; j < this.batches.Length; j++)
            {
                // Counters restart at 0 so that each frame's appended IDs replace the previous
                // frame's instead of piling up.
                this.batches[j].idBuffer.SetCounterValue(0u);
            }
            // One thread per instance, rounded up: with count 500 and a 64-thread group, ceil(500
            // / 64) = 8 groups. Max keeps at least one group when count is 0.
            this.lodCullingShader.Dispatch(this.kernelId, Mathf.Max(1, Mathf.CeilToInt((float)this.count / (float)this.lodCullingShaderThreads)), 1, 1);
            for (int k = 0; k < this.batches.Length; k++)
            {
                this.batches[k].Render();
            }
        }
    }
}

/*
 * Extends the GPU-instancing object renderer with a per-instance scale for vegetation. A CPU
 * array, scalePool, and a GPU buffer, scaleBuffer, are kept parallel to the base instance pool.
 * Capacity changes, adds, removes and clears update both, using the slot index the base class
 * returns. Render runs the LOD culling kernel over the used slots, then binds the scale buffer
 * with _UseScale set on every LOD batch before drawing.
 */
using System;
using UnityEngine;

public class VegeRenderer : ObjectRenderer
{
    /// <summary>
    /// One 12-byte Vector3 per instance slot, with the same capacity as the base instance buffer.
    /// </summary>
    private ComputeBuffer scaleBuffer;

    private Vector3[] scalePool;

    public override void Init(GPUInstancingManager _manager, int _modelId, PrefabDesc _objectDesc, ComputeBuffer _argBuffer, int _argOffset, Material replaceMat)
    {
        base.Init(_manager, _modelId, _objectDesc, _argBuffer, _argOffset, replaceMat);
        for (int i = 0; i < this.lodBatches.Length; i++)
        {
            this.lodBatches[i].SetAdditionalFloat("_UseScale", 1f);
        }
    }

    public override void Free()
    {
        base.Free();
        if (this.scaleBuffer != null)
        {
            this.scaleBuffer.Release();
            this.scaleBuffer = null;
        }
        this.scalePool = null;
    }

    protected override void SetInstCapacity(int newCapacity)
    {
        base.SetInstCapacity(newCapacity);
        Vector3[] array = this.scalePool;
        // Growing keeps existing scales in their slots. Array.Copy copies the old length, so
        // newCapacity must be at least that length.
        this.scalePool = new Vector3[newCapacity];
        if (array != null)
        {
            Array.Copy(array, this.scalePool, array.Length);
        }
        if (this.scaleBuffer != null)
        {
            this.scaleBuffer.Release();
        }
        // A compute buffer cannot be resized, so it is replaced and refilled from the whole pool.
        this.scaleBuffer = new ComputeBuffer(newCapacity, 12, ComputeBufferType.Default);
        this.scaleBuffer.SetData(this.scalePool);
    }

    public override void SyncInstBuffer()
    {
        this.instBuffer.SetData(this.instPool);
        this.scaleBuffer.SetData(this.scalePool);
    }

    public override int AddInst(int objId, Vector3 pos, Quaternion rot, bool setBuffer = true)
    {
        int result = base.AddInst(objId, pos, rot, setBuffer);
        // The scale comes from the active factory's vegetation entry at objId and is stored at the
        // slot the base class assigned.
        this.scalePool[result] = this.manager.activeFactory.vegePool[objId].scl;
        if (setBuffer)
        {
            // Only the changed element is uploaded; with setBuffer false, the change stays on the
            // CPU until SyncInstBuffer uploads the whole pool.
            this.scaleBuffer.SetData(this.scalePool, result, result, 1);
        }
        return result;
    }

    public override void RemoveInst(int id, bool setBuffer = true)
    {
        base.RemoveInst(id, setBuffer);
        this.scalePool[id] = Vector3.zero;
        if (setBuffer)
        {
            this.scaleBuffer.SetData(this.scalePool, id, id, 1);
        }
    }

    public override void Clear()
    {
        base.Clear();
        // instCapacity is the full length of scalePool, so the whole pool is zeroed and then
        // uploaded.
        Array.Clear(this.scalePool, 0, this.instCapacity);
        this.scaleBuffer.SetData(this.scalePool);
    }

    public override void Render(Vector3 camPos, Vector3 camFwd, float camCullDot, float planetRadius, float cullingRadius, ComputeBuffer animBuffer)
    {
        // Nothing is dispatched or drawn unless instCursor exceeds 1; the dispatch below covers
        // slots up to instCursor.
        if (this.instCursor <= 1)
        {
            return;
        }
        ComputeShader lODCullingShader = Configs.GPGPU.LODCullingShader;
        int lodCount = this.objectDesc.lodCount;
        lODCullingShader.SetVector("_CameraPos", camPos);
        lODCullingShader.SetVector("_CameraFwd", camFwd);
        lODCullingShader.SetFloat("_CullingDot", camCullDot);
        lODCullingShader.SetFloat("_PlanetRadius", planetRadius);
        lODCullingShader.SetFloat("_CullingRadius", cullingRadius);
        lODCullingShader.SetFloat("_CullingHeight", this.objectDesc.cullingHeight);
        lODCullingShader.SetInt("_LODCount", lodCount);
        // All four distances are read whatever lodCount is, so objectDesc.lodDistances needs at
        // least four entries.
        lODCullingShader.SetFloat("_LOD_0_Dist", this.objectDesc.lodDistances[0]);
        lODCullingShader.SetFloat("_LOD_1_Dist", this.objectDesc.lodDistances[1]);
        lODCullingShader.SetFloat("_LOD_2_Dist", this.objectDesc.lodDistances[2]);
        lODCullingShader.SetFloat("_LOD_3_Dist", this.objectDesc.lodDistances[3]);
        lODCullingShader.SetBuffer(this.csKernelId, "_InstBuffer", this.instBuffer);
        if (lodCount > 0)
        {
            lODCullingShader.SetBuffer(this.csKernelId, "_LOD_0_ID_Buffer", this.lodBatches[0].idBuffer);
        }
        if (lodCount > 1)
        {
            lODCullingShader.SetBuffer(this.csKernelId, "_LOD_1_ID_Buffer", this.lodBatches[1].idBuffer);
        }
        if (lodCount > 2)
        {
            lODCullingShader.SetBuffer(this.csKernelId, "_LOD_2_ID_Buffer", this.lodBatches[2].idBuffer);
        }
        if (lodCount > 3)
        {
            lODCullingShader.SetBuffer(this.csKernelId, "_LOD_3_ID_Buffer", this.lodBatches[3].idBuffer);
        }
        for (int i = 0; i < lodCount; i++)
        {
            // Resetting the counters empties last frame's culling results before the kernel
            // appends new ones.
            this.lodBatches[i].idBuffer.SetCounterValue(0u);
        }
        // For example, 1000 used slots with 64 threads per group gives ceil(15.625) = 16 groups.
        lODCullingShader.Dispatch(this.csKernelId, Mathf.Max(1, Mathf.CeilToInt((float)this.instCursor / (float)this.csThreads)), 1, 1);
        for (int j = 0; j < lodCount; j++)
        {
            this.lodBatches[j].SetAdditionalBuffer("_AnimBuffer", animBuffer);
            // The scale flag and both buffers are rebound on every render, since animBuffer
            // arrives with each call.
            this.lodBatches[j].SetAdditionalFloat("_UseScale", 1f);
            this.lodBatches[j].SetAdditionalBuffer("_ScaleBuffer", this.scaleBuffer);
            this.lodBatches[j].Render();
        }
    }
}

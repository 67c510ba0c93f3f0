/*
 * Holds per-frame vertex animation data as one flat float array and mirrors it into a
 * ComputeBuffer for shaders. Expand sets the layout and reallocates the array, SetBufferData
 * uploads it, and SetToAnimMaterial passes the layout and buffer to a material. Import and Export
 * read and write the same binary layout, and LoadFromFile and SaveToFile wrap them with file
 * handling.
 */
using System;
using System.IO;
using UnityEngine;

public class VertaBuffer
{
    public VertType vertexType;
    /// <summary>
    /// Floats per vertex, taken from the numeric value of vertexType.
    /// </summary>
    public int vertexSize;
    public int vertexCount;
    public int frameCount;
    /// <summary>
    /// Floats in one frame; frames are stored back to back, so frame f starts at index f *
    /// frameStride.
    /// </summary>
    public int frameStride;
    public int dataLength;
    public int memSize;
    public float[] data;
    
    public ComputeBuffer cbuffer;

    public VertaBuffer()
    {
        vertexType = VertType.VN;
        vertexSize = (int)vertexType;
    }

    /// <summary>
    /// Example: vertexSize 6 with 100 vertices and 30 frames gives frameStride 600, dataLength
    /// 18000 and memSize 72000 bytes. Old floats are kept only when the type is unchanged, copying
    /// the first min(old, new) of them; a zero length leaves data null. The GPU buffer is rebuilt
    /// only if one already existed; otherwise SetBufferData creates it later.
    /// </summary>
    public void Expand(VertType _vertexType, int _vertexCount, int _frameCount)
    {
        bool vertexTypeChanged = _vertexType != vertexType;

        vertexType = _vertexType;
        vertexSize = (int)_vertexType;
        vertexCount = _vertexCount;
        frameCount = _frameCount;
        frameStride = vertexCount * vertexSize;
        dataLength = frameStride * frameCount;
        memSize = dataLength * 4;

        if (dataLength > 0)
        {
            float[] oldData = new float[dataLength];
            if (data != null && !vertexTypeChanged)
            {
                Array.Copy(data, oldData, data.Length < dataLength ? data.Length : dataLength);
            }
            data = oldData;
        }
        else
        {
            data = null;
        }

        if (cbuffer != null)
        {
            cbuffer.Release();
            cbuffer = null;

            if (data != null)
            {
                cbuffer = new ComputeBuffer(dataLength, 4);
                cbuffer.SetData(data);
            }
        }
    }

    public void FreeArray()
    {
        data = null;
    }

    public void FreeBuffer()
    {
        if (cbuffer != null)
        {
            cbuffer.Release();
            cbuffer = null;
        }
    }

    public void Free()
    {
        FreeArray();
        FreeBuffer();

        vertexType = VertType.VN;
        vertexSize = (int)vertexType;
        vertexCount = 0;
        frameCount = 0;
        frameStride = 0;
        dataLength = 0;
        memSize = 0;
    }

    public void Reset()
    {
        FreeArray();
        FreeBuffer();

        vertexType = VertType.VN;
        vertexSize = (int)vertexType;
        vertexCount = 0;
        frameCount = 0;
        frameStride = 0;
        dataLength = 0;
        memSize = 0;
    }

    /// <summary>
    /// Reuses the buffer when its element count matches the array, and otherwise rebuilds it with
    /// dataLength four-byte elements. With no array, any existing buffer is released and no new one
    /// is made.
    /// </summary>
    public void SetBufferData()
    {
        // 如果已存在cbuffer的情况下，数据数组改变，则清除cbuffer
        if (cbuffer != null)
        {
            if (data != null && cbuffer.count == data.Length)
            {
                cbuffer.SetData(data);
            }
            else
            {
                cbuffer.Release();
                cbuffer = null;
            }
        }

        if(cbuffer == null && data != null)
        {
            cbuffer = new ComputeBuffer(dataLength, 4);
            cbuffer.SetData(data);
        }
    }

    /// <summary>
    /// Call SetBufferData first so _VertaBuffer receives a live buffer.
    /// </summary>
    public void SetToAnimMaterial(Material mat)
    {
        if (mat != null)
        {
            mat.SetInt("_VertexSize", vertexSize);
            mat.SetInt("_VertexCount", vertexCount);
            mat.SetInt("_FrameCount", frameCount);
            mat.SetBuffer("_VertaBuffer", cbuffer);
        }
    }

    /// <summary>
    /// Reads the layout Export writes: an ignored int, the type, vertex count and frame count, then
    /// dataLength floats. Free runs first, so Expand allocates a fresh array and makes no GPU
    /// buffer. A zero vertex or frame count leaves data null, and the loop then throws.
    /// </summary>
    public void Import(BinaryReader r)
    {
        r.ReadInt32(); // int enabled;

        VertType    vType   = (VertType)r.ReadInt32();
        int         vCount  = r.ReadInt32();
        int         fCount  = r.ReadInt32();

        Free();
        Expand(vType, vCount, fCount);

        for (int i = 0; i < data.Length; i++)
        {
            data[i] = r.ReadSingle();
        }
    }

    public void Export(BinaryWriter w) 
    {
        w.Write(0); // int enabled;
        w.Write((int)vertexType);
        w.Write(vertexCount);
        w.Write(frameCount);

        for (int i = 0; i < data.Length; i++)
        {
            w.Write(data[i]);
        }
    }

    public void SaveToFile(string filename)
    {
        try
        {
            FileInfo file = new FileInfo(filename);
            // Creates the parent directory if needed, and FileMode.Create overwrites any existing
            // file. Failures are logged, not thrown.
            if (!Directory.Exists(file.Directory.FullName))
            {
                Directory.CreateDirectory(file.Directory.FullName);
            }

            using (FileStream fs = new FileStream(filename, FileMode.Create))
            {
                using (BinaryWriter w = new BinaryWriter(fs))
                {
                    Export(w);
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
    }

    /// <summary>
    /// A missing file or any failure leaves the buffer freed and returns false.
    /// </summary>
    public bool LoadFromFile(string filename)
    {
        if (File.Exists(filename))
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open))
                {
                    using (BinaryReader r = new BinaryReader(fs))
                    {
                        Import(r);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Free();
                Debug.LogError(ex);
                return false;
            }
        }

        Free();
        return false;
    }
}

/*
 * Holds mesh geometry in plain arrays and moves it between a binary asset and a Unity Mesh. Load
 * reads the asset's byte stream, sizes the arrays through InitMeshData, then fills positions, the
 * optional channels and each submesh's triangle list in a fixed order. InitMeshData(Mesh) takes
 * the same arrays from an existing Mesh, and FillMesh writes them into a Mesh for rendering. The
 * static factories return null when loading fails.
 */
using System;
using System.IO;
using UnityEngine;
using Unity.Collections;
using UnityEngine.Rendering;

public class MeshData
{
    /// <summary>
    /// The per-vertex arrays run in parallel, indexed by vertex; any optional channel, normals
    /// through uv4s, is null when absent.
    /// </summary>
    public Vector3[] vertices;
    public Vector3[] normals;
    public Vector4[] tangents;
    public Color[] colors;
    public Vector2[] uvs;
    public Vector2[] uv2s;
    public Vector2[] uv3s;
    public Vector2[] uv4s;

    /// <summary>
    /// One triangle index list per submesh, with three entries per triangle.
    /// </summary>
    public int[][] indices;

    /// <summary>
    /// Throws if vertices is null, as it is before any InitMeshData or after Free; submeshCount and
    /// faceCount likewise need indices.
    /// </summary>
    public int vertexCount
    {
        get { return vertices.Length; }
    }
    
    public int submeshCount
    {
        get { return indices.Length; }
    }
    /// <summary>
    /// Counts whole triangles per submesh: submeshes with 36 and 7 indices give 12 + 2 = 14,
    /// because integer division drops the stray index.
    /// </summary>
    public int faceCount
    {
        get 
        {
            int cnt = 0;
            for (int i = 0; i < indices.Length; ++i)
            {
                cnt += indices[i].Length / 3;
            }
            return cnt;
        }
    }

    public static MeshData LoadFromResource(string resPath)
    {
        var meshData = new MeshData();
        if (meshData.Load(resPath))
        {
            return meshData;
        }

        return null;
    }

    public static MeshData CreateFromAsset(MeshDataAsset asset)
    {
        var meshData = new MeshData();
        if(meshData.Load(asset))
        {
            return meshData;
        }

        return null;
    }

    /// <summary>
    /// Allocates zero-filled arrays, and each indices entry stays null until Load fills it.
    /// </summary>
    public void InitMeshData(int _vtxCnt, int _subCnt, bool _hasNormal, bool _hasTangent, bool _hasColor, bool _hasUv, bool _hasUv2, bool _hasUv3, bool _hasUv4)
    {
        vertices   = null;
        normals    = null;
        tangents   = null;
        colors     = null;
        uvs        = null;
        uv2s       = null;
        uv3s       = null;
        uv4s       = null;
        indices    = null;

        vertices   = new Vector3[_vtxCnt];
        if (_hasNormal) normals    = new Vector3[_vtxCnt];
        if (_hasTangent) tangents  = new Vector4[_vtxCnt];
        if (_hasColor) colors     = new Color[_vtxCnt];
        if (_hasUv) uvs        = new Vector2[_vtxCnt];
        if (_hasUv2) uv2s       = new Vector2[_vtxCnt];
        if (_hasUv3) uv3s       = new Vector2[_vtxCnt];
        if (_hasUv4) uv4s       = new Vector2[_vtxCnt];

        indices    = new int [_subCnt][];
    }

    /// <summary>
    /// A channel is taken only when its length equals the vertex count, so empty or mismatched
    /// channels stay null and the arrays remain parallel.
    /// </summary>
    public void InitMeshData(Mesh refMesh)
    {
        vertices   = null;
        normals    = null;
        tangents   = null;
        colors     = null;
        uvs        = null;
        uv2s       = null;
        uv3s       = null;
        uv4s       = null;
        
        if (indices != null)
        {
            for (int i = 0; i < indices.Length; ++i)
            {
                indices[i] = null;
            }
            indices= null;
        }

        int vertCnt = refMesh.vertexCount;
        vertices = refMesh.vertices;
        if (refMesh.normals   != null && refMesh.normals.Length   == vertCnt) normals   = refMesh.normals;
        if (refMesh.tangents  != null && refMesh.tangents.Length  == vertCnt) tangents  = refMesh.tangents;
        if (refMesh.colors    != null && refMesh.colors.Length    == vertCnt) colors    = refMesh.colors;
        if (refMesh.uv        != null && refMesh.uv.Length        == vertCnt) uvs       = refMesh.uv;
        if (refMesh.uv2       != null && refMesh.uv2.Length       == vertCnt) uv2s      = refMesh.uv2;
        if (refMesh.uv3       != null && refMesh.uv3.Length       == vertCnt) uv3s      = refMesh.uv3;
        if (refMesh.uv4       != null && refMesh.uv4.Length       == vertCnt) uv4s      = refMesh.uv4;

        indices = new int[refMesh.subMeshCount][];
        for (int i = 0; i < refMesh.subMeshCount; ++i)
        {
            indices[i] = refMesh.GetTriangles(i);
        }
    }

    public void Free()
    {
        vertices = null;
        normals  = null;
        tangents = null;
        colors   = null;
        uvs      = null;
        uv2s     = null;
        uv3s     = null;
        uv4s     = null;

        if (indices != null)
        {
            for (int i = 0; i < indices.Length; ++i)
            {
                indices[i] = null;
            }
            indices = null;
        }
    }

    /// <summary>
    /// Clear comes first so the new vertex data is not checked against the old triangles.
    /// subMeshCount is set before SetTriangles so every submesh index j is valid. Needs indices
    /// set, so call this after InitMeshData or Load.
    /// </summary>
    public void FillMesh(Mesh mesh)
    {
        mesh.Clear();
        mesh.vertices  = vertices;
        mesh.normals   = normals;
        mesh.tangents  = tangents;
        mesh.colors    = colors;
        mesh.uv        = uvs;
        mesh.uv2       = uv2s;
        mesh.uv3       = uv3s;
        mesh.uv4       = uv4s;

        mesh.subMeshCount = indices.Length;
        for (var j = 0; j < indices.Length; ++j)
        {
            mesh.SetTriangles(indices[j], j);
        }
    }

    /// <summary>
    /// Expected layout, as BinaryReader reads it: an int vertex count, one ignored int, an int
    /// submesh count, that many ignored ints, and seven flag bytes (normals, tangents, colors, uv
    /// to uv4). Then come floats for positions (3 each), normals (3), tangents (4), colors (4,
    /// rgba) and each uv set (2). Last, each submesh has an int count followed by that many int
    /// indices. Example: 3 vertices with normals and uv plus one 3-index submesh take 23 + 36 + 36
    /// + 24 + 16 = 135 bytes.
    /// </summary>
    public bool Load(MeshDataAsset asset)
    {
        try
        {
            using (var memStream = new MemoryStream(asset.bytes))
            {
                using (var reader = new BinaryReader(memStream))
                {
                    int     vCount      = reader.ReadInt32();
                    reader.ReadInt32();
                    int     sCount      = reader.ReadInt32();
                    for (int i = 0; i < sCount; ++i)
                    {
                        reader.ReadInt32();
                    }

                    bool    hasNormals  = reader.ReadBoolean();
                    bool    hasTangents = reader.ReadBoolean();
                    bool    hasColors   = reader.ReadBoolean();
                    bool    hasUvs      = reader.ReadBoolean();
                    bool    hasUvs2     = reader.ReadBoolean();
                    bool    hasUvs3     = reader.ReadBoolean();
                    bool    hasUvs4     = reader.ReadBoolean();

                    // The flags decide which arrays exist, and later loops read a channel only
                    // when its array is non-null, so the flags and the stream must agree.
                    InitMeshData(vCount, sCount, hasNormals, hasTangents, hasColors, hasUvs, hasUvs2, hasUvs3, hasUvs4);

                    // vertices
                    for (int vi = 0; vi < vCount; ++vi)
                    {
                        vertices[vi].x = reader.ReadSingle();
                        vertices[vi].y = reader.ReadSingle();
                        vertices[vi].z = reader.ReadSingle();
                    }

                    if (normals != null)
                    {
                        for (int vi = 0; vi < vCount; ++vi)
                        {
                            normals[vi].x = reader.ReadSingle();
                            normals[vi].y = reader.ReadSingle();
                            normals[vi].z = reader.ReadSingle();
                        }
                    }

                    if (tangents != null)
                    {
                        for (int vi = 0; vi < vCount; ++vi)
                        {
                            tangents[vi].x = reader.ReadSingle();
                            tangents[vi].y = reader.ReadSingle();
                            tangents[vi].z = reader.ReadSingle();
                            tangents[vi].w = reader.ReadSingle();
                        }
                    }

                    if (colors != null)
                    {
                        for (int vi = 0; vi < vCount; ++vi)
                        {
                            colors[vi].r = reader.ReadSingle();
                            colors[vi].g = reader.ReadSingle();
                            colors[vi].b = reader.ReadSingle();
                            colors[vi].a = reader.ReadSingle();
                        }
                    }

                    if (uvs != null)
                    {
                        for (int vi = 0; vi < vCount; ++vi)
                        {
                            uvs[vi].x = reader.ReadSingle();
                            uvs[vi].y = reader.ReadSingle();
                        }
                    }

                    if (uv2s != null)
                    {
                        for (int vi = 0; vi < vCount; ++vi)
                        {
                            uv2s[vi].x = reader.ReadSingle();
                            uv2s[vi].y = reader.ReadSingle();
                        }
                    }

                    if (uv3s != null)
                    {
                        for (int vi = 0; vi < vCount; ++vi)
                        {
                            uv3s[vi].x = reader.ReadSingle();
                            uv3s[vi].y = reader.ReadSingle();
                        }
                    }

                    if (uv4s != null)
                    {
                        for (int vi = 0; vi < vCount; ++vi)
                        {
                            uv4s[vi].x = reader.ReadSingle();
                            uv4s[vi].y = reader.ReadSingle();
                        }
                    }
                    
                    // Each submesh's index count is read from the stream, so submeshes can differ
                    // in size.
                    for (int si = 0; si < sCount; ++si)
                    {
                        int indexCount = reader.ReadInt32();
                        indices[si] = new int[indexCount];
                        for (int fi = 0; fi < indexCount; ++fi)
                        {
                            indices[si][fi] = reader.ReadInt32();
                        }
                    }

                    reader.Close();
                }
                memStream.Close();
            }

            return true;
        }
        catch (Exception ex)
        {
            // A short stream, a bad count or another read error lands here, and the fields keep
            // whatever was allocated and partly read before the failure.
            Debug.LogError("MeshData loading failed:\r\n" + ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// resPath goes through Resources.Load, so it is relative to a Resources folder and omits the
    /// extension. A missing resource, or one that is not a MeshDataAsset, returns false without
    /// reading anything.
    /// </summary>
    public bool Load(string resPath)
    {
        var asset = Resources.Load<MeshDataAsset>(resPath);
        if (asset == null)
        {
            Debug.LogError("MeshData loading failed: Resource path is invalid");
            return false;
        }

        return Load(asset);
    }
}

/*
 * Holds settings for baking a target's meshes and animation clips into mesh data and vertex
 * animation output at a fixed 30 frames per second. SubmeshDesc and MeshDesc describe renderer
 * meshes. Their currentMesh bakes a skinned renderer's current pose into one static mesh shared by
 * every instance. That shared mesh is destroyed when any recorder is destroyed and recreated on
 * next use.
 */
using System.Collections.Generic;
using UnityEngine;

public class VertaRecorder : MonoBehaviour
{
    [Header("Target Settings")]
    public GameObject target;
    public int lod = 0;
    public bool includeInvisible = false;

    [Header("Mesh Settings")]
    public bool meshTangents = true;
    public bool meshColors = true;
    public bool meshUv1 = true;
    public bool meshUv2 = true;
    public bool meshUv3 = true;
    public bool meshUv4 = true;

    [Header("Animations")]
    public AnimationClip[] clips;

    [Header("Verta Settings")]
    public bool vertaTangents = false;
    public bool vertaColors = false;

    [Header("Output Settings")]
    public string meshDataPath = "Resources/Entities/MeshDatas/";
    public string vertaPath = "Verta/";

    VertaBuffer vaBuffer = null;
    /// <summary>
    /// Static, so every recorder and descriptor reuses one mesh. Each currentMesh call on a skinned
    /// renderer clears and overwrites it, so a returned mesh stays valid only until the next such
    /// call.
    /// </summary>
    static Mesh bakedMesh;

    public const float kFrameRate = 30;

    public void DestroyTempBakedMesh()
    {
        if (bakedMesh != null)
        {
            DestroyImmediate(bakedMesh);
            bakedMesh = null;
        }
    }

    void Start()
    {

    }

    void OnDestroy()
    {
        DestroyTempBakedMesh();
    }

    public class SubmeshDesc
    {
        public Renderer renderer;
        public Mesh sharedMesh;
        public int subIndex;

        public int meshVertexOffset;
        public int meshVertexCount;
        
        public List<int> indices;

        public Material material;

        /// <summary>
        /// For a SkinnedMeshRenderer this bakes the current pose; otherwise, including a null
        /// renderer, it returns sharedMesh unchanged.
        /// </summary>
        public Mesh currentMesh
        {
            get 
            {
                SkinnedMeshRenderer sr = renderer as SkinnedMeshRenderer;
                if (sr != null)
                {
                    if (bakedMesh == null)
                    {
                        bakedMesh = new Mesh();
                    }

                    bakedMesh.Clear();

                    sr.BakeMesh(bakedMesh);

                    return bakedMesh;
                }

                return sharedMesh;
            }
          
        }
    }

    public class MeshDesc
    {
        public Renderer renderer;
        public Mesh sharedMesh;

        public int vertexOffset;
        public int vertexCount;

        /// <summary>
        /// Follows the same baking rule as SubmeshDesc.currentMesh and overwrites the same static
        /// mesh.
        /// </summary>
        public Mesh currentMesh
        {
            get
            {
                SkinnedMeshRenderer sr = renderer as SkinnedMeshRenderer;
                if (sr != null)
                {
                    if (bakedMesh == null)
                    {
                        bakedMesh = new Mesh();
                    }

                    bakedMesh.Clear();

                    sr.BakeMesh(bakedMesh);

                    return bakedMesh;
                }

                return sharedMesh;
            }
        }
    }
}

/*
 * Loads a MeshDataAsset into a runtime Mesh and draws it every frame without a MeshRenderer.
 * RefreshMesh rebuilds only when the assigned asset differs from the one last loaded: at Start,
 * and in Update when autoRefresh is on. Each frame, every submesh that has a material in the asset
 * is drawn with Graphics.DrawMesh, with an override material taking priority.
 */
using UnityEngine;
using Unity.Collections;
using UnityEngine.Rendering;

public class MeshDataRenderer : MonoBehaviour
{
    public MeshDataAsset meshAsset;
    public string vertaPath;

    public Mesh generatedMesh;

    public Material[] overrideMaterials;

    MeshData meshData;
    Mesh mesh;
    /// <summary>
    /// The asset the current mesh was built from; comparing it with meshAsset is how changes are
    /// detected.
    /// </summary>
    MeshDataAsset _asset;

    public bool castShadows = true;
    public bool receiveShadows = true;

    public bool autoRefresh = false;

    void Start()
    {
        RefreshMesh();
    }

    void OnDestroy()
    {
        FreeMesh();
    }

    /// <summary>
    /// A Mesh made with new must be destroyed explicitly, so it is destroyed here rather than just
    /// dropped.
    /// </summary>
    void FreeMesh()
    {
        if (mesh != null)
        {
            MonoBehaviour.Destroy(mesh);
            mesh = null;
        }

        if (meshData != null)
        {
            meshData.Free();
            meshData = null;
        }
    }

    void RefreshMesh()
    {
        if (_asset != meshAsset)
        {
            FreeMesh();

            if (meshAsset != null)
            {
                meshData = new MeshData();
                meshData.Load(meshAsset);

                mesh = new Mesh();
                mesh.name = meshAsset.name;
                meshData.FillMesh(mesh);

                generatedMesh = mesh;
            }

            // Recorded even when meshAsset is null, so clearing the field frees the mesh once and
            // then stops rebuilding.
            _asset = meshAsset;
        }
    }

    void Update()
    {
        if (autoRefresh && _asset != meshAsset)
        {
            RefreshMesh();

            generatedMesh = mesh;
        }

        if (mesh == null || _asset == null || _asset.materials == null)
        {
            return;
        }

        // Submeshes beyond the asset's materials array are skipped, even if an override material
        // exists for them.
        for(var i = 0; i < mesh.subMeshCount; ++i)
        {
            if(i >= _asset.materials.Length)
            {
                break;
            }

            if(overrideMaterials != null && 
               overrideMaterials.Length > i && 
               overrideMaterials[i] != null)
            {
                Graphics.DrawMesh(
                    mesh,
                    transform.localToWorldMatrix,
                    overrideMaterials[i],
                    gameObject.layer,
                    null,
                    i,
                    null,
                    castShadows,
                    receiveShadows);
            }
            else
            {
                Graphics.DrawMesh(
                    mesh,
                    transform.localToWorldMatrix,
                    _asset.materials[i],
                    gameObject.layer,
                    null,
                    i,
                    null,
                    castShadows,
                    receiveShadows);
            }
        }
    }
}

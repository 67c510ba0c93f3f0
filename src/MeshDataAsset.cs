/*
 * Stores the byte stream MeshData.Load parses, plus materials indexed by submesh.
 */
using UnityEngine;

public class MeshDataAsset : ScriptableObject
{
    public byte[] bytes;
    public Material[] materials;
}

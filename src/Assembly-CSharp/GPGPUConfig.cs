/*
 * An asset that only holds references to two compute shaders for other code to use.
 */
using System;
using UnityEngine;

public class GPGPUConfig : ScriptableObject
{
	public ComputeShader DysonSwarmShader;

	public ComputeShader LODCullingShader;
}

/*
 * Draws one mesh by indirect GPU instancing, using private copies of the given materials. The
 * constructor makes an append buffer of capacity 4-byte ids and binds it, with the shared instance
 * buffer, to each copy. Render copies that buffer's element count into the shared argument buffer
 * and issues one indirect draw per submesh. Free releases only what this object created.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class BatchRenderer
{
	public Mesh mesh;

	public Material[] materials;

	public int lod;

	public int capacity;

	public ComputeBuffer idBuffer;

	public ComputeBuffer instBuffer;

	public ComputeBuffer argBuffer;

	public int argOffset;

	public VertaBuffer vertaBuffer;

	public Bounds bounds;

	public BatchRenderer(Mesh _mesh, Material[] _materials, int _lod, int _capacity, ComputeBuffer _instBuffer, ComputeBuffer _argBuffer, int _argOffset, VertaBuffer _vertaBuffer)
	{
		this.mesh = _mesh;
		// Each material is copied, so binding this renderer's buffers leaves the source materials
		// untouched.
		this.materials = new Material[_materials.Length];
		for (int i = 0; i < _materials.Length; i++)
		{
			this.materials[i] = new Material(_materials[i]);
		}
		this.lod = _lod;
		this.capacity = _capacity;
		this.instBuffer = _instBuffer;
		this.argBuffer = _argBuffer;
		this.argOffset = _argOffset;
		this.vertaBuffer = _vertaBuffer;
		this.idBuffer = new ComputeBuffer(_capacity, 4, ComputeBufferType.Append);
		// A 100000-unit box around the origin, so Unity's bounds culling never drops the indirect
		// draw.
		this.bounds = new Bounds(Vector3.zero, new Vector3(100000f, 100000f, 100000f));
		if (this.vertaBuffer != null)
		{
			this.vertaBuffer.SetBufferData();
		}
		for (int i = 0; i < this.materials.Length; i++)
		{
			this.materials[i].SetBuffer("_IdBuffer", this.idBuffer);
			this.materials[i].SetBuffer("_InstBuffer", this.instBuffer);
			if (this.vertaBuffer != null)
			{
				this.vertaBuffer.SetToAnimMaterial(this.materials[i]);
			}
		}
	}

	public void SetAdditionalFloat(string name, float value)
	{
		for (int i = 0; i < this.materials.Length; i++)
		{
			this.materials[i].SetFloat(name, value);
		}
	}

	public void SetAdditionalBuffer(string name, ComputeBuffer buffer)
	{
		if (buffer == null)
		{
			return;
		}
		for (int i = 0; i < this.materials.Length; i++)
		{
			this.materials[i].SetBuffer(name, buffer);
		}
	}

	public void Render()
	{
		// Only submeshes that have a matching material are drawn.
		int subCount = (this.materials.Length < this.mesh.subMeshCount) ? this.materials.Length : this.mesh.subMeshCount;
		for (int i = 0; i < subCount; i++)
		{
			// Each submesh owns five uints in argBuffer from argOffset + i*5, and the second is
			// the instance count, so the append buffer's count becomes the number of instances
			// drawn. Offsets are in bytes: argOffset 10 and i 1 give the count at byte 64 and the
			// args at byte 60.
			ComputeBuffer.CopyCount(this.idBuffer, this.argBuffer, (this.argOffset + i * 5 + 1) * 4);
			Graphics.DrawMeshInstancedIndirect(this.mesh, i, this.materials[i], this.bounds, this.argBuffer, (this.argOffset + i * 5) * 4, null, ShadowCastingMode.On, true);
		}
	}

	public void Free()
	{
		if (this.idBuffer != null)
		{
			this.idBuffer.Release();
			this.idBuffer = null;
		}
		if (this.materials != null)
		{
			for (int i = 0; i < this.materials.Length; i++)
			{
				UnityEngine.Object.Destroy(this.materials[i]);
			}
			this.materials = null;
		}
		// instBuffer, argBuffer and vertaBuffer were passed in, so they are only dropped here, not
		// released.
		this.mesh = null;
		this.instBuffer = null;
		this.argBuffer = null;
		this.vertaBuffer = null;
	}
}

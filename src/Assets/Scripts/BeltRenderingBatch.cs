/*
 * Keeps belt anchors in a CPU array mirrored into a GPU compute buffer and draws them as one
 * instanced mesh per anchor group. Anchors are handled in groups of nodeWidth consecutive slots:
 * AddNode fills a group, RemoveNode empties it and queues its slots for reuse, and Draw issues an
 * indirect draw with one instance per group. Each change uploads just the touched group, and a
 * capacity change re-creates the GPU buffer.
 */
using UnityEngine;

public class BeltRenderingBatch
{
	public int batchIndex;

	public BeltAnchor[] nodePool;

	public int nodeCursor;

	private int nodeCapacity;

	private int[] nodeRecycle;

	private int nodeRecycleCursor;

	public ComputeBuffer computeBuffer;

	private ComputeBuffer argBuffer;

	private uint[] argArray;

	private Material beltMat;

	public int nodeWidth = 2;

	public BeltRenderingBatch(int _batchIndex, int _nodeWidth)
	{
		SetCapacity(128);
		argBuffer = new ComputeBuffer(5, 4, ComputeBufferType.IndirectArguments);
		argArray = new uint[5];
		batchIndex = _batchIndex;
		nodeWidth = _nodeWidth;
	}

	public void Free()
	{
		nodePool = null;
		nodeRecycle = null;
		nodeCursor = 0;
		nodeCapacity = 0;
		nodeRecycleCursor = 0;
		if (computeBuffer != null)
		{
			computeBuffer.Release();
			computeBuffer = null;
		}
		if (argBuffer != null)
		{
			argBuffer.Release();
			argBuffer = null;
		}
		if (beltMat != null)
		{
			Object.Destroy(beltMat);
			beltMat = null;
		}
		argArray = null;
	}

	/// <summary>
	/// Allocates new arrays, copies min(old, new) anchors, then rebuilds the GPU buffer with a
	/// 32-byte stride and uploads the first nodeCursor entries.
	/// </summary>
	private void SetCapacity(int newCapacity)
	{
		BeltAnchor[] array = nodePool;
		nodePool = new BeltAnchor[newCapacity];
		nodeRecycle = new int[newCapacity];
		if (array != null)
		{
			System.Array.Copy(array, nodePool, (newCapacity <= nodeCapacity) ? newCapacity : nodeCapacity);
		}
		nodeCapacity = newCapacity;
		if (computeBuffer != null)
		{
			computeBuffer.Release();
			computeBuffer = null;
		}
		computeBuffer = new ComputeBuffer(nodeCapacity, 32, ComputeBufferType.Default);
		computeBuffer.SetData(nodePool, 0, 0, nodeCursor);
	}

	public int AddNode(BeltAnchor[] nodes)
	{
		// Reuse path: the last queued slot is rounded down to its group start, so with nodeWidth 2
		// a queued 5 gives group 4–5.
		if (nodeRecycleCursor > 0)
		{
			int num = nodeRecycle[nodeRecycleCursor - 1];
			num = num / nodeWidth * nodeWidth;
			for (int i = 0; i < nodeWidth; i++)
			{
				nodePool[num + i].t = nodes[i].t;
				nodePool[num + i].pos = nodes[i].pos;
				nodePool[num + i].rot = nodes[i].rot;
			}
			nodeRecycleCursor -= nodeWidth;
			computeBuffer.SetData(nodePool, num, num, nodeWidth);
			return num;
		}
		int num2 = nodeCursor;
		for (int j = 0; j < nodeWidth; j++)
		{
			// nodeCursor advances before each write and growth runs when it reaches capacity, so
			// the slot being written always exists. With capacity 128, cursor 126 and width 2, the
			// second step hits 128, doubles to 256, then writes index 127.
			nodeCursor++;
			if (nodeCursor == nodeCapacity)
			{
				SetCapacity(nodeCapacity * 2);
			}
			nodePool[num2 + j].t = nodes[j].t;
			nodePool[num2 + j].pos = nodes[j].pos;
			nodePool[num2 + j].rot = nodes[j].rot;
		}
		computeBuffer.SetData(nodePool, num2, num2, nodeWidth);
		return num2;
	}

	public void RemoveNode(int index)
	{
		// Any index inside a group maps to the group start, and only anchors with t above 1 are
		// emptied.
		index = index / nodeWidth * nodeWidth;
		if (nodePool[index].t > 1f)
		{
			for (int num = nodeWidth - 1; num >= 0; num--)
			{
				nodePool[index + num].SetEmpty();
				// Slots are queued from the group's end back to its start, so the last queued
				// entry is the start that AddNode reads.
				nodeRecycle[nodeRecycleCursor++] = index + num;
			}
			computeBuffer.SetData(nodePool, index, index, nodeWidth);
			// Once every used slot is queued, the pool resets to empty and appending starts again
			// from index 0.
			if (nodeRecycleCursor >= nodeCursor)
			{
				System.Array.Clear(nodePool, 0, nodeCapacity);
				System.Array.Clear(nodeRecycle, 0, nodeCapacity);
				nodeCursor = 0;
				nodeRecycleCursor = 0;
				computeBuffer.SetData(nodePool, 0, 0, nodeCapacity);
			}
		}
	}

	public void RefreshData()
	{
		computeBuffer.SetData(nodePool, 0, 0, nodeCapacity);
	}

	public void Draw(Camera _cam)
	{
		if (nodeCursor - nodeRecycleCursor > 0)
		{
			Mesh mesh = Configs.builtin.beltMesh[batchIndex];
			uint indexCount = mesh.GetIndexCount(0);
			if (beltMat == null)
			{
				Material material = Configs.builtin.beltMat[batchIndex];
				beltMat = Object.Instantiate(material);
			}
			beltMat.SetBuffer("_Buffer", computeBuffer);
			argArray[0] = indexCount;
			// One instance per group; the count includes emptied groups, since it uses nodeCursor.
			argArray[1] = (uint)(nodeCursor / nodeWidth);
			argArray[2] = 0u;
			argArray[3] = 0u;
			argArray[4] = 0u;
			argBuffer.SetData(argArray);
			// The 10000-unit bounds centred at the origin keep Unity from culling the batch.
			Graphics.DrawMeshInstancedIndirect(mesh, 0, beltMat, new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), argBuffer);
		}
	}
}

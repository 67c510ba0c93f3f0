/*
 * Stores cargo entries in a growable array whose freed slots are queued in a ring buffer,
 * recycleIds, for reuse. The live part of the queue runs from recycleBegin to recycleEnd and is
 * indexed with poolCapacity - 1 as a mask. This only works while poolCapacity is a power of two,
 * which doubling and Import keep true. Draw uploads the first cursor entries to a compute buffer
 * every frame and renders them with one indirect instanced call. While temp mode is on,
 * RemoveCargo also records each removed item in tmpCargos. Export and Import write and read the
 * pool, the counters and the queue in one binary layout.
 */
using UnityEngine;

public class CargoContainer
{
	public int cursor;

	public Cargo[] cargoPool;

	private int[] recycleIds;

	/// <summary>
	/// Must stay a power of two, because the queue uses it as a bit mask.
	/// </summary>
	private int poolCapacity = 1024;

	private int recycleBegin;

	private int recycleEnd;

	public int[] tmpCargos;

	public int tmpCargoCount;

	public bool tmpEnabled;

	private uint[] argArray = new uint[5];

	public ComputeBuffer computeBuffer;

	private ComputeBuffer argBuffer;

	private Material cargoMatInst;

	public CargoContainer()
	{
		cargoPool = new Cargo[poolCapacity];
		recycleIds = new int[poolCapacity];
		computeBuffer = new ComputeBuffer(poolCapacity, 32);
		argBuffer = new ComputeBuffer(5, 4, ComputeBufferType.IndirectArguments);
		tmpCargos = new int[128];
	}

	/// <summary>
	/// Leaves the pool, queue and compute buffer unallocated; Import creates them.
	/// </summary>
	public CargoContainer(bool import)
	{
		argBuffer = new ComputeBuffer(5, 4, ComputeBufferType.IndirectArguments);
		tmpCargos = new int[128];
	}

	public void Free()
	{
		cargoPool = null;
		recycleIds = null;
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
		if (cargoMatInst != null)
		{
			Object.Destroy(cargoMatInst);
			cargoMatInst = null;
		}
		cursor = 0;
		recycleBegin = 0;
		recycleEnd = 0;
		tmpCargos = null;
		tmpCargoCount = 0;
		tmpEnabled = false;
	}

	public int AddCargo(Cargo cargo)
	{
		int num = recycleEnd - recycleBegin;
		if (num > 0)
		{
			// Takes the oldest freed slot first. With begin 3 and end 5 it uses recycleIds[3] and
			// moves begin to 4.
			int num2 = recycleBegin & (poolCapacity - 1);
			cargoPool[recycleIds[num2]] = cargo;
			recycleBegin++;
			if (recycleBegin == recycleEnd)
			{
				// An emptied queue resets both counters to 0. Otherwise, when begin reaches
				// capacity, both counters drop by capacity so their difference holds.
				recycleBegin = (recycleEnd = 0);
			}
			else if (recycleBegin == poolCapacity)
			{
				recycleBegin -= poolCapacity;
				recycleEnd -= poolCapacity;
			}
			return recycleIds[num2];
		}
		recycleBegin = (recycleEnd = 0);
		cargoPool[cursor++] = cargo;
		// Growth runs as soon as cursor reaches capacity, so cursor always stays below
		// poolCapacity, which Import also requires.
		if (cursor == poolCapacity)
		{
			Expand2x();
		}
		return cursor - 1;
	}

	public int AddCargo(int item, Vector3 pos, Quaternion rot)
	{
		int num = recycleEnd - recycleBegin;
		if (num > 0)
		{
			int num2 = recycleBegin & (poolCapacity - 1);
			int num3 = recycleIds[num2];
			cargoPool[num3].item = item;
			cargoPool[num3].position = pos;
			cargoPool[num3].rotation = rot;
			recycleBegin++;
			if (recycleBegin == recycleEnd)
			{
				recycleEnd = (recycleBegin = 0);
			}
			else if (recycleBegin == poolCapacity)
			{
				recycleBegin -= poolCapacity;
				recycleEnd -= poolCapacity;
			}
			return num3;
		}
		recycleEnd = (recycleBegin = 0);
		int num4 = cursor++;
		cargoPool[num4].item = item;
		cargoPool[num4].position = pos;
		cargoPool[num4].rotation = rot;
		if (cursor == poolCapacity)
		{
			Expand2x();
		}
		return num4;
	}

	/// <summary>
	/// Same slot choice as the other overloads, but it resets position to zero and rotation to
	/// identity.
	/// </summary>
	public int AddCargo(int item)
	{
		int num = recycleEnd - recycleBegin;
		if (num > 0)
		{
			int num2 = recycleBegin & (poolCapacity - 1);
			int num3 = recycleIds[num2];
			cargoPool[num3].item = item;
			cargoPool[num3].position.x = 0f;
			cargoPool[num3].position.y = 0f;
			cargoPool[num3].position.z = 0f;
			cargoPool[num3].rotation.x = 0f;
			cargoPool[num3].rotation.y = 0f;
			cargoPool[num3].rotation.z = 0f;
			cargoPool[num3].rotation.w = 1f;
			recycleBegin++;
			if (recycleBegin == recycleEnd)
			{
				recycleEnd = (recycleBegin = 0);
			}
			else if (recycleBegin == poolCapacity)
			{
				recycleBegin -= poolCapacity;
				recycleEnd -= poolCapacity;
			}
			return num3;
		}
		recycleEnd = (recycleBegin = 0);
		int num4 = cursor++;
		cargoPool[num4].item = item;
		cargoPool[num4].position.x = 0f;
		cargoPool[num4].position.y = 0f;
		cargoPool[num4].position.z = 0f;
		cargoPool[num4].rotation.x = 0f;
		cargoPool[num4].rotation.y = 0f;
		cargoPool[num4].rotation.z = 0f;
		cargoPool[num4].rotation.w = 1f;
		if (cursor == poolCapacity)
		{
			Expand2x();
		}
		return num4;
	}

	public void RemoveCargo(int index)
	{
		// Item 0 marks an empty slot. Removing an already empty slot, or removing after Free, does
		// nothing, so a slot is never queued twice.
		if (cargoPool != null && cargoPool[index].item != 0)
		{
			if (tmpEnabled)
			{
				AddTempCargo(cargoPool[index].item);
			}
			cargoPool[index].item = 0;
			int num = recycleEnd & (poolCapacity - 1);
			recycleIds[num] = index;
			recycleEnd++;
		}
	}

	/// <summary>
	/// Copies the cargo entries into an array twice as large and re-creates the compute buffer at
	/// the new size; Draw fills that buffer each frame.
	/// </summary>
	public void Expand2x()
	{
		int num = poolCapacity << 1;
		Cargo[] array = cargoPool;
		cargoPool = new Cargo[num];
		recycleIds = new int[num];
		System.Array.Copy(array, cargoPool, poolCapacity);
		poolCapacity = num;
		array = null;
		computeBuffer.Release();
		computeBuffer = new ComputeBuffer(poolCapacity, 32);
	}

	public void BeginTemp()
	{
		tmpEnabled = true;
		ClearTempCargos();
	}

	public void EndTemp()
	{
		tmpEnabled = false;
	}

	public void AddTempCargo(int item)
	{
		// tmpCargos has a fixed size of 128. An item past that hits the assertion and is not
		// stored.
		if (tmpCargoCount >= tmpCargos.Length)
		{
			Assert.CannotBeReached();
		}
		else
		{
			tmpCargos[tmpCargoCount++] = item;
		}
	}

	public void ClearTempCargos()
	{
		tmpCargoCount = 0;
		System.Array.Clear(tmpCargos, 0, tmpCargos.Length);
	}

	public void Draw(Camera _cam)
	{
		Mesh cargoMesh = Configs.builtin.cargoMesh;
		uint indexCount = cargoMesh.GetIndexCount(0);
		// Uploads every frame, because the add and remove methods change only the CPU array.
		computeBuffer.SetData(cargoPool, 0, 0, cursor);
		// Draws only when some slot below cursor is not queued as free. The instance count is
		// still cursor, so empty slots are instanced too.
		if (cursor - (recycleEnd - recycleBegin) > 0)
		{
			if (cargoMatInst == null)
			{
				cargoMatInst = Object.Instantiate(Configs.builtin.cargoMat);
			}
			cargoMatInst.SetBuffer("_Buffer", computeBuffer);
			cargoMatInst.SetTexture("_MainTex", GameMain.iconSet.texture);
			cargoMatInst.SetBuffer("_IndexBuffer", GameMain.iconSet.itemIconIndexBuffer);
			argArray[0] = indexCount;
			argArray[1] = (uint)cursor;
			argArray[2] = 0u;
			argArray[3] = 0u;
			argArray[4] = 0u;
			argBuffer.SetData(argArray);
			Graphics.DrawMeshInstancedIndirect(cargoMesh, 0, cargoMatInst, new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), argBuffer);
		}
	}

	public void Export(System.IO.BinaryWriter w)
	{
		// Layout: an int 0, capacity, cursor, begin, end, then cursor records of 32 bytes each (an
		// int and seven floats), then all poolCapacity queue ids.
		w.Write(0);
		w.Write(poolCapacity);
		w.Write(cursor);
		w.Write(recycleBegin);
		w.Write(recycleEnd);
		for (int i = 0; i < cursor; i++)
		{
			w.Write(cargoPool[i].item);
			w.Write(cargoPool[i].position.x);
			w.Write(cargoPool[i].position.y);
			w.Write(cargoPool[i].position.z);
			w.Write(cargoPool[i].rotation.x);
			w.Write(cargoPool[i].rotation.y);
			w.Write(cargoPool[i].rotation.z);
			w.Write(cargoPool[i].rotation.w);
		}
		for (int j = 0; j < recycleIds.Length; j++)
		{
			w.Write(recycleIds[j]);
		}
	}

	public void Import(System.IO.BinaryReader r)
	{
		// Free releases any existing buffers before they are replaced. It also nulls tmpCargos and
		// resets tmpCargoCount and tmpEnabled, so temp state does not survive an import.
		Free();
		// Reads the leading int that Export writes as 0; its value is not used.
		int num = r.ReadInt32();
		poolCapacity = r.ReadInt32();
		cursor = r.ReadInt32();
		recycleBegin = r.ReadInt32();
		recycleEnd = r.ReadInt32();
		// Checks the header against the same rules the live code keeps: a power-of-two capacity,
		// cursor and begin inside the pool, and a queue no larger than capacity.
		if (poolCapacity <= 0 || (poolCapacity & (poolCapacity - 1)) != 0 || cursor < 0 || cursor >= poolCapacity || recycleBegin < 0 || recycleBegin >= poolCapacity || recycleEnd < recycleBegin || recycleEnd - recycleBegin > poolCapacity)
		{
			throw new System.FormatException("Invalid cargo container header.");
		}
		// On seekable streams, checks the remaining length first. With capacity 1024 and cursor 10
		// it needs 10*32 + 1024*4 = 4416 bytes.
		if (r.BaseStream.CanSeek && r.BaseStream.Length - r.BaseStream.Position < (long)cursor * 32L + (long)poolCapacity * 4L)
		{
			throw new System.IO.EndOfStreamException();
		}
		cargoPool = new Cargo[poolCapacity];
		recycleIds = new int[poolCapacity];
		computeBuffer = new ComputeBuffer(poolCapacity, 32);
		argBuffer = new ComputeBuffer(5, 4, ComputeBufferType.IndirectArguments);
		tmpCargos = new int[128];
		for (int i = 0; i < cursor; i++)
		{
			cargoPool[i].item = r.ReadInt32();
			cargoPool[i].position.x = r.ReadSingle();
			cargoPool[i].position.y = r.ReadSingle();
			cargoPool[i].position.z = r.ReadSingle();
			cargoPool[i].rotation.x = r.ReadSingle();
			cargoPool[i].rotation.y = r.ReadSingle();
			cargoPool[i].rotation.z = r.ReadSingle();
			cargoPool[i].rotation.w = r.ReadSingle();
		}
		for (int j = 0; j < recycleIds.Length; j++)
		{
			recycleIds[j] = r.ReadInt32();
			// Every queue entry, used or not, must point inside the pool, because AddCargo writes
			// through it without checking.
			if (recycleIds[j] < 0 || recycleIds[j] >= poolCapacity)
			{
				throw new System.FormatException("Invalid cargo recycle id.");
			}
		}
	}

	public void DebugGUI()
	{
		// Shows the pool, its counters and the free queue in the debug GUI.
		DGUI.Pool("Cargo Container", cargoPool, poolCapacity, cursor, recycleIds, recycleBegin, recycleEnd);
	}
}

/*
 * Keeps a planet's conveyor belts, splitters and the cargo paths that items travel along, each in
 * an id-indexed pool with a cursor for fresh ids and a stack of freed ids. Each new belt starts
 * alone on its own path of kBeltLength points. Linking a belt to the one in front of it merges
 * their paths when it enters from behind, or else feeds its path into the other at an index.
 * Removing a belt from the middle of a path splits what follows into a new path, moving belt
 * segments, input links and render anchors with it. Export and Import write and read the three
 * pools in one fixed order, then relink output paths by id and rebuild the rendering.
 */
using System;
using System.IO;
using UnityEngine;

public class CargoTraffic
{
	public PlanetData planet;

	public PlanetFactory factory;

	public CargoContainer container;

	/// <summary>
	/// Indexed by belt id. Slot 0 is never handed out, so 0 can mean no belt, and a slot is live
	/// only while its id field equals its index.
	/// </summary>
	public BeltComponent[] beltPool;

	/// <summary>
	/// Next never-used belt id; every loop over belts stops below it.
	/// </summary>
	public int beltCursor = 1;

	/// <summary>
	/// Length of both beltPool and beltRecycle.
	/// </summary>
	private int beltCapacity;

	/// <summary>
	/// Stack of freed belt ids, its top at beltRecycleCursor - 1; these are reused before any fresh
	/// id is taken.
	/// </summary>
	private int[] beltRecycle;

	private int beltRecycleCursor;

	public SplitterComponent[] splitterPool;

	public int splitterCursor = 1;

	private int splitterCapacity;

	private int[] splitterRecycle;

	private int splitterRecycleCursor;

	/// <summary>
	/// Freed path slots are set to null, so loops over paths check both for null and for a matching
	/// id.
	/// </summary>
	public CargoPath[] pathPool;

	public int pathCursor = 1;

	private int pathCapacity;

	private int[] pathRecycle;

	private int pathRecycleCursor;

	public BeltRenderingBatch[] beltRenderingBatch;

	public const int kBeltLength = 20;

	/// <summary>
	/// Point i of a new belt lies (i - 10) / 20 m along its forward direction, so the 20 points run
	/// from -0.5 to +0.45 m.
	/// </summary>
	public const int kBeltPivot = 10;

	/// <summary>
	/// Leaves every pool null and planet, factory and container unset.
	/// </summary>
	public CargoTraffic()
	{
	}

	/// <summary>
	/// Needs the planet's factory and that factory's cargo container already set. Starting
	/// capacities are 256, 16 and 256 slots, each doubling when a fresh id reaches it.
	/// </summary>
	public CargoTraffic(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = this.planet.factory;
		this.container = this.factory.cargoContainer;
		this.SetBeltCapacity(256);
		this.SetSplitterCapacity(16);
		this.SetPathCapacity(256);
		this.CreateRenderingBatches();
	}

	// one batch a belt speed (1, 2, 5); each belt draws as the two anchors of its span, from its place to the belt it feeds
	// (modelBatchIndex its batch, modelIndex its first anchor's index + 1, 0 for none)
	private void CreateRenderingBatches()
	{
		this.beltRenderingBatch = new BeltRenderingBatch[3];
		for (int i = 0; i < this.beltRenderingBatch.Length; i++)
		{
			this.beltRenderingBatch[i] = new BeltRenderingBatch(i, 2);
		}
	}

	/// <summary>
	/// Replaces the belt's render node. Any old node is removed first, so a belt never has two. The
	/// new span runs from the belt's place to its output belt's place, or collapses onto its own
	/// place when it has no output.
	/// </summary>
	private void AlterBeltRenderer(int beltId)
	{
		ref BeltComponent belt = ref this.beltPool[beltId];
		if (belt.modelIndex > 0)
		{
			this.beltRenderingBatch[belt.modelBatchIndex].RemoveNode(belt.modelIndex - 1);
		}
		EntityData[] entityPool = this.factory.entityPool;
		int outputEntity = (belt.outputId > 0) ? this.beltPool[belt.outputId].entityId : belt.entityId;
		BeltAnchor[] nodes = new BeltAnchor[2];
		// The anchors' t values are path positions: segIndex 40, pivot offset 10 and length 20
		// give t 50 and 70.
		nodes[0].t = (float)(belt.segIndex + belt.segPivotOffset);
		nodes[0].pos = entityPool[belt.entityId].pos;
		nodes[0].rot = entityPool[belt.entityId].rot;
		nodes[1].t = nodes[0].t + (float)belt.segLength;
		nodes[1].pos = entityPool[outputEntity].pos;
		nodes[1].rot = entityPool[outputEntity].rot;
		// Speed 1 picks batch 0, speeds 2 to 4 batch 1, and 5 or more batch 2.
		belt.modelBatchIndex = (belt.speed >= 5) ? 2 : ((belt.speed >= 2) ? 1 : 0);
		// Stored one above the batch's node index, so 0 can mean no node.
		belt.modelIndex = this.beltRenderingBatch[belt.modelBatchIndex].AddNode(nodes) + 1;
	}

	/// <summary>
	/// Releases every path and rendering batch and drops all pools, resetting cursors to 1 and
	/// capacities to 0. Import sets the capacities again.
	/// </summary>
	public void Free()
	{
		if (this.pathPool != null)
		{
			for (int i = 0; i < this.pathPool.Length; i++)
			{
				if (this.pathPool[i] != null)
				{
					this.pathPool[i].Free();
					this.pathPool[i] = null;
				}
			}
		}
		if (this.beltRenderingBatch != null)
		{
			for (int i = 0; i < this.beltRenderingBatch.Length; i++)
			{
				this.beltRenderingBatch[i].Free();
			}
			this.beltRenderingBatch = null;
		}
		this.pathPool = null;
		this.beltPool = null;
		this.splitterPool = null;
		this.beltRecycle = null;
		this.splitterRecycle = null;
		this.pathRecycle = null;
		this.beltCursor = 1;
		this.splitterCursor = 1;
		this.pathCursor = 1;
		this.beltCapacity = 0;
		this.splitterCapacity = 0;
		this.pathCapacity = 0;
		this.beltRecycleCursor = 0;
		this.splitterRecycleCursor = 0;
		this.pathRecycleCursor = 0;
	}

	/// <summary>
	/// Copies the first min(old, new) slots into the new pool. The recycle stack is replaced empty
	/// rather than copied; growth comes only from the fresh-id branch, which runs when that stack
	/// is already empty, and Import refills the stack after calling this.
	/// </summary>
	private void SetBeltCapacity(int newCapacity)
	{
		BeltComponent[] oldPool = this.beltPool;
		this.beltPool = new BeltComponent[newCapacity];
		this.beltRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.beltPool, (newCapacity > this.beltCapacity) ? this.beltCapacity : newCapacity);
		}
		this.beltCapacity = newCapacity;
	}

	private void SetSplitterCapacity(int newCapacity)
	{
		SplitterComponent[] oldPool = this.splitterPool;
		this.splitterPool = new SplitterComponent[newCapacity];
		this.splitterRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.splitterPool, (newCapacity > this.splitterCapacity) ? this.splitterCapacity : newCapacity);
		}
		this.splitterCapacity = newCapacity;
	}

	private void SetPathCapacity(int newCapacity)
	{
		CargoPath[] oldPool = this.pathPool;
		this.pathPool = new CargoPath[newCapacity];
		this.pathRecycle = new int[newCapacity];
		if (oldPool != null)
		{
			Array.Copy(oldPool, this.pathPool, (newCapacity > this.pathCapacity) ? this.pathCapacity : newCapacity);
		}
		this.pathCapacity = newCapacity;
	}

	/// <summary>
	/// Null for 0, for negative ids, for ids never handed out, and for freed ids, whose slots
	/// FreePath sets to null.
	/// </summary>
	public CargoPath GetCargoPath(int pathId)
	{
		if (pathId <= 0 || pathId >= this.pathCursor)
		{
			return null;
		}
		return this.pathPool[pathId];
	}

	/// <summary>
	/// Takes the most recently freed id if there is one. Otherwise a fresh id equal to the capacity
	/// doubles the pool first: id 256 with capacity 256 grows the pool to 512 before the slot is
	/// written.
	/// </summary>
	public int NewBeltComponent(int entityId, int speed)
	{
		int beltId;
		if (this.beltRecycleCursor > 0)
		{
			beltId = this.beltRecycle[--this.beltRecycleCursor];
		}
		else
		{
			beltId = this.beltCursor++;
			if (beltId == this.beltCapacity)
			{
				this.SetBeltCapacity(this.beltCapacity * 2);
			}
		}
		CargoPath cargoPath = this.NewPath();
		int pathId = cargoPath.id;
		Vector3[] posAdd = new Vector3[CargoTraffic.kBeltLength];
		Quaternion[] rotAdd = new Quaternion[CargoTraffic.kBeltLength];
		for (int i = 0; i < CargoTraffic.kBeltLength; i++)
		{
			// a belt's points run a metre along it with its pivot at its place, until it joins the belt it feeds
			posAdd[i] = this.factory.entityPool[entityId].pos + this.factory.entityPool[entityId].rot * Vector3.forward * ((float)(i - CargoTraffic.kBeltPivot) / CargoTraffic.kBeltLength);
			rotAdd[i] = this.factory.entityPool[entityId].rot;
		}
		cargoPath.AddBuffer(CargoTraffic.kBeltLength, speed, posAdd, rotAdd, Vector3.zero);
		cargoPath.AddRelatedBelt(beltId);
		this.beltPool[beltId].SetEmpty();
		this.beltPool[beltId].id = beltId;
		this.beltPool[beltId].entityId = entityId;
		this.beltPool[beltId].speed = speed;
		this.beltPool[beltId].SetSegment(pathId, 0, CargoTraffic.kBeltPivot, CargoTraffic.kBeltLength);
		// Links the entity back to its belt.
		this.factory.entityPool[entityId].beltId = beltId;
		// Comes last because AlterBeltRenderer reads the segment that was just set.
		this.AlterBeltRenderer(beltId);
		return beltId;
	}

	/// <summary>
	/// Allocates like NewBeltComponent: a recycled id first, a fresh one otherwise, doubling the
	/// pool when the fresh id reaches its capacity.
	/// </summary>
	private CargoPath NewPath()
	{
		int pathId;
		if (this.pathRecycleCursor > 0)
		{
			pathId = this.pathRecycle[--this.pathRecycleCursor];
		}
		else
		{
			pathId = this.pathCursor++;
			if (pathId == this.pathCapacity)
			{
				this.SetPathCapacity(this.pathCapacity * 2);
			}
		}
		CargoPath cargoPath = new CargoPath(this.container);
		cargoPath.id = pathId;
		this.pathPool[pathId] = cargoPath;
		return cargoPath;
	}

	/// <summary>
	/// The id stays null to GetCargoPath until NewPath hands it out again.
	/// </summary>
	private void FreePath(int pathId)
	{
		this.pathPool[pathId].Free();
		this.pathPool[pathId] = null;
		this.pathRecycle[this.pathRecycleCursor++] = pathId;
	}

	// the path of a belt at its path's end and the path its output belt begins become one, the belt's points running towards the
	// output belt's place; the belts and input paths of the latter move into it
	private bool JoinPaths(int beltId, int outputBeltId)
	{
		BeltComponent belt = this.beltPool[beltId];
		CargoPath cargoPath = this.GetCargoPath(belt.segPathId);
		CargoPath outputPath = this.GetCargoPath(this.beltPool[outputBeltId].segPathId);
		// Refuses when both belts already share a path, when either path is closed, when the belt
		// isn't the last segment of its path, or when the output belt isn't the first segment of
		// its own. LinkOutput then feeds the path in by index instead.
		if (cargoPath == outputPath || cargoPath.closed || outputPath.closed || belt.segIndex + belt.segLength != cargoPath.pathLength || this.beltPool[outputBeltId].segIndex != 0)
		{
			return false;
		}
		for (int i = 0; i < belt.segLength; i++)
		{
			// With pivot 10 and length 20, point i gets (i - 10) / 20. Point 10 sits on the belt's
			// place and point 19 lies 0.45 of the way to the output belt. Point 0 lies 0.5 behind,
			// which LerpUnclamped allows.
			cargoPath.pointPos[belt.segIndex + i] = Vector3.LerpUnclamped(this.factory.entityPool[belt.entityId].pos, this.factory.entityPool[this.beltPool[outputBeltId].entityId].pos, (float)(i - belt.segPivotOffset) / belt.segLength);
		}
		// The length before the concat is the offset for everything taken from the output path:
		// with 40 points here, an input that joined the output path at index 14 now joins at 54.
		int length = cargoPath.pathLength;
		cargoPath.PathConcat(outputPath);
		foreach (int id in outputPath.belts)
		{
			this.beltPool[id].ManagePathConcat(cargoPath.id, outputPath.id, length, out bool _);
			cargoPath.AddRelatedBelt(id);
			this.AlterBeltRenderer(id);
		}
		foreach (int id in outputPath.inputPaths)
		{
			this.pathPool[id].SetOutput(cargoPath, this.pathPool[id].outputIndex + length);
			cargoPath.AddRelatedInputPath(id);
		}
		// The path that the merged path now feeds drops the absorbed path from its inputs and
		// lists the merged one instead.
		if (cargoPath.outputPath != null)
		{
			cargoPath.outputPath.RemoveRelatedInputPath(outputPath.id);
			cargoPath.outputPath.AddRelatedInputPath(cargoPath.id);
		}
		// The absorbed id is recycled only after its belts and inputs have been moved off it.
		this.FreePath(outputPath.id);
		return true;
	}

	// the belts after a removed one go on in a path of their own, with the input paths that join them
	private void SplitPath(CargoPath cargoPath, int end)
	{
		// This copies and moves data but doesn't shorten cargoPath; RemoveBeltComponent cuts it
		// back afterwards.
		CargoPath tail = this.NewPath();
		int tailId = tail.id;
		tail.PathCopy(cargoPath, end);
		// Set again after the copy so the tail keeps the slot id that NewPath gave it, whatever
		// PathCopy copied.
		tail.id = tailId;
		foreach (int id in cargoPath.belts)
		{
			this.beltPool[id].ManagePathSplit(cargoPath.id, tailId, end, out bool _, out bool relateNew);
			if (relateNew)
			{
				tail.AddRelatedBelt(id);
				this.AlterBeltRenderer(id);
			}
		}
		// Done after the loop, since removing from the list inside the foreach would change the
		// list being enumerated.
		cargoPath.belts.RemoveAll(id => this.beltPool[id].segPathId == tailId);
		// ToArray because RemoveRelatedInputPath edits the list during the loop. An input that
		// joins at end or later moves to the tail with a shifted index: with end 60, an input
		// joining at 75 joins the tail at 15.
		foreach (int id in cargoPath.inputPaths.ToArray())
		{
			if (this.pathPool[id].outputIndex >= end)
			{
				this.pathPool[id].SetOutput(tail, this.pathPool[id].outputIndex - end);
				tail.AddRelatedInputPath(id);
				cargoPath.RemoveRelatedInputPath(id);
			}
		}
		if (tail.outputPath != null)
		{
			tail.outputPath.AddRelatedInputPath(tailId);
		}
	}

	/// <summary>
	/// If the output belt directly follows this belt in the same path, only outputId changes.
	/// Otherwise the old output path forgets this path as an input. Then the path's output is
	/// cleared when there is no output belt, the paths merge when this belt is the output's back
	/// input and JoinPaths allows it, or the path feeds the output path at an index.
	/// </summary>
	private void LinkOutput(int beltId, int outputBeltId)
	{
		CargoPath cargoPath = this.GetCargoPath(this.beltPool[beltId].segPathId);
		if (cargoPath == null)
		{
			return;
		}
		CargoPath outputPath = (outputBeltId > 0) ? this.GetCargoPath(this.beltPool[outputBeltId].segPathId) : null;
		if (outputPath == cargoPath && this.beltPool[beltId].segIndex + this.beltPool[beltId].segLength == this.beltPool[outputBeltId].segIndex)
		{
			this.beltPool[beltId].outputId = outputBeltId;
			return;
		}
		if (cargoPath.outputPath != null)
		{
			cargoPath.outputPath.RemoveRelatedInputPath(cargoPath.id);
		}
		if (outputPath == null)
		{
			cargoPath.UnsetOutput();
			this.beltPool[beltId].outputId = 0;
			return;
		}
		if (this.beltPool[outputBeltId].backInputId == beltId && this.JoinPaths(beltId, outputBeltId))
		{
			this.beltPool[beltId].outputId = outputBeltId;
			return;
		}
		// A back input that couldn't merge feeds at index 4. A side input feeds at the output
		// belt's pivot: segIndex 40 with pivot 10 gives index 50.
		int index = (this.beltPool[outputBeltId].backInputId == beltId) ? 4 : (this.beltPool[outputBeltId].segIndex + this.beltPool[outputBeltId].segPivotOffset);
		cargoPath.SetOutput(outputPath, index);
		outputPath.AddRelatedInputPath(cargoPath.id);
		this.beltPool[beltId].outputId = outputBeltId;
	}

	/// <summary>
	/// Ignores id 0 and freed slots. The inputs are stored before any linking, because LinkOutput
	/// compares the output belt's backInputId with the linking belt to choose between a merge and
	/// an indexed link.
	/// </summary>
	public void AlterBeltConnections(int beltId, int outputId, int inputId, int leftInputId, int rightInputId, bool stopped)
	{
		if (beltId <= 0 || this.beltPool[beltId].id != beltId)
		{
			return;
		}
		this.beltPool[beltId].backInputId = inputId;
		this.beltPool[beltId].leftInputId = leftInputId;
		this.beltPool[beltId].rightInputId = rightInputId;
		this.LinkOutput(beltId, outputId);
		this.AlterBeltRenderer(beltId);
		// Each input is relinked to this belt and re-rendered, so its span reaches this belt's
		// place.
		if (inputId > 0)
		{
			this.LinkOutput(inputId, beltId);
			this.AlterBeltRenderer(inputId);
		}
		if (leftInputId > 0)
		{
			this.LinkOutput(leftInputId, beltId);
			this.AlterBeltRenderer(leftInputId);
		}
		if (rightInputId > 0)
		{
			this.LinkOutput(rightInputId, beltId);
			this.AlterBeltRenderer(rightInputId);
		}
		// This belt takes its output's back slot when that slot is free and it isn't one of the
		// output's side inputs. It is linked again because the first LinkOutput ran before
		// backInputId named it, so that call could only attach it by index.
		if (outputId > 0 && this.beltPool[outputId].backInputId == 0 && this.beltPool[outputId].leftInputId != beltId && this.beltPool[outputId].rightInputId != beltId)
		{
			this.beltPool[outputId].backInputId = beltId;
			this.LinkOutput(beltId, outputId);
		}
	}

	/// <summary>
	/// Ignores id 0 and freed slots.
	/// </summary>
	public void RemoveBeltComponent(int id)
	{
		if (id <= 0 || this.beltPool[id].id != id)
		{
			return;
		}
		int pathId = this.beltPool[id].segPathId;
		CargoPath cargoPath = this.GetCargoPath(pathId);
		int begin = this.beltPool[id].segIndex;
		// Unless the belt ends its path, or the path is closed, everything after the belt first
		// goes to a new path, so the belts in front keep running.
		if (cargoPath != null && !cargoPath.closed && begin + this.beltPool[id].segLength < cargoPath.pathLength)
		{
			this.SplitPath(cargoPath, begin + this.beltPool[id].segLength);
		}
		// Every live belt is scanned: those that fed the removed belt lose their output link, and
		// every input reference to it is cleared.
		for (int i = 1; i < this.beltCursor; i++)
		{
			if (this.beltPool[i].id != i || i == id)
			{
				continue;
			}
			if (this.beltPool[i].outputId == id)
			{
				this.LinkOutput(i, 0);
			}
			if (this.beltPool[i].backInputId == id)
			{
				this.beltPool[i].backInputId = 0;
			}
			if (this.beltPool[i].leftInputId == id)
			{
				this.beltPool[i].leftInputId = 0;
			}
			if (this.beltPool[i].rightInputId == id)
			{
				this.beltPool[i].rightInputId = 0;
			}
		}
		for (int j = 1; j < this.splitterCursor; j++)
		{
			if (this.splitterPool[j].id == j)
			{
				this.DisconnectToSplitter(j, id);
			}
		}
		if (cargoPath != null && cargoPath.outputPath != null)
		{
			cargoPath.outputPath.RemoveRelatedInputPath(pathId);
		}
		// A belt past the path's start keeps the path. After the split the path ends with this
		// belt's points, so cutting it back to begin drops them. A belt at index 0 started the
		// path, so the path's cargo is removed and the path is freed.
		if (cargoPath != null && begin > 0)
		{
			cargoPath.TruncBuffer(begin);
			cargoPath.RemoveRelatedBelt(id);
		}
		else if (cargoPath != null)
		{
			cargoPath.RemoveCargosInSegment(0, cargoPath.pathLength);
			this.FreePath(pathId);
		}
		if (this.beltPool[id].modelIndex > 0)
		{
			this.beltRenderingBatch[this.beltPool[id].modelBatchIndex].RemoveNode(this.beltPool[id].modelIndex - 1);
		}
		this.beltPool[id].SetEmpty();
		// NewBeltComponent hands this id out next.
		this.beltRecycle[this.beltRecycleCursor++] = id;
	}

	/// <summary>
	/// Allocates like NewBeltComponent and records the splitter id on its entity.
	/// </summary>
	public int NewSplitterComponent(int entityId)
	{
		int splitterId;
		if (this.splitterRecycleCursor > 0)
		{
			splitterId = this.splitterRecycle[--this.splitterRecycleCursor];
		}
		else
		{
			splitterId = this.splitterCursor++;
			if (splitterId == this.splitterCapacity)
			{
				this.SetSplitterCapacity(this.splitterCapacity * 2);
			}
		}
		this.splitterPool[splitterId].SetEmpty();
		this.splitterPool[splitterId].id = splitterId;
		this.splitterPool[splitterId].entityId = entityId;
		this.factory.entityPool[entityId].splitterId = splitterId;
		return splitterId;
	}

	public void ConnectToSplitter(int splitterId, int beltId, int slot, bool isInput)
	{
		if (splitterId <= 0 || this.splitterPool[splitterId].id != splitterId)
		{
			return;
		}
		this.splitterPool[splitterId].AlterBelt(slot, beltId, isInput);
	}

	/// <summary>
	/// Checks all four slots and clears each one that holds the belt, so a belt held in several
	/// slots is fully detached.
	/// </summary>
	public void DisconnectToSplitter(int splitterId, int beltId)
	{
		if (splitterId <= 0 || beltId <= 0 || this.splitterPool[splitterId].id != splitterId)
		{
			return;
		}
		for (int slot = 0; slot < 4; slot++)
		{
			if (this.splitterPool[splitterId].GetSlotBelt(slot) == beltId)
			{
				this.splitterPool[splitterId].AlterBelt(slot, 0, false);
			}
		}
	}

	public void RemoveSplitterComponent(int id)
	{
		if (id <= 0 || this.splitterPool[id].id != id)
		{
			return;
		}
		this.splitterPool[id].SetEmpty();
		this.splitterRecycle[this.splitterRecycleCursor++] = id;
	}

	/// <summary>
	/// The index is the belt's pivot point plus offset: segIndex 40, pivot 10 and offset 2 give 52.
	/// Returns false when there is no belt or no path; otherwise the path decides.
	/// </summary>
	public bool TryInsertItem(int beltId, int offset, int itemId)
	{
		if (beltId <= 0)
		{
			return false;
		}
		CargoPath cargoPath = this.GetCargoPath(this.beltPool[beltId].segPathId);
		if (cargoPath == null)
		{
			return false;
		}
		int index = this.beltPool[beltId].segIndex + this.beltPool[beltId].segPivotOffset + offset;
		return cargoPath.TryInsertItem(index, itemId);
	}

	public bool PutItemOnBelt(int beltId, int itemId)
	{
		return this.TryInsertItem(beltId, 0, itemId);
	}

	public int TryPickItem(int beltId, int offset, int filter)
	{
		return this.TryPickItem(beltId, offset, filter, null);
	}

	/// <summary>
	/// Passes the path a start 5 before the pivot-plus-offset point and a length of 12: segIndex
	/// 40, pivot 10 and offset 0 give a start of 45. Returns 0 when there is no belt or no path.
	/// </summary>
	public int TryPickItem(int beltId, int offset, int filter, int[] needs)
	{
		if (beltId <= 0)
		{
			return 0;
		}
		CargoPath cargoPath = this.GetCargoPath(this.beltPool[beltId].segPathId);
		if (cargoPath == null)
		{
			return 0;
		}
		int index = this.beltPool[beltId].segIndex + this.beltPool[beltId].segPivotOffset + offset - 5;
		if (needs == null)
		{
			return cargoPath.TryPickItem(index, 12, filter);
		}
		return cargoPath.TryPickItem(index, 12, filter, needs);
	}

	public bool TryInsertItemAtHead(int beltId, int itemId)
	{
		CargoPath cargoPath = (beltId > 0) ? this.GetCargoPath(this.beltPool[beltId].segPathId) : null;
		return cargoPath != null && cargoPath.TryInsertItemAtHead(itemId);
	}

	/// <summary>
	/// Returns 0 when there is no belt, no path, or no cargo at the path's rear.
	/// </summary>
	public int GetItemIdAtRear(int beltId)
	{
		CargoPath cargoPath = (beltId > 0) ? this.GetCargoPath(this.beltPool[beltId].segPathId) : null;
		if (cargoPath == null || !cargoPath.TestCargoAtRear())
		{
			return 0;
		}
		return cargoPath.GetItemIdAtRear();
	}

	/// <summary>
	/// A filter of 0 accepts any item, and a needs array, when given, must contain the item. The
	/// item is removed only after both checks pass, so a refused item stays on the belt.
	/// </summary>
	public int TryPickItemAtRear(int beltId, int filter, int[] needs)
	{
		CargoPath cargoPath = (beltId > 0) ? this.GetCargoPath(this.beltPool[beltId].segPathId) : null;
		if (cargoPath == null || !cargoPath.TestCargoAtRear())
		{
			return 0;
		}
		int itemId = cargoPath.GetItemIdAtRear();
		if (filter != 0 && itemId != filter)
		{
			return 0;
		}
		if (needs != null && Array.IndexOf(needs, itemId) < 0)
		{
			return 0;
		}
		cargoPath.TryRemoveItemAtRear(cargoPath.GetCargoIdAtRear());
		return itemId;
	}

	/// <summary>
	/// Walks every point of the belt's segment, picking up to one item at each and adding it to
	/// package.
	/// </summary>
	public void PickupBeltItems(StorageComponent package, int beltId, bool all)
	{
		CargoPath cargoPath = (beltId > 0) ? this.GetCargoPath(this.beltPool[beltId].segPathId) : null;
		if (cargoPath == null)
		{
			return;
		}
		int begin = this.beltPool[beltId].segIndex;
		int end = begin + this.beltPool[beltId].segLength;
		for (int i = begin; i < end; i++)
		{
			int itemId = cargoPath.TryPickItem(i, 1);
			if (itemId > 0)
			{
				package.AddItemStacked(itemId, 1);
				UIItemup.Up(itemId, 1);
			}
		}
	}

	/// <summary>
	/// Finds the first input slot, in stored order, whose belt has an item at its rear, and offers
	/// that item to outputs 0 to 3 in order. With outPriority and a nonzero outFilter, output 0
	/// takes only the filtered item. The item goes onto the output's head before it is picked from
	/// the input, so if no output takes it, it stays on the input belt. The loop stops after that
	/// first input either way, so each call moves at most one item.
	/// </summary>
	private void UpdateSplitter(ref SplitterComponent sp)
	{
		for (int i = 0; i < 4; i++)
		{
			int input = (i == 0) ? sp.input0 : ((i == 1) ? sp.input1 : ((i == 2) ? sp.input2 : sp.input3));
			int itemId = this.GetItemIdAtRear(input);
			if (itemId <= 0)
			{
				continue;
			}
			for (int j = 0; j < 4; j++)
			{
				int output = (j == 0) ? sp.output0 : ((j == 1) ? sp.output1 : ((j == 2) ? sp.output2 : sp.output3));
				if (output > 0 && (!sp.outPriority || sp.outFilter == 0 || j != 0 || sp.outFilter == itemId) && this.TryInsertItemAtHead(output, itemId))
				{
					this.TryPickItemAtRear(input, itemId, null);
					sp.OutputAlternate(j);
					break;
				}
			}
			sp.InputAlternate(i);
			break;
		}
	}

	/// <summary>
	/// In each tick, every live path updates first, then every live splitter, then, only when
	/// isActive, the live paths present their cargos.
	/// </summary>
	public void GameTick(long time, bool isActive)
	{
		for (int i = 1; i < this.pathCursor; i++)
		{
			if (this.pathPool[i] != null && this.pathPool[i].id == i)
			{
				this.pathPool[i].Update();
			}
		}
		for (int j = 1; j < this.splitterCursor; j++)
		{
			if (this.splitterPool[j].id == j)
			{
				this.UpdateSplitter(ref this.splitterPool[j]);
			}
		}
		if (isActive)
		{
			for (int k = 1; k < this.pathCursor; k++)
			{
				if (this.pathPool[k] != null && this.pathPool[k].id == k)
				{
					this.pathPool[k].PresentCargos();
				}
			}
		}
	}

	/// <summary>
	/// Draws the container's cargos, then the three belt batches.
	/// </summary>
	public void Draw(Camera cam)
	{
		if (this.container != null)
		{
			this.container.Draw(cam);
		}
		for (int i = 0; i < this.beltRenderingBatch.Length; i++)
		{
			this.beltRenderingBatch[i].Draw(cam);
		}
	}

	/// <summary>
	/// Writes a leading 0. Then, for belts, splitters and paths in that order, it writes capacity,
	/// cursor, recycle cursor, slots 1 to cursor - 1, and the recycle stack. Import reads the same
	/// sequence, so any change here needs the matching change there.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.beltCapacity);
		w.Write(this.beltCursor);
		w.Write(this.beltRecycleCursor);
		for (int i = 1; i < this.beltCursor; i++)
		{
			this.beltPool[i].Export(w);
		}
		for (int i = 0; i < this.beltRecycleCursor; i++)
		{
			w.Write(this.beltRecycle[i]);
		}
		w.Write(this.splitterCapacity);
		w.Write(this.splitterCursor);
		w.Write(this.splitterRecycleCursor);
		for (int i = 1; i < this.splitterCursor; i++)
		{
			this.splitterPool[i].Export(w);
		}
		for (int i = 0; i < this.splitterRecycleCursor; i++)
		{
			w.Write(this.splitterRecycle[i]);
		}
		w.Write(this.pathCapacity);
		w.Write(this.pathCursor);
		w.Write(this.pathRecycleCursor);
		for (int i = 1; i < this.pathCursor; i++)
		{
			// Each path slot is prefixed by its own id when live, or by 0 when freed.
			if (this.pathPool[i] != null && this.pathPool[i].id == i)
			{
				w.Write(i);
				this.pathPool[i].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int i = 0; i < this.pathRecycleCursor; i++)
		{
			w.Write(this.pathRecycle[i]);
		}
	}

	public void Import(BinaryReader r)
	{
		// The leading value is read and ignored.
		r.ReadInt32();
		this.SetBeltCapacity(r.ReadInt32());
		this.beltCursor = r.ReadInt32();
		this.beltRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.beltCursor; i++)
		{
			this.beltPool[i].Import(r);
		}
		for (int i = 0; i < this.beltRecycleCursor; i++)
		{
			this.beltRecycle[i] = r.ReadInt32();
		}
		this.SetSplitterCapacity(r.ReadInt32());
		this.splitterCursor = r.ReadInt32();
		this.splitterRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.splitterCursor; i++)
		{
			this.splitterPool[i].Import(r);
		}
		for (int i = 0; i < this.splitterRecycleCursor; i++)
		{
			this.splitterRecycle[i] = r.ReadInt32();
		}
		this.SetPathCapacity(r.ReadInt32());
		this.pathCursor = r.ReadInt32();
		this.pathRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.pathCursor; i++)
		{
			// A slot whose marker isn't its own id stays null, the same as a freed path.
			if (r.ReadInt32() == i)
			{
				this.pathPool[i] = new CargoPath(this.container);
				this.pathPool[i].Import(r);
			}
		}
		for (int i = 0; i < this.pathRecycleCursor; i++)
		{
			this.pathRecycle[i] = r.ReadInt32();
		}
		// A second pass, because a path can feed one with a higher id that the first pass hadn't
		// built yet.
		for (int i = 1; i < this.pathCursor; i++)
		{
			CargoPath cargoPath = this.pathPool[i];
			if (cargoPath != null && cargoPath.outputPathIdForImport > 0)
			{
				cargoPath.outputPath = this.GetCargoPath(cargoPath.outputPathIdForImport);
			}
		}
		// The batches are made new. Each live belt's imported modelIndex is zeroed, so
		// AlterBeltRenderer adds a node without first removing one by a stale index.
		this.CreateRenderingBatches();
		for (int i = 1; i < this.beltCursor; i++)
		{
			if (this.beltPool[i].id == i)
			{
				this.beltPool[i].modelIndex = 0;
				this.AlterBeltRenderer(i);
			}
		}
	}

	/// <summary>
	/// Skips ids that GetCargoPath rejects, including freed ones.
	/// </summary>
	public void DebugPathCurve(int pathId)
	{
		CargoPath cargoPath = this.GetCargoPath(pathId);
		if (cargoPath != null && cargoPath.id == pathId)
		{
			cargoPath.DrawDebugLine();
		}
	}

	public void DebugPathCurves()
	{
		for (int i = 1; i < this.pathCursor; i++)
		{
			this.DebugPathCurve(i);
		}
	}

	/// <summary>
	/// Hands each pool to DGUI.Pool along with its capacity, cursor and recycle stack.
	/// </summary>
	public void DebugGUI()
	{
		DGUI.Pool("Belts", this.beltPool, this.beltCapacity, this.beltCursor, this.beltRecycle, 0, this.beltRecycleCursor);
		DGUI.Pool("Splitters", this.splitterPool, this.splitterCapacity, this.splitterCursor, this.splitterRecycle, 0, this.splitterRecycleCursor);
		DGUI.Pool("Paths", this.pathPool, this.pathCapacity, this.pathCursor, this.pathRecycle, 0, this.pathRecycleCursor);
	}
}

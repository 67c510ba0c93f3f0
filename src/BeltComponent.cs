/*
 * Holds one conveyor belt as a plain struct: its ids, speed, the span it occupies on a numbered
 * path (segPathId, segIndex, segPivotOffset, segLength), and the ids of its output and its back,
 * left and right inputs. The ManagePath methods rewrite that span when paths are split, joined,
 * cut or reopened, and report through out flags which path the belt still belongs to. Export and
 * Import move twelve 32-bit integers in the same order; modelBatchIndex and modelIndex are not
 * written.
 */
using System.IO;
using UnityEngine;

public struct BeltComponent
{
	public int mainInputId
	{
		// The back input takes priority. Otherwise a side input counts only when it is the only
		// one: left 4, right 7 and back 0 gives 0.
		get
		{
			if (this.backInputId != 0)
			{
				return this.backInputId;
			}
			if (this.leftInputId != 0 && this.rightInputId == 0)
			{
				return this.leftInputId;
			}
			if (this.leftInputId == 0 && this.rightInputId != 0)
			{
				return this.rightInputId;
			}
			return 0;
		}
	}

	public void SetSegment(int newSegPathId, int newSegIndex, int newSegPivotOffset, int newSegLength)
	{
		this.segPathId = newSegPathId;
		this.segIndex = newSegIndex;
		this.segPivotOffset = newSegPivotOffset;
		this.segLength = newSegLength;
	}

	/// <summary>
	/// A belt at or past the split moves to the new path with its index rebased. Splitting at 20
	/// turns segIndex 30 into 10 on newPathId, and sets relateNew. Earlier belts stay and set
	/// relateOld; belts on other paths set neither flag.
	/// </summary>
	public void ManagePathSplit(int oldPathId, int newPathId, int splitPosition, out bool relateOld, out bool relateNew)
	{
		relateOld = false;
		relateNew = false;
		if (this.segPathId == oldPathId)
		{
			if (this.segIndex >= splitPosition)
			{
				this.segPathId = newPathId;
				this.segIndex -= splitPosition;
				relateNew = true;
				return;
			}
			relateOld = true;
		}
	}

	/// <summary>
	/// The appended path's indexes are shifted by concatPosition. With concatPosition 50, segIndex
	/// 3 becomes 53 on mainPathId.
	/// </summary>
	public void ManagePathConcat(int mainPathId, int concatPathId, int concatPosition, out bool relateMain)
	{
		relateMain = false;
		if (this.segPathId == concatPathId)
		{
			this.segPathId = mainPathId;
			this.segIndex += concatPosition;
			relateMain = true;
		}
	}

	/// <summary>
	/// A belt starting at or beyond truncLen loses its whole span and leaves relatePath false. Only
	/// belts still inside the kept part set relatePath.
	/// </summary>
	public void ManagePathTrunc(int pathId, int truncLen, out bool relatePath)
	{
		relatePath = false;
		if (this.segPathId != pathId)
		{
			return;
		}
		if (this.segIndex >= truncLen)
		{
			this.segPathId = 0;
			this.segIndex = 0;
			this.segPivotOffset = 0;
			this.segLength = 0;
			return;
		}
		relatePath = true;
	}

	/// <summary>
	/// The index is rotated so that openIdx becomes 0, wrapping once. With pathLength 100 and
	/// openIdx 40, segIndex 10 becomes -30 and then 70; a segLength above 30 is then clipped to 30.
	/// </summary>
	public void ManagePathOpen(int pathId, int pathLength, int openIdx)
	{
		bool flag = false;
		if (this.segPathId != pathId)
		{
			return;
		}
		this.segIndex -= openIdx;
		if (this.segIndex < 0)
		{
			this.segIndex += pathLength;
		}
		if (this.segIndex + this.segLength > pathLength)
		{
			flag = true;
			this.segLength = pathLength - this.segIndex;
		}
		// Fires whenever the length above had to be clipped.
		Assert.False(flag, "出现非法数据，将出错");
	}

	public void Free()
	{
		this.SetEmpty();
	}

	public void Export(BinaryWriter w)
	{
		// A leading zero is written first. Import reads this value and discards it.
		w.Write(0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.speed);
		w.Write(this.segPathId);
		w.Write(this.segIndex);
		w.Write(this.segPivotOffset);
		w.Write(this.segLength);
		w.Write(this.outputId);
		w.Write(this.backInputId);
		w.Write(this.leftInputId);
		w.Write(this.rightInputId);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.speed = r.ReadInt32();
		this.segPathId = r.ReadInt32();
		this.segIndex = r.ReadInt32();
		this.segPivotOffset = r.ReadInt32();
		this.segLength = r.ReadInt32();
		this.outputId = r.ReadInt32();
		this.backInputId = r.ReadInt32();
		this.leftInputId = r.ReadInt32();
		this.rightInputId = r.ReadInt32();
	}

	public void SetEmpty()
	{
		this.id = 0;
		this.entityId = 0;
		// Speed resets to 1, not 0.
		this.speed = 1;
		this.segPathId = 0;
		this.segIndex = 0;
		this.segPivotOffset = 0;
		this.segLength = 0;
		this.outputId = 0;
		this.backInputId = 0;
		this.leftInputId = 0;
		this.rightInputId = 0;
		this.modelBatchIndex = 0;
		this.modelIndex = 0;
	}

	public void DebugGUI()
	{
		DGUI.Field("ID", this.id);
		DGUI.Field("Entity ID", this.entityId);
		DGUI.Field("Speed", this.speed);
		DGUI.Title("Traffic");
		DGUI.BeltSegField(this.segPathId, this.segIndex, this.segPivotOffset, this.segLength);
	}

	public int id;

	public int entityId;

	public int speed;

	public int segPathId;

	public int segIndex;

	public int segPivotOffset;

	public int segLength;

	public int outputId;

	public int backInputId;

	public int leftInputId;

	public int rightInputId;

	public int modelBatchIndex;

	public int modelIndex;
}

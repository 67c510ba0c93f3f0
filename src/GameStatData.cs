/*
 * Keeps per-game statistics: a ProductionStatistics object and a fixed-length history of tech
 * hashes per frame. Each frame PrepareTick zeroes the frame counter, GameTick forwards to
 * production, and AfterTick pushes the frame's total into the history. Init must run before any of
 * these. Export and Import write and read the history and then the production data.
 */
using System;
using System.IO;
using UnityEngine;

public class GameStatData
{
	public GameData gameData;

	public ProductionStatistics production;

	public int techHashedThisFrame;

	/// <summary>
	/// Index 0 is the newest frame and older frames sit at higher indices.
	/// </summary>
	public int[] techHashedHistory;

	/// <summary>
	/// Count of valid history entries, capped at the history length.
	/// </summary>
	public int techHashedRecorded;

	private const int kTechHashedHistoryLen = 300;

	public GameStatData()
	{
	}

	/// <summary>
	/// Shifts every entry one place toward the end, dropping the last one, and stores this frame at
	/// index 0. The copy of 299 elements needs an array of at least 300, as Init allocates.
	/// </summary>
	public void RecordTechHashed()
	{
		Array.Copy(this.techHashedHistory, 0, this.techHashedHistory, 1, GameStatData.kTechHashedHistoryLen - 1);
		this.techHashedHistory[0] = this.techHashedThisFrame;
		this.techHashedRecorded++;
		if (this.techHashedRecorded > GameStatData.kTechHashedHistoryLen)
		{
			this.techHashedRecorded = GameStatData.kTechHashedHistoryLen;
		}
	}

	/// <summary>
	/// Sum of the ten newest entries. Frames not yet recorded still hold zero.
	/// </summary>
	public int techHashedFor10Frames
	{
		get
		{
			return this.techHashedHistory[0] + this.techHashedHistory[1] + this.techHashedHistory[2] + this.techHashedHistory[3] + this.techHashedHistory[4] + this.techHashedHistory[5] + this.techHashedHistory[6] + this.techHashedHistory[7] + this.techHashedHistory[8] + this.techHashedHistory[9];
		}
	}

	public void Init(GameData _gameData)
	{
		this.gameData = _gameData;
		this.production = new ProductionStatistics();
		this.production.Init(this.gameData);
		this.techHashedHistory = new int[GameStatData.kTechHashedHistoryLen];
		this.techHashedRecorded = 0;
	}

	public void Free()
	{
		if (this.production != null)
		{
			this.production.Free();
			this.production = null;
		}
		if (this.techHashedHistory != null)
		{
			this.techHashedHistory = null;
			this.techHashedRecorded = 0;
		}
	}

	public void SetForNewGame()
	{
	}

	public void PrepareTick()
	{
		this.production.PrepareTick();
		this.techHashedThisFrame = 0;
	}

	public void GameTick(long time)
	{
		this.production.GameTick(time);
	}

	public void AfterTick()
	{
		this.production.AfterTick();
		this.RecordTechHashed();
	}

	/// <summary>
	/// A leading Int32 0 is written ahead of the length-prefixed history, which is followed by the
	/// production data.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.techHashedHistory.Length);
		for (int i = 0; i < this.techHashedHistory.Length; i++)
		{
			w.Write(this.techHashedHistory[i]);
		}
		this.production.Export(w);
	}

	/// <summary>
	/// The history length is taken from the file. Production is rebuilt with the current gameData,
	/// so Init must have set gameData first.
	/// </summary>
	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		int num = r.ReadInt32();
		this.techHashedHistory = new int[num];
		for (int i = 0; i < num; i++)
		{
			this.techHashedHistory[i] = r.ReadInt32();
		}
		this.production = new ProductionStatistics();
		this.production.Init(this.gameData);
		this.production.Import(r);
	}
}

/*
 * Holds the settings a galaxy is generated from, stamped with the creation time, and writes them
 * in one fixed order after a leading 0 that Import reads and discards.
 */
using System;
using System.IO;

public class GameDesc
{
	public void SetForNewGame(int _galaxyAlgo, int _galaxySeed, int _starCount, int _playerProto, float _resourceMultiplier)
	{
		this.galaxyAlgo = _galaxyAlgo;
		this.galaxySeed = _galaxySeed;
		this.starCount = _starCount;
		this.playerProto = _playerProto;
		this.resourceMultiplier = _resourceMultiplier;
		this.creationTime = DateTime.Now;
	}

	public string clusterString
	{
		get
		{
			// Seed 1234, 64 stars, algorithm 1 and multiplier 1.5 give 00001234-64-A15; algorithm
			// 0 also gives A, and 27 wraps back to A.
			return string.Format("{0:D8}-{1}-{2}{3}", this.galaxySeed, this.starCount, (char)(65 + Math.Max(0, this.galaxyAlgo - 1) % 26), (int)(this.resourceMultiplier * 10f + 0.5f));
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.galaxyAlgo);
		w.Write(this.galaxySeed);
		w.Write(this.starCount);
		w.Write(this.playerProto);
		w.Write(this.resourceMultiplier);
		w.Write(this.creationTime.Ticks);
	}

	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.galaxyAlgo = r.ReadInt32();
		this.galaxySeed = r.ReadInt32();
		this.starCount = r.ReadInt32();
		this.playerProto = r.ReadInt32();
		this.resourceMultiplier = r.ReadSingle();
		this.creationTime = new DateTime(r.ReadInt64());
	}

	public int galaxyAlgo;

	public int galaxySeed;

	public int starCount;

	public int playerProto;

	public float resourceMultiplier;

	public DateTime creationTime;
}

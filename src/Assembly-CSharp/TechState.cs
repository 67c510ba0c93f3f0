/*
 * Value snapshot of a tech's progress: unlocked flag, current and maximum level, and hashes
 * uploaded versus needed. The constructor only copies its arguments.
 */
using System;

public struct TechState
{
	public TechState(bool _unlocked, int _curLevel, int _maxLevel, long _hashUploaded, long _hashNeeded)
	{
		this.unlocked = _unlocked;
		this.curLevel = _curLevel;
		this.maxLevel = _maxLevel;
		this.hashUploaded = _hashUploaded;
		this.hashNeeded = _hashNeeded;
	}

	public bool unlocked;

	public int curLevel;

	public int maxLevel;

	public long hashUploaded;

	public long hashNeeded;
}

/*
 * Measures elapsed seconds since Begin with the high-resolution Stopwatch timestamp, dividing the
 * tick difference by ticks per second.
 */
using System;
using System.Diagnostics;

public class HighStopwatch
{
	public long Frequency
	{
		get
		{
			return Stopwatch.Frequency;
		}
	}

	public long Value
	{
		get
		{
			return Stopwatch.GetTimestamp();
		}
	}

	public void Begin()
	{
		this.begin = Stopwatch.GetTimestamp();
	}

	public double duration
	{
		get
		{
			return (double)(Stopwatch.GetTimestamp() - this.begin) / (double)Stopwatch.Frequency;
		}
	}

	private long begin;
}

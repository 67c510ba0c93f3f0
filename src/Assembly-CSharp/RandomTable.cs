/*
 * Gives repeatable random draws by advancing a caller-held seed by reference. A linear
 * congruential step gives uniform values in [0,1), and Box–Muller turns these into normals for
 * vectors or into integers below n.
 */
using System;

public static class RandomTable
{
	private static double Next(ref int seed)
	{
		uint s = (uint)seed * 1664525u + 1013904223u;
		seed = (int)s;
		return (double)(s >> 8) / 16777216.0;
	}

	private static double Gauss(ref int seed)
	{
		// Using 1 − Next keeps u in (0,1], so Log never receives zero.
		double u = 1.0 - RandomTable.Next(ref seed);
		double v = RandomTable.Next(ref seed);
		return Math.Sqrt(-2.0 * Math.Log(u)) * Math.Cos(6.283185307179586 * v);
	}

	public static VectorLF3 SphericNormal(ref int seed, double scale)
	{
		double x = RandomTable.Gauss(ref seed);
		double y = RandomTable.Gauss(ref seed);
		double z = RandomTable.Gauss(ref seed);
		return new VectorLF3(x * scale, y * scale, z * scale);
	}

	public static int Integer(ref int seed, int n)
	{
		if (n <= 0)
		{
			return 0;
		}
		return (int)(RandomTable.Next(ref seed) * (double)n);
	}
}

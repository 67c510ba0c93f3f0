/*
 * Seeded 3D simplex noise. The constructor shuffles 0..255 with System.Random into a permutation
 * table doubled to 512 entries. Noise sums the falloff-weighted gradients of the four corners of
 * the simplex holding the point, and Noise3DFBM adds octaves of it. The same seed always gives the
 * same table and so the same field.
 */
using System;

public class SimplexNoise
{
	public SimplexNoise(int seed)
	{
		System.Random random = new System.Random(seed);
		for (int i = 0; i < 256; i++)
		{
			this.perm[i] = (byte)i;
		}
		// Fisher–Yates shuffle: each slot j swaps with a random slot from 0 to j.
		for (int j = 255; j > 0; j--)
		{
			int num = random.Next(j + 1);
			byte b = this.perm[j];
			this.perm[j] = this.perm[num];
			this.perm[num] = b;
		}
		// Doubling lets nested lookups such as perm[x + 1 + perm[...]] reach index 255 + 1 + 255 =
		// 511 without wrapping.
		for (int k = 0; k < 256; k++)
		{
			this.perm[k + 256] = this.perm[k];
		}
	}

	public double Noise(double xin, double yin, double zin)
	{
		// Skewing by (x+y+z)/3 maps the simplex grid onto cubes so floor finds the cell. Unskewing
		// by /6 brings the cell origin back, and num6–num8 are the point's offsets from it.
		double num = (xin + yin + zin) / 3.0;
		int num2 = (int)Math.Floor(xin + num);
		int num3 = (int)Math.Floor(yin + num);
		int num4 = (int)Math.Floor(zin + num);
		double num5 = (double)(num2 + num3 + num4) / 6.0;
		double num6 = xin - ((double)num2 - num5);
		double num7 = yin - ((double)num3 - num5);
		double num8 = zin - ((double)num4 - num5);
		int num9;
		int num10;
		int num11;
		int num12;
		int num13;
		int num14;
		// Ordering the offsets picks one of six tetrahedra. num9–num11 and num12–num14 are the
		// second and third corners' unit steps; for example, x ≥ y ≥ z steps x first, then x and
		// y.
		if (num6 >= num7)
		{
			if (num7 >= num8)
			{
				num9 = 1; num10 = 0; num11 = 0; num12 = 1; num13 = 1; num14 = 0;
			}
			else if (num6 >= num8)
			{
				num9 = 1; num10 = 0; num11 = 0; num12 = 1; num13 = 0; num14 = 1;
			}
			else
			{
				num9 = 0; num10 = 0; num11 = 1; num12 = 1; num13 = 0; num14 = 1;
			}
		}
		else if (num7 < num8)
		{
			num9 = 0; num10 = 0; num11 = 1; num12 = 0; num13 = 1; num14 = 1;
		}
		else if (num6 < num8)
		{
			num9 = 0; num10 = 1; num11 = 0; num12 = 0; num13 = 1; num14 = 1;
		}
		else
		{
			num9 = 0; num10 = 1; num11 = 0; num12 = 1; num13 = 1; num14 = 0;
		}
		// Masking to 255 wraps lattice coordinates, so the field repeats every 256 cells.
		int num15 = num2 & 255;
		int num16 = num3 & 255;
		int num17 = num4 & 255;
		double num18 = this.Corner(this.perm[num15 + this.perm[num16 + this.perm[num17]]], num6, num7, num8);
		num18 += this.Corner(this.perm[num15 + num9 + this.perm[num16 + num10 + this.perm[num17 + num11]]], num6 - (double)num9 + 1.0 / 6.0, num7 - (double)num10 + 1.0 / 6.0, num8 - (double)num11 + 1.0 / 6.0);
		num18 += this.Corner(this.perm[num15 + num12 + this.perm[num16 + num13 + this.perm[num17 + num14]]], num6 - (double)num12 + 1.0 / 3.0, num7 - (double)num13 + 1.0 / 3.0, num8 - (double)num14 + 1.0 / 3.0);
		num18 += this.Corner(this.perm[num15 + 1 + this.perm[num16 + 1 + this.perm[num17 + 1]]], num6 - 0.5, num7 - 0.5, num8 - 0.5);
		return 32.0 * num18;
	}

	/// <summary>
	/// Octave i samples at deltaWLen^i times the coordinates with weight deltaAmp^i, so with the
	/// defaults three octaves weigh 1, 0.5 and 0.25. nOctaves 0 returns 0.
	/// </summary>
	public double Noise3DFBM(double x, double y, double z, int nOctaves, double deltaAmp = 0.5, double deltaWLen = 2.0)
	{
		double num = 0.0;
		double num2 = 1.0;
		for (int i = 0; i < nOctaves; i++)
		{
			num += this.Noise(x, y, z) * num2;
			num2 *= deltaAmp;
			x *= deltaWLen;
			y *= deltaWLen;
			z *= deltaWLen;
		}
		return num;
	}

	private double Corner(int gi, double x, double y, double z)
	{
		// Each corner falls off as (0.6 − r²)^4 and contributes nothing beyond r² = 0.6. gi % 12
		// picks one of 12 gradients by choosing the summed pair (x,y, x,z or y,z) and its two
		// signs.
		double num = 0.6 - x * x - y * y - z * z;
		if (num < 0.0)
		{
			return 0.0;
		}
		int num2 = gi % 12;
		double num3 = (num2 < 8) ? x : y;
		double num4 = (num2 < 4) ? y : z;
		num3 = (((num2 & 1) == 0) ? num3 : (-num3));
		num4 = (((num2 & 2) == 0) ? num4 : (-num4));
		num *= num;
		return num * num * (num3 + num4);
	}

	private byte[] perm = new byte[512];
}

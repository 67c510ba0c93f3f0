/*
 * Generates pseudo-random numbers with a Lehmer multiplicative step: multiplier 48271, modulus
 * 2^31−1. The state is kept in the public seed, shifted down by one. Range01 advances that state,
 * and every other method draws from it, so results depend on call order. A shared static instance
 * seeded from the clock supplies seeds for instances built without one.
 */
namespace GALRIDOR
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class Random
    {
        private static readonly Random _global = new Random((uint) (DateTime.Now.Ticks & 0xffffffffL));

        public uint seed;

        public Random()
        {
            _global.Range01();
            // The shared generator is advanced first, so default-built instances made one after
            // another start from different seeds.
            this.seed = ~_global.seed;
        }

        public Random(uint seed)
        {
            this.seed = seed;
        }

        public double Range01()
        {
            // Example: seed 0 becomes 1, times 48271 gives 48271, minus 1 gives 48270. The state
            // stays in 0..2147483645, so the division returns a value in [0, 1).
            this.seed = (uint) ((((this.seed % 2147483646u) + 1u) * 48271uL) % 0x7fffffffuL) - 1u;
            return ((double) this.seed) / 2.147483646E+09;
        }

        public float Range(float minValue, float maxValue)
        {
            if (minValue > maxValue)
            {
                Kit.Swap<float>(ref minValue, ref maxValue);
            }
            return (minValue + ((maxValue - minValue) * (float) this.Range01()));
        }

        public int Range(int minValue, int maxValue)
        {
            if (minValue > maxValue)
            {
                Kit.Swap<int>(ref minValue, ref maxValue);
            }
            // The upper bound is exclusive. Range(0, 10) with a draw of 0.95 gives 0 + (int)9.5 =
            // 9, and equal bounds return minValue.
            return (minValue + ((int) ((maxValue - minValue) * this.Range01())));
        }

        public bool Test(float probability)
        {
            return (this.Range01() < probability);
        }

        /// <summary>
        /// Subtracts each probability in turn from one draw until the draw falls below one of them.
        /// If none matches, the last index is returned, and its own probability is never read.
        /// </summary>
        public int Choose(Func<int, float> getProbability, int startIndex, int count)
        {
            int num = (startIndex + count) - 1;
            float num2 = (float) this.Range01();
            while (startIndex < num)
            {
                float num3 = getProbability(startIndex);
                if (num2 < num3)
                {
                    return startIndex;
                }
                num2 -= num3;
                startIndex++;
            }
            return num;
        }

        public int Choose(IList<float> probabilities, int startIndex = 0, int count = 0)
        {
            // A count below 1, or one past the list's end, means the rest of the list from
            // startIndex.
            if ((count < 1) || (count > (probabilities.Count - startIndex)))
            {
                count = probabilities.Count - startIndex;
            }
            return this.Choose(delegate (int i) {
                return probabilities[i];
            }, startIndex, count);
        }

        public void Sort<T>(IList<T> list, int startIndex = 0, int count = 0)
        {
            int num = startIndex + count;
            if ((num <= startIndex) || (num > list.Count))
            {
                num = list.Count;
            }
            // Swaps each position in the range with a position drawn from the whole range,
            // reordering the list in place.
            for (int i = startIndex; i < num; i++)
            {
                int minValue = this.Range(startIndex, num);
                T local = list[i];
                list[i] = list[minValue];
                list[minValue] = local;
            }
        }

        public float Normal(float averageValue, float standardDeviation)
        {
            // Box–Muller transform. Because 1 − Range01 lies in (0, 1], the logarithm stays
            // finite.
            return (averageValue + (standardDeviation * ((float) (Math.Sqrt(-2.0 * Math.Log(1.0 - this.Range01())) * Math.Sin((6.2831853071795862 * this.Range01()))))));
        }
    }
}

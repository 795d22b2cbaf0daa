// Stand-in for the Mersenne Twister plug-in (jp.zallera.PseudoRandom) that LocalRandom draws its numbers from:
// MT19937 (Matsumoto and Nishimura) behind System.Random's methods.
using System;

namespace jp.zallera.PseudoRandom
{
    public class MersenneTwister : Random
    {
        const int N = 624, M = 397;
        const uint MatrixA = 0x9908b0df, Upper = 0x80000000, Lower = 0x7fffffff;
        readonly uint[] mt = new uint[N];
        int mti;

        public MersenneTwister(uint seed)
        {
            mt[0] = seed;
            for (mti = 1; mti < N; mti++)
                mt[mti] = 1812433253u * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
        }

        uint NextUInt()
        {
            if (mti >= N)
            {
                for (int k = 0; k < N; k++)
                {
                    uint y = (mt[k] & Upper) | (mt[(k + 1) % N] & Lower);
                    mt[k] = mt[(k + M) % N] ^ (y >> 1) ^ ((y & 1) != 0 ? MatrixA : 0);
                }
                mti = 0;
            }
            uint v = mt[mti++];
            v ^= v >> 11;
            v ^= (v << 7) & 0x9d2c5680;
            v ^= (v << 15) & 0xefc60000;
            v ^= v >> 18;
            return v;
        }

        // [0, 1)
        protected override double Sample() { return NextUInt() * (1.0 / 4294967296.0); }
        public override double NextDouble() { return Sample(); }
        public override int Next()
        {
            int v;
            do v = (int)(NextUInt() >> 1); while (v == int.MaxValue); // Random.Next() stays below int.MaxValue
            return v;
        }
        public override int Next(int maxValue)
        {
            if (maxValue < 0) throw new ArgumentOutOfRangeException(nameof(maxValue));
            return (int)(Sample() * maxValue);
        }
        public override int Next(int minValue, int maxValue)
        {
            if (minValue > maxValue) throw new ArgumentOutOfRangeException(nameof(minValue));
            return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
        }
        public override void NextBytes(byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; i++) buffer[i] = (byte)NextUInt();
        }
    }
}

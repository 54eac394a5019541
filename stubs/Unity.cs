// Stand-in for Unity's engine: the 2D vector and the one shared random generator.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public static readonly Vector2 zero = new Vector2(0, 0);

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public static class Random
    {
        // The whole state of the generator (SplitMix64), so that it can be read and put back.
        public struct State
        {
            internal ulong s;
        }

        public static State state = new State { s = (ulong)Environment.TickCount };

        public static void InitState(int seed) => state.s = (ulong)seed;

        // min inclusive, max exclusive; min where the range is empty.
        public static int Range(int min, int max)
        {
            ulong z = state.s += 0x9E3779B97F4A7C15;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
            z ^= z >> 31;
            return max <= min ? min : min + (int)(z % (ulong)(max - min));
        }
    }
}

using System;

/// <summary>
/// Squirrel3 noise hash used as a random number generator. The seed is mixed with a per-process
/// counter, so every new instance, even with the same seed, gives fresh values.
/// </summary>
public class Squirrel3
{
    private const uint Noise1 = 0xB5297A4D;
    private const uint Noise2 = 0x68E31DA4;
    private const uint Noise3 = 0x1B56C4E9;

    private static uint instances = (uint)Environment.TickCount;

    private readonly uint seed;
    private int position;

    public Squirrel3(int seed)
    {
        this.seed = (uint)seed ^ Hash(++instances, 0x9E3779B9);
    }

    private static uint Hash(uint position, uint seed)
    {
        uint bits = position;
        bits *= Noise1;
        bits += seed;
        bits ^= bits >> 8;
        bits += Noise2;
        bits ^= bits << 8;
        bits *= Noise3;
        bits ^= bits >> 8;
        return bits;
    }

    private uint Next() => Hash((uint)position++, seed);

    public float Range(float min, float max) => min + (max - min) * (Next() / (float)uint.MaxValue);

    // max is exclusive, as with UnityEngine.Random.Range(int, int)
    public int Range(int min, int max) => max <= min ? min : min + (int)(Next() % (uint)(max - min));

    public bool Bool() => (Next() & 1) == 1;
}

using System;

namespace noise.module
{
    /// <summary>
    /// Fractal noise: the sum of OctaveCount octaves of seeded gradient noise, each at twice the
    /// frequency and half the amplitude of the one before. The same seed gives the same values,
    /// which spread over about -1 to 1.
    /// </summary>
    public class Perlin : ModuleBase
    {
        /// <summary>
        /// The twelve gradients of the lattice: the middles of a cube's edges.
        /// </summary>
        private static readonly int[,] Gradients =
        {
            { 1, 1, 0 }, { -1, 1, 0 }, { 1, -1, 0 }, { -1, -1, 0 },
            { 1, 0, 1 }, { -1, 0, 1 }, { 1, 0, -1 }, { -1, 0, -1 },
            { 0, 1, 1 }, { 0, -1, 1 }, { 0, 1, -1 }, { 0, -1, -1 }
        };

        protected double _lacunarity = 2.0;

        protected double _persistence = 0.5;

        /// <summary>
        /// The frequency of the first octave.
        /// </summary>
        public double Frequency { get; set; } = 1.0;

        public int OctaveCount { get; set; } = 6;

        public int Seed { get; set; }

        /// <summary>
        /// Chooses the curve between lattice points: straight, cubic or quintic.
        /// </summary>
        public NoiseQuality NoiseQuality { get; set; } = NoiseQuality.QUALITY_STD;

        /// <summary>
        /// The sum of the octaves at (x, y, z). Each octave has a seed of its own.
        /// </summary>
        public override double GetValue(double x, double y, double z)
        {
            double value = 0;
            double amplitude = 1;
            x *= Frequency;
            y *= Frequency;
            z *= Frequency;
            for (int octave = 0; octave < OctaveCount; octave++)
            {
                value += Octave(GradientNoise(x, y, z, Seed + octave)) * amplitude;
                x *= _lacunarity;
                y *= _lacunarity;
                z *= _lacunarity;
                amplitude *= _persistence;
            }
            return value;
        }

        /// <summary>
        /// Shapes one octave's signal before it is added; plain Perlin noise keeps it.
        /// </summary>
        protected virtual double Octave(double signal)
        {
            return signal;
        }

        /// <summary>
        /// Gradient noise: each lattice corner around the point gets a gradient picked by the seed,
        /// and the corners' dot products with the offset to the point are blended.
        /// </summary>
        private double GradientNoise(double x, double y, double z, int seed)
        {
            // The high octaves reach past the range of int, so the lattice is found through long.
            long x0 = (long)Math.Floor(x);
            long y0 = (long)Math.Floor(y);
            long z0 = (long)Math.Floor(z);
            double fx = x - x0;
            double fy = y - y0;
            double fz = z - z0;
            double sx = Curve(fx);
            double sy = Curve(fy);
            double sz = Curve(fz);

            double[] corners = new double[8];
            for (int i = 0; i < 8; i++)
            {
                int dx = i & 1;
                int dy = (i >> 1) & 1;
                int dz = (i >> 2) & 1;
                int g = Hash(x0 + dx, y0 + dy, z0 + dz, seed);
                corners[i] = Gradients[g, 0] * (fx - dx) + Gradients[g, 1] * (fy - dy) + Gradients[g, 2] * (fz - dz);
            }

            double y00 = Lerp(Lerp(corners[0], corners[1], sx), Lerp(corners[2], corners[3], sx), sy);
            double y01 = Lerp(Lerp(corners[4], corners[5], sx), Lerp(corners[6], corners[7], sx), sy);
            return Lerp(y00, y01, sz);
        }

        private double Curve(double t)
        {
            switch (NoiseQuality)
            {
                case NoiseQuality.QUALITY_FAST:
                    return t;
                case NoiseQuality.QUALITY_STD:
                    return t * t * (3 - 2 * t);
                default:
                    return t * t * t * (t * (t * 6 - 15) + 10);
            }
        }

        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Mixes a lattice corner and the seed into the index of one of the twelve gradients.
        /// </summary>
        private static int Hash(long x, long y, long z, int seed)
        {
            unchecked
            {
                uint h = (uint)(x * 73856093) ^ (uint)(y * 19349663) ^ (uint)(z * 83492791) ^ (uint)(seed * 1013904223);
                h ^= h >> 15;
                h *= 0x2c1b3c6d;
                h ^= h >> 12;
                h *= 0x297a2d39;
                h ^= h >> 15;
                return (int)(h % 12);
            }
        }
    }
}

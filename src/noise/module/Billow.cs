using System;

namespace noise.module
{
    /// <summary>
    /// Perlin noise whose octaves are each folded to 2|n| - 1, which gives rounded lumps with
    /// sharp creases between them.
    /// </summary>
    public class Billow : Perlin
    {
        /// <summary>
        /// How much the frequency grows from one octave to the next.
        /// </summary>
        public double Lacunarity
        {
            get { return _lacunarity; }
            set { _lacunarity = value; }
        }

        /// <summary>
        /// How much the amplitude shrinks from one octave to the next.
        /// </summary>
        public double Persistence
        {
            get { return _persistence; }
            set { _persistence = value; }
        }

        /// <summary>
        /// The sum of the folded octaves, raised by 0.5: folded octaves lean below zero, and the
        /// raise brings their sum back towards the -1 to 1 spread of the other modules.
        /// </summary>
        public override double GetValue(double x, double y, double z)
        {
            return base.GetValue(x, y, z) + 0.5;
        }

        protected override double Octave(double signal)
        {
            return 2 * Math.Abs(signal) - 1;
        }
    }
}

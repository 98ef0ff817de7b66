namespace noise.module
{
    /// <summary>
    /// Multiplies the values of two source modules at the same point.
    /// </summary>
    public class Multiply : ModuleBase
    {
        public ModuleBase InputA { get; set; }

        public ModuleBase InputB { get; set; }

        /// <summary>
        /// InputA's value times InputB's value at (x, y, z).
        /// </summary>
        public override double GetValue(double x, double y, double z)
        {
            return InputA.GetValue(x, y, z) * InputB.GetValue(x, y, z);
        }
    }
}

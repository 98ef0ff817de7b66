namespace noise.module
{
    /// <summary>
    /// A noise module gives a value for every point in three-dimensional space.
    /// </summary>
    public abstract class ModuleBase
    {
        /// <summary>
        /// The module's value at the point (x, y, z).
        /// </summary>
        public abstract double GetValue(double x, double y, double z);
    }
}

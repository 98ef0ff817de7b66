using noise.module;

namespace noise.model
{
    /// <summary>
    /// Samples a module on the flat plane y = 0, for height maps.
    /// </summary>
    public class Plane
    {
        private readonly ModuleBase _module;

        public Plane(ModuleBase module)
        {
            _module = module;
        }

        /// <summary>
        /// The module's value at (x, 0, z).
        /// </summary>
        public double GetValue(double x, double z)
        {
            return _module.GetValue(x, 0, z);
        }
    }
}

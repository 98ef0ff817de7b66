/*
 * Defines the catalogue of terrain types, each with a movement cost, a defensive multiplier and a
 * line-of-sight value. The static constructor builds nine fixed instances once and registers each
 * under its HexTypeId. LookupHexType returns the shared instance for an id; Hex.MovementCost calls
 * it for every hex that has no road.
 */
using System.Collections.Generic;

namespace SelreNix.Core
{
    public class HexType
    {
        public string Name { get; set; }
        public float MovementCost { get; set; }
        public float DefensiveMultiplier { get; set; }
        /// <summary>
        /// Only Hills (2) and Mountains (3) have a line of sight above 1.
        /// </summary>
        public int LineOfSight { get; set; }

        private static Dictionary<HexTypeId, HexType> _hexTypes;

        private static HexType Grassland;
        private static HexType Forest;
        private static HexType Hills;
        private static HexType Mountains;
        private static HexType Sea;
        private static HexType Ocean;
        private static HexType Desert;
        private static HexType Snow;
        private static HexType Mud;

        /// <summary>
        /// Only Forest, Hills and Mountains differ from the baseline of cost 1, defence 1 and sight
        /// 1. Forest raises defence to 1.5 without raising cost, while Hills raise cost to 2 and
        /// sight to 2 as well as defence to 1.5. Sea, Ocean, Desert, Snow and Mud are identical in
        /// every value except their name.
        /// </summary>
        static HexType()
        {
            Grassland = new HexType
            {
                Name = "Grassland",
                MovementCost = 1,
                DefensiveMultiplier = 1,
                LineOfSight = 1
            };

            Forest = new HexType
            {
                Name = "Forest",
                MovementCost = 1,
                DefensiveMultiplier = 1.5f,
                LineOfSight = 1
            };

            Hills = new HexType
            {
                Name = "Hills",
                MovementCost = 2,
                DefensiveMultiplier = 1.5f,
                LineOfSight = 2
            };

            Mountains = new HexType
            {
                Name = "Mountains",
                MovementCost = 3,
                DefensiveMultiplier = 2,
                LineOfSight = 3
            };

            Sea = new HexType
            {
                Name = "Sea",
                MovementCost = 1,
                DefensiveMultiplier = 1,
                LineOfSight = 1
            };

            Ocean = new HexType
            {
                Name = "Ocean",
                MovementCost = 1,
                DefensiveMultiplier = 1,
                LineOfSight = 1
            };

            Desert = new HexType
            {
                Name = "Desert",
                MovementCost = 1,
                DefensiveMultiplier = 1,
                LineOfSight = 1
            };

            Snow = new HexType
            {
                Name = "Snow",
                MovementCost = 1,
                DefensiveMultiplier = 1,
                LineOfSight = 1
            };

            Mud = new HexType
            {
                Name = "Mud",
                MovementCost = 1,
                DefensiveMultiplier = 1,
                LineOfSight = 1
            };

            // Dictionary.Add throws on a duplicate key, and inside a static constructor that
            // surfaces as a TypeInitializationException on first use of the type.
            _hexTypes = new Dictionary<HexTypeId, HexType>();

            _hexTypes.Add(HexTypeId.Grassland, Grassland);
            _hexTypes.Add(HexTypeId.Forest, Forest);
            _hexTypes.Add(HexTypeId.Hills, Hills);
            _hexTypes.Add(HexTypeId.Mountains, Mountains);
            _hexTypes.Add(HexTypeId.Sea, Sea);
            _hexTypes.Add(HexTypeId.Desert, Desert);
            _hexTypes.Add(HexTypeId.Snow, Snow);
            _hexTypes.Add(HexTypeId.Mud, Mud);
            _hexTypes.Add(HexTypeId.Ocean, Ocean);
        }

        public static HexType LookupHexType(HexTypeId hexTypeId)
        {
            // Throws KeyNotFoundException for an unregistered id, so every HexTypeId used on a map
            // without a road needs an entry here.
            return _hexTypes[hexTypeId];
        }
    }
}

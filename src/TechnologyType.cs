/*
 * Defines the fixed catalogue of technologies: each entry has a cost, a tier, the units,
 * improvements and terrain types it opens, the technologies that unlock it, and an optional
 * kingdom restriction. The entries are private static instances. The static constructor registers
 * them in TechnologyTypes by id, and LookupTechnologyType is the single way other code reaches
 * them. Static field initializers run before the static constructor body, so every instance exists
 * when it is added. The prerequisite lists form a graph that is entered through entries naming
 * TechnologyTypeId.Starting. Holding any one listed prerequisite is enough to unlock an entry.
 */
using System.Collections.Generic;

namespace SelreNix.Core
{
    /// <summary>
    /// Instances serve as shared, mutable definitions. Changing a property on an instance returned
    /// by LookupTechnologyType changes it for every player and battle.
    /// </summary>
    public class TechnologyType
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Added to the city-based surcharge computed in Technology.CurrentPriceOfTechnology. It is
        /// the full price when the surcharge floors to 0.
        /// </summary>
        public int BaseCost { get; set; }
        /// <summary>
        /// Selects the multiplier in TierMultiplierCost. Tier 0 is used only by starting entries,
        /// which have no key there.
        /// </summary>
        public int Tier { get; set; }

        /// <summary>
        /// The list properties default to empty lists rather than null, so entries that omit one
        /// can still be iterated and searched safely by the Technology lookups.
        /// </summary>
        public List<UnitTypeId> UnlockUnits { get; set; } = new List<UnitTypeId>();

        public List<ImprovementTypeId> UnlockImprovements { get; set; } = new List<ImprovementTypeId>();

        /// <summary>
        /// Any one of these ids unlocks the entry. An empty list means the entry can never be
        /// unlocked through Technology.IsTechnologyUnlocked.
        /// </summary>
        public List<TechnologyTypeId> UnlockedByTechnologies { get; set; } = new List<TechnologyTypeId>();
        /// <summary>
        /// Empty means every kingdom. Otherwise the entry is offered only to rulers of the listed
        /// kingdoms.
        /// </summary>
        public List<KingdomTypeId> OnlyAvailableForKingdoms { get; set; } = new List<KingdomTypeId>();

        public List<HexTypeId> UnlockTerrainTypes { get; set; } = new List<HexTypeId>();

        public int Points { get;set; } = 30;  // Tech are worth 30 victory points 

        /// <summary>
        /// Maps a tier to the factor that scales the city-based surcharge. For example, a surcharge
        /// sum of 1.5 at tier 3 adds floor(4.5) = 4 to the base cost. The dictionary is public and
        /// mutable, so any edit changes all prices at once.
        /// </summary>
        public static Dictionary<int, float> TierMultiplierCost = new Dictionary<int, float>()
        {
            {1, 1},
            {2, 2},
            {3, 3}
        };

        /// <summary>
        /// Filled once in the static constructor. Only the setter is private; the dictionary itself
        /// can still be modified by callers.
        /// </summary>
        public static Dictionary<TechnologyTypeId, TechnologyType> TechnologyTypes { get; private set; }

        /// <summary>
        /// The base grant of the Warrior unit and the everyday terrain types. With no prerequisites
        /// it can't be unlocked or bought. Its units and terrain count only once Starting is in a
        /// player's Technologies list. Naming its id as a prerequisite makes an entry available to
        /// everyone from the start.
        /// </summary>
        private static TechnologyType Starting = new TechnologyType()
        {
            Name = "Default tech",
            UnlockUnits = new List<UnitTypeId>() {
                UnitTypeId.Warrior,
            },
            Description = "Contains all the default technologies that should be available for all kingdoms",
            UnlockTerrainTypes = new List<HexTypeId>() {
                HexTypeId.Desert,
                HexTypeId.Grassland,
                HexTypeId.Hills,
                HexTypeId.Sea,
                HexTypeId.Snow,
                HexTypeId.Mud,
            },
            BaseCost = 0,
            Tier = 0
        };

        /// <summary>
        /// A first-tier entry open to all players via Starting; it adds the Horseman and is one of
        /// the two routes to Axe.
        /// </summary>
        private static TechnologyType HorseRiding = new TechnologyType()
        {
            Name = "Horse riding",
            UnlockUnits = new List<UnitTypeId>() {
                UnitTypeId.Horseman,
            },
            Description = "Makes the horseman unit available",
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Starting
            },
            BaseCost = 5,
            Tier = 1
        };

        /// <summary>
        /// Reachable only through Hunting. It adds the tree-cutting and lumber hut improvements and
        /// opens both Chivalry and Engineering.
        /// </summary>
        private static TechnologyType Forestry = new TechnologyType()
        {
            Name = "Forestry",
            Description = "Makes it possible to build lumberhut and to cut down forest",
            UnlockedByTechnologies = new List<TechnologyTypeId>() {
                TechnologyTypeId.Hunting,
            },
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.CutDownTree,
                ImprovementTypeId.LumberHut,
            },
            BaseCost = 6,
            Tier = 2
        };

        /// <summary>
        /// Either MountainClimbing or Farming unlocks it. In turn it is one route into Mining,
        /// Pikes and Smithery.
        /// </summary>
        private static TechnologyType Archery = new TechnologyType()
        {
            Name = "Archery",
            UnlockUnits = new List<UnitTypeId>() {
                UnitTypeId.Archer,
            },
            Description = "Makes the archer unit available",
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.MountainClimbing,
                TechnologyTypeId.Farming
            },
            BaseCost = 6,
            Tier = 2
        };

        /// <summary>
        /// The display name contains a newline, so it is shown on two lines wherever rendered as
        /// is. It opens Slaughter, Roads and Exploration.
        /// </summary>
        private static TechnologyType AnimalHusbandry = new TechnologyType()
        {
            Name = "Animal \nHusbandry",
            Description = "Makes it possible to create pastures with Horses & Cows",
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.PastureCow,
                ImprovementTypeId.PastureHorse,
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Starting
            },
            BaseCost = 5,
            Tier = 1
        };

        /// <summary>
        /// A first-tier entry whose only onward link is Forestry.
        /// </summary>
        private static TechnologyType Hunting = new TechnologyType()
        {
            Name = "Hunting",
            Description = "Makes it possible to hunt Deer & Elephant",
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.HuntDeer,
                ImprovementTypeId.HuntElephant,
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Starting
            },
            BaseCost = 5,
            Tier = 1
        };

        /// <summary>
        /// Requires AnimalHusbandry. It is the only route into Trade and one of two into
        /// Ballistics.
        /// </summary>
        private static TechnologyType Slaughter = new TechnologyType()
        {
            Name = "Slaughter",
            Description = "Makes it possible to build the Slaughterhouse",
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.Slaughterhouse
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.AnimalHusbandry
            },
            BaseCost = 6,
            Tier = 2
        };

        /// <summary>
        /// Opens the farm improvement and is a prerequisite option for Archery, Roads and Pikes.
        /// </summary>
        private static TechnologyType Farming = new TechnologyType()
        {
            Name = "Farming",
            Description = "Makes it possible to build farms on fertile lands",
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.Farm
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Starting
            },
            BaseCost = 5,
            Tier = 1
        };

        /// <summary>
        /// Opens fishing and is the gate to both sea branches, Sailing and Exploration.
        /// </summary>
        private static TechnologyType Fishing = new TechnologyType()
        {
            Name = "Fishing",
            Description = "Makes it possible to fish in the sea",
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.CatchFish
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Starting
            },
            BaseCost = 5,
            Tier = 1
        };

        /// <summary>
        /// Needs Fishing. It shares the Port improvement with Exploration; the improvement lists
        /// remove the duplicate.
        /// </summary>
        private static TechnologyType Sailing = new TechnologyType()
        {
            Name = "Sailing",
            Description = "Makes it possible to build ports and the Carrack ship",
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.Port,
                ImprovementTypeId.HarvestOcra
            },
            UnlockUnits = new List<UnitTypeId>() {
                UnitTypeId.Carrack,
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Fishing
            },
            BaseCost = 6,
            Tier = 2
        };

        /// <summary>
        /// Reached via AnimalHusbandry or Fishing. It is the only entry that unlocks the Ocean
        /// terrain type, and it also offers Port and the Caravel.
        /// </summary>
        private static TechnologyType Exploration = new TechnologyType()
        {
            Name = "Exploration",
            Description = "Makes it possible to build ports, the Caravel ship and explore oceans",
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.Port
            },
            UnlockUnits = new List<UnitTypeId>() {
                UnitTypeId.Caravel,
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.AnimalHusbandry,
                TechnologyTypeId.Fishing
            },
            UnlockTerrainTypes = new List<HexTypeId>() {
                HexTypeId.Ocean
            },
            BaseCost = 6,
            Tier = 2
        };

        /// <summary>
        /// A third-tier entry, so at tier factor 3 each unit of surcharge adds 3 to its base cost
        /// of 7. Either sea branch unlocks it.
        /// </summary>
        private static TechnologyType Navigation = new TechnologyType()
        {
            Name = "Navigation",
            Description = "Makes it possible to build Galleon ship",
            UnlockUnits = new List<UnitTypeId>() {
                UnitTypeId.Galleon,
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Sailing,
                TechnologyTypeId.Exploration
            },
            BaseCost = 7,
            Tier = 3
        };

        /// <summary>
        /// Opens the Roads improvement. Whether a hex accepts it is decided by the movement-type
        /// check in Technology.GetAllImprovementsAvailableForHex.
        /// </summary>
        private static TechnologyType Roads = new TechnologyType()
        {
            Name = "Roads",
            Description = "Build roads",
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.Roads
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Farming,
                TechnologyTypeId.AnimalHusbandry
            },
            BaseCost = 6,
            Tier = 2
        };

        /// <summary>
        /// Kingdom starting entries have no prerequisites and tier 0, so they are never offered for
        /// purchase. The kingdom filter keeps each one visible only to its own kingdom, where it
        /// contributes that kingdom's leader unit once owned.
        /// </summary>
        private static TechnologyType BlueStartingTechnology = new TechnologyType()
        {
            Name = "Blue",
            Description = "Blue starting technology",
            BaseCost = 0,
            Tier = 0,
            UnlockUnits = new List<UnitTypeId>(){
                UnitTypeId.LeaderBlue
            },
            OnlyAvailableForKingdoms = new List<KingdomTypeId>(){
                KingdomTypeId.Blue
            }
        };

        /// <summary>
        /// Same pattern as the Blue entry, restricted to the Red kingdom and its leader unit.
        /// </summary>
        private static TechnologyType RedStartingTechnology = new TechnologyType()
        {
            Name = "Red",
            Description = "Red starting technology",
            BaseCost = 0,
            Tier = 0,
            UnlockUnits = new List<UnitTypeId>(){
                UnitTypeId.LeaderRed
            },
            OnlyAvailableForKingdoms = new List<KingdomTypeId>(){
                KingdomTypeId.Red
            }
        };

        /// <summary>
        /// Same pattern, restricted to the Purple kingdom and its leader unit.
        /// </summary>
        private static TechnologyType PurpleStartingTechnology = new TechnologyType()
        {
            Name = "Purple",
            Description = "Purple starting technology",
            BaseCost = 0,
            Tier = 0,
            UnlockUnits = new List<UnitTypeId>(){
                UnitTypeId.LeaderPurple
            },
            OnlyAvailableForKingdoms = new List<KingdomTypeId>(){
                KingdomTypeId.Purple
            }
        };

        /// <summary>
        /// Same pattern, restricted to the Orange kingdom and its leader unit.
        /// </summary>
        private static TechnologyType OrangeStartingTechnology = new TechnologyType()
        {
            Name = "Orange",
            Description = "Orange starting technology",
            BaseCost = 0,
            Tier = 0,
            UnlockUnits = new List<UnitTypeId>(){
                UnitTypeId.LeaderOrange
            },
            OnlyAvailableForKingdoms = new List<KingdomTypeId>(){
                KingdomTypeId.Orange
            }
        };

        /// <summary>
        /// Same pattern, restricted to the White kingdom and its leader unit.
        /// </summary>
        private static TechnologyType WhiteStartingTechnology = new TechnologyType()
        {
            Name = "White",
            Description = "White starting technology",
            BaseCost = 0,
            Tier = 0,
            UnlockUnits = new List<UnitTypeId>(){
                UnitTypeId.LeaderWhite
            },
            OnlyAvailableForKingdoms = new List<KingdomTypeId>(){
                KingdomTypeId.White
            }
        };

        /// <summary>
        /// Has a single prerequisite, Mining, and adds the Swordsman.
        /// </summary>
        private static TechnologyType Steel = new TechnologyType()
        {
            Name = "Steel",
            Description = "Enables the purchase of the Swordsman",
            UnlockUnits = new List<UnitTypeId>() {
                UnitTypeId.Swordsman
            },
            BaseCost = 7,
            Tier = 3,
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Mining,
            },
        };

        /// <summary>
        /// Besides the Axeman it opens the Quarry improvement. It unlocks Mining, Masonry and
        /// Physics, and Mining can in turn be reached from it.
        /// </summary>
        private static TechnologyType Axe = new TechnologyType()
        {
            Name = "Axe",
            Description = "Enables the purchase of the Axeman",
            UnlockUnits = new List<UnitTypeId>() {
                UnitTypeId.Axeman
            },
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.Quarry
            },
            BaseCost = 6,
            Tier = 2,
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.HorseRiding,
                TechnologyTypeId.MountainClimbing
            },
        };

        /// <summary>
        /// Three routes lead here: Archery, Axe or MountainClimbing. It opens Steel, Smithery and
        /// Physics.
        /// </summary>
        private static TechnologyType Mining = new TechnologyType()
        {
            Name = "Mining",
            Description = "Enables mining of gold",
            UnlockImprovements = new List<ImprovementTypeId> {
                ImprovementTypeId.Goldmine
            },
            BaseCost = 6,
            Tier = 2,
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Archery,
                TechnologyTypeId.Axe,
                TechnologyTypeId.MountainClimbing
            }
        };

        /// <summary>
        /// Unlocked only through Forestry; adds the HeavyCavalry unit.
        /// </summary>
        private static TechnologyType Chivalry = new TechnologyType()
        {
            Name = "Chivalry",
            UnlockUnits = new List<UnitTypeId>() {
                UnitTypeId.HeavyCavalry,
            },
            Description = "Makes the knight unit available",
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Forestry
            },
            BaseCost = 7,
            Tier = 3
        };

        /// <summary>
        /// Sits behind Pikes, so it needs at least two purchases beyond a Starting-level entry.
        /// </summary>
        private static TechnologyType Crossbow = new TechnologyType()
        {
            Name = "Crossbow",
            UnlockUnits = new List<UnitTypeId>() {
                UnitTypeId.Crossbowman,
            },
            Description = "Makes the crossbowman unit available",
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Pikes
            },
            BaseCost = 7,
            Tier = 3
        };

        /// <summary>
        /// Any of Farming, Archery or Roads unlocks it. It is the only gate to Crossbow.
        /// </summary>
        private static TechnologyType Pikes = new TechnologyType()
        {
            Name = "Pikes",
            UnlockUnits = new List<UnitTypeId>() {
                UnitTypeId.Pikeman,
            },
            Description = "Makes the pikeman unit available",
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Farming,
                TechnologyTypeId.Archery,
                TechnologyTypeId.Roads
            },
            BaseCost = 6,
            Tier = 2
        };

        /// <summary>
        /// Unlocks the Goldsmith improvement. Either Mining or Archery is enough to reach it.
        /// </summary>
        private static TechnologyType Smithery = new TechnologyType()
        {
            Name = "Smithery",
            Description = "Makes it possible to build the blacksmith",
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.Goldsmith
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Mining,
                TechnologyTypeId.Archery
            },
            BaseCost = 7,
            Tier = 3
        };

        /// <summary>
        /// Requires Slaughter; opens the Market improvement.
        /// </summary>
        private static TechnologyType Trade = new TechnologyType()
        {
            Name = "Trade",
            Description = "Makes it possible to build the Market",
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.Market
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Slaughter
            },
            BaseCost = 7,
            Tier = 3
        };

        /// <summary>
        /// Requires Axe; opens the Stoneworks improvement.
        /// </summary>
        private static TechnologyType Masonry = new TechnologyType()
        {
            Name = "Masonry",
            Description = "Makes it possible to build the Stone Works",
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.Stoneworks
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Axe
            },
            BaseCost = 7,
            Tier = 3
        };

        /// <summary>
        /// Requires Forestry. It is the only entry here that adds both an improvement (Sawmill) and
        /// a siege unit (BattleRam).
        /// </summary>
        private static TechnologyType Engineering = new TechnologyType()
        {
            Name = "Engineering",
            Description = "Makes it possible to build the Sawmill",
            UnlockImprovements = new List<ImprovementTypeId>() {
                ImprovementTypeId.Sawmill
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Forestry
            },
            UnlockUnits = new List<UnitTypeId>{
                UnitTypeId.BattleRam
            },
            BaseCost = 7,
            Tier = 3
        };

        /// <summary>
        /// Either Axe or Mining unlocks it; adds the Catapult.
        /// </summary>
        private static TechnologyType Physics = new TechnologyType()
        {
            Name = "Physics",
            Description = "Makes it possible to build the Catapult",
            UnlockUnits = new List<UnitTypeId>{
                UnitTypeId.Catapult
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Axe,
                TechnologyTypeId.Mining
            },
            BaseCost = 7,
            Tier = 3
        };

        /// <summary>
        /// Either Slaughter or Roads unlocks it; adds the Ballista.
        /// </summary>
        private static TechnologyType Ballistics = new TechnologyType()
        {
            Name = "Ballistics",
            Description = "Makes it possible to build the Ballista",
            UnlockUnits = new List<UnitTypeId>{
                UnitTypeId.Ballista
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Slaughter,
                TechnologyTypeId.Roads
            },
            BaseCost = 7,
            Tier = 3
        };

        /// <summary>
        /// Open to all via Starting. It unlocks the Mountains terrain type and is a prerequisite
        /// option for Archery, Axe and Mining.
        /// </summary>
        private static TechnologyType MountainClimbing = new TechnologyType()
        {
            Name = "Mountain Climbing",
            Description = "Makes it possible climb mountains",
            UnlockTerrainTypes = new List<HexTypeId> {
                HexTypeId.Mountains
            },
            UnlockedByTechnologies = new List<TechnologyTypeId>{
                TechnologyTypeId.Starting
            },
            BaseCost = 5,
            Tier = 1
        };

        /// <summary>
        /// Registers each definition field under its id. Dictionary.Add throws on a repeated key,
        /// so each id may be added only once. Any id that is left out makes LookupTechnologyType
        /// throw.
        /// </summary>
        static TechnologyType()
        {
            TechnologyTypes = new Dictionary<TechnologyTypeId, TechnologyType>();

            TechnologyTypes.Add(TechnologyTypeId.Starting, Starting);
            TechnologyTypes.Add(TechnologyTypeId.HorseRiding, HorseRiding);
            TechnologyTypes.Add(TechnologyTypeId.AnimalHusbandry, AnimalHusbandry);
            TechnologyTypes.Add(TechnologyTypeId.Hunting, Hunting);
            TechnologyTypes.Add(TechnologyTypeId.Roads, Roads);
            TechnologyTypes.Add(TechnologyTypeId.Slaughter, Slaughter);
            TechnologyTypes.Add(TechnologyTypeId.Archery, Archery);
            TechnologyTypes.Add(TechnologyTypeId.Fishing, Fishing);
            TechnologyTypes.Add(TechnologyTypeId.Farming, Farming);
            TechnologyTypes.Add(TechnologyTypeId.Smithery, Smithery);
            TechnologyTypes.Add(TechnologyTypeId.Chivalry, Chivalry);
            TechnologyTypes.Add(TechnologyTypeId.Crossbow, Crossbow);
            TechnologyTypes.Add(TechnologyTypeId.Mining, Mining);
            TechnologyTypes.Add(TechnologyTypeId.Axe, Axe);
            TechnologyTypes.Add(TechnologyTypeId.Pikes, Pikes);
            TechnologyTypes.Add(TechnologyTypeId.Forestry, Forestry);
            TechnologyTypes.Add(TechnologyTypeId.Steel, Steel);
            TechnologyTypes.Add(TechnologyTypeId.Sailing, Sailing);
            TechnologyTypes.Add(TechnologyTypeId.Exploration, Exploration);
            TechnologyTypes.Add(TechnologyTypeId.Navigation, Navigation);
            TechnologyTypes.Add(TechnologyTypeId.Trade, Trade);
            TechnologyTypes.Add(TechnologyTypeId.Masonry, Masonry);
            TechnologyTypes.Add(TechnologyTypeId.Engineering, Engineering);
            TechnologyTypes.Add(TechnologyTypeId.BlueStarting, BlueStartingTechnology);
            TechnologyTypes.Add(TechnologyTypeId.RedStarting, RedStartingTechnology);
            TechnologyTypes.Add(TechnologyTypeId.PurpleStarting, PurpleStartingTechnology);
            TechnologyTypes.Add(TechnologyTypeId.OrangeStarting, OrangeStartingTechnology);
            TechnologyTypes.Add(TechnologyTypeId.WhiteStarting, WhiteStartingTechnology);
            TechnologyTypes.Add(TechnologyTypeId.Physics, Physics);
            TechnologyTypes.Add(TechnologyTypeId.Ballistics, Ballistics);
            TechnologyTypes.Add(TechnologyTypeId.MountainClimbing, MountainClimbing);
        }

        public static TechnologyType LookupTechnologyType(TechnologyTypeId technologyTypeId)
        {
            // Uses the dictionary indexer, so an unregistered id throws KeyNotFoundException
            // rather than returning null.
            return TechnologyTypes[technologyTypeId];
        }
    }
}

/*
 * Defines the fixed catalogue of tile improvements: what each one harvests or exploits, which
 * hexes it may be built on, and its cost. It also holds each improvement's population, income and
 * adjacency bonuses and what it unlocks. Each entry is a static instance built with an object
 * initializer, and the static constructor registers all eighteen of them in one dictionary keyed
 * by ImprovementTypeId. C# runs static field initializers before the static constructor body, so
 * every instance already exists when it is added. Callers reach entries through LookupType, which
 * hands back the same shared instance on every call.
 */
using System;
using System.Collections.Generic;

namespace SelreNix.Core
{
    public class ImprovementType
    {
        /// <summary>
        /// Every list property here starts as its own empty list per instance, so an entry that
        /// never mentions a list still exposes an empty one rather than null.
        /// </summary>
        public List<ResourceTypeId> HarvestResource { get; set; } = new List<ResourceTypeId>();

        public int PopulationBonus { get; set; } = 0;

        public List<ResourceTypeId> ExploitResource { get; set; } = new List<ResourceTypeId>();

        /// <summary>
        /// Ids of other improvements this one pairs with through the three Adjacency multipliers
        /// below; each of the five Adjacency-type entries fills this list and sets at least one
        /// multiplier.
        /// </summary>
        public List<ImprovementTypeId> AdjacencyBonus { get; set; } = new List<ImprovementTypeId>();

        /// <summary>
        /// Multipliers default to 0, so an entry that leaves one unset gets no bonus of that kind
        /// from its adjacency list.
        /// </summary>
        public int AdjacencyPopulationBonusMultiplier { get; set; } = 0;

        public int AdjacencyIncomeBonusMultiplier { get; set; } = 0;

        public int AdjacencyTreasureBonusMultiplier { get; set; } = 0;

        /// <summary>
        /// Roads is the only entry that sets this, to 0.5; all others keep 0.
        /// </summary>
        public float MoveCostBonus { get; set; } = 0;

        /// <summary>
        /// The private setter means only the definitions inside this class can set it, through
        /// their object initializers; CutDownTree sets 2, HarvestOcra sets 10, and every other
        /// entry keeps 0.
        /// </summary>
        public int DirectIncome { get; private set; } = 0;

        /// <summary>
        /// Empty unless set; only Port, Roads, Market and the four workshop entries
        /// (Slaughterhouse, Sawmill, GoldSmith, Stoneworks) fill it, and Port's list holds only
        /// Sea.
        /// </summary>
        public List<HexTypeId> CanBeBuiltOnHexes { get; set; } = new List<HexTypeId>();

        /// <summary>
        /// No entry here sets this, so it is false for every registered type; the same goes for the
        /// three Enables lists below, which all stay empty.
        /// </summary>
        public bool OnlyAvailableOnOwnedHexes { get; set; } = false;

        public List<UnitTypeId> EnablesUnits { get; set; } = new List<UnitTypeId>();

        public List<ImprovementTypeId> EnablesImprovements { get; set; } = new List<ImprovementTypeId>();

        public List<CityUpgradeTypeId> EnablesUpgrades { get; set; } = new List<CityUpgradeTypeId>();

        /// <summary>
        /// Private setter, like DirectIncome; the five Harvest entries never set it and so keep
        /// null.
        /// </summary>
        public string ModelName { get; private set; } = null;

        /// <summary>
        /// No entry overrides this default, so every registered type reports 10 points.
        /// </summary>
        public int Points { get; set; } = 10;

        /// <summary>
        /// Port is the only entry that sets this flag and EnablesShipPurchase.
        /// </summary>
        public bool EnablesEmbarkment { get; set; } = false;

        public bool EnablesShipPurchase { get; set; } = false;

        /// <summary>
        /// No entry sets this, so it is 0 for every registered type.
        /// </summary>
        public float DefensiveMultiplier { get; set; } = 0;

        /// <summary>
        /// Ranges from 0 (CutDownTree, HarvestOcra) to 10 (Port, Market) among the registered
        /// entries.
        /// </summary>
        public int Cost { get; set; } = 0;

        public ImprovmentBaseType Type { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Filled once by the static constructor; the private setter keeps outside code from
        /// replacing the dictionary, but its contents can still be changed through the returned
        /// reference.
        /// </summary>
        public static Dictionary<ImprovementTypeId, ImprovementType> ImprovementTypes { get; private set; }

        /// <summary>
        /// Indexes the dictionary directly, so an id that was never registered throws
        /// KeyNotFoundException. The result is the shared catalogue instance, so changing its lists
        /// or settable properties changes it for every caller.
        /// </summary>
        public static ImprovementType LookupType(ImprovementTypeId improvementTypeId)
        {
            return ImprovementTypes[improvementTypeId];
        }

        static ImprovementType Farm = new ImprovementType
        {
            Name = "Farm",
            PopulationBonus = 3,
            Cost = 7,
            Type = ImprovmentBaseType.Exploit,
            ExploitResource = new List<ResourceTypeId>()
            {
                ResourceTypeId.Farmland
            },
            ModelName = "farm"
        };

        /// <summary>
        /// Takes a Forest or Deer resource for 2 direct income at no cost. LumberHut lists the same
        /// two resources as exploitable, and HuntDeer also harvests Deer.
        /// </summary>
        static ImprovementType CutDownTree = new ImprovementType
        {
            Name = "Cut down tree",
            DirectIncome = 2,
            HarvestResource = new List<ResourceTypeId>()
            {
                ResourceTypeId.Forest,
                ResourceTypeId.Deer
            },
            Cost = 0,
            Type = ImprovmentBaseType.Harvest
        };

        /// <summary>
        /// Map.BFS lets a unit step from land onto a water hex only when that hex has this
        /// improvement built, which fits Sea being its only allowed hex.
        /// </summary>
        static ImprovementType Port = new ImprovementType
        {
            Name = "Port",
            EnablesEmbarkment = true,
            EnablesShipPurchase = true,
            CanBeBuiltOnHexes = new List<HexTypeId>()
            {
                HexTypeId.Sea
            },
            PopulationBonus = 2,
            ModelName = "Port",
            Cost = 10,
            Type = ImprovmentBaseType.Building
        };

        static ImprovementType HuntDeer = new ImprovementType
        {
            Name = "Hunt deer",
            HarvestResource = new List<ResourceTypeId>()
            {
                ResourceTypeId.Deer
            },
            PopulationBonus = 1,
            Cost = 2,
            Type = ImprovmentBaseType.Harvest
        };

        static ImprovementType HuntElephant = new ImprovementType
        {
            Name = "Hunt elephant",
            HarvestResource = new List<ResourceTypeId>()
            {
                ResourceTypeId.Elephant
            },
            PopulationBonus = 2,
            Cost = 3,
            Type = ImprovmentBaseType.Harvest
        };

        /// <summary>
        /// Registered under ImprovementTypeId.HarvestOcra but lists ResourceTypeId.Orca; its direct
        /// income of 10 is the highest here, and it costs nothing.
        /// </summary>
        static ImprovementType HarvestOcra = new ImprovementType
        {
            Name = "Harvest Ocra",
            HarvestResource = new List<ResourceTypeId>()
            {
                ResourceTypeId.Orca
            },
            Cost = 0,
            DirectIncome = 10,
            Type = ImprovmentBaseType.Harvest
        };

        static ImprovementType CatchFish = new ImprovementType
        {
            Name = "Catch fish",
            HarvestResource = new List<ResourceTypeId>()
            {
                ResourceTypeId.Fish
            },
            PopulationBonus = 1,
            Cost = 2,
            Type = ImprovmentBaseType.Harvest
        };

        /// <summary>
        /// Limited to four land hex types, so roads can't be placed on Sea or Ocean.
        /// </summary>
        static ImprovementType Roads = new ImprovementType
        {
            Name = "Roads",
            MoveCostBonus = 0.5f,
            Cost = 2,
            Type = ImprovmentBaseType.Movement,
            ModelName = "road",
            CanBeBuiltOnHexes = new List<HexTypeId>()
            {
                HexTypeId.Desert,
                HexTypeId.Forest,
                HexTypeId.Grassland,
                HexTypeId.Mud
            }
        };

        /// <summary>
        /// Links to the four workshop ids, and each workshop in turn lists its own producer ids.
        /// For example, Stoneworks lists Quarry, so adjacency chains run producer, workshop,
        /// Market.
        /// </summary>
        static ImprovementType Market = new ImprovementType
        {
            Name = "Market",
            AdjacencyBonus = new List<ImprovementTypeId>()
            {
                ImprovementTypeId.Sawmill,
                ImprovementTypeId.Goldsmith,
                ImprovementTypeId.Stoneworks,
                ImprovementTypeId.Slaughterhouse
            },
            AdjacencyIncomeBonusMultiplier = 2,
            Cost = 10,
            ModelName = "market",
            Type = ImprovmentBaseType.Adjacency,
            CanBeBuiltOnHexes = new List<HexTypeId>()
            {
                HexTypeId.Desert,
                HexTypeId.Grassland,
                HexTypeId.Mud
            }
        };

        /// <summary>
        /// The only entry with a non-zero treasure multiplier (5); it pairs with both pasture
        /// entries and also adds population at multiplier 1.
        /// </summary>
        static ImprovementType Slaughterhouse = new ImprovementType
        {
            Name = "Slaughterhouse",
            AdjacencyBonus = new List<ImprovementTypeId>()
            {
                ImprovementTypeId.PastureHorse,
                ImprovementTypeId.PastureCow,
            },
            AdjacencyPopulationBonusMultiplier = 1,
            AdjacencyTreasureBonusMultiplier = 5,
            Cost = 5,
            ModelName = "slaughterhouse",
            Type = ImprovmentBaseType.Adjacency,
            CanBeBuiltOnHexes = new List<HexTypeId>()
            {
                HexTypeId.Desert,
                HexTypeId.Grassland,
                HexTypeId.Mud
            }
        };

        static ImprovementType Sawmill = new ImprovementType
        {
            Name = "Sawmill",
            AdjacencyBonus = new List<ImprovementTypeId>()
            {
                ImprovementTypeId.LumberHut
            },
            AdjacencyPopulationBonusMultiplier = 3,
            Cost = 5,
            ModelName = "sawmill",
            Type = ImprovmentBaseType.Adjacency,
            CanBeBuiltOnHexes = new List<HexTypeId>()
            {
                HexTypeId.Desert,
                HexTypeId.Grassland,
                HexTypeId.Mud
            }
        };

        /// <summary>
        /// Registered under ImprovementTypeId.Goldsmith and uses the "blacksmith" model; its single
        /// adjacency partner is the Gold Mine entry.
        /// </summary>
        static ImprovementType GoldSmith = new ImprovementType
        {
            Name = "Gold Smith",
            AdjacencyBonus = new List<ImprovementTypeId>()
            {
                ImprovementTypeId.Goldmine
            },
            AdjacencyIncomeBonusMultiplier = 4,
            Cost = 5,
            ModelName = "blacksmith",
            Type = ImprovmentBaseType.Adjacency,
            CanBeBuiltOnHexes = new List<HexTypeId>()
            {
                HexTypeId.Desert,
                HexTypeId.Grassland,
                HexTypeId.Mud
            }
        };

        /// <summary>
        /// The only workshop that sets both an income and a population multiplier, each 2, for an
        /// adjacent Quarry.
        /// </summary>
        static ImprovementType Stoneworks = new ImprovementType
        {
            Name = "Stoneworks",
            AdjacencyBonus = new List<ImprovementTypeId>()
            {
                ImprovementTypeId.Quarry
            },
            AdjacencyIncomeBonusMultiplier = 2,
            AdjacencyPopulationBonusMultiplier = 2,
            Cost = 5,
            ModelName = "stoneworks",
            Type = ImprovmentBaseType.Adjacency,
            CanBeBuiltOnHexes = new List<HexTypeId>()
            {
                HexTypeId.Desert,
                HexTypeId.Grassland,
                HexTypeId.Mud
            }
        };

        /// <summary>
        /// The four Exploit entries from here down are the producers that the workshops list in
        /// their AdjacencyBonus.
        /// </summary>
        static ImprovementType GoldMine = new ImprovementType
        {
            Name = "Gold Mine",
            ExploitResource = new List<ResourceTypeId>()
            {
                ResourceTypeId.Gold
            },
            PopulationBonus = 4,
            Cost = 5,
            ModelName = "mine",
            Type = ImprovmentBaseType.Exploit
        };

        static ImprovementType Quarry = new ImprovementType
        {
            Name = "Stone Quarry",
            ExploitResource = new List<ResourceTypeId>()
            {
                ResourceTypeId.Stone
            },
            PopulationBonus = 3,
            Cost = 5,
            ModelName = "quarry",
            Type = ImprovmentBaseType.Exploit
        };

        static ImprovementType PastureCow = new ImprovementType
        {
            Name = "Cow Pasture",
            ExploitResource = new List<ResourceTypeId>()
            {
                ResourceTypeId.Cow
            },
            PopulationBonus = 2,
            Cost = 5,
            ModelName = "cowpasture",
            Type = ImprovmentBaseType.Exploit
        };

        static ImprovementType PastureHorse = new ImprovementType
        {
            Name = "Horse Pasture",
            ExploitResource = new List<ResourceTypeId>()
            {
                ResourceTypeId.Horse
            },
            PopulationBonus = 2,
            Cost = 5,
            ModelName = "horsepasture",
            Type = ImprovmentBaseType.Exploit
        };

        /// <summary>
        /// Exploits the Forest and Deer resources that CutDownTree harvests; Sawmill lists this
        /// entry as its adjacency partner.
        /// </summary>
        static ImprovementType LumberHut = new ImprovementType
        {
            Name = "Lumber hut",
            PopulationBonus = 2,
            ExploitResource = new List<ResourceTypeId>()
            {
                ResourceTypeId.Forest,
                ResourceTypeId.Deer
            },
            Cost = 5,
            ModelName = "woodhut",
            Type = ImprovmentBaseType.Exploit
        };

        /// <summary>
        /// Adding an improvement needs both a static field above and an Add call here.
        /// Dictionary.Add throws on a repeated key, and an exception in a static constructor
        /// surfaces as TypeInitializationException, making every member of the type unusable.
        /// </summary>
        static ImprovementType()
        {
            ImprovementTypes = new Dictionary<ImprovementTypeId, ImprovementType>();

            ImprovementTypes.Add(ImprovementTypeId.HuntDeer, ImprovementType.HuntDeer);
            ImprovementTypes.Add(ImprovementTypeId.Market, ImprovementType.Market);
            ImprovementTypes.Add(ImprovementTypeId.HuntElephant, ImprovementType.HuntElephant);
            ImprovementTypes.Add(ImprovementTypeId.PastureCow, ImprovementType.PastureCow);
            ImprovementTypes.Add(ImprovementTypeId.PastureHorse, ImprovementType.PastureHorse);
            ImprovementTypes.Add(ImprovementTypeId.HarvestOcra, ImprovementType.HarvestOcra);
            ImprovementTypes.Add(ImprovementTypeId.Roads, ImprovementType.Roads);
            ImprovementTypes.Add(ImprovementTypeId.CatchFish, ImprovementType.CatchFish);
            ImprovementTypes.Add(ImprovementTypeId.Goldsmith, ImprovementType.GoldSmith);
            ImprovementTypes.Add(ImprovementTypeId.Goldmine, ImprovementType.GoldMine);
            ImprovementTypes.Add(ImprovementTypeId.Quarry, ImprovementType.Quarry);
            ImprovementTypes.Add(ImprovementTypeId.Sawmill, ImprovementType.Sawmill);
            ImprovementTypes.Add(ImprovementTypeId.LumberHut, ImprovementType.LumberHut);
            ImprovementTypes.Add(ImprovementTypeId.Farm, ImprovementType.Farm);
            ImprovementTypes.Add(ImprovementTypeId.Port, ImprovementType.Port);
            ImprovementTypes.Add(ImprovementTypeId.CutDownTree, ImprovementType.CutDownTree);
            ImprovementTypes.Add(ImprovementTypeId.Stoneworks, ImprovementType.Stoneworks);
            ImprovementTypes.Add(ImprovementTypeId.Slaughterhouse, ImprovementType.Slaughterhouse);
        }

    }
}

/*
 * Defines the catalogue of city upgrades: each instance bundles effect values (income, population,
 * coins, unit unlocks, veterancy unit lists, defence, ranged attack, exploration radius,
 * improvement income) with the city level it unlocks at and the branch it belongs to. The static
 * constructor builds thirty fixed instances once and registers each under its CityUpgradeTypeId in
 * a private dictionary. GetValidUpgrades filters that dictionary by exact level and by branch to
 * give the choices for a level. LookupUpgradeType turns a chosen id back into its instance.
 * Nothing outside the static constructor adds to or removes from the dictionary.
 */
using System.Collections.Generic;

namespace SelreNix.Core
{
    public class CityUpgradeType
    {
        /// <summary>
        /// GetValidUpgrades offers an entry when this matches the requested branch or is All.
        /// Entries in the Leader branch are offered only when Leader itself is requested.
        /// </summary>
        public UpgradeBranch UpgradeBranch { get; set; }
        public int Income { get; set; }
        public int Population { get; set; }
        /// <summary>
        /// Compared with equality, so an upgrade is offered only at exactly this level and never at
        /// later ones.
        /// </summary>
        public int UnlockedAtLevel { get; set; }
        public float DefensiveMultiplier { get; set; }
        public UnitTypeId UnitUpgrade { get; set; }
        public int UnitsPriceReduction { get; set; }
        public int ExploreRadiusHexes { get; set; }
        public float CityRangedAttack { get; set; }
        /// <summary>
        /// Starts as an empty list, so entries without veterancy have an empty list rather than
        /// null. The four veterancy entries replace it with their own list.
        /// </summary>
        public List<UnitTypeId> VeterancyUnitTypes { get; set; } = new List<UnitTypeId>();
        public int LootBonus { get; set; }
        public ImprovementTypeId ImprovementBonus { get; set; }
        public int ImprovementIncomeBonus { get; set; }
        public float TechTreeEffect { get; set; }

        /// <summary>
        /// Display text only and not unique: both income entries are named "Income bonus (+1)". The
        /// dictionary is keyed by id for that reason.
        /// </summary>
        public string Name { get; set; }
        public int Coins { get; set; }

        /// <summary>
        /// No entry in the static constructor sets this, so every catalogue entry keeps 10.
        /// </summary>
        public int Points { get; set; } = 10;

        /// <summary>
        /// Filled once by the static constructor with one instance per id, then only read by
        /// GetValidUpgrades and LookupUpgradeType.
        /// </summary>
        private static Dictionary<CityUpgradeTypeId, CityUpgradeType> _upgradeTypes;

        /// <summary>
        /// These fields are read only by the static constructor, which uses them to register each
        /// instance in _upgradeTypes.
        /// </summary>
        private static CityUpgradeType LeaderBlue;
        private static CityUpgradeType LeaderRed;
        private static CityUpgradeType LeaderOrange;
        private static CityUpgradeType LeaderWhite;
        private static CityUpgradeType LeaderPurple;

        private static CityUpgradeType PopulationGrowth1;
        private static CityUpgradeType IncomeGrowth1;
        private static CityUpgradeType Workshop;
        private static CityUpgradeType Library;

        private static CityUpgradeType Explorer;
        private static CityUpgradeType Embassy;

        private static CityUpgradeType CityWall;
        private static CityUpgradeType CityWall2;

        private static CityUpgradeType Coins1;
        private static CityUpgradeType Expansion;
        private static CityUpgradeType BonusUnit1;

        private static CityUpgradeType IncomeGrowth2;
        private static CityUpgradeType TradingPost;
        private static CityUpgradeType BonusUnitDefence1;
        private static CityUpgradeType BonusUnitDefence2;
        private static CityUpgradeType Artillery;
        private static CityUpgradeType ArcheryRange;
        private static CityUpgradeType Barracks;

        private static CityUpgradeType Lighthouse;
        private static CityUpgradeType Stable;
        private static CityUpgradeType BonusUnitWar1;
        private static CityUpgradeType BonusUnitWar2;
        private static CityUpgradeType BonusUnitWar3;
        private static CityUpgradeType Throne;
        private static CityUpgradeType BonusUnitWar4;

        /// <summary>
        /// Runs once, before the type is first used. In each object initializer, any effect field
        /// that is not named keeps its default: zero, or for VeterancyUnitTypes an empty list.
        /// </summary>
        static CityUpgradeType()
        {
            LeaderBlue = new CityUpgradeType()
            { Name = "Leader Blue", UnlockedAtLevel = 5, UnitUpgrade = UnitTypeId.LeaderBlue, UpgradeBranch = UpgradeBranch.Leader};

            // Red is the only leader unlocked at level 3. The level-3 rule in GetValidUpgrades
            // skips Leader entries, so it is still offered only to the Leader branch.
            LeaderRed = new CityUpgradeType()
            { Name = "Leader Red", UnlockedAtLevel = 3, UnitUpgrade = UnitTypeId.LeaderRed, UpgradeBranch = UpgradeBranch.Leader };

            LeaderOrange = new CityUpgradeType()
            { Name = "Leader Orange", UnlockedAtLevel = 5, UnitUpgrade = UnitTypeId.LeaderOrange, UpgradeBranch = UpgradeBranch.Leader };

            LeaderWhite = new CityUpgradeType()
            { Name = "Leader White", UnlockedAtLevel = 5, UnitUpgrade = UnitTypeId.LeaderWhite, UpgradeBranch = UpgradeBranch.Leader };

            LeaderPurple = new CityUpgradeType()
            { Name = "Leader Purple", UnlockedAtLevel = 4, UnitUpgrade = UnitTypeId.LeaderPurple, UpgradeBranch = UpgradeBranch.Leader };

            PopulationGrowth1 = new CityUpgradeType()
            { Name = "Population growth (+3)", UnlockedAtLevel = 4, Population = 3, UpgradeBranch = UpgradeBranch.Administration };

            IncomeGrowth1 = new CityUpgradeType()
            { Name = "Income bonus (+1)", UnlockedAtLevel = 2, Income = 1, UpgradeBranch = UpgradeBranch.All };

            // Has the same name and effect as IncomeGrowth1 but a separate id and level 7 instead
            // of 2, so a city can be offered income +1 at both levels.
            IncomeGrowth2 = new CityUpgradeType()
            { Name = "Income bonus (+1)", UnlockedAtLevel = 7, Income = 1, UpgradeBranch = UpgradeBranch.All };

            Workshop = new CityUpgradeType()
            { Name = "Workshop (units -2)", UnlockedAtLevel = 5, UnitsPriceReduction = 2, UpgradeBranch = UpgradeBranch.Administration };

            Library = new CityUpgradeType()
            { Name = "City tech -50%", UnlockedAtLevel = 6, TechTreeEffect = 0.5f, UpgradeBranch = UpgradeBranch.Administration };

            Explorer = new CityUpgradeType()
            { Name = "Explorer", UnlockedAtLevel = 2, UpgradeBranch = UpgradeBranch.All, ExploreRadiusHexes = 3 };

            Embassy = new CityUpgradeType()
            { Name = "Embassy", UnlockedAtLevel = 6, UpgradeBranch = UpgradeBranch.Administration, ExploreRadiusHexes = 5 };

            CityWall = new CityUpgradeType()
            { Name = "City Wall upgrade", UnlockedAtLevel = 3, DefensiveMultiplier = 0.5f, UpgradeBranch = UpgradeBranch.Defence };

            CityWall2 = new CityUpgradeType()
            { Name = "City Wall Upgrade", UnlockedAtLevel = 6, DefensiveMultiplier = 0.5f, UpgradeBranch = UpgradeBranch.Defence };

            Coins1 = new CityUpgradeType()
            { Name = "5 coins", UnlockedAtLevel = 3, Coins = 5, UpgradeBranch = UpgradeBranch.Administration };

            // Sets only name, level and branch. Every numeric and unit effect field keeps its
            // default.
            Expansion = new CityUpgradeType()
            { Name = "Expand borders", UnlockedAtLevel = 4, UpgradeBranch = UpgradeBranch.All };

            BonusUnit1 = new CityUpgradeType()
            { Name = "Warrior", UnlockedAtLevel = 2, UnitUpgrade = UnitTypeId.Warrior, UpgradeBranch = UpgradeBranch.All };

            TradingPost = new CityUpgradeType()
            { Name = "Trading Post", UnlockedAtLevel = 5, UpgradeBranch = UpgradeBranch.Administration, ImprovementBonus = ImprovementTypeId.Port, ImprovementIncomeBonus = 1 };

            BonusUnitDefence1 = new CityUpgradeType()
            { Name = "Archer", UnlockedAtLevel = 4, UnitUpgrade = UnitTypeId.Archer, UpgradeBranch = UpgradeBranch.Defence };

            BonusUnitDefence2 = new CityUpgradeType()
            { Name = "Crossbow man", UnlockedAtLevel = 7, UnitUpgrade = UnitTypeId.Crossbowman, UpgradeBranch = UpgradeBranch.Defence };

            Artillery = new CityUpgradeType()
            { Name = "City artillery", UnlockedAtLevel = 5, UpgradeBranch = UpgradeBranch.Defence, CityRangedAttack = 1 };

            // Ranged veterancy covers Crossbowman and Archer, the two unit types that
            // BonusUnitDefence1 and BonusUnitDefence2 grant.
            ArcheryRange = new CityUpgradeType()
            { Name = "Archery range (Ranged veterancy)", UnlockedAtLevel = 5, UpgradeBranch = UpgradeBranch.Defence, VeterancyUnitTypes = new List<UnitTypeId> { UnitTypeId.Crossbowman, UnitTypeId.Archer } };

            Barracks = new CityUpgradeType()
            { Name = "Barracks (Soldiers Veterancy)", UnlockedAtLevel = 6, UpgradeBranch = UpgradeBranch.Defence, VeterancyUnitTypes = new List<UnitTypeId> { UnitTypeId.Warrior, UnitTypeId.Axeman, UnitTypeId.Swordsman, UnitTypeId.Pikeman } };

            Lighthouse = new CityUpgradeType()
            { Name = "Lighthouse (Ship Veterancy)", UnlockedAtLevel = 5, UpgradeBranch = UpgradeBranch.War, VeterancyUnitTypes = new List<UnitTypeId> { UnitTypeId.Caravel, UnitTypeId.Carrack, UnitTypeId.Galleon } };

            Stable = new CityUpgradeType()
            { Name = "Stable (Mounted Veterancy)", UnlockedAtLevel = 6, UpgradeBranch = UpgradeBranch.War, VeterancyUnitTypes = new List<UnitTypeId> { UnitTypeId.Horseman, UnitTypeId.HeavyCavalry } };

            BonusUnitWar1 = new CityUpgradeType()
            { Name = "Horseman", UnlockedAtLevel = 3, UnitUpgrade = UnitTypeId.Horseman, UpgradeBranch = UpgradeBranch.War };

            BonusUnitWar2 = new CityUpgradeType()
            { Name = "Axeman", UnlockedAtLevel = 4, UnitUpgrade = UnitTypeId.Axeman, UpgradeBranch = UpgradeBranch.War };

            BonusUnitWar3 = new CityUpgradeType()
            { Name = "Swordman", UnlockedAtLevel = 5, UnitUpgrade = UnitTypeId.Swordsman, UpgradeBranch = UpgradeBranch.War };

            Throne = new CityUpgradeType()
            { Name = "Throne (5 coins/kill)", UnlockedAtLevel = 6, UpgradeBranch = UpgradeBranch.War, LootBonus = 5 };

            BonusUnitWar4 = new CityUpgradeType()
            { Name = "Heavy cavalry", UnlockedAtLevel = 7, UnitUpgrade = UnitTypeId.HeavyCavalry, UpgradeBranch = UpgradeBranch.War };

            // Created after all instances exist, so no null value is registered. Dictionary.Add
            // throws on a duplicate key; inside a static constructor that surfaces as a
            // TypeInitializationException on first use of the type.
            _upgradeTypes = new Dictionary<CityUpgradeTypeId, CityUpgradeType>();

            _upgradeTypes.Add(CityUpgradeTypeId.IncomeGrowth1, IncomeGrowth1);
            _upgradeTypes.Add(CityUpgradeTypeId.Explorer, Explorer);
            _upgradeTypes.Add(CityUpgradeTypeId.CityWall, CityWall);
            _upgradeTypes.Add(CityUpgradeTypeId.Expansion, Expansion);
            _upgradeTypes.Add(CityUpgradeTypeId.PopulationGrowth1, PopulationGrowth1);
            _upgradeTypes.Add(CityUpgradeTypeId.BonusUnit1, BonusUnit1);
            _upgradeTypes.Add(CityUpgradeTypeId.TradingPost, TradingPost);
            _upgradeTypes.Add(CityUpgradeTypeId.Coins1, Coins1);
            _upgradeTypes.Add(CityUpgradeTypeId.Workshop, Workshop);
            _upgradeTypes.Add(CityUpgradeTypeId.Library, Library);
            _upgradeTypes.Add(CityUpgradeTypeId.Embassy, Embassy);

            _upgradeTypes.Add(CityUpgradeTypeId.IncomeGrowth2, IncomeGrowth2);
            _upgradeTypes.Add(CityUpgradeTypeId.BonusUnitDefence1, BonusUnitDefence1);
            _upgradeTypes.Add(CityUpgradeTypeId.BonusUnitDefence2, BonusUnitDefence2);
            _upgradeTypes.Add(CityUpgradeTypeId.CityWall2, CityWall2);

            _upgradeTypes.Add(CityUpgradeTypeId.BonusUnitWar1, BonusUnitWar1);
            _upgradeTypes.Add(CityUpgradeTypeId.BonusUnitWar2, BonusUnitWar2);
            _upgradeTypes.Add(CityUpgradeTypeId.BonusUnitWar3, BonusUnitWar3);
            _upgradeTypes.Add(CityUpgradeTypeId.BonusUnitWar4, BonusUnitWar4);
            _upgradeTypes.Add(CityUpgradeTypeId.Lighthouse, Lighthouse);
            _upgradeTypes.Add(CityUpgradeTypeId.Stable, Stable);
            _upgradeTypes.Add(CityUpgradeTypeId.Throne, Throne);

            _upgradeTypes.Add(CityUpgradeTypeId.Artillery, Artillery);
            _upgradeTypes.Add(CityUpgradeTypeId.ArcheryRange, ArcheryRange);
            _upgradeTypes.Add(CityUpgradeTypeId.Barracks, Barracks);

            // The leaders are registered like any other entry; only the branch check in
            // GetValidUpgrades keeps them out of non-Leader choices.
            _upgradeTypes.Add(CityUpgradeTypeId.LeaderBlue, LeaderBlue);
            _upgradeTypes.Add(CityUpgradeTypeId.LeaderRed, LeaderRed);
            _upgradeTypes.Add(CityUpgradeTypeId.LeaderOrange, LeaderOrange);
            _upgradeTypes.Add(CityUpgradeTypeId.LeaderWhite, LeaderWhite);
            _upgradeTypes.Add(CityUpgradeTypeId.LeaderPurple, LeaderPurple);
        }

        /// <summary>
        /// Scans every registered entry and returns a new list of ids in the dictionary's
        /// enumeration order. For example, level 2 with any branch yields IncomeGrowth1, Explorer
        /// and BonusUnit1, because all three are in the All branch.
        /// </summary>
        public static List<CityUpgradeTypeId> GetValidUpgrades(int level, UpgradeBranch branch)
        {
            List<CityUpgradeTypeId> upgrades = new List<CityUpgradeTypeId>();
            foreach(KeyValuePair<CityUpgradeTypeId, CityUpgradeType> item in _upgradeTypes)
            {
                if (item.Value.UnlockedAtLevel == level)
                {
                    // An All entry passes this test for every requested branch, Leader included.
                    if (item.Value.UpgradeBranch == branch || item.Value.UpgradeBranch == UpgradeBranch.All)
                    {
                        upgrades.Add(item.Key);
                    }
                    else if(level == 3 && item.Value.UpgradeBranch != UpgradeBranch.Leader)
                    {
                        // Reached only at level 3, for an entry of a different branch that is not
                        // Leader: at level 3 every non-Leader upgrade is offered. With branch
                        // Defence, level 3 gives CityWall by branch match, plus Coins1 and
                        // BonusUnitWar1 by this rule, but not LeaderRed.
                        upgrades.Add(item.Key);
                    }
                }
            }
            // Empty for any level with no entries. Entries exist only for levels 2 to 7, so level
            // 1 or level 8 returns an empty list.
            return upgrades;
        }

        public static CityUpgradeType LookupUpgradeType(CityUpgradeTypeId upgradeTypeId)
        {
            // The indexer throws KeyNotFoundException for an id that was not registered. It
            // returns the shared instance, so setting a property on the result changes it for
            // every later lookup.
            return _upgradeTypes[upgradeTypeId];
        }
    }
}

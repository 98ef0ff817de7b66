/*
 * Holds a fixed catalogue of unit stat records and serves them by UnitTypeId. Each type is a
 * private static instance built with an object initializer. Static field initializers run in
 * textual order before the static constructor, so every instance exists by the time the
 * constructor registers all twenty in _unitTypes. LookupUnitType then returns the shared instance
 * for an id. Properties an initializer never sets keep their default of 0, null or the enum's zero
 * value. That is why every leader has Cost 0 and every non-leader has UnlockLevel 0.
 */
using System.Collections.Generic;

namespace SelreNix.Core
{
    public class UnitType
    {
        /// <summary>
        /// Being const, its value is copied into referencing assemblies at compile time, so
        /// changing it means rebuilding them.
        /// </summary>
        public const int ScoutingSight = 2;
        /// <summary>
        /// Filled once by the static constructor with one entry per registered id. Nothing in this
        /// class changes it afterwards.
        /// </summary>
        static Dictionary<UnitTypeId, UnitType> _unitTypes;

        /// <summary>
        /// Indexes the dictionary directly, so an id with no entry throws KeyNotFoundException
        /// rather than returning null. UnitTypeId.None, which the ships use as EmbarkedUnitType, is
        /// one such id. The result is the shared catalogue instance, so setting one of its public
        /// properties changes the stats seen by every later lookup of that id.
        /// </summary>
        public static UnitType LookupUnitType(UnitTypeId unitTypeId)
        {
            return _unitTypes[unitTypeId];
        }

        /// <summary>
        /// The only type here that sets AreaEffectAttack (1), alongside AreaEffectReach 1. Like
        /// every leader, it sets no Cost and uses PurchaseType LeaderCityBonus. Health grows from
        /// 20 to 25 at veterancy, a gain of 5.
        /// </summary>
        static UnitType LeaderBlue =
            new UnitType
            {
                Name = "King Edmund",
                Attack = 2,
                Defense = 2,
                AreaEffectAttack = 1,
                AreaEffectReach = 1,
                Movement = 2,
                Range = 1,
                InitialHealth = 20,
                VeterancyHealth = 25,
                HealthRegenFactor = 5,
                Skills = UnitSkill.MoveAndAttack | UnitSkill.Claim,
                PurchaseType = UnitPurchaseType.LeaderCityBonus,
                UnlockLevel = 5,
                ModelName = "LeaderBlue",
                IconName = "crown",
                BaseType = UnitBaseType.Land,
                EmbarkedUnitType = UnitTypeId.Cog,
                Points = 500
            };

        /// <summary>
        /// Adds AttackAndMove to Blue's flags, with Attack and Defense of 3. Its UnlockLevel of 3
        /// is the lowest among the leaders (Blue 5, Orange 5, Purple 4, White 5). Health rises by
        /// 10, from 25 to 35, and HealthRegenFactor 10 is double Blue's.
        /// </summary>
        static UnitType LeaderRed =
            new UnitType
            {
                Name = "Duke Philbert",
                Attack = 3,
                Defense = 3,
                Movement = 2,
                Range = 1,
                InitialHealth = 25,
                VeterancyHealth = 35,
                HealthRegenFactor = 10,
                Skills = UnitSkill.MoveAndAttack | UnitSkill.AttackAndMove | UnitSkill.Claim,
                PurchaseType = UnitPurchaseType.LeaderCityBonus,
                UnlockLevel = 3,
                ModelName = "LeaderRed",
                IconName = "crown",
                BaseType = UnitBaseType.Land,
                EmbarkedUnitType = UnitTypeId.Cog,
                Points = 400
            };

        /// <summary>
        /// Has the highest leader Attack and Defense (4) and health (30, then 40 at veterancy). It
        /// sets no AreaEffect values, so all of them stay 0.
        /// </summary>
        static UnitType LeaderOrange =
            new UnitType
            {
                Name = "Sir Walkelin",
                Attack = 4,
                Defense = 4,
                Movement = 2,
                Range = 1,
                InitialHealth = 30,
                VeterancyHealth = 40,
                HealthRegenFactor = 5,
                Skills = UnitSkill.MoveAndAttack | UnitSkill.AttackAndMove | UnitSkill.Claim,
                PurchaseType = UnitPurchaseType.LeaderCityBonus,
                UnlockLevel = 5,
                ModelName = "LeaderOrange",
                IconName = "crown",
                BaseType = UnitBaseType.Land,
                EmbarkedUnitType = UnitTypeId.Cog,
                Points = 500
            };

        /// <summary>
        /// The only type here with a nonzero AreaEffectHeal (6), paired with AreaEffectReach 1. Its
        /// HealthRegenFactor of 15 is the highest in the catalogue. Its Points of 450 sit between
        /// Red's 400 and the 500 of Blue, Orange and White.
        /// </summary>
        static UnitType LeaderPurple =
            new UnitType
            {
                Name = "Bishop Hamelot",
                Attack = 2,
                Defense = 3,
                Movement = 2,
                Range = 1,
                AreaEffectHeal = 6,
                AreaEffectReach = 1,
                InitialHealth = 15,
                VeterancyHealth = 20,
                HealthRegenFactor = 15,
                Skills = UnitSkill.MoveAndAttack | UnitSkill.AttackAndMove | UnitSkill.Claim,
                PurchaseType = UnitPurchaseType.LeaderCityBonus,
                UnlockLevel = 4,
                ModelName = "LeaderPurple",
                IconName = "crown",
                BaseType = UnitBaseType.Land,
                EmbarkedUnitType = UnitTypeId.Cog,
                Points = 450
            };

        /// <summary>
        /// Sets AreaEffectRange 1 with AreaEffectReach 1. It leaves HealthRegenFactor unset, so
        /// that value is 0, while every other type has a factor of at least 1.
        /// </summary>
        static UnitType LeaderWhite =
            new UnitType
            {
                Name = "Archbishop Urian",
                Attack = 2,
                Defense = 2,
                Movement = 2,
                Range = 1,
                AreaEffectRange = 1,
                AreaEffectReach = 1,
                InitialHealth = 15,
                VeterancyHealth = 20,
                Skills = UnitSkill.MoveAndAttack | UnitSkill.AttackAndMove | UnitSkill.Claim,
                PurchaseType = UnitPurchaseType.LeaderCityBonus,
                UnlockLevel = 5,
                ModelName = "LeaderWhite",
                IconName = "crown",
                BaseType = UnitBaseType.Land,
                EmbarkedUnitType = UnitTypeId.Cog,
                Points = 500
            };


        /// <summary>
        /// Costs 3 in a city, the same price as Archer and Horseman, but has Attack 3 against
        /// Defense 1. Health goes from 15 to 20, and it is worth 50 points.
        /// </summary>
        static UnitType Axeman = new UnitType
        {
            Name = "Axeman",
            Attack = 3,
            Defense = 1,
            AreaEffectHeal = 0,
            Movement = 1,
            Range = 1,
            InitialHealth = 15,
            VeterancyHealth = 20,
            HealthRegenFactor = 4,
            Skills = UnitSkill.MoveAndAttack | UnitSkill.Claim,
            Cost = 3,
            PurchaseType = UnitPurchaseType.BuyInCity,
            ModelName = "Unit7",
            IconName = "axe",
            BaseType = UnitBaseType.Land,
            EmbarkedUnitType = UnitTypeId.Cog,
            Points = 50
        };

        /// <summary>
        /// Cost 0 with PurchaseType Embarked, the only type using that purchase type. Its Points of
        /// 25 equal the Warrior's.
        /// </summary>
        static UnitType Cog = new UnitType
        {
            Name = "Cog",
            Attack = 1,
            Defense = 1,
            AreaEffectHeal = 0,
            Movement = 2,
            Range = 1,
            InitialHealth = 10,
            VeterancyHealth = 15,
            HealthRegenFactor = 4,
            Skills = UnitSkill.Seafaring,
            Cost = 0,
            PurchaseType = UnitPurchaseType.Embarked,
            ModelName = "Ship00",
            IconName = "water",
            BaseType = UnitBaseType.Sea,
            EmbarkedUnitType = UnitTypeId.None,
            Points = 25
        };

        /// <summary>
        /// The fastest ship here at Movement 3, and the only type combining Seafaring with
        /// Scouting. It has Range 2 like the other ships bought in a port, and costs 5.
        /// </summary>
        static UnitType Caravel = new UnitType
        {
            Name = "Caravel",
            Attack = 2,
            Defense = 1,
            AreaEffectHeal = 0,
            Movement = 3,
            Range = 2,
            InitialHealth = 15,
            VeterancyHealth = 20,
            HealthRegenFactor = 4,
            Skills = UnitSkill.Seafaring | UnitSkill.Scouting,
            Cost = 5,
            PurchaseType = UnitPurchaseType.BuyInPort,
            ModelName = "Ship01",
            IconName = "water",
            BaseType = UnitBaseType.Sea,
            EmbarkedUnitType = UnitTypeId.None,
            Points = 50
        };

        /// <summary>
        /// The most expensive unit at Cost 15 and the highest sea Attack at 4. Its Points of 100
        /// match HeavyCavalry's, the highest among non-leaders.
        /// </summary>
        static UnitType Galleon = new UnitType
        {
            Name = "Galleon",
            Attack = 4,
            Defense = 2,
            AreaEffectHeal = 0,
            Movement = 2,
            Range = 2,
            InitialHealth = 20,
            VeterancyHealth = 25,
            HealthRegenFactor = 4,
            Skills = UnitSkill.Seafaring,
            Cost = 15,
            PurchaseType = UnitPurchaseType.BuyInPort,
            ModelName = "Ship03",
            IconName = "water",
            BaseType = UnitBaseType.Sea,
            EmbarkedUnitType = UnitTypeId.None,
            Points = 100,
        };

        /// <summary>
        /// The only sea type with MoveAndAttack alongside Seafaring. At Cost 8 it sits between the
        /// Caravel's 5 and the Galleon's 15.
        /// </summary>
        static UnitType Carrack = new UnitType
        {
            Name = "Carrack",
            Attack = 2,
            Defense = 2,
            AreaEffectHeal = 0,
            Movement = 2,
            Range = 2,
            InitialHealth = 15,
            VeterancyHealth = 20,
            HealthRegenFactor = 4,
            Skills = UnitSkill.MoveAndAttack | UnitSkill.Seafaring,
            Cost = 8,
            PurchaseType = UnitPurchaseType.BuyInPort,
            ModelName = "Ship02",
            IconName = "water",
            BaseType = UnitBaseType.Sea,
            EmbarkedUnitType = UnitTypeId.None,
            Points = 50,
        };

        /// <summary>
        /// The cheapest purchasable unit at Cost 2, with Attack and Defense of 2 and health rising
        /// from 10 to 15.
        /// </summary>
        static UnitType Warrior = new UnitType
        {
            Name = "Warrior",
            Attack = 2,
            Defense = 2,
            AreaEffectHeal = 0,
            Movement = 1,
            Range = 1,
            InitialHealth = 10,
            VeterancyHealth = 15,
            HealthRegenFactor = 4,
            Skills = UnitSkill.MoveAndAttack | UnitSkill.Claim,
            Cost = 2,
            PurchaseType = UnitPurchaseType.BuyInCity,
            ModelName = "Unit0",
            IconName = "dagger",
            BaseType = UnitBaseType.Land,
            EmbarkedUnitType = UnitTypeId.Cog,
            Points = 25
        };

        /// <summary>
        /// Attack and Defense of 3 at Cost 5. It has the same three flags as Horseman
        /// (MoveAndAttack, AttackAndMove, Claim) but Movement 1 instead of 2.
        /// </summary>
        static UnitType Swordsman = new UnitType
        {
            Name = "Swordsman",
            Attack = 3,
            Defense = 3,
            AreaEffectHeal = 0,
            Movement = 1,
            Range = 1,
            InitialHealth = 15,
            VeterancyHealth = 20,
            HealthRegenFactor = 4,
            Skills = UnitSkill.MoveAndAttack | UnitSkill.AttackAndMove | UnitSkill.Claim,
            Cost = 5,
            PurchaseType = UnitPurchaseType.BuyInCity,
            ModelName = "Unit1",
            IconName = "sword",
            BaseType = UnitBaseType.Land,
            EmbarkedUnitType = UnitTypeId.Cog,
            Points = 75,
        };

        /// <summary>
        /// Range 2 with only MoveAndAttack, so unlike Warrior, Axeman, Swordsman and Pikeman it
        /// lacks Claim. Health doubles from 10 to 20 at veterancy, the largest relative gain in the
        /// catalogue.
        /// </summary>
        static UnitType Archer = new UnitType
        {
            Name = "Archer",
            Attack = 2,
            Defense = 1,
            AreaEffectHeal = 0,
            Movement = 1,
            Range = 2,
            InitialHealth = 10,
            VeterancyHealth = 20,
            HealthRegenFactor = 4,
            Skills = UnitSkill.MoveAndAttack,
            Cost = 3,
            PurchaseType = UnitPurchaseType.BuyInCity,
            ModelName = "Unit2",
            IconName = "bow",
            BaseType = UnitBaseType.Land,
            EmbarkedUnitType = UnitTypeId.Cog,
            Points = 35,
        };

        /// <summary>
        /// The only type with KeepAttacking. Against the Horseman it costs 8 instead of 3 and is
        /// worth 100 points instead of 35, for one more Attack and 5 more initial health (15
        /// against 10).
        /// </summary>
        static UnitType HeavyCavalry = new UnitType
        {
            Name = "HeavyCavalry",
            Attack = 3,
            Defense = 1,
            AreaEffectHeal = 0,
            Movement = 2,
            Range = 1,
            InitialHealth = 15,
            VeterancyHealth = 20,
            HealthRegenFactor = 4,
            Skills = UnitSkill.MoveAndAttack | UnitSkill.KeepAttacking,
            Cost = 8,
            PurchaseType = UnitPurchaseType.BuyInCity,
            ModelName = "Unit3",
            IconName = "helmet",
            BaseType = UnitBaseType.Land,
            EmbarkedUnitType = UnitTypeId.Cog,
            Points = 100,
        };

        /// <summary>
        /// The cheapest purchasable land unit with Movement 2, at Cost 3. Defense is 1, and health
        /// rises from 10 to 15.
        /// </summary>
        static UnitType Horseman = new UnitType
        {
            Name = "Horseman",
            Attack = 2,
            Defense = 1,
            AreaEffectHeal = 0,
            Movement = 2,
            Range = 1,
            InitialHealth = 10,
            VeterancyHealth = 15,
            HealthRegenFactor = 4,
            Skills = UnitSkill.MoveAndAttack | UnitSkill.AttackAndMove | UnitSkill.Claim,
            Cost = 3,
            PurchaseType = UnitPurchaseType.BuyInCity,
            ModelName = "Unit4",
            IconName = "horse",
            BaseType = UnitBaseType.Land,
            EmbarkedUnitType = UnitTypeId.Cog,
            Points = 35,
        };

        /// <summary>
        /// The only type with Retain. Attack 1 against Defense 3, and VeterancyHealth 25 is a gain
        /// of 10 over its initial 15.
        /// </summary>
        static UnitType Pikeman = new UnitType
        {
            Name = "Pikeman",
            Attack = 1,
            Defense = 3,
            AreaEffectHeal = 0,
            Movement = 1,
            Range = 1,
            InitialHealth = 15,
            VeterancyHealth = 25,
            HealthRegenFactor = 4,
            Skills = UnitSkill.MoveAndAttack | UnitSkill.Retain | UnitSkill.Claim,
            Cost = 5,
            PurchaseType = UnitPurchaseType.BuyInCity,
            ModelName = "Unit5",
            IconName = "spear",
            BaseType = UnitBaseType.Land,
            EmbarkedUnitType = UnitTypeId.Cog,
            Points = 50,
        };

        /// <summary>
        /// Has the Archer's flags, Movement 1 and Range 2, but Attack 3 instead of 2 and initial
        /// health 15 instead of 10, for Cost 5 instead of 3.
        /// </summary>
        static UnitType Crossbowman = new UnitType
        {
            Name = "Crossbowman",
            Attack = 3,
            Defense = 1,
            AreaEffectHeal = 0,
            Movement = 1,
            Range = 2,
            InitialHealth = 15,
            VeterancyHealth = 20,
            HealthRegenFactor = 4,
            Skills = UnitSkill.MoveAndAttack,
            Cost = 5,
            PurchaseType = UnitPurchaseType.BuyInCity,
            ModelName = "Unit6",
            IconName = "crossbow",
            BaseType = UnitBaseType.Land,
            EmbarkedUnitType = UnitTypeId.Cog,
            Points = 75,
        };

        /// <summary>
        /// Defense 0.5f needs the f suffix because Defense is a float and a double literal would
        /// not convert implicitly. Range 3 is the longest here, AreaDamage is its only flag, and
        /// HealthRegenFactor 1 is the lowest factor that is set.
        /// </summary>
        static UnitType Catapult = new UnitType
        {
            Name = "Catapult",
            Attack = 3,
            Defense = 0.5f,
            Movement = 1,
            Range = 3,
            InitialHealth = 10,
            VeterancyHealth = 15,
            HealthRegenFactor = 1,
            Skills = UnitSkill.AreaDamage,
            Cost = 8,
            PurchaseType = UnitPurchaseType.BuyInCity,
            ModelName = "Catapult",
            IconName = "catapult",
            BaseType = UnitBaseType.Land,
            EmbarkedUnitType = UnitTypeId.Cog,
            Points = 75
        };

        /// <summary>
        /// Skills is UnitSkill.None, so no flag is set. It has Attack 4 at Range 2 and costs 8,
        /// like the Catapult and Battle Ram.
        /// </summary>
        static UnitType Ballista = new UnitType
        {
            Name = "Ballista",
            Attack = 4,
            Defense = 1,
            Movement = 1,
            Range = 2,
            InitialHealth = 15,
            VeterancyHealth = 20,
            HealthRegenFactor = 3,
            Skills = UnitSkill.None,
            Cost = 8,
            PurchaseType = UnitPurchaseType.BuyInCity,
            ModelName = "Ballista",
            IconName = "ballista",
            BaseType = UnitBaseType.Land,
            EmbarkedUnitType = UnitTypeId.Cog,
            Points = 75
        };

        /// <summary>
        /// The only type setting SiegeAttack (6) and the Siege flag. InitialHealth and
        /// VeterancyHealth are both 20, so veterancy adds no health. Its display Name contains a
        /// space, unlike its ModelName.
        /// </summary>
        static UnitType BattleRam = new UnitType
        {
            Name = "Battle Ram",
            Attack = 1,
            Defense = 1,
            Movement = 1,
            SiegeAttack = 6,
            Range = 1,
            InitialHealth = 20,
            VeterancyHealth = 20,
            HealthRegenFactor = 3,
            Skills = UnitSkill.Siege,
            Cost = 8,
            PurchaseType = UnitPurchaseType.BuyInCity,
            ModelName = "BattleRam",
            IconName = "battleram",
            BaseType = UnitBaseType.Land,
            EmbarkedUnitType = UnitTypeId.Cog,
            Points = 75
        };

        /// <summary>
        /// Runs once, before the class is first used and after the static field initializers above
        /// have built every instance. Dictionary.Add throws ArgumentException on a repeated key, so
        /// registering an id twice fails type initialization, and later use of UnitType then throws
        /// TypeInitializationException. A type not added here cannot be reached through
        /// LookupUnitType.
        /// </summary>
        static UnitType()
        {
            _unitTypes = new Dictionary<UnitTypeId, UnitType>();
            _unitTypes.Add(UnitTypeId.Horseman, Horseman);
            _unitTypes.Add(UnitTypeId.Swordsman, Swordsman);
            _unitTypes.Add(UnitTypeId.HeavyCavalry, HeavyCavalry);
            _unitTypes.Add(UnitTypeId.Archer, Archer);
            _unitTypes.Add(UnitTypeId.Warrior, Warrior);
            _unitTypes.Add(UnitTypeId.Pikeman, Pikeman);
            _unitTypes.Add(UnitTypeId.Crossbowman, Crossbowman);
            _unitTypes.Add(UnitTypeId.LeaderBlue, LeaderBlue);
            _unitTypes.Add(UnitTypeId.LeaderRed, LeaderRed);
            _unitTypes.Add(UnitTypeId.LeaderOrange, LeaderOrange);
            _unitTypes.Add(UnitTypeId.LeaderPurple, LeaderPurple);
            _unitTypes.Add(UnitTypeId.LeaderWhite, LeaderWhite);
            _unitTypes.Add(UnitTypeId.Axeman, Axeman);
            _unitTypes.Add(UnitTypeId.Caravel, Caravel);
            _unitTypes.Add(UnitTypeId.Carrack, Carrack);
            _unitTypes.Add(UnitTypeId.Galleon, Galleon);
            _unitTypes.Add(UnitTypeId.Cog, Cog);
            _unitTypes.Add(UnitTypeId.Catapult, Catapult);
            _unitTypes.Add(UnitTypeId.Ballista, Ballista);
            _unitTypes.Add(UnitTypeId.BattleRam, BattleRam);
        }

        public int Movement { get; set; }
        /// <summary>
        /// Attack and Defense are floats, unlike most stats, so fractional values such as the
        /// Catapult's 0.5 defense fit.
        /// </summary>
        public float Attack { get; set; }
        public float Defense { get; set; }
        public int AreaEffectHeal { get; set; }
        public int AreaEffectAttack { get; set; }
        public int AreaEffectDefence { get; set; }
        public int AreaEffectRange { get; set; }
        public int AreaEffectMovement { get; set; }
        public int AreaEffectReach { get; set; }
        public int Range { get; set; }
        public int InitialHealth { get; set; }
        public int Cost { get; set; }
        /// <summary>
        /// A flag set built with bitwise OR, for example MoveAndAttack | Claim. UnitSkill.None
        /// means no flag is set.
        /// </summary>
        public UnitSkill Skills { get; set; }
        public UnitPurchaseType PurchaseType { get; set; }
        public string Name { get; set; }
        public int UnlockLevel { get; set; }
        public string ModelName { get; set; }
        public string IconName { get; set; }
        public UnitBaseType BaseType { get; set; }
        /// <summary>
        /// Every land type here names Cog, which is registered, so looking it up succeeds. Every
        /// sea type names None, which has no entry, so looking it up throws.
        /// </summary>
        public UnitTypeId EmbarkedUnitType { get; set; }
        /// <summary>
        /// These four properties have internal setters: the initializers above can assign them, but
        /// code outside the assembly can only read them.
        /// </summary>
        public int HealthRegenFactor { get; internal set;  }
        public int VeterancyHealth { get; internal set; }
        public float SiegeAttack { get; internal set; }
        public int Points { get; internal set; }
    }
}

/*
 * Declares the enumerations shared by battles, maps and the client: kingdoms, map settings,
 * terrain, resources, improvements, technologies, move kinds, battle types, city upgrades and log
 * levels.
 */
using System;
using System.Runtime.CompilerServices;

namespace SelreNix.Core
{
    /// <summary>
    /// Passed with CreateBattle and JoinBattle to choose the player's kingdom.
    /// </summary>
    public enum KingdomTypeId
    {
        Blue,
        Red,
        Purple,
        Orange,
        White
    }

    /// <summary>
    /// MapType, MapSize, CityType, MapClimate and MapResources together fill a MapSettings. The
    /// short CreateBattle overload picks Continents and Small, and Normal for the rest.
    /// </summary>
    public enum MapType
    {
        Pangea,
        Islands,
        Continents,
        New_World
    }

    public enum MapSize
    {
        Tiny,
        Small,
        Normal,
        Large,
        Huge,
        Epic
    }

    public enum CityType
    {
        Sparse,
        Normal,
        Dense
    }

    public enum MapClimate
    {
        Cold,
        Normal,
        Warm
    }

    public enum MapResources
    {
        Barren,
        Normal,
        Plentiful
    }

    /// <summary>
    /// Values are given explicitly, so each keeps its number if the members are reordered.
    /// </summary>
    public enum HexTypeId
    {
        Grassland = 0,
        Mud = 1,
        Forest = 2,
        Hills = 3,
        Mountains = 4,
        Sea = 5,
        Desert = 6,
        Snow = 7,
        Ocean = 8

    }

    [Flags]
    public enum ResourceTypeId
    {
        Fish = 1,
        Cow = 2,
        Horse = 3,
        Orca = 4,
        Deer = 5,
        Stone = 6,
        Gold = 7,
        Elephant = 8,
        Forest = 9,
        None = 0,
        Farmland = 10,
    }

    public enum ImprovementTypeId
    {
        None,
        PastureHorse,
        Roads,
        Sawmill,
        Goldsmith,
        Farm,
        Port,
        HuntDeer,
        HuntElephant,
        CatchFish,
        HarvestOcra,
        CutDownTree,
        Goldmine,
        Quarry,
        Market,
        PastureCow,
        LumberHut,
        Stoneworks,
        Slaughterhouse
    }

    public enum ImprovmentBaseType
    {
        Harvest,
        Exploit,
        Adjacency,
        Building,
        Movement
    }



    [Flags]
    public enum TechnologyTypeId
    {
        Starting = 0,
        HorseRiding = 1,
        AnimalHusbandry = 2,
        Hunting = 3,
        Fishing = 4,
        Farming = 5,
        Archery = 6,
        Roads = 7,
        Slaughter = 8,
        BlueStarting = 9,
        RedStarting = 10,
        BlackStarting = 11,
        BrownStarting = 12,
        GreenStarting = 13,
        PurpleStarting = 14,
        MagentaStarting = 15,
        OrangeStarting = 16,
        WhiteStarting = 17,
        YellowStarting = 18,
        Axe = 19,
        Mining = 20,
        Forestry = 21,
        Chivalry = 22,
        Pikes = 23,
        Steel = 24,
        Engineering = 25,
        Crossbow = 26,
        Smithery = 27,
        Sailing = 28,
        Exploration = 29,
        Navigation = 30,
        Masonry = 31,
        Trade = 32,
        Physics = 33,
        Ballistics = 34,
        MountainClimbing = 35
    }

    /// <summary>
    /// Carried by BattleEventArgs.MoveType on attack events.
    /// </summary>
    public enum MoveType
    {
        Capture,
        BuildUnit,
        Improvement,
        UpgradeCity,
        BuyTechnology,
        Attack,
        Move,
        Heal
    }

    public enum UnitBaseType
    {
        Land,
        Sea,
        Air
    }

    /// <summary>
    /// Free is the type the short CreateBattle overload uses.
    /// </summary>
    public enum BattleType
    {
        BuildUp,
        BuildUp2,
        Conquer,
        Conquer2,
        Empire,
        Economy,
        Economy2,
        Free,
        Challenge1vs1,
        Challenge2vs2
    }

    public enum CityUpgradeTypeId
    {
        IncomeGrowth1,
        Explorer,
        CityWall,
        Coins1,
        PopulationGrowth1,
        Expansion,
        BonusUnit1,
        TradingPost,
        Workshop,
        Library,
        Embassy,
        IncomeGrowth2,
        BonusUnitDefence1,
        BonusUnitDefence2,
        CityWall2,
        BonusUnitWar1,
        BonusUnitWar2,
        BonusUnitWar3,
        BonusUnitWar4,
        Lighthouse,
        Stable,
        Throne,
        Artillery,
        ArcheryRange,
        Barracks,
        LeaderBlue,
        LeaderRed,
        LeaderWhite,
        LeaderOrange,
        LeaderPurple
    }

    public enum CityTypeId
    {
        Village,
        Standard,
        CityWalled  
    }

    /// <summary>
    /// Log.LogInfo can take a level; the client passes Info and Error.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }
}

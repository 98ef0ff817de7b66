namespace SelreNix.Core {
    /// <summary>
    /// Auto generated file, do not edit
    /// </summary>
    public enum UnitTypeId
    {
   
        None,
        Warrior,
        Swordsman,
        Archer,
        HeavyCavalry,
        Horseman,
        Pikeman,
        Crossbowman,
        LeaderBlue,
        LeaderRed,
        Axeman,
        Caravel,
        Carrack,
        Galleon,
        Cog,
        LeaderOrange,
        LeaderPurple,
        LeaderWhite,
        Catapult,
        Ballista,
        BattleRam,
    }
}

using System;
namespace SelreNix.Core
{
    /// <summary>
    /// Auto generated file, do not edit
    /// </summary>
    [Flags]
    public enum UnitSkill
    {
   
        None=0,
        MoveAndAttack=1,
        AttackAndMove=2,
        KeepAttacking=4,
        Retain=8,
        AreaDamage=16,
        Seafaring=32,
        Siege=64,
        Claim=128,
        Scouting=256,
    }
}

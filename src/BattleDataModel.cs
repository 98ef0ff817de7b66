using SelreNix.Core.Models;
using System;

namespace SelreNix.Core
{
    public delegate void BattleEventHandler(object sender, BattleEventArgs args);

    /// <summary>
    /// Carries one battle event; Move is set only for Move events, and Battle is read by the client
    /// to decide whether to queue or send moves.
    /// </summary>
    public class BattleEventArgs : EventArgs
    {
        public Battle Battle { get; set; }
        public BattleEventType Type { get; set; }
        public Move Move { get; set; }

        /// <summary>
        /// The turn that a StateReset event rebuilt the battle to.
        /// </summary>
        public int ResetTurnNumber { get; set; }

        /// <summary>
        /// The player whose turn a TurnCompleted event ended.
        /// </summary>
        public PlayerBattleContext PlayerContext { get; set; }

        /// <summary>
        /// The kind of move, set by attack events.
        /// </summary>
        public MoveType MoveType { get; set; }

        /// <summary>
        /// The player whose units an UnitsDeployed event placed.
        /// </summary>
        public string UnitsDeployedForPlayer { get; set; }
    }

    /// <summary>
    /// The bonuses that auras, siege and terrain or city defence give one unit, from
    /// Battle.GetUnitBonus.
    /// </summary>
    public class BonusResult
    {
        public float AttackBonus { get; set; }
        public float DefenceBonus { get; set; }
        public float HealBonus { get; set; }
        public float MovementBonus { get; set; }
        public float RangeBonus { get; set; }
        public float DefensiveMultiplier { get; set; }
    }

    /// <summary>
    /// The outcome of one attack, worked out by Battle.GetBattleResult without changing any unit.
    /// AttackerDamage is dealt to the defender and DefenderDamage to the attacker.
    /// </summary>
    public class BattleResult
    {
        public bool DefenderRetaliated { get; set; }
        public int AttackerDamage { get; set; }
        public int DefenderDamage { get; set; }
        public bool AttackerKilled { get; set; }
        public bool DefenderKilled { get; set; }
        public BonusResult AttackerBonus { get; set; }
        public BonusResult DefenderBonus { get; set; }
    }

    /// <summary>
    /// The two units of a possible attack and its outcome, from Battle.GetAttackInfo.
    /// </summary>
    public class AttackInfo
    {
        public Unit Attacker { get; set; }
        public Unit Defender { get; set; }
        public BattleResult BattleResult { get; set; }
    }

    public enum BattleEventType
    {
        Move,
        TurnCompleted,
        BattleCompleted,
        StateReset,
        UnitsDeployed
    }
}

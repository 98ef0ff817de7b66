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

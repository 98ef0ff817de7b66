/*
 * Event data pairing a GameEventType with battle-created or joined-battle details; detail
 * properties stay null unless set.
 */
using System;

namespace SelreNix.Core.Client
{
    public partial class GameEventArgs : EventArgs
    {
        public GameEventType Type { get; set; }

        public Core.Models.BattleCreated BattleCreatedData { get; set; }

        public Core.Models.JoinedBattle JoinedBattleData { get; set; }
    }
}

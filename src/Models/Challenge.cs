/*
 * Challenge record holding string ids, Created and Expires times, the challenger, the challenged
 * players and an associated battle id.
 */
using System;
using System.Collections.Generic;

namespace SelreNix.Core.Models
{
    public class Challenge
    {
        public string Id { get; set; }

        public DateTime Created { get; set; }

        public DateTime Expires { get; set; }

        public string ChallengerId { get; set; }

        public List<string> ChallengedPlayers { get; set; }

        public string BattleId { get; set; }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace SelreNix.Core
{
    /// <summary>
    /// Base of the computer players. Each one plays one player of one battle, and plays its moves
    /// when a completed turn makes that player the current one.
    /// </summary>
    public abstract class AiBase
    {
        protected Battle _battle;

        protected PlayerBattleContext _playerBattleContext;

        protected AiBase(Battle battle, PlayerBattleContext playerBattleContext)
        {
            _battle = battle;
            _playerBattleContext = playerBattleContext;
        }

        /// <summary>
        /// Plays one whole turn for this player, ending with TurnComplete.
        /// </summary>
        public abstract void PlayMoves(Battle battle);

        /// <summary>
        /// The unit with this id in this AI's battle.
        /// </summary>
        public Unit GetUnit(string id)
        {
            return _battle.GetUnit(id);
        }

        /// <summary>
        /// The hex with this id on this AI's battle map.
        /// </summary>
        public Hex GetHex(string id)
        {
            return _battle.Map.GetHex(id);
        }

        /// <summary>
        /// The objectives this player does not own yet: those with no established city, and those
        /// whose city belongs to another player.
        /// </summary>
        public List<Hex> RelevantObjectives()
        {
            var cities = _battle.AllEstablishedCities;
            return _battle.Objectives
                .Where(hex => !cities.ContainsKey(hex.Id) || cities[hex.Id].OwnedByPlayer != _playerBattleContext.OwningPlayerId)
                .ToList();
        }

        /// <summary>
        /// The relevant objective with the lowest path cost from the unit's hex, or null when none
        /// can be reached by the unit's base type.
        /// </summary>
        public Hex GetNearestObjectiveV2(Unit unit)
        {
            var costs = _battle.Map.BFS(GetHex(unit.Location), _battle.GetUnitBaseType(unit));
            return RelevantObjectives().Where(costs.ContainsKey).OrderBy(hex => costs[hex]).FirstOrDefault();
        }

        /// <summary>
        /// Subscribed to the battle's events. When a completed turn makes this player the current
        /// one and the battle is not over, it plays this player's turn.
        /// </summary>
        public void TurnCompleteSink(object sender, BattleEventArgs args)
        {
            string winner;
            if (args.Type == BattleEventType.TurnCompleted
                && _battle.CurrentPlayer == _playerBattleContext.OwningPlayerId
                && !_battle.IsBattleConcluded(out winner))
            {
                PlayMoves(_battle);
            }
        }
    }
}

using System.Linq;

namespace SelreNix.Core
{
    /// <summary>
    /// A plainer computer player than AiOne: each unit attacks, captures or heads for an objective,
    /// then every city with an empty main hex buys a unit.
    /// </summary>
    public class AiTwo : AiBase
    {
        public AiTwo(Battle battle, PlayerBattleContext playerBattleContext) : base(battle, playerBattleContext)
        {
        }

        /// <summary>
        /// Each living deployed unit attacks the weakest target in range if it can, else captures
        /// the relevant objective it stands on, else moves to the reachable hex nearest its nearest
        /// objective. The turn ends with TurnComplete.
        /// </summary>
        public override void PlayMoves(Battle battle)
        {
            var units = _playerBattleContext.Units.Where(u => !u.IsDestroyed && u.IsDeployed && u.Location != null).ToList();
            foreach (var unit in units)
            {
                var hex = GetHex(unit.Location);
                var target = unit.FinishedAttack ? null : battle.GetValidAttackLocations(unit).OrderBy(h => GetUnit(h.CurrentUnit).Health).FirstOrDefault();
                if (target != null)
                {
                    battle.DoMove(unit, target);
                }
                else if (RelevantObjectives().Contains(hex))
                {
                    battle.Capture(_playerBattleContext.OwningPlayerId, hex.Id);
                }
                else if (!unit.FinishedMove)
                {
                    var objective = GetNearestObjectiveV2(unit);
                    if (objective == null) continue;
                    var location = battle.GetValidUnitMoves(unit).OrderBy(h => battle.Map.ShortestDistanceBetweenTwoHex(h, objective)).FirstOrDefault();
                    if (location != null) battle.DoMove(unit, location);
                }
            }

            foreach (var city in _playerBattleContext.Cities.Values)
            {
                if (string.IsNullOrEmpty(GetHex(city.MainHex).CurrentUnit))
                    battle.BuildUnit(RandomBuilder.GetRandomUnitTypeIdForCity(_playerBattleContext, UnitPurchaseType.BuyInCity), _playerBattleContext.OwningPlayerId, city.MainHex, false, false);
            }

            battle.TurnComplete();
        }
    }
}

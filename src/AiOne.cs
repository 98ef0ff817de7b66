using System;
using System.Linq;

namespace SelreNix.Core {
    public class AiOne : AiBase {
        public AiOne(Battle b, PlayerBattleContext playerBattleContext) : base(b, playerBattleContext)
        { }

        private static Random Random = new Random();

        public void DoAdditionalMoves(Unit unit, Battle battle) {
            // Moves to random valid hexes until the unit has finished moving or has nowhere left
            // to go.
            while (!unit.FinishedMove) {
                var locations = battle.GetValidUnitMoves(unit);
                if (!locations.Any()) break;
                // The upper bound of Next is exclusive, so the index always falls within the list.
                var index = Random.Next(0, locations.Count);
                var location = locations[index];
                battle.DoMove(unit, location);
            }
            while (!unit.FinishedAttack) {
                var locations = battle.GetValidAttackLocations(unit);
                if (!locations.Any()) return;
                // Attacks the weakest adjacent enemy first; the Any check above means this is
                // never null.
                var targetByLowestHealth = locations.OrderBy(h => GetUnit(h.CurrentUnit).Health).FirstOrDefault();
                battle.DoMove(unit, targetByLowestHealth);
            }
        }

        /// <summary>
        /// Order matters: attacks run before claiming and moving, purchases follow, and
        /// TurnComplete must come last because it ends this player's turn.
        /// </summary>
        public override void PlayMoves(Battle battle) {
            var objectives = battle.Objectives.ToList();
            // Integer division, so turn 7 with 3 players gives round 2.
            var currentTurnNumber = _battle.CurrentTurnNumber / _battle.TotalPlayers;
            

            // Step 1: attack adjacent units, otherwise try go to targets.
            var attackingActivities = _playerBattleContext.Units
                .Where(u => !u.IsDestroyed && u.IsDeployed && u.Location != null &&
                    battle.Map.GetSurrounding(battle.Map.GetHex(u.Location), 3).Any(h => h != null && h.CurrentUnit != null && GetUnit(h.CurrentUnit).OwningPlayer != _playerBattleContext.OwningPlayerId)
                ).ToList();
            // The list holds units that had an enemy within 3 hexes when it was built, before any
            // attack this turn.
            foreach (var unit in attackingActivities) {
                if (unit.Location == null) continue;
                if (objectives.Contains(GetHex(unit.Location))) continue; // Skip this, as we are sitting on an objective and another step will deal with claiming that instead.
                var attackTargets = battle.GetValidAttackLocations(unit).ToList();
                if (!attackTargets.Any()) continue;

                var targetByLowestHealth = attackTargets.OrderBy(h => GetUnit(h.CurrentUnit).Health).FirstOrDefault();
                if (targetByLowestHealth != null && !unit.FinishedAttack) {
                    battle.DoMove(unit, targetByLowestHealth);
                    DoAdditionalMoves(unit, battle);
                }
            }

            // Step 2: claim cities. 
            var cityClaimingUnits = _playerBattleContext.Units
                .Where(u => !u.IsDestroyed && u.IsDeployed && u.Location != null);
            foreach (var unit in cityClaimingUnits) {
                var hex = GetHex(unit.Location);
                if (RelevantObjectives().Contains(hex)) {
                    // Either a city or a ruin
                    if (!battle.AllEstablishedCities.ContainsKey(hex.Id) && _battle.Map.Cities.Contains(hex.Id)) {
                        // Not established. Found a new city.
                        _battle.Capture(_playerBattleContext.OwningPlayerId, hex.Id);
                    }
                    else if (battle.AllEstablishedCities.ContainsKey(hex.Id) && battle.AllEstablishedCities[hex.Id].OwnedByPlayer != _playerBattleContext.OwningPlayerId) {
                        // Established and not mine. Capture it.
                        _battle.Capture(_playerBattleContext.OwningPlayerId, hex.Id);
                    }
                    continue; // Sit still. we are fine either way.
                }

                // Step 3: Move to the nearest objective. 
                var nearestObjective = GetNearestObjectiveV2(unit);
                if (nearestObjective == null) continue; // Nothing in sight.
                var locations = battle.GetValidUnitMoves(unit);
                if (!unit.FinishedMove) {
                    if (locations.Contains(nearestObjective)) {
                        battle.DoMove(unit, nearestObjective);
                    } else {
                        // Takes the reachable hex closest to the objective; with no valid moves
                        // this is null and the unit stays put.
                        var targetLocation = locations.OrderBy(l => battle.Map.ShortestDistanceBetweenTwoHex(l, nearestObjective)).FirstOrDefault();
                        if (targetLocation != null) {
                            battle.DoMove(unit, targetLocation);
                        }
                    }
                }
                DoAdditionalMoves(unit, battle); // Units can do multiple actions. 
            }

            // Step 4: upgrade a city and build units in empty cities and ports when there is enough treasure.
            RandomBuilder.RandomUpgradeCity(_playerBattleContext, battle);
            // Each check below reads the treasure left after the purchases before it.
            foreach (var city in _playerBattleContext.Cities) {
                // Only buys in a city whose main hex has no unit on it.
                if (string.IsNullOrEmpty(GetHex(city.Value.MainHex).CurrentUnit)) {
                    if (_playerBattleContext.Treasure >= 2) _battle.BuildUnit(RandomBuilder.GetRandomUnitTypeIdForCity(_playerBattleContext, UnitPurchaseType.BuyInCity), _playerBattleContext.OwningPlayerId, city.Value.MainHex, false, false);
                }
                foreach (var hex in city.Value.HexesOwnedByCity) {
                    var cityHex = battle.Map.GetHex(hex);
                    // A port on any hex the city owns allows a purchase there, when no unit stands on it.
                    if (cityHex.BuiltImprovement == ImprovementTypeId.Port && string.IsNullOrEmpty(cityHex.CurrentUnit)) {
                        if (_playerBattleContext.Treasure >= 5) _battle.BuildUnit(RandomBuilder.GetRandomUnitTypeIdForCity(_playerBattleContext, UnitPurchaseType.BuyInPort), _playerBattleContext.OwningPlayerId, cityHex.Id, false, false);
                    }
                }
            }
            if (_playerBattleContext.Treasure > 0) {
                // Step 5: build some random improvements
                RandomBuilder.BuildRandomImprovement(_playerBattleContext, battle);
            }
            if (_playerBattleContext.Treasure > 0) {
                // Step 6: buy a random technology
                RandomBuilder.BuyRandomTechnology(_playerBattleContext, battle);
            }

            // Step 7: turn complete
            battle.TurnComplete();
        }
    }
}

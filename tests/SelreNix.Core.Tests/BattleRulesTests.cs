/*
 * Checks the rules of a single battle on the fixed Scenario map: movement, roads, ports and
 * embarking, combat damage and retaliation, capture, purchases of units, improvements,
 * technologies and city upgrades, turn-end income and healing, victory conditions, and the replay
 * of recorded moves. Each test builds its own battle, sets treasure, technologies and terrain by
 * hand, then calls one Battle entry point and asserts its effects. The results are cross-checked
 * between tests: the warrior's price of 2 and the capital's income of 2 seen here return in the
 * treasure sums of later tests.
 */
using SelreNix.Core;
using SelreNix.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace SelreNix.Core.Tests
{
    /// <summary>
    /// The rules of one battle, on the hand-made map of Scenario. On even rows the neighbours of
    /// (x, y) are (x-1, y-1), (x, y-1), (x+1, y), (x-1, y), (x-1, y+1) and (x, y+1).
    /// </summary>
    public class BattleRulesTests
    {
        /// <summary>
        /// Sorting the ids makes the comparisons independent of the order in which moves are
        /// enumerated.
        /// </summary>
        private static List<string> MoveIds(Battle battle, Unit unit)
        {
            return battle.GetValidUnitMoves(unit).Select(h => h.Id).OrderBy(id => id).ToList();
        }

        [Fact]
        public void UnitMovesOnlyToFreeDiscoveredHexesItsTechnologyUnlocks()
        {
            var battle = Scenario.TwoPlayers();
            var warrior = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "4:4");
            Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "4:3");
            // Clearing the discovery list hides 3:3 from p1, and a hidden hex is no destination.
            battle.Map.GetHex("3:3").DiscoveredByPlayers.Clear();
            battle.Map.GetHex("3:4").HexTypeId = HexTypeId.Mountains;

            // 4:4 is on an even row, so its neighbours are 3:3, 4:3, 5:4, 3:4, 3:5 and 4:5. The
            // enemy on 4:3, the hidden 3:3 and the mountains on 3:4 are removed, which leaves 3:5,
            // 4:5 and 5:4.
            Assert.Equal(new[] { "3:5", "4:5", "5:4" }, MoveIds(battle, warrior));
            battle.GetPlayerContext("p1").AddTechnology(TechnologyTypeId.MountainClimbing);
            Assert.Contains("3:4", MoveIds(battle, warrior));

            battle.DoMove(warrior, battle.Map.GetHex("5:4"));

            Assert.Equal("5:4", warrior.Location);
            Assert.Equal(warrior.Id, battle.Map.GetHex("5:4").CurrentUnit);
            Assert.Null(battle.Map.GetHex("4:4").CurrentUnit);
            Assert.True(warrior.FinishedMove);
            // A null unit raises a plain Exception, not an ArgumentNullException.
            Assert.Throws<Exception>(() => battle.GetValidUnitMoves(null));
        }

        [Fact]
        public void RoadIsBoughtOnceAndCarriesUnitsFurther()
        {
            var battle = Scenario.TwoPlayers();
            var p1 = battle.GetPlayerContext("p1");
            var warrior = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "4:4");
            // Without a road, 6:4 lies two steps away and out of reach for the warrior.
            Assert.DoesNotContain("6:4", MoveIds(battle, warrior));
            p1.Treasure = 5;

            Assert.True(battle.BuildImprovement(ImprovementTypeId.Roads, "5:4", "p1"));
            Assert.False(battle.BuildImprovement(ImprovementTypeId.Roads, "5:4", "p1"));
            // The road cost 2, taking treasure from 5 to 3. The refused second road on the same
            // hex charged nothing.
            Assert.Equal(3, p1.Treasure);
            p1.Treasure = 1;
            // With 1 treasure, a second road at 2 cannot be paid for.
            Assert.False(battle.BuildImprovement(ImprovementTypeId.Roads, "6:4", "p1"));

            Assert.True(battle.Map.GetHex("5:4").HasRoad);
            Assert.False(battle.Map.GetHex("6:4").HasRoad);
            // The road on 5:4 alone carries the warrior on to 6:4, even though 6:4 has no road.
            Assert.Contains("6:4", MoveIds(battle, warrior));
        }

        [Fact]
        public void LandUnitEmbarksOnlyThroughItsOwnPortAndLandsAgain()
        {
            var battle = Scenario.TwoPlayers();
            var p1 = battle.GetPlayerContext("p1");
            battle.Map.GetHex("5:4").HexTypeId = HexTypeId.Sea;
            battle.Map.GetHex("6:4").HexTypeId = HexTypeId.Sea;
            battle.Capture("p1", "4:4");
            var warrior = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "4:4");
            // A land unit cannot step onto sea without a port.
            Assert.DoesNotContain("5:4", MoveIds(battle, warrior));

            p1.AddTechnology(TechnologyTypeId.Sailing);
            p1.Treasure = 10;
            // A port needs Sailing, a sea hex and treasure. It is built next to p1's city at 4:4.
            Assert.True(battle.BuildImprovement(ImprovementTypeId.Port, "5:4", "p1"));
            Assert.Contains("5:4", MoveIds(battle, warrior));

            battle.DoMove(warrior, battle.Map.GetHex("5:4"));
            Assert.True(warrior.IsEmbarked);
            // Once embarked, the unit takes the Cog's movement in place of its own.
            Assert.Equal(UnitType.LookupUnitType(UnitTypeId.Cog).Movement, warrior.BaseMovement);
            // Embarked, it sails across the next sea hex and may step onto the land beyond.
            Assert.Contains("7:4", MoveIds(battle, warrior));

            // 5:5 is a land neighbour of 5:4 on its even row. Stepping onto it lands the unit and
            // clears the embarked state.
            battle.DoMove(warrior, battle.Map.GetHex("5:5"));
            Assert.False(warrior.IsEmbarked);
        }

        [Fact]
        public void DamageFormulaScalesWithHealthAndHalvesSplash()
        {
            // With all inputs at 10 the damage is 26. Setting the final flag halves it to 13.
            Assert.Equal(26, Battle.GetBattleDamage(10, 10, 10, 10, 10, 10, false));
            Assert.Equal(13, Battle.GetBattleDamage(10, 10, 10, 10, 10, 10, true));
            // Lowering the first and fourth arguments from 10 to 2 drops the damage from 26 to 5.
            // Lowering the second argument to 1 as well leaves 1.
            Assert.Equal(5, Battle.GetBattleDamage(2, 10, 10, 2, 10, 10, false));
            Assert.Equal(1, Battle.GetBattleDamage(2, 1, 10, 2, 10, 10, false));
            // Defence far above the attack gives no damage, never a heal.
            Assert.Equal(0, Battle.GetBattleDamage(1, 10, 10, 10, 10, 10, false));
        }

        [Fact]
        public void AreaDamageAttackerKilledByRetaliationDealsNoSplash()
        {
            var battle = Scenario.TwoPlayers();
            var catapult = Scenario.Deploy(battle, "p1", UnitTypeId.Catapult, "4:4");
            // With 1 health, the catapult dies to the defender's retaliation.
            catapult.Health = 1;
            var target = Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "5:4");
            var beside = Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "6:4");

            battle.DoMove(catapult, battle.Map.GetHex("5:4"));

            Assert.True(catapult.IsDestroyed);
            // The destroyed attacker frees the hex it attacked from.
            Assert.Null(battle.Map.GetHex("4:4").CurrentUnit);
            Assert.True(target.Health < 10);
            // The neighbour of the target keeps full health because a dead attacker deals no
            // splash.
            Assert.Equal(10, beside.Health);
        }

        [Fact]
        public void MeleeAttackHitsOnlyVisibleEnemiesAndIsAnswered()
        {
            var battle = Scenario.TwoPlayers();
            var attacker = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "4:4");
            var defender = Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "5:4");
            Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "3:4");
            Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "4:5");
            // Hiding 4:5 from p1 takes the enemy there out of the attack list, while the own unit
            // on 3:4 is never a target.
            battle.Map.GetHex("4:5").DiscoveredByPlayers.Remove("p1");

            Assert.Equal(new[] { "5:4" }, battle.GetValidAttackLocations(attacker).Select(h => h.Id));
            var result = battle.GetBattleResult(attacker, defender, false);
            // Two warriors at full health trade 5 damage each way.
            Assert.Equal(5, result.AttackerDamage);
            Assert.Equal(5, result.DefenderDamage);
            Assert.True(result.DefenderRetaliated);
            Assert.False(result.DefenderKilled || result.AttackerKilled);
            Assert.Same(defender, battle.GetAttackInfo(attacker, defender).Defender);

            battle.DoMove(attacker, battle.Map.GetHex("5:4"));

            Assert.Equal(5, defender.Health);
            Assert.Equal(5, attacker.Health);
            // The defender survived, so the melee attacker stays on its own hex.
            Assert.Equal("4:4", attacker.Location);
            Assert.True(attacker.FinishedAttack);
        }

        [Fact]
        public void OwnCityStrengthensItsDefender()
        {
            var battle = Scenario.TwoPlayers();
            battle.Capture("p2", "5:4");
            var attacker = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "4:4");
            var defender = Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "5:4");

            var result = battle.GetBattleResult(attacker, defender, false);

            // Its own city gives the defender a 1.5 multiplier, which cuts the attacker's damage
            // from the plain 5 to 4.
            Assert.Equal(1.5f, result.DefenderBonus.DefensiveMultiplier);
            Assert.Equal(1f, result.DefenderBonus.DefenceBonus);
            Assert.Equal(4, result.AttackerDamage);
        }

        [Fact]
        public void KillingMeleeAttackScoresAndClaimsTheHex()
        {
            var battle = Scenario.TwoPlayers();
            var attacker = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "4:4");
            var defender = Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "5:4");
            // Health 3 is below the 5 a warrior deals, so the defender dies and never answers.
            defender.Health = 3;
            int points = battle.GetPlayerContext("p1").VictoryPoints;

            var result = battle.GetBattleResult(attacker, defender, false);
            Assert.True(result.DefenderKilled);
            Assert.Equal(0, result.DefenderDamage);

            battle.DoMove(attacker, battle.Map.GetHex("5:4"));

            Assert.True(defender.IsDestroyed);
            // A destroyed unit loses its location.
            Assert.Null(defender.Location);
            Assert.Equal("5:4", attacker.Location);
            Assert.Equal(attacker.Id, battle.Map.GetHex("5:4").CurrentUnit);
            Assert.Null(battle.Map.GetHex("4:4").CurrentUnit);
            // The attacker takes no damage, moves into the freed hex and scores the Warrior's
            // points.
            Assert.Equal(10, attacker.Health);
            Assert.Equal(1, attacker.Kills);
            Assert.Equal(points + UnitType.LookupUnitType(UnitTypeId.Warrior).Points, battle.GetPlayerContext("p1").VictoryPoints);
        }

        [Fact]
        public void DefenderBeyondItsRangeDoesNotRetaliate()
        {
            var battle = Scenario.TwoPlayers();
            var archer = Scenario.Deploy(battle, "p1", UnitTypeId.Archer, "4:4");
            var warrior = Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "6:4");

            // The archer reaches 6:4, two hexes away, while the warrior there cannot hit back from
            // that distance.
            Assert.Contains(battle.GetValidAttackLocations(archer), h => h.Id == "6:4");
            var result = battle.GetBattleResult(archer, warrior, false);
            Assert.False(result.DefenderRetaliated);
            Assert.Equal(0, result.DefenderDamage);

            battle.DoMove(archer, battle.Map.GetHex("6:4"));

            Assert.Equal(archer.HealthMax, archer.Health);
            Assert.Equal(10 - result.AttackerDamage, warrior.Health);
            // A ranged attacker keeps its place and its full health.
            Assert.Equal("4:4", archer.Location);
        }

        [Fact]
        public void CaptureFoundsVillagesAndTakesOnlyOtherTeamsCities()
        {
            var battle = Scenario.TwoPlayers();
            var p1 = battle.GetPlayerContext("p1");
            var p2 = battle.GetPlayerContext("p2");
            var capital = battle.Capture("p1", "2:2");
            var enemyCapital = battle.Capture("p2", "7:7");
            // p1's first city becomes its capital, with income 2.
            Assert.True(capital.IsCapital);
            Assert.Equal(2, capital.Income);
            // Hexes around a city record the id of the city that owns them.
            Assert.Equal("2:2", battle.Map.GetHex("2:3").OwnedByCity);

            var settler = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "2:6");
            // Capturing an empty site with a unit on it founds a city that is not a capital.
            var village = battle.Capture("p1", "2:6");
            Assert.False(village.IsCapital);
            Assert.Equal("p1", village.OwnedByPlayer);
            // Capturing uses up both the unit's move and its attack for the turn.
            Assert.True(settler.FinishedMove && settler.FinishedAttack);

            Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "7:7");
            // Taking an enemy city returns the same City object with a new owner, not a new city.
            Assert.Same(enemyCapital, battle.Capture("p1", "7:7"));
            Assert.Equal("p1", enemyCapital.OwnedByPlayer);
            // A captured level-1 city keeps its income and lists each of its hexes once.
            Assert.Equal(2, enemyCapital.Income);
            Assert.Equal(enemyCapital.HexesOwnedByCity.Distinct(), enemyCapital.HexesOwnedByCity);
            Assert.Empty(p2.Cities);
            Assert.Equal(3, p1.Cities.Count);

            p2.TeamId = p1.TeamId;
            Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "2:2");
            // Players of the same team cannot take each other's cities. The capture returns null
            // and ownership stays.
            Assert.Null(battle.Capture("p2", "2:2"));
            Assert.Equal("p1", capital.OwnedByPlayer);
        }

        [Fact]
        public void CityBuysUnitsWithinTreasureAndSupply()
        {
            var battle = Scenario.TwoPlayers();
            var p1 = battle.GetPlayerContext("p1");
            battle.Capture("p1", "4:4");
            p1.Treasure = 5;

            // A warrior costs 2 and appears in the city with its move and attack used up.
            var first = battle.BuildUnit(UnitTypeId.Warrior, "p1", "4:4", false, false);
            Assert.Equal("4:4", first.Location);
            Assert.Equal("4:4", first.SuppliedByCity);
            Assert.True(first.FinishedMove && first.FinishedAttack);
            Assert.Equal(3, p1.Treasure);

            // The city hex is taken, so its unit steps aside for the next one.
            var second = battle.BuildUnit(UnitTypeId.Warrior, "p1", "4:4", false, false);
            Assert.Equal("4:4", second.Location);
            Assert.NotEqual("4:4", first.Location);
            Assert.Equal(1, p1.Treasure);

            // With 1 treasure left, the 2 for a warrior is not there, so the build returns null.
            Assert.Null(battle.BuildUnit(UnitTypeId.Warrior, "p1", "4:4", false, false));
            p1.Treasure = 10;
            // A level-1 city supplies two units.
            Assert.Null(battle.BuildUnit(UnitTypeId.Warrior, "p1", "4:4", false, false));
            // A refused purchase leaves treasure untouched.
            Assert.Equal(10, p1.Treasure);
            Assert.Equal(2, p1.Units.Count);
            // p2 has no city at 4:4, so the lookup of the city throws.
            Assert.Throws<KeyNotFoundException>(() => battle.BuildUnit(UnitTypeId.Warrior, "p2", "4:4", false, false));
        }

        [Fact]
        public void HarvestNeedsItsTechnologyAndPaysIntoTheCity()
        {
            var battle = Scenario.TwoPlayers();
            var p1 = battle.GetPlayerContext("p1");
            var city = battle.Capture("p1", "4:4");
            p1.Treasure = 10;
            var deer = battle.Map.GetHex("5:4");
            deer.Resource = ResourceTypeId.Deer;
            battle.Map.GetHex("8:8").Resource = ResourceTypeId.Deer;

            // HuntDeer is refused until Hunting is owned.
            Assert.False(battle.BuildImprovement(ImprovementTypeId.HuntDeer, "5:4", "p1"));
            p1.AddTechnology(TechnologyTypeId.Hunting);
            int points = p1.VictoryPoints;
            Assert.True(battle.BuildImprovement(ImprovementTypeId.HuntDeer, "5:4", "p1"));
            // 8:8 lies far from the city at 4:4, and the harvest there is refused.
            Assert.False(battle.BuildImprovement(ImprovementTypeId.HuntDeer, "8:8", "p1"));

            // The harvest cost 2, taking treasure from 10 to 8, and added one population to the
            // city.
            Assert.Equal(8, p1.Treasure);
            Assert.Equal(1, city.Population);
            // A harvest spends the resource: the hex turns to Forest and keeps no improvement.
            Assert.Equal(ResourceTypeId.Forest, deer.Resource);
            Assert.Equal(ImprovementTypeId.None, deer.BuiltImprovement);
            Assert.Equal(points + 10, p1.VictoryPoints);
        }

        [Fact]
        public void ExploitImprovementStaysOnItsHexAndGrowsTheCity()
        {
            var battle = Scenario.TwoPlayers();
            var p1 = battle.GetPlayerContext("p1");
            var city = battle.Capture("p1", "4:4");
            p1.Treasure = 20;
            p1.AddTechnology(TechnologyTypeId.Farming);
            battle.Map.GetHex("5:4").Resource = ResourceTypeId.Farmland;

            Assert.True(battle.BuildImprovement(ImprovementTypeId.Farm, "5:4", "p1"));
            // A farm stays on its hex, so a second farm on the same hex is refused.
            Assert.False(battle.BuildImprovement(ImprovementTypeId.Farm, "5:4", "p1"));

            Assert.Equal(ImprovementTypeId.Farm, battle.Map.GetHex("5:4").BuiltImprovement);
            // One farm costs 7, taking treasure from 20 to 13, and lifts the city straight to
            // level 2 with population 3.
            Assert.Equal(13, p1.Treasure);
            Assert.Equal(3, city.Population);
            Assert.Equal(2, city.Level);
        }

        [Fact]
        public void TechnologyIsBoughtOnceWhenUnlockedAndAffordable()
        {
            var battle = Scenario.TwoPlayers();
            var p1 = battle.GetPlayerContext("p1");
            int points = p1.VictoryPoints;

            // Navigation is not unlocked yet, so nothing is charged. HorseRiding takes treasure
            // from 10 to 5.
            battle.BuyTechnology(TechnologyTypeId.Navigation, "p1");
            battle.BuyTechnology(TechnologyTypeId.HorseRiding, "p1");
            Assert.Equal(5, p1.Treasure);
            p1.Treasure = 4;
            // With 4 treasure, Hunting is refused.
            battle.BuyTechnology(TechnologyTypeId.Hunting, "p1");

            // The two starting technologies come first, and HorseRiding is appended once.
            Assert.Equal(new[] { TechnologyTypeId.Starting, TechnologyTypeId.BlueStarting, TechnologyTypeId.HorseRiding }, p1.Technologies);
            Assert.Equal(4, p1.Treasure);
            Assert.Equal(points + 30, p1.VictoryPoints);
            Assert.Contains(UnitTypeId.Horseman, Technology.GetAllUnitsAvailable(p1, UnitPurchaseType.BuyInCity));

            // Every city beyond the first raises the price by the technology's tier.
            battle.Capture("p1", "2:2");
            // With a single city there is no surcharge, so Hunting costs 5. With a second city it
            // costs 6, one more than tier-one Hunting's base.
            Assert.Equal(5, Technology.CurrentPriceOfTechnology(p1, TechnologyTypeId.Hunting));
            Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "6:6");
            battle.Capture("p1", "6:6");
            Assert.Equal(6, Technology.CurrentPriceOfTechnology(p1, TechnologyTypeId.Hunting));
            Assert.Equal(8, Technology.CurrentPriceOfTechnology(p1, TechnologyTypeId.Archery));
        }

        [Fact]
        public void CityLevelsUpAndSpendsEachLevelOnOneUpgrade()
        {
            var battle = Scenario.TwoPlayers();
            var p1 = battle.GetPlayerContext("p1");
            var city = battle.Capture("p1", "4:4");
            p1.Treasure = 10;
            p1.AddTechnology(TechnologyTypeId.Hunting);
            battle.Map.GetHex("5:4").Resource = ResourceTypeId.Deer;
            battle.Map.GetHex("3:4").Resource = ResourceTypeId.Deer;
            // A level-1 city offers no upgrades.
            Assert.Empty(city.GetCurrentlyAvailableUpgrades(p1));

            battle.BuildImprovement(ImprovementTypeId.HuntDeer, "5:4", "p1");
            battle.BuildImprovement(ImprovementTypeId.HuntDeer, "3:4", "p1");

            // Two harvests raise the city to level 2, and its income rises from 2 to 3.
            Assert.Equal(2, city.Level);
            Assert.Equal(3, city.Income);
            var upgrades = city.GetCurrentlyAvailableUpgrades(p1);
            // The offered upgrades are sorted by name because their order is not fixed.
            Assert.Equal(new[] { CityUpgradeTypeId.BonusUnit1, CityUpgradeTypeId.Explorer, CityUpgradeTypeId.IncomeGrowth1 }, upgrades.OrderBy(u => u.ToString()));

            var far = battle.Map.GetHex("7:4");
            // Clearing discovery of 7:4 shows that the Explorer upgrade reveals hexes to p1.
            far.DiscoveredByPlayers.Clear();
            int points = p1.VictoryPoints;
            battle.UpgradeCity("4:4", "p1", CityUpgradeTypeId.Explorer);

            Assert.True(far.DiscoveredByPlayer("p1"));
            Assert.Equal(points + 10, p1.VictoryPoints);
            // Each level buys one upgrade. With it spent, the list is empty and a second upgrade
            // at this level throws.
            Assert.Empty(city.GetCurrentlyAvailableUpgrades(p1));
            Assert.Throws<InvalidOperationException>(() => battle.UpgradeCity("4:4", "p1", CityUpgradeTypeId.IncomeGrowth1));

            // Past the last threshold a city grows in population only.
            city.Level = 14;
            city.Population = 104;
            battle.Map.GetHex("4:5").Resource = ResourceTypeId.Deer;
            Assert.True(battle.BuildImprovement(ImprovementTypeId.HuntDeer, "4:5", "p1"));
            Assert.Equal(14, city.Level);
            // One more harvest adds one population, from 104 to 105, while the level stays at 14.
            Assert.Equal(105, city.Population);
        }

        [Fact]
        public void UpgradeUnitsAndTheLeaderAreGrantedFree()
        {
            var battle = Scenario.TwoPlayers();
            var p2 = battle.GetPlayerContext("p2");
            var capital = battle.Capture("p2", "4:4");
            p2.Treasure = 20;
            p2.AddTechnology(TechnologyTypeId.Hunting);
            battle.Map.GetHex("5:4").Resource = ResourceTypeId.Deer;
            capital.Level = 2;
            capital.Population = 4;
            battle.BuildImprovement(ImprovementTypeId.HuntDeer, "5:4", "p2");
            // From level 2 with population 4, one harvest reaches level 3 and offers a unit
            // upgrade.
            Assert.Equal(3, capital.Level);

            battle.UpgradeCity("4:4", "p2", CityUpgradeTypeId.BonusUnitWar1);

            // Treasure falls from 20 to 18 only for the harvest, so the granted Horseman costs
            // nothing.
            Assert.Equal(18, p2.Treasure);
            // A leader is spawned at the capital before the upgrade's unit, and the capital
            // records that its leader exists.
            Assert.Equal(new[] { UnitTypeId.LeaderRed, UnitTypeId.Horseman }, p2.Units.Select(u => u.UnitTypeId));
            Assert.True(capital.LeaderSpawned);
        }

        [Fact]
        public void TurnCompletePaysIncomeHealsIdleUnitsAndPassesPlay()
        {
            var battle = Scenario.TwoPlayers();
            var p1 = battle.GetPlayerContext("p1");
            battle.Capture("p1", "2:2");
            var idle = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "5:5");
            idle.Health = 8;
            var mover = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "6:2");
            mover.Health = 3;
            // Moving marks this unit as having acted, which is what keeps it from healing at turn
            // end.
            battle.DoMove(mover, battle.Map.GetHex("7:2"));
            var enemy = Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "8:8");
            enemy.Health = 3;
            BattleEventArgs completed = null;
            battle.EventHandlers += (sender, e) => { if (e.Type == BattleEventType.TurnCompleted) completed = e; };

            battle.TurnComplete();

            // The capital's income of 2 is paid at turn end, giving 12.
            Assert.Equal(12, p1.Treasure);
            Assert.Equal(10, idle.Health);
            // The unit that moved this turn does not heal, though its move flags are cleared for
            // its next turn.
            Assert.Equal(3, mover.Health);
            Assert.False(mover.FinishedMove || mover.HasMoved);
            // Only the units of the player ending the turn heal, so p2's unit waits.
            Assert.Equal(3, enemy.Health);
            Assert.Equal("p2", battle.CurrentPlayer);
            Assert.Equal(2, battle.CurrentTurnNumber);
            // Completing turn 1 opens turn 2 and a second list in MoveHistory.
            Assert.Equal(2, battle.MoveHistory.Count);
            Assert.Same(p1, completed.PlayerContext);

            battle.TurnComplete();
            Assert.Equal("p1", battle.CurrentPlayer);
            // At the end of p2's turn its idle unit heals from 3 to 7.
            Assert.Equal(7, enemy.Health);
        }

        /// <summary>
        /// p1 holds its capital at 2:2, with more victory points; p2 holds its capital at 7:7 and a
        /// second city at 2:6, with more treasure.
        /// </summary>
        private static Battle Standings(BattleType battleType)
        {
            var battle = Scenario.TwoPlayers(battleType);
            battle.Capture("p1", "2:2");
            battle.Capture("p2", "7:7");
            Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "2:6");
            battle.Capture("p2", "2:6");
            battle.GetPlayerContext("p1").VictoryPoints = 500;
            battle.GetPlayerContext("p2").VictoryPoints = 100;
            battle.GetPlayerContext("p1").Treasure = 50;
            battle.GetPlayerContext("p2").Treasure = 100;
            return battle;
        }

        [Theory]
        [InlineData(BattleType.BuildUp, "p1")]
        [InlineData(BattleType.Conquer2, "p2")]
        [InlineData(BattleType.Empire, "p2")]
        [InlineData(BattleType.Economy2, "p2")]
        [InlineData(BattleType.Free, null)]
        public void AtTheTurnLimitTheLeaderWins(BattleType battleType, string leader)
        {
            var battle = Standings(battleType);
            // Give p2 the most capitals, with the fewest points.
            battle.GetPlayerContext("p2").Cities["2:6"].IsCapital = true;
            string winner;
            // The battle is not over on the last turn itself. It is decided only once the number
            // passes TotalBattleTurns.
            battle.CurrentTurnNumber = battle.TotalBattleTurns;
            Assert.False(battle.IsBattleConcluded(out winner));

            battle.CurrentTurnNumber = battle.TotalBattleTurns + 1;

            // At the limit, BuildUp goes to p1's points, Conquer2 to p2's capitals, Empire to p2's
            // cities and Economy2 to p2's treasure. Free has no leader rule, so no one wins.
            Assert.Equal(leader != null, battle.IsBattleConcluded(out winner));
            if (leader != null) Assert.Equal(leader, winner);
        }

        [Fact]
        public void ThresholdRulesEndTheBattleBeforeTheTurnLimit()
        {
            string winner;
            var buildUp2 = Standings(BattleType.BuildUp2);
            Assert.False(buildUp2.IsBattleConcluded(out winner));
            // BuildUp2 ends early on 1001 points, while p1's 500 did not end it.
            buildUp2.GetPlayerContext("p2").VictoryPoints = 1001;
            Assert.True(buildUp2.IsBattleConcluded(out winner));
            Assert.Equal("p2", winner);

            var economy = Standings(BattleType.Economy);
            Assert.False(economy.IsBattleConcluded(out winner));
            // Economy ends early at 251 treasure, while p2's 100 did not end it.
            economy.GetPlayerContext("p1").Treasure = 251;
            Assert.True(economy.IsBattleConcluded(out winner));
            Assert.Equal("p1", winner);

            // Conquer ends once one player holds every capital.
            var conquer = Standings(BattleType.Conquer);
            Assert.False(conquer.IsBattleConcluded(out winner));
            // With p1's capital flag cleared, p2's 7:7 is the only capital, so p2 holds them all.
            conquer.GetPlayerContext("p1").Cities["2:2"].IsCapital = false;
            Assert.True(conquer.IsBattleConcluded(out winner));
            Assert.Equal("p2", winner);

            // Holding every city ends any battle.
            var free = Standings(BattleType.Free);
            Scenario.Deploy(free, "p2", UnitTypeId.Warrior, "2:2");
            // Taking 2:2 gives p2 every city on the map.
            free.Capture("p2", "2:2");
            Assert.True(free.IsBattleConcluded(out winner));
            Assert.Equal("p2", winner);
        }

        [Fact]
        public void ResetBattleRevivesUnitsAndSyncKeepsTheHistory()
        {
            var battle = Scenario.TwoPlayers();
            var attacker = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "4:4");
            var defender = Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "5:4");
            defender.Health = 3;
            battle.DoMove(attacker, battle.Map.GetHex("5:4"));
            Assert.True(defender.IsDestroyed);

            // Resetting revives destroyed units at full health and lifts every unit off the map.
            battle.ResetBattle();

            Assert.False(defender.IsDestroyed);
            Assert.Equal(10, defender.Health);
            Assert.All(battle.Units, u => Assert.Null(u.Location));
            Assert.Null(battle.Map.GetHex("5:4").CurrentUnit);

            // A history of purchases only is synced on a battle with no units on the map.
            var synced = Scenario.TwoPlayers();
            // Passing a Move records it in the history as well as applying it.
            synced.DoMove(new Move { MoveType = MoveType.BuyTechnology, Technology = TechnologyTypeId.HorseRiding, PlayerId = "p1" });
            synced.TurnComplete();
            int reset = 0;
            synced.EventHandlers += (sender, e) => { if (e.Type == BattleEventType.StateReset) reset = e.ResetTurnNumber; };

            // SyncToState resets to the given turn, raising StateReset with that number, then
            // replays the history. Play ends on turn 2 with both history lists kept.
            synced.SyncToState(1);

            Assert.Equal(1, reset);
            Assert.Equal(2, synced.CurrentTurnNumber);
            Assert.Equal(2, synced.MoveHistory.Count);
        }

        [Fact]
        public void EveryRecordedMoveTypeIsAppliedAndKeptInHistory()
        {
            var battle = Scenario.TwoPlayers();
            var p1 = battle.GetPlayerContext("p1");
            var city = battle.Capture("p1", "2:2");
            p1.Treasure = 30;
            p1.AddTechnology(TechnologyTypeId.Hunting);
            battle.Map.GetHex("3:2").Resource = ResourceTypeId.Deer;
            battle.Map.GetHex("1:2").Resource = ResourceTypeId.Deer;
            var walker = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "4:4");
            var enemy = Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "6:4");
            enemy.Health = 3;
            var moves = new List<Move>
            {
                new Move { MoveType = MoveType.Move, x = 4, y = 4, tx = 5, ty = 4 },
                new Move { MoveType = MoveType.Attack, x = 5, y = 4, tx = 6, ty = 4 },
                new Move { MoveType = MoveType.BuyTechnology, Technology = TechnologyTypeId.HorseRiding, PlayerId = "p1" },
                new Move { MoveType = MoveType.BuildUnit, UnitType = UnitTypeId.Warrior, PlayerId = "p1", Hexid = "2:2" },
                new Move { MoveType = MoveType.Improvement, ImprovementType = ImprovementTypeId.HuntDeer, PlayerId = "p1", Hexid = "3:2" },
                new Move { MoveType = MoveType.Improvement, ImprovementType = ImprovementTypeId.HuntDeer, PlayerId = "p1", Hexid = "1:2" },
                new Move { MoveType = MoveType.UpgradeCity, CityUpgradeType = CityUpgradeTypeId.IncomeGrowth1, PlayerId = "p1", Hexid = "2:2" },
                new Move { MoveType = MoveType.Capture, PlayerId = "p1", Hexid = "6:4" },
            };

            // Moves are applied in list order, so the unit on 5:4 exists when the attack from
            // there runs, and the deer harvests raise the city to level 2 before the upgrade.
            moves.ForEach(battle.DoMove);

            // The current turn's history list holds exactly these moves in order.
            Assert.Equal(moves, battle.MoveHistory.Last());
            Assert.True(enemy.IsDestroyed);
            Assert.Equal("6:4", walker.Location);
            Assert.Contains(TechnologyTypeId.HorseRiding, p1.Technologies);
            Assert.Equal(p1.Units.Last().Id, battle.Map.GetHex("2:2").CurrentUnit);
            Assert.Equal(ResourceTypeId.Forest, battle.Map.GetHex("1:2").Resource);
            // Income goes from 2 to 3 at level 2 and to 4 with IncomeGrowth1.
            Assert.Equal(4, city.Income);
            Assert.Equal("p1", battle.AllEstablishedCities["6:4"].OwnedByPlayer);
            // 30, less 5 for HorseRiding, 2 for the warrior and 2 for each of the two harvests,
            // leaves 19. The upgrade and the capture are free.
            Assert.Equal(19, p1.Treasure);
        }
    }
}

/*
 * Drives the computer opponents through whole turns and checks the position they leave behind. An
 * all-AI battle plays itself to a winner once the first AI starts, and AIs answer a human's
 * completed turn until play comes back to the human. AiOne and AiTwo are checked on the hand-made
 * Scenario map, where cities are captured and units deployed by hand before PlayMoves is called.
 * Generated battles come from a BattleBuilder rooted at the working directory.
 */
using SelreNix.Core;
using System.Linq;
using Xunit;

namespace SelreNix.Core.Tests
{
    public class AiTests
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for each test, so this builder is not
        /// shared between tests.
        /// </summary>
        private readonly BattleBuilder _builder = new BattleBuilder(".");

        [Fact]
        public void AiOnlyBattleIsPlayedToItsEndOnceTheFirstAiPlays()
        {
            // Every seat in this battle is an AI, so the cast of Players[0] holds. One PlayMoves
            // call is enough only if each AI's completed turn starts the next AI playing.
            var battle = _builder.QuickAiOnlyBattle();

            ((AiPlayerBattleContext)battle.Players[0]).Ai.PlayMoves(battle);

            string winner;
            Assert.True(battle.IsBattleConcluded(out winner));
            Assert.Equal(winner, battle.BattleWinner);
            Assert.Contains(battle.Players, p => p.OwningPlayerId == winner);
            // More than two turns proves that play went on past the first AI's own turn.
            Assert.True(battle.CurrentTurnNumber > 2);

            // Once the battle is over, a completed turn no longer sets an AI playing.
            int turn = battle.CurrentTurnNumber;
            // Calling TurnCompleteSink directly stands in for the TurnCompleted event the battle
            // raises. An unchanged turn number shows the sink plays nothing once a winner exists.
            var next = (AiPlayerBattleContext)battle.GetPlayerContext(battle.CurrentPlayer);
            next.Ai.TurnCompleteSink(battle, new BattleEventArgs { Type = BattleEventType.TurnCompleted, Battle = battle });
            Assert.Equal(turn, battle.CurrentTurnNumber);
        }

        [Fact]
        public void AisAnswerTheHumansTurnCompleteAndHandPlayBack()
        {
            var battle = _builder.SinglePlayerBattleMultiAI(MapSize.Normal, 2, MapType.Continents, CityType.Normal, MapClimate.Normal, MapResources.Normal, 10, BattleType.Free);
            var human = battle.Players[0].OwningPlayerId;

            battle.TurnComplete();

            Assert.Equal(human, battle.CurrentPlayer);
            // From turn 1, the human's turn and one turn for each of the two AIs lead to turn 4.
            // MoveHistory holds one list per turn, including the newly opened one, so it also
            // counts 4.
            Assert.Equal(4, battle.CurrentTurnNumber);
            Assert.Equal(4, battle.MoveHistory.Count);
        }

        [Fact]
        public void ObjectivesAreThoseNotOwnedAndTheNearestReachableIsChosen()
        {
            var battle = Scenario.TwoPlayers();
            foreach (var site in new[] { "2:2", "6:4", "8:8" })
                battle.Map.AddCity(battle.Map.GetHex(site));
            battle.Capture("p1", "2:2");
            battle.Capture("p2", "8:8");
            var ai = new AiTwo(battle, battle.GetPlayerContext("p1"));
            var unit = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "4:4");

            // 2:2 belongs to p1 and drops out. The unowned 6:4 and p2's 8:8 remain. The ids are
            // sorted because the order of the result is not fixed.
            Assert.Equal(new[] { "6:4", "8:8" }, ai.RelevantObjectives().Select(h => h.Id).OrderBy(id => id));
            // Two steps east of the warrior at 4:4, 6:4 is nearer than 8:8.
            Assert.Equal("6:4", ai.GetNearestObjectiveV2(unit).Id);

            // With 6:4 taken and 8:8 cut off by sea, no objective is left in reach.
            Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "6:4");
            battle.Capture("p1", "6:4");
            // Turning every neighbour of 8:8 into sea keeps it an objective but leaves no land
            // path to it.
            foreach (var hex in battle.Map.NeighboursOf(battle.Map.GetHex("8:8")))
                hex.HexTypeId = HexTypeId.Sea;
            Assert.Equal("8:8", Assert.Single(ai.RelevantObjectives()).Id);
            Assert.Null(ai.GetNearestObjectiveV2(unit));
        }

        [Fact]
        public void AiOneBuysNoUnitOnAPortHexThatIsTaken()
        {
            var battle = Scenario.TwoPlayers();
            var p1 = battle.GetPlayerContext("p1");
            battle.Capture("p1", "4:4");
            battle.Map.GetHex("5:4").HexTypeId = HexTypeId.Sea;
            p1.AddTechnology(TechnologyTypeId.Sailing);
            p1.Treasure = 30;
            Assert.True(battle.BuildImprovement(ImprovementTypeId.Port, "5:4", "p1"));
            // The warrior standing on the port hex keeps it taken. Any unit bought there would
            // have to push this one aside.
            var sailor = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "5:4");

            new AiOne(battle, p1).PlayMoves(battle);

            // The unit is still on the port and still recorded as its occupant, and play has
            // passed to p2.
            Assert.Equal("5:4", sailor.Location);
            Assert.Equal(sailor.Id, battle.Map.GetHex("5:4").CurrentUnit);
            Assert.Equal("p2", battle.CurrentPlayer);
        }

        [Fact]
        public void AiTwoAttacksTheWeakestCapturesMovesBuysAndEndsItsTurn()
        {
            var battle = Scenario.TwoPlayers();
            var p2 = battle.GetPlayerContext("p2");
            foreach (var site in new[] { "2:2", "2:7", "7:7" })
                battle.Map.AddCity(battle.Map.GetHex(site));
            battle.Capture("p1", "2:2");
            battle.Capture("p2", "7:7");
            Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "4:4");
            var weak = Scenario.Deploy(battle, "p1", UnitTypeId.Warrior, "6:4");
            // A full-health warrior deals 5 damage in melee, so 4 health makes this unit both the
            // weakest target and a kill. The attacker then moves into 6:4.
            weak.Health = 4;
            var attacker = Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "5:4");
            // Standing on the unowned city at 2:7 lets the AI capture it with this unit.
            var settler = Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "2:7");
            var walker = Scenario.Deploy(battle, "p2", UnitTypeId.Warrior, "8:2");
            battle.CurrentPlayer = "p2";

            new AiTwo(battle, p2).PlayMoves(battle);

            Assert.True(weak.IsDestroyed);
            Assert.Equal("6:4", attacker.Location);
            Assert.Equal("p2", battle.AllEstablishedCities["2:7"].OwnedByPlayer);
            Assert.Equal("2:7", settler.Location);
            Assert.Equal(5, battle.Map.ShortestDistanceBetweenTwoHex(battle.Map.GetHex(walker.Location), battle.Map.GetHex("2:2")));
            Assert.Equal(p2.Units.Last().Id, battle.Map.GetHex("7:7").CurrentUnit);
            // The expected total reads as starting treasure 10, less 2 for the warrior bought at
            // 7:7, plus 3 of income when the turn ends.
            Assert.Equal(10 - 2 + 3, p2.Treasure);
            Assert.Equal("p1", battle.CurrentPlayer);
        }
    }
}

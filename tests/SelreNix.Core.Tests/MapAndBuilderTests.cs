/*
 * Exercises the engine offline, with no server: terrain generation for every MapType and MapSize,
 * each BattleBuilder factory, the land path-cost search, random unit rolls, and saving and loading
 * battles. AssertStartedWithCityAndUnit is the shared check that a seated player begins with one
 * capital and one unit standing on it, with the map recording that unit on the city's hex. Battles
 * are compared before and after a save round trip by id, cities, players and valid moves.
 */
using SelreNix.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SelreNix.Core.Tests
{
    public class MapAndBuilderTests
    {
        /// <summary>
        /// xUnit creates the class anew for each test, so every test gets a fresh builder.
        /// </summary>
        private readonly BattleBuilder _builder = new BattleBuilder(".");

        public static IEnumerable<object[]> EveryMapTypeAndSize()
        {
            // This yields the full cross product, so N map types and M sizes give N×M theory
            // cases.
            foreach (MapType type in Enum.GetValues(typeof(MapType)))
                foreach (MapSize size in Enum.GetValues(typeof(MapSize)))
                    yield return new object[] { type, size };
        }

        [Theory]
        [MemberData(nameof(EveryMapTypeAndSize))]
        public void GeneratedMapsHaveLandSeaAndCitySites(MapType type, MapSize size)
        {
            var map = MapBuilder.GenerateTerrain(size, type, CityType.Normal, MapClimate.Normal, MapResources.Normal);

            // The map must hold exactly one hex per grid cell, and it must contain both water and
            // land.
            Assert.Equal(map.Width * map.Height, map.AllHexes.Count());
            Assert.Contains(map.AllHexes, h => h.HexTypeId == HexTypeId.Sea || h.HexTypeId == HexTypeId.Ocean);
            Assert.Contains(map.AllHexes, h => h.HexTypeId != HexTypeId.Sea && h.HexTypeId != HexTypeId.Ocean);
            Assert.NotEmpty(map.Cities);
            foreach (var site in map.Cities.Select(map.GetHex))
            {
                Assert.True(site.IsObjective);
                Assert.Contains(site.HexTypeId, new[] { HexTypeId.Grassland, HexTypeId.Desert });
                // City sites keep at least two hexes from the low edges and four from the high
                // ones, so a width of 20 allows X from 2 to 16.
                Assert.InRange(site.X, 2, map.Width - 4);
                Assert.InRange(site.Y, 2, map.Height - 4);
                // No two sites lie within three hexes of each other.
                Assert.DoesNotContain(map.GetSurrounding(site, 3), h => map.Cities.Contains(h.Id));
            }
            // Resources lie only within two hexes of a city site.
            Assert.All(map.AllHexes.Where(h => h.Resource != ResourceTypeId.None),
                h => Assert.Contains(map.GetSurrounding(h, 2), near => map.Cities.Contains(near.Id)));
        }

        private static void AssertStartedWithCityAndUnit(Battle battle, PlayerBattleContext player)
        {
            // The player must own exactly one city, which is its capital. Exactly one unit stands
            // on that city's MainHex, and the map's hex names it as CurrentUnit.
            var city = Assert.Single(player.Cities.Values);
            Assert.True(city.IsCapital);
            Assert.Equal(player.OwningPlayerId, city.OwnedByPlayer);
            var unit = Assert.Single(player.Units);
            Assert.Equal(city.MainHex, unit.Location);
            Assert.Equal(unit.Id, battle.Map.GetHex(city.MainHex).CurrentUnit);
        }

        [Fact]
        public void EveryFactoryGivesEachPlayerAStartingCityAndUnit()
        {
            // One battle is built through each factory. The disk-based one needs a map file, so a
            // map is generated, saved to a temporary path, loaded and then deleted.
            var quick = _builder.QuickAiOnlyBattle();
            var standard = _builder.Standard1vs1Battle("a", "A", "b", "B");
            var single = _builder.SinglePlayerBattleMultiAI(MapSize.Normal, 3, MapType.Continents, CityType.Normal, MapClimate.Normal, MapResources.Normal, 10, BattleType.BuildUp);

            var mapPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".map");
            SerializationUtils.SaveToDisk(MapBuilder.GenerateTerrain(MapSize.Small, MapType.Pangea, CityType.Normal, MapClimate.Normal, MapResources.Normal), mapPath);
            var fromDisk = _builder.SinglePlayerBattleMultiAI(mapPath, 1, 10, BattleType.Free);
            File.Delete(mapPath);

            foreach (var battle in new[] { quick, standard, single, fromDisk })
            {
                // In every battle the seat count matches TotalPlayers, and the first seated player
                // moves first.
                Assert.Equal(battle.TotalPlayers, battle.Players.Count);
                Assert.Equal(battle.Players[0].OwningPlayerId, battle.CurrentPlayer);
                foreach (var player in battle.Players)
                    AssertStartedWithCityAndUnit(battle, player);
            }
            // Passing 3 AIs gives four players. Every player after the first gets AiOne, while the
            // quick battle pairs AiOne against AiTwo.
            Assert.Equal(4, single.Players.Count);
            Assert.All(single.Players.Skip(1), p => Assert.IsType<AiOne>(((AiPlayerBattleContext)p).Ai));
            Assert.IsType<AiOne>(((AiPlayerBattleContext)quick.Players[0]).Ai);
            Assert.IsType<AiTwo>(((AiPlayerBattleContext)quick.Players[1]).Ai);
        }

        [Fact]
        public void PathCostIsTheCheapestEvenOverMoreSteps()
        {
            var map = MapBuilder.BuildEmptyMap(10, 10);
            map.GetHex("3:3").HexTypeId = HexTypeId.Mountains;
            map.GetHex("2:3").HexTypeId = HexTypeId.Mountains;

            // BFS returns a cost for each hex. The assertion shows that it keeps the lowest total
            // cost rather than the route with the fewest steps.
            var costs = map.BFS(map.GetHex("4:4"), UnitBaseType.Land);

            // Over the mountain at 3:3 it costs 1 + 3; round it by 4:3 and 4:2, 1 + 1 + 1.
            Assert.Equal(3f, costs[map.GetHex("3:2")]);
        }

        [Fact]
        public void NetworkBattleSeatsOnlyTheHost()
        {
            var map = MapBuilder.GenerateTerrain(MapSize.Small, MapType.Continents, CityType.Normal, MapClimate.Normal, MapResources.Normal);
            var challenged = new Dictionary<string, string> { { "host", "host" }, { "guest", "guest" } };

            // "host" and "guest" are both in the challenged set, but only the host is seated. The
            // battle stays unstarted, and NextChallenger skips the seated host to name "guest".
            var battle = _builder.NetworkBattle(map, 10, "host", "Host", "battle-1", KingdomTypeId.White, BattleType.Free, 2, challenged);

            Assert.Equal("battle-1", battle.Id);
            AssertStartedWithCityAndUnit(battle, Assert.Single(battle.Players));
            Assert.Equal(2, battle.TotalPlayers);
            Assert.Equal(20, battle.TotalBattleTurns);
            Assert.False(battle.Started);
            Assert.Equal("guest", battle.NextChallenger());
        }

        [Fact]
        public void RandomUnitGenerationOnlyRollsRealUnitTypes()
        {
            var player = new PlayerBattleContext("p", "P", KingdomTypeId.Blue, "p");

            // Two hundred rolls make any result outside Warrior through Horseman likely to show
            // up. Each roll adds a unit supplied by the hex id it was given.
            for (int i = 0; i < 200; i++)
                _builder.RandomUnitGeneration(player, "1:1");

            Assert.Equal(200, player.Units.Count);
            Assert.All(player.Units, u => Assert.InRange(u.UnitTypeId, UnitTypeId.Warrior, UnitTypeId.Horseman));
            Assert.All(player.Units, u => Assert.Equal("1:1", u.SuppliedByCity));
        }

        [Fact]
        public void SavedBattleLoadsBackPlayable()
        {
            var battle = _builder.Standard1vs1Battle("a", "A", "b", "B");
            var unit = battle.Players[0].Units[0];
            // The valid moves are captured before saving so they can be compared with those of the
            // loaded copy.
            var moves = battle.GetValidUnitMoves(unit).Select(h => h.Id).ToList();

            var loaded = _builder.LoadBattle(_builder.SaveBattle(battle));

            Assert.Equal(battle.Id, loaded.Id);
            Assert.Equal(battle.Map.Cities, loaded.Map.Cities);
            Assert.Equal(battle.Players.Select(p => p.OwningPlayerId), loaded.Players.Select(p => p.OwningPlayerId));
            Assert.Equal(battle.Players[1].Cities.Keys, loaded.Players[1].Cities.Keys);
            var loadedUnit = loaded.GetUnit(unit.Id);
            Assert.Equal(unit.Location, loadedUnit.Location);
            Assert.Equal(moves, loaded.GetValidUnitMoves(loadedUnit).Select(h => h.Id).ToList());
            // The loaded battle must still accept a move and update the unit, not merely look the
            // same.
            loaded.DoMove(loadedUnit, loaded.Map.GetHex(moves[0]));
            Assert.Equal(moves[0], loadedUnit.Location);
        }

        [Fact]
        public void SavedObjectsAreWrittenReadAndListedByTheirExtension()
        {
            // A unique temporary folder is used, and the finally block deletes it even when an
            // assertion fails.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                var battle = _builder.Standard1vs1Battle("a", "A", "b", "B");
                SerializationUtils.SaveToDisk(battle, Path.Combine(folder, "one.bw"));
                // The ".txt" copy must not be listed; only the ".bw" file counts as a saved
                // object.
                SerializationUtils.SaveToDisk(battle, Path.Combine(folder, "two.txt"));

                var saved = Assert.Single(SerializationUtils.GetSavedObjects(folder));
                Assert.EndsWith("one.bw", saved);
                Assert.Equal(battle.Id, SerializationUtils.LoadFromDisk<Battle>(saved).Id);
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            // The missing folder is only noticed once the listing is enumerated.
            var listing = SerializationUtils.GetSavedObjects(folder);
            // Assert.Throws demands exactly Exception, so a subclass such as
            // DirectoryNotFoundException would fail this check.
            Assert.Throws<Exception>(() => listing.ToList());
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SelreNix.Core
{
    /// <summary>
    /// Creates battles for the different match setups and converts them to and from their stored
    /// string form. Each factory sets the battle id and, where needed, starting cities and AI links
    /// before returning.
    /// </summary>
    public class BattleBuilder
    {
        /// <summary>
        /// Builds new battles
        /// </summary>
        /// <param name="mapsRoot">The app data path where maps are stored</param>
        private string _mapsRoot;

        private string _smallTestMap;

        public BattleBuilder(string mapsRoot)
        {
            _mapsRoot = mapsRoot;
            // Path of a small map file under the maps root. It is only built here; no method reads
            // it.
            _smallTestMap = _mapsRoot + Path.DirectorySeparatorChar + $"small.map";
        }
        /// <summary>
        /// From compressed string to battle obejct
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Battle LoadBattle(string data)
        {
            return SerializationUtils.Inflate<Battle>(data);
        }
        /// <summary>
        /// From battle object to compressed string
        /// </summary>
        /// <param name="battle"></param>
        /// <returns></returns>
        public string SaveBattle(Battle battle)
        {
            return SerializationUtils.Deflate(battle);
        }

        /// <summary>
        /// Constructs a network battle with the one player
        /// The other people have to challenge the this player in order to join
        /// </summary>
        /// <param name="map"></param>
        /// <param name="turns"></param>
        /// <param name="player1Id"></param>
        /// <param name="playerName"></param>
        /// <param name="battleId"></param>
        /// <returns></returns>
        public Battle NetworkBattle(Map map, int turns, string player1Id, string playerName, string battleId, KingdomTypeId kingdom, BattleType battleType, int numberOfPlayers, Dictionary<string,string> challengedPlayers)
        {
            // generate starting points based on defined points in the map

            var p1 = new PlayerBattleContext(player1Id, playerName,kingdom, challengedPlayers[player1Id]);

            // Only the creating player is placed in the battle. numberOfPlayers is the size the
            // match will reach once challenged players join.
            var battle = new Battle(map, turns, new List<PlayerBattleContext>() { p1 }, p1.OwningPlayerId, numberOfPlayers, battleType,challengedPlayers);
            
            battle.Id = battleId;

            // Gives the host a starting city. Later players need their own call when they join.
            MapBuilder.RandomStartingCityForPlayer(p1, battle, true);

            return battle;
        }

        /// <summary>
        /// Constructs a standard 1vs1 battle on a small map
        /// </summary>
        /// <param name="player1Id"></param>
        /// <param name="player1Name"></param>
        /// <param name="player2Id"></param>
        /// <param name="player2Name"></param>
        /// <returns></returns>
        public Battle Standard1vs1Battle(string player1Id, string player1Name, string player2Id, string player2Name)
        {
            var map = MapBuilder.GenerateTerrain(MapSize.Small, MapType.Continents, CityType.Normal, MapClimate.Normal, MapResources.Normal);

            // Each kingdom is picked against the players already chosen, so p2's pick receives a
            // list that holds p1.
            var kingDom1 = MapBuilder.GetRandomKingdom(new List<PlayerBattleContext>());
            var p1 = new PlayerBattleContext(player1Id, player1Name, kingDom1, player1Id);
            var kingDom2 = MapBuilder.GetRandomKingdom(new List<PlayerBattleContext>() { p1});
            var p2 = new PlayerBattleContext(player2Id, player2Name, kingDom2, player2Id);

            // Fixed at 30 turns and two players, with p1 as the first player. No challenged-player
            // map is passed.
            var battle = new Battle(map, 30, new List<PlayerBattleContext>() { p1, p2 }, p1.OwningPlayerId, 2, BattleType.Challenge1vs1,null);
            
            battle.Id = Guid.NewGuid().ToString();            

            MapBuilder.RandomStartingCityForPlayer(p1, battle, true);
            MapBuilder.RandomStartingCityForPlayer(p2, battle, true);

            return battle;
        }

        /// <summary>
        /// Constructs a single player battle vs a number of AI champions
        /// </summary>
        /// <param name="aiEnemies"></param>
        /// <returns></returns>
        public Battle SinglePlayerBattleMultiAI(MapSize size, int aiEnemies, MapType mapType, CityType cityType, MapClimate mapClimate, MapResources mapResources, int turns, BattleType battleType)
        {
            var map = MapBuilder.GenerateTerrain(size, mapType, cityType, mapClimate, mapResources);
            return SinglePlayerBattleMultiAI(map, aiEnemies, turns, battleType);
        }
        public Battle SinglePlayerBattleMultiAI(string mapPath, int aiEnemies, int turns, BattleType battleType)
        {
            var map = SerializationUtils.LoadFromDisk<Map>(mapPath);
            // Maps loaded from disk get normal resources placed on them, unlike generated maps,
            // which get resources from GenerateTerrain.
            MapBuilder.RandomResourceGeneration(map, MapResources.Normal);
            return SinglePlayerBattleMultiAI(map, aiEnemies, turns, battleType);
        }

        public Battle SinglePlayerBattleMultiAI(Map map, int aiEnemies, int turns, BattleType battleType)
        {
            var players = new List<PlayerBattleContext>();

            var player1id = Guid.NewGuid().ToString();
            // The human player is created first so that players[0] is always the human and the AI
            // players follow from index 1.
            var player1 = new PlayerBattleContext(player1id, "Player", MapBuilder.GetRandomKingdom(players), string.Empty);

            players.Add(player1);

            for (var i = 0; i < aiEnemies; i++)
            {
                // The kingdom is chosen against everyone added so far. The token and name are
                // built from the loop index, e.g. i = 2 gives "token2" and "Computer2".
                var AiPlayer = new AiPlayerBattleContext(Guid.NewGuid().ToString(), $"token{i}", $"Computer{i}", 1, MapBuilder.GetRandomKingdom(players));
                players.Add(AiPlayer);
            }

            // Player count is the AIs plus the one human, e.g. 3 AIs make a 4-player battle.
            var battle = new Battle(map, turns, players, player1.OwningPlayerId, aiEnemies + 1,battleType,null);

            for (var i = 0; i < aiEnemies; i++)
            {
                // The offset of 1 skips the human at index 0, matching the order in which the
                // players were added.
                var aiPlayer = (AiPlayerBattleContext)players[i + 1];
                var ait1 = new AiOne(battle, aiPlayer);
                aiPlayer.Ai = ait1;
                // Each AI is subscribed to the battle's events through TurnCompleteSink so it can
                // act when a turn completes.
                battle.EventHandlers += ait1.TurnCompleteSink;
            }

            // Every player, human and AI, starts with a city and a unit.
            foreach (var player in players)
            {
                MapBuilder.RandomStartingCityForPlayer(player, battle);
            }

            return battle;
        }

        /// <summary>
        /// Constructs an auto battle with 2 AIs ready to go, mainly for testing
        /// note that this methods does not create an ai timer. you must do that after you create the battle and start the battle timer
        /// </summary>
        /// <returns></returns>
        public Battle QuickAiOnlyBattle()
        {
            var map = MapBuilder.GenerateTerrain(MapSize.Tiny, MapType.Continents, CityType.Normal, MapClimate.Normal, MapResources.Normal);

            var aiPlayer = new AiPlayerBattleContext(Guid.NewGuid().ToString(), "token", "Player1",0,KingdomTypeId.Orange);
            var aiPlayer2 = new AiPlayerBattleContext(Guid.NewGuid().ToString(), "token2", "Player2",1,KingdomTypeId.Purple);

            // The first AI is the first player. The two sides use fixed kingdoms and two different
            // AI implementations.
            var battle = new Battle(map, 30, new List<PlayerBattleContext>() { aiPlayer, aiPlayer2 }, aiPlayer.OwningPlayerId, 2, BattleType.BuildUp , null);
            var ai = new AiOne(battle, aiPlayer);
            aiPlayer.Ai = ai;
            battle.EventHandlers += ai.TurnCompleteSink;

            var ai2 = new AiTwo(battle, aiPlayer2);
            aiPlayer2.Ai = ai2;
            battle.EventHandlers += ai2.TurnCompleteSink;

            // Starting cities are placed after the AIs are subscribed, so the battle already has
            // its event handlers when the cities are set.
            MapBuilder.RandomStartingCityForPlayer(aiPlayer, battle);
            MapBuilder.RandomStartingCityForPlayer(aiPlayer2, battle);

            return battle;
        }

        public void RandomUnitGeneration(PlayerBattleContext player, string suppliedByCity)
        {
            RandomBuilder.Build(player, suppliedByCity);
        }
    }
}

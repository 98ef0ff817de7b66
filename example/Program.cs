using SelreNix.Core;
using SelreNix.Core.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace SelreNix.Example
{
    /// <summary>
    /// Does a host's part. With no argument it plays an AI-only battle offline; with a server URL
    /// (such as http://localhost:5000/api/messages) two bots play a short battle through it.
    /// </summary>
    public static class Program
    {
        private static TextWriter _output;

        public static void Main(string[] args)
        {
            // The engine traces its move searches to the console; the example keeps its own report
            // apart from that trace.
            _output = Console.Out;
            Console.SetOut(TextWriter.Null);

            if (args.Length == 0)
                PlayOfflineBattle();
            else
                PlayNetworkBattle(args[0]);
        }

        /// <summary>
        /// The factory leaves starting the first AI to its caller; after that each completed turn
        /// hands play to the next AI until the battle concludes.
        /// </summary>
        private static void PlayOfflineBattle()
        {
            var battle = new BattleBuilder(".").QuickAiOnlyBattle();
            string winner;
            while (!battle.IsBattleConcluded(out winner))
            {
                ((AiPlayerBattleContext)battle.GetPlayerContext(battle.CurrentPlayer)).Ai.PlayMoves(battle);
            }
            Report("Offline AI battle", battle);
        }

        /// <summary>
        /// Two clients register and log on; one bot creates a battle that challenges the other, and
        /// both play until their clients see the battle complete.
        /// </summary>
        private static void PlayNetworkBattle(string serverUrl)
        {
            var clients = new List<GameClient>();
            var bots = new List<FullyAutomatedPlayer>();
            var kingdoms = new[] { KingdomTypeId.Blue, KingdomTypeId.Red };
            for (int i = 0; i < 2; i++)
            {
                var client = new GameClient(serverUrl, 200);
                string playerId = "bot" + i + "-" + Guid.NewGuid().ToString("N") + "@example.com";
                client.RegisterPlayer(playerId, "password", "Bot " + i);
                client.Logon(playerId, "password");
                clients.Add(client);
                bots.Add(new FullyAutomatedPlayer(client, kingdoms[i], i + 1));
            }

            string challenged = clients[1].PlayerId;
            bots[0].CreateBattle(kingdoms[0], new Dictionary<string, string> { { challenged, challenged } }, 10);

            var polls = clients.Select(c => new Thread(c.Start)).ToList();
            var plays = bots.Select(b => new Thread(b.Play)).ToList();
            plays.Concat(polls).ToList().ForEach(t => t.Start());
            polls.ForEach(t => t.Join());
            bots.ForEach(b => b.Stop());
            plays.ForEach(t => t.Join());

            foreach (var client in clients)
            {
                Report("Battle as seen by " + client.PlayerInformation.DisplayName, client.CurrentBattles.Single());
            }
        }

        private static void Report(string title, Battle battle)
        {
            var winner = battle.GetPlayerContext(battle.BattleWinner);
            _output.WriteLine(title + ": turn " + battle.CurrentTurnNumber + ", winner " + (winner == null ? "none" : winner.OwningPlayerName));
            foreach (var player in battle.Players)
            {
                _output.WriteLine("  " + player.OwningPlayerName + ": cities " + player.Cities.Count
                    + ", units " + player.Units.Count(u => !u.IsDestroyed)
                    + ", treasure " + player.Treasure
                    + ", victory points " + player.VictoryPoints);
            }
        }
    }
}

using SelreNix.Core;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The engine's AIs and builders share static Random instances, which are not thread-safe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelreNix.Core.Tests
{
    /// <summary>
    /// Small hand-made battles: an all-grassland map, players p1 and p2 on teams of their own, and
    /// every hex discovered by both, so that each rule can be set up exactly.
    /// </summary>
    internal static class Scenario
    {
        public static Battle TwoPlayers(BattleType battleType = BattleType.Free)
        {
            var map = MapBuilder.BuildEmptyMap(10, 10);
            var p1 = new PlayerBattleContext("p1", "One", KingdomTypeId.Blue, "p1");
            var p2 = new PlayerBattleContext("p2", "Two", KingdomTypeId.Red, "p2");
            var battle = new Battle(map, 5, new List<PlayerBattleContext> { p1, p2 }, "p1", 2, battleType, null);
            foreach (var hex in map.AllHexes)
            {
                hex.DiscoverHex("p1", battle);
                hex.DiscoverHex("p2", battle);
            }
            return battle;
        }

        public static Unit Deploy(Battle battle, string playerId, UnitTypeId type, string hexId)
        {
            var unit = Unit.CreateUnit(type, battle.GetPlayerContext(playerId), string.Empty, false);
            battle.DeployUnit(unit, battle.Map.GetHex(hexId));
            return unit;
        }
    }

    /// <summary>
    /// The stand-in game server, started once for the client tests on a free localhost port.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly GameServer.GameServer _server;

        public StandInServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _server = new GameServer.GameServer("http://localhost:" + port + "/");
            _server.Start();
            Url = "http://localhost:" + port + "/api/messages";
        }

        public string Url { get; }

        public void Dispose()
        {
            _server.Stop();
        }
    }
}

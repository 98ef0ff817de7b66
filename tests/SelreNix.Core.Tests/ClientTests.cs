/*
 * Drives GameClient end to end against the GameServer that the StandInServer fixture starts once
 * for the whole class. The tests cover registration, logon, friends, challenges, battle creation
 * and turn replay, bot play and the message callback path. NewId gives every test fresh accounts,
 * so tests that share the one server do not collide on an id. Results are read from the
 * MacroEventHandlers and EventHandlers callbacks, collected into lists, or from properties the
 * client fills once a call returns, such as Friends, Challenges and AllPlayerBattles.
 */
using SelreNix.Core;
using SelreNix.Core.Client;
using SelreNix.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SelreNix.Core.Tests
{
    /// <summary>
    /// GameClient's jobs against the stand-in server. Each test registers players of its own.
    /// </summary>
    public class ClientTests : IClassFixture<StandInServer>
    {
        /// <summary>
        /// xUnit builds the class fixture once and hands the same instance to every test's
        /// constructor, so all tests talk to one server and one URL.
        /// </summary>
        private readonly StandInServer _server;

        public ClientTests(StandInServer server)
        {
            _server = server;
        }

        private static string NewId(string name)
        {
            // The name is lowercased and joined to a GUID in "N" format, which is 32 hex digits
            // with no hyphens, so "Ann" becomes "ann-" plus 32 hex digits plus "@example.com".
            // Each call is unique, so a test never trips the duplicate-registration failure
            // checked below by accident.
            return name.ToLowerInvariant() + "-" + Guid.NewGuid().ToString("N") + "@example.com";
        }

        private GameClient Player(string name)
        {
            var client = new GameClient(_server.Url, 100);
            var id = NewId(name);
            // Registering and then logging on leaves PlayerId and Cookie set on the returned
            // client, which the friend, challenge and battle calls take as arguments.
            client.RegisterPlayer(id, "password", name);
            client.Logon(id, "password");
            return client;
        }

        private static MapSettings SmallMap()
        {
            return new MapSettings { CityType = CityType.Normal, MapClimate = MapClimate.Normal, MapResources = MapResources.Normal, MapSize = MapSize.Small, MapType = MapType.Continents };
        }

        [Fact]
        public void AccountIsRegisteredOnceLoggedOnWithItsPasswordAndLoggedOff()
        {
            // The client is built here rather than through Player so that the subscriber below
            // records events from the very first registration.
            var client = new GameClient(_server.Url, 100);
            var events = new List<MacroEventArgs>();
            client.MacroEventHandlers += (sender, e) => events.Add(e);
            var id = NewId("Ann");

            client.RegisterPlayer(id, "password", "Ann");
            // The same id a second time is expected to fail, and the wrong password must leave
            // PlayerId null.
            client.RegisterPlayer(id, "password", "Ann again");
            client.Logon(id, "wrong");
            Assert.Null(client.PlayerId);
            client.Logon(id, "password");

            // The events must arrive in call order, one per call. This only holds if each call has
            // raised its event by the time it returns.
            Assert.Equal(new[] { (MacroEventType.RegistrationCompleted, true), (MacroEventType.RegistrationCompleted, false), (MacroEventType.LogonCompleted, false), (MacroEventType.LogonCompleted, true) },
                events.Select(e => (e.Type, e.Success)));
            Assert.Equal(id, client.PlayerId);
            Assert.False(string.IsNullOrEmpty(client.Cookie));
            Assert.Equal("Ann", client.PlayerInformation.DisplayName);
            Assert.True(client.PlayerInformation.Online);

            var friend = Player("Bob");
            // Bob adds Ann by her email id. The friend entry's Online flag follows Ann's logon
            // state, and Friends is refreshed only by calling GetFriends again.
            friend.AddFriend(friend.PlayerId, friend.Cookie, id);
            friend.GetFriends(friend.PlayerId);
            Assert.True(Assert.Single(friend.Friends).Online);
            client.Logoff(id, client.Cookie);
            friend.GetFriends(friend.PlayerId);
            Assert.False(Assert.Single(friend.Friends).Online);
        }

        [Fact]
        public void FriendIsAddedByEmailAndListed()
        {
            var ann = Player("Ann");
            var bob = Player("Bob");
            var added = new List<bool>();
            ann.MacroEventHandlers += (sender, e) => { if (e.Type == MacroEventType.AddFriendCompleted) added.Add(e.Success); };

            ann.AddFriend(ann.PlayerId, ann.Cookie, bob.PlayerId);
            // An id that was never registered gives a failed AddFriendCompleted rather than an
            // exception, and it adds no entry, as the single-friend check shows.
            ann.AddFriend(ann.PlayerId, ann.Cookie, NewId("Nobody"));
            ann.GetFriends(ann.PlayerId);

            Assert.Equal(new[] { true, false }, added);
            var friend = Assert.Single(ann.Friends);
            Assert.Equal(bob.PlayerId, friend.Id);
            Assert.Equal("Bob", friend.DisplayName);
        }

        [Fact]
        public void ChallengesAreListedAndAcceptedIntoABattleOrDeclined()
        {
            var ann = Player("Ann");
            var bob = Player("Bob");
            var completed = new List<MacroEventType>();
            // Only successful events are kept, so the list shows which calls the server accepted.
            ann.MacroEventHandlers += (sender, e) => { if (e.Success) completed.Add(e.Type); };

            // The named challenge lists Bob among ChallengedPlayers. The anonymous one lists no
            // one and is found below by Count == 0.
            ann.RegisterNamedChallenge(ann.PlayerId, bob.PlayerId);
            ann.RegisterAnonChallenge(ann.PlayerId, ann.Cookie);
            Assert.Equal(new[] { MacroEventType.RegisterNamedChallengeCompleted, MacroEventType.RegisterAnonChallengeCompleted }, completed);

            // Bob has no subscriber, and still reads the list he asked for.
            bob.GetChallengesList(bob.PlayerId);
            // The filter is by challenger because the shared server may list challenges that other
            // tests left behind.
            var mine = bob.Challenges.Where(c => c.ChallengerId == ann.PlayerId).ToList();
            var named = Assert.Single(mine, c => c.ChallengedPlayers.Contains(bob.PlayerId));
            var anonymous = Assert.Single(mine, c => c.ChallengedPlayers.Count == 0);

            bob.RespondToChallenge(named.Id, true);
            bob.RespondToChallenge(anonymous.Id, false);

            bob.GetChallengesList(bob.PlayerId);
            // After Bob's answers, only the accepted challenge from Ann remains. Its BattleId
            // points at the battle the acceptance created.
            var accepted = Assert.Single(bob.Challenges, c => c.ChallengerId == ann.PlayerId);
            Assert.Equal(named.Id, accepted.Id);
            bob.GetBattleList(bob.PlayerId);
            // Ann is the only player seated so far, and NextChallenger names Bob, so the battle is
            // waiting for him to join.
            var battle = Assert.Single(bob.AllPlayerBattles);
            Assert.Equal(accepted.BattleId, battle.Id);
            Assert.Equal(BattleType.Challenge1vs1, battle.BattleType);
            Assert.Equal(ann.PlayerId, Assert.Single(battle.Players).OwningPlayerId);
            Assert.Equal(bob.PlayerId, battle.NextChallenger());

            // The declined challenge is gone, so answering it again fails.
            var responses = new List<bool>();
            // The subscriber is added only now, so the two earlier responses are not recorded.
            bob.MacroEventHandlers += (sender, e) => { if (e.Type == MacroEventType.RespondToChallengeCompleted) responses.Add(e.Success); };
            bob.RespondToChallenge(anonymous.Id, true);
            Assert.Equal(new[] { false }, responses);
        }

        [Fact]
        public void BattleIsCreatedJoinedAndATurnIsReplayedOnTheOtherCopy()
        {
            var ann = Player("Ann");
            var bob = Player("Bob");
            var bobEvents = new List<GameEventType>();
            bob.EventHandlers += (sender, e) => bobEvents.Add(e.Type);

            ann.CreateBattle(ann.PlayerId, 10, 2, BattleType.Free, KingdomTypeId.Blue, new Dictionary<string, string> { { bob.PlayerId, bob.PlayerId } }, SmallMap());
            var battleId = Assert.Single(ann.CreatedGameIds);
            // The id appears in CreatedGameIds at once, but no local Battle copy exists until
            // GetBattleState fetches one.
            Assert.Null(ann.GetBattle(battleId));

            bob.GetBattleList(bob.PlayerId);
            Assert.Equal(bob.PlayerId, Assert.Single(bob.AllPlayerBattles).NextChallenger());
            bob.JoinBattle(battleId, KingdomTypeId.Red);
            // Bob's join fills the second seat and starts the battle. Ann then fetches the state
            // to get her own copy.
            ann.GetBattleState(battleId, ann.PlayerId);

            // Bob sees BattleJoined before BattleCreated, then BattleStarted, and the assertion
            // fixes that order.
            Assert.Equal(new[] { GameEventType.BattleJoined, GameEventType.BattleCreated, GameEventType.BattleStarted }, bobEvents);
            var annBattle = ann.GetBattle(battleId);
            var bobBattle = bob.GetBattle(battleId);
            Assert.True(annBattle.Started);
            Assert.All(annBattle.Players, p => Assert.Single(p.Cities));
            Assert.Equal(ann.PlayerId, annBattle.CurrentPlayer);

            var annOwn = annBattle.GetPlayerContext(ann.PlayerId);
            // Ann plays on her local copy. She buys a technology and moves her first unit if any
            // move is valid. TurnComplete then sends the turn, and Bob's GetBattleState replays it
            // on his copy.
            annBattle.BuyTechnology(TechnologyTypeId.HorseRiding, ann.PlayerId);
            var target = annBattle.GetValidUnitMoves(annOwn.Units[0]).FirstOrDefault();
            if (target != null)
                annBattle.DoMove(annOwn.Units[0], target);
            annBattle.TurnComplete();
            bob.GetBattleState(battleId, bob.PlayerId);

            var annSeenByBob = bobBattle.GetPlayerContext(ann.PlayerId);
            // On Bob's copy the turn is now 2 and Bob is to play, and Ann's unit location,
            // technologies and treasure match her own copy.
            Assert.Equal(2, bobBattle.CurrentTurnNumber);
            Assert.Equal(bob.PlayerId, bobBattle.CurrentPlayer);
            Assert.Equal(annOwn.Units[0].Location, annSeenByBob.Units[0].Location);
            Assert.Equal(annOwn.Technologies, annSeenByBob.Technologies);
            Assert.Equal(annOwn.Treasure, annSeenByBob.Treasure);

            // A turn without a move still reaches the server and the other copy.
            bobBattle.TurnComplete();
            ann.GetBattleState(battleId, ann.PlayerId);
            // Bob's empty turn still advances Ann's copy to turn 3 and hands play back to her.
            Assert.Equal(3, annBattle.CurrentTurnNumber);
            Assert.Equal(ann.PlayerId, annBattle.CurrentPlayer);
        }

        [Fact]
        public void TwoBotsPlayABattleToTheSameEnd()
        {
            var ann = Player("Ann");
            var bob = Player("Bob");
            var bots = new[] { new FullyAutomatedPlayer(ann, KingdomTypeId.Blue, 1), new FullyAutomatedPlayer(bob, KingdomTypeId.Red, 2) };
            bots[0].CreateBattle(KingdomTypeId.Blue, new Dictionary<string, string> { { bob.PlayerId, bob.PlayerId } }, 4);

            // Each client's Start and each bot's Play runs on its own thread. The threads are
            // marked background so that one that hangs does not keep the test process alive.
            var polls = new[] { ann, bob }.Select(c => new Thread(c.Start) { IsBackground = true }).ToList();
            var plays = bots.Select(b => new Thread(b.Play) { IsBackground = true }).ToList();
            plays.Concat(polls).ToList().ForEach(t => t.Start());
            // The client threads must end by themselves within three minutes. Only after that are
            // the bots stopped, and their threads get thirty seconds to exit.
            Assert.All(polls, t => Assert.True(t.Join(TimeSpan.FromMinutes(3))));
            foreach (var bot in bots)
                bot.Stop();
            Assert.All(plays, t => Assert.True(t.Join(TimeSpan.FromSeconds(30))));

            var annBattle = Assert.Single(ann.CurrentBattles);
            var bobBattle = Assert.Single(bob.CurrentBattles);
            Assert.Equal(5, annBattle.CurrentTurnNumber);
            Assert.Equal(5, bobBattle.CurrentTurnNumber);
            // Both copies must name the same, non-empty winner, so the two bots reached one result
            // independently.
            Assert.False(string.IsNullOrEmpty(annBattle.BattleWinner));
            Assert.Equal(annBattle.BattleWinner, bobBattle.BattleWinner);
        }

        [Fact]
        public void BotWaitingForABattleStopsOnStop()
        {
            var ann = Player("Ann");
            var polled = new ManualResetEventSlim();
            // The event is set on the first battle-list poll, which proves the bot's loop is
            // running before Stop is called.
            ann.MacroEventHandlers += (sender, e) => { if (e.Type == MacroEventType.GetBattleListCompleted) polled.Set(); };
            var bot = new FullyAutomatedPlayer(ann, KingdomTypeId.Blue, 1);
            var play = new Thread(bot.Play) { IsBackground = true };
            play.Start();
            Assert.True(polled.Wait(TimeSpan.FromSeconds(10)));

            bot.Stop();

            Assert.True(play.Join(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void MessageSentThroughTheCallbackPathReachesTheClient()
        {
            // The client is registered but not logged on. Logon goes out through MessageClient
            // instead, and the reply reaches the client later, so SpinUntil polls for up to ten
            // seconds.
            var client = new GameClient(_server.Url, 100);
            var id = NewId("Ann");
            client.RegisterPlayer(id, "password", "Ann");
            var messages = new MessageClient(client, _server.Url);

            messages.SendMessage(MessageCode.Logon, SerializationUtils.Deflate(new LogonPlayer { PlayerId = id, Password = "password" }));

            Assert.True(SpinWait.SpinUntil(() => client.PlayerId != null, TimeSpan.FromSeconds(10)));
            Assert.Equal(id, client.PlayerId);

            // With no server on the port, the failure is logged and the process goes on.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            // Binding to port 0 makes the OS pick a free port. Stopping the listener releases it,
            // so nothing listens at closedPort when the message is sent.
            probe.Start();
            int closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var failures = new List<string>();
            // Only log messages naming that port are kept. The lock is needed because the logger
            // may run on a thread other than the test's.
            Log.AddLogger(msg => { lock (failures) { if (msg.Contains(closedPort.ToString())) failures.Add(msg); } });
            new MessageClient(client, "http://localhost:" + closedPort + "/api/messages").SendMessage(MessageCode.PING);
            // The test passes once the failure has been logged, with no exception escaping
            // SendMessage.
            Assert.True(SpinWait.SpinUntil(() => { lock (failures) { return failures.Count > 0; } }, TimeSpan.FromSeconds(10)));
        }
    }
}

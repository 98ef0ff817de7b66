// Stand-in for the game's server, so that GameClient and FullyAutomatedPlayer can run. It keeps
// everything in memory only: no persistence, and no real sign-in (passwords are compared as
// given, cookies are fresh GUIDs that nothing checks). Battles run on the library's own classes.
using SelreNix.Core;
using SelreNix.Core.Client;
using SelreNix.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace SelreNix.GameServer
{
    /// <summary>
    /// Answers GameClient's requests over HTTP. Each request is a POST whose body is the numeric
    /// MessageCode, a newline and the JSON payload; each reply is the same, with the JSON on one
    /// line and a closing newline. Requests are handled one at a time.
    /// </summary>
    public class GameServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly BattleBuilder _battleBuilder = new BattleBuilder(".");
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly List<Challenge> _challenges = new List<Challenge>();
        private readonly Dictionary<string, Battle> _battles = new Dictionary<string, Battle>();
        private readonly HashSet<string> _recordedBattles = new HashSet<string>();

        /// <summary>
        /// The prefix is an HttpListener prefix on loopback, such as http://localhost:5000/.
        /// </summary>
        public GameServer(string prefix)
        {
            if (!new Uri(prefix).IsLoopback) throw new ArgumentException("The stand-in listens on loopback only: " + prefix);
            _listener.Prefixes.Add(prefix);
        }

        /// <summary>
        /// Starts listening and serves requests on a background thread until Stop.
        /// </summary>
        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string request;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    request = reader.ReadToEnd();
                }

                string reply;
                try
                {
                    int split = request.IndexOf('\n');
                    var code = (MessageCode)int.Parse(split < 0 ? request : request.Substring(0, split));
                    reply = Handle(code, split < 0 ? string.Empty : request.Substring(split + 1));
                }
                catch (Exception ex)
                {
                    Log.LogInfo("Stand-in server error: " + ex.Message, LogLevel.Warning);
                    reply = Reply(MessageCode.ERROR, null);
                }

                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string Reply(MessageCode code, object payload)
        {
            return ((int)code).ToString() + "\n" + (payload == null ? string.Empty : SerializationUtils.Deflate(payload)) + "\n";
        }

        private string Handle(MessageCode code, string body)
        {
            switch (code)
            {
                case MessageCode.PING:
                    return Reply(MessageCode.PONG, null);
                case MessageCode.RegisterPlayer:
                    return Reply(MessageCode.RegisterPlayerResult, RegisterPlayer(SerializationUtils.Inflate<RegisterPlayer>(body)));
                case MessageCode.Logon:
                    return Reply(MessageCode.LogonResult, Logon(SerializationUtils.Inflate<LogonPlayer>(body)));
                case MessageCode.Logoff:
                    return Reply(MessageCode.LogonOffResult, Logoff(SerializationUtils.Inflate<LogoffPlayer>(body)));
                case MessageCode.AddFriend:
                    return Reply(MessageCode.AddFriendResult, AddFriend(SerializationUtils.Inflate<AddFriend>(body)));
                case MessageCode.GetFriends:
                    return Reply(MessageCode.GetFriendsResult, GetFriends(SerializationUtils.Inflate<GetFriends>(body)));
                case MessageCode.RegisterNamedChallenge:
                    var named = SerializationUtils.Inflate<RegisterNamedChallenge>(body);
                    AddChallenge(named.PlayerId, new List<string> { named.OtherPlayer });
                    return Reply(MessageCode.RegisterNamedChallengeResult, new RegisterNamedChallengeResult { Success = true });
                case MessageCode.RegisterAnonChallenge:
                    AddChallenge(SerializationUtils.Inflate<RegisterAnonChallenge>(body).PlayerId, new List<string>());
                    return Reply(MessageCode.RegisterAnonChallengeResult, new RegisterAnonChallengeResult { Success = true });
                case MessageCode.ListChallenges:
                    var playerId = SerializationUtils.Inflate<GetChallengeList>(body).PlayerId;
                    var challenges = _challenges.Where(c => c.ChallengerId == playerId || c.ChallengedPlayers.Count == 0 || c.ChallengedPlayers.Contains(playerId)).ToList();
                    return Reply(MessageCode.ListChallengesResult, new GetChallengeListResult { Challenges = challenges });
                case MessageCode.RespondToChallenge:
                    return Reply(MessageCode.RespondToChallengeResult, RespondToChallenge(SerializationUtils.Inflate<RespondToChallenge>(body)));
                case MessageCode.CreateBattle:
                    return Reply(MessageCode.BattleCreated, CreateBattle(SerializationUtils.Inflate<CreateBattle>(body)));
                case MessageCode.JoinBattle:
                    return JoinBattle(SerializationUtils.Inflate<JoinGame>(body));
                case MessageCode.GetBattleState:
                    Battle battle;
                    if (!_battles.TryGetValue(SerializationUtils.Inflate<GetGameState>(body).BattleId, out battle))
                        return Reply(MessageCode.BattleDoesNotExist, null);
                    return Reply(MessageCode.BattleState, battle);
                case MessageCode.ListBattles:
                    var listerId = SerializationUtils.Inflate<GetBattleList>(body).PlayerId;
                    var battles = _battles.Values.Where(b => b.GetPlayerContext(listerId) != null || b.ChallengedPlayers.ContainsKey(listerId)).ToList();
                    return Reply(MessageCode.ListBattlesResult, new GetBattleListResult { Battles = battles });
                case MessageCode.DoMoves:
                    return DoMoves(SerializationUtils.Inflate<PlayerMoves>(body));
                default:
                    return Reply(MessageCode.ERROR, null);
            }
        }

        private PlayerRegistrationResult RegisterPlayer(RegisterPlayer request)
        {
            if (string.IsNullOrEmpty(request.PlayerId) || _accounts.ContainsKey(request.PlayerId))
                return new PlayerRegistrationResult { Success = false };

            var account = new Account { Password = request.Password, DisplayName = request.DisplayName, Cookie = Guid.NewGuid().ToString() };
            _accounts.Add(request.PlayerId, account);
            return new PlayerRegistrationResult { Success = true, Cookie = account.Cookie };
        }

        private PlayerLogonResult Logon(LogonPlayer request)
        {
            Account account;
            if (!_accounts.TryGetValue(request.PlayerId, out account) || account.Password != request.Password)
                return new PlayerLogonResult { Success = false };

            account.Online = true;
            account.Cookie = Guid.NewGuid().ToString();
            return new PlayerLogonResult { Success = true, Cookie = account.Cookie, PlayerId = request.PlayerId, PlayerInfo = Info(request.PlayerId) };
        }

        private PlayerLogoffResult Logoff(LogoffPlayer request)
        {
            Account account;
            if (!_accounts.TryGetValue(request.PlayerId, out account))
                return new PlayerLogoffResult { Success = false };

            account.Online = false;
            return new PlayerLogoffResult { Success = true };
        }

        /// <summary>
        /// Player ids are email addresses, so the friend is looked up by FriendEmail.
        /// </summary>
        private AddFriendResult AddFriend(AddFriend request)
        {
            Account account;
            if (!_accounts.TryGetValue(request.PlayerId, out account) || !_accounts.ContainsKey(request.FriendEmail))
                return new AddFriendResult { FriendEmail = request.FriendEmail, Success = false };

            if (!account.Friends.Contains(request.FriendEmail))
                account.Friends.Add(request.FriendEmail);
            return new AddFriendResult { FriendEmail = request.FriendEmail, Success = true };
        }

        private GetFriendsResult GetFriends(GetFriends request)
        {
            Account account;
            if (!_accounts.TryGetValue(request.PlayerId, out account))
                return new GetFriendsResult { Success = false };

            return new GetFriendsResult { Success = true, Friends = account.Friends.Select(Info).ToList() };
        }

        private void AddChallenge(string challengerId, List<string> challengedPlayers)
        {
            var now = DateTime.UtcNow;
            _challenges.Add(new Challenge
            {
                Id = Guid.NewGuid().ToString(),
                Created = now,
                Expires = now.AddDays(1),
                ChallengerId = challengerId,
                ChallengedPlayers = challengedPlayers
            });
        }

        /// <summary>
        /// Accepting creates the challenger's 1vs1 battle with the challenged players; declining
        /// drops the challenge.
        /// </summary>
        private RespondToChallengeResult RespondToChallenge(RespondToChallenge request)
        {
            var challenge = _challenges.FirstOrDefault(c => c.Id == request.ChallengeId);
            if (challenge == null)
                return new RespondToChallengeResult { Success = false };

            if (request.Accepted)
            {
                var created = CreateBattle(new CreateBattle
                {
                    PlayerId = challenge.ChallengerId,
                    Turns = 30,
                    NumberOfPlayers = 2,
                    BattleType = BattleType.Challenge1vs1,
                    KingdomTypeId = MapBuilder.GetRandomKingdom(new List<PlayerBattleContext>()),
                    ChallengedPlayers = challenge.ChallengedPlayers.ToDictionary(p => p, p => p),
                    MapSettings = new MapSettings { CityType = CityType.Normal, MapClimate = MapClimate.Normal, MapResources = MapResources.Normal, MapSize = MapSize.Small, MapType = MapType.Continents }
                });
                challenge.BattleId = created.BattleId;
            }
            else
            {
                _challenges.Remove(challenge);
            }
            return new RespondToChallengeResult { Success = true };
        }

        /// <summary>
        /// The creator joins its own ChallengedPlayers, with its id as team, and gets the host's
        /// place and starting city from BattleBuilder.NetworkBattle.
        /// </summary>
        private BattleCreated CreateBattle(CreateBattle request)
        {
            var settings = request.MapSettings;
            var map = MapBuilder.GenerateTerrain(settings.MapSize, settings.MapType, settings.CityType, settings.MapClimate, settings.MapResources);
            var challengedPlayers = request.ChallengedPlayers ?? new Dictionary<string, string>();
            if (!challengedPlayers.ContainsKey(request.PlayerId))
                challengedPlayers.Add(request.PlayerId, request.PlayerId);

            var battle = _battleBuilder.NetworkBattle(map, request.Turns, request.PlayerId, _accounts[request.PlayerId].DisplayName, Guid.NewGuid().ToString(),
                request.KingdomTypeId, request.BattleType, request.NumberOfPlayers, challengedPlayers);
            _battles.Add(battle.Id, battle);
            return new BattleCreated { PlayerId = request.PlayerId, BattleId = battle.Id };
        }

        /// <summary>
        /// Seats the joiner with a starting city; the battle starts once every seat and every
        /// challenged player is filled.
        /// </summary>
        private string JoinBattle(JoinGame request)
        {
            Battle battle;
            if (!_battles.TryGetValue(request.BattleId, out battle))
                return Reply(MessageCode.BattleDoesNotExist, null);
            if (battle.Started)
                return Reply(MessageCode.BattleIsFull, null);

            if (!battle.ChallengedPlayers.ContainsKey(request.PlayerId))
                battle.ChallengedPlayers.Add(request.PlayerId, request.PlayerId);
            var player = new PlayerBattleContext(request.PlayerId, _accounts[request.PlayerId].DisplayName, request.KingdomTypeId, battle.ChallengedPlayers[request.PlayerId]);
            battle.Players.Add(player);
            MapBuilder.RandomStartingCityForPlayer(player, battle);
            battle.Started = battle.Players.Count >= battle.TotalPlayers && battle.NextChallenger() == string.Empty;
            return Reply(MessageCode.JoinedBattle, new JoinedBattle { BattleId = battle.Id });
        }

        /// <summary>
        /// Applies the current player's moves and completes the turn; a finished battle counts in
        /// its players' records once.
        /// </summary>
        private string DoMoves(PlayerMoves request)
        {
            Battle battle;
            if (!_battles.TryGetValue(request.BattleId, out battle) || battle.CurrentPlayer != request.PlayerId)
                return Reply(MessageCode.ERROR, null);

            foreach (var move in request.Moves)
            {
                battle.DoMove(move);
            }
            battle.TurnComplete();

            if (!string.IsNullOrEmpty(battle.BattleWinner) && _recordedBattles.Add(battle.Id))
            {
                foreach (var player in battle.Players.Where(p => _accounts.ContainsKey(p.OwningPlayerId)))
                {
                    var account = _accounts[player.OwningPlayerId];
                    account.Played++;
                    if (player.OwningPlayerId == battle.BattleWinner) account.Wins++;
                    else account.Losses++;
                }
            }
            return Reply(MessageCode.MovesCompleted, new MovesCompleted { BattleId = battle.Id, PlayerId = request.PlayerId });
        }

        private PlayerInfo Info(string playerId)
        {
            var account = _accounts[playerId];
            return new PlayerInfo { Id = playerId, DisplayName = account.DisplayName, Online = account.Online, Played = account.Played, Wins = account.Wins, Losses = account.Losses };
        }

        private class Account
        {
            public string Password;
            public string DisplayName;
            public string Cookie;
            public bool Online;
            public int Played;
            public int Wins;
            public int Losses;
            public List<string> Friends = new List<string>();
        }
    }
}

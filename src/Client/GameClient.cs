/*
 * Keeps a player's local copies of server battles in step with the server and feeds the player's
 * own moves back to it. The polling loop in Start asks for the state of each known battle, and
 * each reply arrives through BattleState. BattleState records the snapshot, adopts the first
 * started snapshot as the local battle and subscribes to its events, then replays opponent turns
 * into that copy once the server has moved on to this player's turn. ProcessBattleEvent queues
 * this player's networked moves per battle and sends the queue when the player's turn completes.
 * Logon must succeed first, since it sets the player ID that every battle check compares against.
 */
using SelreNix.Core;
using SelreNix.Core.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace SelreNix.Core.Client
{
    public class GameClient : GameClientBase
    {
        /// <summary>
        /// Local battles the client plays on. Each is the first started server snapshot received
        /// for its ID, and BattleState guards the list by locking the list itself.
        /// </summary>
        private readonly List<Battle> _currentBattles;
        /// <summary>
        /// IDs that Start polls. A BattleState reply adds its ID the first time, so any battle the
        /// server reports state for keeps being polled.
        /// </summary>
        private readonly List<String> _currentBattleIds;
        private List<Battle> _allPlayerBattles;
        private object _stateProcessLock = new object();
        private int _checkInterval;
        /// <summary>
        /// Set by the first BattleCompleted event of any local battle, which ends the Start loop
        /// for every battle.
        /// </summary>
        private bool _gameFinished = false;
        private string _playerId;
        private string _cookie;

        /// <summary>
        /// IDs from BattleCreated replies, in arrival order; nothing here removes them.
        /// </summary>
        public List<string> CreatedGameIds { get; set; }

        /// <summary>
        /// Per battle, this player's moves played locally but not yet sent. An entry is created
        /// only when BattleState adopts the battle, and ProcessBattleEvent sends and clears it at
        /// each of this player's turn ends.
        /// </summary>
        private readonly Dictionary<string, List<Move>> _lastPlayedMoves;

        private List<PlayerInfo> _friends;
        private List<Challenge> _challenges;

        /// <summary>
        /// Latest snapshot from the server per battle ID, replaced on each BattleState reply, which
        /// writes it under a lock on the dictionary itself.
        /// </summary>
        public Dictionary<string, Battle> CurrentServerBattleState;

        private PlayerInfo _playerInfo;

        public event MacroEventHandler MacroEventHandlers;
        public event GameEventHandler EventHandlers;

        /// <summary>
        /// The check interval is the pause in milliseconds between polling rounds in Start.
        /// </summary>
        public GameClient(string serverUrl = "http://localhost:5000/api/messages", int checkInterval = 1000) : base(serverUrl)
        {
            _currentBattles = new List<Battle>();
            _currentBattleIds = new List<string>();
            _challenges = new List<Challenge>();
            _allPlayerBattles = new List<Battle>();
            CreatedGameIds = new List<string>();
            CurrentServerBattleState = new Dictionary<string, Battle>();
            _lastPlayedMoves = new Dictionary<string, List<Move>>();
            _checkInterval = checkInterval;
            _friends = new List<PlayerInfo>();

        }

        #region public methods
        /// <summary>
        /// Null until a successful logon reply sets it; JoinBattle, the Start loop and every battle
        /// check use it.
        /// </summary>
        public string PlayerId
        {
            get
            {
                return _playerId;
            }
        }

        public List<PlayerInfo> Friends
        {
            get
            {
                return _friends;
            }
        } 

        public string Cookie
        {
            get
            {
                return _cookie;
            }
        }

        public PlayerInfo PlayerInformation
        {
            get
            {
                return _playerInfo;
            }
        }


        /// <summary>
        /// Joins as the logged-on player; before a successful logon the player ID sent is null.
        /// </summary>
        public void JoinBattle(string battleId, KingdomTypeId kingdom)
        {
            Log.LogInfo("Join Battle player " + _playerId + " battle " + battleId);
            JoinBattle(battleId, _playerId, kingdom);
        }

        /// <summary>
        /// Linear search of the local battles; returns null for an ID whose battle has not yet been
        /// adopted.
        /// </summary>
        public Battle GetBattle(string battleId)
        {
            return _currentBattles.FirstOrDefault(b => b.Id == battleId);
        }

        public List<Battle> CurrentBattles
        {
            get
            {
                return _currentBattles;
            }
        }

        public List<Challenge> Challenges
        {
            get
            {
                return _challenges;
            }
        }

        public List<Battle> AllPlayerBattles
        {
            get
            {
                return _allPlayerBattles;
            }
        }

        /// <summary>
        /// Blocks the calling thread. Each round requests state for every known battle, then sleeps
        /// for the interval, until a battle completes. With no battle IDs yet, a round only sleeps.
        /// </summary>
        public void Start()
        {
            Log.LogInfo("Client started for " + _playerId);
            while (!_gameFinished)
            {
                // A BattleState callback on another thread can add to _currentBattleIds, so this
                // round polls a copy taken under the list's lock.
                List<string> battleIds;
                lock (_currentBattleIds)
                {
                    battleIds = _currentBattleIds.ToList();
                }
                foreach (var battleID in battleIds)
                {
                    Log.LogInfo("Get Battle State " + _playerId);
                    GetBattleState(battleID, _playerId);
                }
                Thread.Sleep(_checkInterval);
            }
        }

        #endregion

        #region client hooks


        /// <summary>
        /// Records the new ID and asks for its state with the creating player's ID from the reply,
        /// which registers the battle for polling once BattleState runs.
        /// </summary>
        public override void BattleCreated(SelreNix.Core.Models.BattleCreated eventData)
        {
            Log.LogInfo("Battle created callback for " + _playerId + " battle " + eventData.BattleId);
            CreatedGameIds.Add(eventData.BattleId);
            GetBattleState(eventData.BattleId, eventData.PlayerId);
        }

        /// <summary>
        /// Announces the join before asking for the state, so subscribers see BattleJoined ahead of
        /// any BattleCreated or BattleStarted raised from the state reply.
        /// </summary>
        public override void JoinedBattle(SelreNix.Core.Models.JoinedBattle joinedBattle)
        {
            Log.LogInfo("Joined battle callback for " + _playerId + " battle " + joinedBattle.BattleId);
            RaiseBattleJoined(joinedBattle.BattleId);
            GetBattleState(joinedBattle.BattleId, _playerId);
        }

        public override void MovesCompleted(SelreNix.Core.Models.MovesCompleted movesCompleted)
        {
        }

        /// <summary>
        /// Works on each snapshot in three steps: register its ID for polling, store it as the
        /// latest server state, then either adopt it as the local battle or catch the local battle
        /// up. Any exception is logged and swallowed.
        /// </summary>
        public override void BattleState(Battle serverBattle)
        {
            try
            {
                lock (_currentBattleIds)
                {
                    if (!_currentBattleIds.Contains(serverBattle.Id))
                    {
                        _currentBattleIds.Add(serverBattle.Id);
                        RaiseBattleCreated(serverBattle);
                    }
                }

                // Keeps only the newest snapshot; an earlier one for the same ID is overwritten.
                lock (CurrentServerBattleState)
                {
                    if (!CurrentServerBattleState.ContainsKey(serverBattle.Id))
                        CurrentServerBattleState.Add (serverBattle.Id, serverBattle);
                    else
                        CurrentServerBattleState[serverBattle.Id] = serverBattle;
                }

                // The server object itself becomes the local battle the first time a started
                // snapshot arrives. Nothing is replayed on that call because the copy already
                // holds the server's state. A snapshot of an unstarted battle is stored above but
                // not adopted, so a later started one is.
                Battle currentBattle = null;
                    lock (_currentBattles)
                    {
                        currentBattle = GetBattle(serverBattle.Id);
                        if (currentBattle == null && serverBattle.Started)
                        {
                            Log.LogInfo("Created local version of battle " + serverBattle.Id);
                            Log.LogInfo("Created local version of battle " + serverBattle.Id);
                            serverBattle.EventHandlers += ProcessBattleEvent;
                            _currentBattles.Add(serverBattle);
                            _lastPlayedMoves.Add(serverBattle.Id, new List<Move>());
                            RaiseBattleStarted(serverBattle);
                            return;
                        }
                    }

            lock (_stateProcessLock)
            {
                    // Replays only when it is this player's turn on the server and the server is
                    // at least one turn ahead of the local copy.
                    if (currentBattle != null && serverBattle.CurrentPlayer == PlayerId
                        && serverBattle.CurrentTurnNumber - currentBattle.CurrentTurnNumber > 0)
                    {
                        try
                        {
                            Log.LogInfo("Play other player moves. Turn " + serverBattle.CurrentTurnNumber.ToString());
                            var numberOfTurnsToPlay = serverBattle.CurrentTurnNumber - currentBattle.CurrentTurnNumber;
                            // so server history will contain the same as the client one in the vast majority of cases. There are edge cases where this may not be true.
                            // e.g. the current client being left behind for whatever reason, or the playing completing their turn, but the opponent playing a significant distance so the one playing gets confused
                            //We prevent the current turn being replayed as it will likely result in a transition in a different direction to the server.
                            for (int i = numberOfTurnsToPlay + 1; i > 1; i--)
                            {
                                // The loop applies numberOfTurnsToPlay history entries and skips
                                // the last one. For local turn 3, server turn 5 and seven history
                                // entries, i runs 3 then 2, replaying indexes 4 and 5 and leaving
                                // index 6 alone.
                                List<Move> moves = serverBattle.MoveHistory[serverBattle.MoveHistory.Count - i];
                                foreach (Move move in moves)
                                {
                                    currentBattle.DoMove(move);

                                }

                                Log.LogInfo("Local Client: " + PlayerId + " Completed turn nr " + serverBattle.CurrentTurnNumber.ToString());
                                // Ends each replayed turn on the local battle before the next
                                // entry's moves are applied.
                                currentBattle.TurnComplete();
                            }
                        }
                        catch (Exception ex) { Log.LogInfo("Move Exception " + ex.Message); }
                    }
                }
            }
                catch (Exception ex) { Log.LogInfo("Exception " + ex.Message); }
        }



        


        /// <summary>
        /// Fires when a battle ID is first seen in a state reply, whether or not the battle has
        /// started; the event data carries only the ID.
        /// </summary>
        public void RaiseBattleCreated(Battle battle)
        {
            EventHandlers?.Invoke(this, new GameEventArgs() { Type = GameEventType.BattleCreated, BattleCreatedData = new SelreNix.Core.Models.BattleCreated() { BattleId = battle.Id } });
        }

        /// <summary>
        /// Fires once per battle, when BattleState adopts its first started snapshot as the local
        /// copy.
        /// </summary>
        public void RaiseBattleStarted(Battle battle)
        {
            EventHandlers?.Invoke(this, new GameEventArgs() { Type = GameEventType.BattleStarted, BattleCreatedData = new SelreNix.Core.Models.BattleCreated() { BattleId = battle.Id } });
        }

        public void RaiseBattleJoined(string battleID)
        {
            EventHandlers?.Invoke(this, new GameEventArgs() { Type = GameEventType.BattleJoined, JoinedBattleData = new SelreNix.Core.Models.JoinedBattle() { BattleId = battleID } });
        }

        /// <summary>
        /// Handles events from every adopted battle. A networked Move made while this player is the
        /// battle's current player is queued, and handling stops there. A Move marked
        /// DoNotSendOverNetwork, or one made during another player's turn, is not queued.
        /// </summary>
        private void ProcessBattleEvent(object sender, BattleEventArgs args)
        {
            try
            {
                if (args.Type == BattleEventType.BattleCompleted)
                {
                    _gameFinished = true;
                }

                // _lastPlayedMoves has an entry only for adopted battles; a missing key throws and
                // lands in the catch below.
                if (args.Battle.CurrentPlayer == _playerId)
                {
                    var playedMoves = _lastPlayedMoves[args.Battle.Id];

                    if (args.Type == BattleEventType.Move && !args.Move.DoNotSendOverNetwork)
                    {
                        playedMoves.Add(args.Move);
                        return;
                    }
                }

                // Only the player whose turn ended sends, and it sends even an empty queue, so the
                // server completes every turn of this player's.
                if (args.Type == BattleEventType.TurnCompleted && args.PlayerContext.OwningPlayerId == _playerId)
                {
                    var moves = _lastPlayedMoves[args.Battle.Id];
                    // DoMoves serialises the list before sending, and the list is cleared only
                    // after it returns. If its JSON check throws, the catch below skips the clear
                    // and the moves stay queued for the next turn end.
                    DoMoves(args.Battle.Id, _playerId, moves);
                    moves.Clear();
                }

            }
            catch (Exception ex)
            {
                Log.LogInfo("Exception " + ex.Message);
            }
        }


        public override void Pong()
        {
        }

        public override void RegistrationResult(PlayerRegistrationResult result)
        {
            if (MacroEventHandlers != null)
                MacroEventHandlers(this, new MacroEventArgs { Type = MacroEventType.RegistrationCompleted, Success = result.Success });
        }

        /// <summary>
        /// Stores the cookie, player ID and profile only on success. A failed reply leaves any
        /// earlier values in place and still raises LogonCompleted with Success false.
        /// </summary>
        public override void LogonResult(PlayerLogonResult result)
        {
            if (result.Success)
            {
                _cookie = result.Cookie;
                _playerId = result.PlayerId;
                _playerInfo = result.PlayerInfo;
            }

            if (MacroEventHandlers != null)
                    MacroEventHandlers(this, new MacroEventArgs { Type = MacroEventType.LogonCompleted, Success = result.Success });
        }

        /// <summary>
        /// A null friend list leaves the previous list in place; otherwise a new list of copies of
        /// the reply's entries replaces it. The event is raised in both cases.
        /// </summary>
        public override void GetFriendsResult(SelreNix.Core.Models.GetFriendsResult result)
        {
            Debug.WriteLine("Entering GetFriendsResult");

            if (result.Friends != null)
            {
                _friends = new List<PlayerInfo>();
                foreach (var f in result.Friends)
                {
                    _friends.Add(new PlayerInfo { DisplayName = f.DisplayName, Id = f.Id, Losses = f.Losses, Online = f.Online, Played = f.Played, Wins = f.Wins });
                }
            }


            if (MacroEventHandlers != null)
                MacroEventHandlers(this, new MacroEventArgs { Type = MacroEventType.GetFriendsCompleted, Success = result.Success });
        }

        public override void AddFriendResult(AddFriendResult result)
        {
            if (MacroEventHandlers != null)
                MacroEventHandlers(this, new MacroEventArgs { Type = MacroEventType.AddFriendCompleted, Success = result.Success });
        }

        public override void RegisterAnonChallengeResult(RegisterAnonChallengeResult result)
        {
            if (MacroEventHandlers != null)
                MacroEventHandlers(this, new MacroEventArgs { Type = MacroEventType.RegisterAnonChallengeCompleted, Success = result.Success });
        }

        /// <summary>
        /// The list is stored first, so AllPlayerBattles holds it whether or not a handler is
        /// subscribed; then the event is raised.
        /// </summary>
        public override void GetBattleListResult(SelreNix.Core.Models.GetBattleListResult result)
        {
            _allPlayerBattles = result.Battles;
            if (MacroEventHandlers != null)
            {
                MacroEventHandlers(this, new MacroEventArgs { Type = MacroEventType.GetBattleListCompleted, Success = true });
            }
        }

        /// <summary>
        /// As with battles, challenges are stored before the event is raised.
        /// </summary>
        public override void GetChallengesListResult(GetChallengeListResult result)
        {
            _challenges = result.Challenges;
            if (MacroEventHandlers != null)
            {
                MacroEventHandlers(this, new MacroEventArgs { Type = MacroEventType.GetChallengeListCompleted, Success = true });
            }
        }

        public override void RegisterNamedChallengeResult(RegisterNamedChallengeResult result)
        {
            if (MacroEventHandlers != null)
            {
                MacroEventHandlers(this, new MacroEventArgs { Type = MacroEventType.RegisterNamedChallengeCompleted, Success = result.Success });
            }
        }

        public override void RespondToChallengeResult(RespondToChallengeResult result)
        {
            if (MacroEventHandlers != null)
            {
                MacroEventHandlers(this, new MacroEventArgs { Type = MacroEventType.RespondToChallengeCompleted, Success = result.Success });
            }
        }
        #endregion
    }
}

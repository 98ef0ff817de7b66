/*
 * Forms the client's side of the message protocol. Request methods turn their arguments into a
 * request model, serialize it with SerializationUtils.Deflate and hand it to a MessageClient.
 * ProcessMessage turns each reply back into a model and passes it to an abstract hook that a
 * subclass implements. MessageClient calls ProcessMessage with the reply before SendMessageAsync
 * returns, so a request method returns only after its result hook has run on the same thread.
 */
using SelreNix.Core;
using SelreNix.Core.Client;
using SelreNix.Core.Models;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

namespace SelreNix.Core.Client
{
    public abstract class GameClientBase
    {

        /// <summary>
        /// Created by the constructor with this object as the receiver of replies, so every
        /// response is routed back into ProcessMessage.
        /// </summary>
        private readonly MessageClient _messageClient;

        /// <summary>
        /// serverUrl is the endpoint every request is posted to.
        /// </summary>
        protected GameClientBase(string serverUrl)
        {
            _messageClient = new MessageClient(this, serverUrl);

        }

        /// <summary>
        /// Processes a message received from the server.
        /// </summary>
        /// <param name="msgCode">The server message code.</param>
        /// <param name="body">The current message body .</param>
        public void ProcessMessage(MessageCode msgCode, string body)
        {
            Console.WriteLine("message received" + msgCode.ToString());
            // Each case inflates the body into the model for that code and calls the matching
            // hook. A code with no case is ignored after the console line, and an exception from
            // Inflate goes to the caller.
            switch (msgCode)
            {
                case MessageCode.PONG:
                    {
                        Pong();
                        break;
                    }
                case MessageCode.BattleCreated:
                    {
                        var eventData = SerializationUtils.Inflate<SelreNix.Core.Models.BattleCreated>(body);
                            BattleCreated(eventData);
                        break;
                    }
                case MessageCode.JoinedBattle:
                    {
                        var eventData = SerializationUtils.Inflate<SelreNix.Core.Models.JoinedBattle>(body);
                            JoinedBattle(eventData);
                        break;
                    }
                // The body is inflated before the hook runs, so a malformed body throws even
                // though GameClient's hook does nothing.
                case MessageCode.MovesCompleted:
                    {
                        var eventData = SerializationUtils.Inflate<SelreNix.Core.Models.MovesCompleted>(body);
                        
                            MovesCompleted(eventData);
                        break;
                    }
                // BattleState replies become full Battle objects, and GameClient may keep the
                // inflated object as its local battle.
                case MessageCode.BattleState:
                    {
                        var eventData = SerializationUtils.Inflate<Battle>(body);
                        
                            BattleState(eventData);
                        break;
                    }
                case MessageCode.RegisterPlayerResult:
                    {
                        var eventData = SerializationUtils.Inflate<PlayerRegistrationResult>(body);
                        RegistrationResult(eventData);
                        break;
                    }
                case MessageCode.AddFriendResult:
                    {
                        var eventData = SerializationUtils.Inflate<AddFriendResult>(body);
                        AddFriendResult(eventData);
                        break;
                    }
                case MessageCode.GetFriendsResult:
                    {
                        var eventData = SerializationUtils.Inflate<GetFriendsResult>(body);
                        GetFriendsResult(eventData);
                        break;
                    }
                case MessageCode.LogonResult:
                    {
                        var eventData = SerializationUtils.Inflate<PlayerLogonResult>(body);
                        LogonResult(eventData);
                        break;
                    }
                case MessageCode.RegisterAnonChallengeResult:
                    {
                        var eventData = SerializationUtils.Inflate<RegisterAnonChallengeResult>(body);
                        RegisterAnonChallengeResult(eventData);
                        break;
                    }
                case MessageCode.RegisterNamedChallengeResult:
                    {
                        var eventData = SerializationUtils.Inflate<RegisterNamedChallengeResult>(body);
                        RegisterNamedChallengeResult(eventData);
                        break;
                    }

                case MessageCode.ListBattlesResult:
                    {
                        var eventData = SerializationUtils.Inflate<GetBattleListResult>(body);
                        GetBattleListResult(eventData);
                        break;
                    }

                case MessageCode.ListChallengesResult:
                    {
                        var eventData = SerializationUtils.Inflate<GetChallengeListResult>(body);
                        GetChallengesListResult(eventData);
                        break;
                    }
                case MessageCode.RespondToChallengeResult:
                    {
                        var eventData = SerializationUtils.Inflate<RespondToChallengeResult>(body);
                        RespondToChallengeResult(eventData);
                        break;
                    }
            }
        }

        #region events to raise functions

        /// <summary>
        /// Each hook below is called from ProcessMessage with the reply model for one message code.
        /// For a request sent through SendMessageAsync, it runs on the thread that sent that
        /// request.
        /// </summary>
        public abstract void BattleCreated(SelreNix.Core.Models.BattleCreated eventData);

        public abstract void JoinedBattle(SelreNix.Core.Models.JoinedBattle joinedBattle);

        public abstract void MovesCompleted(SelreNix.Core.Models.MovesCompleted movesCompleted);

        public abstract void BattleState(Battle battle);

        public abstract void RegistrationResult(PlayerRegistrationResult result);

        public abstract void LogonResult(PlayerLogonResult result);

        public abstract void RegisterAnonChallengeResult(RegisterAnonChallengeResult result);

        public abstract void RegisterNamedChallengeResult(RegisterNamedChallengeResult result);

        public abstract void GetBattleListResult(GetBattleListResult result);

        public abstract void GetChallengesListResult(GetChallengeListResult result);

        public abstract void RespondToChallengeResult(RespondToChallengeResult result);

        public abstract void AddFriendResult(AddFriendResult result);

        public abstract void GetFriendsResult(GetFriendsResult result);

        #endregion

        /// <summary>
        /// ProcessMessage calls this for a PONG code; SendTest is the request method that sends
        /// PING.
        /// </summary>
        public abstract void Pong();

        public void SendTest()
        {
            _messageClient.SendMessageAsync(MessageCode.PING);
        }

        /// <summary>
        /// Shorthand for a free battle with no challenged players, on a small continents map with
        /// normal cities, climate and resources.
        /// </summary>
        public void CreateBattle(string playerid, int turns, int numberOfPlayers, KingdomTypeId kingdom)
        {
            CreateBattle(playerid, turns, numberOfPlayers, BattleType.Free, kingdom, null, new MapSettings { CityType = CityType.Normal, MapClimate = MapClimate.Normal, MapResources = MapResources.Normal, MapSize = MapSize.Small, MapType = MapType.Continents });
        }

        /// <summary>
        /// Only builds and sends the request; the battle ID comes back through the BattleCreated
        /// hook. challengedPlayers may be null, as the shorter overload passes it.
        /// </summary>
        public void CreateBattle(string playerId, int turns, int numberOfPlayers, BattleType battleType, KingdomTypeId kingdom, Dictionary<string,string> challengedPlayers, MapSettings mapSettings)
        {
            var createBattle = new SelreNix.Core.Models.CreateBattle
            {
                PlayerId = playerId,
                Turns = turns,
                NumberOfPlayers = numberOfPlayers,
                BattleType = battleType,
                KingdomTypeId = kingdom,
                ChallengedPlayers = challengedPlayers,
                MapSettings = mapSettings
            };

            var msg = SerializationUtils.Deflate(createBattle);
            
            _messageClient.SendMessageAsync(MessageCode.CreateBattle, msg);
        }

        public void JoinBattle(string battleId, string playerId, KingdomTypeId kingdom)
        {
            var joinGame = new JoinGame
            {
                BattleId = battleId,
                PlayerId = playerId,
                KingdomTypeId = kingdom
            };

            var msg = SerializationUtils.Deflate(joinGame);
            
            _messageClient.SendMessageAsync(MessageCode.JoinBattle, msg);
        }

        /// <summary>
        /// Serializes first, then inflates the JSON back into PlayerMoves as a check. If that
        /// fails, it logs and throws before anything is sent, so the caller still holds the moves.
        /// An empty list is still sent.
        /// </summary>
        public void DoMoves(string battleId, string playerId, List<Move> moves)
        {
            var doMoves = new PlayerMoves
            {
                BattleId = battleId,
                PlayerId = playerId,
                Moves = moves
            };
            var msg = SerializationUtils.Deflate(doMoves);
            try
            {
                var backcheck = SerializationUtils.Inflate<PlayerMoves>(msg);
                Log.LogInfo($"DoMove Successfully sent from Client for player: {playerId} MSG: {msg}", LogLevel.Info);
            }
            catch(Exception e)
            {
                Log.LogInfo("Failed to validate JSON on client side." + e.Message + " " + e.StackTrace, LogLevel.Error);
                throw new Exception("Failed to send DoMoves JSON");
            }
            
            _messageClient.SendMessageAsync(MessageCode.DoMoves, msg);
        }

        /// <summary>
        /// Asks for the full state of one battle, and the reply reaches the BattleState hook. Start
        /// calls this for every known battle each round.
        /// </summary>
        public void GetBattleState(string gameId, string playerId)
        {
            var getState = new GetGameState
            {
                BattleId = gameId,
                PlayerId = playerId
            };
            var msg = SerializationUtils.Deflate(getState);
            _messageClient.SendMessageAsync(MessageCode.GetBattleState, msg);
        }

        public void GetBattleStateSummary(string gameId, string playerId)
        {
            var getStateSummary = new GetGameStateSummary
            {
                BattleId = gameId,
                PlayerId = playerId
            };
            var msg = SerializationUtils.Deflate(getStateSummary);
            _messageClient.SendMessageAsync(MessageCode.GetBattleState, msg);
        }

        /// <summary>
        /// The password goes into the request body as given, and the outcome arrives through
        /// RegistrationResult.
        /// </summary>
        public void RegisterPlayer(string playerId, string password,string displayName)
        {
            var registerPlayer = new RegisterPlayer
            {
                PlayerId = playerId,
                Password = password,
                DisplayName = displayName

            };
            var msg = SerializationUtils.Deflate(registerPlayer);
            _messageClient.SendMessageAsync(MessageCode.RegisterPlayer, msg);
        }

        /// <summary>
        /// The reply reaches LogonResult, which in GameClient stores the cookie and player ID that
        /// later requests use.
        /// </summary>
        public void Logon(string playerId, string password)
        {
            var logonPlayer = new LogonPlayer
            {
                PlayerId = playerId,
                Password = password
            };
            var msg = SerializationUtils.Deflate(logonPlayer);
            _messageClient.SendMessageAsync(MessageCode.Logon, msg);
        }

        /// <summary>
        /// The reply still goes through ProcessMessage, but no hook is named for logoff, so it is
        /// handled only if its code matches one of the cases there.
        /// </summary>
        public void Logoff(string playerId, string cookie)
        {
            var logoffPlayer = new LogoffPlayer
            {
                PlayerId = playerId,
                Cookie = cookie
            };
            var msg = SerializationUtils.Deflate(logoffPlayer);
            _messageClient.SendMessageAsync(MessageCode.Logoff, msg);
        }

        /// <summary>
        /// Anonymous and named challenges take different second arguments: the cookie here, and the
        /// other player's ID in RegisterNamedChallenge.
        /// </summary>
        public void RegisterAnonChallenge(string playerId, string cookie)
        {
            var registerAnonChallenge = new RegisterAnonChallenge
            {
                PlayerId = playerId,
                Cookie = cookie
            };
            var msg = SerializationUtils.Deflate(registerAnonChallenge);
            _messageClient.SendMessageAsync(MessageCode.RegisterAnonChallenge, msg);
        }

        public void RegisterNamedChallenge(string playerId, string friendId)
        {
            var registerNamedChallenge = new RegisterNamedChallenge
            {
                PlayerId = playerId,
                OtherPlayer = friendId
            };
            var msg = SerializationUtils.Deflate(registerNamedChallenge);
            _messageClient.SendMessageAsync(MessageCode.RegisterNamedChallenge, msg);
        }

        /// <summary>
        /// The reply replaces GameClient's AllPlayerBattles list through GetBattleListResult.
        /// </summary>
        public void GetBattleList(string playerId)
        {
            var getBattleList = new GetBattleList
            {
                PlayerId = playerId,
            };
            var msg = SerializationUtils.Deflate(getBattleList);
            _messageClient.SendMessageAsync(MessageCode.ListBattles, msg);
        }

        

        /// <summary>
        /// The reply reaches GetChallengesListResult, which in GameClient replaces the stored
        /// challenges.
        /// </summary>
        public void GetChallengesList(string playerId)
        {
            var getChallengeList = new GetChallengeList
            {
                PlayerId = playerId
            };
            var msg = SerializationUtils.Deflate(getChallengeList);
            _messageClient.SendMessageAsync(MessageCode.ListChallenges, msg);
        }

        /// <summary>
        /// Sends only the challenge ID and the answer, with no player ID or cookie.
        /// </summary>
        public void RespondToChallenge(string challengeId, bool accepted)
        {
            var respondToChallenge = new RespondToChallenge
            {
                ChallengeId = challengeId,
                Accepted = accepted
            };
            var msg = SerializationUtils.Deflate(respondToChallenge);
            _messageClient.SendMessageAsync(MessageCode.RespondToChallenge, msg);
        }


        /// <summary>
        /// The friend is named by e-mail here, while GetFriends returns full player entries.
        /// </summary>
        public void AddFriend(string playerId, string cookie, string friendEmail)
        {
            var addFriend = new AddFriend
            {
                PlayerId = playerId,
                Cookie = cookie,
                FriendEmail = friendEmail
            };
            var msg = SerializationUtils.Deflate(addFriend);
            _messageClient.SendMessageAsync(MessageCode.AddFriend, msg);
        }


        public void GetFriends(string playerId)
        {
            var getFriends = new GetFriends
            {
                PlayerId = playerId,
            };
            var msg = SerializationUtils.Deflate(getFriends);
            _messageClient.SendMessageAsync(MessageCode.GetFriends, msg);
        }


    }


}

using SelreNix.Core.Client;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace SelreNix.Core
{
    /// <summary>
    /// Bot player that waits until it is the next challenger in a battle, joins it, and then plays
    /// its moves with AiOne whenever it is its turn, until the battle concludes. Play blocks the
    /// calling thread until Stop is called.
    /// </summary>
    public class FullyAutomatedPlayer
    {        
        public GameClient GameClient { get; private set; }
        public KingdomTypeId Kingdom { get; private set; }
        private readonly Queue<string> _connectList;
        private bool _play;
        private int _playerNumber;
        private bool _joinedGame;

        /// <summary>
        /// Subscribes to the client's events, so this object stays reachable from the GameClient
        /// for as long as the client lives.
        /// </summary>
        public FullyAutomatedPlayer(GameClient gameClient, KingdomTypeId kingdom, int playerNumber)
        {
            Debug.WriteLine("FAP Created " + gameClient.PlayerId);
            GameClient = gameClient;
            GameClient.EventHandlers += ProcessGameClientEvent;
            GameClient.MacroEventHandlers += GameClient_MacroEventHandlers;
            _connectList = new Queue<string>();
            Kingdom = kingdom;
            _playerNumber = playerNumber;
        }

        private void GameClient_MacroEventHandlers(object sender, MacroEventArgs args)
        {
            if (args.Type == MacroEventType.GetBattleListCompleted && args.Success)
            {
            }
        }

        public void AddGameToConnectList(string battleId)
        {
            Debug.WriteLine("Add Battle to Connect List " + battleId);
            _connectList.Enqueue(battleId);
        }

        /// <summary>
        /// The logged count adds one for the creator, who is not part of the players dictionary.
        /// Setting _joinedGame stops Play from polling for a battle to join.
        /// </summary>
        public void CreateBattle(KingdomTypeId kingdom, Dictionary<string, string> players, int turns)
        {
            Debug.WriteLine("Create Battle with " + (players.Count + 1) + " players");
            GameClient.CreateBattle(GameClient.PlayerId, turns, players.Count, BattleType.BuildUp, kingdom, players, 
                new MapSettings { CityType = CityType.Normal, MapClimate = MapClimate.Normal, MapResources = MapResources.Normal, MapSize = MapSize.Large, MapType = MapType.Continents});
            _joinedGame = true;
        }

        public void JoinBattle(string battleId, KingdomTypeId kingdom)
        {
            Debug.WriteLine("Join " + battleId);
            GameClient.JoinBattle(battleId, kingdom);
        }

        public IEnumerable<Battle> ListBattles()
        {
            return GameClient.CurrentBattles;
        }

        private void ProcessGameClientEvent(object sender, GameEventArgs args)
        {
            Debug.WriteLine("Process Game Client Event " + args.Type.ToString());
            if (args.Type == GameEventType.BattleCreated)
            {
                Battle battle = GameClient.GetBattle(args.BattleCreatedData.BattleId);
            } else if (args.Type == GameEventType.BattleJoined)
            {
                Battle battle = GameClient.GetBattle(args.JoinedBattleData.BattleId);
            }            
        }

        public void Stop()
        {
            _play = false;
        }

        /// <summary>
        /// Blocking loop. First it polls every 2 seconds until a battle is joined, then every 0.5
        /// seconds it checks started battles and plays a turn wherever this player is current. Stop
        /// takes effect between iterations, so a turn that is in progress or a join poll finishes
        /// first; it also ends the wait for a battle to join.
        /// </summary>
        public void Play()
        {
            _play = true;
            while(_play)
            {
                while (_play && !_joinedGame)
                {
                    GameClient.GetBattleList(GameClient.PlayerId);
                    // Only the first battle in AllPlayerBattles is considered, and only when this
                    // player is its next challenger.
                    if (GameClient.AllPlayerBattles.Count > 0 && GameClient.AllPlayerBattles[0].NextChallenger() == GameClient.PlayerId)
                    {
                        string battleId = GameClient.AllPlayerBattles[0].Id;
                        JoinBattle(battleId, Kingdom);
                        _joinedGame = true;
                    }
                    Thread.Sleep(2000);
                }
                // The client's polling thread adds started battles under the list's lock, so a
                // copy taken under it is played.
                List<Battle> battles;
                lock (GameClient.CurrentBattles)
                {
                    battles = ListBattles().ToList();
                }
                foreach (Battle battle in battles)
                {
                    if (battle.Started)
                    {
                        PlayerBattleContext pbc = battle.GetPlayerContext(GameClient.PlayerId);
                        // A new AiOne is created for each turn, so no AI state carries over
                        // between turns. A concluded battle is not played on.
                        string winner;
                        if (battle.CurrentPlayer == pbc.OwningPlayerId && !battle.IsBattleConcluded(out winner))
                        {
                            Debug.WriteLine("Play Moves " + GameClient.PlayerId);
                            AiOne ai = new AiOne(battle, pbc);
                            ai.PlayMoves(battle);
                        }
                    }
                }
                Thread.Sleep(500);
            }
        }
    }
}

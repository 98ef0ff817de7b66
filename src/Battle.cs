/*
 * Runs a turn-based battle on a hex map. It holds the map, one context per player and a history of
 * moves kept per turn, and applies moves to that shared state. A Move record goes through DoMove,
 * which appends it to the newest history list. DoMove then dispatches by move type to unit
 * movement, attacks, unit building, capture, improvements, technology purchases or city upgrades.
 * Each of these changes unit, hex and player state and then raises a BattleEventHandler event,
 * unless FireEvents is false. TurnComplete heals and resets units, pays the outgoing player's city
 * income, passes the turn round-robin, opens a new history list and checks the end condition for
 * the BattleType.
 */
using SelreNix.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreNix.Core
{
    public class Battle
    {
        /// <summary>
        /// GetBattleDamage multiplies the health-adjusted attack by this factor before it subtracts
        /// the adjusted defence, so attack weighs 3.5 times as much as an equal defence.
        /// </summary>
        private const float DamageFactor = 3.5f;
        /// <summary>
        /// Every Raise method checks this for null and checks FireEvents before invoking it.
        /// Subscribers get this battle both as the sender and in the args.
        /// </summary>
        public event BattleEventHandler EventHandlers;

        #region Constructor

        /// <summary>
        /// Used when no battle data is at hand, such as the JSON path in LoadFromJson. Only
        /// FireEvents is set here, so MoveHistory stays null until it is assigned or deserialized.
        /// </summary>
        public Battle()
        {
            this.FireEvents = true;
        }

        /// <summary>
        /// TotalBattleTurns counts single player turns, not rounds. For example, 10 turns with 4
        /// players gives 40. CurrentTurnNumber rises once per TurnComplete, so the turn limits in
        /// IsBattleConcluded apply per player turn. A null challengedPlayers keeps the empty
        /// dictionary from the property initialiser.
        /// </summary>
        public Battle(Map map, int turns, List<PlayerBattleContext> players, string currentPlayer, int totalPlayers, BattleType battleType, Dictionary<string, string> challengedPlayers)
        {
            if (challengedPlayers != null) this.ChallengedPlayers = challengedPlayers;
            this.TotalPlayers = totalPlayers;
            this._map = map;
            this.FireEvents = true;
            this.TotalBattleTurns = turns * totalPlayers;
            this.CurrentTurnNumber = 1;
            this.BattleType = battleType;
            // Index 0 holds the moves of turn 1. DoMove always appends to the last list, and
            // TurnComplete opens the next one.
            this.MoveHistory = new List<List<Move>>() { new List<Move>() };
            this.Players = players;
            this.CurrentPlayer = currentPlayer;
            // Kept apart from CurrentPlayer so that ResetBattle can give the turn back to whoever
            // moved first.
            this.OriginalCurrentPlayer = currentPlayer;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// The serialized home of the map. Map is a JsonIgnore alias for it, so the map is written
        /// to JSON only once.
        /// </summary>
        public Map _map { get; set; }

        /// <summary>
        /// The order of this list sets the turn order in TurnComplete. It also decides ties in
        /// MostMoney, MostPoints and the ordered player lists.
        /// </summary>
        public List<PlayerBattleContext> Players { get; private set; } = new List<PlayerBattleContext>();

        public int CurrentTurnNumber { get; set; }

        public int FurthestTurnNumber { get; set; }

        public int TotalBattleTurns { get; set; }

        public string CurrentPlayer { get; set; }

        public string OriginalCurrentPlayer { get; set; }

        /// <summary>
        /// Keys are player ids and values are team ids: GetTeam groups the keys by equal values,
        /// and NextChallenger walks the keys.
        /// </summary>
        public Dictionary<string, string> ChallengedPlayers { get; set; } = new Dictionary<string, string>();

        public string Id { get; set; }

        public int TotalPlayers { get; set; }

        public BattleType BattleType { get; set; }

        public string BattleWinner { get; set; }

        public bool Started { get; set; }

        /// <summary>
        /// One list of moves per turn. SyncToState and ReplayTurnMoves index it with the turn
        /// number, and TurnComplete appends a new list.
        /// </summary>
        public List<List<Move>> MoveHistory { get; set; }

        /// <summary>
        /// When false, every Raise method returns at once. SyncToState turns it off while it
        /// replays, so listeners see only the final StateReset.
        /// </summary>
        public bool FireEvents { get; set; }

        #endregion Properties

        /// <summary>
        /// Searches the units of all players and gives null when nothing matches, including for a
        /// null id, because string.Equals(null) is false.
        /// </summary>
        public Unit GetUnit(string id)
        {
            return this.Units.FirstOrDefault(u => u.Id.Equals(id));
        }

        public Unit GetUnit(string unitId, string playerId)
        {
            // An unknown playerId gives a null context, so the next line then throws.
            var pc = this.GetPlayerContext(playerId);
            return pc.Units.FirstOrDefault(u => u.Id.Equals(unitId));
        }

        /// <summary>
        /// Only serialized members come back: the JsonIgnore views Objectives, Units,
        /// AllEstablishedCities and Map are rebuilt from Players and _map.
        /// </summary>
        public static Battle LoadFromJson(string json)
        {
            return JsonConvert.DeserializeObject<Battle>(json);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        [JsonIgnore]
        public IEnumerable<Hex> Objectives
        {
            get
            {
                // The filter is deferred, so each enumeration sees the objective flags as they are
                // at that moment.
                return this._map.AllHexes.Where(hex => hex.IsObjective);
            }
        }

        [JsonIgnore]
        public IEnumerable<Unit> Units
        {
            get
            {
                // A new list is built on every access, and null player entries are skipped. The
                // Unit objects are the live ones, so changes made through this list reach the
                // players' units.
                List<Unit> units = new List<Unit>();
                foreach (var player in this.Players)
                {
                    if (player != null) units.AddRange(player.Units);
                }
                return units;
            }
        }

        [JsonIgnore]
        public Dictionary<string, City> AllEstablishedCities
        {
            get
            {
                // Keyed by hex id, as GetUnitBonus and Capture look cities up by hex.
                // Dictionary.Add throws if two players list a city under the same key. The whole
                // dictionary is rebuilt on every access.
                Dictionary<string, City> cities = new Dictionary<string, City>();

                // Get all cities from current players.
                foreach (var player in this.Players)
                {
                    foreach (var location in player.Cities)
                    {
                        cities.Add(location.Key, location.Value);
                    }
                }

                return cities;
            }
        }

        public string NextChallenger()
        {
            // Gives the first challenged player, in dictionary order, who has not joined yet. Once
            // the battle has started, or everyone has joined, it gives an empty string.
            if (!this.Started)
            {
                var alreadyJoined = this.Players.Select(item => item.OwningPlayerId).ToList();
                foreach (var player in this.ChallengedPlayers)
                {
                    if (!alreadyJoined.Contains(player.Key))
                    {
                        return player.Key;
                    }
                }
            }

            return string.Empty;
        }

        [JsonIgnore]
        public Map Map
        {
            get
            {
                return this._map;
            }
            set
            {
                this._map = value;
            }
        }

        /// <summary>
        /// Only deployed units are changed. A destroyed unit comes back alive at InitialHealth for
        /// its type but has no location, so it stays off the map until it is placed again.
        /// </summary>
        public void ResetBattle()
        {
            foreach (Unit unit in this.Units)
            {
                if (unit.IsDeployed)
                {
                    // The unit's hex is cleared before unit.Location is nulled, because the lookup
                    // needs the old location. A destroyed unit has no location and no hex to clear.
                    if (unit.Location != null)
                        this.Map.GetHex(unit.Location).CurrentUnit = null;
                    unit.Location = null;
                    unit.IsDestroyed = false;
                    unit.Health = UnitType.LookupUnitType(unit.UnitTypeId).InitialHealth;
                    unit.FinishedAttack = false;
                    unit.FinishedMove = false;
                    unit.HasMoved = false;
                    unit.HasAttacked = false;
                }
            }
            // MoveHistory is left as it is, which lets SyncToState replay it after this reset.
            this.CurrentTurnNumber = 1;
            this.CurrentPlayer = this.OriginalCurrentPlayer;
        }

        /// <summary>
        /// A linear search by OwningPlayerId that gives null when nothing matches. Several callers
        /// use the result without a null check.
        /// </summary>
        public PlayerBattleContext GetPlayerContext(string playerId)
        {
            foreach (var player in this.Players)
            {
                if (player.OwningPlayerId == playerId) return player;
            }
            return null;
        }

        /// <summary>
        /// Raised once at the end of SyncToState, carrying the turn the state was rebuilt to.
        /// </summary>
        public void RaiseStateReset(int turnNumber)
        {
            if (EventHandlers == null || !this.FireEvents) return;

            this.EventHandlers(this, new BattleEventArgs()
            {
                Type = BattleEventType.StateReset,
                ResetTurnNumber = turnNumber,
                Battle = this,
            });
        }

        public void RaiseMoveEvent(Move move)
        {
            if (EventHandlers == null || !this.FireEvents) return;

            this.EventHandlers(this, new BattleEventArgs()
            {
                Type = BattleEventType.Move,
                Move = move,
                Battle = this,
            });
        }

        public void RaiseTurnCompletedEvent(PlayerBattleContext player)
        {
            if (EventHandlers == null || !this.FireEvents) return;

            this.EventHandlers(this, new BattleEventArgs()
            {
                Type = BattleEventType.TurnCompleted,
                PlayerContext = player,
                Battle = this,
            });
        }

        /// <summary>
        /// Uses the Move event type, as the move, improvement, upgrade and build events do.
        /// Listeners tell these apart by Move.MoveType.
        /// </summary>
        public void RaiseCaptureEvent(Move move)
        {
            if (EventHandlers == null || !this.FireEvents) return;

            this.EventHandlers(this, new BattleEventArgs()
            {
                Type = BattleEventType.Move,
                Move = move,
                Battle = this,
            });
        }

        /// <summary>
        /// Builds the Move from its parts, because improvement calls have no Move object.
        /// BuildImprovement raises this only after the improvement succeeds.
        /// </summary>
        public void RaiseImprovementEvent(string hexid, string playerId, ImprovementTypeId improvement)
        {
            Move move = new Move()
            {
                Hexid = hexid,
                MoveType = MoveType.Improvement,
                PlayerId = playerId,
                ImprovementType = improvement
            };
            if (EventHandlers == null || !this.FireEvents) return;

            this.EventHandlers(this, new BattleEventArgs()
            {
                Type = BattleEventType.Move,
                Move = move,
                Battle = this,
            });
        }

        public void RaiseUpgradeCityEvent(Move move)
        {
            if (EventHandlers == null || !this.FireEvents) return;

            this.EventHandlers(this, new BattleEventArgs()
            {
                Type = BattleEventType.Move,
                Move = move,
                Battle = this,
            });
        }

        public void RaiseBuildUnitEvent(Move move)
        {
            if (EventHandlers == null || !this.FireEvents) return;

            this.EventHandlers(this, new BattleEventArgs()
            {
                Type = BattleEventType.Move,
                Move = move,
                Battle = this,
            });
        }

        /// <summary>
        /// Raised by BuyTechnology only after a purchase goes through, with a Move built from the
        /// technology and the player.
        /// </summary>
        public void RaiseBuyTechnologyEvent(TechnologyTypeId tech, string playerId)
        {
            Move move = new Move()
            {
                Technology = tech,
                MoveType = MoveType.BuyTechnology,
                PlayerId = playerId
            };
            if (EventHandlers == null || !this.FireEvents) return;

            this.EventHandlers(this, new BattleEventArgs()
            {
                Type = BattleEventType.Move,
                Move = move,
                Battle = this,
            });
        }

        /// <summary>
        /// The only move event that also sets MoveType on the args themselves.
        /// </summary>
        public void RaiseAttackEvent(Move move)
        {
            if (EventHandlers == null || !this.FireEvents) return;

            this.EventHandlers(this, new BattleEventArgs()
            {
                Type = BattleEventType.Move,
                MoveType = MoveType.Attack,
                Move = move,
                Battle = this,
            });
        }

        /// <summary>
        /// The winner travels in Move.PlayerId, because BattleEventArgs is filled here without a
        /// dedicated winner field.
        /// </summary>
        public void RaiseBattleComplete(string winner)
        {
            if (EventHandlers == null || !this.FireEvents) return;

            this.EventHandlers(this, new BattleEventArgs()
            {
                Type = BattleEventType.BattleCompleted,
                Move = new Move() { PlayerId = winner },
                Battle = this,
            });
        }

        public void RaiseUnitsDeployed(string playerId)
        {
            if (EventHandlers == null || !this.FireEvents) return;
            this.EventHandlers(this, new BattleEventArgs()
            {
                Type = BattleEventType.UnitsDeployed,
                Battle = this,
                UnitsDeployedForPlayer = playerId,
            });
        }

        /// <summary>
        /// Links both sides: the hex stores the unit id and the unit stores the hex id. MoveUnit,
        /// AttackUnit and ResetBattle keep these two links in step.
        /// </summary>
        public void DeployUnit(Unit unit, Hex location)
        {
            if (location.CurrentUnit != null)
            {
                throw new Exception("Already Occupied");
            }

            unit.IsDeployed = true;
            location.CurrentUnit = unit.Id;
            unit.Location = location.Id;
        }

        /// <summary>
        /// Seeds the recursive search with the unit's own hex, its neighbours and BaseMovement as
        /// the budget. It gives each reachable hex once, in the order they were found.
        /// </summary>
        public List<Hex> GetValidUnitMoves(Unit unit)
        {
            if (unit == null) throw new Exception("Unit cannot be null");
            List<Hex> moves = new List<Hex>();

            PlayerBattleContext pbc = GetPlayerContext(unit.OwningPlayer);
            this.GetValidUnitMoves(
                this.Map.GetHex(unit.Location),
                this.Map.NeighboursOf(this.Map.GetHex(unit.Location)).ToList(),
                moves, GetUnitMovement(unit),
                unit, pbc);

            this.Log("moves count is for unit " + unit.Id + " moves "+moves.Count);
            return moves;
        }

        private void Log(string msg)
        {
            Console.WriteLine(msg);
        }

        /// <summary>
        /// A depth-first search. Each neighbour that passes the filter may be added, and passable
        /// terrain is recursed into with the budget reduced by that hex's cost. Hexes are not
        /// marked as visited, so one hex can be reached along several paths. The Contains check at
        /// the end keeps it in moves once.
        /// </summary>
        private void GetValidUnitMoves(
            Hex startHex,
            List<Hex> candidates,
            ICollection<Hex> moves,
            float moveRemaining, Unit unit, PlayerBattleContext pbc)
        {
            var terrainUnlocked = Technology.GetAllUnlockedTerrainTypes(pbc);
            UnitType ut = UnitType.LookupUnitType(unit.UnitTypeId);
            ImprovementType roadImp = ImprovementType.LookupType(ImprovementTypeId.Roads);

            
            // Check movement to candidate hex.
            this.Log("Get Valid Unit Moves start "+startHex.Id+" candidate count is "+candidates.Count());
            foreach(Hex h in candidates)
            {
                this.Log("candidate: " + h.Id + " type " + h.HexTypeId.ToString());
            }
            // The budget is checked on entry, not against the cost of the next hex. So a unit with
            // budget left can always step onto an adjacent passable hex. For example, with budget
            // 1 and a neighbour costing 3, the neighbour is added, and the recursion with -2
            // returns at once. With budget 2 over plains costing 1, it reaches hexes two steps
            // away.
            if (moveRemaining <= 0f) return;
            // Occupied hexes are neither destinations nor passed through. The unit's own hex stays
            // occupied, so it never shows up in the result. Terrain must be unlocked by the
            // player's technologies and discovered by that player.
            foreach (Hex candidate in candidates.Where(candidate =>
                    candidate != startHex &&
                    candidate != null &&
                    candidate.CurrentUnit == null && terrainUnlocked.Contains(candidate.HexTypeId) && candidate.DiscoveredByPlayer(pbc.OwningPlayerId)))
            {
                bool isMovePossible = false;

                if (ut.BaseType == UnitBaseType.Land)
                {
                    // An embarked land unit keeps moving across sea and ocean. A land hex next to
                    // it is a valid landing spot, but the search does not continue past it, so
                    // landing ends the path.
                    if (unit.IsEmbarked)
                    {
                        if (candidate.HexTypeId == HexTypeId.Sea || candidate.HexTypeId == HexTypeId.Ocean)
                        {
                            isMovePossible = true;
                            GetValidUnitMoves(candidate, this.Map.NeighboursOf(candidate).ToList(), moves, moveRemaining - candidate.MovementCost, unit, pbc);
                        }
                        else
                            isMovePossible = true;
                    }
                    else
                    {
                        if (candidate.HexTypeId == HexTypeId.Sea)
                        {
                            // An unembarked land unit may enter sea only at a Port whose city
                            // belongs to the moving player. The search does not continue past it,
                            // so embarking ends the path. Ocean is never entered from land.
                            if (candidate.BuiltImprovement == ImprovementTypeId.Port && City.GetPlayerCityByHex(pbc, candidate, this) != null && (City.GetPlayerCityByHex(pbc, candidate, this)).OwnedByPlayer == pbc.OwningPlayerId)
                            {
                                isMovePossible = true;
                            }
                        }
                        else if (candidate.HexTypeId != HexTypeId.Ocean)
                        {
                            isMovePossible = true;
                            float movementCost = candidate.MovementCost;
                            // A road replaces the terrain cost with the road's MoveCostBonus.
                            // Otherwise a resource scales the cost: for example, cost 2 with a
                            // multiplier of 1.5 becomes 3.
                            if (candidate.HasRoad) movementCost = roadImp.MoveCostBonus;
                            else if (candidate.Resource != ResourceTypeId.None)
                            {
                                ResourceType rsc = ResourceType.LookupResourceType(candidate.Resource);
                                movementCost *= rsc.MovementCostMultiplier;
                            }

                            GetValidUnitMoves(candidate, this.Map.NeighboursOf(candidate).ToList(), moves, moveRemaining - movementCost, unit, pbc);
                        }
                    }
                }
                else if (ut.BaseType == UnitBaseType.Sea)
                {
                    // Sea units move only over sea and ocean. Unit types of any other base type
                    // get no moves.
                    if (candidate.HexTypeId == HexTypeId.Sea || candidate.HexTypeId == HexTypeId.Ocean)
                    {
                        isMovePossible = true;
                        GetValidUnitMoves(candidate, this.Map.NeighboursOf(candidate).ToList(), moves, moveRemaining - candidate.MovementCost, unit, pbc);
                    }
                }

                if (isMovePossible && !moves.Contains(candidate))
                {
                    moves.Add(candidate);
                }
            }
        }

        /// <summary>
        /// The attack range is the base range plus the floored range bonus. The Where is deferred,
        /// so the unit, team and discovery checks run against the state at the time the result is
        /// enumerated.
        /// </summary>
        public IEnumerable<Hex> GetValidAttackLocations(Unit attacker)
        {
            if (attacker == null) throw new Exception("Unit cannot be null");
            if (attacker.IsDestroyed) throw new Exception("Unit has been destoyed");
            if (attacker.Location == null) throw new Exception("Unit is not on the map");

            int unitRange = GetUnitAttackRangeValue(attacker);
            var locations = this.Map.GetSurrounding(this.Map.GetHex(attacker.Location), unitRange);

            // Targets must be living units of another player on another team, on hexes the
            // attacker has discovered.
            return locations.Where(loc => loc.CurrentUnit != null &&
                    this.GetUnit(loc.CurrentUnit).OwningPlayer != attacker.OwningPlayer &&
                    this.GetPlayerContext(this.GetUnit(loc.CurrentUnit).OwningPlayer).TeamId != this.GetPlayerContext(attacker.OwningPlayer).TeamId
                    && loc.DiscoveredByPlayer(attacker.OwningPlayer) && this.GetUnit(loc.CurrentUnit).IsDestroyed == false);
        }

        /// <summary>
        /// No checks on range or path happen here. An empty target is moved to, and an occupied one
        /// is attacked. Callers are expected to have picked the target from GetValidUnitMoves or
        /// GetValidAttackLocations.
        /// </summary>
        public void DoMove(Unit unit, Hex target)
        {
            if (target.CurrentUnit == null)
            {
                MoveUnit(unit, target);
            }
            else
            {
                AttackUnit(unit, GetUnit(target.CurrentUnit));
            }
        }

        private void RedeployUnits()
        {

        }

        /// <summary>
        /// The move is recorded before it is applied, so the history order matches the order of
        /// application. The acting unit is found from whatever stands on hex (x, y) at the time of
        /// application. Replays therefore have to keep the original order. Move types not listed
        /// below are recorded but change nothing.
        /// </summary>
        public void DoMove(Move m)
        {
            var turnHistory = this.MoveHistory.Last();
            turnHistory.Add(m);
            // Move the unit
            if (m.MoveType == MoveType.Move || m.MoveType == MoveType.Attack)
            {
                Unit unit = GetUnit(this.Map.GetHex(m.x, m.y).CurrentUnit);
                Hex target = this.Map.GetHex(m.tx, m.ty);
                this.DoMove(unit, target);
            }
            else if (m.MoveType == MoveType.BuyTechnology)
            {
                BuyTechnology(m.Technology, m.PlayerId);
            }
            else if (m.MoveType == MoveType.BuildUnit)
            {
                // Moves applied from the history build without a city upgrade and with
                // DoNotSendOverNetwork set.
                BuildUnit(m.UnitType, m.PlayerId, m.Hexid, false, true);
            }
            else if (m.MoveType == MoveType.Capture)
            {
                Capture(m.PlayerId, m.Hexid);
            }
            else if (m.MoveType == MoveType.Improvement)
            {
                BuildImprovement(m.ImprovementType, m.Hexid, m.PlayerId);
            }
            else if (m.MoveType == MoveType.UpgradeCity)
            {
                this.UpgradeCity(m.Hexid, m.PlayerId, m.CityUpgradeType);
            }
        }

        /// <summary>
        /// Rebuilds the state by resetting units and replaying each turn's unit moves up to the
        /// given turn with events off, then raises a single StateReset.
        /// </summary>
        public void SyncToState(int turnNumber)
        {
            // Reset units.

            this.FireEvents = false;
            this.ResetBattle();

            this.RedeployUnits();

            // Only unit moves are replayed, since ResetBattle resets only units. Each move's unit
            // is found from the hex it started on, as in ReplayTurnMoves.
            int historyCount = this.MoveHistory.Count;
            // Turns 0 to turnNumber - 1 are replayed. A turnNumber larger than the history length
            // makes the indexer throw.
            for (int i = 0; i < turnNumber; i++)
            {
                List<Move> moves = this.MoveHistory[i];
                foreach (Move move in moves.Where(m => m.MoveType == MoveType.Move || m.MoveType == MoveType.Attack))
                {
                    // Calls the unit-and-hex overload rather than DoMove(Move), so the replayed
                    // moves are not appended to the history a second time.
                    this.DoMove(this.GetUnit(this.Map.GetHex(move.x, move.y).CurrentUnit), this.Map.GetHex(move.tx, move.ty));
                }
                // TurnComplete moves income and the current player forward during replay as well.
                // The history list it adds is dropped again below, so the history is kept as it was.
                this.TurnComplete();
            }
            this.MoveHistory.RemoveRange(historyCount, this.MoveHistory.Count - historyCount);
            // Set back to true whatever it was before the call, so the StateReset below is always
            // raised when there are handlers.
            this.FireEvents = true;
            this.RaiseStateReset(turnNumber);
        }

        /// <summary>
        /// Every move of the turn is passed through the unit-and-hex overload, without filtering by
        /// type and without being recorded again. Events fire as FireEvents allows. TurnComplete
        /// then advances the turn and appends a new history list.
        /// </summary>
        public void ReplayTurnMoves(int turnNumber)
        {
            List<Move> moves = this.MoveHistory[turnNumber];
            foreach (Move move in moves)
            {
                this.DoMove(this.GetUnit(this.Map.GetHex(move.x, move.y).CurrentUnit), this.Map.GetHex(move.tx, move.ty));
            }
            this.TurnComplete();
        }

        /// <summary>
        /// A normal move uses up the unit's movement and is sent over the network.
        /// </summary>
        private void MoveUnit(Unit unit, Hex target)
        {
            MoveUnit(unit, target, false, false);
        }

        /// <summary>
        /// The source hex is freed and the target hex is taken, but the target is not checked for
        /// occupation. An extraMove leaves FinishedMove false, which lets the unit keep moving, as
        /// after a claim in AttackUnit. Units without MoveAndAttack lose their attack for the turn.
        /// Land units embark or disembark to match the target terrain.
        /// </summary>
        private void MoveUnit(Unit unit, Hex target, bool extraMove, bool doNotSendOverNetwork)
        {
            if (target == null) throw new Exception("Target location is null");
            if (unit == null)
            {
                throw new Exception("Unit is null");
            }

            // Amend the map to show where the unit originated.
            UnitType ut = UnitType.LookupUnitType(unit.UnitTypeId);
            // Read before unit.Location changes, because the lookup needs the old location and the
            // event reports the original coordinates.
            Hex currentLocation = this.Map.GetHex(unit.Location);
            int xOriginal = currentLocation.X;
            int yOriginal = currentLocation.Y;
            currentLocation.CurrentUnit = null;

            // Amend the unit settings to say that is has moved.
            unit.Location = target.Id;
            unit.HasMoved = true;

            // Exhaust all moves for the units.

            if (extraMove) unit.FinishedMove = false;
            else unit.FinishedMove = true;

            if (!ut.Skills.HasFlag(UnitSkill.MoveAndAttack)) unit.FinishedAttack = true;
            // Amend the map to show the unit has moved.
            target.CurrentUnit = unit.Id;

            if (GetUnitBaseType(unit) == UnitBaseType.Land)
            {
                if (target.HexTypeId == HexTypeId.Sea || target.HexTypeId == HexTypeId.Ocean)
                    unit.IsEmbarked = true;
                else
                    unit.IsEmbarked = false;
            }

            HexType ht = HexType.LookupHexType(target.HexTypeId);
            int realLineOfSight = ht.LineOfSight;
            // Scouting units see at least ScoutingSight hexes, whatever the terrain's line of
            // sight is.
            if (ut.Skills.HasFlag(UnitSkill.Scouting))
                if (UnitType.ScoutingSight > realLineOfSight)
                    realLineOfSight = UnitType.ScoutingSight;

            // For example, terrain with sight 1 and a ScoutingSight of 2 gives a scout a discovery
            // radius of 2.
            DiscoverHexes(target, realLineOfSight, unit.OwningPlayer);

            // Computed after Location is updated, so the defensive multiplier sent with the event
            // belongs to the destination hex.
            BonusResult additionalBonus = GetUnitBonus(unit, null);
            
            UnitInformation ui = new UnitInformation
            {
                UnitTypeId = unit.UnitTypeId,
                IsEmbarked = unit.IsEmbarked,
                Health = unit.Health,
                DefensiveMultiplier = additionalBonus.DefensiveMultiplier,
                Location = unit.Location
            };
            RaiseMoveEvent(new Move()
            {
                x = xOriginal,
                y = yOriginal,
                tx = target.X,
                ty = target.Y,
                PlayerId = unit.OwningPlayer,
                MoveType = MoveType.Move,
                DoNotSendOverNetwork = doNotSendOverNetwork,
                UnitInformation = ui
            });
        }

        /// <summary>
        /// Adds up the area effects of every other living unit on the same team whose reach covers
        /// this unit's hex. Only positive effects count, and range effects help only units whose
        /// type has Range above 1. Siege attack is added when a defender is given and stands on a
        /// city hex. Defence turns the hex's multiplier into an additive bonus.
        /// </summary>
        public BonusResult GetUnitBonus(Unit unit, Unit defender)
        {
            float attack = 0;
            float defence = 0;
            float heal = 0;
            float range = 0;
            float movementSurBonus = 0;
            float defensiveMultiplier = 0;
            
            PlayerBattleContext player = GetPlayerContext(unit.OwningPlayer);
            Hex hex = this.Map.GetHex(unit.Location);

            UnitType unitType = UnitType.LookupUnitType(unit.UnitTypeId);
            if (defender != null && unitType.Skills.HasFlag(UnitSkill.Siege))
            {
                if (this.AllEstablishedCities.ContainsKey(defender.Location)) attack += unitType.SiegeAttack;
            }

            // Each unit's owner is looked up, so every unit on the map must belong to a player in
            // Players.
            foreach (var u in Units.Where(u => !u.IsDestroyed && GetPlayerContext(u.OwningPlayer).TeamId == player.TeamId))
            {
                var ut = UnitType.LookupUnitType(u.UnitTypeId);
                if (u.Id != unit.Id && ut.AreaEffectReach > 0)
                {
                    var otherUnitHex = this.Map.GetHex(u.Location);
                    var effectRangeOthers = this.Map.GetSurrounding(otherUnitHex, ut.AreaEffectReach).ToList();
                    if (effectRangeOthers.Contains(hex))
                    {
                        if (ut.AreaEffectAttack > 0)
                            attack += ut.AreaEffectAttack;
                        if (ut.AreaEffectDefence > 0)
                            defence += ut.AreaEffectDefence;
                        if (ut.AreaEffectHeal > 0)
                            heal += ut.AreaEffectHeal;
                        if (ut.AreaEffectMovement > 0)
                            movementSurBonus += ut.AreaEffectMovement;
                        if (ut.AreaEffectRange > 0 && unitType.Range > 1)
                            range += ut.AreaEffectRange;
                    }
                }
            }

            // A city the unit's owner holds gives its multiplier. A city held by someone else
            // leaves the multiplier at 0, which makes the defence bonus -BaseDefense. Any other
            // hex uses the terrain's multiplier.
            if (this.AllEstablishedCities.ContainsKey(hex.Id))
            {
                City city = this.AllEstablishedCities[hex.Id];

                if (city.OwnedByPlayer == unit.OwningPlayer)
                    defensiveMultiplier = city.DefensiveMultiplier;
            }
            else
            {
                HexType ht = HexType.LookupHexType(hex.HexTypeId);
                defensiveMultiplier = ht.DefensiveMultiplier;
            }

            // Turns the multiplier into a delta that callers add to BaseDefense. For example,
            // BaseDefense 4 with multiplier 1.5 gives 6 - 4 = +2, for a total defence of 6.
            defence += unit.BaseDefense * defensiveMultiplier - unit.BaseDefense;
            return new BonusResult
            {
                AttackBonus = attack,
                DefenceBonus = defence,
                HealBonus = heal,
                MovementBonus = movementSurBonus,
                RangeBonus = range,
                DefensiveMultiplier = defensiveMultiplier
            };
        }

        /// <summary>
        /// A preview that changes no state. AttackerDamage is the damage the attacker deals to the
        /// defender, and DefenderDamage is the retaliation dealt back. AttackUnit applies these
        /// values, and GetAttackInfo only reports them.
        /// </summary>
        public BattleResult GetBattleResult(Unit attacker, Unit defender, bool isAreaDamageOnly)
        {
            bool attackerWoundedFatally = false;
            bool defenderWoundedFatally = false;
            // GET BONUSES
            int defenderDamage = 0;

            BonusResult attackerBonus = GetUnitBonus(attacker, defender);
            BonusResult defenderBonus = GetUnitBonus(defender, defender);


            // get raw damages.
            var attackerDamage = GetBattleDamage(attacker.BaseAttack + attackerBonus.AttackBonus, attacker.Health, attacker.HealthMax, defender.BaseDefense + defenderBonus.DefenceBonus, defender.Health, defender.HealthMax, isAreaDamageOnly);

            // Fatal when the damage reaches the current health. For example, 26 damage against 20
            // health kills.
            if (attackerDamage >= defender.Health)
            {
                defenderWoundedFatally = true;
            }
            // DefenderRetaliated reports only the range check. It can be true while DefenderDamage
            // is 0 because the defender died or the hit was area damage.
            bool retaliate = WillRetaliate(attacker, defender);
            // In retaliation the roles swap: the defender's defence acts as its attack strength,
            // and the attacker's attack acts as its defence.
            if (!defenderWoundedFatally && retaliate && !isAreaDamageOnly)
                defenderDamage = GetBattleDamage(defender.BaseDefense + defenderBonus.DefenceBonus, defender.Health, defender.HealthMax, attacker.BaseAttack + attackerBonus.AttackBonus, attacker.Health, attacker.HealthMax, isAreaDamageOnly);

            if (defenderDamage >= attacker.Health)
            {
                attackerWoundedFatally = true;
            }

            return new BattleResult
            {
                DefenderRetaliated = retaliate,
                AttackerDamage = attackerDamage,
                DefenderDamage = defenderDamage,
                AttackerKilled = attackerWoundedFatally,
                DefenderKilled = defenderWoundedFatally,
                AttackerBonus = attackerBonus,
                DefenderBonus = defenderBonus
            };
        }

        /// <summary>
        /// Health scales each side by 0.4 + health/max/1.6, which runs from 0.4 at zero health to
        /// 1.025 at full. For example, attack 10 at half health gives 10 * 0.7125 = 7.125. Against
        /// a full-health defence of 10 that is 7.125 * 3.5 - 10.25 = 14.6875, which becomes 15.
        /// </summary>
        public static int GetBattleDamage(float attackStrenght, int health, int maxHealth, float defenceStrenght, int defenceHealth, int defenceMaxHealth, bool isAreaDamageOnly)
        {
            float attackerHealthFactor = (float)health / maxHealth;
            float adjustedAttacker = attackStrenght * (0.4f + attackerHealthFactor / 1.6f);

            float defenderHealthFactor = (float)defenceHealth / defenceMaxHealth;
            float ajdustedDefender = defenceStrenght * (0.4f + defenderHealthFactor / 1.6f);

            // Worked example: attack 10 and defence 10, both at full health, give adjusted values
            // 10 * (0.4 + 1/1.6) = 10.25 each. That makes 10.25 * 3.5 - 10.25 = 25.625, which
            // rounds to 26. When defence outweighs attack the damage is 0, never negative, so it
            // cannot heal the target.
            float result = Math.Max(0f, adjustedAttacker * DamageFactor - ajdustedDefender);
            // Splash damage is half of a direct hit. The full-health example of 25.625 becomes
            // 12.8125, which rounds to 13.
            if (isAreaDamageOnly) result /= 2;
            // Math.Round on a decimal rounds halves to even by default, so 12.5 gives 12 and 13.5
            // gives 14.
            return (int)Math.Round((decimal)result);
        }

        public int GetUnitMovement(Unit u)
        {
            return u.BaseMovement;
        }

        public int GetUnitRegenValue(Unit u)
        {
            return u.AreaEffectAttack;
        }

        /// <summary>
        /// For example, base range 2 and a range bonus of 1.5 give 2 + 1 = 3.
        /// </summary>
        public int GetUnitAttackRangeValue(Unit u)
        {
            return u.BaseAttackRange + (int)Math.Floor(GetUnitBonus(u, null).RangeBonus);
        }

        public UnitBaseType GetUnitBaseType(Unit u)
        {
            return u.BaseUnitType;
        }

        /// <summary>
        /// Wraps a GetBattleResult preview of a direct, non-area attack and changes nothing.
        /// </summary>
        public AttackInfo GetAttackInfo(Unit unit, Unit target)
        {
            AttackInfo attackInfo = new AttackInfo();
            attackInfo.Attacker = unit;
            attackInfo.Defender = target;
            attackInfo.BattleResult = this.GetBattleResult(unit, target, false);
            return attackInfo;
        }

        public void BuyTechnology(TechnologyTypeId tech, string playerId)
        {
            var pc = this.GetPlayerContext(playerId);
            // When the technology is not available the call does nothing and raises no event. The
            // price is read before AddTechnology, so it is the price before this purchase.
            if (Technology.IsTechnologyAvailableForPurchase(pc, tech))
            {
                TechnologyType techType = TechnologyType.LookupTechnologyType(tech);
                pc.Treasure -= Technology.CurrentPriceOfTechnology(pc, tech);
                pc.AddTechnology(tech);
                pc.VictoryPoints += techType.Points;
                this.RaiseBuyTechnologyEvent(tech, playerId);
            }
        }

        public void HealUnit(Unit unit)
        {
            UnitType unitType = UnitType.LookupUnitType(unit.UnitTypeId);
            HealUnit(unit, unitType.HealthRegenFactor);
        }

        /// <summary>
        /// Health is capped at HealthMax. For example, health 8 of 10 healed by 5 ends at 10. The
        /// Heal event is raised even when nothing changed, and it is marked not to be sent over the
        /// network.
        /// </summary>
        public void HealUnit(Unit unit, int healEffect)
        {
            if (unit.Health + healEffect >= unit.HealthMax)
                unit.Health = unit.HealthMax;
            else
                unit.Health += healEffect;
            RaiseMoveEvent(new Move()
            {
                Hexid = unit.Location,
                MoveType = MoveType.Heal,
                DoNotSendOverNetwork = true,
            });
        }

        /// <summary>
        /// Gives every player whose team value matches this player's. With a null or empty
        /// ChallengedPlayers the team is just the player. With a non-empty dictionary that lacks
        /// the player, the indexer throws.
        /// </summary>
        public List<string> GetTeam(string playerId)
        {
            var team = new List<string>();
            if (this.ChallengedPlayers != null && this.ChallengedPlayers.Count > 0)
            {
                var playerTeamId = this.ChallengedPlayers[playerId];
                team = this.ChallengedPlayers.Where(p => p.Value == playerTeamId).Select(p => p.Key).ToList();
            }

            if (team.Count == 0) team.Add(playerId);
            return team;
        }

        /// <summary>
        /// The result is computed before any health changes, and then applied. The target's death
        /// clears its hex and may set up a claim or a continued attack. A surviving target may
        /// retaliate, splash follows, the turn flags are set, the Attack event is raised, and any
        /// claim move runs last.
        /// </summary>
        private void AttackUnit(Unit unit, Unit target)
        {
            if (target == null) throw new Exception("Target is null");
            if (unit == null)
            {
                throw new Exception("Unit is null");
            }

            UnitType ut = UnitType.LookupUnitType(unit.UnitTypeId);
            UnitType utTarget = UnitType.LookupUnitType(target.UnitTypeId);
            Hex sourceLocation = this.Map.GetHex(unit.Location);
            Hex targetLocation = this.Map.GetHex(target.Location);
            List<UnitInformation> uiaffected = new List<UnitInformation>();

            BattleResult battleResult = this.GetBattleResult(unit, target, false);

            bool hasClaimedLocation = false;
            bool hasContinued = false;
            string claimedLocation = string.Empty;

            // A killed target is flagged destroyed and credited to the attacker, and both of its
            // location links are cleared.
            target.Health -= battleResult.AttackerDamage;
            if (target.Health <= 0)
            {
                target.Health = 0;
                claimedLocation = target.Location;
                target.IsDestroyed = true;
                unit.AddKill(this, target);
                target.Location = null;
                targetLocation.CurrentUnit = null;
                // Melee means the target was adjacent. The claim check runs after the target's hex
                // is freed, so that hex can appear among the attacker's valid moves.
                if (!IsRangedAttack(sourceLocation, targetLocation))
                    if (ut.Skills.HasFlag(UnitSkill.Claim))
                        if (this.GetValidUnitMoves(unit).Contains(this.Map.GetHex(claimedLocation)))
                            hasClaimedLocation = true;
                // A melee kill by a KeepAttacking unit leaves its attack open, unless the victim's
                // type has Retain.
                if (!IsRangedAttack(sourceLocation, targetLocation))
                    if (ut.Skills.HasFlag(UnitSkill.KeepAttacking) && !utTarget.Skills.HasFlag(UnitSkill.Retain))
                        hasContinued = true;
            }
            else
            {
                // Checks the range again instead of reading battleResult.DefenderRetaliated.
                // Neither unit has moved since, so both give the same answer.
                if (WillRetaliate(unit, target))
                    unit.Health -= battleResult.DefenderDamage;
                if (unit.Health <= 0)
                {
                    unit.Health = 0;
                    unit.IsDestroyed = true;
                    target.AddKill(this, unit);
                    unit.Location = null;
                    sourceLocation.CurrentUnit = null;
                }
            }

            // Splash hits every non-owned unit next to the target, including teammates. Destroyed
            // splash victims keep their negative health. An attacker killed by retaliation deals
            // no splash.
            if (ut.Skills.HasFlag(UnitSkill.AreaDamage) && !unit.IsDestroyed)
            {
                foreach (var hex in this.Map.NeighboursOf(targetLocation))
                {
                    if (hex.CurrentUnit != null)
                    {
                        var adjTarget = this.GetUnit(hex.CurrentUnit);
                        if (adjTarget.OwningPlayer != unit.OwningPlayer)
                        {
                            // Passing true halves the damage and rules out retaliation, so splash
                            // victims never strike back.
                            var moreBattleResult = this.GetBattleResult(unit, adjTarget, true);
                            adjTarget.Health -= moreBattleResult.AttackerDamage;
                            uiaffected.Add(new UnitInformation
                            {
                                Id = adjTarget.Id,
                                Health = adjTarget.Health,
                                IsEmbarked = adjTarget.IsEmbarked,
                                UnitTypeId = adjTarget.UnitTypeId,
                                Location = adjTarget.Location
                            });
                            if (adjTarget.Health <= 0)
                            {
                                adjTarget.IsDestroyed = true;
                                unit.AddKill(this, adjTarget);
                                adjTarget.Location = null;
                                hex.CurrentUnit = null;
                            }
                        }
                    }
                }
            }

            // A continued attack leaves FinishedAttack as it was, which is false at the start of a
            // turn.
            if (!hasContinued)
                unit.FinishedAttack = true;
            // A surviving AttackAndMove unit may still move afterwards, unless the target type has
            // Retain.
            if (unit.Health > 0 && !unit.IsDestroyed && ut.Skills.HasFlag(UnitSkill.AttackAndMove) && !utTarget.Skills.HasFlag(UnitSkill.Retain))
                unit.FinishedMove = false;
            else
                unit.FinishedMove = true;
            unit.HasMoved = true;
            unit.HasAttacked = true;

            // Reports the source hex id, even when the attacker died and its own Location is now
            // null.
            UnitInformation attackingUnitInformation = new UnitInformation
            {
                Health = unit.Health,
                Id = unit.Id,
                IsEmbarked = unit.IsEmbarked,
                UnitTypeId = unit.UnitTypeId,
                Location = sourceLocation.Id
            };

            UnitInformation defendingUnitInformation = new UnitInformation
            {
                Health = target.Health,
                Id = target.Id,
                IsEmbarked = target.IsEmbarked,
                UnitTypeId = target.UnitTypeId,
                Location = targetLocation.Id
            };
            RaiseAttackEvent(new Move()
            {
                x = sourceLocation.X,
                y = sourceLocation.Y,
                tx = targetLocation.X,
                ty = targetLocation.Y,
                UnitInformation = attackingUnitInformation,
                DefendingUnitInformation = defendingUnitInformation,
                MoveType = MoveType.Attack,
                AffectedUnits = uiaffected,
            });

            // Valid moves are checked again after splash has run, and the claim move is made with
            // extraMove = !FinishedMove so that any movement left is kept. It is marked not to be
            // sent over the network.
            if (hasClaimedLocation)
                if (this.GetValidUnitMoves(unit).Contains(this.Map.GetHex(claimedLocation)))
                    this.MoveUnit(unit, this.Map.GetHex(claimedLocation), !unit.FinishedMove, true);
        }

        private bool WillRetaliate(Unit attacker, Unit defender)
        {
            // Only the defender's BaseAttackRange counts, without bonuses. For example, a defender
            // with range 1 attacked from two hexes away does not strike back.
            if (this.Map.ShortestDistanceBetweenTwoHex(this.Map.GetHex(attacker.Location), this.Map.GetHex(defender.Location)) > defender.BaseAttackRange)
                return false;
            else
                return true;
        }

        private bool IsRangedAttack(Hex sourceLocation, Hex targetLocation)
        {
            // Any target that is not a direct neighbour counts as ranged, whatever the attacker's
            // range.
            if (this.Map.NeighboursOf(sourceLocation).ToList().Contains(targetLocation))
                return false;
            else
                return true;
        }

        /// <summary>
        /// The city is found by hex.OwnedByCity among the builder's own cities, so the indexer
        /// throws when the hex does not belong to one of them. A unit already on the hex is pushed
        /// to its first valid move first. If it has none, nothing is built and null is returned.
        /// </summary>
        public Unit BuildUnit(UnitTypeId type, string playerId, string hexId, bool isCityUpgrade, bool doNotSendOverNetwork)
        {
            Unit occupyingUnit = null;
            Unit newUnit = null;
            PlayerBattleContext pc = GetPlayerContext(playerId);
            Hex hex = this.Map.GetHex(hexId);
            City city = pc.Cities[hex.OwnedByCity];

            // Does the current hex already contain a unit?.
            if (!string.IsNullOrEmpty(hex.CurrentUnit))
            {
                occupyingUnit = GetUnit(hex.CurrentUnit);
            }

            if (occupyingUnit != null)
            {
                var moves = this.GetValidUnitMoves(occupyingUnit);
                if (moves.Count > 0)
                {
                    this.MoveUnit(
                        occupyingUnit,
                        moves[0], false, doNotSendOverNetwork);
                    newUnit = city.BuyUnit(pc, this, type, hex, isCityUpgrade);
                }
            }
            else
            {
                newUnit = city.BuyUnit(pc, this, type, hex, isCityUpgrade);
            }

            
            // Raise an event regarding the new unit.
            if (newUnit != null)
            {
                // The new unit's defensive multiplier goes into the event, so listeners can show
                // the defence it gets at its spawn hex.
                BonusResult bonus = this.GetUnitBonus(newUnit, null);
                Move m = new Move()
                {
                    Hexid = hexId,
                    MoveType = MoveType.BuildUnit,
                    PlayerId = playerId,
                    UnitType = type,
                    DoNotSendOverNetwork = doNotSendOverNetwork,
                    UnitInformation = new UnitInformation
                    {
                        UnitTypeId = newUnit.UnitTypeId,
                        IsEmbarked = newUnit.IsEmbarked,
                        Health = newUnit.Health,
                        DefensiveMultiplier = bonus.DefensiveMultiplier
                    }
                };

                this.RaiseBuildUnitEvent(m);
            }
            return newUnit;
        }

        public bool BuildImprovement(ImprovementTypeId improvementTypeId, string hexId, string playerId)
        {
            Hex hex = this.Map.GetHex(hexId);
            PlayerBattleContext player = GetPlayerContext(playerId);
            ImprovementType improvementType = ImprovementType.LookupType(improvementTypeId);
            bool success = false;
            // A movement improvement the player can afford is handled here, and only Roads on a
            // hex without a road succeeds. Every other case is passed to City.BuildImprovement.
            if (improvementType.Type == ImprovmentBaseType.Movement && improvementType.Cost <= player.Treasure)
            {
                if (improvementTypeId == ImprovementTypeId.Roads && !hex.HasRoad)
                {
                    hex.HasRoad = true;
                    player.Treasure -= improvementType.Cost;
                    success = true;
                }
            }
            else
            {
                success = City.BuildImprovement(improvementTypeId, player, hex, this);
            }

            if (success) this.RaiseImprovementEvent(hex.Id, playerId, improvementTypeId);
            return success;
        }

        public void UpgradeCity(string cityId, string playerId, CityUpgradeTypeId upgradeTypeId)
        {
            var pc = this.GetPlayerContext(playerId);
            // cityId is a key of AllEstablishedCities, which is a hex id, and the indexer throws
            // when no city is there.
            var city = this.AllEstablishedCities[cityId];

            city.UpgradeCity(pc, this, upgradeTypeId);
            // The event carries the defensive multiplier of the unit on the city's main hex, or 1
            // when no unit stands there.
            float defensiveMultiplier = 1;
            if (this.Map.GetHex(city.MainHex).CurrentUnit != null)
            {
                BonusResult b = this.GetUnitBonus(this.GetUnit(this.Map.GetHex(city.MainHex).CurrentUnit), null);
                defensiveMultiplier = b.DefensiveMultiplier;
            }
            Move m = new Move()
            {
                Hexid = city.MainHex,
                MoveType = MoveType.UpgradeCity,
                PlayerId = playerId,
                CityUpgradeType = upgradeTypeId,
                UnitInformation = new UnitInformation
                {
                    DefensiveMultiplier = defensiveMultiplier
                }
            };
            this.RaiseUpgradeCityEvent(m);
        }

        public City Capture(string playerId, string hexId)
        {
            City city = null;
            var pc = this.GetPlayerContext(playerId);
            // A player with no cities is making their starting capture. In that case the unit's
            // turn flags are left alone, and the city becomes the starting city with discovery
            // radius 2.
            var isStart = pc.Cities.Count == 0;
            Unit unit = null;
            if (!string.IsNullOrEmpty(hexId))
            {
                var hex = this.Map.GetHex(hexId);
                unit = this.GetUnit(hex.CurrentUnit);

                if (this.AllEstablishedCities.ContainsKey(hexId))
                {
                    var theCity = this.AllEstablishedCities[hexId];
                    // Only a city held by another team is taken. A city of the player's own team
                    // leaves city null, so nothing is raised and null is returned.
                    if (this.GetPlayerContext(theCity.OwnedByPlayer).TeamId != pc.TeamId)
                    {
                        theCity.Capture(pc, this);
                        city = theCity;
                        if (!isStart)
                        {
                            unit.FinishedAttack = true;
                            unit.FinishedMove = true;
                            unit.HasMoved = true;
                            unit.HasAttacked = true;
                        }
                    }
                }
                else
                {
                    // Any hex that is not an established city is passed to City.CaptureVillage.
                    city = City.CaptureVillage(pc, this, hexId);
                    if (!isStart)
                    {
                        unit.FinishedAttack = true;
                        unit.FinishedMove = true;
                        unit.HasAttacked = true;
                        unit.HasMoved = true;
                    }
                }
            }

            if (city != null)
            {
                if (isStart)
                {
                    city.SetAsStartingCity();

                    // discover
                    Hex cityHex = this.Map.GetHex(hexId);
                    DiscoverHexes(cityHex, 2, playerId);
                }

                float defensiveMultiplier = 1;
                if (unit != null)
                {
                    BonusResult bonus = this.GetUnitBonus(unit, null);
                    defensiveMultiplier = bonus.DefensiveMultiplier;
                }
                Move m = new Move()
                {
                    Hexid = hexId,
                    MoveType = MoveType.Capture,
                    PlayerId = playerId,
                    UnitInformation = new UnitInformation
                    {
                        DefensiveMultiplier = defensiveMultiplier
                    }
                };
                this.RaiseCaptureEvent(m);
            }
            return city;
        }

        public void DiscoverHexes(Hex hex, int distance, string playerId)
        {
            // The centre hex is discovered explicitly, as well as the hexes around it within the
            // given distance.
            var hexes = this.Map.GetSurrounding(hex, distance);
            hex.DiscoverHex(playerId, this);
            foreach(Hex h in  hexes)
            {
                h.DiscoverHex(playerId, this);
            }
        }

        public bool IsBattleConcluded(out string playerId)
        {
            playerId = string.Empty;
            // Control of every established city ends any battle type, and it is checked before the
            // type's own rule.
            if (this.Domination(out playerId, false))
            {
                return true;
            }
            else
            {
                switch (this.BattleType)
                {
                    case BattleType.BuildUp:
                        // The limit counts single player turns. With 40 total, the check first
                        // passes after the 40th TurnComplete, when CurrentTurnNumber is 41.
                        if (this.CurrentTurnNumber > this.TotalBattleTurns)
                        {
                            this.MostPoints(out playerId);
                            return true;
                        }
                        break;

                    case BattleType.BuildUp2:
                        // playerId names the points leader even when this returns false.
                        return this.MostPoints(out playerId) > 1000;

                    case BattleType.Conquer:
                        // Ends once a single player owns all the capitals.
                        return this.Domination(out playerId, true);

                    case BattleType.Conquer2:
                        if (this.CurrentTurnNumber > this.TotalBattleTurns)
                        {
                            // The ordering is ascending, so the last player leads with the most
                            // capitals, then points.
                            playerId = this.PlayerCapitalsOrdered().Last().OwningPlayerId;
                            return true;
                        }

                        break;

                    case BattleType.Empire:
                        if (this.CurrentTurnNumber > this.TotalBattleTurns)
                        {
                            // The ordering is ascending, so the last player leads with the most
                            // cities, then points.
                            playerId = this.PlayerCitiesOrdered().Last().OwningPlayerId;
                            return true;
                        }
                        break;

                    case BattleType.Economy:
                        // playerId names the richest player even when this returns false.
                        return this.MostMoney(out playerId) > 250;

                    case BattleType.Economy2:
                        if (this.CurrentTurnNumber > this.TotalBattleTurns)
                        {
                            MostMoney(out playerId);
                            return true;
                        }
                        break;
                    // These types only end through the full domination check above.
                    case BattleType.Free:
                        break;
                    case BattleType.Challenge1vs1:
                        break;
                    case BattleType.Challenge2vs2:
                        break;
                }

                return false;
            }
        }

        /// <summary>
        /// The first player with strictly the most treasure wins, so ties go to the earlier player
        /// in Players. With no players it gives int.MinValue and an empty id.
        /// </summary>
        private int MostMoney(out string playerId)
        {
            playerId = string.Empty;
            int maxtreasure = int.MinValue;
            foreach (PlayerBattleContext pbc in this.Players)
            {
                if (pbc.Treasure > maxtreasure)
                {
                    maxtreasure = pbc.Treasure;
                    playerId = pbc.OwningPlayerId;
                }
            }
            return maxtreasure;
        }

        public List<PlayerBattleContext> PlayerCapitalsOrdered()
        {
            // Sorts players ascending by capital count, then by victory points.
            var orderedPlayers = from player in this.Players
                                 orderby (from city in player.Cities
                                          where city.Value.IsCapital
                                          select city).Count(), player.VictoryPoints
                                 select player;
            // OrderBy is stable, so tied players keep their order in Players, and Last() then
            // picks the later of them.
            return orderedPlayers.ToList();
        }

        /// <summary>
        /// Sorts players ascending by the total number of cities they own, then by victory points,
        /// so the leader is last.
        /// </summary>
        public List<PlayerBattleContext> PlayerCitiesOrdered()
        {
            var orderedPlayers = from player in this.Players
                                 orderby player.Cities.Count(), player.VictoryPoints
                                 select player;
            return orderedPlayers.ToList();
        }

        /// <summary>
        /// The first player with strictly the most victory points wins, so ties go to the earlier
        /// player in Players.
        /// </summary>
        private int MostPoints(out string playerId)
        {
            playerId = string.Empty;
            int maxPoints = int.MinValue;
            foreach (PlayerBattleContext pbc in this.Players)
            {
                if (pbc.VictoryPoints > maxPoints)
                {
                    maxPoints = pbc.VictoryPoints;
                    playerId = pbc.OwningPlayerId;
                }
            }
            return maxPoints;
        }

        /// <summary>
        /// True when every city, or every capital, has the same owner as the first one found. For
        /// example, cities owned by A, A and B give counts 3 and 2, so the result is false. With no
        /// cities it is false.
        /// </summary>
        private bool Domination(out string playerId, bool captitalsOnly)
        {
            playerId = string.Empty;

            if (captitalsOnly)
            {
                var query = from info in AllEstablishedCities.Values
                            where info.IsCapital
                            select info;

                var first = query.FirstOrDefault();

                if (first != null)
                {
                    var second = from info in query
                                 where info.OwnedByPlayer == first.OwnedByPlayer
                                 select info;

                    if (query.Count() == second.Count())
                    {
                        playerId = first.OwnedByPlayer;
                        return true;
                    }
                }
            }
            else
            {
                var first = AllEstablishedCities.Values.FirstOrDefault();
                if (first != null)
                {
                    var second = from info in AllEstablishedCities.Values
                                 where info.OwnedByPlayer == first.OwnedByPlayer
                                 select info;

                    if (AllEstablishedCities.Values.Count() == second.Count())
                    {
                        playerId = first.OwnedByPlayer;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The order of steps matters. Idle units of the outgoing player heal before their flags
        /// are cleared in the same pass. Area healing then applies to every living unit. Income
        /// goes to the outgoing player, the turn passes, and a new history list opens before the
        /// event. The end check runs on the increased turn number.
        /// </summary>
        public void TurnComplete()
        {
            // Update the health if they have not moved.
            // Give income
            // setup for next turn.
            PlayerBattleContext previousPlayer = this.GetPlayerContext(this.CurrentPlayer);

            this.CurrentTurnNumber++;

            foreach (Unit u in Units.Where(u => !u.IsDestroyed))
            {
                if (u.OwningPlayer == previousPlayer.OwningPlayerId && !u.HasAttacked && !u.HasMoved)
                {
                    this.HealUnit(u);
                }

                BonusResult bonus = this.GetUnitBonus(u, null);

                // Area heal from teammates' effects is applied on top of any resting heal, capped
                // at HealthMax by HealUnit.
                if (bonus.HealBonus > 0)
                    HealUnit(u, (int)Math.Floor(bonus.HealBonus));

                u.FinishedMove = false;
                u.FinishedAttack = false;
                u.HasMoved = false;
                u.HasAttacked = false;
            }
            for (int i = 0; i < this.Players.Count; i++)
            {
                if (previousPlayer == this.Players[i])
                {
                    // After the last player in the list, the turn wraps back to index 0.
                    if (i + 1 >= this.Players.Count)
                        this.CurrentPlayer = this.Players[0].OwningPlayerId;
                    else
                        this.CurrentPlayer = this.Players[i + 1].OwningPlayerId;

                    foreach (City c in this.Players[i].Cities.Values)
                    {
                        this.Players[i].Treasure += c.GetIncome(this);
                    }
                }
            }
            // Opened before the event, so handlers already see an empty list for the next turn.
            this.MoveHistory.Add(new List<Move>());
            this.RaiseTurnCompletedEvent(previousPlayer);

            string winnningplayerId;
            // Runs after every turn, so BattleWinner is set and the completion event is raised
            // each time an end condition holds.
            if (this.IsBattleConcluded(out winnningplayerId))
            {
                this.BattleWinner = winnningplayerId;
                this.RaiseBattleComplete(winnningplayerId);
            }
        }
    }
}

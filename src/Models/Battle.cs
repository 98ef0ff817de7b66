/*
 * Data classes for battles, with only auto-properties and no logic: joining and creating battles,
 * deploying units, submitting moves and asking for game state, plus replies that name a battle.
 * Ids are strings throughout. List and dictionary properties stay null until a caller assigns
 * them.
 */
using System.Collections.Generic;

namespace SelreNix.Core.Models
{
    public class JoinGame
    {
        public string PlayerId { get; set; }
        
        public string PlayerName { get; set; }

        public string BattleId { get; set; }
        
        public KingdomTypeId KingdomTypeId { get; set; }
    }
    
    /// <summary>
    /// Nothing here checks NumberOfPlayers or Turns, so zero or negative values pass through
    /// unchanged. ChallengedPlayers is a plain string-to-string map.
    /// </summary>
    public class CreateBattle
    {
        public string PlayerId { get; set; }
        public int NumberOfPlayers { get; set; }
        public Dictionary<string, string> ChallengedPlayers { get; set; }
        public KingdomTypeId KingdomTypeId { get; set; }
        public MapSettings MapSettings { get; set; }
        public BattleType BattleType { get; set; }
        public int Turns { get; set; }
    }

    public class BattleCreated
    {
        public string PlayerId { get; set; }
        public string BattleId { get; set; }
    }

    public class JoinedBattle
    {
        public string BattleId { get; set; }
    }

    /// <summary>
    /// Unit and Location are free strings, paired with the UnitTypeId key that
    /// UnitType.LookupUnitType accepts.
    /// </summary>
    public class Deployment
    {
        public string Unit { get; set; }
        public string Location { get; set; }
        public UnitTypeId UnitTypeId { get; set; }
    }

    public class DeployUnits
    {
        public string GameId { get; set; }
        public string PlayerId { get; set; }
        public List<Deployment> Deployments { get; set; }
    }

    public class UnitsDeployed
    {
        public string BattleId { get; set; }
    }

    /// <summary>
    /// Moves holds Move objects, and it stays null if never set.
    /// </summary>
    public class PlayerMoves
    {
        public string BattleId { get; set; }
        public string PlayerId { get; set; }
        public List<Core.Models.Move> Moves { get; set; }
    }

    public class MovesCompleted
    {
        public string BattleId { get; set; }
        public string PlayerId { get; set; }
    }

    public class GetGameState
    {
        public string PlayerId { get; set; }
        public string BattleId { get; set; }
    }

    /// <summary>
    /// Has the same two properties as GetGameState, so only the type tells them apart.
    /// </summary>
    public class GetGameStateSummary
    {
        public string PlayerId { get; set; }
        public string BattleId { get; set; }
    }
}

/*
 * Holds the state of one map cell: coordinates, terrain type, occupant, owning city, resource,
 * improvement, road and the players who have discovered it. MovementCost takes the terrain cost
 * from HexType unless a road overrides it. DiscoverHex marks a player's whole team as having seen
 * the cell.
 */
using System;
using System.Collections.Generic;

namespace SelreNix.Core
{
    public class Hex
    {
        public int X { get; set; }
        public int Y { get; set; }
        public string CurrentUnit { get; set; }
        public HexTypeId HexTypeId { get; set; }
        public bool IsObjective { get; set; }
        public int ObjectiveValue { get; set; }
        public string OwnedByCity { get; set; }
        public ResourceTypeId Resource { get; set; }
        public ImprovementTypeId BuiltImprovement { get; set; }
        public bool HasRoad { get; set; }
        public bool AdjacencyBonusExploited { get; set; }
        
        public List<string> DiscoveredByPlayers { get; set; } = new List<string>();
        
        public Hex()
        {

        }

        /// <summary>
        /// Built from X and Y on each read, for example "3:7" for X=3 and Y=7. It is left out of
        /// JSON, so only the coordinates are serialized.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Id
        {
            get
            {
                return X.ToString() + ":" + Y.ToString();
            }
        }

        public float MovementCost
        {
            get
            {
                // A road gives 0.5 whatever the terrain, so even a mountain hex costs 0.5 with a
                // road.
                if (HasRoad)
                    return 0.5f;
                else
                {
                    HexType hexType = HexType.LookupHexType(HexTypeId);
                    return hexType.MovementCost;
                }
            }
        }

        public void DiscoverHex(string playerId, Battle battle)
        {
            List<string> team = battle.GetTeam(playerId);
            foreach(string teamPlayerId in team)
            {
                // Skips players already listed, so each id appears at most once even when the same
                // team discovers the hex repeatedly.
                if (!DiscoveredByPlayer(teamPlayerId))
                    DiscoveredByPlayers.Add(teamPlayerId);
            }
        }

        public bool DiscoveredByPlayer(string playerId)
        {
            return DiscoveredByPlayers.Contains(playerId);
        }
    }
}

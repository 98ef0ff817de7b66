/*
 * Answers a player's technology questions during a battle: what a technology costs, whether it is
 * unlocked or can be bought, and which units, improvements and terrain types the player's owned
 * technologies open up. Every method is static and reads definitions through
 * TechnologyType.LookupTechnologyType, combining them with the player's PlayerBattleContext (owned
 * Technologies, Treasure, Cities and kingdom). GetAllTechnologies filters the catalogue by
 * kingdom. It feeds GetPlayersUnlockedTechnologies and the disregard mode of
 * GetAllImprovementsAvailable, which in turn feeds the per-hex check
 * GetAllImprovementsAvailableForHex. The methods only read the context and return newly built
 * lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelreNix.Core
{
    public class Technology
    {
        /// <summary>
        /// Three conditions must all hold: the current price fits in Treasure, at least one
        /// prerequisite is owned, and the player does not already own the technology. The price is
        /// computed first, so it is evaluated even for technologies that fail the other two checks.
        /// </summary>
        public static bool IsTechnologyAvailableForPurchase(PlayerBattleContext pbc, TechnologyTypeId tech)
        {
            return CurrentPriceOfTechnology(pbc, tech) <= pbc.Treasure && IsTechnologyUnlocked(pbc, tech) && (!pbc.Technologies.Contains(tech));
        }

        /// <summary>
        /// A technology is unlocked when the player owns any one of its prerequisites, not all of
        /// them. For example, Archery lists MountainClimbing and Farming, so owning either is
        /// enough. A technology that lists TechnologyTypeId.Starting counts as unlocked for every
        /// player, whatever they own. A technology with an empty prerequisite list can never pass
        /// this check.
        /// </summary>
        public static bool IsTechnologyUnlocked(PlayerBattleContext pbc, TechnologyTypeId tech)
        {
            TechnologyType tt = TechnologyType.LookupTechnologyType(tech);
            var dependenciesFulfilled = pbc.Technologies.Intersect(tt.UnlockedByTechnologies);
            bool isUnlocked = dependenciesFulfilled.Count() > 0 || (tt.UnlockedByTechnologies.Contains(TechnologyTypeId.Starting));

            return isUnlocked;
        }

        /// <summary>
        /// The price starts at -1, adds each city's TechCostFactor, is clamped at 0, and is then
        /// multiplied by the tier factor, floored and added to BaseCost. So the first city's factor
        /// of 1 is absorbed, and only further cities raise the price. For example, cities with
        /// factors 0.5 and 1.0 give -1 + 1.5 = 0.5; at tier 2 (factor 2) this becomes floor(1.0) =
        /// 1, so a BaseCost of 6 costs 7.
        /// </summary>
        public static int CurrentPriceOfTechnology(PlayerBattleContext pbc, TechnologyTypeId tech)
        {
            TechnologyType tt = TechnologyType.LookupTechnologyType(tech);

            float accumulatedDiscount = -1;

            foreach (KeyValuePair<string, City> city in pbc.Cities)
            {
                accumulatedDiscount += city.Value.TechCostFactor;
            }

            // With no cities, or with factors summing to less than 1, the sum stays negative and
            // is clamped here, so the price never drops below BaseCost.
            if (accumulatedDiscount < 0)
                accumulatedDiscount = 0;

            // The tier must be a key of TierMultiplierCost (1 to 3). A tier-0 entry would make the
            // dictionary indexer throw KeyNotFoundException.
            float tierMultiplierCost = TechnologyType.TierMultiplierCost[tt.Tier];

            int costReductionTech = (int)System.Math.Floor(accumulatedDiscount * tierMultiplierCost);
            return costReductionTech + tt.BaseCost;
        }

        /// <summary>
        /// Collects the units unlocked by every owned technology, keeping only those whose UnitType
        /// has the requested purchase type. Each unit appears once, in the order it is first met
        /// while walking pbc.Technologies.
        /// </summary>
        public static List<UnitTypeId> GetAllUnitsAvailable(PlayerBattleContext pbc, UnitPurchaseType unitPurchaseType)
        {
            List<UnitTypeId> units = new List<UnitTypeId>();
            foreach (TechnologyTypeId tech in pbc.Technologies)
            {
                TechnologyType tt = TechnologyType.LookupTechnologyType(tech);
                foreach (UnitTypeId unitType in tt.UnlockUnits)
                {
                    var ut = UnitType.LookupUnitType(unitType);
                    if (!units.Contains(unitType) && ut.PurchaseType == unitPurchaseType)
                        units.Add(unitType);
                }
            }
            return units;
        }

        /// <summary>
        /// When disregardPlayersTechnologies is true, the list comes from every technology the
        /// player's kingdom may ever research rather than from those owned. Duplicates such as
        /// Port, which both Sailing and Exploration unlock, appear only once.
        /// </summary>
        public static List<ImprovementTypeId> GetAllImprovementsAvailable(PlayerBattleContext pbc, bool disregardPlayersTechnologies)
        {
            List<ImprovementTypeId> improvements = new List<ImprovementTypeId>();

            List<TechnologyTypeId> techs;

            if (disregardPlayersTechnologies)
                techs = GetAllTechnologies(pbc);
            else
                techs = pbc.Technologies;

            foreach (TechnologyTypeId tech in techs)
            {
                TechnologyType tt = TechnologyType.LookupTechnologyType(tech);
                foreach (ImprovementTypeId improvement in tt.UnlockImprovements)
                {
                    if (!improvements.Contains(improvement))
                        improvements.Add(improvement);
                }
            }

            return improvements;
        }

        /// <summary>
        /// Builds the union of terrain types unlocked by owned technologies, without duplicates. A
        /// technology that is not owned adds nothing, even if it lists a terrain type.
        /// </summary>
        public static List<HexTypeId> GetAllUnlockedTerrainTypes(PlayerBattleContext pbc)
        {
            List<HexTypeId> terrainTypeIds = new List<HexTypeId>();
            foreach (TechnologyTypeId tech in pbc.Technologies)
            {
                TechnologyType tt = TechnologyType.LookupTechnologyType(tech);
                foreach (HexTypeId terrainType in tt.UnlockTerrainTypes)
                {
                    if (!terrainTypeIds.Contains(terrainType))
                        terrainTypeIds.Add(terrainType);
                }
            }
            return terrainTypeIds;

        }

        /// <summary>
        /// Narrows the accessible improvements to those allowed on this hex. An empty
        /// CanBeBuiltOnHexes means any hex type. Every non-movement type also needs the hex to
        /// resolve to one of the player's cities and to have no built improvement. Harvest and
        /// Exploit additionally need the hex resource in their resource list. Adjacency needs a
        /// qualifying neighbour. When the city lookup returns null, only the movement type can
        /// pass.
        /// </summary>
        public static List<ImprovementTypeId> GetAllImprovementsAvailableForHex(PlayerBattleContext pbc, Battle battle, Hex hex, bool disregardPlayersTechnologies)
        {
            List<ImprovementTypeId> improvements = new List<ImprovementTypeId>();
            List<ImprovementTypeId> accessibleImprovements = Technology.GetAllImprovementsAvailable(pbc, disregardPlayersTechnologies);

            foreach (ImprovementTypeId improvementId in accessibleImprovements)
            {
                ImprovementType it = ImprovementType.LookupType(improvementId);

                if (!improvements.Contains(improvementId) && (it.CanBeBuiltOnHexes.Count == 0 || it.CanBeBuiltOnHexes.Contains(hex.HexTypeId)))
                {
                    bool canBuildOnHex = false;

                    City targettedCity = City.GetPlayerCityByHex(pbc, hex, battle);

                    if (targettedCity != null)
                    {
                        // Is it a Harvest?
                        if (it.Type == ImprovmentBaseType.Harvest)
                        {
                            if (it.HarvestResource.Contains(hex.Resource) && hex.BuiltImprovement == ImprovementTypeId.None)
                                canBuildOnHex = true;
                        }
                        // Is it an Exploit?
                        else if (it.Type == ImprovmentBaseType.Exploit && it.ExploitResource.Contains(hex.Resource) && hex.BuiltImprovement == ImprovementTypeId.None)
                            canBuildOnHex = true;
                        // Is it a Building?
                        else if (it.Type == ImprovmentBaseType.Building && hex.BuiltImprovement == ImprovementTypeId.None)
                            canBuildOnHex = true;
                        // Is it an Adjacency
                        else if (it.Type == ImprovmentBaseType.Adjacency && hex.BuiltImprovement == ImprovementTypeId.None)
                        {
                            // Looks at the ring of radius 1. A neighbour counts only if its owning
                            // city belongs to this player and holds an improvement listed in
                            // AdjacencyBonus. One such neighbour is enough. The city name must be
                            // a key of AllEstablishedCities for the indexer to succeed.
                            IEnumerable<Hex> surroundingHexes = battle.Map.GetSurrounding(hex, 1);
                            foreach (Hex surroundingHex in surroundingHexes)
                            {
                                if (!string.IsNullOrEmpty(surroundingHex.OwnedByCity) && battle.AllEstablishedCities[surroundingHex.OwnedByCity].OwnedByPlayer == pbc.OwningPlayerId)
                                {
                                    if (it.AdjacencyBonus.Contains(surroundingHex.BuiltImprovement))
                                        canBuildOnHex = true;
                                }
                            }
                        }
                    }
                    // Is it a Road
                    if ((targettedCity != null || string.IsNullOrEmpty(hex.OwnedByCity)) && it.Type == ImprovmentBaseType.Movement && !hex.HasRoad)
                        canBuildOnHex = true;

                    // The movement (road) check runs outside the city block and can set the flag
                    // on its own. So a road is offered on an unowned hex, or on one of the
                    // player's city hexes, whenever the hex has no road yet, whatever the other
                    // types decided.
                    if (canBuildOnHex)
                        improvements.Add(improvementId);
                }
            }
            return improvements;
        }

        /// <summary>
        /// An empty OnlyAvailableForKingdoms means every kingdom may research the technology.
        /// Otherwise only a ruler of a listed kingdom sees it, which is how each coloured starting
        /// technology stays with its own kingdom.
        /// </summary>
        public static List<TechnologyTypeId> GetAllTechnologies(PlayerBattleContext pbc)
        {
            List<TechnologyTypeId> allTechnologies = new List<TechnologyTypeId>();
            foreach (KeyValuePair<TechnologyTypeId, TechnologyType> entry in TechnologyType.TechnologyTypes)
            {
                if (entry.Value.OnlyAvailableForKingdoms.Count == 0 || entry.Value.OnlyAvailableForKingdoms.Contains(pbc.RulerOfKingdom))
                    allTechnologies.Add(entry.Key);
            }
            return allTechnologies;
        }

        /// <summary>
        /// Lists the kingdom-eligible technologies that the player doesn't own yet but has
        /// unlocked. With affordable set, it also drops those priced above Treasure: with Treasure
        /// 6, a tier-1 technology at base cost 5 stays and a tier-3 one at 7 is skipped. Tier-0
        /// entries list no prerequisites, so they fail the unlock check before any price is
        /// computed.
        /// </summary>
        public static List<TechnologyTypeId> GetPlayersUnlockedTechnologies(PlayerBattleContext pbc, bool affordable)
        {
            List<TechnologyTypeId> players_unlocked_technologies = new List<TechnologyTypeId>();
            foreach (TechnologyTypeId tech_enum in GetAllTechnologies(pbc))
            {
                if (!pbc.Technologies.Contains(tech_enum))
                {
                    if (IsTechnologyUnlocked(pbc, tech_enum))
                    {
                        if (affordable && pbc.Treasure < CurrentPriceOfTechnology(pbc, tech_enum))
                            continue;
                        else
                            players_unlocked_technologies.Add(tech_enum);
                    }
                }
            }
            return players_unlocked_technologies;
        }
    }
}

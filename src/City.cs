using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreNix.Core
{
    /// <summary>
    /// A city on the map, keyed by its main hex id. It tracks the owner, the hexes it claims,
    /// population and level, and the effects of upgrades bought at each level-up.
    /// </summary>
    public class City
    {
        #region Properties
        public string Name { get; set; }

        public string ID { get; set; }

        public string OwnedByPlayer { get; set; }

        public string MainHex { get; set; }

        public int Population { get; set; }

        public int Level { get; set; }

        public bool HasCityWall { get; set; }

        public bool HasCustomHouse { get; set; }

        public bool HasExpanded { get; set; }

        public bool IsCapital { get; set; }

        public bool IsUpgradesAvailable
        {
            get
            {
                // True while a level-up is waiting to be spent on an upgrade. Each level reached
                // adds one entry.
                return _upgradesAvailable.Count > 0;
            }
        }

        public int Income { get; set; }

        public List<string> HexesOwnedByCity { get; set; } = new List<string>();

        public float DefensiveMultiplier { get; set; } = 1.5f;
        #endregion

        #region CityUpgradeProperties
        /// <summary>
        /// Set by the first upgrade bought from the level-3 tier. It then limits which upgrades are
        /// valid at later levels.
        /// </summary>
        public UpgradeBranch UpgradeBranchChoosen = UpgradeBranch.None;

        public List<CityUpgradeTypeId> IncomeForBuildingCityUpgrades = new List<CityUpgradeTypeId>();

        public float TechCostFactor = 1.0f;

        public List<UnitTypeId> VeterancyForUnits = new List<UnitTypeId>();

        public float CityRangedAttack = 0;

        public int LootForUnitsFromCity = 0;

        public int UnitPriceReduction = 0;

        public bool LeaderSpawned = false;
        #endregion

        #region FIELDS

        /// <summary>
        /// Population a city needs to leave each level: index Level - 1 holds that level's
        /// threshold. Level 1 needs 2, level 2 needs 5. Past level 13 there is no entry, so
        /// GetLevelUpPopulation throws and growth raises no further level.
        /// </summary>
        private int[] _upgradePopulationThresholds = new int[] { 2, 5, 9, 14, 20, 27, 35, 44, 54, 65, 77, 90, 104 };

        private Queue<int> _upgradesAvailable = new Queue<int>();

        #endregion

        #region constructors
        /// <summary>
        /// creates a city for now.
        /// </summary>
        public City()
        {
        }

        /// <summary>
        /// Registers the city in the battle under its hex id. Add throws if that hex already has a
        /// city.
        /// </summary>
        public City(string hexId, Battle battle)
        {
            this.ID = hexId;
            this.MainHex = hexId;
            this.Level = 1;
            this.Income = 0;
            battle.AllEstablishedCities.Add(hexId, this);
        }
        #endregion

        #region   Game methods
        /// <summary>
        /// Get income from city.
        /// </summary>
        /// <param name="battle"></param>
        /// <returns></returns>
        public int GetIncome(Battle battle)
        {
            return Income + GetCityImprovementIncome(battle);
        }

        /// <summary>
        /// Takes the level of the city and returns the number of population it will need to reach to level up.
        /// </summary>
        /// <returns></returns>
        public int GetLevelUpPopulation()
        {
            // Throws once Level is above the length of the threshold table.
            return _upgradePopulationThresholds[this.Level - 1];
        }

        public int GetLevelUpPopulation(int level)
        {
            return _upgradePopulationThresholds[level - 1];
        }

        /// <summary>
        /// Checks to see if a player is eligible to harvest from a hex on the map
        /// </summary>
        /// <param name="hex"></param>
        /// <param name="pbc"></param>
        /// <param name="battle"></param>
        /// <returns></returns>
        public static bool PlayerCanHarvestHex(Hex hex, PlayerBattleContext pbc, Battle battle)
        {
            if (!string.IsNullOrEmpty(hex.OwnedByCity) && hex.Resource != ResourceTypeId.None)
            {
                var rsource = ResourceType.LookupResourceType(hex.Resource);
                var city = battle.AllEstablishedCities[hex.OwnedByCity];
                // A non-null result means an improvement must be built before the resource can be
                // harvested.
                var improvmentRequired = Resource.IsResourceEnabled(pbc, hex.Resource, hex);

                if (improvmentRequired != null)
                {
                    // need to build an improvement first
                    return false;
                }

                if (city.OwnedByPlayer != pbc.OwningPlayerId)
                {
                    // only the player who owns the city can harvest a resource
                    return false;
                }

                else if (improvmentRequired != null && pbc.Treasure <= improvmentRequired.Cost)
                {
                    // doesnt have the gold
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Get the city of the player the owns the hex
        /// </summary>
        /// <param name="pbc"></param>
        /// <param name="hex"></param>
        /// <param name="battle"></param>
        /// <returns></returns>
        public static City GetPlayerCityByHex(PlayerBattleContext pbc, Hex hex, Battle battle)
        {
            City city = null;

            // Returns a city only when the hex is owned by a known city that belongs to this
            // player, and null otherwise.
            if (!string.IsNullOrEmpty(hex.OwnedByCity) && battle.AllEstablishedCities.ContainsKey(hex.OwnedByCity) && battle.AllEstablishedCities[hex.OwnedByCity].OwnedByPlayer == pbc.OwningPlayerId)
            {
                city = battle.AllEstablishedCities[hex.OwnedByCity];
            }

            return city;
        }

        /// <summary>
        /// Buys a unit for the player in a particular city on a particular hex
        /// <param name="type"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        /// </summary>
        public Unit BuyUnit(PlayerBattleContext pbc, Battle battle, UnitTypeId type, Hex buyLocation, bool IsCityUpgrade)
        {
            var unitType = UnitType.LookupUnitType(type);
            // The price is the unit cost minus this city's Workshop reduction. The city must also
            // be below its supply cap, e.g. Level 2 allows 3 live units. A unit granted by a city
            // upgrade is free and takes the branch below.
            if (!IsCityUpgrade && pbc.Treasure >= (unitType.Cost - this.UnitPriceReduction) && this.UnitsSuppliedByCity(battle).Count < this.CurrentUnitSupplyCapacity())
            {                
                var unit = Unit.CreateUnit(type, pbc, this.ID, VeterancyForUnits.Contains(type));
                battle.DeployUnit(unit, buyLocation);
                // The reduced price is charged after the unit is deployed.
                pbc.Treasure -= (unitType.Cost - this.UnitPriceReduction);

                // A bought unit cannot move or attack on the turn it appears.
                unit.FinishedAttack = true;
                unit.FinishedMove = true;
                unit.HasAttacked = true;
                unit.HasMoved = true;

                return unit;
            }
            else if (IsCityUpgrade == true)
            {
                var unit = Unit.CreateUnit(type, pbc, this.ID, VeterancyForUnits.Contains(type));
                battle.DeployUnit(unit, buyLocation);
                if (unitType.PurchaseType == UnitPurchaseType.LeaderCityBonus)
                    LeaderSpawned = true;
                unit.FinishedAttack = true;
                unit.FinishedMove = true;
                unit.HasAttacked = true;
                unit.HasMoved = true;

                return unit;
            }
            else
            {
                // can't buy the unit because they player doesnt have enough gold for it
                return null;
            }
        }

        /// <summary>
        /// Get all the units supplied by this city.
        /// </summary>
        /// <param name="battle"></param>
        /// <returns></returns>
        public List<Unit> UnitsSuppliedByCity(Battle battle)
        {
            var units = new List<Unit>();

            var pbc = battle.GetPlayerContext(this.OwnedByPlayer);

            // Units that are destroyed are left out, so they free up supply capacity.
            foreach (var u in pbc.Units)
            {
                if (u.IsDestroyed == false && u.SuppliedByCity == this.ID)
                    units.Add(u);
            }
            return units;
        }
        /// <summary>
        /// Captures a un-owned city and puts it into the hands of the
        /// player who owns the hex the unit currently resides in
        /// </summary>
        /// <param name="pbc"></param>
        /// <param name="battle"></param>
        public void Capture(PlayerBattleContext pbc, Battle battle)
        {
            // Only a hostile capture does this. A city with no owner, or one the player already
            // owns, skips it.
            if (!string.IsNullOrEmpty(this.OwnedByPlayer) && this.OwnedByPlayer != pbc.OwningPlayerId)
            {
                // the city is already owned by another player, so first remove ownership
                var originalOwner = battle.GetPlayerContext(this.OwnedByPlayer);
                // Ownership is removed from the old owner before the city is added to the new one.
                originalOwner.RemoveCityOwnership(this);

                // the capturing player discovers the hexes owned by the city
                foreach (var hex in this.HexesOwnedByCity)
                {
                    var tempHex = battle.Map.GetHex(hex);
                    tempHex.DiscoverHex(pbc.OwningPlayerId, battle);
                }
            }

            this.OwnedByPlayer = pbc.OwningPlayerId;
            pbc.AddCityOwnership(this);

            // Only cities below level 2 are renamed and claim territory, so a grown city keeps its
            // name, hexes and income when captured.
            if (this.Level < 2) // capital and villages don't get subsequent name changes
            {
                // name the city
                var kingdom = KingdomType.LookupType(pbc.RulerOfKingdom);
                // When the kingdom's name list runs out, the city is numbered by the city count,
                // e.g. "City 7".
                if (pbc.Cities.Count > kingdom.CityNames.Count)
                    this.Name = "City " + (pbc.Cities.Count).ToString();
                else
                    this.Name = kingdom.CityNames[pbc.Cities.Count - 1];

                // set the hexes the city owns
                battle.Map.GetHex(this.MainHex).OwnedByCity = this.MainHex;
                // A recaptured level-1 city still holds its hexes and its capture income, so
                // neither is added again.
                bool isFirstCapture = !this.HexesOwnedByCity.Contains(this.MainHex);
                if (isFirstCapture)
                    this.HexesOwnedByCity.Add(this.MainHex);

                this.CaptureHexesAroundCity(pbc, battle, 1);

                if (isFirstCapture)
                    this.Income = this.Income + 1;
            }
        }

        /// <summary>
        /// Claims only hexes that no city owns yet. Hexes held by other cities are left alone, and
        /// newly claimed hexes are made visible to the owner.
        /// </summary>
        private void CaptureHexesAroundCity(PlayerBattleContext pbc, Battle battle, int distanceFromCity)
        {
            var hexes = battle.Map.GetSurrounding(battle.Map.GetHex(this.MainHex), distanceFromCity);
            foreach (var h in hexes)
            {
                if (string.IsNullOrEmpty(h.OwnedByCity))
                {
                    h.OwnedByCity = this.MainHex;
                    this.HexesOwnedByCity.Add(h.Id);
                    // also auto discover the hex

                    if (!h.DiscoveredByPlayer(pbc.OwningPlayerId))
                        h.DiscoveredByPlayers.Add(pbc.OwningPlayerId);
                }
            }
        }

        /// <summary>
        /// Captures a village (barbarian hex) and 'upgrades' it to a city
        /// </summary>
        /// <param name="pbc"></param>
        /// <param name="battle"></param>
        /// <param name="hexId"></param>
        /// <returns></returns>
        public static City CaptureVillage(PlayerBattleContext pbc, Battle battle, string hexId)
        {            
            // The village becomes a new level-1 city on its hex. This throws if a city is already
            // registered there.
            var city = new City(hexId, battle);

            city.Capture(pbc, battle);

            return city;
        }


        /// <summary>
        /// Sets a city to be the capital of a kingdom.
        /// </summary>
        public void SetAsStartingCity()
        {
            this.IsCapital = true;
            // A capital earns one extra income on top of the income from capture.
            this.Income = this.Income + 1;
        }

        /// <summary>
        /// This is a call to update the list of newly harvested hexesand check if any will result in building an improvement.
        /// </summary>
        /// <param name="improvementTypeId"></param>
        /// <param name="hex"></param>
        /// <param name="pbc"></param>
        /// <param name="battle"></param>
        /// <returns></returns>
        public static bool Harvest(ImprovementTypeId improvementTypeId, Hex hex, PlayerBattleContext pbc, Battle battle)
        {
            // city is null when the hex is not in one of this player's cities. In that case the
            // harvest fails and nothing is spent.
            var city = GetPlayerCityByHex(pbc, hex, battle);
            var improvementBuilt = ImprovementType.LookupType(improvementTypeId);
            var resourceType = ResourceType.LookupResourceType(hex.Resource);
            if (improvementBuilt.Type == ImprovmentBaseType.Harvest &&
                city != null &&
                improvementBuilt.Cost <= pbc.Treasure
                )
            {
                // we decrement the gold the cost of the buildin (check for enough gold before the call)
                pbc.Treasure -= improvementBuilt.Cost;
                // we populate the city with the new pepole if there is a building bonus
                city.GrowPopulation(improvementBuilt.PopulationBonus);
                // we give the player the profits of the harvest
                pbc.Treasure += improvementBuilt.DirectIncome;
                // we clear the resource from the map
                hex.Resource = ResourceTypeId.None;

                return true;
            }
            return false;
        }

        /// <summary>
        /// This method grows the population of a city.
        /// </summary>
        /// <param name="PopulationGrowth"></param>
        private void GrowPopulation(int PopulationGrowth)
        {
            // growing the city up to the required level
            for (int i = 0; i < PopulationGrowth; i++)
            {
                this.Population += 1;
                // Checks one person at a time so that a large bonus can raise several levels. Each
                // level reached gives +1 income and queues one upgrade; past the last threshold the
                // city only grows in population.
                if (this.Level <= _upgradePopulationThresholds.Length && _upgradePopulationThresholds[this.Level - 1] <= this.Population)
                {
                    this.Level += 1;
                    this.Income = this.Income + 1;
                    _upgradesAvailable.Enqueue(this.Level);
                }
            }
        }

        /// <summary>
        /// Get the current unit capacity of the city
        /// </summary>
        /// <returns></returns>
        public int CurrentUnitSupplyCapacity()
        {
            // The supply cap is one more than the level, e.g. a level-3 city supplies 4 units.
            return this.Level + 1;
        }


        /// <summary>
        /// Gets all the available upgrades of the city at its current level
        /// </summary>
        /// <returns></returns>
        public List<CityUpgradeTypeId> GetCurrentlyAvailableUpgrades(PlayerBattleContext pbc)
        {
            var upgradesAvail = new List<CityUpgradeTypeId>();

            if (IsUpgradesAvailable)
            {
                // Upgrades are offered for the oldest level-up not yet spent, not for the city's
                // current level.
                var level = _upgradesAvailable.Peek();
                return CityUpgradeType.GetValidUpgrades(level, this.UpgradeBranchChoosen);
            }

            return upgradesAvail;
        }

        public void UpgradeCity(PlayerBattleContext pbc, Battle battle, CityUpgradeTypeId upgrade)
        {
            var newUpgrade = CityUpgradeType.LookupUpgradeType(upgrade);
            // A level-3 upgrade fixes the branch for all later choices.
            if (newUpgrade.UnlockedAtLevel == 3)
                UpgradeBranchChoosen = newUpgrade.UpgradeBranch;

            var ListOfUnits = Technology.GetAllUnitsAvailable(pbc, UnitPurchaseType.LeaderCityBonus);
            // A capital that has not yet spawned a leader gets the leader unit whose unlock level
            // matches this upgrade's level.
            if (this.IsCapital == true && LeaderSpawned == false)
            {
                foreach (UnitTypeId element in ListOfUnits)
                {
                    var type = UnitType.LookupUnitType(element);
                    if (type.UnlockLevel == newUpgrade.UnlockedAtLevel)
                        battle.BuildUnit(element, pbc.OwningPlayerId, MainHex, true, true);
                }
            }

            // The shared effects are applied first. The population they add can queue further
            // level-ups before this one is dequeued.
            ApplyUpgrade(newUpgrade, pbc, battle);

            switch (upgrade)
            {
                case CityUpgradeTypeId.IncomeGrowth1:
                    // only recived direct impacts
                    break;
                case CityUpgradeTypeId.Explorer:
                    battle.Map.DiscoverHexesRadius(pbc.OwningPlayerId, this.MainHex, newUpgrade.ExploreRadiusHexes, battle);
                    break;
                case CityUpgradeTypeId.CityWall:
                    this.HasCityWall = true;
                    break;
                case CityUpgradeTypeId.Coins1:
                    pbc.Treasure += newUpgrade.Coins;
                    break;
                case CityUpgradeTypeId.PopulationGrowth1:
                    break;
                case CityUpgradeTypeId.Expansion:

                    this.CaptureHexesAroundCity(pbc, battle, 2);
                    break;
                case CityUpgradeTypeId.BonusUnit1:
                    break;
                case CityUpgradeTypeId.TradingPost:
                    IncomeForBuildingCityUpgrades.Add(upgrade);
                    break;
                case CityUpgradeTypeId.Workshop:
                    UnitPriceReduction += newUpgrade.UnitsPriceReduction;
                    break;
                case CityUpgradeTypeId.Library:
                    TechCostFactor = newUpgrade.TechTreeEffect;
                    break;
                case CityUpgradeTypeId.Embassy:
                    battle.Map.DiscoverHexesRadius(pbc.OwningPlayerId, this.MainHex, newUpgrade.ExploreRadiusHexes, battle);
                    break;
                case CityUpgradeTypeId.CityWall2:
                    HasCityWall = true;
                    break;
                case CityUpgradeTypeId.Lighthouse:
                    VeterancyForUnits.AddRange(newUpgrade.VeterancyUnitTypes);
                    break;
                case CityUpgradeTypeId.Stable:
                    VeterancyForUnits.AddRange(newUpgrade.VeterancyUnitTypes);
                    break;
                case CityUpgradeTypeId.Throne:
                    LootForUnitsFromCity += newUpgrade.LootBonus;
                    break;
                case CityUpgradeTypeId.Artillery:
                    CityRangedAttack += newUpgrade.CityRangedAttack;
                    break;
                case CityUpgradeTypeId.ArcheryRange:
                    VeterancyForUnits.AddRange(newUpgrade.VeterancyUnitTypes);
                    break;
                case CityUpgradeTypeId.Barracks:
                    VeterancyForUnits.AddRange(newUpgrade.VeterancyUnitTypes);
                    break;
                default:
                    break;
            }
            // Uses up the level-up this upgrade spent. Dequeue throws if no level-up is waiting.
            _upgradesAvailable.Dequeue();
        }

        /// <summary>
        /// This is a method to update all city attributes based on improvement generic effects.
        /// </summary>
        /// <param name="upgrade"></param>
        /// <param name="pbc"></param>
        /// <param name="battle"></param>
        private void ApplyUpgrade(CityUpgradeType upgrade, PlayerBattleContext pbc, Battle battle)
        {
            this.DefensiveMultiplier += upgrade.DefensiveMultiplier;
            this.Income += upgrade.Income;
            // populate from upgrade
            if (upgrade.Population > 0)
                this.GrowPopulation(upgrade.Population);
            pbc.VictoryPoints += upgrade.Points;
            if (upgrade.UnitUpgrade != UnitTypeId.None)
                battle.BuildUnit(upgrade.UnitUpgrade, pbc.OwningPlayerId, this.MainHex, true, true);
        }

        /// <summary>
        /// Builds an improvement on a hex in one of the player's cities. The improvement must be
        /// available for the hex, affordable, and the hex must have no built improvement.
        /// </summary>
        internal static bool BuildImprovement(ImprovementTypeId improvementTypeId, PlayerBattleContext pbc, Hex hex, Battle battle)
        {
            var city = GetPlayerCityByHex(pbc, hex, battle);
            var improvementBuilt = ImprovementType.LookupType(improvementTypeId);

            var availableImprovements = Technology.GetAllImprovementsAvailableForHex(pbc, battle, hex, false);
            if (availableImprovements.Contains(improvementTypeId) &&
                city != null &&
                improvementBuilt.Cost <= pbc.Treasure &&
                hex.BuiltImprovement == ImprovementTypeId.None
                )
            {
                // we decrement the gold the cost of the buildin (check for enough gold before the call)
                pbc.Treasure -= improvementBuilt.Cost;
                // we populate the city with the new pepole if there is a building bonus
                city.GrowPopulation(improvementBuilt.PopulationBonus);
                // we give the player the profits of the harvest if any
                pbc.Treasure += improvementBuilt.DirectIncome;
                // we clear the resource from the map
                hex.Resource = ResourceTypeId.None;

                // some improvements get applied when harvested.
                if (improvementBuilt.Type == ImprovmentBaseType.Harvest)
                {
                    if (improvementTypeId == ImprovementTypeId.HuntDeer)
                        hex.Resource = ResourceTypeId.Forest;
                }
                // exploit, adjacency improvements get applied when built.
                // buildings don't need anything.
                else if (improvementBuilt.Type == ImprovmentBaseType.Exploit)
                {
                    hex.BuiltImprovement = improvementTypeId;
                    // Adjacency bonuses are checked again after each exploit or adjacency
                    // improvement is built.
                    City.UpdateExploitAdjacencyBonusHexes(battle, pbc);
                }
                else if (improvementBuilt.Type == ImprovmentBaseType.Building)
                {
                    hex.BuiltImprovement = improvementTypeId;
                }
                else if (improvementBuilt.Type == ImprovmentBaseType.Adjacency)
                {
                    hex.BuiltImprovement = improvementTypeId;
                    City.UpdateExploitAdjacencyBonusHexes(battle, pbc);
                }

                pbc.VictoryPoints += improvementBuilt.Points;
                return true;
            }

            return false;
        }
        /// <summary>
        /// When a player adds to the list of improvements, it could result in the creation of an adjacency bonus.
        /// This method does this check and applies bonuses.
        /// </summary>
        /// <param name="battle"></param>
        /// <param name="pbc"></param>
        public static void UpdateExploitAdjacencyBonusHexes(Battle battle, PlayerBattleContext pbc)
        {
            //potential issue, if this loop is expensive, you will spend a lot of time here.
            foreach (var hex in battle.Map.AllHexes)
            {
                if (hex.BuiltImprovement != ImprovementTypeId.None)
                {
                    ImprovementType improvementType = ImprovementType.LookupType(hex.BuiltImprovement);
                    if (improvementType.Type == ImprovmentBaseType.Adjacency)
                    {
                        var hexes = battle.Map.GetSurrounding(hex, 1);
                        foreach (var hexFromList in hexes)
                        {
                            if (!hexFromList.AdjacencyBonusExploited)
                            {
                                City cityOne = GetPlayerCityByHex(pbc, hex, battle);
                                City cityTwo = GetPlayerCityByHex(pbc, hexFromList, battle);
                                if (cityOne != null &&
                                    cityTwo != null &&
                                    cityOne.ID == cityTwo.ID &&
                                    improvementType.AdjacencyBonus.Contains(hexFromList.BuiltImprovement))
                                {
                                    cityOne.GrowPopulation(improvementType.AdjacencyPopulationBonusMultiplier);
                                    cityOne.AddIncome(improvementType.AdjacencyIncomeBonusMultiplier);
                                    pbc.Treasure += improvementType.AdjacencyTreasureBonusMultiplier;
                                    // The neighbouring hex is marked as used, so it can give its
                                    // bonus only once, even to a different adjacency source.
                                    hexFromList.AdjacencyBonusExploited = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get income from city improvement.
        /// This method iterates trough all tiles owned by city and searches the bonuses for every type of improvement.
        /// </summary>
        /// <param name="battle"></param>
        /// <returns></returns>
        private int GetCityImprovementIncome(Battle battle)
        {
            // Each TradingPost-style upgrade pays its bonus for every owned hex with the matching
            // improvement, e.g. 3 matching hexes at a bonus of 2 give 6.
            int income = 0;
            foreach (var upgrade in this.IncomeForBuildingCityUpgrades)
            {
                var upgradeType = CityUpgradeType.LookupUpgradeType(upgrade);
                foreach (var hex in this.HexesOwnedByCity)
                {
                    Hex realHex = battle.Map.GetHex(hex);
                    if (realHex.BuiltImprovement == upgradeType.ImprovementBonus)
                        income += upgradeType.ImprovementIncomeBonus;
                }
            }
            return income;
        }

        /// <summary>
        /// This method is for later addition for more complex adjacency.
        /// Example: a farm gives a bonus, to itself when near a port, but another farm doesn't satisfy the condition.
        /// OR
        /// Example: Something that only adds bonus to the hex doing the requirement, not solving all problem.
        /// </summary>
        /// <param name="extraIncome"></param>
        private void AddIncome(int extraIncome)
        {
            Income = Income + extraIncome;
        }

        #endregion

    }
}

/*
 * Makes random choices for a computer player (unit types, technology purchases, improvements and
 * city upgrades), each applied through Battle. All methods share one static Random. Technology
 * buying leans on MostUsefulTechnology, which ranks technologies by how often the improvements
 * they unlock could be built on the player's city hexes, as counted by MostCommonImprovement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreNix.Core
{
	class RandomBuilder
	{
		private static Random Random = new Random();

		public static Unit Build(PlayerBattleContext pbc, string suppliedByCity)
		{
			// Picks from the first five real unit types only, 1 to 5; 0 is None.
			UnitTypeId randomUnit = (UnitTypeId)Random.Next(1, 6);
			return Unit.CreateUnit(randomUnit, pbc, suppliedByCity, false);
		}

		/// <summary>
		/// When Warriors make up more than 70% of the options, one Warrior entry is removed. For
		/// example, with 10 entries of which 8 are Warrior, 8 &gt; 7, leaving 9 entries and 7
		/// Warriors. List.Remove drops only the first match. An empty list makes Random.Next return
		/// 0 and the indexer throw.
		/// </summary>
		public static UnitTypeId GetRandomUnitTypeIdForCity(PlayerBattleContext pbc, UnitPurchaseType unitPurchaseType)
		{
			var availableUnits = Technology.GetAllUnitsAvailable(pbc, unitPurchaseType);

			// if have common units, and some more advanced units, remove the common units as sometimes we want to see more advanced stay things!
			if (availableUnits.Count > 1 && availableUnits.Count(u => u == UnitTypeId.Warrior) > availableUnits.Count * 0.7f)
				availableUnits.Remove(UnitTypeId.Warrior);

			Log.LogInfo("availableUnits count: " + availableUnits.Count);
			int randomUnitToPurchase = Random.Next(0, availableUnits.Count);
			UnitTypeId unitToPurchase = availableUnits[randomUnitToPurchase];
			Log.LogInfo("random unit selected: " + Enum.GetName(typeof(UnitTypeId), unitToPurchase));
			return unitToPurchase;
		}

		/// <summary>
		/// One call can buy several technologies in turn: one that unlocks units when techBoost
		/// exceeds 8, then the first improvement technology other than Roads that passes
		/// IsTechnologyAvailableForPurchase, then Fishing, Sailing and Navigation if listed, and
		/// finally a random one. The list is read once, so later steps do not see earlier
		/// purchases.
		/// </summary>
		public static void BuyRandomTechnology(PlayerBattleContext pbc, Battle battle)
		{
			// Integer division: with 4 players, turn 36 gives 9, which passes the threshold of 8
			// below.
			int techBoost = battle.CurrentTurnNumber / battle.TotalPlayers;

			var availableTechToPurchase = Technology.GetPlayersUnlockedTechnologies(pbc, true);
			var improvementTechToPurchase = RandomBuilder.MostUsefulTechnology(pbc, battle);

			if (availableTechToPurchase.Count > 0)
			{
				// be more aggressive against this player if it looks like they are going to win.
				if (techBoost > 8)
				{
					// buy something for attack first
					foreach (var techToBuy in availableTechToPurchase)
					{
						if (TechnologyType.LookupTechnologyType(techToBuy).UnlockUnits.Count > 0)
						{
							battle.BuyTechnology(techToBuy, pbc.OwningPlayerId);
							break;
						}
					}
				}

				foreach (var techToPurchase in improvementTechToPurchase)
				{
					if (availableTechToPurchase.Contains(techToPurchase) && techToPurchase != TechnologyTypeId.Roads && Technology.IsTechnologyAvailableForPurchase(pbc, techToPurchase))
					{
						battle.BuyTechnology(techToPurchase, pbc.OwningPlayerId);
						break;
					}
				}

				if (availableTechToPurchase.Contains(TechnologyTypeId.Fishing))
				{
					battle.BuyTechnology(TechnologyTypeId.Fishing, pbc.OwningPlayerId);
				}

				if (availableTechToPurchase.Contains(TechnologyTypeId.Sailing))
				{
					battle.BuyTechnology(TechnologyTypeId.Sailing, pbc.OwningPlayerId);
				}

				if (availableTechToPurchase.Contains(TechnologyTypeId.Navigation))
				{
					battle.BuyTechnology(TechnologyTypeId.Navigation, pbc.OwningPlayerId);
				}

				int randomTech = Random.Next(0, availableTechToPurchase.Count);
				TechnologyTypeId techId = availableTechToPurchase[randomTech];

				battle.BuyTechnology(techId, pbc.OwningPlayerId);
			}
		}

		/// <summary>
		/// Keeps the order of MostCommonImprovement, so technologies for the most common
		/// improvements come first; a technology that unlocks several listed improvements appears
		/// more than once.
		/// </summary>
		public static List<TechnologyTypeId> MostUsefulTechnology(PlayerBattleContext pbc, Battle battle)
		{
			var improvement = MostCommonImprovement(pbc, battle);
			var technologyTypes = Technology.GetAllTechnologies(pbc);
			var techTypeReturned = new List<TechnologyTypeId>();
			foreach (ImprovementTypeId thisImprovement in improvement)
			{
				var technologies = technologyTypes.Where(t => TechnologyType.LookupTechnologyType(t).UnlockImprovements.Contains(thisImprovement));
				techTypeReturned.AddRange(technologies);
			}
			return techTypeReturned;
		}

		public static List<ImprovementTypeId> MostCommonImprovement(PlayerBattleContext pbc, Battle battle)
		{
			List<ImprovementTypeId> orderedResultsToReturn = new List<ImprovementTypeId>();

			List<ImprovementTypeId> availableImprovements = new List<ImprovementTypeId>();
			foreach (var city in pbc.Cities)
			{
				foreach (var hex in city.Value.HexesOwnedByCity)
				{
					var possible = Technology.GetAllImprovementsAvailableForHex(pbc, battle, battle.Map.GetHex(hex), true);
					availableImprovements.AddRange(possible);
				}
			}

			// Counts each improvement across all hexes of all cities and orders by count,
			// descending. The orderby is stable, so ties keep first-seen order; for A, B, A the
			// result is A then B.
			var sorted = from info in availableImprovements
						 group info by info into groups
						 select new { Metric = groups.Key, Count = groups.Count() } into x
						 orderby x.Count descending
						 select x;

			foreach (var x in sorted)
			{
				orderedResultsToReturn.Add(x.Metric);
			}

			return orderedResultsToReturn;
		}

		/// <summary>
		/// Each hex other than the main hex gets one random pick, and a pick that costs more than
		/// the treasure, or is Roads, is skipped without retrying. Both loops stop once treasure
		/// reaches zero or less.
		/// </summary>
		public static void BuildRandomImprovement(PlayerBattleContext pbc, Battle battle)
		{
			foreach (var city in pbc.Cities)
			{
				foreach (string hex in city.Value.HexesOwnedByCity)
				{
					if (pbc.Treasure <= 0)
						break;

					if (hex == city.Value.MainHex)
						continue;

					var possible = Technology.GetAllImprovementsAvailableForHex(pbc, battle, battle.Map.GetHex(hex), false);
					if (possible.Count > 0)
					{
						int randomImprovementSelector = Random.Next(0, possible.Count);
						ImprovementTypeId improvementTypeToBuyId = possible[randomImprovementSelector];
						ImprovementType improvementTypeToBuy = ImprovementType.LookupType(improvementTypeToBuyId);
						if (pbc.Treasure >= improvementTypeToBuy.Cost && improvementTypeToBuyId != ImprovementTypeId.Roads)
							battle.BuildImprovement(improvementTypeToBuyId, hex, pbc.OwningPlayerId);
					}
				}

				if (pbc.Treasure <= 0)
					break;
			}
		}

		/// <summary>
		/// Applies at most one random available upgrade per city per call.
		/// </summary>
		public static void RandomUpgradeCity(PlayerBattleContext pbc, Battle battle)
		{
			foreach (var city in pbc.Cities)
			{
				List<CityUpgradeTypeId> currentlyAvailableUpgrades = city.Value.GetCurrentlyAvailableUpgrades(pbc);
				if (currentlyAvailableUpgrades.Count > 0)
				{
					int randomUpgradeSelector = Random.Next(0, currentlyAvailableUpgrades.Count);
					var randomUpgrade = currentlyAvailableUpgrades[randomUpgradeSelector];
					battle.UpgradeCity(city.Key, pbc.OwningPlayerId, randomUpgrade);
				}
			}
		}
	}
}

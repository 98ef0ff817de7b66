/*
 * Holds one player's state within a battle: owned cities keyed by main hex, units, technologies,
 * treasure, team and kingdom. The full constructor seeds starting values and technologies from the
 * kingdom; the other methods change these collections or sum city income. An AI subclass adds an
 * algorithm number and an AI object that is kept out of JSON.
 */
using System;
using System.Collections.Generic;

namespace SelreNix.Core
{
	public class PlayerBattleContext
	{
		public Dictionary<string, City> Cities { get; set; }
		public string OwningPlayerId { get; set; }
		public string OwningPlayerName { get; set; }
		public bool HasDeployedUnits { get; set; }
		public int VictoryPoints { get; set; }

		public int Treasure { get; set; }
		public KingdomTypeId RulerOfKingdom { get; set; }
		public List<TechnologyTypeId> Technologies { get; set; }
		public string TeamId { get; set; }
		public List<Unit> Units { get; set; } = new List<Unit>();

		/// <summary>
		/// Leaves Cities and Technologies null; only Units has an initializer.
		/// </summary>
		public PlayerBattleContext()
		{

		}

		/// <summary>
		/// The player starts with treasure 10, and an empty or null teamId gives the player a new
		/// GUID team of its own. Technologies begin with Starting plus the kingdom's unique ones,
		/// skipping any duplicates.
		/// </summary>
		public PlayerBattleContext(string playerId, string playerName, KingdomTypeId rules, string teamId)
		{
			OwningPlayerId = playerId;
			OwningPlayerName = playerName;
			RulerOfKingdom = rules;
			Units = new List<Unit>();
			Technologies = new List<TechnologyTypeId>();
			Cities = new Dictionary<string, City>();
			Treasure = 10;
			if (String.IsNullOrEmpty(teamId))
				TeamId = Guid.NewGuid().ToString();
			else
				TeamId = teamId;

			Technologies.Add(TechnologyTypeId.Starting);
			KingdomType kingdomType = KingdomType.LookupType(RulerOfKingdom);
			foreach (TechnologyTypeId unique in kingdomType.UniqueStartingTechnologies)
			{
				if (!Technologies.Contains(unique))
					Technologies.Add(unique);
			}
		}

		/// <summary>
		/// Claims the unit by overwriting its owner and its Id; the new Id is the player id, a dash
		/// and a new GUID.
		/// </summary>
		public void OwnUnit(Unit unit)
		{
			unit.OwningPlayer = OwningPlayerId;
			unit.Id = OwningPlayerId + "-" + Guid.NewGuid().ToString();
			Units.Add(unit);
		}

		public void AddTechnology(TechnologyTypeId tech)
		{
			Technologies.Add(tech);
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException if a city with the same MainHex is already
		/// owned.
		/// </summary>
		public void AddCityOwnership(City city)
		{
			Cities.Add(city.MainHex, city);
		}

		public void RemoveCityOwnership(City city)
		{
			Cities.Remove(city.MainHex);
		}

		public int TotalIncome(Battle battle)
		{
			int income = 0;
			foreach (City c in Cities.Values)
			{
				income += c.GetIncome(battle);
			}
			return income;
		}
	}

	public class AiPlayerBattleContext : PlayerBattleContext
	{		
		public int AiAlgorithm { get; set; }

		public AiPlayerBattleContext(string playerId, string playerToken, string playerName, int aiAlgorithm, KingdomTypeId kingdom)
			: base(playerId, playerName, kingdom, String.Empty)
		{
			AiAlgorithm = aiAlgorithm;
		}

		/// <summary>
		/// Excluded from Newtonsoft.Json serialization, so it is null after a round trip and must
		/// be set again.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public AiBase Ai { get; set; }
	}
}

/*
 * Builds hex maps for a battle: either an all-grassland map, or a generated one whose terrain
 * comes from noise and is then given random city sites and resources. The MapSize overload only
 * picks dimensions and noise settings for the map type, then forwards to the full overload. The
 * full overload fills every hex, promotes enclosed sea to ocean, and then calls
 * RandomCityGeneration and RandomResourceGeneration in that order, because resources are only
 * placed near cities. When players join, RandomStartingCityForPlayer draws from the finished map's
 * city sites, and GetRandomKingdom draws from the kingdom enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreNix.Core
{
	public class MapBuilder
	{
		/// <summary>
		/// Every hex is Grassland with no resource, and no cities are added.
		/// </summary>
		public static Map BuildEmptyMap(int width, int height)
		{
			Map map = new Map(width, height);

			for (int x = 0; x < map.Width; x++)
			{
				for (int y = 0; y < map.Height; y++)
				{
					Hex hex = new Hex { X = x, Y = y, HexTypeId = HexTypeId.Grassland, Resource = ResourceTypeId.None };
					map.SetHex(hex, x, y);
				}
			}

			return map;
		}

		public static Map GenerateTerrain(MapSize mapSize, MapType maptype, CityType cityType, MapClimate mapClimate, MapResources mapResources)
		{
			// The default case falls back to the Normal size of 25 by 18.
			int width, hight;
			switch (mapSize)
			{
				case MapSize.Tiny:
					width = 15;
					hight = 10;
					break;
				case MapSize.Small:
					width = 20;
					hight = 15;
					break;
				case MapSize.Normal:
					width = 25;
					hight = 18;
					break;
				case MapSize.Large:
					width = 30;
					hight = 20;
					break;
				case MapSize.Huge:
					width = 36;
					hight = 26;
					break;
				case MapSize.Epic:
					width = 45;
					hight = 35;
					break;
				default:
					width = 25;
					hight = 18;
					break;
			}

			// Pangea and Islands pass identical settings. Continents is the only type that seeds
			// the billow noise, and the fallback differs from Continents only in its Perlin
			// frequency (.03 against .06) and in not seeding.
			if (maptype == MapType.Pangea)
				return GenerateTerrain(width, hight, .08, 30, 2d, .5, false, .01, 12, false, cityType, mapClimate, mapResources);
			else if (maptype == MapType.Continents)
				return GenerateTerrain(width, hight, .15, 30, 2d, .5, true, .06, 12, false, cityType, mapClimate, mapResources);
			else if (maptype == MapType.Islands)
				return GenerateTerrain(width, hight, .08, 30, 2d, .5, false, .01, 12, false, cityType, mapClimate, mapResources);
			else
				return GenerateTerrain(width, hight, .15, 30, 2d, .5, false, .03, 12, false, cityType, mapClimate, mapResources);
		}

		public static Map GenerateTerrain(int width, int hight, double frequency, int octaveCount, double lacunarity, double persistence, bool isSeeded, double perlinFrequency, int perlinOctaveCount, bool isPerlinSeeded, CityType cityType, MapClimate mapClimate, MapResources mapResources)
		{
			// When isSeeded or isPerlinSeeded is false, that module keeps its default Seed, so
			// that noise layer does not change from one call to the next; this Random still drives
			// the polar and desert rolls below.
			Random r = new Random();
			var billow1 = new noise.module.Billow();
			billow1.Frequency = frequency;
			billow1.NoiseQuality = noise.NoiseQuality.QUALITY_BEST;
			billow1.OctaveCount = octaveCount;
			if (isSeeded) billow1.Seed = r.Next();
			billow1.Lacunarity = lacunarity;
			billow1.Persistence = persistence;

			var perlin = new noise.module.Perlin();
			perlin.NoiseQuality = noise.NoiseQuality.QUALITY_FAST;
			perlin.Frequency = perlinFrequency;
			perlin.OctaveCount = perlinOctaveCount;
			if (isPerlinSeeded) perlin.Seed = r.Next();
			// The height value is the Perlin output times the billow output, sampled on a plane at
			// integer hex coordinates.
			var multiply = new noise.module.Multiply();
			multiply.InputB = billow1;
			multiply.InputA = perlin;

			var heightMapBuilder = new noise.model.Plane(multiply);

			Map map = new Map(width, hight);

			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < hight; y++)
				{
					double value = heightMapBuilder.GetValue(x, y);
					Hex hex = new Hex { X = x, Y = y, HexTypeId = HexTypeId.Sea, Resource = ResourceTypeId.None };
					map.SetHex(hex, x, y);

					// Below -0.1 is sea, up to 0.15 is flat land, up to 0.3 is hills, up to 0.75
					// is mountains, and 0.75 or more is sea again; a value of 0.2, for example,
					// gives Hills.
					if (value < -0.1)
					{
						map.GetHex(x, y).HexTypeId = HexTypeId.Sea;
					}
					else if (value < 0.15)
					{
						// Flat land in the two top and two bottom rows becomes polar: with hight
						// 18 that is rows 0, 1, 16 and 17. There a roll above 40 (59 in 100) gives
						// Snow, 21 to 40 gives Hills, and 0 to 20 gives Mountains.
						if (y < 2 || y > hight - 3)
						{
							int iceRandomizer = r.Next(100);
							if (iceRandomizer > 40)
								map.GetHex(x, y).HexTypeId = HexTypeId.Snow;
							else if (iceRandomizer > 20)
								map.GetHex(x, y).HexTypeId = HexTypeId.Hills;
							else
								map.GetHex(x, y).HexTypeId = HexTypeId.Mountains;
						}
						else if (y > hight / 2 - 3 && y < hight / 2 + 3)
						{
							// Flat land in a band around the middle row leans to desert: with
							// hight 18 the band is rows 7 to 11. A roll above 30 (69 in 100) gives
							// Desert, otherwise Grassland.
							int desertRandomizer = r.Next(100);
							if (desertRandomizer > 30)
								map.GetHex(x, y).HexTypeId = HexTypeId.Desert;
							else
								map.GetHex(x, y).HexTypeId = HexTypeId.Grassland;
						}
						else
							map.GetHex(x, y).HexTypeId = HexTypeId.Grassland;
					}
					else if (value < 0.3)
					{
						map.GetHex(x, y).HexTypeId = HexTypeId.Hills;
					}
					else if (value < 0.75)
					{
						map.GetHex(x, y).HexTypeId = HexTypeId.Mountains;
					}
					else
					{
						map.GetHex(x, y).HexTypeId = HexTypeId.Sea;
					}
				}
			}

			// Sea whose every neighbour is water becomes Ocean. Ocean is accepted in the test so
			// that hexes already converted in this pass still count as water, which makes the
			// result independent of iteration order.
			foreach (Hex hex in map.AllHexes)
			{
				if (hex.HexTypeId == HexTypeId.Sea && map.NeighboursOf(hex).All(h => h.HexTypeId == HexTypeId.Sea || h.HexTypeId == HexTypeId.Ocean))
				{
					hex.HexTypeId = HexTypeId.Ocean;
				}
			}

			// Cities must be placed before resources, since RandomResourceGeneration only fills
			// hexes within two of a city.
			RandomCityGeneration(map, cityType);
			RandomResourceGeneration(map, mapResources);
			return map;
		}

		/// <summary>
		/// Walks hexes in AllHexes order and adds a city where the hex is Grassland or Desert, lies
		/// away from the border, and has no city among its radius-3 surroundings. Cities added
		/// earlier in the same walk block later candidates, so the order of AllHexes shapes the
		/// layout.
		/// </summary>
		public static void RandomCityGeneration(Map map, CityType cityType)
		{
			Random r = new Random();
			
			foreach (Hex hex in map.AllHexes)
			{
				int cityChance = r.Next(0, 100);
				var hexesAroundHex = map.GetSurrounding(hex, 3);
				bool cityExistsAround = false;
				foreach (Hex h in hexesAroundHex)
				{
					if (map.Cities.Contains(h.Id))
					{
						cityExistsAround = true;
						break;
					}
				}

				// Any Sea or Ocean hex within radius 2 makes the site coastal.
				var hexesAroundHex2 = map.GetSurrounding(hex, 2);
				int waterAround = 0;
				foreach (Hex h in hexesAroundHex2)
				{
					if (h.HexTypeId == HexTypeId.Sea || h.HexTypeId == HexTypeId.Ocean)
						waterAround++;
				}

				if ((hex.HexTypeId == HexTypeId.Grassland || hex.HexTypeId == HexTypeId.Desert) && !cityExistsAround)
				{
					// Keeps cities off the edges: with Width 25, X must be 2 to 21.
					if (hex.X > 1 && hex.X < map.Width - 3 && hex.Y > 1 && hex.Y < map.Height - 3)
					{
						// A coastal site wins on a roll of 61 to 99 (39 in 100); an inland site
						// wins only on 0 to 6 (7 in 100).
						if (waterAround > 0)
						{
							if (cityChance > 60)
								map.AddCity(hex);
						}
						else
						{
							if (cityChance < 7)
								map.AddCity(hex);
						}
					}
				}
			}
		}

		/// <summary>
		/// Every hex is first reset to no resource, so calling this again rerolls the whole map.
		/// Only hexes with a city among their radius-2 surroundings can get a resource, with odds
		/// set by terrain.
		/// </summary>
		public static void RandomResourceGeneration(Map map, MapResources mapResources)
		{
			Random r = new Random();

			foreach (Hex hex in map.AllHexes)
			{
				hex.Resource = ResourceTypeId.None;
				int resourceChance = r.Next(0, 100);
				var hexesAroundHex = map.GetSurrounding(hex, 2);
				bool cityIsInRange = false;
				foreach (Hex h in hexesAroundHex)
				{
					if (map.Cities.Contains(h.Id))
					{
						cityIsInRange = true;
						break;
					}
				}

				if (cityIsInRange)
				{
					switch (hex.HexTypeId)
					{
						case HexTypeId.Grassland:
							{
								// On Grassland, 81 to 99 gives Cow, 51 to 80 Forest, 41 to 50
								// Deer, 31 to 40 Farmland, and 0 to 30 nothing.
								if (resourceChance > 80)
									hex.Resource = ResourceTypeId.Cow;
								else if (resourceChance > 50)
									hex.Resource = ResourceTypeId.Forest;
								else if (resourceChance > 40)
									hex.Resource = ResourceTypeId.Deer;
								else if (resourceChance > 30)
									hex.Resource = ResourceTypeId.Farmland;
							}
							break;
						case HexTypeId.Sea:
							{
								if (resourceChance > 40)
									hex.Resource = ResourceTypeId.Fish;
							}
							break;
						case HexTypeId.Hills:
							{
								// The two tests cannot both hold: 71 to 99 gives Horse, 0 to 29
								// gives Stone, and 30 to 70 gives nothing.
								if (resourceChance > 70)
									hex.Resource = ResourceTypeId.Horse;
								if (resourceChance < 30)
									hex.Resource = ResourceTypeId.Stone;
							}
							break;
						case HexTypeId.Mountains:
							{
								if (resourceChance > 60)
									hex.Resource = ResourceTypeId.Gold;
							}
							break;
						case HexTypeId.Ocean:
							{
								// Only rolls of 96 to 99 (4 in 100) place Orca.
								if (resourceChance > 95)
									hex.Resource = ResourceTypeId.Orca;
							}
							break;
						case HexTypeId.Desert:
							{
								if (resourceChance > 50)
									hex.Resource = ResourceTypeId.Elephant;
							}
							break;
						case HexTypeId.Snow:
							{
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Returns a random kingdom not ruled by any existing player. If every kingdom is taken the
		/// list is empty, r.Next(0) returns 0, and the indexer throws ArgumentOutOfRangeException.
		/// </summary>
		public static KingdomTypeId GetRandomKingdom(List<PlayerBattleContext> existingPlayers)
		{
			Random r = new Random();
			List<KingdomTypeId> currentKingdoms = new List<KingdomTypeId>();
			List<KingdomTypeId> availableKingdomsRemaining = new List<KingdomTypeId>();

			foreach (var player in existingPlayers)
			{
				currentKingdoms.Add(player.RulerOfKingdom);
			}

			foreach (KingdomTypeId kingdom in Enum.GetValues(typeof(KingdomTypeId)).Cast<KingdomTypeId>())
			{
				if (!currentKingdoms.Contains(kingdom))
					availableKingdomsRemaining.Add(kingdom);
			}

			int randomKingdomIndex = r.Next(availableKingdomsRemaining.Count);
			return availableKingdomsRemaining[randomKingdomIndex];
		}

		public static void RandomStartingCityForPlayer(PlayerBattleContext player, Battle battle)
		{
			RandomStartingCityForPlayer(player, battle, false);
		}

		/// <summary>
		/// Places the player's first city on one of the map's city sites, captures it, and deploys
		/// a Warrior there. The first player gets a random site. Later players get the free site
		/// whose nearest established city is farthest away, or the nearest one when isForTesting is
		/// true.
		/// </summary>
		public static void RandomStartingCityForPlayer(PlayerBattleContext player, Battle battle, bool isForTesting)
		{
			Random r = new Random();
			List<string> possibleStartingHexes = battle.Map.Cities;
			string startingHexId = string.Empty;

			// ElementAtOrDefault yields null when the map has no city sites, which the check below
			// turns into an exception.
			if (battle.AllEstablishedCities.Count == 0)
				startingHexId = possibleStartingHexes.ElementAtOrDefault(r.Next(0, possibleStartingHexes.Count));
			else
			{
				// start at the edge of the world.
				Dictionary<string, int> distanceToCities = new Dictionary<string, int>();
				foreach (string candidateStartingCityHexId in possibleStartingHexes)
				{
					// Sites already established are skipped, so only free sites are scored, each
					// by its minimum distance to any established city.
					if (!battle.AllEstablishedCities.ContainsKey(candidateStartingCityHexId))
					{
						int minDistance = Int32.MaxValue;
						foreach (var existingStartingCity in battle.AllEstablishedCities)
						{
							int distanceToCity = battle.Map.ShortestDistanceBetweenTwoHex(battle.Map.GetHex(candidateStartingCityHexId), battle.Map.GetHex(existingStartingCity.Key));
							if (distanceToCity < minDistance)
								minDistance = distanceToCity;
						}
						distanceToCities.Add(candidateStartingCityHexId, minDistance);
					}
				}

				if (isForTesting)
					startingHexId = distanceToCities.OrderBy(key => key.Value).FirstOrDefault().Key;
				else
					startingHexId = distanceToCities.OrderByDescending(key => key.Value).FirstOrDefault().Key;
			}

			// This check is also reached when every site is already established, because
			// distanceToCities is then empty and FirstOrDefault gives a default pair with a null
			// key.
			if (String.IsNullOrEmpty(startingHexId))
				throw new Exception("Are not able to create a city");

			// The Warrior is supplied by the new city and deployed on its main hex.
			var newCity = battle.Capture(player.OwningPlayerId, startingHexId);
			var startingUnit = Unit.CreateUnit(UnitTypeId.Warrior, player, newCity.ID, false);
			battle.DeployUnit(startingUnit, battle.Map.GetHex(startingHexId));
			player.HasDeployedUnits = true;
		}

	}
}

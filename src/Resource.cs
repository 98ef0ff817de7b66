/*
 * Finds which improvement or technology relates to a resource, and holds a static table of display
 * and movement data for each resource type. Resource scans the player's improvements or
 * technologies and returns the first whose improvements harvest or exploit the resource, or null
 * when none does. ResourceType maps resource ids to a name, a model name and a movement
 * multiplier.
 */
using System;
using System.Collections.Generic;

namespace SelreNix.Core
{
	public class Resource
	{
		/// <summary>
		/// Only improvements already available to the player are scanned, so null means the player
		/// cannot yet work this resource; the first match in GetAllImprovementsAvailable order
		/// wins.
		/// </summary>
		public static ImprovementType IsResourceEnabled(PlayerBattleContext pbc, ResourceTypeId resourceTypeId, Hex hex)
		{
			foreach (var improvement in Technology.GetAllImprovementsAvailable(pbc, false))
			{
				ImprovementType improvementType = ImprovementType.LookupType(improvement);
				if (improvementType.HarvestResource.Contains(resourceTypeId) || improvementType.ExploitResource.Contains(resourceTypeId))
					return improvementType;
			}

			return null;
		}

		/// <summary>
		/// Scans GetAllTechnologies in its order and returns the first technology whose unlocked
		/// improvements harvest or exploit the resource.
		/// </summary>
		public static TechnologyType TechnologyNeededToHarvestResource(PlayerBattleContext pbc, ResourceTypeId resourceTypeId)
		{
			foreach (var technology in Technology.GetAllTechnologies(pbc))
			{
				TechnologyType technologyType = TechnologyType.LookupTechnologyType(technology);
				foreach (var unlocks in technologyType.UnlockImprovements)
				{
					ImprovementType improvementType = ImprovementType.LookupType(unlocks);
					if (improvementType.HarvestResource.Contains(resourceTypeId) || improvementType.ExploitResource.Contains(resourceTypeId))
						return technologyType;
				}
			}

			return null;
		}
	}

	/// <summary>
	/// None has no entry in the table, so LookupResourceType(None) throws KeyNotFoundException.
	/// </summary>
	public class ResourceType
	{
		private static Dictionary<ResourceTypeId, ResourceType> _resourceTypes;

		/// <summary>
		/// Runs once before first use and registers ten types; Forest alone changes the movement
		/// multiplier, to 2.
		/// </summary>
		static ResourceType()
		{
			var farmland = new ResourceType
			{
				Name = "Farmland",
				ModelName = "farmland"
			};

			var elephant = new ResourceType
			{
				Name = "Elephant",
				ModelName = "elephant"
			};

			var cow = new ResourceType
			{
				Name = "Cow",
				ModelName = "cow"
			};

			var deer = new ResourceType
			{
				Name = "Deer",
				ModelName = "deer"
			};

			var orca = new ResourceType
			{
				Name = "Orca",
				ModelName = "orca"
			};

			var fish = new ResourceType
			{
				Name = "Fish",
				ModelName = "fish"
			};

			var horse = new ResourceType
			{
				Name = "Horse",
				ModelName = "horse"
			};

			var stones = new ResourceType
			{
				Name = "Stone",
				ModelName = "stones"
			};

			var gold = new ResourceType
			{
				Name = "Gold",
				ModelName = "gold"
			};

			var forest = new ResourceType
			{
				Name = "Forest",
				ModelName = "forest",
				MovementCostMultiplier = 2f,
			};

			_resourceTypes = new Dictionary<ResourceTypeId, ResourceType>();
			_resourceTypes.Add(ResourceTypeId.Elephant, elephant);
			_resourceTypes.Add(ResourceTypeId.Cow, cow);
			_resourceTypes.Add(ResourceTypeId.Deer, deer);
			_resourceTypes.Add(ResourceTypeId.Orca, orca);
			_resourceTypes.Add(ResourceTypeId.Fish, fish);
			_resourceTypes.Add(ResourceTypeId.Horse, horse);
			_resourceTypes.Add(ResourceTypeId.Stone, stones);
			_resourceTypes.Add(ResourceTypeId.Gold, gold);
			_resourceTypes.Add(ResourceTypeId.Forest, forest);
			_resourceTypes.Add(ResourceTypeId.Farmland, farmland);
		}

		public static ResourceType LookupResourceType(ResourceTypeId resourceTypeId)
		{
			return _resourceTypes[resourceTypeId];
		}

		public string Name { get; set; }
		public string ModelName { get; set; }
		/// <summary>
		/// Defaults to 1; only Forest sets a different value in the table.
		/// </summary>
		public float MovementCostMultiplier { get; set; } = 1.0f;
	}
}

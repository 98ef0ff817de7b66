/*
 * Holds the battle state of one unit instance: health, movement and attack flags, position, owner,
 * supplying city, kill count and veterancy. Combat stats are not stored. Each one is read from the
 * UnitType looked up by UnitTypeId, switching to the type named by EmbarkedUnitType while the unit
 * is embarked. CreateUnit is the factory: it sets health from the type, registers the unit with
 * the player's context and awards build points. AddKill updates the owner's victory points and
 * treasure, and promotes the unit once it reaches enough kills.
 */
using System;

namespace SelreNix.Core
{
    public class Unit
    {
        public string Id { get; set; }

        public UnitTypeId UnitTypeId { get; set; }

        public bool FinishedAttack { get; set; }

        public bool HasAttacked { get; set; }

        public bool FinishedMove { get; set; }

        public bool HasMoved { get; set; } 

        public int Health { get; set; }

        public int HealthMax { get; set; }

        public bool IsDeployed { get; set; }

        public string Location { get; set; }

        public string OwningPlayer { get; set; }

        public string SuppliedByCity { get; set; }

        public bool IsDestroyed { get; set; }

        public string Name { get; set; }

        public bool IsEmbarked { get; set; }

        public int Kills { get; set; }

        public bool Veterancy { get; set; }

        /// <summary>
        /// Health starts at 0 and HealthMax keeps its default of 0. Both are filled in by
        /// CreateUnit.
        /// </summary>
        public Unit()
        {
            FinishedAttack = false;
            FinishedMove = false;
            HasMoved = false;
            HasAttacked = false;
            Health = 0;
            IsDeployed = false;
            IsDestroyed = false;
            Kills = 0;
            Veterancy = false;
        }

        /// <summary>
        /// The killer's owner gains the victim type's full Points, not the tenth awarded at build
        /// time. Promotion is checked after the kill count rises, so the third kill promotes at
        /// once. Treasure loot is added only while the supplying city is still among the
        /// established cities.
        /// </summary>
        public void AddKill(Battle battle, Unit killedUnit)
        {
            PlayerBattleContext pbc = battle.GetPlayerContext(this.OwningPlayer);

            UnitType unitTypeOfKilledUnit = UnitType.LookupUnitType(killedUnit.UnitTypeId);
            pbc.VictoryPoints += unitTypeOfKilledUnit.Points;

            Kills += 1;

            if (VeterancyAvailable)
                ApplyVeterancy();

            if (battle.AllEstablishedCities.ContainsKey(SuppliedByCity))
            {
                City city = battle.AllEstablishedCities[SuppliedByCity];
                pbc.Treasure += city.LootForUnitsFromCity;
            }
        }

        /// <summary>
        /// Kill count at which a unit without veterancy is promoted.
        /// </summary>
        private const int VeterancyConstant = 3;

        /// <summary>
        /// Divisor applied to a unit type's Points when awarding victory points for building it.
        /// </summary>
        private const float PointsBuildConstant = 10f;

        /// <summary>
        /// Replaces both current and maximum health with VeterancyHealth instead of adding to them,
        /// which also fully heals the unit. Setting Veterancy to true stops VeterancyAvailable from
        /// triggering again. This method has no guard of its own.
        /// </summary>
        public void ApplyVeterancy()
        {
            UnitType ut = UnitType.LookupUnitType(UnitTypeId);

            Health = ut.VeterancyHealth;
            HealthMax = ut.VeterancyHealth;
            this.Veterancy = true;
        }

        public bool VeterancyAvailable
        {
            get
            {
                if (Kills >= VeterancyConstant && Veterancy == false)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Embarked units take their attack, and likewise their defense, movement, area effect and
        /// range, from the embarked type. Their own type's values are ignored until IsEmbarked is
        /// cleared.
        /// </summary>
        public float BaseAttack
        {
            get
            {
                UnitType unitType = UnitType.LookupUnitType(UnitTypeId);

                if (IsEmbarked)
                    return UnitType.LookupUnitType(unitType.EmbarkedUnitType).Attack;
                else
                    return unitType.Attack;
            }
        }

        public float BaseDefense
        {
            get
            {
                UnitType unitType = UnitType.LookupUnitType(UnitTypeId);

                if (IsEmbarked)
                    return UnitType.LookupUnitType(unitType.EmbarkedUnitType).Defense;
                else
                    return unitType.Defense;
            }
        }

        public int BaseMovement
        {
            get
            {
                UnitType unitType = UnitType.LookupUnitType(UnitTypeId);

                if (IsEmbarked)
                    return UnitType.LookupUnitType(unitType.EmbarkedUnitType).Movement;
                else
                    return unitType.Movement;
            }
        }

        public int AreaEffectAttack
        {
            get
            {
                UnitType unitType = UnitType.LookupUnitType(UnitTypeId);

                if (IsEmbarked)
                    return UnitType.LookupUnitType(unitType.EmbarkedUnitType).AreaEffectAttack;
                else
                    return unitType.AreaEffectAttack;
            }
        }

        public int BaseAttackRange
        {
            get
            {
                UnitType unitType = UnitType.LookupUnitType(UnitTypeId);

                if (IsEmbarked)
                    return UnitType.LookupUnitType(unitType.EmbarkedUnitType).Range;
                else
                    return unitType.Range;
            }
        }

        /// <summary>
        /// Unlike the stat properties, the base type is always the unit's own type, even while
        /// embarked.
        /// </summary>
        public UnitBaseType BaseUnitType
        {
            get
            {
                UnitType unitType = UnitType.LookupUnitType(UnitTypeId);
                return unitType.BaseType;
            }
        }

        /// <summary>
        /// The unit is handed to pbc.OwnUnit before Name is built, so the name uses whatever Id
        /// holds after that call. Veteran units are promoted at creation and so start with
        /// VeterancyHealth instead of InitialHealth.
        /// </summary>
        public static Unit CreateUnit(UnitTypeId unitTypeId, PlayerBattleContext pbc, string suppliedByCity, bool veteran)
        {
            UnitType unit = UnitType.LookupUnitType(unitTypeId);

            Unit unitInstance = new Unit();
            unitInstance.UnitTypeId = unitTypeId;
            unitInstance.Health = unit.InitialHealth;
            unitInstance.HealthMax = unit.InitialHealth;

            pbc.OwnUnit(unitInstance);

            unitInstance.Name = "Unit " + unitInstance.Id;
            unitInstance.SuppliedByCity = suppliedByCity;

            // Building awards a tenth of the type's Points, rounded down. For example, Points of
            // 25 give floor(2.5) = 2, and anything below 10 gives 0.
            pbc.VictoryPoints += (int)Math.Floor(unit.Points / PointsBuildConstant);

            if (veteran)
                unitInstance.ApplyVeterancy();

            return unitInstance;
        }
    }
}

/*
 * Move records one game action as public fields: two coordinate pairs, a MoveType, a hex id,
 * technology, unit, improvement and city-upgrade ids, and UnitInformation snapshots of units. Both
 * classes override ToString to build a one-line log text. Move appends the nested UnitInformation
 * texts after its own fields.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SelreNix.Core.Models
{
    public class Move
    {
        /// <summary>
        /// These are public fields, not properties, so they are read and written directly and
        /// printed as X, Y, TX and TY.
        /// </summary>
        public int x, y;
        public int tx, ty;
        public MoveType MoveType;
        public string Hexid;
        public TechnologyTypeId Technology;
        public string PlayerId;
        public UnitTypeId UnitType;
        public ImprovementTypeId ImprovementType;
        public CityUpgradeTypeId CityUpgradeType;
        public UnitInformation UnitInformation;
        public UnitInformation DefendingUnitInformation;
        public List<UnitInformation> AffectedUnits;
        /// <summary>
        /// ToString prints this flag under the label SupressOverNetwork.
        /// </summary>
        public bool DoNotSendOverNetwork;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Formats the scalar fields first, with enums printed through their own ToString. For
            // example, x=1, y=2, tx=3, ty=2 gives text that begins " X:1 Y:2 TX:3 TY:2".
            sb.Append(String.Format(" X:{0} Y:{1} TX:{2} TY:{3} Hexid:{4} PlayerId:{5} MoveType:{6} Technology:{7} UnitType:{8} ImprovementType{9} CityUpgradeType:{10} SupressOverNetwork: {11}",x,y,tx,ty,Hexid, PlayerId,MoveType,Technology,UnitType,ImprovementType,CityUpgradeType,DoNotSendOverNetwork));          
            // Nested texts are appended without a separator, each starting with its label, and the
            // UnitInformation text itself begins with a space.
            if (UnitInformation != null) sb.Append("UnitInformation:" + UnitInformation.ToString());
            if (DefendingUnitInformation != null) sb.Append("DefendingUnitInformation:" + DefendingUnitInformation.ToString());
            // A null list is skipped, but each element is dereferenced, so the list must not
            // contain null entries.
            if (AffectedUnits != null)
            {
                foreach (UnitInformation au in AffectedUnits)
                {
                    sb.Append("AffectedUnit:" + au.ToString());
                }
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Snapshot of one unit, which Move holds in UnitInformation, DefendingUnitInformation and
    /// AffectedUnits.
    /// </summary>
    public class UnitInformation
    {
        public int Health { get; set; }
        public string Id { get; set; }
        public UnitTypeId UnitTypeId { get; set; }
        public bool IsEmbarked { get; set; }
        public float DefensiveMultiplier { get; set; }
        public string Location { get; set; }

        public override string ToString()
        {
            return string.Format(" Health:{0} Id:{1} IsEmbarked:{2} DefensiveMultiplier:{3} Location:{4}",Health, Id, IsEmbarked, DefensiveMultiplier, Location);
        }
    }
}

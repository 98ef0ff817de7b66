/*
 * Holds the playable kingdom definitions: display name, starting technologies, leader unit, colour
 * and a pool of city names. Ten static instances are declared, but the static constructor
 * registers only Blue, Orange, Red, Purple and White in the private dictionary that LookupType
 * reads. The other five set only a Name, leaving their list and colour properties null. Static
 * field initializers run before the static constructor, so each registered instance is complete
 * when it is added.
 */
using System.Collections.Generic;

namespace SelreNix.Core
{
    public class KingdomType
    {
        public string Name { get; set; }

        /// <summary>
        /// Null unless set; each registered kingdom lists exactly one technology, its own
        /// colour-named starting id.
        /// </summary>
        public List<TechnologyTypeId> UniqueStartingTechnologies { get; set; }

        public UnitTypeId King { get; set; }

        /// <summary>
        /// Private registry keyed by KingdomTypeId, built in the static constructor and read only
        /// by LookupType.
        /// </summary>
        static Dictionary<KingdomTypeId, KingdomType> _kingdomTypes;

        /// <summary>
        /// Null for the five unregistered kingdoms; every registered one uses full alpha 255.
        /// </summary>
        public KingdomColor KingdomColor { get; set; }

        /// <summary>
        /// Names are not unique across kingdoms: Lakeshore belongs to both Orange and Purple, and
        /// Ramshorn to both White and Red. Pool sizes run from eight (White) to ten (Orange).
        /// </summary>
        public List<string> CityNames { get; set; }

        /// <summary>
        /// Brown, like Magenta, Green, Yellow and Black, is never added to the registry, so
        /// LookupType cannot return it.
        /// </summary>
        static KingdomType Brown = new KingdomType
        {
            Name = "Qaewen",
        };

        static KingdomType White = new KingdomType
        {
            Name = "Eowiem",
            UniqueStartingTechnologies = new List<TechnologyTypeId>()
            {
                TechnologyTypeId.WhiteStarting
            },
            King = UnitTypeId.LeaderWhite,
            KingdomColor = new KingdomColor
            {
                R = 203,
                G = 222,
                B = 239,
                A = 255
            },
            CityNames = new List<string>()
            {
                "Stamford",
                "Troutberk",
                "Kineallen",
                "Ilragorn",
                "Stanlow",
                "Favorsham",
                "Ramshorn",
                "Burafirth"
            }
        };

        static KingdomType Magenta = new KingdomType
        {
            Name = "Zeanad",
        };

        static KingdomType Orange = new KingdomType
        {
            Name = "Cadalekin",
            UniqueStartingTechnologies = new List<TechnologyTypeId>()
            {
                TechnologyTypeId.OrangeStarting
            },
            King = UnitTypeId.LeaderOrange,
            KingdomColor = new KingdomColor
            {
                R = 211,
                G = 105,
                B = 11,
                A = 255
            },
            CityNames = new List<string>()
            {
                "Aston",
                "Windrip",
                "Porthcawl",
                "Timeston",
                "Lakeshore",
                "Swadlin",
                "Solime",
                "Wavemeet",
                "Llyn",
                "Naporia"
            }
        };

        static KingdomType Purple = new KingdomType
        {
            Name = "Lothaon",
            UniqueStartingTechnologies = new List<TechnologyTypeId>()
            {
                TechnologyTypeId.PurpleStarting
            },
            King = UnitTypeId.LeaderPurple,
            KingdomColor = new KingdomColor
            {
                R = 90,
                G = 72,
                B = 159,
                A = 255
            },
            CityNames = new List<string>()
            {
                "Lakeshore",
                "Kincardin",
                "Veritas",
                "Glossop",
                "Lullin",
                "Kald",
                "Arkmunster",
                "Alcombey",
                "Millstone"
            }
        };

        static KingdomType Blue = new KingdomType
        {
            Name = "Aceliweth",
            UniqueStartingTechnologies = new List<TechnologyTypeId>()
            {
                TechnologyTypeId.BlueStarting
            },
            King = UnitTypeId.LeaderBlue,
            KingdomColor = new KingdomColor
            {
                R = 49,
                G = 89,
                B = 173,
                A = 255
            },
            CityNames = new List<string>()
            {
                "Ballachulish",
                "Harnsey",
                "Landow",
                "Whitebridge",
                "Bredon",
                "Penshaw",
                "Garthram",
                "Ballymena",
                "Moonbrig"
            }
        };

        static KingdomType Red = new KingdomType
        {
            Name = "Hiella",
            UniqueStartingTechnologies = new List<TechnologyTypeId>()
            {
                TechnologyTypeId.RedStarting
            },
            King = UnitTypeId.LeaderRed,
            KingdomColor = new KingdomColor
            {
                R = 173,
                G = 49,
                B = 13,
                A = 255
            },
            CityNames = new List<string>()
            {
                "Doonatel",
                "Gilramore",
                "Cromerth",
                "Dalry",
                "Solaris",
                "Bellmoral",
                "Caerleon",
                "Ramshorn",
                "Goldcrest"
            }
        };

        static KingdomType Green = new KingdomType
        {
            Name = "Rhil",
        };

        static KingdomType Yellow = new KingdomType
        {
            Name = "Gleijar",
        };

        static KingdomType Black = new KingdomType
        {
            Name = "Droekath",
        };

        /// <summary>
        /// The five Add calls use distinct keys. A repeated key would make Dictionary.Add throw,
        /// which fails type initialisation and makes every KingdomType member unusable.
        /// </summary>
        static KingdomType()
        {
            _kingdomTypes = new Dictionary<KingdomTypeId, KingdomType>();

            _kingdomTypes.Add(KingdomTypeId.Blue, Blue);
            _kingdomTypes.Add(KingdomTypeId.Orange, Orange);
            _kingdomTypes.Add(KingdomTypeId.Red, Red);
            _kingdomTypes.Add(KingdomTypeId.Purple, Purple);
            _kingdomTypes.Add(KingdomTypeId.White, White);
        }

        /// <summary>
        /// Throws KeyNotFoundException for any id other than Blue, Orange, Red, Purple and White;
        /// the returned instance is shared, so edits to its lists are seen by every caller.
        /// </summary>
        public static KingdomType LookupType(KingdomTypeId kingdomTypeId)
        {
            return _kingdomTypes[kingdomTypeId];
        }
    }
}

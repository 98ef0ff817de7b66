/*
 * Plain holder grouping a map's name with its type, size, city type, climate and resource options.
 */
namespace SelreNix.Core
{
    public class MapSettings
    {
        public string MapName { get; set; }

        public MapType MapType { get; set; }

        public MapSize MapSize { get; set; }

        public CityType CityType { get; set; }

        public MapClimate MapClimate { get; set; }

        public MapResources MapResources { get; set; }
    }
}

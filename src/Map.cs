/*
 * Stores a width-by-height hex grid in a dictionary keyed by "x:y" strings, with odd rows shifted
 * half a hex to the right. It answers neighbour, radius, distance and reachability questions over
 * that grid. NeighboursOfWithType underlies GetSurrounding and BFS, and depends on GetHex
 * returning null for off-map coordinates. BFS computes terrain-aware movement cost, while
 * ShortestDistanceBetweenTwoHex counts steps without looking at terrain. Cities tracks city hex
 * ids and keeps each hex's IsObjective flag in step with membership.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreNix.Core
{
    /// <summary>
    /// Queue entry pairing a hex with the accumulated cost of one path to it; BFS may hold several
    /// entries for the same hex at once.
    /// </summary>
    public class ShortestPathHex
    {
        public Hex Hex { get; set; }

        public float Distance { get; set; }
    }

    public class Map
    {
        public int Height { get; private set; }

        public int Width { get; private set; }

        /// <summary>
        /// Every in-range coordinate must be filled through SetHex before neighbour lookups,
        /// because GetHex(x, y) indexes this dictionary directly and throws KeyNotFoundException
        /// for a missing key.
        /// </summary>
        public Dictionary<string, Hex> Layout { get; set; }

        public Map(int width, int height)
        {
            Height = height;
            Width = width;
            Layout = new Dictionary<string, Hex>();
            Cities = new List<string>();
        }

        /// <summary>
        /// Left out of JSON because it is only a view over Layout's values.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Hex> AllHexes => Layout.Values;

        /// <summary>
        /// Holds hex ids rather than Layout keys; AddCity keeps it free of duplicates.
        /// </summary>
        public List<string> Cities { get; set; }

        /// <summary>
        /// Does nothing if the id is absent; otherwise it also clears IsObjective, so the flag and
        /// the list stay in step.
        /// </summary>
        public void RemoveCity(Hex location)
        {
            if (Cities.Contains(location.Id))
            {
                location.IsObjective = false;
                Cities.Remove(location.Id);
            }
        }

        public void AddCity(Hex location)
        {
            if (!Cities.Contains(location.Id))
            {
                location.IsObjective = true;
                Cities.Add(location.Id);
            }
        }

        /// <summary>
        /// Returns null only for out-of-range coordinates, which lets neighbour code probe past the
        /// edges; for example, GetHex(-1, 0) is null.
        /// </summary>
        public Hex GetHex(int x, int y)
        {
            if ((x < 0 || x >= Width || y >= Height) || y < 0)
                return null;

            return Layout[x + ":" + y];
        }

        public Hex GetHex(string key)
        {
            return Layout[key];
        }

        /// <summary>
        /// Throws instead of returning null, and silently replaces any hex already stored at that
        /// key.
        /// </summary>
        public void SetHex(Hex hex, int x, int y)
        {
            if ((x < 0 || x >= Width || y >= Height) || y < 0)
                throw new Exception("X Y range falls outside the map");

            Layout[x + ":" + y] = hex;
        }

        public enum NeighbourType
        {
            upper_left = 0,
            upper_right,
            lower_right,
            lower_left,
            right,
            left
        }

        /// <summary>
        /// Rounds x/2 down for either sign: 5 gives 2, -1 gives (-2)/2 = -1, -3 gives -2. The -1
        /// shift corrects C# division, which truncates toward zero.
        /// </summary>
        private int Floor(int x)
        {
            if (x >= 0)
                return x >> 1;
            else
                return (x - 1) / 2;
        }

        /// <summary>
        /// Rounds x/2 up: 5 gives 3, -1 gives 0, -3 gives -1, relying on truncation toward zero for
        /// negatives.
        /// </summary>
        private int Ceil(int x)
        {
            if (x >= 0)
                return (x + 1) >> 1;
            else
                return (x) / 2;
        }

        /// <summary>
        /// Maps each offset coordinate onto two diagonal axes, x - floor(y/2) and x + ceil(y/2),
        /// then compares the differences. Same sign means the larger difference covers the path;
        /// opposite signs, or exactly one zero, means both must be walked. For example, (0,0) to
        /// (1,1) gives differences 1 and 2, so the distance is 2; (0,0) to (0,1) gives 0 and 1, so
        /// the distance is 1.
        /// </summary>
        public int ShortestDistanceBetweenTwoHex(Hex start, Hex end)
        {
            int startY_CoordX1 = (start.X) - Floor(start.Y);
            int startY_CoordX2 = (start.X) + Ceil(start.Y);

            int endY_CoordX1 = end.X - Floor(end.Y);
            int endY_CoordX2 = end.X + Ceil(end.Y);

            int vec_yy = endY_CoordX1 - startY_CoordX1;
            int vec_yy2 = endY_CoordX2 - startY_CoordX2;

            int distance = 0;

            if (Math.Sign(vec_yy) == Math.Sign(vec_yy2))
            {
                distance = Math.Max(Math.Abs(vec_yy), Math.Abs(vec_yy2));
            }
            else
            {
                distance = Math.Abs(vec_yy) + Math.Abs(vec_yy2);
            }

            return distance;

        }

        /// <summary>
        /// The starting hex itself is not discovered here, because GetSurrounding omits its origin;
        /// GetHex(string) throws if startingHex is not a Layout key.
        /// </summary>
        public void DiscoverHexesRadius(string playerId, string startingHex, int distanceFromHex, Battle battle)
        {
            var hexes = GetSurrounding(GetHex(startingHex), distanceFromHex);

            foreach (var hex in hexes)
            {
                hex.DiscoverHex(playerId, battle);
            }
        }

        /// <summary>
        /// Costs vary per hex, so a hex can be reached first by a dearer path and improved later.
        /// The result maps every reachable hex, including start at 0, to the cheapest cost found.
        /// </summary>
        public Dictionary<Hex, float> BFS(Hex start, UnitBaseType unitBaseType)
        {
            var visitedDict = new Dictionary<string, ShortestPathHex>();
            var orderedResult = new Dictionary<Hex, float>();
            var queue = new Queue<ShortestPathHex>();

            var shortestPathHex = new ShortestPathHex
            {
                Hex = start,
                Distance = 0
            };

            queue.Enqueue(shortestPathHex);

            while (queue.Count > 0)
            {
                var nextHex = queue.Dequeue();
                // A stale entry for a hex already stored at equal or lower cost is skipped. A
                // cheaper one is removed from both dictionaries first, because Add throws on an
                // existing key.
                if (visitedDict.ContainsKey(nextHex.Hex.Id))
                {
                    // another way to same place is shorter, so lets calc that one
                    if (visitedDict[nextHex.Hex.Id].Distance > nextHex.Distance)
                    {
                        visitedDict.Remove(nextHex.Hex.Id);
                        orderedResult.Remove(nextHex.Hex);
                    }
                    else
                    {
                        continue;
                    }
                }

                visitedDict.Add(nextHex.Hex.Id, nextHex);
                orderedResult.Add(nextHex.Hex, nextHex.Distance);

                // The step cost is the MovementCost of the hex being left, not of the one entered;
                // leaving a hex of cost 2 puts every neighbour at the current distance plus 2.
                foreach (var hex in GetSurrounding(nextHex.Hex, 1))
                {
                    // A hex already visited is queued again only over a cheaper path, which then
                    // replaces the stored one when it is dequeued.
                    var newPath = new ShortestPathHex { Hex = hex, Distance = nextHex.Distance + nextHex.Hex.MovementCost };
                    if (!visitedDict.ContainsKey(hex.Id) || visitedDict[hex.Id].Distance > newPath.Distance)
                    {                            
                        // Sea and Ocean both count as water. Land-to-land, water-to-water and
                        // land-onto-port steps are allowed for every unit type, while
                        // water-to-land needs a Land unit; any other step is never queued.
                        if ((nextHex.Hex.HexTypeId != HexTypeId.Sea && nextHex.Hex.HexTypeId != HexTypeId.Ocean
                                && hex.HexTypeId != HexTypeId.Sea && hex.HexTypeId != HexTypeId.Ocean)
                                // to enable ships moving between water hexes
                            || ((nextHex.Hex.HexTypeId == HexTypeId.Sea || nextHex.Hex.HexTypeId == HexTypeId.Ocean) && (hex.HexTypeId == HexTypeId.Sea || hex.HexTypeId == HexTypeId.Ocean))
                                // can't go from land to water if it is not a port, to prevent land units going into the water
                            || (nextHex.Hex.HexTypeId != HexTypeId.Sea && (nextHex.Hex.HexTypeId != HexTypeId.Ocean) && (hex.HexTypeId == HexTypeId.Sea || hex.HexTypeId == HexTypeId.Ocean) && hex.BuiltImprovement == ImprovementTypeId.Port)
                                // land units may go from water to land
                            || (unitBaseType == UnitBaseType.Land && (nextHex.Hex.HexTypeId == HexTypeId.Sea || nextHex.Hex.HexTypeId == HexTypeId.Ocean) && hex.HexTypeId != HexTypeId.Sea && hex.HexTypeId != HexTypeId.Ocean))
                        {
                            queue.Enqueue(newPath);
                        }
                    }
                }
            }

            return orderedResult;
        }

        /// <summary>
        /// Returns each hex within distance steps of location once, without location itself;
        /// distance 0 gives an empty list, and distance 1 on an interior hex gives its six
        /// neighbours.
        /// </summary>
        public IEnumerable<Hex> GetSurrounding(Hex location, int distance)
        {
            var locationsResult = new List<Hex>();
            GetSurrounding(location, location, locationsResult, distance);
            return locationsResult;
        }

        /// <summary>
        /// Explores every neighbour down to the remaining depth, even ones already collected, so
        /// hexes reached by several routes are walked again; the Contains check only keeps the
        /// result free of duplicates.
        /// </summary>
        private void GetSurrounding(Hex originLocation, Hex location, List<Hex> locations, int distance)
        {
            if (distance == 0)
                return;

            var neighbours = NeighboursOf(location);

            foreach (var neighbour in neighbours)
            {
                if (neighbour != null)
                {
                    if (!locations.Contains(neighbour) && neighbour != originLocation)
                    {
                        locations.Add(neighbour);
                    }

                    GetSurrounding(originLocation, neighbour, locations, distance - 1);
                }
            }
        }

        private void TryAddHex(List<NeighbourHex> hexes, Hex h, NeighbourType neighbourType)
        {
            if (h != null)
            {
                hexes.Add(new NeighbourHex { NeighbourType = neighbourType, Hex = h });
            }
        }

        public List<Hex> NeighboursOf(Hex hex)
        {
            var myNeighbours = new List<Hex>();

            foreach (var hexNeighbour in NeighboursOfWithType(hex))
            {
                myNeighbours.Add(hexNeighbour.Hex);
            }

            return myNeighbours;
        }

        /// <summary>
        /// Odd rows are shifted right, so their upper and lower neighbours sit at x and x+1, while
        /// even rows use x-1 and x. For example, (2,1) has upper neighbours (2,0) and (3,0), while
        /// (2,2) has (1,1) and (2,1). Off-map neighbours are dropped, so edge hexes get fewer than
        /// six entries.
        /// </summary>
        public List<NeighbourHex> NeighboursOfWithType(Hex hex)
        {
            var myNeighbours = new List<NeighbourHex>();

            if (hex.Y % 2 != 0)
            {
                TryAddHex(myNeighbours, GetHex(hex.X, hex.Y - 1), NeighbourType.upper_left);
                TryAddHex(myNeighbours, GetHex(hex.X + 1, hex.Y - 1), NeighbourType.upper_right);
                TryAddHex(myNeighbours, GetHex(hex.X + 1, hex.Y), NeighbourType.right);
                TryAddHex(myNeighbours, GetHex(hex.X + 1, hex.Y + 1), NeighbourType.lower_right);
                TryAddHex(myNeighbours, GetHex(hex.X, hex.Y + 1), NeighbourType.lower_left);
                TryAddHex(myNeighbours, GetHex(hex.X - 1, hex.Y), NeighbourType.left);
            }
            else
            {

                var x = hex.X;
                var y = hex.Y;

                TryAddHex(myNeighbours, GetHex(x - 1, y - 1), NeighbourType.upper_left);
                TryAddHex(myNeighbours, GetHex(x, y - 1), NeighbourType.upper_right);
                TryAddHex(myNeighbours, GetHex(x + 1, y), NeighbourType.right);
                TryAddHex(myNeighbours, GetHex(x - 1, y), NeighbourType.left);
                TryAddHex(myNeighbours, GetHex(x - 1, y + 1), NeighbourType.lower_left);
                TryAddHex(myNeighbours, GetHex(x, y + 1), NeighbourType.lower_right);
            }

            return myNeighbours;
        }

        /// <summary>
        /// Pairs a neighbouring hex with its direction from the hex it was found for.
        /// </summary>
        public class NeighbourHex
        {
            public Hex Hex { get; set; }
            public NeighbourType NeighbourType { get; set; }
        }
    }
}

using System;
using System.Collections.Generic;

namespace PrincessCivilization
{
    /// <summary>
    /// Cheapest paths for a pony over the map; the cost of a step is the difficulty of the tile entered.
    /// </summary>
    public static class Pathfinding
    {
        /// <summary>
        /// Fills Pathfinding_Distance (int.MaxValue where unreachable) and Pathfinding_Predecessor of every tile,
        /// starting from the tile of the pony.
        /// </summary>
        public static void RecalculatePathfinding(Session session, Pony pony)
        {
            // Every tile is reset because distances and predecessors left from an earlier pony
            // would otherwise remain.
            foreach (Tile tile in session.Map)
            {
                tile.Pathfinding_Distance = int.MaxValue;
                tile.Pathfinding_Predecessor = null;
            }
            // The start tile is not checked for walkability or occupant, since the pony itself
            // stands on it.
            Tile start = pony.OccupiedTile;
            start.Pathfinding_Distance = 0;
            // Tiles may be queued more than once. A cheaper entry does not replace an older one,
            // so stale entries are skipped when they come out.
            PriorityQueue<int, Tile> open = new PriorityQueue<int, Tile>();
            open.Add(new KeyValuePair<int, Tile>(0, start));
            while (!open.IsEmpty)
            {
                // The key is read before dequeuing, because the tile alone cannot show whether
                // this entry is stale.
                KeyValuePair<int, Tile> next = open.Peek();
                Tile current = open.DequeueValue();
                if (next.Key > current.Pathfinding_Distance)
                {
                    continue; // already reached more cheaply
                }
                foreach (Tile neighbour in current.WalkableNeighbours)
                {
                    // Occupied tiles are never entered, so paths neither pass through nor end on
                    // another pony.
                    if (!neighbour.Walkable || neighbour.Occupant != null || !IsReachableInStory(session, neighbour)
                        || (pony.IsElementBearer && neighbour.ShroudLevel == ShroudLevel.Black)) // bearers cannot enter unexplored land
                    {
                        continue;
                    }
                    // The cost is the difficulty of the tile entered; entering tiles of difficulty
                    // 2 and then 3 from the start gives a distance of 5.
                    int distance = current.Pathfinding_Distance + neighbour.GetDifficulty();
                    if (distance < neighbour.Pathfinding_Distance)
                    {
                        neighbour.Pathfinding_Distance = distance;
                        neighbour.Pathfinding_Predecessor = current;
                        open.Add(new KeyValuePair<int, Tile>(distance, neighbour));
                    }
                }
            }
        }

        /// <summary>
        /// The west of the map opens in chapter 2, its far west in chapter 3 (see the map tooltip in MainPhase).
        /// </summary>
        private static bool IsReachableInStory(Session session, Tile tile)
        {
            // X <= 9 lies inside X <= 21, so the second check only matters while the west is open.
            if (session.FunctionsDisabled[Function.WesternEquestriaReachable] && tile.Coordinates.X <= 21)
            {
                return false;
            }
            if (session.FunctionsDisabled[Function.SouthwesternEquestriaReachable] && tile.Coordinates.X <= 9)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the signs count, so any offset maps to one of eight directions; from equal to to
        /// gives Right.
        /// </summary>
        public static Direction GetDirectionFromCoordinates(Tile from, Tile to)
        {
            int dx = Math.Sign(to.Coordinates.X - from.Coordinates.X);
            int dy = Math.Sign(to.Coordinates.Y - from.Coordinates.Y);
            if (dy < 0)
            {
                return dx < 0 ? Direction.TopLeft : (dx > 0 ? Direction.TopRight : Direction.Top);
            }
            if (dy > 0)
            {
                return dx < 0 ? Direction.BottomLeft : (dx > 0 ? Direction.BottomRight : Direction.Bottom);
            }
            return dx < 0 ? Direction.Left : Direction.Right;
        }
    }
}

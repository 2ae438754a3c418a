/*
 * Holds one map cell's state: its type and element, fog level, cultivation progress, the towns on
 * and around it, its occupant and its neighbour lists, plus scratch fields that pathfinding fills.
 * Walkable, the cultivation properties and GetDifficulty derive movement and cultivation rules
 * from that state. GetToolTip composes the text shown for the cell. The static factory builds a
 * cell from a level tile by mapping its name to a TileType and, for element tiles, to an Elements
 * value; both mappings throw ArgumentException on unknown names.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;

namespace PrincessCivilization
{
    /// <summary>
    /// One cell of the map. Built from the level's tile of the same place (see CreateTileFromStarboundTile).
    /// </summary>
    [Serializable]
    public class Tile
    {
        /// <summary>
        /// Upper bound for both CultivationLevel and ScheduledForCultivationUpToLevel, and the
        /// denominator shown in the tooltip.
        /// </summary>
        public const int MAXIMUM_CULTIVATION_LEVEL = 3;

        public Point Coordinates;
        public TileType Type;
        public Elements Element = Elements.Null;
        /// <summary>
        /// New cells start fully unexplored, and Black hides everything but "Unexplored land." in
        /// the tooltip.
        /// </summary>
        public ShroudLevel ShroudLevel = ShroudLevel.Black;
        public int MeadowVariant;
        public int CultivationLevel;
        /// <summary>
        /// The level cultivation is already scheduled up to. CanBeCultivated tests this value, not
        /// CultivationLevel, against the maximum, so scheduling cannot go past it.
        /// </summary>
        public int ScheduledForCultivationUpToLevel;
        public int RevealFullyAfter;
        public bool IsAdjacentToTown;
        /// <summary>
        /// The town standing on this tile (the 2x2 city tiles).
        /// </summary>
        public Town Town;
        /// <summary>
        /// The town whose 6x6 area holds this tile.
        /// </summary>
        public Town ControllingTown;
        public Pony Occupant;
        public QuestTile QuestTile;
        /// <summary>
        /// Cells a pony may step to. The pathfinder iterates these and still checks each one's
        /// Walkable and Occupant.
        /// </summary>
        public LinkedList<Tile> WalkableNeighbours = new LinkedList<Tile>();
        public LinkedList<Tile> AllNeighbours = new LinkedList<Tile>();
        /// <summary>
        /// Cheapest known cost from the pathfinding start, where int.MaxValue means unreached. The
        /// predecessor points one step back along that path.
        /// </summary>
        public int Pathfinding_Distance = int.MaxValue;
        public Tile Pathfinding_Predecessor;

        /// <summary>
        /// Ponies may stand on this tile. Water, mountains, cities, meteorites and the quest sites are only walked around.
        /// </summary>
        public bool Walkable
        {
            get
            {
                switch (Type)
                {
                    case TileType.Meadow:
                    case TileType.Forest:
                    case TileType.Element:
                    case TileType.Snow:
                        return true;
                    default:
                        return false;
                }
            }
        }

        private bool IsCultivableType
        {
            // Snow is walkable but not cultivable, so a snow cell never counts as cultivated.
            get { return Type == TileType.Meadow || Type == TileType.Forest || Type == TileType.Element; }
        }

        public bool IsCultivated
        {
            get { return IsCultivableType && CultivationLevel > 0; }
        }

        /// <summary>
        /// A town controls this tile and another level of cultivation can still be scheduled.
        /// </summary>
        public bool CanBeCultivated
        {
            // Requires a controlling town. For example, with 2 levels scheduled one more is
            // allowed, and with 3 none are.
            get { return IsCultivableType && ControllingTown != null && ScheduledForCultivationUpToLevel < MAXIMUM_CULTIVATION_LEVEL; }
        }

        /// <summary>
        /// Movement energy a pony spends to enter this tile.
        /// </summary>
        public int GetDifficulty()
        {
            // Roads in the controlling town take precedence over the fog rule, so a built road
            // gives the road cost even on unexplored land. ContainsKey guards the indexer for
            // towns without a Roads entry.
            if (ControllingTown != null && ControllingTown.Buildings.ContainsKey(BuildingID.Roads) && ControllingTown.Buildings[BuildingID.Roads].Constructed)
            {
                return Pony.TRAVELCOST_ROADS;
            }
            // Only fully visible cells get the known cost; every other shroud level pays the
            // unknown cost.
            if (ShroudLevel == ShroudLevel.Visible)
            {
                return Pony.TRAVELCOST_KNOWN;
            }
            return Pony.TRAVELCOST_UNKNOWN;
        }

        public string GetToolTip()
        {
            if (ShroudLevel == ShroudLevel.Black)
            {
                return "Unexplored land.";
            }
            string text;
            // Name precedence is quest site, then town, then element source, then the type name.
            if (QuestTile != null)
            {
                text = QuestTile.Name;
            }
            else if (Town != null)
            {
                text = Town.Name;
            }
            else if (Type == TileType.Element)
            {
                text = Version.i("Element of ", "Source of ") + Version.ElementName(Element);
            }
            else
            {
                // Spaces out camel-case type names, so SnowyMountain becomes "Snowy Mountain". The
                // \B keeps the leading capital from gaining a space.
                text = Regex.Replace(Type.ToString(), "(\\B[A-Z])", " $1");
            }
            // Town cells already show their own town's name, so the controlling town is appended
            // only for the cells around it.
            if (ControllingTown != null && Town == null)
            {
                text += " (" + ControllingTown.Name + ")";
            }
            // Shows progress on controlled or already cultivated cultivable cells, for example
            // "Meadow (X), cultivated 1/3, scheduled up to 2." for a meadow of a town named X.
            if (IsCultivableType && (CultivationLevel > 0 || ControllingTown != null))
            {
                text += ", cultivated " + CultivationLevel + "/" + MAXIMUM_CULTIVATION_LEVEL;
                if (ScheduledForCultivationUpToLevel > CultivationLevel)
                {
                    text += ", scheduled up to " + ScheduledForCultivationUpToLevel;
                }
            }
            if (Occupant != null)
            {
                text += ". " + Occupant.Name + " is here";
            }
            return text + ".";
        }

        public static Tile CreateTileFromStarboundTile(Starbound.RealmFactoryCore.Tile starboundTile, int x, int y)
        {
            Tile tile = new Tile();
            tile.Coordinates = new Point(x, y);
            // Throws for unknown names. The element is read only for element tiles, so other names
            // never reach GetElementFromStarboundString.
            tile.Type = GetTileTypeFromStarboundString(starboundTile.Name);
            if (tile.Type == TileType.Element)
            {
                tile.Element = GetElementFromStarboundString(starboundTile.Name);
            }
            return tile;
        }

        /// <summary>
        /// Throws ArgumentException for a level tile that is not placed on the map.
        /// </summary>
        public static TileType GetTileTypeFromStarboundString(string name)
        {
            // The five element names all map to TileType.Element; the specific element comes from
            // GetElementFromStarboundString.
            switch (name)
            {
                case "ElementGenerosity":
                case "ElementHonesty":
                case "ElementKindness":
                case "ElementLaughter":
                case "ElementLoyalty":
                    return TileType.Element;
                case "Meadow": return TileType.Meadow;
                case "Forest": return TileType.Forest;
                case "City": return TileType.City;
                case "Ocean": return TileType.Ocean;
                case "Mountain": return TileType.Mountain;
                case "Snow": return TileType.Snow;
                case "SnowyMountain": return TileType.SnowyMountain;
                case "StarshipEnterprise": return TileType.StarshipEnterprise;
                case "ZecorasHut": return TileType.ZecorasHut;
                case "ExtradimensionalPortal": return TileType.ExtradimensionalPortal;
                case "Meteorite": return TileType.Meteorite;
                default: throw new ArgumentException("No tile type is named " + name + ".");
            }
        }

        public static Elements GetElementFromStarboundString(string name)
        {
            switch (name)
            {
                case "ElementGenerosity": return Elements.Generosity;
                case "ElementHonesty": return Elements.Honesty;
                case "ElementKindness": return Elements.Kindness;
                case "ElementLaughter": return Elements.Laughter;
                case "ElementLoyalty": return Elements.Loyalty;
                default: throw new ArgumentException("No element tile is named " + name + ".");
            }
        }
    }
}

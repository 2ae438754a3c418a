/*
 * Models a map unit that either carries an amount of one element or, with no element, acts as an
 * explorer. A separate draconequus flag excludes both roles. The constructor places the pony on a
 * tile and registers it as that tile's occupant. Draw picks a sprite-sheet frame from the facing
 * direction, the travel state and whether the tile belongs to a player-owned town, while Update
 * advances the counter that drives the walking frames. The static name helpers draw from the
 * session's random generator, so they need a session in progress.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PrincessCivilization
{
    [Serializable]
    public class Pony:Actor
    {
        public bool Fresh;
        public int MovementEnergy;
        public string Name;
        public Tile OccupiedTile;
        public Elements ElementWorn;
        public int ElementAmount;
        public Direction FacingDirection;
        public Vector2 DetailedPosition;
        public Tile PathTarget;
        public bool InTravel;
        public Tile TravelTarget;
        /// <summary>
        /// Null means the pony is idle, as IsIdle checks; an empty list still counts as busy.
        /// </summary>
        public List<Tile> TravelQueue;
        public int AnimationStep;
        public float DistanceToCover;
        public int TravelSpeed;
        public const int TEXTURE_WIDTH = 94;
        public const int CHANGE_TEXTURE_AFTER_X_ANIMATION_STEPS = 10;
        /// <summary>
        /// Per-turn energy step that HowManyTurnsUntilWalks uses to convert a remaining cost into
        /// turns.
        /// </summary>
        public const int MAXIMUM_ENERGY = 60;

        public const int TRAVELCOST_UNKNOWN = 50;
        public const int TRAVELCOST_KNOWN = 30;
        public const int TRAVELCOST_ROADS = 10;
        public bool IsIdle
        {
            get
            {
                return TravelQueue == null;
            }
        }
        /// <summary>
        /// True only for a pony that is not a draconequus and wears no element. Setting it to true
        /// clears the element; setting it to false throws.
        /// </summary>
        public bool Explorer
        {
            get
            {
                return (ElementWorn == Elements.Null) && (!(IsDraconequus));
            }
            set
            {
                if (value)
                    ElementWorn = Elements.Null;
                else
                    throw new Exception("You cannot remove Explorership this way.");
            }
        }
        public bool IsElementBearer
        {
            get
            {
                return (ElementWorn != Elements.Null) && (!(IsDraconequus));
            }
        }
        /// <summary>
        /// Links pony and tile both ways: the pony stores the tile and its coordinates, and the
        /// tile's Occupant is set to this pony, replacing any earlier occupant. DetailedPosition
        /// starts at the tile centre, so tile (3, 5) gives (3.5, 5.5).
        /// </summary>
        public Pony(string name, Elements elementBearer,  
            int elementAmount, Direction initialDirection, Tile coordinateTile)
        {
            Name = name;
            ElementWorn = elementBearer;
            ElementAmount = elementAmount;
            FacingDirection = initialDirection;
            Coordinates = coordinateTile.Coordinates;
            OccupiedTile = coordinateTile;
            coordinateTile.Occupant = this;
            DetailedPosition = new Vector2(Coordinates.X + 0.5f, Coordinates.Y + 0.5f);

            PathTarget = null;
            IsDraconequus = false;
            InTravel = false;
            TravelTarget = null;
        }

        internal static string GetRandomPonyName(Elements elementWorn)
        {
            string[] names = new string[]{
"Sweet Tooth",
"Red June",
"Ambrosia",
"Amira",
"Apple Bottom",
"Bonnie",
"Bottlecap",
"Candy Mane",
"Candy Twirl",
"Emerald",
"Dosie Dough",
"Amethyst Star",
"Smooth",
"Sooth Silver",
"Crescendo",
"Dainty Dove",
"Flounder"};

            // Next's upper bound is exclusive, so every index from 0 to Length - 1 can be chosen
            // and none lies past the end.
            return names[ImprovedGame.SessionInProgress.RandomSeed.Next(0, names.Length)];
        }
        internal static string GetRandomDraconequusName()
        {
            string[] names = new string[]{
"draco",
"equus",
"sooth",
"rover",
"delta",
"chaos",
"lover"};
            // Eight characters are drawn uniformly from this 38-character string. x, y and z each
            // appear five times, so each of them is five times as likely as any other letter. The
            // result is a prefix, a hyphen and eight letters.
            string valid = "abcdefghijklmnopqrstuvwxyzzyxyxzyxzxyz";
            string toret = "";
            for (int i = 0; i < 8; i++)
                toret += valid[ImprovedGame.SessionInProgress.RandomSeed.Next(0, valid.Length)];
            return names[ImprovedGame.SessionInProgress.RandomSeed.Next(0, names.Length)] + "-" + toret;
        }
        internal static string GetRandomMalePonyName()
        {
            string[] names = new string[]{
"Gingerbread",
"Goldengrape",
"Herald",
"Hercules",
"Icy Drop",
"Jim Beam",
"Klein",
"Lucky Clover",
"Meadow Song",
"Noteworthy",
"Orion",
"Star Gazer"};

            return names[ImprovedGame.SessionInProgress.RandomSeed.Next(0, names.Length)];
        }
        /// <summary>
        /// Next(0, 10) below 3 (that is, 0, 1 or 2) switches to the male list, about 3 picks in 10.
        /// If the chosen name equals not, a fixed fallback name, marked male, is returned instead.
        /// </summary>
        internal static string GetRandomPonyNameAndGender(out bool ismale, string not="")
        {
            string name = GetRandomPonyName(Elements.Null);
            ismale = false;
            if (ImprovedGame.SessionInProgress.RandomSeed.Next(0, 10) < 3)
            {
                name = GetRandomMalePonyName();
                ismale = true;
            }
            if (name != not)
                return name;
            else
            {
                ismale = true;
                return "Deep Clone";
            }
        }

        /// <summary>
        /// Frames are 94-pixel squares, with the column chosen by direction. Row 0 is an idle pony
        /// outside any player-owned town, row 1 is an idle pony on a player-owned town's tile, and
        /// rows 2 to 7 are used while travelling or shown in the bar.
        /// </summary>
        public void Draw(SpriteBatch sb, Rectangle rectThisPony, bool displayInBar = false)
        {
            Texture2D tex = Data.Ponies[ElementWorn];
            Rectangle frame;
            int frameX = getXPositionFromDirection(FacingDirection);
            // The walking frame changes every 10 Update calls and cycles through 6 rows.
            // AnimationStep 37 gives 37 / 10 = 3 and 3 % 6 = 3, so row 5 at y = 470. In the bar
            // the x offset is fixed at 188, column 2, the Right-facing column.
            if (InTravel || displayInBar)
                frame = new Rectangle(displayInBar ? 188 : Pony.TEXTURE_WIDTH * frameX,
                                        Pony.TEXTURE_WIDTH * (2 + AnimationStep / CHANGE_TEXTURE_AFTER_X_ANIMATION_STEPS % 6),
                                        Pony.TEXTURE_WIDTH, Pony.TEXTURE_WIDTH);
            else if (OccupiedTile.ControllingTown != null && OccupiedTile.ControllingTown.PlayerOwned)
                frame = new Rectangle(TEXTURE_WIDTH * frameX, TEXTURE_WIDTH, Pony.TEXTURE_WIDTH, Pony.TEXTURE_WIDTH);
            else frame = new Rectangle(TEXTURE_WIDTH * frameX, 0, Pony.TEXTURE_WIDTH, Pony.TEXTURE_WIDTH);
            sb.Draw(tex, rectThisPony, frame, Color.White);
        }
        private int getXPositionFromDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.Bottom: return 4;
                case Direction.BottomLeft: return 5;
                case Direction.BottomRight: return 3;
                case Direction.Left: return 6;
                case Direction.Right: return 2;
                case Direction.Top: return 0;
                case Direction.TopLeft: return 7;
                case Direction.TopRight: return 1;
            }
            throw new Exception("This direction does not exist.");
        }
        public void Update()
        {
            AnimationStep++;
        }
        
        /// <summary>
        /// Counts the turns until a move of this difficulty happens, with the current turn counted
        /// as 1. With 20 energy and cost 50, the 30 missing points need ceil(30 / 60) = 1 more
        /// turn, giving 2. With 0 energy and cost 150, ceil(2.5) = 3, giving 4.
        /// </summary>
        public int HowManyTurnsUntilWalks(int difficulty)
        {
            if (difficulty<=MovementEnergy)
        return 1;
            return ((int)Math.Ceiling((difficulty - MovementEnergy) / (float)MAXIMUM_ENERGY)) + 1;
        }

        public bool IsDraconequus { get; set; }
    }
}

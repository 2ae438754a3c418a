/*
 * Holds the whole state of one game and sets it up: GenerateNewSession builds the tile map from
 * level data, links each tile to its neighbours, places ten towns with their acquisition
 * requirements and fills the function locks. Rules, Map, Towns, Quests and BuildingTemplates stay
 * null until it runs. Turn code then calls AdvanceQuestTimers and AdvanceTimeToNextMonth, which
 * start story quests at fixed turn counts. StartQuest, CompleteQuest and QuestReachFlag hand quest
 * actions to the RulesManager created during generation. Movement orders and element extraction go
 * through Pathfinding, whose results live on the tiles, so the selected pony's paths are
 * recomputed after other pathfinding runs.
 */
using Auxiliary;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrincessCivilization {
    [Serializable]
    public class Session {
        /// <summary>
        /// One generator for the whole session: it picks meadow variants and the starting ±1
        /// element nudges in GenerateNewSession.
        /// </summary>
        public System.Random RandomSeed = new System.Random();
        public TimeSpan PlayTime = new TimeSpan();
        public List<IInterventionEvent> Events = new List<IInterventionEvent>();
        public int CurrentTurnNumber = 1;
        public int CurrentChapter = 1;
        /// <summary>
        /// This counter and the next one grow in AdvanceQuestTimers once CurrentChapter reaches 2
        /// or 3. Quests start on exact values, so each starts only once.
        /// </summary>
        public int TurnsSinceChapter2;
        public int TurnsSinceChapter3;
        /// <summary>
        /// Grows only in story mode from chapter 2 on, while chaos waves are still locked and
        /// Discordia is player-owned. At 5 it unlocks chaos waves, and that also stops the count.
        /// </summary>
        public int TurnsSinceDiscordiaAcquisition;
        public List<Pony> Ponies = new List<Pony>();
        public List<BuildingTemplate> BuildingTemplates;
        public LinkedList<Line> SpikesLog = new LinkedList<Line>();
        public LinkedList<Letter> Letters = new LinkedList<Letter>();
        public List<string> ResolvedFriendshipProblems = new List<string>();
        /// <summary>
        /// Dialogue lines waiting after CurrentLine; BypassTutorial empties both.
        /// </summary>
        public Queue<Line> Lines = new Queue<Line>();
        public RulesManager Rules;
        public Line CurrentLine;
        public bool StoryMode;
        public bool FullTilesTipGiven;
        public int PrincessXP;
        public DateTime RealTime;

        //   MISCELLANEOUS SETTINGS   //
        public int MapWidth = 50;
        /// <summary>
        /// With MapWidth, sizes Map and bounds TileExists; GenerateNewSession reads both, so
        /// changes must come before it runs.
        /// </summary>
        public int MapHeight = 35;
        public bool Sound_BackgroundMusic = true;
        public bool Sound_SFXPowerIncreased = true;
        public bool Sound_SFXTownSelected = true;
        public bool Sound_SFXQuestCompleted = true;
        public bool Sound_SFXVoices = true;
        public Vector2 CurrentCenterScreen;
        public Actor SelectedActor;
        /// <summary>
        /// After generation this holds a false entry for every feat except Feat.Null.
        /// </summary>
        public Dictionary<Feat, bool> Feats = new Dictionary<Feat, bool>();
        public List<Festival> ScheduledFestivals = new List<Festival>();
        public Difficulty Difficulty = Difficulty.Normal;
        public float Zoom;
        public bool IsPony;
        /// <summary>
        /// Replaced in GenerateNewSession by one entry per virtue, each set to HIGH_VIRTUE_DEFAULT
        /// (50).
        /// </summary>
        public Dictionary<HighVirtue, int> HighVirtues = new Dictionary<HighVirtue, int>();
        public Tile[,] Map;
        public List<Town> Towns;
        public int Year = 1;
        /// <summary>
        /// Runs 1 to 12; AdvanceTimeToNextMonth rolls 12 over to 1 and adds a year.
        /// </summary>
        public int Month = 1;
        public List<Quest> Quests;
        public int RoyalTreasury = 10000;
        public int PrincessPowerLevel = 1;
        /// <summary>
        /// Returns null when no town has that ID, as List.Find does.
        /// </summary>
        public Town GetTownById(TownID townID) { return Towns.Find(t => t.ID == townID); }
        /// <summary>
        /// Total XP needed for the level above the current one, from a table up to level 20.
        /// Example: at level 3 the next level is 4, so 690. It matches PrincessXPToThisLevel one
        /// level higher.
        /// </summary>
        public int PrincessXPToLevelUp {
            get {
                if (PrincessPowerLevel + 1 == 2) { return 40; }
                if (PrincessPowerLevel + 1 == 3) { return 300; }
                if (PrincessPowerLevel + 1 == 4) { return 690; }
                if (PrincessPowerLevel + 1 == 5) { return 1150; }
                if (PrincessPowerLevel + 1 == 6) { return 1720; }
                if (PrincessPowerLevel + 1 == 7) { return 2380; }
                if (PrincessPowerLevel + 1 == 8) { return 3200; }
                if (PrincessPowerLevel + 1 == 9) { return 4000; }
                if (PrincessPowerLevel + 1 == 10) { return 4960; }
                if (PrincessPowerLevel + 1 == 11) { return 6020; }
                if (PrincessPowerLevel + 1 == 12) { return 7180; }
                if (PrincessPowerLevel + 1 == 13) { return 8440; }
                if (PrincessPowerLevel + 1 == 14) { return 10000; }
                if (PrincessPowerLevel + 1 == 15) { return 11300; }
                if (PrincessPowerLevel + 1 == 16) { return 12800; }
                if (PrincessPowerLevel + 1 == 17) { return 14500; }
                if (PrincessPowerLevel + 1 == 18) { return 16200; }
                if (PrincessPowerLevel + 1 == 19) { return 18000; }
                if (PrincessPowerLevel + 1 == 20) { return 20000; }

                // Beyond level 20 a quadratic is used and truncated by the int cast. Example: at
                // level 20 the next level is 21, and 49.643·441 + 16.808·21 − 172.31 ≈ 22073.2
                // becomes 22073.
                return (int)(49.643f * (PrincessPowerLevel + 1) * (PrincessPowerLevel + 1) + 16.808f * (PrincessPowerLevel + 1) - 172.31f);
            }
        }
        /// <summary>
        /// Total XP at which the current level began: 0 at level 1, the same table as above, and
        /// the same quadratic past level 20.
        /// </summary>
        public int PrincessXPToThisLevel {
            get {
                if (PrincessPowerLevel == 1) { return 0; }
                if (PrincessPowerLevel == 2) { return 40; }
                if (PrincessPowerLevel == 3) { return 300; }
                if (PrincessPowerLevel == 4) { return 690; }
                if (PrincessPowerLevel == 5) { return 1150; }
                if (PrincessPowerLevel == 6) { return 1720; }
                if (PrincessPowerLevel == 7) { return 2380; }
                if (PrincessPowerLevel == 8) { return 3200; }
                if (PrincessPowerLevel == 9) { return 4000; }
                if (PrincessPowerLevel == 10) { return 4960; }
                if (PrincessPowerLevel == 11) { return 6020; }
                if (PrincessPowerLevel == 12) { return 7180; }
                if (PrincessPowerLevel == 13) { return 8440; }
                if (PrincessPowerLevel == 14) { return 10000; }
                if (PrincessPowerLevel == 15) { return 11300; }
                if (PrincessPowerLevel == 16) { return 12800; }
                if (PrincessPowerLevel == 17) { return 14500; }
                if (PrincessPowerLevel == 18) { return 16200; }
                if (PrincessPowerLevel == 19) { return 18000; }
                if (PrincessPowerLevel == 20) { return 20000; }

                return (int)(49.643f * PrincessPowerLevel * PrincessPowerLevel + 16.808f * PrincessPowerLevel - 172.31f);
            }
        }        

        /// <summary>
        /// After generation every Function has a key here, and true means locked. Story mode starts
        /// with everything locked and free play with nothing locked. Indexing before
        /// GenerateNewSession throws KeyNotFoundException.
        /// </summary>
        public Dictionary<Function, bool> FunctionsDisabled = new Dictionary<Function, bool>();
        public int BonusCodeAlreadyActivated;

        private const int HIGH_VIRTUE_DEFAULT = 50;

        /// <summary>
        /// Only records the Corrupted flag; all game content comes from GenerateNewSession.
        /// </summary>
        public Session(bool corrupted = false)
        {
            Corrupted = corrupted;
        }
        public bool Corrupted { get; set; }

        public void GenerateNewSession(bool storymode, bool ispony)
        {
            // Must come first: StartQuest below runs quest actions through Rules.
            this.Rules = new RulesManager(this);
            this.IsPony = ispony;
            // Set before StartQuest, which returns at once when StoryMode is false, so free play
            // never gets the tutorial quest.
            this.StoryMode = storymode;
            this.BuildingTemplates = new List<BuildingTemplate>();
            this.BuildingTemplates.AddRange(BuildingTemplate.CreateAllBuildingTemplates(ispony));
            this.Quests = new List<Quest>();
            Quest.LoadQuests(); // fresh quests: a game played before in this run changed the loaded ones
            // The Quests list is created above because StartQuest inserts into it.
            StartQuest(QuestID.Chapter1_Tutorial);
            this.HighVirtues = new Dictionary<HighVirtue, int>();
            foreach (HighVirtue highVirtue in Enum.GetValues(typeof(HighVirtue)))
            {
                this.HighVirtues.Add(highVirtue, HIGH_VIRTUE_DEFAULT);
            }
            // Map is indexed [x, y], with x below MapWidth and y below MapHeight.
            Map = new Tile[MapWidth, MapHeight];
            for (int x = 0; x < this.MapWidth; x++)
            {
                for (int y = 0; y < this.MapHeight; y++)
                {
                    Tile tile = new Tile();

                    // The level data is queried with y first and x second, and the resulting tile
                    // is given its own x and y.
                    tile = Tile.CreateTileFromStarboundTile(Data.StarboundLevel.GetTile(y, x), x, y);
                    // Next(0, 3) yields 0, 1 or 2.
                    if (tile.Type == TileType.Meadow) { tile.MeadowVariant = RandomSeed.Next(0, 3); }

                    this.Map[x, y] = tile;
                    // Ocean starts visible; every other tile starts fully shrouded until revealed.
                    if (this.Map[x, y].Type == TileType.Ocean)
                    {
                        this.Map[x, y].ShroudLevel = ShroudLevel.Visible;
                    }
                    else
                    {
                        this.Map[x, y].ShroudLevel = ShroudLevel.Black;
                    }
                    if (tile.Type == TileType.ExtradimensionalPortal) { tile.QuestTile = new QuestTile(QuestTile.PORTALNAME, QuestTile.PORTALDESCRIPTION, tile); }
                    if (tile.Type == TileType.StarshipEnterprise) { tile.QuestTile = new QuestTile(QuestTile.STARSHIPNAME, QuestTile.STARSHIPDESCRIPTION, tile); }
                    if (tile.Type == TileType.ZecorasHut) { tile.QuestTile = new QuestTile(QuestTile.ZECORANAME, QuestTile.ZECORADESCRIPTION, tile); }
                }
            }

            // A second pass is needed because neighbour links point at tiles that must already
            // exist. Each tile checks the eight surrounding cells, so a corner tile ends with 3
            // neighbours and an edge tile with 5.
            for (int x = 0; x < this.MapWidth; x++)
            {
                for (int y = 0; y < this.MapHeight; y++)
                {
                    for (int neighborX = x - 1; neighborX <= x + 1; neighborX++)
                    {
                        for (int neighborY = y - 1; neighborY <= y + 1; neighborY++)
                        {
                            if (neighborX == x && neighborY == y) { continue; }
                            if (!TileExists(neighborX, neighborY)) { continue; }
                            // WalkableNeighbours gets only neighbours that are walkable at this
                            // moment; AllNeighbours gets every neighbour.
                            if (Map[neighborX, neighborY].Walkable) { Map[x, y].WalkableNeighbours.AddLast(Map[neighborX, neighborY]); }
                            Map[x, y].AllNeighbours.AddLast(Map[neighborX, neighborY]);
                        }
                    }
                }
            }

            // Towns are placed after the map exists because placement writes into tiles. Each
            // Point is the top-left tile of the town's 2×2 footprint, and three names depend on
            // IsPony.
            this.Towns = new List<Town>();
            PutNewTownAtCoordinates(new Town("Terres gelées", new Point(28, 2), TownID.TerresGelees, 17, 145));
            PutNewTownAtCoordinates(new Town(this.IsPony ? "Canterlot" : "Castle Evil", new Point(34, 13), TownID.CANTERLOT, 85, 46));
            PutNewTownAtCoordinates(new Town(this.IsPony ? "Trottingham" : "Temple of Darkness", new Point(31, 21), TownID.TROTTINGHAM, 50, 63));
            PutNewTownAtCoordinates(new Town(this.IsPony ? "Ponyville" : "Starting Village", new Point(31, 28), TownID.PONYVILLE, 35, 43));
            PutNewTownAtCoordinates(new Town("Detrot City", new Point(44, 15), TownID.DetrotCity, 90, 30));
            PutNewTownAtCoordinates(new Town("Neigh Orleans", new Point(43, 27), TownID.NeighOrleans, 67, 27));
            PutNewTownAtCoordinates(new Town("DiScoRdIA", new Point(15, 16), TownID.DISCORDIA, 10, 10));
            PutNewTownAtCoordinates(new Town("Seaddle", new Point(7, 8), TownID.Seaddle, 125, 55));
            PutNewTownAtCoordinates(new Town("Hoofington", new Point(4, 19), TownID.Hoofington, 17, 57));
            PutNewTownAtCoordinates(new Town("Las Pegasus", new Point(11, 31), TownID.LasPegasus, 110, 50));
            // Runs after every town is placed. Where two towns' squares overlap, the town later in
            // the list wins ControllingTown.
            AssignTilesToTowns();

            // Each non-Null element of each town moves by +1 or −1 with even odds. Each town then
            // gets a BuildingStatus, with both flags false, for every template.
            foreach (Town town in this.Towns)
            {
                foreach (Elements element in Version.AllElements)
                {
                    if (element == Elements.Null) { continue; }
                    town.Elements[element] += this.RandomSeed.Next(0, 2) == 0 ? 1 : -1;
                }
                foreach (BuildingTemplate bTemplate in this.BuildingTemplates)
                {
                    town.Buildings.Add(bTemplate.ID, new BuildingStatus(bTemplate, false, false));
                }
            }

            // Every ID used here was placed above, so GetTownById finds a town each time.
            GetTownById(TownID.TROTTINGHAM).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.DonateBits, 25000));
            GetTownById(TownID.TROTTINGHAM).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.PrincessLevel, 2));
            GetTownById(TownID.CANTERLOT).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.DonateBits, 400000));
            GetTownById(TownID.CANTERLOT).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.PrincessLevel, 4));
            GetTownById(TownID.TerresGelees).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.DonateBits, 700000));
            GetTownById(TownID.TerresGelees).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.PrincessLevel, 4));
            GetTownById(TownID.DetrotCity).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.DonateBits, 800000));
            GetTownById(TownID.DetrotCity).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.TotalPopulation, 30));
            GetTownById(TownID.DetrotCity).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.PrincessLevel, 4));
            GetTownById(TownID.NeighOrleans).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.DonateBits, 400000));
            GetTownById(TownID.NeighOrleans).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.MergeElement, Elements.Generosity, 10));
            GetTownById(TownID.NeighOrleans).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.MergeElement, Elements.Kindness, 10));
            GetTownById(TownID.LasPegasus).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.MergeElement, Elements.Loyalty, 70));
            GetTownById(TownID.LasPegasus).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.PrincessLevel, 5));
            GetTownById(TownID.Hoofington).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.MergeElement, Elements.Generosity, 1));
            GetTownById(TownID.Hoofington).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.MergeElement, Elements.Honesty, 1));
            GetTownById(TownID.Hoofington).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.MergeElement, Elements.Kindness, 1));
            GetTownById(TownID.Hoofington).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.MergeElement, Elements.Laughter, 1));
            GetTownById(TownID.Hoofington).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.MergeElement, Elements.Loyalty, 1));
            GetTownById(TownID.Seaddle).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.PrincessLevel, 11));
            GetTownById(TownID.Seaddle).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.TotalPopulation, 50));
            GetTownById(TownID.DISCORDIA).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.MergeElement, Elements.Kindness, 30));
            GetTownById(TownID.DISCORDIA).AcquisitionRequirements.Add(new AcquisitionRequirement(AcquisitionRequirementType.PrincessLevel, 5));
            // Ponyville starts owned, and the tiles around its top-left tile (31, 28) are
            // revealed.
            GetTownById(TownID.PONYVILLE).PlayerOwned = true;
            Rules.RevealTilesAroundTown(this.Map[31, 28]);
            // In story mode every function starts locked and is unlocked later by quests and
            // timers; in free play all start unlocked.
            foreach (Function function in Enum.GetValues(typeof(Function)))
            {
                this.FunctionsDisabled.Add(function, storymode);
            }
            foreach (Feat feat in Enum.GetValues(typeof(Feat)))
            {
                if (feat == Feat.Null) { continue; }
                this.Feats.Add(feat, false);
            }
            // Centres the view on (32, 29), which lies inside Ponyville's 2×2 footprint.
            this.CurrentCenterScreen = new Vector2(32, 29);
            // Run once towns exist, since it reads their queues.
            this.SetEndOfTurnWarningIfAppropriate();
            this.Zoom = 1.0f;
        }
        /// <summary>
        /// Gives each town a 6×6 square of tiles, from −2 to +3 on each axis. Example: Ponyville at
        /// (31, 28) controls x 29–34 and y 26–31. No TileExists check is made, so each square must
        /// lie inside the map; all ten placed above do.
        /// </summary>
        private void AssignTilesToTowns()
        {
            foreach (Town town in this.Towns)
            {
                for (int x = town.Coordinates.X - 2; x <= town.Coordinates.X + 3; x++)
                {
                    for (int y = town.Coordinates.Y - 2; y <= town.Coordinates.Y + 3; y++)
                    {
                        Map[x, y].ControllingTown = town;
                    }
                }
            }
        }
        public bool IsEndOfTurnWarning { get; set; }
        /// <summary>
        /// Recomputes the flag from scratch. It is true if any timed event is undelayable, or if
        /// any owned town has an empty queue without DoNotWarnIfQueueIsEmpty set.
        /// </summary>
        public void SetEndOfTurnWarningIfAppropriate()
        {
            this.IsEndOfTurnWarning = false;
            foreach (IInterventionEvent e in this.Events)
            {
                if (e is TimedEvent && (e as TimedEvent).Undelayable) { this.IsEndOfTurnWarning = true; }
            }
            foreach (Town town in this.Towns)
            {
                if (town.PlayerOwned && town.Queue.Count == 0 && !town.DoNotWarnIfQueueIsEmpty) { this.IsEndOfTurnWarning = true; }
            }
            // Walks backwards because DismissEvent removes from Events during the loop. It drops
            // "Queue is empty!" notices whose town now has queued items or has the warning muted.
            // The flag above is set before these dismissals.
            for (int i = this.Events.Count - 1; i >= 0; i--)
            {
                IInterventionEvent e = this.Events[i];
                // Empty-queue notices are recognised only by this exact caption text.
                if (e is TownNoticeEvent && e.GetCaption() == "Queue is empty!")
                {
                    if ((e as TownNoticeEvent).Town.Queue.Count > 0 || (e as TownNoticeEvent).Town.DoNotWarnIfQueueIsEmpty)
                    { this.DismissEvent(e); }
                }
            }
        }

        /// <summary>
        /// Takes the shared quest object from Quest.Quests and runs its OnReceive actions. It then
        /// inserts the quest at the front, so the newest quest comes first.
        /// </summary>
        public void StartQuest(QuestID questID)
        {
            if (!this.StoryMode) { return; }
            Quest quest = Quest.Quests[questID];
            this.Rules.ExecuteQuestActions(quest, quest.OnReceive);
            this.Quests.Insert(0, quest);
        }
        public void CompleteQuest(Quest quest)
        {
            // The completion event is sent before the ownership check, so it goes out even for a
            // quest not held.
            Equatec.SendEvent(Equatec.QUESTCOMPLETED, quest.Name);
            if (!Quests.Contains(quest))
            {
                Auxiliary.Root.SendToast("You completed a quest you did not have. Weird.", null, 5, GUIIcon.Quests);
                return;
            }
            SFX.PlaySFX(SoundEffect.QuestComplete, PlaybackDelay.Enqueue);
            quest.Completed = true;
            this.Rules.ExecuteQuestActions(quest, quest.OnComplete);
            // Removing and re-adding moves the quest to the end, so completed quests trail the
            // active ones, which StartQuest puts at the front.
            Quests.Remove(quest);
            Quests.Add(quest);
            Rules.Quests_VerifyCompletion();
        }
        /// <summary>
        /// Marks the town's 2×2 footprint with Town, then marks the 12 tiles of the surrounding 4×4
        /// ring as IsAdjacentToTown. Like AssignTilesToTowns, it has no bounds check.
        /// </summary>
        private void PutNewTownAtCoordinates(Town town)
        {
            this.Towns.Add(town);
            this.Map[town.Coordinates.X, town.Coordinates.Y].Town = town;
            this.Map[town.Coordinates.X + 1, town.Coordinates.Y].Town = town;
            this.Map[town.Coordinates.X, town.Coordinates.Y + 1].Town = town;
            this.Map[town.Coordinates.X + 1, town.Coordinates.Y + 1].Town = town;
            for (int x = town.Coordinates.X - 1; x <= town.Coordinates.X + 2; x++)
            {
                for (int y = town.Coordinates.Y - 1; y <= town.Coordinates.Y + 2; y++)
                {
                    if (x == town.Coordinates.X - 1 || x == town.Coordinates.X + 2 || y == town.Coordinates.Y - 1 || y == town.Coordinates.Y + 2)
                    {
                        this.Map[x, y].IsAdjacentToTown = true;
                    }
                }
            }
        }
        public void AdvanceTimeToNextMonth()
        {
            this.Month++;
            if (this.Month > 12)
            {
                this.Year++;
                this.Month = 1;
            }
        }
        public bool TileExists(int x, int y)
        {
            return (x >= 0) && (y >= 0) && (x < this.MapWidth) && (y < this.MapHeight);
        }
        /// <summary>
        /// The turn number rises first, so checks below see the new values. Example: when the turn
        /// goes from 5 to 6, random events unlock.
        /// </summary>
        public void AdvanceQuestTimers()
        {
            this.CurrentTurnNumber++;
            if (this.CurrentChapter >= 2) { this.TurnsSinceChapter2++; }
            if (this.CurrentChapter >= 3) { this.TurnsSinceChapter3++; }
            if (this.CurrentChapter >= 2 && this.StoryMode && this.FunctionsDisabled[Function.ChaosWaves] && this.GetTownById(TownID.DISCORDIA).PlayerOwned) { this.TurnsSinceDiscordiaAcquisition++; }
            if (this.StoryMode)
            {
                if (CurrentTurnNumber == 6) { this.FunctionsDisabled[Function.RandomEventsHappening] = false; }
                // Chapter 2 quests start 8, 16, 18, 24 and 30 turns into the chapter; exact
                // equality starts each one once.
                if (this.TurnsSinceChapter2 == 8) { this.StartQuest(QuestID.Chapter2_Applejack); }
                if (this.TurnsSinceChapter2 == 16) { this.StartQuest(QuestID.Chapter2_Fluttershy); }
                if (this.TurnsSinceChapter2 == 24) { this.StartQuest(QuestID.Chapter2_RainbowDash); }
                if (this.TurnsSinceChapter2 == 18) { this.StartQuest(QuestID.Chapter2_Rarity); }
                if (this.TurnsSinceChapter2 == 30) { this.StartQuest(QuestID.Chapter2_PinkiePie); }
                // Unlocks chaos waves 5 turns after Discordia is acquired; the counter above then
                // stops growing.
                if (this.FunctionsDisabled[Function.ChaosWaves] && this.TurnsSinceDiscordiaAcquisition >= 5) { this.FunctionsDisabled[Function.ChaosWaves] = false; }
                if (this.TurnsSinceChapter3 == 6) { this.StartQuest(QuestID.Chapter3_ToutesCesMerveilles); }
                if (this.TurnsSinceChapter3 == 16) { this.StartQuest(QuestID.Chapter3_Q); }
            }
        }
        /// <summary>
        /// Chapters 2 and 3 open a map region and start their quests; any other number only sets
        /// CurrentChapter.
        /// </summary>
        public void BeginChapter(int chapter)
        {
            this.CurrentChapter = chapter;
            switch (chapter)
            {
                case 2:
                    this.FunctionsDisabled[Function.WesternEquestriaReachable] = false;
                    
                    this.StartQuest(QuestID.Chapter2_OhTheMostDreadfulOfNights);
                    this.StartQuest(QuestID.Chapter2_YouMustComeToCanterlotAtOnce);
                    this.StartQuest(QuestID.Chapter2_WideWideWorldOfEquestria);

                    break;
                case 3:
                    this.FunctionsDisabled[Function.SouthwesternEquestriaReachable] = false;
                    this.StartQuest(QuestID.Chapter3_Endgame_FriendshipIsMagic);
                    this.StartQuest(QuestID.Chapter3_Endgame_TheHighestLevelAlicorn);
                    this.StartQuest(QuestID.Chapter3_IKnowThatHumansExist);
                    break;
            }
        }
        /// <summary>
        /// Dismissing an event twice only shows a toast; the list is left unchanged.
        /// </summary>
        public void DismissEvent(IInterventionEvent interventionEvent)
        {
            if (this.Events.Contains(interventionEvent))
            {
                this.Events.Remove(interventionEvent);
            }
            else
            {
                Auxiliary.Root.SendToast("This event was already dismissed.", Color.DarkRed, 5, GUIIcon.Quests);
            }
        }
        /// <summary>
        /// Adds the pony's worn element to the town through Rules, then removes the pony from the
        /// list and from its tile. It also clears the selection if that pony was selected.
        /// </summary>
        public void MergePonyToTown(Pony pony, Town town)
        {
            this.Rules.GenerateElement(town, pony.ElementWorn, pony.ElementAmount);
            Ponies.Remove(pony);
            pony.OccupiedTile.Occupant = null;
            if (pony == this.SelectedActor) { this.DeselectActor(); }
        }
        /// <summary>
        /// The pony takes the tile's element at a fixed amount of 50, and the tile becomes a
        /// meadow. Since this can change routes, pathfinding is redone when the pony is selected.
        /// </summary>
        public void ExtractElementAura(Pony pony)
        {
            pony.ElementWorn = pony.OccupiedTile.Element;
            pony.ElementAmount = 50;
            pony.OccupiedTile.Type = TileType.Meadow;
            if (pony == this.SelectedActor) { Pathfinding.RecalculatePathfinding(this, pony); }
        }
        /// <summary>
        /// Pathfinding writes distance and predecessor onto the tiles from the mover's position. A
        /// target with distance below Int32.MaxValue is reachable; otherwise the pony's path state
        /// is cleared.
        /// </summary>
        public void OrderMovement(Pony mover, Tile tile)
        {
            Pathfinding.RecalculatePathfinding(this, mover);

            if (tile.Pathfinding_Distance < Int32.MaxValue)
            {
                mover.PathTarget = tile;
                mover.Fresh = true;
                mover.TravelQueue = new System.Collections.Generic.List<Tile>();
                Tile path = mover.PathTarget;
                // Walks predecessors back from the target, inserting each at the front, so
                // TravelQueue runs from the first step to the target. The start tile, which has no
                // predecessor, is left out.
                while (path.Pathfinding_Predecessor != null)
                {
                    mover.TravelQueue.Insert(0, path);
                    path = path.Pathfinding_Predecessor;
                }
            }
            else
            {
                mover.TravelQueue = null;
                mover.PathTarget = null;
                mover.Fresh = false;
            }

            // The run above overwrote the tile data with the mover's paths, so it is redone for
            // the selected pony.
            if (this.SelectedActor is Pony) { Pathfinding.RecalculatePathfinding(this, (Pony)this.SelectedActor); }
        }
        internal void DeselectActor()
        {
            this.SelectedActor = null;
        }
        /// <summary>
        /// Does nothing unless an uncompleted tutorial is in Quests. It unlocks the tutorial's
        /// functions, drops pending dialogue, then completes the tutorial through CompleteQuest.
        /// </summary>
        internal void BypassTutorial()
        {
            Quest tutorial = this.Quests.Find(q => q.ID == QuestID.Chapter1_Tutorial && !q.Completed);
            if (tutorial == null) { return; }
            this.FunctionsDisabled[Function.EndTurnButton] = false;
            this.FunctionsDisabled[Function.EnqueueBonusCard] = false;
            this.FunctionsDisabled[Function.EnqueueConstruction] = false;
            this.FunctionsDisabled[Function.EnqueueCultivation] = false;
            this.FunctionsDisabled[Function.LoreButton] = false;
            this.FunctionsDisabled[Function.HighVirtuesButton] = false;
            this.FunctionsDisabled[Function.RemoveFromQueue] = false;
            this.FunctionsDisabled[Function.ExportElement] = false;
            this.Lines.Clear();
            this.CurrentLine = null;
            this.CompleteQuest(tutorial);
        }

        /// <summary>
        /// Each flag runs its OnFlagComplete actions only the first time it is reached for a quest.
        /// </summary>
        internal void QuestReachFlag(Quest quest, string flag)
        {
            if (!quest.FlagsReceived.Contains(flag))
            {
                quest.FlagsReceived.Add(flag);
                this.Rules.ExecuteQuestActions(quest, quest.OnFlagComplete[flag]);
            }
        }

        /// <summary>
        /// Normal allows draconequi from turn 35 and Hard from turn 20; any other difficulty never
        /// allows them.
        /// </summary>
        public bool DraconequiCanBeCreated
        {
            get
            {
                if (this.Difficulty == Difficulty.Normal && this.CurrentTurnNumber >= 35) { return true; }
                if (this.Difficulty == Difficulty.Hard && this.CurrentTurnNumber >= 20) { return true; }

                return false;
            }
        }

        /// <summary>
        /// Turns 35 and 20 give 2, whatever the difficulty. Otherwise only multiples of 15 spawn,
        /// and Normal needs multiples of 30. Example: turn 45 gives 0 on Normal and 2 on Hard, turn
        /// 120 gives 4, and turn 180 or later gives 6.
        /// </summary>
        internal int SpawnHowManyDraconequi(int turnNumber)
        {
            if (turnNumber == 35 || turnNumber == 20) { return 2; }
            if (turnNumber % 15 != 0) { return 0; }
            if (turnNumber % 30 != 0 && this.Difficulty == Difficulty.Normal) { return 0; }
            if (turnNumber < 105) { return 2; }
            if (turnNumber < 180) { return 4; }
            return 6;
        }

        /// <summary>
        /// Returns false while either endgame quest is missing from Quests, as before chapter 3 or
        /// outside story mode.
        /// </summary>
        internal bool AreEndgameQuestsComplete()
        {
            Quest q1 = Quests.Find(q => q.ID == QuestID.Chapter3_Endgame_FriendshipIsMagic);
            Quest q2 = Quests.Find(q => q.ID == QuestID.Chapter3_Endgame_TheHighestLevelAlicorn);
            if (q1 == null || q2 == null) { return false; }
            return q1.Completed && q2.Completed;
        }
    }
}

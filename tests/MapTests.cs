/*
 * Drives the map screen as a player would, on the one game thread the shared fixture owns. Most
 * tests start a fresh session and put a MainPhase alone on the phase stack. They then feed it key
 * presses, clicks at screen pixels and minimap jumps through the helpers below, so every pixel
 * position assumes the 1024x768 layout and moves with it. Other tests call session rules such as
 * EndTurn or RecalculatePathfinding directly. Together the tests check tiles, ponies, quests,
 * letters, cheat keys, sound-effect queueing and the order of music tracks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PrincessCivilization;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shares the one started game with DataTests. xUnit runs the tests of one collection one after
    /// another, so no two of them write the static Root state at the same time.
    /// </summary>
    [Collection("Game")]
    public class MapTests
    {
        private readonly GameFixture F;

        /// <summary>
        /// Functions that both tutorial tests require to be enabled once the tutorial is over.
        /// </summary>
        private static readonly Function[] TutorialFunctions = { Function.EndTurnButton, Function.EnqueueBonusCard, Function.EnqueueConstruction,
            Function.EnqueueCultivation, Function.LoreButton, Function.HighVirtuesButton, Function.RemoveFromQueue, Function.ExportElement };

        public MapTests(GameFixture fixture)
        {
            F = fixture;
        }

        /// <summary>
        /// The phase on top is the last element of Root.PhaseStack, so popups opened by a click
        /// show up here.
        /// </summary>
        private static GamePhase Top => Root.PhaseStack.Last();

        /// <summary>
        /// Flattens the map grid into all its tiles; elsewhere a tile is indexed as s.Map[x, y].
        /// </summary>
        private static IEnumerable<Tile> Tiles(Session s) => s.Map.Cast<Tile>();

        /// <summary>
        /// A distance below int.MaxValue marks a tile that the last pathfinding run reached; any
        /// other tile counts as unreached.
        /// </summary>
        private static bool Reached(Tile t) => t.Pathfinding_Distance < int.MaxValue;

        private static void MouseAt(int x, int y, ButtonState left = ButtonState.Released)
        {
            // Old and new states are set alike, so the next frame sees no mouse movement and no
            // change of button, while a held left button reads as Pressed in both.
            Root.Mouse_OldState = Root.Mouse_NewState = new MouseState(x, y, 0, left, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        // The map screen alone on the stack, the mouse resting on the map away from the scrolling edges.
        private static MainPhase Map(Session s)
        {
            // Root is static and the game is shared, so clearing the stack drops phases left by
            // earlier tests.
            Root.PhaseStack.Clear();
            Root.PushPhase(new MainPhase(s));
            MouseAt(300, 300);
            return (MainPhase)Top;
        }

        // The map's centre is at (332, 294) on 1024x768 (right bar 360, town bar 180).
        private void ClickTile(MainPhase m, Tile t)
        {
            // At zoom 1 a tile is 80 pixels wide, and never less than 1. For example, tile X 31
            // with the view centred at X 31.5 gives 332 + (31 + 0.5 - 31.5) * 80 = 332, the centre
            // column; the + 0.5 aims at the middle of the tile.
            float size = (float)Math.Max(1, Math.Round(m.Session.Zoom * 80));
            Vector2 c = m.Session.CurrentCenterScreen;
            F.Click(m, 332 + (int)((t.Coordinates.X + 0.5f - c.X) * size), 294 + (int)((t.Coordinates.Y + 0.5f - c.Y) * size));
        }

        // Holds the left button over the tile on the minimap (7 pixels a tile from (667, 517)).
        private void Minimap(MainPhase m, int x, int y)
        {
            // The + 3 aims inside the 7-pixel cell: for (32, 29) this is (894, 723). As Click
            // does, a frame is drawn with the mouse there before the key-less Press runs the
            // update that reacts to the held button.
            MouseAt(667 + 7 * x + 3, 517 + 7 * y + 3, ButtonState.Pressed);
            F.Game.DrawFrame();
            F.Press(m);
            // Putting the mouse back, with the button released, keeps later frames from jumping
            // again or scrolling at the screen edge.
            MouseAt(300, 300);
        }

        // Event boxes stack up, 40 pixels each, from above the town bar (or the tooltip bar).
        private void ClickEvent(MainPhase m, IInterventionEvent e)
        {
            // The - 20 aims at the middle of a 40-pixel box. For example, the first event with
            // nothing selected is clicked at y 748 - 0 - 20 = 728; with an actor selected the
            // stack starts 200 pixels higher.
            F.Click(m, 210, (m.Session.SelectedActor == null ? 748 : 548) - 40 * m.Session.Events.IndexOf(e) - 20);
        }

        /// <summary>
        /// All three modifiers plus the key, held for a single frame.
        /// </summary>
        private void Cheat(MainPhase m, Keys key) => F.Press(m, Keys.LeftControl, Keys.LeftShift, Keys.LeftAlt, key);

        private void Next(MainPhase m, int lines)
        {
            // Press empties the old keyboard state each time, so every K counts as a fresh press.
            // The Says checks after each call expect one line of dialogue per press.
            for (int i = 0; i < lines; i++) F.Press(m, Keys.K);
        }

        // Escape on the popup on top, a second to fade, then Root's removal of the ended phases.
        private void Close()
        {
            // The popup is taken before Escape, so that Fade goes on updating this popup and not
            // whatever is on top afterwards.
            GamePhase top = Top;
            F.Press(top, Keys.Escape);
            F.Fade(top);
        }

        private static void Says(Session s, string lineId) => Assert.Equal(lineId, s.CurrentLine.LineID);

        [Fact]
        public void TheTutorialUnlocksFunctionsLineByLineAndEndsAtTurnFour()
        {
            F.Run(() =>
            {
                // Story mode starts the tutorial, whose lines the steps below follow one by one.
                Session s = GameFixture.NewSession(true);
                MainPhase m = Map(s);
                Town pv = s.GetTownById(TownID.PONYVILLE);
                // Any cultivable tile that Ponyville controls; it is clicked both before and after
                // cultivation is unlocked.
                Tile field = Tiles(s).First(t => t.ControllingTown == pv && t.CanBeCultivated);
                // Each step below checks the current line, then does what that line asks: scroll
                // with an arrow key, jump on the minimap, zoom out with O, click tiles or buttons,
                // end the turn with Ctrl+Enter, or press K to read on.
                F.Press(m, Keys.LeftControl, Keys.Enter);
                Says(s, "T_WELCOME"); Next(m, 3);
                // The empty Press lets a frame pass with no key held before the next line is
                // checked.
                Says(s, "MOVESCREEN"); F.Press(m, Keys.Right); F.Press(m);
                Says(s, "T_MINIMAP"); Next(m, 1);
                Says(s, "MOVESCREEN2"); Minimap(m, 32, 29);
                Says(s, "ZOOM"); F.Press(m, Keys.O); F.Press(m);
                Says(s, "LEFTCLICKONPONYVILLE"); ClickTile(m, s.Map[31, 28]);
                Says(s, "T_TOWNBAR"); ClickTile(m, field);
                // Cultivation is still locked at this line, so the click on the field queues
                // nothing.
                Assert.Empty(pv.Queue);
                Next(m, 2);
                Says(s, "ENABLECULTIVATION"); ClickTile(m, field);
                Says(s, "T_CULTIVATION"); Next(m, 1);
                Says(s, "ENABLECONSTRUCTION"); F.Click(m, 309, 609); // Buildings
                // Buildings sit in two columns 420 pixels apart and in rows 60 pixels apart, in
                // the order of pv.Buildings' keys. For example, index 3 gives (277 + 420, 81 + 60)
                // = (697, 141).
                int roads = pv.Buildings.Keys.ToList().IndexOf(BuildingID.Roads);
                F.Click(Assert.IsType<BuildingConstructionPhase>(Top), 277 + roads % 2 * 420, 81 + roads / 2 * 60);
                F.Click(Top, 222, 719); // Begin Construction
                // Close removes the construction popup, and the empty Press gives the map a frame
                // before the next line is checked.
                Close(); F.Press(m);
                Says(s, "T_QUEUE"); Next(m, 1);
                Says(s, "TUTORIAL_TURN1ENDS"); F.Press(m, Keys.LeftControl, Keys.Enter);
                Says(s, "DISABLEENDTURNLEFTCLICKONPONYVILLE"); ClickTile(m, s.Map[31, 28]);
                Says(s, "T_TURN2"); Next(m, 2);
                Says(s, "TUTORIAL_TURN2ENDS"); F.Press(m, Keys.LeftControl, Keys.Enter);
                Says(s, "TUTORIAL_TURN3BEGINS"); Next(m, 4);
                Says(s, "TUTORIAL_TURN3ENDS");
                // Both events raised by turn 3 are answered before the last turn ends: the
                // friendship problem first, then the choice of festival host.
                ClickEvent(m, s.Events.OfType<FriendshipProblemEvent>().Single());
                // Answers are 40 pixels apart from y 454, so the index of the correct option picks
                // the button; index 2 would be clicked at y 534.
                int advice = FriendshipProblem.AllProblems.Find(p => p.Name == "I Harmed My Friend").Options.FindIndex(o => o.Correct);
                F.Click(Top, 512, 454 + 40 * advice);
                F.Click(Top, 272, 694); // Confirm choice
                Close();
                ClickEvent(m, s.Events.OfType<SchedulingEvent>().Single());
                F.Click(Top, 322, 409); // Ponyville hosts
                F.Click(Top, 512, 634); // Confirm host town
                Close();
                F.Press(m, Keys.LeftControl, Keys.Enter);

                Assert.Equal(4, s.CurrentTurnNumber);
                Assert.True(s.Quests.Single(q => q.ID == QuestID.Chapter1_Tutorial).Completed);
                Assert.Contains(s.Letters, l => l.Headline == "Lessons Learned");
                Assert.Contains(s.Quests, q => q.ID == QuestID.Chapter1_ApplebuckSeason && !q.Completed);
                Assert.All(TutorialFunctions, f => Assert.False(s.FunctionsDisabled[f]));
            });
        }

        [Fact]
        public void CtrlShiftAltKSkipsTheTutorialOnceAndUnlocksItsFunctions()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(true);
                MainPhase m = Map(s);
                Quest tutorial = s.Quests.Single(q => q.ID == QuestID.Chapter1_Tutorial);
                // One plain frame passes before the cheat is used.
                F.Press(m);

                Cheat(m, Keys.K);

                Assert.True(tutorial.Completed);
                Assert.All(TutorialFunctions, f => Assert.False(s.FunctionsDisabled[f]));
                Assert.Contains(s.Quests, q => q.ID == QuestID.Chapter1_BoldlyGoWhereNoponyHasGoneBefore && !q.Completed);
                // No line tied to the tutorial is left waiting.
                Assert.DoesNotContain(s.Lines, l => l.AssociatedQuest == tutorial);
                // Treasury, XP and quest count are taken together, so one comparison shows that
                // the second cheat added none of them.
                var before = (s.RoyalTreasury, s.PrincessXP, s.Quests.Count);
                Cheat(m, Keys.K); // a finished tutorial gives nothing more
                Assert.Equal(before, (s.RoyalTreasury, s.PrincessXP, s.Quests.Count));
            });
        }

        [Fact]
        public void TheMapScrollsZoomsJumpsByTheMinimapAndSelectsWhatIsClicked()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                MainPhase m = Map(s);
                // Each arrow key and its W/A/S/D twin must move the view centre one way. Only the
                // sign of the change is compared, so the size of a scroll step is left open.
                foreach ((Keys key, int dx, int dy) in new[] { (Keys.Left, -1, 0), (Keys.A, -1, 0), (Keys.Right, 1, 0), (Keys.D, 1, 0), (Keys.Up, 0, -1), (Keys.W, 0, -1), (Keys.Down, 0, 1), (Keys.S, 0, 1) })
                {
                    Vector2 before = s.CurrentCenterScreen;
                    F.Press(m, key);
                    Assert.Equal((dx, dy), (Math.Sign(s.CurrentCenterScreen.X - before.X), Math.Sign(s.CurrentCenterScreen.Y - before.Y)));
                }
                // After P sets the zoom to 2, two presses of O bring it to 0.5, where ClickTile
                // works with tiles of round(0.5 * 80) = 40 pixels.
                F.Press(m, Keys.P);
                Assert.Equal(2f, s.Zoom);
                F.Press(m, Keys.O); F.Press(m, Keys.O);
                Assert.Equal(0.5f, s.Zoom);

                Tile hut = Tiles(s).Single(t => t.Type == TileType.ZecorasHut);
                Minimap(m, hut.Coordinates.X, hut.Coordinates.Y);
                // The minimap jump centres the view on the tile; the cast drops any fraction the
                // centre carries.
                Assert.Equal(hut.Coordinates, new Point((int)s.CurrentCenterScreen.X, (int)s.CurrentCenterScreen.Y));
                ClickTile(m, hut);
                Assert.Null(s.SelectedActor); // unexplored
                // Once the hut is visible, the same click selects its quest tile.
                hut.ShroudLevel = ShroudLevel.Visible;
                ClickTile(m, hut);
                Assert.Same(hut.QuestTile, s.SelectedActor);
                // Jumping back to (32, 29) brings the tile (31, 28) and its town on screen for the
                // last click.
                Minimap(m, 32, 29);
                ClickTile(m, s.Map[31, 28]);
                Assert.Same(s.Map[31, 28].Town, s.SelectedActor);
            });
        }

        [Fact]
        public void ClickingTheSelectedTownsTileQueuesItAndClickingAgainOrTheQueueRemoves()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                MainPhase m = Map(s);
                Town pv = s.GetTownById(TownID.PONYVILLE);
                Tile field = Tiles(s).First(t => t.ControllingTown == pv && t.CanBeCultivated);
                // Selects the town first; clicks on its tiles then act on its queue.
                ClickTile(m, s.Map[31, 28]);

                // Three clicks queue three cultivation items and schedule the field up to level 3.
                for (int i = 0; i < 3; i++) ClickTile(m, field);
                Assert.Equal((3, 3), (pv.Queue.Count, field.ScheduledForCultivationUpToLevel));
                ClickTile(m, field); // fully scheduled: a click takes a level back out
                Assert.Equal((2, 2), (pv.Queue.Count, field.ScheduledForCultivationUpToLevel));
                F.Click(m, 289, 687); // the first item of the queue in the town bar
                // Removing the first item leaves one, still aimed at the field, and the scheduled
                // level falls back to 1.
                Assert.Same(field, pv.Queue.Single().TargetTile);
                Assert.Equal(1, field.ScheduledForCultivationUpToLevel);
            });
        }

        [Fact]
        public void RenameTakesTheTypedNameOnEnter()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                MainPhase m = Map(s);
                ClickTile(m, s.Map[31, 28]);
                F.Click(m, 585, 609); // Rename
                GamePhase rename = Top;

                // Back deletes the last letter of the current name and the typed text is added
                // after it. Ponyville becomes Ponyvill, then Ponyville Heights, which is the name
                // the check expects.
                F.Press(rename, Keys.Back);
                F.Type("e Heights");
                F.Press(rename, Keys.Enter);

                Assert.Equal("Ponyville Heights", s.GetTownById(TownID.PONYVILLE).Name);
            });
        }

        [Fact]
        public void TheManualListsTheLoreAndOpensAChapter()
        {
            F.Run(() =>
            {
                F.Click(Map(GameFixture.NewSession(false)), 844, 101); // Manual
                LorePhase lore = Assert.IsType<LorePhase>(Top);
                int last = LoreChapter.AllLore.Count - 1;

                // Chapter titles are 37 pixels apart from y 101; with 10 chapters the last one
                // would sit at 101 + 37 * 9 = 434.
                F.Click(lore, 192, 101 + 37 * last);

                // Chapter is private, so it is read through reflection.
                Assert.Same(LoreChapter.AllLore[last], GameFixture.Private(typeof(LorePhase), lore, "Chapter"));
            });
        }

        [Fact]
        public void SpikesLogKeepsPastLinesAndOpensALetter()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(true);
                MainPhase m = Map(s);
                // The log is checked after one frame and one K, before BypassTutorial changes
                // which lines remain.
                F.Press(m); F.Press(m, Keys.K);
                Assert.Equal(new[] { "T_LETTER", "T_WELCOME" }, s.SpikesLog.Select(l => l.LineID));
                s.BypassTutorial();

                F.Press(m, Keys.J);
                GamePhase log = Assert.IsType<SpikesLogPhase>(Top);
                F.Click(log, 477, 96); // Letters
                F.Click(log, 512, 146); // the newest

                // The newest letter is the first node of s.Letters, and it is the one the second
                // click opened.
                Assert.Same(s.Letters.First.Value, Assert.IsType<LetterReadPhase>(Top).Letter);
            });
        }

        [Fact]
        public void AnExplorerWalksItsPathTurnByTurnAndDiscoversTrottingham()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                MainPhase m = Map(s);
                // Spawned at Ponyville without an element, so unexplored land is open to this
                // pony, unlike a bearer's.
                s.Rules.SpawnPony(s.GetTownById(TownID.PONYVILLE), Elements.Null, 0);
                Pony p = s.Ponies.Single();
                // Zoomed out once before the two clicks: the first selects the pony, the second
                // sets its target (31, 23).
                F.Press(m, Keys.O);
                ClickTile(m, p.OccupiedTile);
                ClickTile(m, s.Map[31, 23]);

                foreach (int y in new[] { 26, 25, 24, 23 }) // 60 energy a turn: explored land costs 30, unexplored 50
                {
                    // Traced: from its start, the explored step to 26 costs 30 and the unexplored
                    // step after it would bring the total to 80, which is over 60, so turn one
                    // stops at 26. Each later turn pays for exactly one 50-energy step: 25, 24,
                    // then 23.
                    if (y < 26) s.Rules.EndTurn();
                    // Frames run until this turn's walk is over; the cap of 500 keeps a stuck pony
                    // from hanging the test.
                    for (int i = 0; i < 500 && (p.InTravel || p.Fresh); i++) F.Press(m);
                    Assert.Equal(y, p.Coordinates.Y);
                }

                Assert.True(p.IsIdle);
                // Standing at 23, the pony has uncovered (31, 21), two rows further on, and the
                // discovery event names Trottingham.
                Assert.Equal(ShroudLevel.Visible, s.Map[31, 21].ShroudLevel);
                Assert.Contains(s.Events, e => e.GetCaption() == "You have discovered Trottingham!");
                // A foggy tile due to clear after 5 turns stays foggy through 4 turn ends and
                // clears on the fifth.
                Tile fog = Tiles(s).First(t => t.ShroudLevel == ShroudLevel.Foggy && t.RevealFullyAfter == 5);
                for (int turn = 0; turn < 4; turn++) s.Rules.EndTurn();
                Assert.Equal(ShroudLevel.Foggy, fog.ShroudLevel);
                s.Rules.EndTurn();
                Assert.Equal(ShroudLevel.Visible, fog.ShroudLevel);
            });
        }

        [Fact]
        public void IdlePoniesAreTabbedToAndExtractCancelAndMerge()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                MainPhase m = Map(s);
                Town pv = s.GetTownById(TownID.PONYVILLE);
                s.Rules.SpawnPony(pv, Elements.Kindness, 10);
                Pony bearer = s.Ponies.Single();
                // A free Element tile outside every town's control, for the scout to stand on.
                Tile aura = Tiles(s).First(t => t.Type == TileType.Element && t.ControllingTown == null && t.Occupant == null);
                Pony scout = new Pony("Scout", Elements.Null, 0, Direction.Right, aura); // no energy left this turn
                s.Ponies.Add(scout);

                // Tab picks the idle scout here; Shift+Tab later goes back to the bearer.
                F.Press(m, Keys.Tab);
                Assert.Same(scout, s.SelectedActor);
                F.Click(m, 554, 613); // Extract
                // Extracting moves 50 of the tile's element onto the scout and turns the tile into
                // meadow.
                Assert.Equal((aura.Element, 50, TileType.Meadow), (scout.ElementWorn, scout.ElementAmount, aura.Type));
                for (int i = 0; i < 15; i++) F.Press(m); // the view centres on her
                // A free neighbour is made visible so that it can be clicked as a target.
                Tile next = aura.WalkableNeighbours.First(t => t.Occupant == null);
                next.ShroudLevel = ShroudLevel.Visible;
                ClickTile(m, next);
                Assert.Same(next, scout.PathTarget);
                // With no energy left the scout stays put, so cancelling clears her target and
                // leaves her idle.
                F.Click(m, 354, 613); // Cancel Movement
                Assert.True(scout.PathTarget == null && scout.IsIdle);

                F.Press(m, Keys.LeftShift, Keys.Tab);
                Assert.Same(bearer, s.SelectedActor);
                int kindness = pv.Elements[Elements.Kindness];
                // Merging hands the bearer's 10 Kindness to the town, removes her and clears the
                // selection.
                F.Click(m, 554, 613); // Merge
                Assert.Equal(kindness + 10, pv.Elements[Elements.Kindness]);
                Assert.Equal(new[] { scout }, s.Ponies);
                Assert.Null(s.SelectedActor);
            });
        }

        [Fact]
        public void PathsAreCheapestAndAvoidPoniesUnwalkableTilesAndTheLockedWest()
        {
            F.Run(() =>
            {
                // Story mode keeps the west locked until chapter 2.
                Session s = GameFixture.NewSession(true);
                Town pv = s.GetTownById(TownID.PONYVILLE);
                s.Rules.SpawnPony(pv, Elements.Null, 0);
                s.Rules.SpawnPony(pv, Elements.Null, 0);
                Pony p = s.Ponies[0];

                Pathfinding.RecalculatePathfinding(s, p);

                Assert.Equal(30, s.Map[31, 26].Pathfinding_Distance); // explored
                Assert.Equal(80, s.Map[31, 25].Pathfinding_Distance); // then unexplored
                // The second pony's tile is never entered, because a tile with an occupant is not
                // a step.
                Assert.False(Reached(s.Ponies[1].OccupiedTile));
                // Every reached tile except the start must be walkable, free and east of X 21. Its
                // distance must equal its predecessor's plus its own difficulty, so a step costs
                // the tile entered. No reached neighbour may offer a cheaper way in, which makes
                // every distance a shortest one.
                Assert.All(Tiles(s).Where(t => Reached(t) && t != p.OccupiedTile), t =>
                {
                    Assert.True(t.Walkable && t.Occupant == null && t.Coordinates.X > 21);
                    Assert.Equal(t.Pathfinding_Predecessor.Pathfinding_Distance + t.GetDifficulty(), t.Pathfinding_Distance);
                    Assert.All(t.WalkableNeighbours.Where(Reached), n => Assert.True(t.Pathfinding_Distance <= n.Pathfinding_Distance + t.GetDifficulty()));
                });

                // With roads built and chapter 2 begun, the explored step falls from 30 to 10 and
                // the unexplored one still adds 50 (10 + 50 = 60). Land with X from 10 to 21
                // opens, while X 9 and below stays closed.
                pv.Buildings[BuildingID.Roads].Constructed = true;
                s.BeginChapter(2);
                Pathfinding.RecalculatePathfinding(s, p);
                Assert.Equal((10, 60), (s.Map[31, 26].Pathfinding_Distance, s.Map[31, 25].Pathfinding_Distance));
                Assert.Contains(Tiles(s), t => Reached(t) && t.Coordinates.X > 9 && t.Coordinates.X <= 21);
                Assert.DoesNotContain(Tiles(s), t => Reached(t) && t.Coordinates.X <= 9);
            });
        }

        [Fact]
        public void ABearerKeepsToExploredLand()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                s.Rules.SpawnPony(s.GetTownById(TownID.PONYVILLE), Elements.Generosity, 10);

                // A pony carrying an element is held to explored land: no black-shrouded tile is
                // reached, while the explored step still costs 30.
                Pathfinding.RecalculatePathfinding(s, s.Ponies[0]);

                Assert.Equal(30, s.Map[31, 26].Pathfinding_Distance);
                Assert.DoesNotContain(Tiles(s), t => Reached(t) && t.ShroudLevel == ShroudLevel.Black);
            });
        }

        [Fact]
        public void ZecorasHutTakesTheGenerosityOfABearerBesideItForRarity()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(true);
                s.BypassTutorial();
                s.StartQuest(QuestID.Chapter2_Rarity);
                MainPhase m = Map(s);
                Quest rarity = s.Quests.Single(q => q.ID == QuestID.Chapter2_Rarity);
                Tile hut = Tiles(s).Single(t => t.Type == TileType.ZecorasHut);
                hut.ShroudLevel = ShroudLevel.Visible;
                // Two free tiles beside the hut, one for each bearer; only the Generosity bearer
                // is to be taken.
                Tile[] beside = hut.WalkableNeighbours.Where(t => t.Occupant == null).Take(2).ToArray();
                Pony kind = new Pony("Kind", Elements.Kindness, 50, Direction.Right, beside[0]);
                s.Ponies.Add(kind);
                s.Ponies.Add(new Pony("Generous", Elements.Generosity, 50, Direction.Right, beside[1]));
                // The minimap jump puts the hut on screen for the click that selects it.
                Minimap(m, hut.Coordinates.X, hut.Coordinates.Y);
                ClickTile(m, hut);

                F.Click(m, 120, 633); // Give elements of Generosity to Zecora

                // The 50 Generosity counts toward the quest at once and the giver leaves the map,
                // freeing her tile; the quest completes only when the turn ends.
                Assert.Equal(50, rarity.QuestIntegerCompletedValue);
                Assert.Equal(new[] { kind }, s.Ponies);
                Assert.Null(beside[1].Occupant);
                s.Rules.EndTurn();
                Assert.True(rarity.Completed);
                Assert.Contains(s.Letters, l => l.Headline == "Generosity");
            });
        }

        [Fact]
        public void CheatCodesRevealPayBoostAndCompleteAndTheEasterEggGivesXpOnce()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(true);
                MainPhase m = Map(s);
                int money = s.RoyalTreasury;
                // Each town's values expected after the F cheat, taken before it: 20 more
                // population and 20 more Kindness.
                var boosted = s.Towns.Select(t => (t.PopulationPoints + 20, t.Elements[Elements.Kindness] + 20)).ToList();
                Quest top = s.Quests.First();

                Cheat(m, Keys.S);
                Assert.All(Tiles(s), t => Assert.Equal(ShroudLevel.Visible, t.ShroudLevel));
                Cheat(m, Keys.V);
                Assert.Equal(money + 50000, s.RoyalTreasury);
                Cheat(m, Keys.F);
                Assert.Equal(boosted, s.Towns.Select(t => (t.PopulationPoints, t.Elements[Elements.Kindness])));
                Cheat(m, Keys.Q);
                Assert.True(top.Completed);
                int xp = s.PrincessXP;
                // Ctrl+Shift+G, without Alt, is pressed twice, yet the XP rises by 1500 only once.
                for (int i = 0; i < 2; i++) F.Press(m, Keys.LeftControl, Keys.LeftShift, Keys.G);
                Assert.Equal(xp + 1500, s.PrincessXP);
            });
        }

        [Fact]
        public void QueuedEffectsPlayOneAfterAnotherAndTheMusicMovesToTheNextTrack()
        {
            F.Run(() =>
            {
                Root.PhaseStack.Clear();
                // A bare phase on the stack lets frame updates run without the map screen.
                Root.PushPhase(new GamePhase());
                var effects = (Dictionary<SoundEffect, FSound>)GameFixture.Private(typeof(SFX), null, "SoundEffects");
                // Effects from earlier tests are stopped and the queue is run dry first, so only
                // the two effects below are queued.
                foreach (FSound effect in effects.Values) effect.Stop();
                while (((Queue<FMOD.Channel>)GameFixture.Private(typeof(SFX), null, "EffectQueue")).Count > 0) F.Game.UpdateFrame(); // what earlier games queued
                SFX.PlaySFX(SoundEffect.QuestComplete, PlaybackDelay.Enqueue);
                SFX.PlaySFX(SoundEffect.PrincessPowerIncreased, PlaybackDelay.Enqueue);
                FMOD.Channel first = effects[SoundEffect.QuestComplete].Channel, second = effects[SoundEffect.PrincessPowerIncreased].Channel;
                // The second effect's position before it starts; it must not move while the first
                // still plays.
                uint waiting = Position(second);
                F.Game.UpdateFrame();
                F.Game.UpdateFrame(); // the first still plays: the second waits
                // 50 ms of real time lets the first effect advance by at least that much.
                Thread.Sleep(50);
                Assert.True(Position(first) >= 50);
                Assert.Equal(waiting, Position(second));
                first.setPosition(uint.MaxValue, FMOD.TIMEUNIT.MS); // the first ends
                F.Game.UpdateFrame();
                Thread.Sleep(50);
                Assert.True(Position(second) >= waiting + 50);

                var tracks = (List<FSound>)GameFixture.Private(typeof(ImprovedGame), F.Game, "BackgroundMusicTracks");
                // Once per track: ending the playing track makes the next frame start the
                // following one, wrapping from the last to the first. With 3 tracks, index 2 is
                // followed by index 0.
                foreach (FSound _ in tracks)
                {
                    FSound playing = Music();
                    playing.Channel.setPosition(uint.MaxValue, FMOD.TIMEUNIT.MS); // the track ends
                    F.Game.UpdateFrame();
                    Assert.Same(tracks[(tracks.IndexOf(playing) + 1) % tracks.Count], Music());
                    Assert.True(Music().IsPlaying);
                }
            });
        }

        /// <summary>
        /// The playing track is a private field of the game, read through reflection.
        /// </summary>
        private FSound Music() => (FSound)GameFixture.Private(typeof(ImprovedGame), F.Game, "BackgroundMusic");

        private static uint Position(FMOD.Channel channel)
        {
            uint position = 0;
            // FMOD hands back the position through the ref argument, in the milliseconds asked
            // for.
            channel.getPosition(ref position, FMOD.TIMEUNIT.MS);
            return position;
        }
    }
}

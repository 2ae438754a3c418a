/*
 * xUnit tests that drive the game's popups through the fixture's simulated clicks and key presses,
 * then check the resulting session state. Each test runs its body through F.Run on a fresh session
 * from GameFixture.NewSession. OnMain resets the static Root phase stack to a lone MainPhase, and
 * Over puts a popup on top of it. The test then clicks fixed screen points, reads the topmost
 * phase with Top, and asserts on the treasury, town queues, elements, events and quests. Tests in
 * one xUnit collection don't run in parallel, and these tests share the static phase stack,
 * GameOptions and Festival.AllFestivals.
 */
using System.Collections.Generic;
using System.Linq;
using Auxiliary;
using Microsoft.Xna.Framework.Input;
using PrincessCivilization;
using Xunit;

namespace Tests
{
    // Clicks where a 1024x768 screen draws the buttons: 700x700 popups at (162, 34), 900x750 ones at (62, 9);
    // the first event bubble at (210, 727), or (210, 527) above a town bar.
    [Collection("Game")]
    public class PopupTests
    {
        /// <summary>
        /// The fixture xUnit passes to the constructor; every simulated click, key press, fade and
        /// frame goes through it.
        /// </summary>
        private readonly GameFixture F;

        public PopupTests(GameFixture fixture)
        {
            F = fixture;
        }

        /// <summary>
        /// Clearing the whole stack first stops popups left open by an earlier test from sitting
        /// above the new MainPhase and taking its input; afterwards the MainPhase is the only
        /// phase.
        /// </summary>
        private static MainPhase OnMain(Session session)
        {
            Root.PhaseStack.Clear();
            MainPhase main = new MainPhase(session);
            Root.PushPhase(main);
            return main;
        }

        /// <summary>
        /// Leaves the stack as [MainPhase, popup], so the popup is the last entry and gets the
        /// clicks. The caller builds the popup before this runs, so it is constructed before the
        /// stack is cleared.
        /// </summary>
        private static T Over<T>(Session session, T popup) where T : GamePhase
        {
            OnMain(session);
            Root.PushPhase(popup);
            return popup;
        }

        /// <summary>
        /// Assert.IsType checks the exact runtime type of the last stack entry, fails the test on
        /// any other type, and returns the entry already cast; callers also use it just to assert
        /// which phase is open.
        /// </summary>
        private static T Top<T>()
        {
            return Assert.IsType<T>(Root.PhaseStack.Last());
        }

        private static Town Town(Session session, TownID id)
        {
            return session.GetTownById(id);
        }

        /// <summary>
        /// Ponyville's queue starts with one cultivation item, so adding "at the end" and "at the
        /// start" give different results. Stone Roads costs 150 000, leaving 200 000 − 150 000 = 50
        /// 000, and goes last while the global option is off. After the checkbox click, Explorer
        /// Pony costs 35 000, leaving 15 000, and lands at index 0.
        /// </summary>
        [Fact]
        public void BuildingsArePaidAndQueuedAtTheEndOrTheStart()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town ponyville = Town(s, TownID.PONYVILLE);
                // Cast<Tile> turns the map into a typed sequence that LINQ can search for a meadow
                // owned by Ponyville.
                ponyville.Enqueue(SlotType.Cultivation, s.Map.Cast<Tile>().First(t => t.ControllingTown == ponyville && t.Type == TileType.Meadow));
                s.SelectedActor = ponyville;
                s.RoyalTreasury = 200000;
                s.Feats[Feat.Explorers] = true;
                // The option is static and outlives a session, so it is set here explicitly rather
                // than relying on whatever an earlier test left.
                GameOptions.InsertBuildingsAtBeginningOfQueue = false;
                MainPhase main = OnMain(s);

                F.Click(main, 309, 609);  // town bar: Buildings
                var buildings = Top<BuildingConstructionPhase>();
                F.Click(buildings, 697, 81);  // Stone Roads (150 000)
                F.Click(buildings, 222, 719);  // Begin Construction
                Assert.Equal(50000, s.RoyalTreasury);
                Assert.Equal(BuildingID.Roads, ponyville.Queue.Last().TargetBuilding);

                F.Click(buildings, 100, 464);  // [x] Insert construction at the beginning of queue
                F.Click(buildings, 277, 81);  // Explorer Pony (35 000)
                F.Click(buildings, 222, 719);  // Train
                Assert.Equal(15000, s.RoyalTreasury);
                Assert.Equal(BuildingID.ExplorerPony, ponyville.Queue[0].TargetBuilding);
            });
        }

        /// <summary>
        /// Starts with 100 000 bits. With nothing selected, Enter does nothing. Without the feat,
        /// selecting the explorer and clicking the Train spot queues nothing. With the feat, Train
        /// costs 35 000, leaving 65 000, and Enter trains another, leaving 30 000. A third would
        /// need 35 000 &gt; 30 000, so exactly two are queued.
        /// </summary>
        [Fact]
        public void ExplorersAreTrainedOnlyWithTheFeatAndTheBits()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town ponyville = Town(s, TownID.PONYVILLE);
                s.RoyalTreasury = 100000;
                var buildings = Over(s, new BuildingConstructionPhase(s, ponyville));
                // An XNA MouseState at (277, 81) with scroll 0 and all five buttons released, so
                // the next frame sees a hover with no click.
                Root.Mouse_NewState = new MouseState(277, 81, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                F.Game.DrawFrame();  // the mouse rests on Explorer Pony, none selected
                F.Press(buildings, Keys.Enter);

                F.Click(buildings, 277, 81);  // Explorer Pony, without the feat
                F.Click(buildings, 222, 719);  // where "Train" would be
                Assert.Empty(ponyville.Queue);

                s.Feats[Feat.Explorers] = true;
                // The explorer chosen before the feat was granted is still selected, so this click
                // alone trains one.
                F.Click(buildings, 222, 719);  // Train
                F.Click(buildings, 277, 81);
                F.Press(buildings, Keys.Enter);  // [Enter] another
                F.Click(buildings, 222, 719);  // a third costs more than is left
                Assert.Equal(new[] { BuildingID.ExplorerPony, BuildingID.ExplorerPony }, ponyville.Queue.Select(i => i.TargetBuilding));
                Assert.Equal(30000, s.RoyalTreasury);
            });
        }

        /// <summary>
        /// On a fresh session, EndTurn sets the end-of-turn warning because Ponyville's queue is
        /// empty. Unticking the box clears the flag, and no "Queue is empty!" event is present then
        /// or after another EndTurn. Ticking it again brings the flag back.
        /// </summary>
        [Fact]
        public void TheWarningCheckboxLetsAnEmptyQueueWait()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town ponyville = Town(s, TownID.PONYVILLE);
                s.Rules.EndTurn();
                Assert.True(s.IsEndOfTurnWarning);
                var buildings = Over(s, new BuildingConstructionPhase(s, ponyville));

                F.Click(buildings, 100, 494);  // [ ] Trigger a warning when this town's queue is empty
                Assert.False(s.IsEndOfTurnWarning);
                Assert.DoesNotContain(s.Events, e => e.GetCaption() == "Queue is empty!");
                s.Rules.EndTurn();
                Assert.DoesNotContain(s.Events, e => e.GetCaption() == "Queue is empty!");

                F.Click(buildings, 100, 494);  // [x]
                Assert.True(s.IsEndOfTurnWarning);
            });
        }

        /// <summary>
        /// The town-bar button does nothing without the feat; MainPhase staying on top proves no
        /// popup opened. With the feat, exporting 10 Kindness takes 10 from the town and leaves
        /// exactly one pony. That pony wears Kindness 10 and stands on a tile that is next to the
        /// town and controlled by Ponyville.
        /// </summary>
        [Fact]
        public void ExportingElementsSpawnsABearerBesideTheTown()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town ponyville = Town(s, TownID.PONYVILLE);
                s.SelectedActor = ponyville;
                int kindness = ponyville.Elements[Elements.Kindness];
                MainPhase main = OnMain(s);
                F.Click(main, 447, 609);  // town bar: Export Element, disabled without the feat
                Assert.Same(main, Root.PhaseStack.Last());

                s.Feats[Feat.ExportingElements] = true;
                F.Click(main, 447, 609);
                var export = Top<ExportElementPhase>();
                F.Click(export, 557, 154);  // Kindness
                F.Click(export, 297, 357);  // 10
                F.Click(export, 222, 714);  // Export Elements

                Assert.Equal(kindness - 10, ponyville.Elements[Elements.Kindness]);
                Pony bearer = Assert.Single(s.Ponies);
                Assert.Equal((Elements.Kindness, 10), (bearer.ElementWorn, bearer.ElementAmount));
                Assert.True(bearer.OccupiedTile.IsAdjacentToTown);
                Assert.Same(ponyville, bearer.OccupiedTile.ControllingTown);
            });
        }

        /// <summary>
        /// Friendship draws from every element at once. 50 exceeds the smallest element, so no
        /// Export button is drawn and the click at its place spawns nothing. With 20, each element
        /// in the snapshot drops by exactly 20.
        /// </summary>
        [Fact]
        public void AFriendshipBearerTakesFromAllFiveAndNoMoreThanTheLeast()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town ponyville = Town(s, TownID.PONYVILLE);
                // Copied into a new dictionary so later changes to the town's elements don't alter
                // the snapshot.
                var before = new Dictionary<Elements, int>(ponyville.Elements);
                var export = Over(s, new ExportElementPhase(s, ponyville));

                F.Click(export, 797, 154);  // Friendship
                F.Click(export, 618, 357);  // 50: more than the least element (42..44)
                F.Click(export, 222, 714);  // no Export button
                Assert.Empty(s.Ponies);
                F.Click(export, 404, 357);  // 20
                F.Click(export, 222, 714);

                Assert.All(before, kv => Assert.Equal(kv.Value - 20, ponyville.Elements[kv.Key]));
                Assert.Equal((Elements.Friendship, 20), (s.Ponies.Single().ElementWorn, s.Ponies.Single().ElementAmount));
            });
        }

        /// <summary>
        /// Detrot needs 800 000 bits, a total population of 30 and princess power 4. Donate Now
        /// stays disabled at 799 999 and takes the whole 800 000 once it is offered. Acquire Town
        /// still fails after the population is raised while power is 1, and succeeds at power 4.
        /// The tile at offset (−2, −2) from the town goes from Black to Visible, so acquiring
        /// reveals the land around it.
        /// </summary>
        [Fact]
        public void ATownIsAcquiredOnceBitsPopulationAndPowerSuffice()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town detrot = Town(s, TownID.DetrotCity);  // 800 000 bits, total population 30, power 4
                Tile corner = s.Map[detrot.Coordinates.X - 2, detrot.Coordinates.Y - 2];
                Assert.Equal(ShroudLevel.Black, corner.ShroudLevel);
                s.SelectedActor = detrot;
                s.RoyalTreasury = 799999;
                MainPhase main = OnMain(s);

                F.Click(main, 510, 658);  // town bar: Inquire about Acquisition
                var acquisition = Top<AcquisitionPopup>();
                F.Click(acquisition, 742, 274);  // Donate Now: disabled
                Assert.Equal(799999, s.RoyalTreasury);
                s.RoyalTreasury = 800000;
                F.Click(acquisition, 742, 274);
                Assert.Equal(0, s.RoyalTreasury);
                F.Click(acquisition, 322, 694);  // Acquire Town: not offered yet
                // 29 × 20 = 580 population points for Ponyville, which the inline comment equates
                // to level 30.
                Town(s, TownID.PONYVILLE).PopulationPoints = 29 * 20;  // population level 30
                F.Click(acquisition, 322, 694);  // nor at power 1
                Assert.False(detrot.PlayerOwned);

                s.PrincessPowerLevel = 4;
                F.Click(acquisition, 322, 694);
                Assert.True(detrot.PlayerOwned);
                Assert.Equal(ShroudLevel.Visible, corner.ShroudLevel);
            });
        }

        /// <summary>
        /// Neigh Orleans asks for bits and 10 each of Generosity and Kindness; requirement entries
        /// 1 and 2 hold the last two. Merging a Generosity bearer of 4 fills only entry 1 (4, 0). A
        /// Friendship bearer of 10 merged from the Kindness row meets both entries. The town then
        /// gains 4 + 10 = 14 Generosity. Treasury 0 shows that merging needs no bits.
        /// </summary>
        [Fact]
        public void MergedBearersFillTheirElementAndAFriendshipBearerFillsEvery()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town orleans = Town(s, TownID.NeighOrleans);  // bits, 10 Generosity, 10 Kindness
                s.RoyalTreasury = 0;  // merging costs no bits
                s.Rules.SpawnPony(orleans, Elements.Generosity, 4);
                // Read after the spawn, so whatever spawning takes from the town doesn't count
                // toward the +14 checked below.
                int generosity = orleans.Elements[Elements.Generosity];
                var acquisition = Over(s, new AcquisitionPopup(s, orleans));

                F.Click(acquisition, 742, 314);  // Merge (Generosity)
                Assert.Equal((4, 0), (orleans.AcquisitionRequirements[1].Given, orleans.AcquisitionRequirements[2].Given));
                s.Rules.SpawnPony(orleans, Elements.Friendship, 10);
                F.Click(acquisition, 742, 354);  // Merge (Kindness)
                Assert.True(orleans.AcquisitionRequirements[1].RequirementMet && orleans.AcquisitionRequirements[2].RequirementMet);
                Assert.Equal(generosity + 14, orleans.Elements[Elements.Generosity]);

                s.RoyalTreasury = 400000;
                F.Click(acquisition, 742, 274);  // Donate Now
                F.Click(acquisition, 322, 694);  // Acquire Town
                Assert.True(orleans.PlayerOwned);
            });
        }

        /// <summary>
        /// Friendship Explosion needs power 2 and 200 000 bits. It isn't granted at power 1, nor at
        /// power 2 with 199 999. With exactly 200 000 it is granted, the treasury falls to 0, and
        /// every town gains 20 Kindness.
        /// </summary>
        [Fact]
        public void FeatsNeedPowerAndBitsAndHaveTheirEffect()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                s.RoyalTreasury = 200000;
                var kindness = s.Towns.ToDictionary(t => t, t => t.Elements[Elements.Kindness]);
                MainPhase main = OnMain(s);
                F.Click(main, 962, 101);  // right bar: Feats
                var feats = Top<FeatPhase>();

                F.Click(feats, 277, 141);  // Friendship Explosion (power 2, 200 000)
                F.Click(feats, 222, 719);  // Acquire Feat: not offered at power 1
                s.PrincessPowerLevel = 2;
                s.RoyalTreasury = 199999;
                F.Click(feats, 222, 719);  // nor short of a bit
                Assert.False(s.Feats[Feat.FriendshipExplosion]);
                s.RoyalTreasury = 200000;
                F.Click(feats, 222, 719);

                Assert.True(s.Feats[Feat.FriendshipExplosion]);
                Assert.Equal(0, s.RoyalTreasury);
                Assert.All(s.Towns, t => Assert.Equal(kindness[t] + 20, t.Elements[Elements.Kindness]));
            });
        }

        /// <summary>
        /// In a tutorial session the H key leaves MainPhase on top. After BypassTutorial, H opens
        /// the virtues. Charity 75 and Integrity 20 lie beyond the drawn range, so the frame draws
        /// out-of-range values. Resume followed by F.Fade returns to MainPhase.
        /// </summary>
        [Fact]
        public void TheVirtuesOpenOnceTheTutorialAllowsAndClose()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(true);
                MainPhase main = OnMain(s);
                F.Press(main, Keys.H);  // locked during the tutorial
                Assert.Same(main, Root.PhaseStack.Last());

                s.BypassTutorial();
                s.HighVirtues[HighVirtue.Charity] = 75;
                s.HighVirtues[HighVirtue.Integrity] = 20;
                F.Press(main, Keys.H);
                var virtues = Top<VirtuesPhase>();
                F.Game.DrawFrame();  // six virtues, clamped to -10..+10
                F.Click(virtues, 742, 694);  // Resume
                F.Fade(virtues);

                Assert.Same(main, Root.PhaseStack.Last());
            });
        }

        /// <summary>
        /// Every element is 100 in Ponyville and 40 in Trottingham, except Trottingham's Kindness
        /// of 90. Sorted by raw Kindness, Ponyville (100) comes before Trottingham (90). With only
        /// excess shown, Ponyville has 0 to spare and Trottingham 30, so Trottingham comes first.
        /// Trottingham is set player-owned so it appears in the list.
        /// </summary>
        [Fact]
        public void TheTownsListSortsByElementOrExcessAndSelectsATown()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town ponyville = Town(s, TownID.PONYVILLE), trottingham = Town(s, TownID.TROTTINGHAM);
                trottingham.PlayerOwned = true;
                // Version.AllElements covers every element, so both towns begin from uniform
                // values before Kindness is changed.
                foreach (Elements e in Version.AllElements)
                {
                    ponyville.Elements[e] = 100;  // friendship level 6: no Kindness to spare
                    trottingham.Elements[e] = 40;  // level 3: Kindness 90 is 30 to spare
                }
                trottingham.Elements[Elements.Kindness] = 90;
                MainPhase main = OnMain(s);

                F.Press(main, Keys.T);
                var towns = Top<TownsPhase>();
                F.Click(towns, 632, 124);  // sort by Kindness
                F.Click(towns, 500, 228);  // the first row
                Assert.Same(ponyville, s.SelectedActor);
                // The first list is closed so the same list can be opened again, this time from
                // the right bar.
                F.Fade(towns);

                F.Click(main, 844, 138);  // right bar: Towns
                towns = Top<TownsPhase>();
                F.Click(towns, 300, 704);  // [x] Show only excess elements
                F.Click(towns, 632, 124);
                F.Click(towns, 500, 228);
                Assert.Same(trottingham, s.SelectedActor);
            });
        }

        /// <summary>
        /// The popup holds the session's own quest list, so Hide and Show flip Hidden on the Quest
        /// objects themselves. Rows are 40 apart: with N quests, the last row's button sits at y =
        /// 101 + 40 × (N − 1). There the finished tutorial quest has no button, and the click
        /// leaves it shown.
        /// </summary>
        [Fact]
        public void TheQuestListHidesAndShowsOpenQuests()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(true);
                s.BypassTutorial();
                Quest first = s.Quests[0], tutorial = s.Quests.Last();
                MainPhase main = OnMain(s);
                F.Press(main, Keys.Q);
                var quests = Top<QuestsPhase>();
                Assert.Same(s.Quests, quests.Quests);

                F.Click(quests, 791, 101);  // Hide
                Assert.True(first.Hidden);
                F.Click(quests, 791, 101);  // Show
                Assert.False(first.Hidden);
                F.Click(quests, 791, 101 + 40 * (s.Quests.Count - 1));  // the done tutorial has no button
                Assert.False(tutorial.Hidden);
            });
        }

        /// <summary>
        /// Each description is read only after Quests_VerifyCompletion has run on the changed
        /// state. The feat alone asks for training. Spawning a pony with Elements.Null and amount 0
        /// counts as the explorer and moves the quest on to exploring. Inside the loop, movement by
        /// itself completes the quest, which ends the walk north one tile at a time.
        /// </summary>
        [Fact]
        public void BoldlyGoFollowsTheFeatTheExplorerAndFindsTrottingham()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(true);
                s.BypassTutorial();
                Quest boldly = s.Quests.Single(q => q.ID == QuestID.Chapter1_BoldlyGoWhereNoponyHasGoneBefore);

                s.Feats[Feat.Explorers] = true;
                s.Rules.Quests_VerifyCompletion();
                Assert.Equal("Train an Explorer Pony in Ponyville's Buildings menu.", boldly.ShortDescription);
                s.Rules.SpawnPony(Town(s, TownID.PONYVILLE), Elements.Null, 0);
                s.Rules.Quests_VerifyCompletion();
                Assert.StartsWith("Move your explorer into the unknown.", boldly.ShortDescription);

                Pony explorer = s.Ponies.Single();
                for (int y = explorer.Coordinates.Y - 1; !boldly.Completed; y--)
                    s.Rules.BeginMovementToAdjacent(explorer, s.Map[explorer.Coordinates.X, y]);  // north

                Assert.Equal("Explore north of Ponyville and discover Trottingham.", boldly.ShortDescription);
                Assert.Contains(s.Events, e => e.GetCaption() == "You have discovered Trottingham!");
            });
        }

        /// <summary>
        /// The letter bubble is the only event, so it is drawn at the first bubble position.
        /// Clicking it opens the very Letter object, and OK followed by a fade removes the bubble
        /// and returns to MainPhase.
        /// </summary>
        [Fact]
        public void ALetterOpensFromItsBubbleAndOkDismissesIt()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Letter letter = new Letter("Hello", "Dear Twilight");
                LetterEvent bubble = new LetterEvent("Letter", letter);
                s.Events.Add(bubble);
                MainPhase main = OnMain(s);

                F.Click(main, 210, 727);
                var read = Top<LetterReadPhase>();
                Assert.Same(letter, read.Letter);
                F.Click(read, 322, 694);  // OK
                F.Fade(read);

                Assert.DoesNotContain(bubble, s.Events);
                Assert.Same(main, Root.PhaseStack.Last());
            });
        }

        /// <summary>
        /// With no actor selected, the first click on the notice selects Trottingham but keeps the
        /// event. One second of Update outlasts the 0.2 s glide. With a town now selected, the town
        /// bar lifts the bubble to (210, 527), and a second click there empties the events.
        /// </summary>
        [Fact]
        public void ATownNoticeMovesToItsTownThenIsDismissed()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town trottingham = Town(s, TownID.TROTTINGHAM);
                s.Rules.TriggerInterventionEvent(new TownNoticeEvent(trottingham, "You have discovered Trottingham!"));
                MainPhase main = OnMain(s);

                F.Click(main, 210, 727);
                Assert.Same(trottingham, s.SelectedActor);
                Assert.NotEmpty(s.Events);
                main.Update(F.Game, 1f);  // the view glides to the town (0.2 s)
                F.Click(main, 210, 527);

                Assert.Empty(s.Events);
            });
        }

        /// <summary>
        /// Problem options are listed 40 apart from y = 454, so the correct option is clicked at
        /// 454 + 40 × its index. Confirming opens the resolution phase and removes the bubble. It
        /// also gives Ponyville 5 Kindness and applies each virtue change of the chosen option to
        /// the snapshot values.
        /// </summary>
        [Fact]
        public void GoodAdviceToAFriendshipProblemBringsASurgeAndVirtues()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town ponyville = Town(s, TownID.PONYVILLE);
                FriendshipProblem problem = FriendshipProblem.AllProblems.First().Instantiate(ponyville);
                var bubble = new FriendshipProblemEvent(problem);
                s.Events.Add(bubble);
                int right = problem.Options.FindIndex(o => o.Correct), kindness = ponyville.Elements[Elements.Kindness];
                var virtues = new Dictionary<HighVirtue, int>(s.HighVirtues);
                MainPhase main = OnMain(s);

                F.Click(main, 210, 727);
                var advice = Top<FriendshipProblemResolutionPhase>();
                F.Click(advice, 512, 454 + 40 * right);  // the correct option
                F.Click(advice, 272, 694);  // Confirm choice

                Top<FriendshipResolutionPhase>();
                Assert.DoesNotContain(bubble, s.Events);
                Assert.Equal(kindness + 5, ponyville.Elements[Elements.Kindness]);
                Assert.All(problem.Options[right].HighVirtueChanges, kv => Assert.Equal(virtues[kv.Key] + kv.Value, s.HighVirtues[kv.Key]));
            });
        }

        /// <summary>
        /// The festival bubble opens the scheduling popup. Ponyville is picked and confirmed as
        /// host, after which the bubble is gone and the rewards are checked against values read
        /// before the click.
        /// </summary>
        [Fact]
        public void AFestivalHostedInAChosenTownGivesItsRewards()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town ponyville = Town(s, TownID.PONYVILLE);
                var bubble = new SchedulingEvent(s, Festival.AllFestivals.Single(f => f.Type == FestivalType.SummerSunCelebration).Instantiate(7));
                s.Events.Add(bubble);
                int kindness = ponyville.Elements[Elements.Kindness], population = ponyville.PopulationPoints;
                int optimism = s.HighVirtues[HighVirtue.Optimism], xp = s.PrincessXP;
                MainPhase main = OnMain(s);

                F.Click(main, 210, 727);
                var scheduling = Top<FestivalSchedulingPhase>();
                F.Click(scheduling, 322, 409);  // Ponyville, the one town fit to host it
                F.Click(scheduling, 512, 634);  // Confirm host town

                Assert.DoesNotContain(bubble, s.Events);
                // Festivals.xml: +10 of every element, +10 population, Optimism +2, 20 XP
                Assert.Equal(kindness + 10, ponyville.Elements[Elements.Kindness]);
                Assert.Equal(population + 10, ponyville.PopulationPoints);
                Assert.Equal(optimism + 2, s.HighVirtues[HighVirtue.Optimism]);
                Assert.Equal(xp + 20, s.PrincessXP);
            });
        }

        /// <summary>
        /// EndTurn advances the turn, so it is reset to 5 before each call. Turn 6 looks four
        /// months ahead to October. There is no scheduling event without the feat. With
        /// NightmareNightPrimary there is exactly one, Nightmare Night, expiring in 5 turns.
        /// </summary>
        [Fact]
        public void EndTurnSchedulesTheFestivalsTheFeatsPermitFourMonthsAhead()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                s.CurrentTurnNumber = 5;
                s.Rules.EndTurn();  // turn 6: October is 4 months ahead
                Assert.DoesNotContain(s.Events, e => e is SchedulingEvent);
                s.Feats[Feat.NightmareNightPrimary] = true;
                s.CurrentTurnNumber = 5;
                s.Rules.EndTurn();

                var nightmare = (SchedulingEvent)Assert.Single(s.Events, e => e is SchedulingEvent);
                Assert.Equal("Nightmare Night", nightmare.GetCaption());
                Assert.Equal(5, nightmare.TurnsUntilExpiration);

                // a Princess Aid, which no feat gates, comes every 25th turn
                Festival aid = Festival.AllFestivals[0].Instantiate(0);
                aid.Type = FestivalType.PrincessAid;
                aid.Name = "Princess Aid";
                // The festival list is static and shared, so the added entry is removed in finally
                // even if an assertion throws.
                Festival.AllFestivals.Add(aid);
                try
                {
                    // Ending turn 20 makes it turn 21; four ahead is turn 25, the Aid turn. The
                    // caption filter keeps the earlier Nightmare Night event out of Assert.Single.
                    s.CurrentTurnNumber = 20;
                    s.Rules.EndTurn();
                    var aidEvent = (SchedulingEvent)Assert.Single(s.Events, e => e is SchedulingEvent && ((SchedulingEvent)e).GetCaption() == "Princess Aid");
                    Assert.Equal(5, aidEvent.TurnsUntilExpiration);
                }
                finally
                {
                    Festival.AllFestivals.Remove(aid);
                }
            });
        }

        /// <summary>
        /// Inserted at index 0 so the victory event is the first bubble, at (210, 727). Claiming it
        /// removes the event and puts a "Congratulations!" letter at the front of the letters, with
        /// its own LetterEvent. The chapter stays 3, and an ending cinematic becomes the top phase.
        /// </summary>
        [Fact]
        public void ClaimingVictoryBringsTheLetterAndTheEnding()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(true);
                s.CurrentChapter = 3;
                var victory = new NextChapterEvent(4);
                s.Events.Insert(0, victory);
                MainPhase main = OnMain(s);

                F.Click(main, 210, 727);

                Assert.DoesNotContain(victory, s.Events);
                Assert.Equal("Congratulations!", s.Letters.First.Value.Headline);
                Assert.Contains(s.Events, e => e is LetterEvent && e.GetCaption() == "Congratulations!");
                Assert.Equal(3, s.CurrentChapter);
                var cinematic = Top<CinematicPhase>();
                // GameFixture.Private fetches the cinematic's CinematicID by name, since the test
                // has no other way shown to read it.
                Assert.Equal(CinematicID.Ending, GameFixture.Private(typeof(CinematicPhase), cinematic, "CinematicID"));
            });
        }
    }
}

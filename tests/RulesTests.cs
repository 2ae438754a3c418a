/*
 * Exercises game rules by building a fresh session per test and asserting on its state after turns
 * end, queue items are added or removed, events are clicked and quests are checked. Every test
 * body is passed to the shared fixture's Run, and GameFixture.NewSession supplies the session it
 * works on. The tests cover turn payouts, queue refunds, high-virtue income, chapter start, quest
 * rewards and a save/load round trip that keeps playing.
 */
using System.Linq;
using Auxiliary;
using PrincessCivilization;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these tests never overlap each
    /// other's sessions or save slots.
    /// </summary>
    [Collection("Game")]
    public class RulesTests
    {
        private readonly GameFixture F;

        public RulesTests(GameFixture fixture)
        {
            F = fixture;
        }

        /// <summary>
        /// Flattens the map into a sequence and takes the first tile of the given type that the
        /// town controls and that can still be cultivated; First throws InvalidOperationException
        /// if there is no such tile.
        /// </summary>
        private static Tile TileOf(Session session, Town town, TileType type)
        {
            return session.Map.Cast<Tile>().First(t => t.ControllingTown == town && t.Type == type && t.CanBeCultivated);
        }

        [Fact]
        public void EndTurnAdvancesTheQueueAndPaysElementsMoneyPopulationXpAndPower()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town ponyville = s.GetTownById(TownID.PONYVILLE);
                Tile element = TileOf(s, ponyville, TileType.Element);
                Tile meadow = TileOf(s, ponyville, TileType.Meadow);
                ponyville.Enqueue(SlotType.Cultivation, element);
                ponyville.Enqueue(SlotType.Cultivation, meadow);
                int elements = ponyville.Elements[element.Element], money = s.RoyalTreasury, population = ponyville.PopulationPoints;
                int friendship = ponyville.FriendshipLevel;
                // Set so that one end of turn lands exactly on 40 XP, which the test expects to
                // reach Princess Power level 2; with friendship 3, XP starts at 37 and ends at 40.
                s.PrincessXP = 40 - friendship;

                s.Rules.EndTurn();

                Assert.Equal(2, s.CurrentTurnNumber);
                Assert.Equal(2, s.Month);
                // Only the first queued item finishes this turn, so the meadow must still be
                // waiting in the queue.
                Assert.Equal(1, element.CultivationLevel);
                Assert.Same(meadow, ponyville.Queue.Single().TargetTile);
                Assert.Equal(elements + 1, ponyville.Elements[element.Element]);
                // No treasury payout is expected on this turn, while the next one expects 100 per
                // population level.
                Assert.Equal(money, s.RoyalTreasury);
                Assert.Equal(population + 3, ponyville.PopulationPoints);
                Assert.Equal(40, s.PrincessXP);
                Assert.Equal(2, s.PrincessPowerLevel);
                Assert.Contains(s.Events, e => e.GetCaption() == "Your Princess Power increased!");
                // Ending the turn is expected to leave a session saved in slot 0.
                Assert.NotNull(SaveLoad.LoadSession<Session>(0));

                // Captured before the second end of turn because the turn itself can change
                // population.
                int level = ponyville.PopulationLevel;
                s.Rules.EndTurn();
                Assert.Equal(1, meadow.CultivationLevel);
                Assert.Equal(money + 100 * level, s.RoyalTreasury);
                Assert.Contains(s.Events, e => e.GetCaption() == "Queue is empty!");
                // With the queue now empty, the session raises the end-of-turn warning flag.
                Assert.True(s.IsEndOfTurnWarning);
            });
        }

        [Fact]
        public void QueueRemovalLowersLaterLevelsAndRefundsConstruction()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town ponyville = s.GetTownById(TownID.PONYVILLE);
                Tile meadow = TileOf(s, ponyville, TileType.Meadow);
                ponyville.Enqueue(SlotType.Cultivation, meadow);
                ponyville.Enqueue(SlotType.Cultivation, meadow);
                ponyville.Enqueue(SlotType.Cultivation, meadow);
                // Three queued cultivations use up every level left on this meadow, so a fourth
                // must throw.
                Assert.False(meadow.CanBeCultivated);
                Assert.Throws<System.InvalidOperationException>(() => ponyville.Enqueue(SlotType.Cultivation, meadow));

                // Removing the first item pulls the meadow's schedule back from 3 to 2.
                ponyville.Dequeue(ponyville.Queue[0]);
                Assert.Equal(2, meadow.ScheduledForCultivationUpToLevel);
                Assert.All(ponyville.Queue, item => Assert.Equal(2, item.TargetLevel));

                s.RoyalTreasury = 200000;
                ponyville.Enqueue(SlotType.Construction, BuildingID.Roads);
                // Roads are paid for when enqueued: 200000 − 50000 = 150000.
                Assert.Equal(50000, s.RoyalTreasury);
                // The construction item goes to the front, ahead of the two cultivation items
                // queued earlier.
                Assert.Equal(BuildingID.Roads, ponyville.Queue[0].TargetBuilding);
                Assert.True(ponyville.Buildings[BuildingID.Roads].InConstruction);
                ponyville.Enqueue(SlotType.Construction, BuildingID.Roads);
                // Enqueuing Roads again adds nothing, so the count stays at two cultivations plus
                // one building.
                Assert.Equal(3, ponyville.Queue.Count);

                ponyville.Dequeue(ponyville.Queue[0]);
                // Dequeuing the building refunds the full 150000 and clears its construction flag.
                Assert.Equal(200000, s.RoyalTreasury);
                Assert.False(ponyville.Buildings[BuildingID.Roads].InConstruction);
            });
        }

        [Fact]
        public void HighVirtuesPayEveryTwentyFourthTurnUpToTen()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(false);
                Town ponyville = s.GetTownById(TownID.PONYVILLE);
                s.HighVirtues[HighVirtue.Compassion] = 55;
                s.HighVirtues[HighVirtue.Devotion] = 90;
                // Starting at 22 means the first end of turn reaches 23 with no payout and the
                // second reaches 24, where the payout happens.
                s.CurrentTurnNumber = 22;
                int kindness = ponyville.Elements[Elements.Kindness], loyalty = ponyville.Elements[Elements.Loyalty];
                // Keeps the empty queue from raising a warning during these end-of-turn calls.
                ponyville.DoNotWarnIfQueueIsEmpty = true;

                s.Rules.EndTurn();
                Assert.Equal(kindness, ponyville.Elements[Elements.Kindness]);
                s.Rules.EndTurn();
                // Compassion 55 is expected to give 5 Kindness, and Devotion 90 to give 10
                // Loyalty.
                Assert.Equal(kindness + 5, ponyville.Elements[Elements.Kindness]);
                Assert.Equal(loyalty + 10, ponyville.Elements[Elements.Loyalty]);
            });
        }

        [Fact]
        public void ChapterTwoBeginsWithItsQuestsAndCinematic()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(true);
                var next = new NextChapterEvent(2);
                s.Events.Add(next);

                // Clicking the event is what moves the session to chapter 2 and removes the event.
                next.LeftClick(null, s);

                Assert.DoesNotContain(next, s.Events);
                Assert.Equal(2, s.CurrentChapter);
                Assert.False(s.FunctionsDisabled[Function.WesternEquestriaReachable]);
                Assert.Contains(s.Quests, q => q.ID == QuestID.Chapter2_WideWideWorldOfEquestria);
                // Chapter start is expected to leave a cinematic phase on top of the phase stack.
                Assert.IsType<CinematicPhase>(Root.PhaseStack.Last());
            });
        }

        [Fact]
        public void QuestCompletionPaysAndStartsTheNextQuest()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(true);
                s.BypassTutorial();
                Quest grow = s.Quests.Single(q => q.ID == QuestID.Chapter1_ToSeeHowYouMightGrow);
                int money = s.RoyalTreasury;

                // 40 XP is enough for the growth quest's condition; the check then pays 20000 and
                // sends its letter.
                s.Rules.GainXP(40);
                s.Rules.Quests_VerifyCompletion();

                Assert.True(grow.Completed);
                Assert.Equal(money + 20000, s.RoyalTreasury);
                Assert.Contains(s.Letters, l => l.Headline == "Growing Stronger");
                Assert.Contains(s.Quests, q => q.ID == QuestID.Chapter1_ToBeGreatAndpowerful && !q.Completed);
            });
        }

        [Fact]
        public void ASavedSessionLoadsBackAndPlaysOn()
        {
            F.Run(() =>
            {
                Session s = GameFixture.NewSession(true);
                s.BypassTutorial();
                Town ponyville = s.GetTownById(TownID.PONYVILLE);
                Tile forest = TileOf(s, ponyville, TileType.Forest);
                ponyville.Enqueue(SlotType.Cultivation, forest);
                s.Rules.SpawnPony(ponyville, Elements.Null, 0);
                Assert.True(SaveLoad.SaveSession(s, 5));

                Session loaded = SaveLoad.LoadSession<Session>(5);

                // An empty slot loads as null rather than throwing.
                Assert.Null(SaveLoad.LoadSession<Session>(6));
                Town town = loaded.GetTownById(TownID.PONYVILLE);
                Assert.Equal(ponyville.Elements, town.Elements);
                // After loading, tiles point back to the same town object the session returns, not
                // a separate copy.
                Assert.Same(town, loaded.Map[31, 28].ControllingTown);
                // The pony and the tile it stands on must refer to each other again after load.
                Assert.Same(loaded.Ponies.Single(), loaded.Ponies.Single().OccupiedTile.Occupant);
                Assert.Equal(s.Quests.Select(q => q.ID), loaded.Quests.Select(q => q.ID));
                Assert.Equal(s.Letters.Count, loaded.Letters.Count);
                Assert.Equal(s.Events.Count, loaded.Events.Count);
                // Makes the loaded session the game's current one before its rules play a turn.
                ImprovedGame.SessionInProgress = loaded;
                loaded.Rules.EndTurn();
                Assert.Empty(town.Queue);
                // The forest queued before saving finishes on the first turn after loading.
                Assert.Equal(1, loaded.Map[forest.Coordinates.X, forest.Coordinates.Y].CultivationLevel);
            });
        }
    }
}

/*
 * Checks, on the game's own thread, that the quest, friendship-problem, lore and festival loaders
 * fill their lists: one quest per QuestID value, a known problem, four options for every problem,
 * some lore and a Summer Sun Celebration festival.
 */
using System;
using System.Linq;
using PrincessCivilization;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class DataTests
    {
        private readonly GameFixture F;

        public DataTests(GameFixture fixture)
        {
            F = fixture;
        }

        [Fact]
        public void EachDataFileLoadsThroughItsLoader()
        {
            F.Run(() =>
            {
                Quest.LoadQuests();
                FriendshipProblem.LoadFriendshipProblems();
                LoreChapter.LoadLore();
                Festival.LoadFestivals();
                // Enum.GetValues counts every declared QuestID, so a loaded quest count that
                // differs from it fails the test.
                Assert.Equal(Enum.GetValues(typeof(QuestID)).Length, Quest.Quests.Count);
                Assert.Contains(FriendshipProblem.AllProblems, p => p.Name == "I Harmed My Friend");
                Assert.All(FriendshipProblem.AllProblems, p => Assert.Equal(4, p.Options.Count));
                Assert.NotEmpty(LoreChapter.AllLore);
                Assert.Contains(Festival.AllFestivals, f => f.Type == FestivalType.SummerSunCelebration);
            });
        }
    }
}

/*
 * Lists the quests as one enum, grouped by chapter prefix in declaration order: seven for chapter
 * 1, ten for chapter 2 and eleven for chapter 3, numbered 0 through 27.
 */
using PrincessCivilization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Auxiliary;

namespace PrincessCivilization {
    public enum QuestID {
        /// <summary>
        /// As the first member, value 0, this is also what default(QuestID) and an unassigned
        /// QuestID field hold.
        /// </summary>
        Chapter1_Tutorial,
        Chapter1_ToSeeHowYouMightGrow,
        Chapter1_ToBeGreatAndpowerful,
        Chapter1_BoldlyGoWhereNoponyHasGoneBefore,
        Chapter1_ThinkOfTheChildren,
        Chapter1_ApplebuckSeason,
        Chapter1_ChortleAtTheKooky,
        Chapter2_OhTheMostDreadfulOfNights,
        Chapter2_YouMustComeToCanterlotAtOnce,
        Chapter2_TheChaosCapitalOfTheWorld,
        Chapter2_WideWideWorldOfEquestria,
        Chapter2_Applejack,
        Chapter2_Fluttershy,
        Chapter2_RainbowDash,
        Chapter2_Rarity,
        Chapter2_PinkiePie,
        Chapter2_WeWillNeverStopTheJourney,
        /// <summary>
        /// Chapter 3 starts at value 17, and adding a member anywhere earlier shifts every later
        /// number.
        /// </summary>
        Chapter3_Endgame_FriendshipIsMagic,
        Chapter3_Endgame_TheHighestLevelAlicorn,
        Chapter3_IKnowThatHumansExist,
        Chapter3_ToutesCesMerveilles,
        Chapter3_Q,
        Chapter3_AvatarOfIntegrity,
        Chapter3_AvatarOfCharity,
        Chapter3_AvatarOfDevotion,
        Chapter3_AvatarOfLeadership,
        Chapter3_AvatarOfCompassion,
        Chapter3_AvatarOfOptimism,
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading;
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PrincessCivilization;
using PrincessCivilization.Phases;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        private readonly GameFixture F;

        public MenuTests(GameFixture fixture)
        {
            F = fixture;
        }

        private static string AppData(string file)
        {
            // This resolves inside the fixture's temporary XDG_CONFIG_HOME, where the game keeps
            // saves and its log.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrincessCivilization", file);
        }

        /// <summary>Centre y of the main menu's i-th button (New Story, New Free, Load, Cinematics, Exit).</summary>
        private static int MenuY(int i)
        {
            // The logo is scaled to at most the screen width less 40, keeping its aspect ratio. A
            // 1200x400 logo on 1024 becomes 984 wide and 328 high, so MenuY(0) = 328 + 20 + 12 +
            // 30 = 390.
            int logoHeight = Data.Logo.Height * Math.Min(Data.Logo.Width, Root.ScreenWidth - 40) / Data.Logo.Width;
            return logoHeight + 20 + 12 + 64 * i + 30;
        }

        /// <summary>Centre y of a slot's Save/Load button (the button's centre x is 783).</summary>
        private static int SlotY(int slot)
        {
            // Slot rows are 62 pixels apart: slot 0 is at 123, slot 3 at 309.
            return 34 + 60 + 62 * slot + 12 + 17;
        }

        /// <summary>A new free game's map over the main menu, as the menu leaves them.</summary>
        private static MainPhase MapOverMenu()
        {
            // The main menu sits under the map, so leaving the map returns to it.
            Root.PhaseStack.Clear();
            Root.PushPhase(new MainMenuPhase());
            MainPhase main = new MainPhase(GameFixture.NewSession(false));
            Root.PushPhase(main);
            return main;
        }

        private static FSound Music()
        {
            return (FSound)GameFixture.Private(typeof(ImprovedGame), ImprovedGame.Main, "BackgroundMusic");
        }

        private static FSound Soundtrack(CinematicPhase cinematic)
        {
            return (FSound)GameFixture.Private(typeof(CinematicPhase), cinematic, "CinematicSound");
        }

        [Fact]
        public void IntroGivesWayToTheMainMenuOnAKeyOrAfterFourSeconds()
        {
            F.Run(() =>
            {
                Root.PhaseStack.Clear();
                IntroGamePhase intro = new IntroGamePhase();
                Root.PushPhase(intro);
                F.Frame();
                // Without input, the intro stays and is the only phase.
                Assert.Same(intro, Assert.Single(Root.PhaseStack));
                F.Press(intro, Keys.Space);
                F.Frame();
                Assert.IsType<MainMenuPhase>(Assert.Single(Root.PhaseStack));

                Root.PhaseStack.Clear();
                intro = new IntroGamePhase();
                Root.PushPhase(intro);
                // Moving the end time 4 seconds earlier counts as four seconds having passed.
                intro.AutoEndWhen = intro.AutoEndWhen.AddSeconds(-4);
                F.Frame();
                Assert.IsType<MainMenuPhase>(Assert.Single(Root.PhaseStack));
            });
        }

        [Fact]
        public void MainMenuStartsAStoryGameOrAFreeGame()
        {
            F.Run(() =>
            {
                Root.PhaseStack.Clear();
                MainMenuPhase menu = new MainMenuPhase();
                Root.PushPhase(menu);
                F.Click(menu, 512, MenuY(0));
                Session story = ImprovedGame.SessionInProgress;
                // A new game leaves the menu, its map and the difficulty chooser on the stack.
                Assert.Equal(new[] { typeof(MainMenuPhase), typeof(MainPhase), typeof(ChooseDifficultyPhase) }, Root.PhaseStack.Select(p => p.GetType()));
                Assert.Same(story, ((MainPhase)Root.PhaseStack[1]).Session);
                Assert.True(story.StoryMode);
                Assert.Contains(story.Quests, q => q.ID == QuestID.Chapter1_Tutorial && !q.Completed);

                // The map and chooser are removed so the menu is on top again for the second
                // click.
                Root.PhaseStack.RemoveRange(1, 2);
                F.Click(menu, 512, MenuY(1));
                Session free = ImprovedGame.SessionInProgress;
                Assert.NotSame(story, free);
                Assert.IsType<ChooseDifficultyPhase>(Root.PhaseStack.Last());
                Assert.False(free.StoryMode);
                Assert.Empty(free.Quests);
                Assert.DoesNotContain(true, free.FunctionsDisabled.Values);
            });
        }

        [Fact]
        public void NewGameCannotBeEscapedAndTakesTheChosenDifficultyAndSkipsTheTutorial()
        {
            F.Run(() =>
            {
                Root.PhaseStack.Clear();
                MainMenuPhase menu = new MainMenuPhase();
                Root.PushPhase(menu);
                F.Click(menu, 512, MenuY(0));
                Session s = ImprovedGame.SessionInProgress;
                GamePhase choose = Root.PhaseStack.Last();
                Assert.True(s.FunctionsDisabled[Function.EndTurnButton]);

                // Escape and a full fade must leave the difficulty chooser in place.
                F.Press(choose, Keys.Escape);
                F.Fade(choose);
                Assert.Same(choose, Root.PhaseStack.Last());

                // Difficulty rows are 130 pixels apart; Hard is the third.
                F.Click(choose, 512, 34 + 130 + 130 * 2 + 62); // Hard
                F.Click(choose, 172 + 300, 34 + 700 - 160 + 20); // Skip tutorial
                F.Click(choose, 172 + 150, 34 + 700 - 60 + 20); // Confirm
                F.Fade(choose);

                Assert.IsType<MainPhase>(Root.PhaseStack.Last());
                Assert.Equal(Difficulty.Hard, s.Difficulty);
                Assert.True(s.Quests.Single(q => q.ID == QuestID.Chapter1_Tutorial).Completed);
                Assert.False(s.FunctionsDisabled[Function.EndTurnButton]);
            });
        }

        [Fact]
        public void QuicksaveWithF5LoadsBackFromTheInGameMenu()
        {
            F.Run(() =>
            {
                MainPhase main = MapOverMenu();
                Session s = main.Session;

                F.Press(main, Keys.F5);
                // F5 writes to slot 2.
                Assert.Equal(s.RealTime, SaveLoad.LoadSession<Session>(2).RealTime);

                F.Press(main, Keys.Escape);
                F.Click(Root.PhaseStack.Last(), 512, 284); // Load Game
                F.Click(Root.PhaseStack.Last(), 783, SlotY(2));
                // This frame lets Root remove the ended menus.
                F.Frame();

                Assert.Equal(new[] { typeof(MainMenuPhase), typeof(MainPhase) }, Root.PhaseStack.Select(p => p.GetType()));
                Session loaded = ((MainPhase)Root.PhaseStack.Last()).Session;
                Assert.Same(ImprovedGame.SessionInProgress, loaded);
                // Loading builds a new Session that becomes the session in progress.
                Assert.NotSame(s, loaded);
                Assert.Equal(s.RealTime, loaded.RealTime);
            });
        }

        [Fact]
        public void SaveGoesToAPlayerSlotNotAnAutosaveAndLoadsFromTheMainMenu()
        {
            F.Run(() =>
            {
                Root.PhaseStack.Clear();
                Session s = GameFixture.NewSession(true);
                Root.PushPhase(new MainPhase(s));
                Root.PushPhase(new InGameMenuPhase());
                F.Click(Root.PhaseStack.Last(), 512, 324); // Save Game
                GamePhase save = Root.PhaseStack.Last();
                // Slot 0 holds the autosave and may be empty, which gives null. A click on it in
                // the save screen must not overwrite it.
                DateTime? autosave = SaveLoad.LoadSession<Session>(0)?.RealTime;
                F.Click(save, 783, SlotY(0));
                Assert.Equal(autosave, SaveLoad.LoadSession<Session>(0)?.RealTime);
                F.Click(save, 783, SlotY(3));
                Assert.Equal(s.RealTime, SaveLoad.LoadSession<Session>(3).RealTime);

                Root.PhaseStack.Clear();
                ImprovedGame.SessionInProgress = null;
                MainMenuPhase menu = new MainMenuPhase();
                Root.PushPhase(menu);
                // With slot 8 deleted, clicking it must leave the load screen open.
                File.Delete(AppData("slot8.sav"));
                F.Click(menu, 512, MenuY(2)); // Load Game
                GamePhase load = Root.PhaseStack.Last();
                F.Click(load, 783, SlotY(8));
                Assert.Same(load, Root.PhaseStack.Last());
                F.Click(load, 783, SlotY(3));
                F.Frame();

                Assert.Equal(new[] { typeof(MainMenuPhase), typeof(MainPhase) }, Root.PhaseStack.Select(p => p.GetType()));
                Session loaded = ImprovedGame.SessionInProgress;
                Assert.Same(loaded, ((MainPhase)Root.PhaseStack.Last()).Session);
                Assert.True(loaded.StoryMode);
                Assert.Equal(s.RealTime, loaded.RealTime);
            });
        }

        [Fact]
        public void EachCinematicPlaysFromTheMenuToItsEndWithTheMusicPaused()
        {
            F.Run(() =>
            {
                Root.PhaseStack.Clear();
                MainMenuPhase menu = new MainMenuPhase();
                Root.PushPhase(menu);
                F.Click(menu, 512, MenuY(3));
                GamePhase chooser = Assert.IsType<CinematicsChoosePhase>(Root.PhaseStack.Last());

                for (int i = 0; i < 5; i++)
                {
                    // Cinematic rows are 40 pixels apart: the fifth is clicked at y 284.
                    F.Click(chooser, 512, 34 + 70 + 40 * i + 20);
                    CinematicPhase cinematic = Assert.IsType<CinematicPhase>(Root.PhaseStack.Last());
                    // The background music pauses while a cinematic plays and resumes when it
                    // ends.
                    Assert.True(Music().Paused);
                    FSound soundtrack = Soundtrack(cinematic);
                    soundtrack.Channel.setPosition(uint.MaxValue, FMOD.TIMEUNIT.MS); // the soundtrack plays to its end
                    F.Game.DrawFrame();
                    F.Frame();
                    Assert.Same(chooser, Root.PhaseStack.Last());
                    Assert.False(Music().Paused);
                    Assert.False(soundtrack.IsPlaying);
                }
            });
        }

        [Fact]
        public void CinematicFastForwardsWhileFIsHeldAndKSkipsIt()
        {
            F.Run(() =>
            {
                Root.PhaseStack.Clear();
                Root.PushPhase(new MainMenuPhase());
                CinematicPhase cinematic = new CinematicPhase(CinematicID.Prologue, F.Game.Content);
                Root.PushPhase(cinematic);
                FMOD.Channel channel = Soundtrack(cinematic).Channel;
                uint before = 0, after = 0;
                channel.getPosition(ref before, FMOD.TIMEUNIT.MS);
                F.Press(cinematic, Keys.F);
                channel.getPosition(ref after, FMOD.TIMEUNIT.MS);
                // One 0.016-second update at five times speed is 80 ms; the check allows for
                // rounding down to 64.
                Assert.True(after >= before + 64, "F plays the cinematic five times as fast");

                Thread.Sleep(1100); // the skip tip shows after a second
                F.Press(cinematic, Keys.K);
                F.Frame();
                Assert.IsType<MainMenuPhase>(Assert.Single(Root.PhaseStack));
                Assert.False(Music().Paused);
                Assert.False(Soundtrack(cinematic).IsPlaying);
            });
        }

        [Fact]
        public void InGameMenuResumesAndReturnsToTheMainMenu()
        {
            F.Run(() =>
            {
                MainPhase main = MapOverMenu();
                Session s = main.Session;

                F.Press(main, Keys.Escape);
                GamePhase menu = Assert.IsType<InGameMenuPhase>(Root.PhaseStack.Last());
                // The in-game menu's buttons sit at y 204 (Resume), 284 (Load), 324 (Save) and 524
                // (Main Menu).
                F.Click(menu, 512, 204); // Resume
                F.Fade(menu);
                Assert.Same(main, Root.PhaseStack.Last());
                Assert.Same(s, ImprovedGame.SessionInProgress);

                F.Press(main, Keys.Escape);
                F.Click(Root.PhaseStack.Last(), 512, 524); // Return to Main Menu
                F.Frame();
                Assert.IsType<MainMenuPhase>(Assert.Single(Root.PhaseStack));
                // Returning to the main menu clears the session in progress.
                Assert.Null(ImprovedGame.SessionInProgress);
            });
        }

        [Fact]
        public void FeedbackIsSentToEquatec()
        {
            F.Run(() =>
            {
                Root.PhaseStack.Clear();
                MainPhase main = new MainPhase(GameFixture.NewSession(false));
                Root.PushPhase(main);
                // The button is 177 pixels into the right bar, which starts 3 pixels past 1024 -
                // 360: x 844.
                F.Click(main, 1024 - 360 + 3 + 177, 47 + 17); // Submit Feedback
                GamePhase feedback = Assert.IsType<FeedbackPhase>(Root.PhaseStack.Last());

                F.Type("I loved the festivals.");
                F.Click(feedback, 512, 34 + 700 - 120 + 25); // Submit

                // The log line ends with the tab-separated kind "feedback" and the text.
                Assert.EndsWith("\tfeedback\tI loved the festivals.", File.ReadLines(AppData("equatec.log")).Last());
            });
        }

        [Fact]
        public void FeedbackCannotBeSentEmptyAndTheNextFormStartsEmpty()
        {
            F.Run(() =>
            {
                Root.PhaseStack.Clear();
                FeedbackPhase feedback = new FeedbackPhase();
                Root.PushPhase(feedback);
                F.Type("Spike is the best.");
                F.Click(feedback, 512, 34 + 700 - 120 + 25);
                F.Fade(feedback);
                int sent = File.ReadLines(AppData("equatec.log")).Count();

                feedback = new FeedbackPhase();
                Root.PushPhase(feedback);
                // Submitting an empty form must write no log line and leave the form open.
                F.Click(feedback, 512, 34 + 700 - 120 + 25);
                Assert.Equal(sent, File.ReadLines(AppData("equatec.log")).Count());
                Assert.Same(feedback, Root.PhaseStack.Last());
            });
        }
    }
}

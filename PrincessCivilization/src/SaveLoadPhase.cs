/*
 * Popup that lists nine save slots and either loads or saves a game, depending on the flag given
 * to the constructor. Initialize reads every slot once into Saves. Draw shows each slot's name,
 * save time and summary from that array, with one button per slot. Saving writes the session in
 * progress and closes the popup on success. Loading makes the stored session the one in progress,
 * reloads quests, destructs the phases above the main menu and pushes a map phase for the loaded
 * game.
 */
using System;
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PrincessCivilization
{
    class SaveLoadPhase : PrincessPopupGamePhase
    {
        // slots 0 and 1 are the autosaves, slot 2 the quicksave [F5], the rest are the player's
        const int SLOT_COUNT = 9;
        /// <summary>
        /// True in load mode and false in save mode, fixed for the popup's lifetime.
        /// </summary>
        bool Loading;
        /// <summary>
        /// Indexed by slot number. A null entry is shown as "empty" and cannot be loaded.
        /// </summary>
        Session[] Saves = new Session[SLOT_COUNT];

        public SaveLoadPhase(bool loading)
        {
            Loading = loading;
        }

        public override void Initialize(Game game)
        {
            for (int slot = 0; slot < SLOT_COUNT; slot++)
            {
                // Read up front so Draw can describe every slot each frame without touching
                // storage.
                Saves[slot] = SaveLoad.LoadSession<Session>(slot);
            }
            base.Initialize(game);
        }

        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            base.Draw(sb, game, elapsedSeconds);

            Rectangle area = new Rectangle(Root.ScreenWidth / 2 - 350, Root.ScreenHeight / 2 - 350, 700, 700);
            Primitives.DrawAndFillRoundedRectangle(area, Data.Alpha(Data.BackgroundColor, AlphaInt), Color.FromNonPremultiplied(0, 0, 0, AlphaInt), 2);
            Primitives.DrawMultiLineText(Loading ? "LOAD GAME" : "SAVE GAME", new Rectangle(area.X, area.Y, area.Width, 40), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);

            int y = area.Y + 60;
            for (int i = 0; i < SLOT_COUNT; i++)
            {
                // Copied so each button's handler captures its own slot number.
                int slot = i;
                Rectangle slotBox = new Rectangle(area.X + 10, y, area.Width - 20, 60);
                Primitives.DrawAndFillRectangle(slotBox, Data.Alpha(Data.LightBackgroundColor, AlphaInt), AlphaBlack, 1);
                Primitives.DrawSingleLineText(slotName(slot) + (Saves[slot] == null ? "" : " (saved " + Saves[slot].RealTime.ToString("yyyy-MM-dd HH:mm") + ")"),
                    new Vector2(slotBox.X + 10, slotBox.Y + 6), AlphaBlack, Data.FontMidiBold, 1);
                Primitives.DrawSingleLineText(describe(Saves[slot]), new Vector2(slotBox.X + 10, slotBox.Y + 32), AlphaBlack, Data.FontMidi, 1);

                // Only non-empty slots can be loaded. Saving is allowed from slot 2 upward, so the
                // two autosaves cannot be overwritten here, while the quicksave can.
                bool canUse = Loading ? Saves[slot] != null : slot >= 2;
                UI.DrawButton(Loading ? "Load" : "Save", new Rectangle(slotBox.Right - 128, slotBox.Y + 12, 118, 35), () => { if (Loading) load(slot); else save(slot); },
                    Loading ? "Continue this saved game." : "Save your game into this slot, overwriting what it holds.", ButtonStyle.Regular, true, !canUse, false, AlphaInt);
                y += 62;
            }

            UI.DrawButton("Return", new Rectangle(area.Right - 220, area.Bottom - 60, 200, 40), () => BeginFade(),
                "[Esc] Return without " + (Loading ? "loading" : "saving") + ".", ButtonStyle.Regular, false, false, false, AlphaInt);

            DrawTooltip();
        }

        /// <summary>
        /// Slots 0 and 1 become "Autosave 1" and "Autosave 2", slot 2 the quicksave, and slots from
        /// 3 on are numbered from 1. For example, slot 5 is "Slot 3".
        /// </summary>
        static string slotName(int slot)
        {
            if (slot < 2)
            {
                return "Autosave " + (slot + 1);
            }
            if (slot == 2)
            {
                return "Quicksave [F5]";
            }
            return "Slot " + (slot - 2);
        }

        /// <summary>
        /// One-line summary. For example, a story save in chapter 2 at turn 14 reads "Story game,
        /// chapter 2, turn 14, " followed by the difficulty.
        /// </summary>
        static string describe(Session save)
        {
            if (save == null)
            {
                return "empty";
            }
            return (save.StoryMode ? "Story game, chapter " + save.CurrentChapter : "Free game") + ", turn " + save.CurrentTurnNumber + ", " + save.Difficulty;
        }

        void save(int slot)
        {
            Session session = ImprovedGame.SessionInProgress;
            // Stamped before writing, so the stored game carries the time shown in the slot list.
            session.RealTime = DateTime.Now;
            if (SaveLoad.SaveSession(session, slot))
            {
                Root.SendToast("Your game has been saved (" + slotName(slot) + ").", null, 5, GUIIcon.Success);
                // Only a successful save closes the popup; on failure it stays open after the
                // warning.
                BeginFade();
            }
            else
            {
                Root.SendToast("We could not save the game.", null, 5, GUIIcon.Warning);
            }
        }

        void load(int slot)
        {
            // Uses the copy read in Initialize, not a fresh read of the slot.
            Session loaded = Saves[slot];
            ImprovedGame.SessionInProgress = loaded;
            Quest.LoadQuests(); // fresh quests for those the loaded game has yet to start

            // back to the main menu (closing the game in progress), then the loaded game over it
            for (int i = Root.PhaseStack.Count - 1; i >= 0 && !(Root.PhaseStack[i] is MainMenuPhase); i--)
            {
                // Walks the phase stack from the top down and calls Destruct on each phase above
                // the nearest main menu phase. The loaded game's map phase is then pushed
                // afterwards.
                Root.PhaseStack[i].Destruct(ImprovedGame.Main);
            }
            Root.PushPhase(new MainPhase(loaded));
            Root.SendToast("Game loaded (" + slotName(slot) + ", turn " + loaded.CurrentTurnNumber + ").", null, 5, GUIIcon.Success);
        }

        public override void Update(Game game, float elapsedSeconds)
        {
            if (Root.WasKeyPressed(Keys.Escape))
            {
                BeginFade();
            }

            base.Update(game, elapsedSeconds);
        }
    }
}

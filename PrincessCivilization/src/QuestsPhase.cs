/*
 * Popup that lists the session's quests in a 700 by 700 panel centred on screen. Each quest row
 * can show a Show/Hide button, and an information bar at the bottom shows the short description of
 * the hovered quest. Initialize takes the session's own quest list rather than a copy, so toggling
 * Hidden here changes the session's Quest objects directly. Draw recomputes MouseOverQuest every
 * frame, and the button callback hideOrShowQuest relies on that value to know which quest to
 * toggle. Pressing Q or Escape, or clicking Resume, starts the fade that closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Auxiliary;

namespace PrincessCivilization
{
    class QuestsPhase : PrincessPopupGamePhase
    {
        public List<Quest> Quests;
        public Quest MouseOverQuest;

        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            base.Draw(sb, game, elapsedSeconds);

            // Centred on screen: at 1920x1080 this gives X = 610, Y = 190.
            var area = new Rectangle(Root.ScreenWidth / 2 - 350, Root.ScreenHeight / 2 - 350, 700, 700);
            var bgcol = Data.Alpha(Data.BackgroundColor, this.AlphaInt);

            Primitives.DrawAndFillRoundedRectangle(area, bgcol, Color.FromNonPremultiplied(0, 0, 0, this.AlphaInt));
            Primitives.DrawMultiLineText(Version.i("QUESTS", "QUESTS"), new Rectangle(area.X, area.Y, area.Width, 40), AlphaBlack, Data.FontBold, Auxiliary.Primitives.TextAlignment.Center);

            string hoverInformation = "";

            // Cleared every frame so a quest hovered in an earlier frame is not toggled or
            // described.
            this.MouseOverQuest = null;

            // At most 15 rows of 40 pixels each, starting 48 pixels below the panel top. Any
            // quests past the fifteenth are not drawn.
            for (int i = 0; i < 15; i++)
            {
                if (this.Quests.Count > i)
                {
                    var quest = this.Quests[i];
                    var questbox = new Rectangle(area.X + 5, area.Y + 48 + i * 40, area.Width - 10, 40);
                    if (Root.IsMouseOver(questbox))
                    {
                        this.MouseOverQuest = quest;
                        hoverInformation = quest.ShortDescription;
                        Primitives.FillRectangle(questbox, Color.FromNonPremultiplied(255, 255, 255, (int)(this.Alpha * 150)));
                    }
                    // The name is drawn 5 pixels in and 2 pixels down from its row box, prefixed
                    // with "[done] " once the quest is completed.
                    Primitives.DrawSingleLineText((quest.Completed ? "[done] " : "") + quest.Name, new Vector2(area.X + 10, area.Y + 50 + i * 40), this.AlphaBlack, Data.FontNormal);

                    // Completed quests get no Show/Hide button.
                    if (!quest.Completed)
                    {
                        // The callback receives no quest, so it depends on MouseOverQuest having
                        // been set for this row in the hover check above.
                        UI.DrawButton(quest.Hidden ? "Show" : "Hide", new Rectangle(questbox.Right - 125, questbox.Y + 2, 118, 35), hideOrShowQuest, quest.Hidden ? "Show this quest on the right bar" : "Hide this quest from the right bar. You may still complete it.", ButtonStyle.Regular, false, false, false, this.AlphaInt);
                    }
                }
            }

            // The bar is 240 pixels narrower than the panel, which leaves room for the Resume
            // button drawn to its right.
            Rectangle informationBar = new Rectangle(area.X + 10, area.Bottom - 80, area.Width - 240, 70);
            Primitives.DrawAndFillRectangle(informationBar, AlphaWhite, AlphaBlack, 1);
            Primitives.DrawMultiLineText(hoverInformation, new Rectangle(informationBar.X + 4, informationBar.Y + 4, informationBar.Width - 8, informationBar.Height - 8), AlphaBlack, null);

            UI.DrawButton("Resume", new Rectangle(area.Right - 220, area.Bottom - 60, UI.SMALL_WIDTH, 40), () => { this.BeginFade(); }, "[Esc] Resume", ButtonStyle.Regular, false, false, false, this.AlphaInt);
        }

        /// <summary>
        /// Flips Hidden on the hovered quest. It does nothing when no quest row is under the mouse.
        /// </summary>
        void hideOrShowQuest()
        {
            if (this.MouseOverQuest != null)
            {
                this.MouseOverQuest.Hidden = !this.MouseOverQuest.Hidden;
            }
        }

        public override void Update(Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
            if (Root.WasKeyPressed(Keys.Q) || Root.WasKeyPressed(Keys.Escape))
            {
                this.BeginFade();
            }

            base.Update(game, elapsedSeconds);
        }

        public override void Initialize(Microsoft.Xna.Framework.Game game)
        {
            // Holds the same list reference as the session, not a snapshot.
            this.Quests = ImprovedGame.SessionInProgress.Quests;

            base.Initialize(game);
        }
    }
}

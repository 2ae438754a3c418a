/*
 * Popup that shows each of the session's high virtues as a signed value and a progress bar,
 * followed by explanatory text and a Resume button. Draw reads Session.HighVirtues every frame, so
 * changes show up while the popup is open. Escape or L starts the closing fade.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Auxiliary;
using Microsoft.Xna.Framework.Input;

namespace PrincessCivilization
{
    class VirtuesPhase : PrincessPopupGamePhase
    {
        Session Session;

        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            base.Draw(sb, game, elapsedSeconds);

            var area = new Rectangle(Root.ScreenWidth / 2 - 350, Root.ScreenHeight / 2 - 350, 700, 700);
            var bgcol = Data.Alpha(Data.BackgroundColor, this.AlphaInt);

            Primitives.DrawAndFillRoundedRectangle(area, bgcol, Color.FromNonPremultiplied(0, 0, 0, this.AlphaInt)); 
            Primitives.DrawMultiLineText(Version.i("HIGH VIRTUES", "EVIL VIRTUES"), new Rectangle(area.X, area.Y, area.Width, 40), AlphaBlack, Data.FontBold, Auxiliary.Primitives.TextAlignment.Center);

            var x = area.X + 30;
            var y = area.Y + 50;

            foreach (var kv in this.Session.HighVirtues)
            {
                int value = kv.Value;
                // The value is clamped to the range 40 to 60 and shown relative to 50. So 57
                // displays 7, 70 is clamped to 60 and displays 10, and 35 is clamped to 40 and
                // displays -10.
                if (value > 60) value = 60;
                if (value < 40) value = 40;
                Primitives.DrawSingleLineText(Version.HighVirtueName(kv.Key) + ": " + Version.WithPlus(value - 50), new Vector2(x, y + 20), AlphaBlack, Data.FontNormal);
                // The bar spans 40 to 60, so a raw value of 50 fills it halfway.
                UI.DrawProgressBar(value, 40, 60, new Rectangle(x + 200, y + 5, 400, 50), this.AlphaInt);
                // Each row is 60 pixels tall. Starting 50 below the top, six rows end at 410, just
                // above the text block at 420.
                y += 60;
            }

            Primitives.DrawMultiLineText("High virtues can be gained through Quests and resolving Friendship Problems.\r\nAt end of each 24th turn, each town under your control gains an element per high virtue you accumulated. For example, If you have +4 in Charity, each town will gain +4 Generosity. Negative high virtues will have no effect. Leadership will contribute to pony population. High virtues cannot exceed +10.", new Rectangle(area.X + 10, area.Y + 420, area.Width - 20, 200), AlphaBlack, Data.FontMidi);
            PrincessPopupGamePhase.DrawTooltip();

            UI.DrawButton("Resume", new Rectangle(area.Right - 220, area.Bottom - 60, UI.SMALL_WIDTH, 40), () => { this.BeginFade(); }, "[Esc] Resume", ButtonStyle.Regular, false, false, false, this.AlphaInt);
        }

        /// <summary>
        /// Keeps the session so Draw can read its virtues.
        /// </summary>
        public VirtuesPhase(Session session)
        {
            this.Session = session;
        }

        public override void Update(Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
            // Escape or L closes the popup. base.Update still runs on the same frame.
            if (Root.WasKeyPressed(Keys.Escape) || Root.WasKeyPressed(Keys.L))
            {
                this.BeginFade();
            }

            base.Update(game, elapsedSeconds);
        }
    }
}

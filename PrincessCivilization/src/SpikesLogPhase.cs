/*
 * Popup with two tabs over the session: the lines in Session.SpikesLog and the letters in
 * Session.Letters, toggled by ShowLetters. Switching tabs resets FirstShown. Draw lists entries
 * from FirstShown until the list box is full, counting in i how far it got, so MoreBelow can drive
 * the paging inherited from PagedPopupPhase. Letters are fixed-height buttons that open a
 * LetterReadPhase, while log lines are wrapped text of varying height. The J key closes the popup,
 * as Escape does.
 */
using System.Linq;
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PrincessCivilization
{
    class SpikesLogPhase : PagedPopupPhase
    {
        Session Session;
        /// <summary>
        /// False shows the log lines and true shows the letters; both tabs share FirstShown.
        /// </summary>
        bool ShowLetters;

        public SpikesLogPhase(Session session)
            : base(Keys.J)
        {
            this.Session = session;
        }

        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            base.Draw(sb, game, elapsedSeconds);

            var area = new Rectangle(Root.ScreenWidth / 2 - 350, Root.ScreenHeight / 2 - 350, 700, 700);
            Primitives.DrawAndFillRoundedRectangle(area, Data.Alpha(Data.BackgroundColor, this.AlphaInt), Color.FromNonPremultiplied(0, 0, 0, this.AlphaInt), 2);
            Primitives.DrawMultiLineText("SPIKE'S LOG", new Rectangle(area.X, area.Y, area.Width, 40), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);

            // Resetting FirstShown keeps the new tab from opening at the old tab's position, which
            // may lie past its end.
            UI.DrawButton("Past lines (" + Session.SpikesLog.Count + ")", new Rectangle(area.X + 10, area.Y + 45, 200, 35), () => { ShowLetters = false; FirstShown = 0; },
                "Everything Spike and Celestia told you, newest first.", ButtonStyle.CheckButton, false, false, !ShowLetters, AlphaInt);
            UI.DrawButton("Letters (" + Session.Letters.Count + ")", new Rectangle(area.X + 215, area.Y + 45, 200, 35), () => { ShowLetters = true; FirstShown = 0; },
                "The letters you received. Click one to read it again.", ButtonStyle.CheckButton, false, false, ShowLetters, AlphaInt);

            Rectangle list = new Rectangle(area.X + 10, area.Y + 90, area.Width - 20, area.Height - 160);
            Primitives.DrawAndFillRectangle(list, AlphaWhite, AlphaBlack, 1);

            int y = list.Y + 5;
            // Length of the list being shown, compared with i after drawing. For example, 12
            // letters with 10 drawn from FirstShown 0 leave i at 10, so MoreBelow is true.
            int count = ShowLetters ? Session.Letters.Count : Session.SpikesLog.Count;
            int i = FirstShown;
            if (ShowLetters)
            {
                foreach (Letter letter in Session.Letters.Skip(FirstShown))
                {
                    // Each letter button takes 35 pixels plus a 2-pixel gap. A button that would
                    // pass the bottom ends the list.
                    if (y + 35 > list.Bottom - 5) break;
                    // Each button's handler captures its own letter through this copy.
                    Letter toRead = letter;
                    UI.DrawButton(letter.Headline, new Rectangle(list.X + 5, y, list.Width - 10, 35), () => Root.PushPhase(new LetterReadPhase(Session, toRead, null)),
                        "Read this letter.", ButtonStyle.CheckButton, false, false, false, AlphaInt);
                    y += 37;
                    i++;
                }
            }
            else
            {
                foreach (Line line in Session.SpikesLog.Skip(FirstShown))
                {
                    string text = line.Speaker + ": " + line.Sentence;
                    Rectangle bounds = Primitives.GetMultiLineTextBounds(text, new Rectangle(list.X + 10, y, list.Width - 20, list.Height), Data.FontNormal);
                    // The first shown line is drawn even when it is too tall, so paging never
                    // stalls on one long line.
                    if (y + bounds.Height > list.Bottom - 5 && i > FirstShown) break;
                    Primitives.DrawMultiLineText(text, new Rectangle(list.X + 10, y, list.Width - 20, bounds.Height), AlphaBlack, Data.FontNormal, Primitives.TextAlignment.Left);
                    y += bounds.Height + 10;
                    i++;
                }
            }
            MoreBelow = i < count;
            // The message is drawn over the empty list box, and MoreBelow stays false because i
            // and count are both 0.
            if (count == 0)
            {
                Primitives.DrawMultiLineText(ShowLetters ? "No letters yet." : "Nothing has been said yet.", list, AlphaBlack, Data.FontNormal, Primitives.TextAlignment.Center);
            }

            DrawPagingAndReturn(area, area.X + 10);
        }
    }
}

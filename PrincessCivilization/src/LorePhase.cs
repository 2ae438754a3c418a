/*
 * Shows a lore popup: a list of chapters from LoreChapter.AllLore on the left, and the chosen
 * chapter's paragraphs on a page to the right. open resets the paging and splits the chapter text
 * into paragraphs. Draw lays out paragraphs from FirstShown down until the page is full, then sets
 * MoreBelow so the paging inherited from PagedPopupPhase knows whether scrolling down can advance.
 * Clicking a chapter button calls open again, so switching chapters restarts at the first
 * paragraph. The L key closes the popup, as Escape does.
 */
using System.Collections.Generic;
using System.Linq;
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PrincessCivilization
{
    class LorePhase : PagedPopupPhase
    {
        LoreChapter Chapter;
        /// <summary>
        /// Holds the trimmed, non-blank lines of the open chapter's content, and is empty when no
        /// chapter is open.
        /// </summary>
        List<string> Paragraphs = new List<string>();

        public LorePhase(LoreChapter chapter)
            : base(Keys.L)
        {
            open(chapter);
        }

        /// <summary>
        /// A null chapter is allowed, and the page then shows the prompt to choose one. For content
        /// "A\n\n  B " the paragraphs are "A" and "B", because blank lines are dropped after
        /// trimming.
        /// </summary>
        void open(LoreChapter chapter)
        {
            Chapter = chapter;
            FirstShown = 0;
            Paragraphs.Clear();
            if (chapter != null)
            {
                Paragraphs.AddRange(chapter.Content.Split('\n').Select(s => s.Trim()).Where(s => s != ""));
            }
        }

        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            base.Draw(sb, game, elapsedSeconds);

            var area = new Rectangle(Root.ScreenWidth / 2 - 480, Root.ScreenHeight / 2 - 350, 960, 700);
            Primitives.DrawAndFillRoundedRectangle(area, Data.Alpha(Data.BackgroundColor, this.AlphaInt), Color.FromNonPremultiplied(0, 0, 0, this.AlphaInt), 2);
            Primitives.DrawMultiLineText("HOW TO BECOME A PRINCESS IN 24 HOURS", new Rectangle(area.X, area.Y, area.Width, 40), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);

            int y = area.Y + 50;
            foreach (LoreChapter chapter in LoreChapter.AllLore)
            {
                // Each button's click handler captures its own chapter through this copy.
                LoreChapter toOpen = chapter;
                UI.DrawButton(chapter.Name, new Rectangle(area.X + 10, y, 300, 35), () => open(toOpen),
                    "Read this chapter.", ButtonStyle.CheckButton, false, false, chapter == Chapter, AlphaInt);
                y += 37;
            }

            Rectangle page = new Rectangle(area.X + 320, area.Y + 50, area.Width - 330, area.Height - 120);
            Primitives.DrawAndFillRectangle(page, AlphaWhite, AlphaBlack, 1);
            if (Chapter == null)
            {
                Primitives.DrawMultiLineText("Choose a chapter on the left.", page, AlphaBlack, Data.FontNormal, Primitives.TextAlignment.Center);
            }
            else
            {
                Primitives.DrawSingleLineText(Chapter.Name, new Vector2(page.X + 10, page.Y + 8), AlphaBlack, Data.FontBold, 1);
                y = page.Y + 45;
                int i = FirstShown;
                for (; i < Paragraphs.Count; i++)
                {
                    Rectangle bounds = Primitives.GetMultiLineTextBounds(Paragraphs[i], new Rectangle(page.X + 10, y, page.Width - 20, page.Height), Data.FontNormal);
                    // Stops when the next paragraph would pass the page bottom. The first shown
                    // paragraph is exempt and is drawn even if too tall, so paging never stalls on
                    // it.
                    if (y + bounds.Height > page.Bottom - 5 && i > FirstShown) break;
                    Primitives.DrawMultiLineText(Paragraphs[i], new Rectangle(page.X + 10, y, page.Width - 20, bounds.Height), AlphaBlack, Data.FontNormal, Primitives.TextAlignment.Left);
                    y += bounds.Height + 10;
                }
                // True when the loop broke early. For example, 8 paragraphs with 5 fitting from
                // FirstShown 0 leave i at 5, so MoreBelow is true.
                MoreBelow = i < Paragraphs.Count;
            }

            DrawPagingAndReturn(area, page.X);
        }
    }
}

/*
 * Shows a popup table of the session's towns with their friendship level and element amounts.
 * Clicking an element header re-sorts the table, and clicking a player-owned town's row selects
 * that town on the main phase. Draw does the hit-testing each frame, recording the hovered header
 * in mouseOver and the hovered owned town in mouseOverTown, and Update acts on those values when a
 * left click arrives. Sorting works on a private copy of the town list, so the session's own order
 * is untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Auxiliary;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PrincessCivilization
{
    class TownsPhase:PrincessPopupGamePhase
    {
        Elements sortedBy, mouseOver;
        bool showExcess;
        Town mouseOverTown;
        /// <summary>
        /// Element that townSorter compares by. SortBy sets it before sorting, because the comparer
        /// reads this field rather than taking a parameter.
        /// </summary>
        Elements sortingByWhatInternly;

        MainPhase mp;

        Session Session;
        /// <summary>
        /// Private copy filled in the constructor; sorting and reversing it never reorders
        /// session.Towns.
        /// </summary>
        List<Town> Towns = new List<Town>();

        public TownsPhase(Session session, MainPhase mp)
        {
            this.mp = mp;
            this.Session = session;
            foreach (Town town in session.Towns)
                Towns.Add(town);
            // Initial order: owned towns first, by descending friendship level.
            SortBy(Elements.Friendship);
        }
        public override void Draw(SpriteBatch sb, Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
            base.Draw(sb, game, elapsedSeconds);
            Rectangle bubble = new Rectangle(Root.ScreenWidth / 2 - 350, Root.ScreenHeight / 2 - 350, 700, 700);
            Primitives.DrawAndFillRoundedRectangle(bubble, Data.Alpha(Data.BackgroundColor, AlphaInt), Color.FromNonPremultiplied(0, 0, 0, AlphaInt));


            Primitives.DrawMultiLineText("TOWNS", new Rectangle(bubble.X, bubble.Y, bubble.Width, 40), AlphaBlack,
                Data.FontBold, Primitives.TextAlignment.Center);

            int top = bubble.Y + 50;


            Primitives.DrawSingleLineText("Sort by: ", new Vector2(bubble.X + 90, top + 32), AlphaBlack,
                Data.FontMidiBold);

            Elements[] enums = new Elements[] { Elements.Friendship, Elements.Generosity, Elements.Honesty, Elements.Kindness, Elements.Laughter, Elements.Loyalty };
            // Reset every frame so a header hover does not persist after the cursor leaves. Update
            // reads whatever the latest Draw left here.
            mouseOver = Elements.Null;
            for (int i = 0; i < 6; i++)
            {
                int left = bubble.X + 190 + i * 80;
                Rectangle smallerBox = new Rectangle(left, top, 80, 80);
                Color buttonColor = Data.LightBackgroundColor;
                if (Root.IsMouseOver(smallerBox))
                {
                    mouseOver = enums[i];
                    buttonColor = Data.Alpha(Data.MouseOverButtonColor, AlphaInt);
                    if (Root.Mouse_NewState.LeftButton == ButtonState.Pressed)
                        buttonColor = Data.Alpha(Color.OrangeRed, AlphaInt);


                }
                // The current sort key's button is orange even under the cursor, because this
                // check runs after the hover colouring.
                if (sortedBy == enums[i])
                    buttonColor = Data.Alpha(Color.Orange, AlphaInt);
                Primitives.DrawAndFillRectangle(smallerBox,
                    Data.Alpha(buttonColor, AlphaInt), AlphaBlack, 1);

                sb.Draw(Data.ElementTextures[enums[i]], smallerBox, AlphaWhite);

                Primitives.DrawMultiLineText(Version.ElementName(enums[i]), new Rectangle(smallerBox.X, smallerBox.Bottom, smallerBox.Width, 30), AlphaBlack,
                    Data.FontMidiBold, Primitives.TextAlignment.Center);

            }
            int y = top + 130;
            mouseOverTown = null;
            foreach (Town town in Towns)
            {
                Rectangle rectThisTown = new Rectangle(bubble.X + 4, y - 3 - 10 + 5, bubble.Width - 8 - 5, 44);
                // Only owned towns are highlighted and can be picked. An unowned row leaves
                // mouseOverTown null, so a click there does nothing.
                if (Root.IsMouseOver(rectThisTown) && town.PlayerOwned)
                {
                    mouseOverTown = town;
                    Primitives.FillRectangle(rectThisTown, Data.Alpha(Color.Yellow, AlphaInt));
                }
                Primitives.DrawSingleLineText(town.Name, new Vector2(bubble.X + 10, y), AlphaBlack,
                    Data.FontNormal);
                if (!town.UnderAttack)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        Elements element = enums[i];
                        string valuet = "";
                        int x = bubble.X + 190 + i * 80;
                        // Friendship level is shown for every town. Other element values are
                        // filled in only for owned towns, and unowned rows get a notice instead.
                        if (element == Elements.Friendship)
                        {
                            valuet = town.FriendshipLevel.ToString();
                        }
                        else
                        {
                            // With showExcess on, the value is the amount minus what the town
                            // needs for its next friendship level, and it goes negative when the
                            // town is short: 30 held against 50 needed shows -20.
                            if (town.PlayerOwned)
                                valuet = (showExcess
                                    ? ((town.Elements[element] - town.NeedsElementsForNextFriendshipLevel).ToString())
                                    : town.Elements[element].ToString());
                        }
                        Primitives.DrawSingleLineText("" + valuet, new Vector2(x + 28, y), AlphaBlack,
    Data.FontNormal);
                    }
                    if (!town.PlayerOwned)
                        Primitives.DrawSingleLineText("You have yet to acquire this town.", new Vector2(bubble.X + 300, y), AlphaBlack,
                        Data.FontBold);
                }
                else
                {
                    Primitives.DrawSingleLineText("This town is under attack!", new Vector2(bubble.X + 300, y), AlphaBlack,
                    Data.FontBold);
                }
                y += 45;
            }
            // Toggling this changes the displayed numbers immediately, but the row order reflects
            // the new mode only after the next SortBy.
            UI.DrawCheckbox("Show only excess elements", new Rectangle(bubble.X + 10, bubble.Bottom - 50, bubble.Width - 230, 40),
                showExcess, delegate(bool b) { this.showExcess = b; },
                "Show only elements in excess of what the town needs to advance a level.", AlphaInt);
            UI.DrawButton("Return", new Rectangle(bubble.Right - 220, bubble.Bottom - 60, UI.SMALL_WIDTH, 40),
                () => { BeginFade(); },
                "[Esc] Resume", ButtonStyle.Regular, false, false, false, AlphaInt);
                DrawTooltip();
        }
        /// <summary>
        /// Sorts ascending with townSorter and then reverses, giving descending values with unowned
        /// towns last. List.Sort is not stable, so towns that compare equal may swap places between
        /// sorts.
        /// </summary>
        private void SortBy(Elements what)
        {
            sortingByWhatInternly = what;
            Towns.Sort(townSorter);
            Towns.Reverse();
        }
        int townSorter(Town first, Town second)
        {
            // Ownership decides only when exactly one of the two towns is owned. The unowned one
            // compares as smaller, and the reversal in SortBy turns that into last place.
            if ((first.PlayerOwned ^ second.PlayerOwned))
            {
                //a town not yet acquired goes after any owned town...always.
                if (!first.PlayerOwned) return -1;
                if (!second.PlayerOwned) return 1;
            }
            if (sortingByWhatInternly == Elements.Friendship)
            {
                if (first.FriendshipLevel < second.FriendshipLevel) return -1;
                else if (first.FriendshipLevel == second.FriendshipLevel) return 0;
                else return 1;
            }
            else
            {

                // Reads showExcess at the moment of sorting, so the order matches the numbers Draw
                // was showing then.
                int firstV = showExcess ? (first.Elements[sortingByWhatInternly] - first.NeedsElementsForNextFriendshipLevel)
                            : first.Elements[sortingByWhatInternly];
                int secondV = showExcess ? (second.Elements[sortingByWhatInternly] - second.NeedsElementsForNextFriendshipLevel)
                            : second.Elements[sortingByWhatInternly];

                if (firstV < secondV) return -1;
                else if (firstV == secondV) return 0;
                else return 1;
            }
        }
        /// <summary>
        /// Element headers take priority over town rows. A handled click clears WasMouseLeftClick
        /// before base.Update runs, so later code sees no pending click.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
            if (Root.WasKeyPressed(Keys.Escape))
                BeginFade();
            if (Root.WasMouseLeftClick)
            {
                if (mouseOver != Elements.Null)
                {
                    sortedBy = mouseOver;
                    SortBy(sortedBy);
                    Root.WasMouseLeftClick = false;
                }
                else if (mouseOverTown != null)
                {
                    // Selects the town on the main phase, then closes this popup.
                    mp.SelectActor(mouseOverTown);
                    BeginFade();
                    Root.WasMouseLeftClick = false;
                }
            }
            base.Update(game, elapsedSeconds);
        }
    }
}

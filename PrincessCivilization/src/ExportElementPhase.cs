/*
 * Runs a popup where the player picks an element and an amount to move out of a town into a newly
 * spawned bearer pony. Draw lays out the element and amount buttons and records in
 * mouseOverElement and mouseOverAmount which one is under the mouse. It also previews whether the
 * export would lower the town's friendship level. Update then turns a left click into a selection
 * from those recorded values, so it depends on the preceding Draw. Confirming subtracts the amount
 * through the session rules, spawns the pony and fades the popup out.
 */
using System;
using System.Linq;
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PrincessCivilization
{
    class ExportElementPhase : PrincessPopupGamePhase
    {
        private string ElementDescription = Version.i("An element bearer pony will spawn outside the town bearing the selected amount of elements. This town will lose those elements but that pony can then move to any town and \"merge\" with it, giving it all of her elements.", "TODO Nonpony Description");

        /// <summary>
        /// Rewritten on each frame by Draw and read by Update; Elements.Null and -1 mean nothing is
        /// under the mouse.
        /// </summary>
        public Elements mouseOverElement;
        public Elements selectedElement;
        public int mouseOverAmount;
        /// <summary>
        /// -1 means no amount is chosen; the warning preview and the Export button appear only once
        /// both an element and an amount are set.
        /// </summary>
        public int selectedAmount = -1;

        public Town SourceTown;

        public Session Session;

        public ExportElementPhase(Session session, Town town)
        {
            Session = session;
            SourceTown = town;
        }

        public override void Draw(SpriteBatch sb, Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
            base.Draw(sb, game, elapsedSeconds);

            // Reset before layout, so a frame with the mouse outside every button leaves no stale
            // hover for Update to act on.
            mouseOverAmount = -1;
            mouseOverElement = Elements.Null;

            var window = new Rectangle(Root.ScreenWidth / 2 - 450, Root.ScreenHeight / 2 - 370, 900, 740);
            Primitives.DrawAndFillRoundedRectangle(window, Data.Alpha(Data.BackgroundColor, AlphaInt), Microsoft.Xna.Framework.Color.FromNonPremultiplied(0, 0, 0, AlphaInt), 2);

            Primitives.DrawMultiLineText("EXPORT ELEMENTS", new Rectangle(window.X, window.Y, window.Width, 40), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);
            
            Primitives.DrawSingleLineText("Which element do you want to export from " + SourceTown.Name + "?", new Vector2(window.X + 30, window.Y + 50), AlphaBlack, Data.FontNormal);

            var elementSelectUiIndex = 0;
            // Draws one 120-pixel tile per enum value except Null, left to right from 75 pixels
            // inside the window. A pressed tile shows orange-red and a hovered one the hover
            // color, but the current selection overrides both with yellow.
            foreach (Elements element in Enum.GetValues(typeof(Elements)))
            {
                if (element == Elements.Null) continue;
                var rect = new Rectangle(window.X + 75 + elementSelectUiIndex * 120, window.Y + 80, 120, 120);
                var mouseover = Root.IsMouseOver(rect);
                var color = Microsoft.Xna.Framework.Color.Cyan;
                if (mouseover)
                {
                    mouseOverElement = element;
                    if (Root.Mouse_NewState.LeftButton == ButtonState.Pressed) color = Microsoft.Xna.Framework.Color.OrangeRed;
                    else color = Data.MouseOverButtonColor;
                }
                if (selectedElement == element) color = Microsoft.Xna.Framework.Color.Yellow;
                Primitives.FillRectangle(rect, Data.Alpha(color, (int) (150f * Alpha)));

                sb.Draw(Data.ElementTextures[element], rect, AlphaWhite);

                Primitives.DrawMultiLineText(Version.ElementName(element), new Rectangle(rect.X, rect.Bottom, rect.Width, 30), AlphaBlack, Data.FontNormal, Primitives.TextAlignment.Center);

                Primitives.DrawRectangle(rect, AlphaBlack, 1);

                elementSelectUiIndex++;
            }
            Primitives.DrawSingleLineText("How much do you want to export?\nA \"Friendship\" Bearer is a bearer of all five other elements.", new Vector2(window.X + 30, window.Y + 80 + 160), AlphaBlack, Data.FontNormal);

            // The seven amount buttons share 750 pixels, so each is 750 / 7 = 107 pixels square.
            int[] amounts = {1, 10, 20, 30, 50, 100, 150};
            var xPlacement = 750 / amounts.Length;
            elementSelectUiIndex = 0;
            foreach (var amount in amounts)
            {
                var rect = new Rectangle(window.X + 75 + (elementSelectUiIndex*xPlacement), window.Y + 80 + 210, xPlacement, xPlacement);
                var mouseover = Root.IsMouseOver(rect);
                bool available = false;
                // A Friendship bearer takes the amount from every element, so an amount is
                // available only while the scarcest stock covers it. Other elements check their
                // own stock. With no element selected, no amount is available.
                if (selectedElement != Elements.Null)
                {
                    if (selectedElement == Elements.Friendship)
                        available = SourceTown.MinimalElementAmount >= amount;
                    else
                        available = SourceTown.Elements[selectedElement] >= amount;
                }

                var color = Microsoft.Xna.Framework.Color.Cyan;
                if (mouseover)
                {
                    // Unavailable amounts never become hover targets, so clicking them does
                    // nothing in Update.
                    if (available)
                        mouseOverAmount = amount;

                    if (Root.Mouse_NewState.LeftButton == ButtonState.Pressed) color = Microsoft.Xna.Framework.Color.OrangeRed;
                    else color = Data.MouseOverButtonColor;
                }
                if (selectedAmount == amount) color = Microsoft.Xna.Framework.Color.Yellow;
                if (!available) color = Microsoft.Xna.Framework.Color.Black;
                Primitives.FillRectangle(rect, Data.Alpha(color, (int)(150f * Alpha)));

                Primitives.DrawMultiLineText(amount.ToString(), rect, AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);

                // This second black fill, drawn over the label, dims the number of an unavailable
                // amount.
                if (!available)
                    Primitives.FillRectangle(rect, Data.Alpha(color, (int) (150f*Alpha)));

                Primitives.DrawRectangle(rect, AlphaBlack, 1);

                elementSelectUiIndex++;
            }

            Primitives.DrawMultiLineText(ElementDescription, new Rectangle(window.X + 10,window.Bottom - 250,window.Width - 20,150),AlphaBlack,Data.FontNormal, Primitives.TextAlignment.Justified);

            // The preview subtracts the amount from the town, reads FriendshipLevel and adds the
            // amount back in the same frame, so the town's stocks are unchanged after Draw.
            // Example: with all stocks at 45 the level is 3; exporting 10 of one element leaves a
            // minimum of 35, which is level 2, so the warning is shown.
            if (selectedAmount != -1 && selectedElement != Elements.Null)
            {
                bool ForceFriendshipDown = false;
                // The five elements reduced here are the ones a Friendship bearer carries.
                if (selectedElement == Elements.Friendship)
                {
                    int levelBefore = SourceTown.FriendshipLevel;

                    SourceTown.Elements[Elements.Generosity] -= selectedAmount;
                    SourceTown.Elements[Elements.Honesty] -= selectedAmount;
                    SourceTown.Elements[Elements.Kindness] -= selectedAmount;
                    SourceTown.Elements[Elements.Laughter] -= selectedAmount;
                    SourceTown.Elements[Elements.Loyalty] -= selectedAmount;

                    int levelAfter = SourceTown.FriendshipLevel;

                    SourceTown.Elements[Elements.Generosity] += selectedAmount;
                    SourceTown.Elements[Elements.Honesty] += selectedAmount;
                    SourceTown.Elements[Elements.Kindness] += selectedAmount;
                    SourceTown.Elements[Elements.Laughter] += selectedAmount;
                    SourceTown.Elements[Elements.Loyalty] += selectedAmount;

                    if (levelBefore > levelAfter)
                        ForceFriendshipDown = true;
                }
                else
                {
                    int levelBefore = SourceTown.FriendshipLevel;

                    SourceTown.Elements[selectedElement] -= selectedAmount;

                    int levelAfter = SourceTown.FriendshipLevel;

                    SourceTown.Elements[selectedElement] += selectedAmount;

                    if (levelBefore > levelAfter)
                        ForceFriendshipDown = true;
                }

                if (ForceFriendshipDown)
                    Primitives.DrawMultiLineText("Warning! Exporting this many elements will decrease the friendship level of this town!", new Rectangle(window.X + 10, window.Bottom - 100, window.Width - 20, 40), Data.Alpha(Microsoft.Xna.Framework.Color.DarkRed, AlphaInt), Data.FontNormal, Primitives.TextAlignment.Justified);

                UI.DrawButton("Export Elements", new Rectangle(window.X + 10, window.Bottom - 60, UI.MIDDLE_WIDTH, 40), ConfirmExport, "Spawns a " + Version.i("pony","minion") + " adjacent to the town and transfers these elements to it.", ButtonStyle.Regular, false, false, false, AlphaInt);

            }

            UI.DrawButton("Return", new Rectangle(window.Right - 200, window.Bottom - 60, UI.SMALL_WIDTH, 40), () => BeginFade(), "[Esc] Return to game", ButtonStyle.Regular, false, false, false, AlphaInt);


            DrawTooltip();
        }

        public override void Update(Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
            if (Root.WasKeyPressed(Keys.Escape))
            {
                BeginFade();
            }

            // Clicks are ignored while a button or checkbox action is pending, so pressing Export
            // or Return does not also change the selection.
            if (Root.WasMouseLeftClick && UI.ActionToTake == null && UI.CheckboxActionToTake == null)
            {
                if (mouseOverElement != Elements.Null)
                {
                    selectedElement = mouseOverElement;
                    // Switching element clears the chosen amount if the new element's stock cannot
                    // cover it. The -1 sentinel never exceeds a stock, so it is left alone.
                    if (selectedElement == Elements.Friendship)
                    {
                        if (selectedAmount > SourceTown.MinimalElementAmount) selectedAmount = -1;
                    }
                    else
                    {
                        if (selectedAmount > SourceTown.Elements[selectedElement]) selectedAmount = -1;
                    }
                }
                if (mouseOverAmount != -1)
                {
                    selectedAmount = mouseOverAmount;
                }
            }

            base.Update(game, elapsedSeconds);
        }

        /// <summary>
        /// GenerateElement receives the negated amount, then SpawnPony receives the positive amount
        /// with the same town and element; BeginFade then closes the popup.
        /// </summary>
        private void ConfirmExport()
        {
            Session.Rules.GenerateElement(SourceTown, selectedElement, -selectedAmount);
            Session.Rules.SpawnPony(SourceTown, selectedElement, selectedAmount);
            BeginFade();
        }
    }
}

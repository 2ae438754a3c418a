/*
 * Shows a popup for a town the player may take over: a 700-pixel panel with the town's name and
 * greeting, one row for each acquisition requirement, and the buttons that act on them. Draw both
 * renders and updates state. It marks level and population requirements met as soon as the session
 * reaches them, while donation and merge requirements are met only through their buttons.
 * UI.DrawButton only records a hovered button's callback, so donateBits and mergeElement learn
 * which row was clicked from mouseOverRequirement, which Draw sets in the same frame. The Acquire
 * Town button appears only when every listed requirement is met, and Acquire, Return or Esc each
 * end the popup with a fade.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Auxiliary;
using Cother;

namespace PrincessCivilization
{
    public enum AcquisitionRequirementType
    {
        DonateBits,
        PrincessLevel,
        TotalPopulation,
        MergeElement,
    }

    class AcquisitionPopup : PrincessPopupGamePhase
    {
        Session Session;
        Town Town;

        /// <summary>
        /// Requirement whose button the mouse was over during the latest Draw. The click callbacks
        /// take no arguments and read it to know which row to act on. It is null when the mouse is
        /// over no requirement button.
        /// </summary>
        AcquisitionRequirement mouseOverRequirement;

        public AcquisitionPopup(Session session, Town town)
        {
            this.Session = session;
            this.Town = town;
        }

        
        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            base.Draw(sb, game, elapsedSeconds);


            // The panel is 700 by 700 and centered on the screen; on a 1920 by 1080 screen its
            // corner is at (610, 190). All later positions are offsets from this rectangle.
            Rectangle rectInGameMenu = new Rectangle(Root.ScreenWidth / 2 - 350, Root.ScreenHeight / 2 - 350, 700, 700);
            Primitives.DrawAndFillRoundedRectangle(rectInGameMenu, Data.Alpha(Data.BackgroundColor, this.AlphaInt), Color.FromNonPremultiplied(0, 0, 0, this.AlphaInt), 2);
            Primitives.DrawMultiLineText(Town.Name, new Rectangle(rectInGameMenu.X, rectInGameMenu.Y, rectInGameMenu.Width, 40), this.AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);

            Primitives.DrawMultiLineText(Town.GetForeignGreeting(), new Rectangle(rectInGameMenu.X + 10, rectInGameMenu.Y + 50, rectInGameMenu.Width - 20, rectInGameMenu.Height - 150), this.AlphaBlack, Data.FontNormal, Primitives.TextAlignment.CenterJustified);

            // Starts true and is cleared by any unmet requirement, so a town with an empty
            // requirement list shows the Acquire button at once.
            bool justificationMet = true;
            // Rows start 230 pixels below the panel top and step down 40 pixels each (see the end
            // of the loop).
            int y = rectInGameMenu.Y + 230;
            Primitives.DrawSingleLineText("Acquisition Requirements: ", new Vector2(rectInGameMenu.X + 30, rectInGameMenu.Y + 200), this.AlphaBlack, Data.FontBold);


            // Cleared every frame so that a row the mouse hovered in an earlier frame is not used
            // by a click now.
            this.mouseOverRequirement = null;
            foreach (var req in Town.AcquisitionRequirements)
            {


                string caption = "";
                // Builds the row caption. An unknown requirement type throws here, and the status
                // switch further down needs a matching case too.
                switch (req.Type)
                {
                    case AcquisitionRequirementType.DonateBits:
                        caption = "Donate " + MainPhase.AsCurrency(req.Value) + " from Royal Treasury";
                        break;
                    case AcquisitionRequirementType.PrincessLevel:
                        caption = "Your Princess Power must be at least " + req.Value;
                        break;
                    case AcquisitionRequirementType.TotalPopulation:
                        caption = "Your total Population Level must be at least " + req.Value;
                        break;
                    case AcquisitionRequirementType.MergeElement:
                        caption = "Merge " + req.Value + " elements of " + Version.ElementName(req.Element) + " with this town.";
                        break;
                    default:
                        throw new Exception("This acquisition requirement cannot be described.");
                }

                // Level and population requirements are checked live while drawing. Draw only ever
                // sets the flag to true, so falling below the value later does not clear it here.
                if (req.Type == AcquisitionRequirementType.PrincessLevel && Session.PrincessPowerLevel >= req.Value)
                {
                    req.RequirementMet = true;
                }
                if (req.Type == AcquisitionRequirementType.TotalPopulation)
                {
                    // Population counts only player-owned towns: owned towns at levels 3 and 4
                    // plus an unowned town at 10 give 7.
                    if (Session.Towns.Sum(t => (t.PlayerOwned ? t.PopulationLevel : 0)) >= req.Value)
                    {
                        req.RequirementMet = true;
                    }
                }

                var requirementMet = req.RequirementMet;

                Primitives.DrawSingleLineText(caption, new Vector2(rectInGameMenu.X + 15, y), this.AlphaBlack, Data.FontNormal);
                int x = rectInGameMenu.Right - 200;
                if (requirementMet)
                {
                    Primitives.DrawSingleLineText("Requirement met.", new Vector2(x, y), Data.Alpha(Color.DarkGreen, this.AlphaInt), Data.FontNormal);
                }
                else
                {
                    switch (req.Type)
                    {
                        case AcquisitionRequirementType.DonateBits:
                            // The button box is offset 20 left and 10 up from the row's status
                            // position and is 200 by 40.
                            Rectangle insideRect = new Rectangle(x - 20, y - 10, 200, 40);
                            // Uses the same rectangle as the button, so the row recorded here is
                            // the one whose callback UI.DrawButton registers for the click.
                            if (Root.IsMouseOver(insideRect))
                            {
                                mouseOverRequirement = req;
                            }
                            // Disabled while the treasury holds less than the amount; a disabled
                            // button registers no callback, so donateBits is not run through it.
                            UI.DrawButton("Donate Now",
                                insideRect,
                                donateBits, "Transfer bits from your royal treasury to fulfill this requirement.", ButtonStyle.Regular,
                                false, Session.RoyalTreasury < req.Value, alpha: this.AlphaInt);
                            break;
                        case AcquisitionRequirementType.PrincessLevel:
                            Primitives.DrawSingleLineText("Insufficent Level.", new Vector2(x, y), Data.Alpha(Color.DarkRed, this.AlphaInt), Data.FontNormal);
                            break;
                        case AcquisitionRequirementType.TotalPopulation:
                            Primitives.DrawSingleLineText("Currently: " + Session.Towns.Sum(t => (t.PlayerOwned ? t.PopulationLevel : 0)), new Vector2(x, y), Data.Alpha(Color.DarkRed, this.AlphaInt), Data.FontNormal);
                            break;
                        case AcquisitionRequirementType.MergeElement:
                            // A bearer qualifies if it wears the required element or Friendship,
                            // which counts for any element, and stands on a tile adjacent to a
                            // town and controlled by this town. The first match ends the search.
                            bool bearerAvailable = false;
                            foreach (var pony in Session.Ponies)
                            {
                                if (pony.IsElementBearer)
                                {
                                    if (pony.ElementWorn == req.Element || pony.ElementWorn == Elements.Friendship)
                                    {
                                        if (pony.OccupiedTile.IsAdjacentToTown
                                            && pony.OccupiedTile.ControllingTown == this.Town)
                                        {
                                            bearerAvailable = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (bearerAvailable)
                            {

                                insideRect = new Rectangle(x - 20, y - 10, 200, 40);
                                if (Root.IsMouseOver(insideRect))
                                {
                                    mouseOverRequirement = req;
                                }
                                // Has no disabled state: the bearer check above already decides
                                // whether the button is shown at all.
                                UI.DrawButton("Merge",
                                    insideRect,
                                    mergeElement, "The element bearer adjacent to this town will merge.", ButtonStyle.Regular,
                                    false, false, alpha: this.AlphaInt);
                            }
                            else
                            {
                                // Shows what is still owed: Value 3 with Given 1 shows "Remaining:
                                // 2".
                                Primitives.DrawSingleLineText("Remaining: " + (req.Value - req.Given), new Vector2(x, y), Data.Alpha(Color.DarkRed, this.AlphaInt), Data.FontNormal);
                            }
                            break;
                        default:
                            throw new Exception("This requirement type cannot be handled.");
                    }
                    // Reached for every unmet row whatever its type, which hides the Acquire
                    // button this frame.
                    justificationMet = false;
                }


                y += 40;
            }
            if (justificationMet)
            {
                UI.DrawButton("Acquire Town", new Rectangle(rectInGameMenu.X + 10, rectInGameMenu.Bottom - 60, 300, 40),
                    this.acquireTown, "Acquire this town. This action cannot be undone.", ButtonStyle.Regular, alpha: this.AlphaInt);
            }

            // Return and Esc only start the fade; donations and merge progress already stored on
            // the requirements are kept.
            UI.DrawButton("Return", new Rectangle(rectInGameMenu.Right - 220, rectInGameMenu.Bottom - 60, 200, 40), delegate()
            {
                BeginFade();
            }, "[Esc] Resume", ButtonStyle.Regular, alpha: this.AlphaInt);



            DrawTooltip();

        }

        /// <summary>
        /// Runs from UI.Update after a click on a Donate button and takes its row from
        /// mouseOverRequirement. The type check stops it acting on a hovered row of another kind.
        /// It deducts the full Value at once and marks the row met.
        /// </summary>
        private void donateBits()
        {
            if (this.mouseOverRequirement != null)
            {
                if (mouseOverRequirement.Type == AcquisitionRequirementType.DonateBits)
                {
                    this.Session.RoyalTreasury -= mouseOverRequirement.Value;
                    mouseOverRequirement.RequirementMet = true;
                }
            }
        }
        /// <summary>
        /// Merges one qualifying bearer per click, using the same test as the bearer search in
        /// Draw.
        /// </summary>
        private void mergeElement()
        {
            if (this.mouseOverRequirement != null)
            {
                if (mouseOverRequirement.Type == AcquisitionRequirementType.MergeElement)
                {
                    // Walks the pony list from the end and breaks after the first match, so at
                    // most one pony is merged per call.
                    for (var i = Session.Ponies.Count - 1; i >= 0; i--)
                    {
                        Pony pony = Session.Ponies[i];
                        if (pony.IsElementBearer && (pony.ElementWorn == mouseOverRequirement.Element || pony.ElementWorn == Elements.Friendship)
                            && pony.OccupiedTile.IsAdjacentToTown
                            && pony.OccupiedTile.ControllingTown == this.Town)
                        {
                            Session.MergePonyToTown(pony, this.Town);

                            // A Friendship bearer counts toward every merge requirement of this
                            // town, and each flag is recomputed. For example, amount 2 takes
                            // Honesty from 1 of 3 to 3 of 3 (met) and Loyalty from 0 of 4 to 2 of
                            // 4 (not met).
                            if (pony.ElementWorn == Elements.Friendship)
                            {
                                foreach (var r in this.Town.AcquisitionRequirements)
                                {
                                    if (r.Type == AcquisitionRequirementType.MergeElement)
                                    {
                                        r.Given += pony.ElementAmount;
                                        r.RequirementMet = r.Given >= r.Value;
                                    }
                                }
                            }
                            else
                            {
                                // Any other element counts only toward the hovered requirement.
                                mouseOverRequirement.Given += pony.ElementAmount;
                            }

                            break;
                        }
                    }
                    // Re-checks the hovered row after either branch. It also marks the row met
                    // when no bearer matched but Given had already reached Value.
                    if (mouseOverRequirement.Given >= mouseOverRequirement.Value)
                    {
                        mouseOverRequirement.RequirementMet = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reports the acquisition by town name, then marks the town owned before revealing tiles
        /// and checking quests, so both of those run with the town already owned.
        /// </summary>
        private void acquireTown()
        {
            Equatec.SendEvent(Equatec.TOWNACQUIRED, Town.Name);
            Town.PlayerOwned = true;
            Session.Rules.RevealTilesAroundTown(Session.Map[Town.Coordinates.X, Town.Coordinates.Y]);
            Session.Rules.Quests_VerifyCompletion();
            BeginFade();
        }

        /// <summary>
        /// Escape starts the fade before the base update runs for this frame.
        /// </summary>
        public override void Update(Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
            if (Root.WasKeyPressed(Keys.Escape))
            {
                BeginFade();
            }
            base.Update(game, elapsedSeconds);
        }

    }
}

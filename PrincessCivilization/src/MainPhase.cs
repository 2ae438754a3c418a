/*
 * Runs the main map screen of the game. Each frame, Update reads keyboard and mouse input, moves
 * travelling ponies, scrolls and zooms the view, eases the view toward a chosen point and feeds
 * queued dialogue lines. Draw renders the tile map, towns, shroud and ponies, then the right-hand
 * panel with buttons, quests, treasury, XP and minimap, then a bottom bar for the selected actor.
 * Draw records what the mouse is over (minimap position, queue item, intervention event, idle
 * icons) in fields that the next Update reads to decide what a click does, so the two must run in
 * alternation. Map coordinates become pixels through the session's screen center and a
 * zoom-dependent tile size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Auxiliary;
using Cother;

namespace PrincessCivilization
{
    /// <summary>
    /// Game phase for the map view. It keeps only view helpers, tutorial sentinels and per-frame
    /// hover state of its own; all game data lives in the Session given to the constructor.
    /// </summary>
    public class MainPhase : GamePhase
    {
        /// <summary>
        /// Height in pixels of the bottom bar for a selected actor. It is also subtracted from the
        /// viewport height and used by GetTileUnderMouse to stop clicks that land on the bar from
        /// reaching the map.
        /// </summary>
        public const int TOWNBAR_HEIGHT = 180;
        /// <summary>
        /// Height of the one-line tooltip strip at the very bottom. It is reused as the 20 px
        /// offset between bar parts and as the circle radius of the power badge.
        /// </summary>
        public const int TOOLTIPBAR_HEIGHT = 20;
        /// <summary>
        /// Band in pixels at each screen edge where a resting mouse scrolls the map.
        /// </summary>
        const int SCREEN_EDGE_WIDTH = 3;
        /// <summary>
        /// Width of the right-hand panel. The map viewport, actor bars and tooltip bar all stop at
        /// Root.ScreenWidth minus this value.
        /// </summary>
        const int RightBarWidth = 360;
        /// <summary>
        /// Expressed in map tiles per second at zoom 1 and divided by the zoom in Update, so the
        /// on-screen speed stays constant: at zoom 2 it is 5 tiles/s, which at a 160 px tile is 800
        /// px/s, the same as 10 tiles/s at 80 px.
        /// </summary>
        float ScrollingSpeedPerSecond = 10f; // units per second

        /// <summary>
        /// -1 means "not recorded yet". TutorialUpdate stores the zoom on the first frame the ZOOM
        /// line is active and advances the line once the zoom differs from it.
        /// </summary>
        float tutorialZoom = -1f;
        /// <summary>
        /// Vector2.Zero means "not recorded yet" for the MOVESCREEN line; a view center of exactly
        /// (0,0) cannot be told apart from that state.
        /// </summary>
        Vector2 tutorialScreenCenter = Vector2.Zero;
        /// <summary>
        /// Same sentinel scheme as above, kept separately so the MOVESCREEN2 line measures movement
        /// from its own starting point.
        /// </summary>
        Vector2 tutorialScreenCenter2 = Vector2.Zero;

        /// <summary>
        /// Set by Draw every frame to the fractional tile under the cursor on the minimap, or
        /// (-1,-1) when the cursor is not over an existing tile. Update recenters the view on it
        /// while the left button is held.
        /// </summary>
        Vector2 MinimapMouseOverCoordinates = new Vector2(-1f, -1f);

        /// <summary>
        /// Queue slot under the mouse in the town bar. DrawTownBar clears and refills it every
        /// frame and SelectActor clears it; Update removes this item when a left click does not
        /// land on the map.
        /// </summary>
        EnqueuedItem mouseOverEnqueuedItem = null;

        /// <summary>
        /// Remembered by DrawQuestTileBar so the quest button callbacks know which hut's neighbours
        /// to search for bearers.
        /// </summary>
        Tile zecorahut;
        /// <summary>
        /// Remembered by DrawQuestTileBar for the iKnowThatHumans callback.
        /// </summary>
        Tile portal;
        
        /// <summary>
        /// Wall-clock time of the last eye-rest reminder; Update compares it with DateTime.Now, so
        /// the reminder counts real time, including time the window is inactive.
        /// </summary>
        DateTime LastTimeCheck = DateTime.Now;

        /// <summary>
        /// Duration of the smooth re-center. SmartCenterOn divides the remaining distance by it to
        /// get a speed, so every jump takes the same time whatever its length.
        /// </summary>
        const float SMARTZOOM_TAKES_X_SECONDS = 0.2f;
        /// <summary>
        /// Only stores the session; the fields above keep their initial values until the first Draw
        /// or Update.
        /// </summary>
        public MainPhase(Session session)
        {
            this.Session = session;
        }
        /// <summary>
        /// Draws the bottom panel for a town. An owned town gets population and friendship levels,
        /// five element rows with bars, its production queue and three action buttons. A foreign
        /// town gets its greeting and an acquisition button. While drawing, it also records the
        /// hovered queue slot and sets the tooltip for it.
        /// </summary>
        private void DrawTownBar(Town town)
        {
            // draw this first, as a backdrop for texts
            // a) this provides a nice backdrop for texts
            // b) we can verify if the mouse is over it for various tooltips

            bool shortVersion = Root.ScreenWidth < 1280;

            // Panel area just above the tooltip strip. At 1280x720 this is y = 720-20-180 = 520,
            // width 1280-360 = 920, height 180.
            Rectangle background = new Rectangle(0, Root.ScreenHeight - TOOLTIPBAR_HEIGHT - TOWNBAR_HEIGHT, Root.ScreenWidth - RightBarWidth, TOWNBAR_HEIGHT);
            // Content area 20 px lower than the panel (y 540 at 720 px) and 160 tall, so it ends
            // at 700, exactly where the tooltip strip begins.
            Rectangle titlebg = new Rectangle(0, Root.ScreenHeight - TOOLTIPBAR_HEIGHT - TOWNBAR_HEIGHT + TOOLTIPBAR_HEIGHT, Root.ScreenWidth - RightBarWidth, 160);
            // Header tab that starts 20 px above the panel and is 40 tall, so it sticks out above
            // the panel and overlaps its top 20 px.
            Rectangle topbg = new Rectangle(0, background.Y - TOOLTIPBAR_HEIGHT, background.Width, 40);
            Primitives.DrawAndFillRectangle(background, Data.BackgroundColor, Color.Black);
            Primitives.DrawAndFillRoundedRectangle(topbg, Data.LightBackgroundColor, Color.Black);

            SpriteFont fnt = Data.FontBold;

            // draw town name
            Primitives.DrawSingleLineText(town.Name.ToUpper(), new Vector2(topbg.X + 14, topbg.Y + 7), Color.Black, fnt);

            // draw town level on the right of its name
            Vector2 textSize = Data.FontBold.MeasureString(town.Name.ToUpper());

            // Appended to the header line; replaced by an all-caps warning when the queue is
            // empty, so the missing production stands out.
            string itemsinqueue = town.Queue.Count + " items in queue";
            if (town.Queue.Count == 0)
            {
                itemsinqueue = "THE QUEUE IS EMPTY!";
            }
            // Full header detail. If it is wider than the space left after the bold name and a 30
            // px margin, it is shortened below.
            string str = "(population level " + town.PopulationLevel + ", friendship level " + town.FriendshipLevel + ", " + itemsinqueue + ")";
            Vector2 strSize = Data.FontNormal.MeasureString(str);
            if (strSize.X > background.Width - textSize.X - 30)
            {
                // Shortened form: an empty queue keeps only the warning, otherwise the queue count
                // is dropped and both levels stay.
                str = town.Queue.Count == 0 ? "(THE QUEUE IS EMPTY!)" : "(population level " + town.PopulationLevel + ", friendship level " + town.FriendshipLevel + ")";
            }

            // Foreign towns never show queue information; this overrides both choices above.
            if (!town.PlayerOwned)
            {
                str = "(population level " + town.PopulationLevel + ", friendship level " + town.FriendshipLevel + ")";
            }

            fnt = Data.FontNormal;
            // Starts 27 px past the measured name width (14 px name inset plus a 13 px gap) so the
            // detail follows the name on the same baseline.
            Primitives.DrawSingleLineText(str, new Vector2(textSize.X + topbg.X + 27, topbg.Y + 7), Color.Black, fnt);

            // Everything in this block only exists for towns the player owns.
            if (town.PlayerOwned)
            {

                fnt = Data.FontMidiBold;
                Primitives.DrawSingleLineText("Population level: " + town.PopulationLevel, new Vector2(titlebg.X + 5, titlebg.Y + 5 + 14), Color.Black, fnt);
                fnt = Data.FontMidi;
                Primitives.DrawSingleLineText("Points: " + town.PopulationPoints, new Vector2(titlebg.X + 5, titlebg.Y + 5 + 28), Color.Black, fnt);
                // The bar gets the current points together with the thresholds for the current and
                // the next population level, from Town.GetPointsNeededForLevel.
                UI.DrawProgressBar(town.PopulationPoints, Town.GetPointsNeededForLevel(town.PopulationLevel), Town.GetPointsNeededForLevel(town.PopulationLevel + 1), new Rectangle(titlebg.X + 120, titlebg.Y + 35, 100, 12));

                fnt = Data.FontMidiBold;
                Primitives.DrawSingleLineText("Friendship level: " + town.FriendshipLevel, new Vector2(titlebg.X + 5, titlebg.Y + 5 + 42), Color.Black, fnt);
                fnt = Data.FontMidi;
                // Each element row sits 14 px below the previous one, starting 56 px into the
                // area. All five bars use the friendship level thresholds, because friendship
                // levels are what the elements work toward, and the text color comes from
                // getColorForElement.
                Primitives.DrawSingleLineText("Generosity: " + town.Elements[Elements.Generosity], new Vector2(titlebg.X + 5, titlebg.Y + 5 + 56), getColorForElement(town, Elements.Generosity), fnt);
                UI.DrawProgressBar(town.Elements[Elements.Generosity], Town.GetPointsNeededForLevel(town.FriendshipLevel), Town.GetPointsNeededForLevel(town.FriendshipLevel + 1), new Rectangle(titlebg.X + 120, titlebg.Y + 5 + 56 + 3, 100, 12));
                fnt = Data.FontMidi;
                Primitives.DrawSingleLineText("Honesty: " + town.Elements[Elements.Honesty], new Vector2(titlebg.X + 5, titlebg.Y + 5 + 56 + 14), getColorForElement(town, Elements.Honesty), fnt);
                UI.DrawProgressBar(town.Elements[Elements.Honesty], Town.GetPointsNeededForLevel(town.FriendshipLevel), Town.GetPointsNeededForLevel(town.FriendshipLevel + 1), new Rectangle(titlebg.X + 120, titlebg.Y + 5 + 56 + 14 + 3, 100, 12));
                fnt = Data.FontMidi;
                Primitives.DrawSingleLineText("Kindness: " + town.Elements[Elements.Kindness], new Vector2(titlebg.X + 5, titlebg.Y + 5 + 56 + 28), getColorForElement(town, Elements.Kindness), fnt);
                UI.DrawProgressBar(town.Elements[Elements.Kindness], Town.GetPointsNeededForLevel(town.FriendshipLevel), Town.GetPointsNeededForLevel(town.FriendshipLevel + 1), new Rectangle(titlebg.X + 120, titlebg.Y + 5 + 56 + 28 + 3, 100, 12));
                fnt = Data.FontMidi;
                Primitives.DrawSingleLineText("Laughter: " + town.Elements[Elements.Laughter], new Vector2(titlebg.X + 5, titlebg.Y + 5 + 56 + 42), getColorForElement(town, Elements.Laughter), fnt);
                UI.DrawProgressBar(town.Elements[Elements.Laughter], Town.GetPointsNeededForLevel(town.FriendshipLevel), Town.GetPointsNeededForLevel(town.FriendshipLevel + 1), new Rectangle(titlebg.X + 120, titlebg.Y + 5 + 56 + 42 + 3, 100, 12));
                fnt = Data.FontMidi;
                Primitives.DrawSingleLineText("Loyalty: " + town.Elements[Elements.Loyalty], new Vector2(titlebg.X + 5, titlebg.Y + 5 + 56 + 56), getColorForElement(town, Elements.Loyalty), fnt);
                UI.DrawProgressBar(town.Elements[Elements.Loyalty], Town.GetPointsNeededForLevel(town.FriendshipLevel), Town.GetPointsNeededForLevel(town.FriendshipLevel + 1), new Rectangle(titlebg.X + 120, titlebg.Y + 5 + 56 + 56 + 3, 100, 12));

                // draw the queue. the first item in the queue is on the far left of the queue
                int buttonWidth = (titlebg.Width - 250) / 3;

                // this rectangle's right edge aligns with the right end of the queue.
                Rectangle queueRect = new Rectangle(titlebg.Right - 3 * buttonWidth - 10, titlebg.Y + 47, 3 * buttonWidth, titlebg.Height - 55);

                // Border drawn 2 px outside the queue area on every side.
                Primitives.DrawRectangle(new Rectangle(queueRect.X - 2, queueRect.Y - 2, queueRect.Width + 4, queueRect.Height + 4), Color.Black);
                // Cleared before the loop, so only a slot hovered during this frame can be removed
                // by the next click.
                mouseOverEnqueuedItem = null;

                for (int i = 0; i < town.Queue.Count; i++)
                {
                    EnqueuedItem item = town.Queue[i];

                    // Slots have a fixed 100 px width, not the button width. At a queue width of
                    // 669 px, slots 0-5 fit; slot 6 would end at 698 px and stops the loop, so
                    // later items are neither drawn nor clickable.
                    int width = 100;
                    Rectangle rect = new Rectangle(queueRect.X + i * width, queueRect.Y, width - 2, queueRect.Height);
                    if (rect.Right > queueRect.Right)
                    {
                        break;
                    }

                    Primitives.DrawAndFillRectangle(rect, Color.LightGreen, Color.Black);

                    // Cultivation slots show the tile picture from GetCultivationTextureFromTile,
                    // the tile type and turn progress as spent/total.
                    if (item.Type == SlotType.Cultivation)
                    {
                        Primitives.DrawImage(GetCultivationTextureFromTile(item.TargetTile), new Rectangle(rect.X + 2, rect.Y + 2, rect.Width - 4, rect.Height - 4));
                        string caption = item.TargetTile.Type + " Cultivation";

                        fnt = Data.FontMidiBold;

                        Primitives.DrawMultiLineText(caption, rect, Color.Black, fnt, Primitives.TextAlignment.CenterX);
                        fnt = Data.FontSmall;
                        Primitives.DrawMultiLineText(item.TurnsSpent + "/" + item.TotalTurnsNeeded, new Rectangle(rect.X, rect.Bottom - 14, rect.Width, 14), Color.Black, fnt, Primitives.TextAlignment.CenterX);
                    }

                    // Construction slots read the building name from the town's building table.
                    // The explorer pony entry is worded as training rather than constructing.
                    if (item.Type == SlotType.Construction)
                    {
                        string caption = item.TargetBuilding == BuildingID.ExplorerPony ? "Training " + town.Buildings[item.TargetBuilding].Template.Name : "Constructing " + town.Buildings[item.TargetBuilding].Template.Name;
                        fnt = Data.FontMidiBold;
                        Primitives.DrawMultiLineText(caption, rect, Color.Black, fnt, Primitives.TextAlignment.CenterX);
                        fnt = Data.FontSmall;
                        Primitives.DrawMultiLineText(item.TurnsSpent + "/" + item.TotalTurnsNeeded, new Rectangle(rect.X, rect.Bottom - 14, rect.Width, 14), Color.Black, fnt, Primitives.TextAlignment.CenterX);
                    }

                    // Clicking is handled in Update. Here the slot is only recorded, and a tooltip
                    // warns about losing progress on the front item.
                    if (Root.IsMouseOver(rect))
                    {
                        mouseOverEnqueuedItem = item;
                        UI.CurrentTooltip = "Left-click to remove this item from the queue. You will lose progress if it's the first item in the queue.";
                    }
                }

                // titlebg.X is 0, so this equals queueRect.X and the three buttons sit directly
                // above the queue, each as wide as the queue's three button widths.
                int x = titlebg.Width - 3 * buttonWidth - 10;
                int y = titlebg.Y + 3;
                // Each button opens its screen by pushing a new phase on the Root stack. The last
                // argument comes from the session's disabled-function table, so the tutorial can
                // block it.
                UI.DrawButton("Buildings ↑", new Rectangle(x, y, buttonWidth, 36), () => Root.PushPhase(new BuildingConstructionPhase(this.Session, town)), "View your buildings or construct additional buildings or train explorers", shortVersion ? ButtonStyle.Small : ButtonStyle.Regular, true, this.Session.FunctionsDisabled[Function.EnqueueConstruction]);
                // Needs both the export function enabled and the ExportingElements feat owned.
                // Version.i chooses between two wordings of the tooltip.
                UI.DrawButton("Export Element ↑", new Rectangle(x + buttonWidth, y, buttonWidth, 36), () => Root.PushPhase(new ExportElementPhase(this.Session, town)), Version.i("Send some ponies from this town to other towns, transferring Elements.", "Send NPCs move Elements from this town to another."), shortVersion ? ButtonStyle.Small : ButtonStyle.Regular, true, this.Session.FunctionsDisabled[Function.ExportElement] || !this.Session.Feats[Feat.ExportingElements]);

                UI.DrawButton("Rename ↑", new Rectangle(x + 2 * buttonWidth, y, buttonWidth, 36), () => Root.PushPhase(new RenamePhase(town)), "Change this town's name", shortVersion ? ButtonStyle.Small : ButtonStyle.Regular, true);
            }

            // not yet liberated?
            if (!town.PlayerOwned)
            {
                // The greeting fills a 350 px column on the left, vertically centred.
                fnt = Data.FontMidi;
                Primitives.DrawMultiLineText(town.GetForeignGreeting(), new Rectangle(titlebg.X + 10, titlebg.Y + 10, 350, titlebg.Height - TOOLTIPBAR_HEIGHT), Color.Black, fnt, Primitives.TextAlignment.CenterLeftY);
                // RightBarWidth (360) is used here only as an x offset, placing the button just
                // right of the 350 px greeting column.
                UI.DrawButton("Inquire about Acquisition", new Rectangle(titlebg.X + RightBarWidth, titlebg.Y + 50, UI.MEDIUM_WIDTH, 40), () => Root.PushPhase(new AcquisitionPopup(this.Session, town)), "You will be told what this town requires to go under your control.");
            }
            
        }

        /// <summary>
        /// Colours an element row against the amount the town needs for its next friendship level.
        /// With a requirement of 40, values of 40 or more are dark green, 25 or less dark red, and
        /// 26-39 black.
        /// </summary>
        private Color getColorForElement(Town town, Elements element)
        {
            int req = town.NeedsElementsForNextFriendshipLevel;
            if (town.Elements[element] >= req)
            {
                return Color.DarkGreen;
            }
            if (town.Elements[element] <= req - 15)
            {
                return Color.DarkRed;
            }
            return Color.Black;

        }

        /// <summary>
        /// Draws the bottom panel for a quest tile in the same layout as the town bar. Quest
        /// buttons appear only while the matching quest is unfinished and a bearer of the right
        /// element stands on a walkable neighbour of the tile. The tile is stored in a field for
        /// the button callbacks.
        /// </summary>
        private void DrawQuestTileBar(SpriteBatch sb, QuestTile questTile)
        {
            // draw this first, as a backdrop for texts
            // a) this provides a nice backdrop for texts
            // b) we can verify if the mouse is over it for various tooltips

            Rectangle background = new Rectangle(0, Root.ScreenHeight - TOOLTIPBAR_HEIGHT - TOWNBAR_HEIGHT, Root.ScreenWidth - RightBarWidth, TOWNBAR_HEIGHT);
            Rectangle titlebg = new Rectangle(0, Root.ScreenHeight - TOOLTIPBAR_HEIGHT - TOWNBAR_HEIGHT + TOOLTIPBAR_HEIGHT, Root.ScreenWidth - RightBarWidth, 160);
            Rectangle topbg = new Rectangle(0, background.Y - TOOLTIPBAR_HEIGHT, background.Width, 40);
            Primitives.DrawAndFillRectangle(background, Data.BackgroundColor, Color.Black);
            Primitives.DrawAndFillRoundedRectangle(topbg, Data.LightBackgroundColor, Color.Black);

            SpriteFont fnt = Data.FontBold;

            // draw tile name
            Primitives.DrawSingleLineText(questTile.Name, new Vector2(topbg.X + 14, topbg.Y + 7), Color.Black, fnt);

            if (questTile.UnderlyingTile.Type == TileType.ZecorasHut)
            {
                zecorahut = questTile.UnderlyingTile;
                // Both checks need an occupant that is an element bearer wearing the named
                // element; explorers and other elements do not count.
                bool generosityBearerAdjacent = questTile.UnderlyingTile.WalkableNeighbours.Any(tile => tile.Occupant != null && tile.Occupant.IsElementBearer && tile.Occupant.ElementWorn == Elements.Generosity);
                bool kindnessBearerAdjacent = questTile.UnderlyingTile.WalkableNeighbours.Any(tile => tile.Occupant != null && tile.Occupant.IsElementBearer && tile.Occupant.ElementWorn == Elements.Kindness);
                // Find returns null when the quest is absent or already completed, so the button
                // disappears once the quest is done.
                if (Session.Quests.Find(q => q.ID == QuestID.Chapter2_Rarity && !q.Completed) != null)
                {
                    if (generosityBearerAdjacent)
                    {
                        UI.DrawButton("Give elements of Generosity to Zecora", new Rectangle(titlebg.X + 20, titlebg.Y + 5, 200, 80), nonEvilEnchantress, "Give adjacent elements of Generosity to Zecora.", ButtonStyle.Regular, true);
                    }
                }
                if (Session.Quests.Find(q => q.ID == QuestID.Chapter3_ToutesCesMerveilles && !q.Completed) != null)
                {
                    if (kindnessBearerAdjacent)
                    {
                        // Drawn 80 px below the Generosity button so both can appear at once when
                        // two quests are active.
                        UI.DrawButton("Suggérer aux poneys d'aider Zécora", new Rectangle(titlebg.X + 20, titlebg.Y + 85, 200, 80), toutesMerveilles, "Give adjacent elements of Kindness to Zecora.", ButtonStyle.Regular, true);
                    }
                }
            }

            if (questTile.UnderlyingTile.Type == TileType.ExtradimensionalPortal)
            {
                portal = questTile.UnderlyingTile;
                // The portal quest accepts only Loyalty bearers standing on walkable neighbours.
                bool loyaltyBearerAdjacent = questTile.UnderlyingTile.WalkableNeighbours.Any(tile => tile.Occupant != null && tile.Occupant.IsElementBearer && tile.Occupant.ElementWorn == Elements.Loyalty);
                if (Session.Quests.Find(q => q.ID == QuestID.Chapter3_IKnowThatHumansExist && !q.Completed) != null)
                {
                    if (loyaltyBearerAdjacent)
                    {
                        UI.DrawButton("Greet Lyra's friend", new Rectangle(titlebg.X + 20, titlebg.Y + 5, 200, 80), iKnowThatHumans, "Have these bearers of Loyalty greet Lyra's friend.", ButtonStyle.Regular, true);
                    }
                }
            }

            string text = questTile.Description;
            fnt = Data.FontMidi;
            // The description fills the area right of the 300 px reserved for buttons, vertically
            // centred.
            Primitives.DrawMultiLineText(text, new Rectangle(titlebg.X + 300, titlebg.Y + 50, titlebg.Width - 310, titlebg.Height - 55), Color.Black, fnt, Primitives.TextAlignment.CenterLeftY);

        }

        /// <summary>
        /// Button callback for the portal quest. It takes the first adjacent Loyalty bearer,
        /// removes it from the session and from its tile, and credits its element amount to the
        /// quest's integer progress. One click consumes one pony. It relies on portal having been
        /// set by DrawQuestTileBar beforehand.
        /// </summary>
        private void iKnowThatHumans()
        {
            Tile bearerTile = portal.WalkableNeighbours.FirstOrDefault(tile => tile.Occupant != null && tile.Occupant.IsElementBearer && tile.Occupant.ElementWorn == Elements.Loyalty);
            if (bearerTile != null)
            {
                Pony pone = bearerTile.Occupant;
                Session.Ponies.Remove(pone);
                // Freeing the tile lets other ponies path through it and stops the minimap marking
                // it red.
                pone.OccupiedTile.Occupant = null;
                Quest quest = Session.Quests.Find(q => q.ID == QuestID.Chapter3_IKnowThatHumansExist);
                // Only progress is added here; Update runs Session.Rules.Quests_VerifyCompletion
                // after every left click, and that call decides completion.
                quest.QuestIntegerCompletedValue += pone.ElementAmount;
            }
        }

        /// <summary>
        /// Same consumption scheme as iKnowThatHumans, for Generosity bearers next to the hut
        /// stored in zecorahut, crediting the Chapter2_Rarity quest.
        /// </summary>
        private void nonEvilEnchantress()
        {
            Tile bearerTile = zecorahut.WalkableNeighbours.FirstOrDefault(tile => tile.Occupant != null && tile.Occupant.IsElementBearer && tile.Occupant.ElementWorn == Elements.Generosity);
            if (bearerTile != null)
            {
                Pony pone = bearerTile.Occupant;
                Session.Ponies.Remove(pone);
                pone.OccupiedTile.Occupant = null;
                Quest quest = Session.Quests.Find(q => q.ID == QuestID.Chapter2_Rarity);
                quest.QuestIntegerCompletedValue += pone.ElementAmount;
            }
        }

        /// <summary>
        /// Same scheme for Kindness bearers next to the hut, crediting the
        /// Chapter3_ToutesCesMerveilles quest.
        /// </summary>
        private void toutesMerveilles()
        {
            Tile bearerTile = zecorahut.WalkableNeighbours.FirstOrDefault(tile => tile.Occupant != null && tile.Occupant.IsElementBearer && tile.Occupant.ElementWorn == Elements.Kindness);
            if (bearerTile != null)
            {
                Pony pone = bearerTile.Occupant;
                Session.Ponies.Remove(pone);
                pone.OccupiedTile.Occupant = null;
                Quest quest = Session.Quests.Find(q => q.ID == QuestID.Chapter3_ToutesCesMerveilles);
                quest.QuestIntegerCompletedValue += pone.ElementAmount;
            }
        }

        /// <summary>
        /// Runs every frame from Update. For the current dialogue line it checks whether the player
        /// has done what that tutorial step asks; if so, it makes the line click-through and
        /// advances at once. Lines whose IDs are not listed here wait for the player to press Next.
        /// </summary>
        private void TutorialUpdate()
        {
            if (Session.CurrentLine != null)
            {
                Line line = Session.CurrentLine;
                if (line.LineID == "LEFTCLICKONPONYVILLE")
                {
                    // Advances as soon as Ponyville is the selected actor, however it was
                    // selected.
                    if (Session.SelectedActor is Town && (Session.SelectedActor as Town).ID == TownID.PONYVILLE)
                    {
                        line.ClickThroughPossible = true;
                        skipToNextLine();
                    }
                }

                if (line.LineID == "MOVESCREEN")
                {
                    // The first frame of this line records the view center; any later change, from
                    // scrolling, minimap or smart centering, counts as moving the screen.
                    if (tutorialScreenCenter == Vector2.Zero)
                    {
                        tutorialScreenCenter = Session.CurrentCenterScreen;
                    }
                    else
                    {
                        if (Session.CurrentCenterScreen != tutorialScreenCenter)
                        {
                            line.ClickThroughPossible = true;
                            skipToNextLine();
                        }
                    }
                }

                if (line.LineID == "MOVESCREEN2")
                {
                    if (tutorialScreenCenter2 == Vector2.Zero)
                    {
                        tutorialScreenCenter2 = Session.CurrentCenterScreen;
                    }
                    else
                    {
                        if (Session.CurrentCenterScreen != tutorialScreenCenter2)
                        {
                            line.ClickThroughPossible = true;
                            skipToNextLine();
                        }
                    }
                }

                if (line.LineID == "ZOOM")
                {
                    // Same record-then-compare pattern for zoom, with -1 as the empty value.
                    if (tutorialZoom == -1)
                    {
                        tutorialZoom = Session.Zoom;
                    }
                    else
                    {
                        if (Session.Zoom != tutorialZoom)
                        {
                            line.ClickThroughPossible = true;
                            skipToNextLine();
                        }
                    }
                }

                // Advances when any Ponyville building reports InConstruction. The break stops a
                // second advance within the same frame.
                if (line.LineID == "ENABLECONSTRUCTION")
                {
                    // check if any building under construction exists
                    Town ponyville = Session.GetTownById(TownID.PONYVILLE);

                    foreach (KeyValuePair<BuildingID, BuildingStatus> kvp in ponyville.Buildings)
                    {
                        if (kvp.Value.InConstruction)
                        {
                            line.ClickThroughPossible = true;
                            skipToNextLine();
                            break;
                        }
                    }
                }

                if (line.LineID == "ENABLECULTIVATION")
                {
                    // check if anything is in the queue
                    Town ponyville = Session.GetTownById(TownID.PONYVILLE);

                    // Any queued item counts, not just a cultivation.
                    if (ponyville.Queue.Count > 0)
                    {
                        line.ClickThroughPossible = true;
                        skipToNextLine();
                    }
                }

                if (line.LineID == "TUTORIAL_TURN1ENDS")
                {
                    // Advances when the turn counter is exactly 2, that is, right after the first
                    // turn ends.
                    if (Session.CurrentTurnNumber == 2)
                    {
                        line.ClickThroughPossible = true;
                        skipToNextLine();
                    }
                }

                if (line.LineID == "TUTORIAL_TURN2ENDS")
                {
                    if (Session.CurrentTurnNumber == 3)
                    {
                        line.ClickThroughPossible = true;
                        skipToNextLine();
                    }
                }

                if (line.LineID == "TUTORIAL_TURN3ENDS")
                {
                    // Last turn step: the associated tutorial quest is completed before the line
                    // moves on.
                    if (Session.CurrentTurnNumber == 4)
                    {
                        Session.CompleteQuest(line.AssociatedQuest);
                        line.ClickThroughPossible = true;
                        skipToNextLine();
                    }
                }

                if (line.LineID == "DISABLEENDTURNLEFTCLICKONPONYVILLE")
                {
                    if (Session.SelectedActor is Town && (Session.SelectedActor as Town).ID == TownID.PONYVILLE)
                    {
                        line.ClickThroughPossible = true;
                        skipToNextLine();
                    }
                }
            }
        }

        /// <summary>
        /// Pixel size of the map area: screen minus the right panel across, and minus the town bar
        /// height down (the tooltip strip is not subtracted). At 1280x720 this is 920x540.
        /// </summary>
        private Point ViewportSize
        {
            get
            {
                return new Point(Root.ScreenWidth - RightBarWidth, Root.ScreenHeight - TOWNBAR_HEIGHT);
            }
        }

        /// <summary>
        /// Pixel that maps to Session.CurrentCenterScreen; at 920x540 it is (460, 270).
        /// </summary>
        private Point CenterScreenInPixels
        {
            get
            {
                return new Point(ViewportSize.X / 2, ViewportSize.Y / 2);
            }
        }

        /// <summary>
        /// Pixels per map tile: 80 at zoom 1, rounded, and never below 1 so the divisions by
        /// Tilesize elsewhere cannot divide by zero. Zoom 0.0625 gives 5 px, zoom 4 gives 320 px.
        /// </summary>
        int Tilesize
        {
            get
            {
                return (int)Math.Max(1, Math.Round(Session.Zoom * 80));
            }
        }

        /// <summary>
        /// Draw order matters: map first, right panel over it, then the actor bar, dialogue box and
        /// event list, then the tooltip strip last. Play time accumulates here, so it grows by the
        /// elapsed time of each drawn frame.
        /// </summary>
        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            Session.PlayTime += TimeSpan.FromSeconds(elapsedSeconds);

            UI.BeginDraw();

            Primitives.FillRectangle(Root.Screen, Color.CornflowerBlue);
            // Filled in priority order: idle icons and minimap hover first, then UI.CurrentTooltip
            // from buttons and slots, then the map tile under the mouse.
            string tooltipText = "";

            // Computed before the bars are drawn; GetTileUnderMouse already returns null over the
            // bar area when an actor is selected.
            Tile mouseOver = GetTileUnderMouse();

            DrawMap(sb);

            // Right column
            Rectangle rightPanel = new Rectangle(Root.ScreenWidth - RightBarWidth, 0, RightBarWidth, Root.ScreenHeight);
            Primitives.FillRectangle(rightPanel, Data.BackgroundColor);

            // A 2 px black line straddling the panel's left edge separates it from the map.
            Primitives.FillRectangle(new Rectangle(rightPanel.X - 1, rightPanel.Y, 2, rightPanel.Height), Color.Black); // little edge effect

            // buttons
            int panelY = 10;

            // top row 1: menu, feedback
            UI.DrawButton("Menu", new Rectangle(rightPanel.X + 3, panelY, 354, 35), gotoInGameMenu, "[Esc] Bring up an in-game menu to save, load or quit game.");
           
            // Rows are 37 px apart: 35 px buttons plus a 2 px gap.
            panelY += 37;
            UI.DrawButton("Submit Feedback", new Rectangle(rightPanel.X + 3, panelY, 354, 35), gotoSubmitFeedback, "Bring up an in-game form where you can submit feedback to the game authors.");
                
            panelY += 37;
            
            // top row 2: quests
            UI.DrawButton("Quests", new Rectangle(rightPanel.X + 3 + 0 * 118, panelY, 118, 35), gotoQuestsMenu, "[Q] View the tasks you must complete.", ButtonStyle.Regular, true, !Session.StoryMode);
            UI.DrawButton("Manual", new Rectangle(rightPanel.X + 3  + 1 * 118, panelY, 118, 35), gotoLore, "[L] Read \"How to become a Princess in 24 hours\".", ButtonStyle.Regular, true, Session.FunctionsDisabled[Function.LoreButton]);
            UI.DrawButton("Feats", new Rectangle(rightPanel.X + 3 + 2 * 118, panelY, 118, 35), gotoFeats, "[F] Improve your rulership with these additional perks you can buy.", ButtonStyle.Regular, true, Session.FunctionsDisabled[Function.FeatsButton]);
                
            panelY += 37;
            UI.DrawButton("Virtues", new Rectangle(rightPanel.X + 3 + 0 * 118, panelY, 118, 35), gotoHighVirtues, "[H] See your personality at a glance.", ButtonStyle.Regular, true, Session.FunctionsDisabled[Function.HighVirtuesButton]);
            UI.DrawButton("Towns", new Rectangle(rightPanel.X + 3 + 1 * 118, panelY, 118, 35), gotoTowns, "[T] View the towns you control, sorted by Elements.", ButtonStyle.Regular, true, Session.FunctionsDisabled[Function.ExportElement]);
            UI.DrawButton("Spike's Log", new Rectangle(rightPanel.X + 3 + 2 * 118, panelY, 118, 35), gotoSpikesLog, "[J] Read through past messages and letters you received.", ButtonStyle.Regular, true, !Session.StoryMode);
                
            panelY += 37;

            if (!Session.StoryMode)
            {
                Primitives.DrawMultiLineText("GOOD LUCK!", new Rectangle(rightPanel.X, panelY, RightBarWidth, 150), Color.Black, Data.FontBold, Primitives.TextAlignment.CenterX);
            }



            // Height left for the quest list after the four button rows and the 400 px reserved at
            // the bottom for end-turn, treasury, power and minimap, minus margins. At 720 px with
            // panelY = 158, this is 720-158-421 = 141 px.
            Rectangle questsBounds = new Rectangle(rightPanel.X + 3, panelY, 354, rightPanel.Bottom - panelY - 400 - 6 - 15);
            int heightLeft = questsBounds.Height;
            int i;
            for (i = 0; i < Session.Quests.Count; i++)
            {
                Quest quest = Session.Quests[i];
                if (!quest.Hidden && !quest.Completed)
                {
                    // Both texts are measured first so a quest is drawn only if title and
                    // description fit together.
                    Rectangle titleBounds = Primitives.GetMultiLineTextBounds(quest.Name, questsBounds, Data.FontMidiBold);
                    Rectangle shortDescBounds = Primitives.GetMultiLineTextBounds(quest.DescribeSelf(Session), questsBounds, Data.FontMidi);
                    int height = 5 + titleBounds.Height + shortDescBounds.Height;

                    // Stops at the first quest that does not fit, leaving i at that index for the
                    // counting loop below.
                    if (heightLeft < height)
                    {
                        break; // there won't be place to draw this so have to stop
                    }

                    Primitives.DrawMultiLineText(quest.Name, new Rectangle(questsBounds.X, panelY, questsBounds.Width, questsBounds.Height), Color.Black, Data.FontMidiBold, Primitives.TextAlignment.CenterLeftY);
                    panelY += titleBounds.Height;

                    Primitives.DrawMultiLineText(quest.DescribeSelf(Session), new Rectangle(questsBounds.X, panelY, questsBounds.Width, questsBounds.Height), Color.Black, Data.FontMidi, Primitives.TextAlignment.CenterLeftY);
                    // The 5 px gap is the same 5 counted in height above, so panelY and heightLeft
                    // move in step.
                    panelY += shortDescBounds.Height + 5;
                    
                    heightLeft -= height;
                }
            }

            // Continues from where drawing stopped and counts visible, unfinished quests not
            // drawn, including the one that did not fit.
            int additional_quests = 0;
            for (; i < Session.Quests.Count; i++)
            {
                if (!Session.Quests[i].Hidden && !Session.Quests[i].Completed)
                {
                    additional_quests++;
                }
            }
            if (additional_quests > 0)
            {
                Primitives.DrawSingleLineText("+" + additional_quests + " additional quest" + (additional_quests > 1 ? "s" : ""), new Vector2(questsBounds.X + 5, questsBounds.Bottom + 1), Color.Black, Data.FontMidiBold);
            }


            // End-turn button 400 px above the bottom. The tooltip switches to a warning whenever
            // the session reports an end-of-turn warning.
            UI.DrawButton("", new Rectangle(rightPanel.X + 3, rightPanel.Bottom - 400, 354, 60), endTurn, Session.IsEndOfTurnWarning ? "Warning! You have outstanding events to resolve or a town's queue is empty!" : "[Ctrl+Enter] End the turn.", ButtonStyle.EndTurn, false, this.Session.FunctionsDisabled[Function.EndTurnButton]);

            // resources
            int infoy = rightPanel.Bottom - 250 - 40 - 5 - 38;
            Rectangle bits = new Rectangle(rightPanel.X + 4, infoy, rightPanel.Width - 7, 36);
            // From 200000 bits the row turns orange and the text bold.
            Primitives.FillRectangle(bits, Session.RoyalTreasury >= 200000 ? Color.Orange : Color.Yellow);
            Primitives.DrawRectangle(bits, Color.Black);
            Primitives.DrawSingleLineText("Royal Treasury: " + AsCurrency(Session.RoyalTreasury) + " bits", new Vector2(bits.X + 60, infoy + 10), Color.Black, Session.RoyalTreasury >= 200000 ? Data.FontMidiBold : Data.FontMidi);

            // power level, xp
            float xpRatio = (Session.PrincessXP - (float)Session.PrincessXPToThisLevel) / (Session.PrincessXPToLevelUp - (float)Session.PrincessXPToThisLevel);
            int powerxpy = rightPanel.Bottom - 250 - 40 - 5;
            Rectangle outline2 = new Rectangle(rightPanel.X + 22, powerxpy + 2, rightPanel.Width - 25, 36);

            Primitives.FillRectangle(outline2, Color.White);
            Primitives.FillRectangle(new Rectangle(outline2.X, outline2.Y, (int)(outline2.Width * xpRatio), outline2.Height), Color.GreenYellow); 

            Primitives.DrawRectangle(outline2, Color.Black);
            // Radius 20 centred 20 px below the row top makes a 40 px badge that holds the power
            // level number drawn next.
            Primitives.FillCircle(new Vector2(rightPanel.X + 24, powerxpy + TOOLTIPBAR_HEIGHT), TOOLTIPBAR_HEIGHT, Color.GreenYellow); // bright green
            Primitives.DrawCircle(new Vector2(rightPanel.X + 24, powerxpy + TOOLTIPBAR_HEIGHT), TOOLTIPBAR_HEIGHT, Color.Black);
            Primitives.DrawMultiLineText(Session.PrincessPowerLevel.ToString(), new Rectangle(rightPanel.X + 4, powerxpy, 40, 40), Color.Black, Data.FontBold, Primitives.TextAlignment.CenterX);
            Primitives.DrawSingleLineText("Power (XP " + Session.PrincessXP + "/" + Session.PrincessXPToLevelUp + ")", new Vector2(outline2.X + 60, powerxpy + 12), Color.Black, Data.FontMidiBold);

            // minimap
            Rectangle minimap = new Rectangle(rightPanel.X + 3, rightPanel.Bottom - 245 - 6, 354, 245);
            Primitives.FillRectangle(minimap, Color.LightGray);
            for (int mapX = 0; mapX < Session.MapWidth; mapX++)
            {
                for (int mapY = 0; mapY < Session.MapHeight; mapY++)
                {
                    Rectangle rect = new Rectangle(minimap.X + 7 * mapX, minimap.Y + 7 * mapY, 7, 7);
                    Color color = GetMinimapColor(Session.Map[mapX, mapY]);
                    // A pony on a tile turns it red whatever the terrain or shroud.
                    if (Session.Map[mapX, mapY].Occupant != null)
                    {
                        color = Color.Red; // occupied tiles by pony are red
                    }
                    Primitives.FillRectangle(rect, color);
                }
            }
            // Reset every frame, so a click only recenters while the cursor is really over the
            // minimap.
            MinimapMouseOverCoordinates = new Vector2(-1, -1); // -1 signifies "not set"
            if (Root.IsMouseOver(minimap))
            {
                // when clicking on minimap, center view there
                float mouseOverX = (Root.Mouse_NewState.X - minimap.X) / 7f;
                float mouseOverY = (Root.Mouse_NewState.Y - minimap.Y) / 7f;
                if (Session.TileExists((int)mouseOverX, (int)mouseOverY))
                {
                    MinimapMouseOverCoordinates = new Vector2(mouseOverX, mouseOverY);
                }
            }

            // Map coordinate of the viewport's top-left corner. With center (30,20), a 920x540
            // viewport and 80 px tiles: (30-5.75, 20-3.375) = (24.25, 16.625).
            Vector2 topLeft = new Vector2(Session.CurrentCenterScreen.X - ViewportSize.X / (2f * Tilesize),
                            Session.CurrentCenterScreen.Y - ViewportSize.Y / (2f * Tilesize));

            // the size of the highlight is the size of the viewport
            // unless of course it would go over the edge of the map;
            // in that case it's cropped at the edge of the map

            Point viewportRectangleSize = new Point(ViewportSize.X / Tilesize, ViewportSize.Y / Tilesize);

            if (topLeft.X < 0)
            {
                // A viewport hanging off the left or top edge is shortened by the overhang. With
                // topLeft.X = -3 and width 11, it becomes 8 wide starting at 0; Math.Max keeps the
                // size from going negative.
                viewportRectangleSize.X = (int)Math.Max(0, viewportRectangleSize.X + topLeft.X); // make it smaller
                topLeft.X = 0;
            }
            if (topLeft.Y < 0)
            {
                viewportRectangleSize.Y = (int)Math.Max(0, viewportRectangleSize.Y + topLeft.Y); // make it smaller
                topLeft.Y = 0;
            }

            Rectangle outline = new Rectangle((int)(topLeft.X * 7 + minimap.X), (int)(topLeft.Y * 7 + minimap.Y), viewportRectangleSize.X * 7, viewportRectangleSize.Y * 7);

            // Past the right or bottom edge of the map, the outline is stretched or clipped to end
            // at the minimap's edge.
            if (topLeft.X + viewportRectangleSize.X > Session.MapWidth)
            {
                outline.Width = minimap.Right - outline.X;
            }
            if (topLeft.Y + viewportRectangleSize.Y > Session.MapHeight)
            {
                outline.Height = minimap.Bottom - outline.Y;
            }

            Primitives.DrawRectangle(outline, Color.White);
            // A second rectangle 1 px inside makes the viewport outline 2 px thick.
            Primitives.DrawRectangle(new Rectangle(outline.X + 1, outline.Y + 1, outline.Width - 2, outline.Height - 2), Color.White);
            Primitives.DrawRectangle(minimap, Color.Black);

            // hover over minimap: show current turn
            if (Root.IsMouseOver(minimap))
            {
                tooltipText = "Year " + Session.Year + ", month " + Session.Month + " (" + MonthToText(Session.Month) + "), turn " + Session.CurrentTurnNumber;
            }

            // Idle flags are rebuilt from scratch every frame and the hover flags cleared; Update
            // reads the hover flags on the next click.
            IdleExplorer = false;
            IdleBearer = false;
            mouseOverIdleBearer = false;
            mouseOverIdleExplorer = false;
            foreach (Pony p in Session.Ponies)
            {
                if (p.IsIdle)
                {
                    if (p.IsElementBearer)
                    {
                        IdleBearer = true;
                    }
                    if (p.Explorer)
                    {
                        IdleExplorer = true;
                    }
                }
            }

            // show an icon that an idle pony exists
            if (IdleExplorer)
            {
                // Explorer icon at the top-left, 40x80; the bearer icon sits just right of it.
                // Unhovered icons draw at alpha 220 and hovered ones fully opaque.
                Rectangle idleExplorerRect = new Rectangle(0, 0, 40, 80);
                bool isMouseOver = Root.IsMouseOver(idleExplorerRect);
                Primitives.DrawImage(Data.IdleExplorer, idleExplorerRect, isMouseOver ? Color.White : Color.FromNonPremultiplied(255, 255, 255, 220));

                if (isMouseOver)
                {
                    tooltipText = "[Tab] Idle Explorer. Click to select another explorer that does not have a specified path.";
                    mouseOverIdleExplorer = true;
                }
            }

            if (IdleBearer)
            {
                Rectangle idleBearerRect = new Rectangle(0 + 40, 0, 40, 80);
                bool isMouseOver = Root.IsMouseOver(idleBearerRect);
                Primitives.DrawImage(Data.IdleBearer, idleBearerRect, isMouseOver ? Color.White : Color.FromNonPremultiplied(255, 255, 255, 220));

                if (isMouseOver)
                {
                    tooltipText = "[Shift+Tab] Idle Element Bearer. Click to select another element bearer that does not have a specified path.";
                    mouseOverIdleBearer = true;
                }
            }

            // bottom area: date, selected actor, tooltip bar
            Primitives.DrawSingleLineText("Year " + Session.Year + ", month " + Session.Month + " (" + MonthToText(Session.Month) + ")", new Vector2(rightPanel.X + 8, rightPanel.Bottom - 24), Color.White, Data.FontMidi);

            // Only towns, ponies and quest tiles have a bar; any other selected actor type throws.
            if (Session.SelectedActor != null)
            {
                if (Session.SelectedActor is Town)
                {
                    DrawTownBar(Session.SelectedActor as Town);
                }
                else if (Session.SelectedActor is Pony)
                {
                    DrawPonyBar(sb, Session.SelectedActor as Pony);
                }
                else if (Session.SelectedActor is QuestTile)
                {
                    DrawQuestTileBar(sb, Session.SelectedActor as QuestTile);
                }
                else
                {
                    throw new NotImplementedException("You attempt to draw a bar of a non-Town actor.");
                }

            }

            if (Session.CurrentLine != null)
            {
                Line line = Session.CurrentLine;
                // Width available for the spoken text: map width minus 160 px for the portrait and
                // margins.
                int width = Root.ScreenWidth - RightBarWidth - 60 - 100; // width of speech in pixels
                Rectangle textBounds = Primitives.GetMultiLineTextBounds(line.Sentence, new Rectangle(0, 0, width, 1000), Data.FontNormal);
                // 1. big black rectangle
                // 2. small black rectangle with spike or celestia name
                // 3. text

                Rectangle textAreaBounds = new Rectangle(4, 14, Root.ScreenWidth - RightBarWidth - 8, Math.Max(textBounds.Height + 36, 120));
                Primitives.DrawAndFillRoundedRectangle(textAreaBounds, Data.LightBackgroundColor, Color.Black);

                Rectangle speakerNameBounds = new Rectangle(25, 4, 400, 23);
                Primitives.DrawAndFillRectangle(speakerNameBounds, Data.BackgroundColor, Color.Black);
                Texture2D ponyIcon = null;
                // Only Spike and Celestia are mapped to portraits here.
                if (line.Speaker == SpeakerID.Spike)
                {
                    ponyIcon = Data.IconSpike;
                }
                if (line.Speaker == SpeakerID.Celestia)
                {
                    ponyIcon = Data.IconCelestia;
                }
                // The portrait hangs 20 px below the name tag, inside the big box.
                Primitives.DrawImage(ponyIcon, new Rectangle(speakerNameBounds.X + 2, speakerNameBounds.Y + 20, ponyIcon.Width, ponyIcon.Height));

                if (Session.CurrentLine.AssociatedQuest != null)
                {
                    // The tag shows the name of the quest the line belongs to.
                    Primitives.DrawSingleLineText(line.AssociatedQuest.Name, new Vector2(speakerNameBounds.X + 3, speakerNameBounds.Y + 3), Color.Black, Data.FontMidiBold);
                }

                Primitives.DrawMultiLineText(line.Sentence, new Rectangle(textAreaBounds.X + 50 + 100, textAreaBounds.Y + 24, textAreaBounds.Width - 54 - 100, textAreaBounds.Height - 28), Color.Black, Data.FontNormal, Primitives.TextAlignment.CenterLeftY);

                if (line.ClickThroughPossible)
                {
                    // Next appears only when the line allows click-through; skipToNextLine checks
                    // the same flag, so K does nothing otherwise.
                    UI.DrawButton("Next [K]", new Rectangle(textAreaBounds.Right - 200, textAreaBounds.Bottom + 2, 190, 35), skipToNextLine, "Next [K] - Skip to the next line spoken.");
                }
            }

            // Cleared before the event list, so only an event hovered this frame reacts to clicks.
            mouseOverInterventionEvent = null;

            // Events stack upward from above the tooltip strip, or from above the actor bar and
            // its header when something is selected. Without a selection at 720 px, the first
            // event occupies 660-698 and the next 620-658.
            int y = Session.SelectedActor == null ? Root.ScreenHeight - TOOLTIPBAR_HEIGHT : Root.ScreenHeight - TOOLTIPBAR_HEIGHT - TOWNBAR_HEIGHT - TOOLTIPBAR_HEIGHT;
            for (int eventIndex = 0; eventIndex < Session.Events.Count; eventIndex++)
            {
                int recHeight = 40;
                int recTop = y - recHeight;
                Rectangle pendingChoiceRect = new Rectangle(0, recTop, 420, recHeight - 1);
                IInterventionEvent iev = Session.Events[eventIndex];
                Primitives.DrawAndFillRoundedRectangle(pendingChoiceRect, iev.GetColor(Version.IsPony), Color.Black);
                Primitives.DrawSingleLineText(iev.GetUpperCaption(), new Vector2(pendingChoiceRect.X + 15, pendingChoiceRect.Y + 2), Color.Black, Data.FontSmall);
                Primitives.DrawSingleLineText(iev.GetCaption(), new Vector2(pendingChoiceRect.X + 10, pendingChoiceRect.Y + 12), Color.Black, Data.FontNormal);
                if (iev is TimedEvent)
                {
                    TimedEvent te = iev as TimedEvent;
                    // Timed events also show how many turns remain before they expire, at the
                    // right end of the row.
                    Primitives.DrawSingleLineText(te.TurnsUntilExpiration.ToString(), new Vector2(pendingChoiceRect.Right - 40, pendingChoiceRect.Y + 7), Color.Black, Data.FontBold);
                }
                y -= recHeight;

                bool mouseOverThis = Root.IsMouseOver(pendingChoiceRect);
                if (mouseOverThis)
                {
                    // mouse over
                    mouseOverInterventionEvent = iev;
                    UI.CurrentTooltip = iev.GetTooltip();
                    // A translucent white overlay marks the hovered event, whose tooltip is set
                    // just before it.
                    Primitives.FillRoundedRectangle(pendingChoiceRect, Color.White.Alpha(100));
                }
            }
            
            if (tooltipText == "")
            {
                tooltipText = UI.CurrentTooltip;
            }
            // The map tooltip is used only when nothing in the interface supplied one.
            if (tooltipText == "" && mouseOver != null)
            {
                // mouse isn't over the bottom area, so let the map give a tooltip if something can be cultivated or whatever
                tooltipText = mouseOver.GetToolTip();

                // Columns at x 21 or lower are locked while western Equestria is disabled. The
                // later check for x 9 or lower overwrites this text when both regions are
                // disabled.
                if (Session.FunctionsDisabled[Function.WesternEquestriaReachable] && mouseOver.Coordinates.X <= 21)
                {
                    tooltipText = "Entering this area is disabled for story reasons. It will be possible to enter during Chapter 2.";
                }

                if (Session.FunctionsDisabled[Function.SouthwesternEquestriaReachable] && mouseOver.Coordinates.X <= 9)
                {
                    tooltipText = "Entering this area is disabled for story reasons. It will be possible to enter during Chpater 3.";
                }
                
            }

            // Tooltip bar
            Rectangle tooltipBar = new Rectangle(0, Root.ScreenHeight - TOOLTIPBAR_HEIGHT, Root.ScreenWidth - RightBarWidth - 1, TOOLTIPBAR_HEIGHT);
            Primitives.FillRectangle(tooltipBar, Data.BackgroundColor);
            Primitives.DrawSingleLineText(tooltipText, new Vector2(tooltipBar.X + 6, tooltipBar.Y + 2), Color.Black, Data.FontSmall);
        }

        /// <summary>
        /// Cycles through Session.Ponies starting just after the selected pony, wrapping around and
        /// visiting each index at most once, and selects the first idle explorer (true) or idle
        /// element bearer (false). Any exception shows an error toast instead of crashing.
        /// </summary>
        private void SelectNextIdle(bool selectexplorer)
        {
            try
            {
                if (Session.Ponies.Count == 0)
                {
                    return; // nohting to select here!
                }
                int selectedIndex = 0;
                if (Session.SelectedActor is Pony)
                {
                    // IndexOf returns -1 when the selected pony is not in the list, giving 0, so
                    // the search starts at the beginning.
                    selectedIndex = Session.Ponies.IndexOf(Session.SelectedActor as Pony) + 1;
                    if (Session.Ponies.Count <= selectedIndex)
                    {
                        selectedIndex = 0; // no more entries after this one, start from zero
                    }
                }
                int firstTried = selectedIndex;
                bool firstRound = true;
                // firstRound lets the loop run even though the index starts equal to firstTried.
                // With four ponies and pony 1 selected, it tries 2, 3, 0, 1 and then stops.
                while (firstRound || (selectedIndex != firstTried))
                {
                    firstRound = false;

                    if (selectexplorer)
                    {
                        if (Session.Ponies[selectedIndex].Explorer && Session.Ponies[selectedIndex].IsIdle)
                        {
                            SelectActor(Session.Ponies[selectedIndex]);
                            return;
                        }
                    }
                    else
                    {
                        if (Session.Ponies[selectedIndex].IsElementBearer && Session.Ponies[selectedIndex].IsIdle)
                        {
                            SelectActor(Session.Ponies[selectedIndex]);
                            return;
                        }
                    }
                    // iterate index
                    selectedIndex++;
                    if (selectedIndex >= Session.Ponies.Count)
                    {
                        selectedIndex = 0; // no more entries after this one, start from zero
                    }
                }
            }
            catch (Exception)
            {
                Root.SendToast("PROGRAM ERROR! Cannot select another idle pony.", null, 5, GUIIcon.Error);
            }


        }
        /// <summary>
        /// Draws the map in layers: terrain, element and work overlays, the cultivation hover
        /// highlight, towns, shroud, labels of visible towns, ponies, and path markers. Shroud
        /// comes after towns but before labels and ponies, so those stay readable over fog.
        /// </summary>
        private void DrawMap(SpriteBatch sb)
        {
            Tile mouseOver = GetTileUnderMouse();
            // Pixel position of map origin (0,0). With center (30,20), 80 px tiles and center
            // pixel (460,270), x0 = 460-2400 = -1940 and y0 = 270-1600 = -1330.
            int x0 = GetRealXFromRulesX(0);
            int y0 = GetRealYFromRulesY(0);
            for (int x = 0; x < Session.MapWidth; x++)
            {
                for (int y = 0; y < Session.MapHeight; y++)
                {
                    Tile tile = Session.Map[x, y];
                    // Every tile is drawn each frame, including those off screen; tile (x,y) is
                    // offset by whole tile sizes from the origin.
                    Rectangle tileRectangle = new Rectangle(x0 + x * Tilesize, y0 + y * Tilesize, Tilesize, Tilesize); // tilesize multiplied by zoom-indexes
                    if (tile.IsCultivated)
                    {
                        // Element tiles have no base picture of their own, so meadow grass is
                        // drawn under the element texture.
                        if (tile.Type == TileType.Element)
                        {
                            sb.Draw(Data.TileTextures[TileType.Meadow], tileRectangle, Color.White);
                            sb.Draw(Data.CultivatedElementTextures[tile.Element], tileRectangle, Color.White);
                        }
                        else
                        {
                            sb.Draw(Data.CultivatedTileTextures[tile.Type], tileRectangle, Color.White);
                        }
                    }
                    else
                    {
                        if (tile.Type == TileType.Element)
                        {
                            sb.Draw(Data.TileTextures[TileType.Meadow], tileRectangle, Color.White);
                        }
                        else
                        {
                            if (tile.Type == TileType.Meadow)
                            {
                                // Meadow variants 0-2 choose among three grass textures; any other
                                // value draws no base texture.
                                switch (tile.MeadowVariant)
                                {
                                    case 0:
                                        sb.Draw(Data.TileTextures[tile.Type], tileRectangle, Color.White);
                                        break;
                                    case 1:
                                        sb.Draw(Data.AlternateGrass2, tileRectangle, Color.White);
                                        break;
                                    case 2:
                                        sb.Draw(Data.AlternateGrass3, tileRectangle, Color.White);
                                        break;
                                }
                            }
                            else
                            {
                                sb.Draw(Data.TileTextures[tile.Type], tileRectangle, Color.White);
                            }
                        }
                    }
                    // An uncultivated element tile shows the plain element texture over the grass.
                    if (tile.Type == TileType.Element && !tile.IsCultivated)
                    {
                        // show that this element tile is not cultivated
                        sb.Draw(Data.ElementTextures[tile.Element], tileRectangle, Color.White);
                    }
                    // A tile whose scheduled cultivation level is above its current level is
                    // marked "[work]".
                    if (tile.ControllingTown != null && (tile.ScheduledForCultivationUpToLevel > tile.CultivationLevel))
                    {
                        // show that this tile is scheduled for cultivation
                        Primitives.DrawMultiLineText("[work]", tileRectangle, Color.Black, Data.FontNormal, Primitives.TextAlignment.CenterX);
                        sb.Draw(Data.ElementOverlay, tileRectangle, Color.White);
                    }

                    // Lime shows that a click here would enqueue cultivation: the hovered tile can
                    // be cultivated and its controlling town is the selected one.
                    if (mouseOver == tile && tile.CanBeCultivated && tile.ControllingTown != null && Session.SelectedActor == tile.ControllingTown)
                    {
                        Primitives.FillRectangle(tileRectangle, Color.Lime.Alpha(100));
                    }
                }
            }
            foreach (Town town in Session.Towns)
            {
                // 2x2 tile image please
                Rectangle tileRectangle = new Rectangle(x0 + town.Coordinates.X * Tilesize, y0 + town.Coordinates.Y * Tilesize, 2 * Tilesize, 2 * Tilesize);
                // tile picture
                Texture2D picture = Data.TownSize1;
                // From population level 5 the town uses the larger picture.
                if (town.PopulationLevel >= 5)
                {
                    picture = Data.TownSize2;
                }
                sb.Draw(picture, tileRectangle, Color.White);
                if (Session.SelectedActor == town)
                {
                    // The selection frame is 6x6 tiles starting two tiles up and left, leaving a
                    // two-tile margin around the 2x2 town.
                    Rectangle outline = new Rectangle(x0 + (town.Coordinates.X - 2) * Tilesize, y0 + (town.Coordinates.Y - 2) * Tilesize, 6 * Tilesize, 6 * Tilesize);
                    Primitives.DrawRectangle(outline, Color.Yellow, 3);
                }
            }


            // draw shroud
            for (int x = 0; x < Session.MapWidth; x++)
            {
                for (int y = 0; y < Session.MapHeight; y++)
                {
                    Tile tile = Session.Map[x, y];
                    Rectangle tileRectangle = new Rectangle(x0 + x * Tilesize, y0 + y * Tilesize, Tilesize, Tilesize); // tilesize multiplied by zoom-indexes
                    // Black shroud hides the tile completely; foggy shroud greys it with alpha 150
                    // so the terrain stays visible.
                    if (tile.ShroudLevel == ShroudLevel.Black)
                    {
                        Primitives.FillRectangle(tileRectangle, Color.Black);
                    }
                    else if (tile.ShroudLevel == ShroudLevel.Foggy)
                    {
                        Primitives.FillRectangle(tileRectangle, Color.Gray.Alpha(150));
                    }

                }
            }

            // draw town names/populations on top of shroud
            foreach (Town town in Session.Towns)
            {
                // Labels are shown only when the town's top-left tile is fully visible.
                if (Session.Map[town.Coordinates.X, town.Coordinates.Y].ShroudLevel == ShroudLevel.Visible)
                {
                    Rectangle tileRectangle = new Rectangle(x0 + town.Coordinates.X * Tilesize, y0 + town.Coordinates.Y * Tilesize, 2 * Tilesize, 2 * Tilesize);
                    // Three tiles wide and half a tile tall, half a tile up and left of the town.
                    // At 80 px tiles this is 240x40 at (x-40, y-40).
                    Rectangle label = new Rectangle(tileRectangle.X - (int)(Tilesize * 0.5f), tileRectangle.Y - (int)(Tilesize * 0.5f), Tilesize * 3, (int)(Tilesize * 0.5f));
                    // From a 267 px tile size (zoom 4 gives 320 px, so 960 > 800), the label is
                    // fixed at 800x133; tileRectangle.X + Tilesize is the town's horizontal
                    // middle, so subtracting 400 centres it.
                    if (Tilesize * 3 > 800)
                    {
                        // zoomed too close to town
                        label = new Rectangle(tileRectangle.X + Tilesize - 400, tileRectangle.Y - 80 - 53, 800, 133);
                    }
                    Primitives.DrawAndFillRoundedRectangle(label, (town == Session.SelectedActor) ? Color.Yellow : Data.LightBackgroundColor, Color.Black);
                    SpriteFont fnt = Data.FontNormal;
                    // Labels narrower than 150 px use the smaller font.
                    if (label.Width < 150)
                    {
                        fnt = Data.FontMidi;

                    }
                    Primitives.DrawMultiLineText(town.Name, label, Color.Black, fnt, Primitives.TextAlignment.CenterX);
                    // Population sits at the left end and friendship at the right end, each in a
                    // box 0.4 tiles wide.
                    Primitives.DrawMultiLineText(town.PopulationLevel.ToString(), new Rectangle(label.X, label.Y, (int)(Tilesize * 0.4f), label.Height), Color.Black, fnt, Primitives.TextAlignment.CenterLeftX);
                    Primitives.DrawMultiLineText(town.FriendshipLevel.ToString(), new Rectangle(label.Right - (int)(Tilesize * 0.4f), label.Y, (int)(Tilesize * 0.4f), label.Height), Color.Black, fnt, Primitives.TextAlignment.CenterRightX);
                }
            }

            // draw ponies
            foreach (Pony pony in Session.Ponies)
            {
                // 0.0 is center
                Rectangle ponyRectangle = new Rectangle(x0 + (int)((pony.DetailedPosition.X - 0.50f) * Tilesize), y0 + (int)((pony.DetailedPosition.Y - 0.50f) * Tilesize), Tilesize, Tilesize);
                pony.Draw(sb, ponyRectangle);
                // Every pony gets the element overlay drawn over its sprite.
                Primitives.DrawImage(Data.ElementOverlay, ponyRectangle);
                if (Session.SelectedActor == pony)
                {
                    Primitives.DrawRectangle(ponyRectangle, Color.Yellow, 3);
                    Primitives.DrawRectangle(ponyRectangle, Color.Orange, 2);
                    Primitives.DrawRectangle(ponyRectangle, Color.Yellow);
                }
            }

            if (Session.SelectedActor is Pony)
            {
                var pony = Session.SelectedActor as Pony;
                // Shows how many turns the selected pony needs to reach the last tile of its
                // planned queue, converted from that tile's pathfinding distance.
                if (pony.TravelQueue != null && pony.TravelQueue.Count > 0)
                {
                    // show the number of turns to the end of the planned path
                    Tile endTile = pony.TravelQueue[pony.TravelQueue.Count - 1];
                    Rectangle endRect = new Rectangle(x0 + endTile.Coordinates.X * Tilesize, y0 + endTile.Coordinates.Y * Tilesize, Tilesize, Tilesize);
                    Rectangle target = new Rectangle(endRect.X + Tilesize/4, endRect.Y + Tilesize / 4, Tilesize / 2, Tilesize / 2);
                    Primitives.DrawAndFillRectangle(target, Color.White, Color.Black);
                    Primitives.DrawMultiLineText((Session.SelectedActor as Pony).HowManyTurnsUntilWalks(endTile.Pathfinding_Distance).ToString(), target, Color.Black, Data.FontMidi, Primitives.TextAlignment.CenterX);
                }
            }

            // draw the movement path
            if (mouseOver != null && Session.SelectedActor is Pony)
            {
                // Previews a path to the hovered tile using the pathfinding data computed for the
                // selected pony. int.MaxValue distance means unreachable, and a null predecessor
                // means the pony's own tile. The line is drawn center to center back to the start.
                if (mouseOver.Walkable && mouseOver.Pathfinding_Distance < int.MaxValue && mouseOver.Pathfinding_Predecessor != null)
                {
                    Tile temp = mouseOver;
                    Rectangle destrect = new Rectangle(x0 + temp.Coordinates.X * Tilesize, y0 + temp.Coordinates.Y * Tilesize, Tilesize, Tilesize);
                    while (temp.Pathfinding_Predecessor != null)
                    {
                        Point a = GetRealPointFromRules(x0, y0, temp.Coordinates.X + 0.5f, temp.Coordinates.Y + 0.5f);
                        Point b = GetRealPointFromRules(x0, y0, temp.Pathfinding_Predecessor.Coordinates.X + 0.5f, temp.Pathfinding_Predecessor.Coordinates.Y + 0.5f);
                        Primitives.DrawLine(new Vector2(a.X, a.Y), new Vector2(b.X, b.Y), Color.White.Alpha(150), 2);
                        temp = temp.Pathfinding_Predecessor;
                    }
                    Rectangle target = new Rectangle(destrect.X + Tilesize / 4, destrect.Y + Tilesize / 4, Tilesize / 2, Tilesize / 2);
                    Primitives.DrawAndFillRectangle(target, Color.White, Color.Black);
                    Primitives.DrawMultiLineText((Session.SelectedActor as Pony).HowManyTurnsUntilWalks(mouseOver.Pathfinding_Distance).ToString(), target, Color.Black, Data.FontMidi, Primitives.TextAlignment.CenterX);
                }
            }
        }

        /// <summary>
        /// Converts a fractional map position to pixels against the given origin; +0.5 arguments
        /// give a tile's center.
        /// </summary>
        private Point GetRealPointFromRules(int x0, int y0, float x, float y)
        {
            return new Point(x0 + (int)(x * Tilesize), y0 + (int)(y * Tilesize));
        }

        /// <summary>
        /// Map x to screen x. With center x 30, 80 px tiles and center pixel 460, map x 31 lands at
        /// pixel 540.
        /// </summary>
        private int GetRealXFromRulesX(float rulesX)
        {
            return CenterScreenInPixels.X + (int)((rulesX - Session.CurrentCenterScreen.X) * Tilesize);
        }

        private int GetRealYFromRulesY(float rulesY)
        {
            return CenterScreenInPixels.Y + (int)((rulesY - Session.CurrentCenterScreen.Y) * Tilesize);
        }

        /// <summary>
        /// Inverse of the conversion above. The int cast truncates toward zero, so positions
        /// between -1 and 0 also give column 0.
        /// </summary>
        private int GetRulesXFromRealX(int realX)
        {
            return (int)(Session.CurrentCenterScreen.X + (float)(realX - CenterScreenInPixels.X) / Tilesize);
        }

        private int GetRulesYFromRealY(int realY)
        {
            return (int)(Session.CurrentCenterScreen.Y + (float)(realY - CenterScreenInPixels.Y) / Tilesize);
        }

        /// <summary>
        /// Returns the tile under the cursor, or null when the cursor is over the right panel, the
        /// tooltip strip, the actor bar (only while something is selected) or outside the map.
        /// </summary>
        private Tile GetTileUnderMouse()
        {
            // first, is mouse on the map? if not, return null
            if (Root.Mouse_NewState.X >= Root.ScreenWidth - RightBarWidth)
            {
                return null; // right bar
            }
            if (Root.Mouse_NewState.Y >= Root.ScreenHeight - TOOLTIPBAR_HEIGHT)
            {
                return null; // at the tooltip
            }
            // The bar zone includes its 20 px header tab: at 720 px, from y 500 down.
            if (Session.SelectedActor != null && Root.Mouse_NewState.Y >= Root.ScreenHeight - TOOLTIPBAR_HEIGHT - TOWNBAR_HEIGHT - TOOLTIPBAR_HEIGHT)
            {
                return null; // over town bar
            }
            Point p = new Point(GetRulesXFromRealX(Root.Mouse_NewState.X), GetRulesYFromRealY(Root.Mouse_NewState.Y));
            if (Session.TileExists(p.X, p.Y))
            {
                return Session.Map[p.X, p.Y];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Picture for a cultivation queue slot: the cultivated texture for meadows and forests, or
        /// the plain element texture for element tiles; any other type throws ArgumentException.
        /// </summary>
        public Texture2D GetCultivationTextureFromTile(Tile tile)
        {
            if (tile.Type == TileType.Meadow || tile.Type == TileType.Forest)
            {
                return Data.CultivatedTileTextures[tile.Type];
            }
            if (tile.Type == TileType.Element)
            {
                return Data.ElementTextures[tile.Element];
            }
            throw new ArgumentException("The parameter tile must be an element tile, a meadow or a forest.");
        }
        /// <summary>
        /// Minimap colour for a tile. Only black shroud hides terrain; foggy tiles still show their
        /// colour. Unclaimed element tiles are white, special quest sites orange, and an unlisted
        /// tile type throws.
        /// </summary>
        private Color GetMinimapColor(Tile tile)
        {
            if (tile.ShroudLevel == ShroudLevel.Black)
            {
                return Color.Black;
            }
            switch (tile.Type)
            {
                case TileType.City:
                    return Color.Gray;
                case TileType.Forest:
                    return Color.DarkGreen;
                case TileType.Meadow:
                    return Color.Green;
                case TileType.Mountain:
                    return Color.Brown;
                case TileType.Ocean:
                    return Color.Blue;
                case TileType.Snow:
                    return Color.Aqua;
                case TileType.SnowyMountain:
                    return Color.Brown;
                case TileType.Element:
                    if (tile.ControllingTown == null)
                    {
                        return Color.White;
                    }
                    return Color.Gray;
                case TileType.StarshipEnterprise:
                case TileType.ZecorasHut:
                case TileType.ExtradimensionalPortal:
                case TileType.Meteorite:
                    return Color.Orange;
                default:
                    throw new Exception("The tile type " + tile.Type + " does not have an assigned minimap color.");
            }
        }
        /// <summary>
        /// Advances only when the current line allows click-through. The old line is passed on so
        /// CheckForLinesInQueue can tell whether the next line starts a new quest.
        /// </summary>
        private void skipToNextLine()
        {
            if (Session.CurrentLine != null && Session.CurrentLine.ClickThroughPossible)
            {
                Line line = Session.CurrentLine;
                removeCurrentLine();

                CheckForLinesInQueue(line);
            }
        }
        /// <summary>
        /// Stops the line's sound if it is still playing before clearing the line, so audio does
        /// not outlast its text.
        /// </summary>
        private void removeCurrentLine()
        {
            if (Session.CurrentLine.FSoundInProgress != null && Session.CurrentLine.FSoundInProgress.IsPlaying)
            {
                Session.CurrentLine.FSoundInProgress.Stop();
            }
            Session.CurrentLine = null;
        }
        
        /// <summary>
        /// Ends the turn only when nothing is pending. With a warning active, it shows a toast and
        /// raises a notice event for each owned town with an empty queue that has not opted out,
        /// and the turn continues. Otherwise it refuses while any pony is still Fresh, meaning
        /// still walking its queue this turn.
        /// </summary>
        private void endTurn()
        {
            // verify all things that have to be resolved

            // so: any manual decision things before end of turn
            if (Session.IsEndOfTurnWarning)
            {
                Root.SendToast("End of turn warning! A town has an empty queue or a problem needs resolving.", null, 5, GUIIcon.Warning);
                foreach (Town t in Session.Towns)
                {
                    if (t.PlayerOwned && !t.DoNotWarnIfQueueIsEmpty && t.Queue.Count == 0)
                    {
                        Session.Rules.TriggerInterventionEvent(new TownNoticeEvent(t, "Queue is empty!"));
                    }
                }
            }
            else
            {
                foreach (Pony p in Session.Ponies)
                {
                    if (p.Fresh)
                    {
                        Root.SendToast("Wait for all " + Version.i("ponies", "minions") + " to stop moving before ending the turn.", null, 5, GUIIcon.Warning);
                        return;
                    }
                }
                // the warning is safe, proceed with end turn
                Session.Rules.EndTurn();
            }
        }
        /// <summary>
        /// Each goto method pushes a new phase on Root's stack on top of this one. The towns phase
        /// also receives this phase so it can call back into it.
        /// </summary>
        private void gotoInGameMenu()
        {
            Root.PushPhase(new InGameMenuPhase());
        }
        private void gotoSubmitFeedback()
        {
            Root.PushPhase(new FeedbackPhase());
        }
        private void gotoTowns()
        {
            Root.PushPhase(new TownsPhase(Session, this));
        }
        private void gotoSpikesLog()
        {
            Root.PushPhase(new SpikesLogPhase(Session));
        }
        private void gotoQuestsMenu()
        {
            Root.PushPhase(new QuestsPhase());
        }

        private void gotoLore()
        {
            Root.PushPhase(new LorePhase(null));
        }

        /// <summary>
        /// Does nothing while the window is inactive. Otherwise it runs, in order: the reminder, at
        /// most one keyboard shortcut, minimap dragging, the dialogue queue, mouse clicks, tutorial
        /// checks, pony movement, scrolling, zoom, smooth centering and the UI update.
        /// </summary>
        public override void Update(Game game, float elapsedSeconds)
        {
            if (!game.IsActive)
            {
                return;
            }

            // 30 minute health warning
            if (DateTime.Now > LastTimeCheck.AddMinutes(30)) // it's been 30 minutes
            {
                // create an intervention event
                Session.Rules.TriggerInterventionEvent(new LetterEvent("Long playtime warning", new Letter(
                    "Thirty minutes elapsed. Rest your eyes.",
                    "Thirty minutes have elapsed since the last warning or game start. A game of Princess Civilization takes a long time to play through and is very fun, that much is obvious, but you should not neglect your health just to play this awesome game.\n\nSuggested exercice:\n\nLook away from the computer screen and stare at a distant point for fifteen seconds. Then go get a drink or take a one-minute walk away from the screen. This will alleviate the pressure on your eyes as well as on your back.")));
                LastTimeCheck = DateTime.Now;
            }

            // The else-if chain handles at most one shortcut per frame. Modifier combinations are
            // tested before plain keys so, for example, Ctrl+Shift+Alt+Q is not taken as Q.
            if (Root.WasKeyPressed(Keys.Escape))
            {
                gotoInGameMenu();
            }
            else if (Root.WasKeyPressed(Keys.G, ModifierKey.Ctrl, ModifierKey.Shift))
            {
                // Ctrl+Shift+G grants 1500 XP once and sets the counter to 1. Later presses show
                // the message for the current counter and then increment it. Case 22 resets the
                // counter to 1 before the increment, so the next press shows message 2 and the
                // cycle repeats from there.
                if (Session.BonusCodeAlreadyActivated > 0)
                {
                    string str = "";
                    switch (Session.BonusCodeAlreadyActivated)
                    {
                        case 1:
                            // Sends an analytics event tagged with the counter value, as in cases
                            // 0 and 22.
                            Equatec.SendEvent(Equatec.EASTEREGG, "1");
                            str = "You already have your XP. Why press Ctrl+Shift+G again?";
                            break;
                        case 2:
                            str = "You will earn no additional XP from this.";
                            break;
                        case 3:
                            str = "You do know that this is just an easter egg, right?";
                            break;
                        case 4:
                            str = "You should gain XP by increasing Friendship in your towns.";
                            break;
                        case 5:
                            str = "Ah well, now that you're talking to me, let me tell some interesting facts.";
                            break;
                        case 6:
                            str = "One, Combinatorics is the best science discipline ever.";
                            break;
                        case 7:
                            str = "Two, you can actually use a cascaded Stifle on the resolving Bloodbraid Elf!";
                            break;
                        case 8:
                            str = "Those facts sure were interesting.";
                            break;
                        case 9:
                            str = "This is a random number: 345876872343222.";
                            break;
                        case 10:
                            str = "Did you know that in every planar graph...";
                            break;
                        case 11:
                            str = "there is a vertex with degree at most five?";
                            break;
                        case 12:
                            str = "That was an eye-opener, right?";
                            break;
                        case 13:
                            str = "Let's get serious, though. Do you know that...";
                            break;
                        case 14:
                            str = "it is very easy for a downloaded program to destroy your software?";
                            break;
                        case 15:
                            str = "You probably run on an Administrator account.";
                            break;
                        case 16:
                            str = "What makes you think I'm not deleting your C:\\Windows folder right now??!";
                            break;
                        case 17:
                            str = "The correct answer is that it is not possible to delete files in use...";
                            break;
                        case 18:
                            str = "... and that on Windows Vista and newer, the UAC prevents that.";
                            break;
                        case 19:
                            str = "But if you were on Windows XP, I could easily delete your Program Files and documents!";
                            break;
                        case 20:
                            str = "So yeah, upgrade to a newer operating system.";
                            break;
                        case 21:
                            str = "...";
                            break;
                        case 22:
                            Equatec.SendEvent(Equatec.EASTEREGG, "22");
                            str = "Anyway, I'll let you get back to your game.";
                            Session.BonusCodeAlreadyActivated = 1;
                            break;
                    }
                    // Shown for every later press; counter values above 22 are never reached
                    // because case 22 resets them.
                    Root.SendToast(str, null, 5f, GUIIcon.Error);
                    Session.BonusCodeAlreadyActivated++;
                }
                else
                {
                    Equatec.SendEvent(Equatec.EASTEREGG, "0");
                    Session.BonusCodeAlreadyActivated = 1;
                    Session.Rules.GainXP(1500);
                    Root.SendToast("You have gained 1500 bonus XP!", Color.DarkGreen, 5, GUIIcon.Information);
                }
            }
            else if (Root.WasKeyPressed(Keys.S, ModifierKey.Ctrl, ModifierKey.Shift, ModifierKey.Alt))
            {
                // Sets every tile to fully visible, clearing both black and foggy shroud.
                for (int x = 0; x < Session.MapWidth; x++)
                {
                    for (int y = 0; y < Session.MapHeight; y++)
                    {
                        Session.Map[x, y].ShroudLevel = ShroudLevel.Visible;
                    }
                }
                Root.SendToast("Cheat code activated: Reveal All");
            }
            else if (Root.WasKeyPressed(Keys.V, ModifierKey.Ctrl, ModifierKey.Alt, ModifierKey.Shift))
            {
                Session.RoyalTreasury += 50000;
                Root.SendToast("Cheat code activated: +50000 bits");
            }
            else if (Root.WasKeyPressed(Keys.F, ModifierKey.Ctrl, ModifierKey.Alt, ModifierKey.Shift))
            {
                // Applies both surges of 20 to every town, owned or not.
                foreach (Town town in Session.Towns)
                {
                    // population surge and friendship surge
                    Session.Rules.GeneratePopulation(town, 20);
                    Session.Rules.FriendshipSurge(town, 20);
                }
                Root.SendToast("Cheat code activated: Friendship surge +20, population surge +20");
            }
            else if (Root.WasKeyPressed(Keys.Q, ModifierKey.Ctrl, ModifierKey.Shift, ModifierKey.Alt))
            {
                try
                {
                    // Completes the first quest in the session list in story mode. The success
                    // toast appears whenever no exception occurs, even outside story mode.
                    if (Session.StoryMode && Session.Quests.Count > 0)
                    {
                        Session.CompleteQuest(Session.Quests.First());
                    }
                    Root.SendToast("Cheat code activated: Quest complete");
                }
                catch (Exception)
                {
                    Root.SendToast("No quest exists to be completed.", null, 5, GUIIcon.Error);
                }
            }
            else if (Root.WasKeyPressed(Keys.K, ModifierKey.Ctrl, ModifierKey.Shift, ModifierKey.Alt))
            {
                Session.BypassTutorial();
            }
            else if (Root.WasKeyPressed(Keys.Q) && Session.StoryMode)
            {
                gotoQuestsMenu();
            }
            else if (Root.WasKeyPressed(Keys.L) && !Session.FunctionsDisabled[Function.LoreButton])
            {
                gotoLore();
            }
            else if (Root.WasKeyPressed(Keys.K))
            {
                skipToNextLine();
            }
            else if (Root.WasKeyPressed(Keys.J))
            {
                gotoSpikesLog();
            }
            else if (Root.WasKeyPressed(Keys.T))
            {
                gotoTowns();
            }
            else if (Root.WasKeyPressed(Keys.F) && !Session.FunctionsDisabled[Function.FeatsButton])
            {
                gotoFeats();
            }
            else if (Root.WasKeyPressed(Keys.H) && !Session.FunctionsDisabled[Function.HighVirtuesButton])
            {
                gotoHighVirtues();
            }
            else if (Root.WasKeyPressed(Keys.F5))
            {
                // quicksave
                Session.RealTime = DateTime.Now;
                if (SaveLoad.SaveSession(Session, 2))
                {
                    Root.SendToast("Quicksave successful. Your session has been saved.", null, 5, GUIIcon.Information);
                }
                else
                {
                    Root.SendToast("Quicksave failure. We could not save the game.", null, 5, GUIIcon.Warning);
                }
            }
            else if (Root.WasKeyPressed(Keys.Enter, ModifierKey.Ctrl))
            {
                // Same tutorial restriction as the end-turn button.
                if (Session.FunctionsDisabled[Function.EndTurnButton])
                {
                    Root.SendToast("The tutorial forbids you from ending the turn at this point.", null, 5, GUIIcon.Warning);
                }
                else
                {
                    endTurn();
                }
            }
            else if (Root.WasKeyPressed(Keys.Tab, ModifierKey.Shift))
            {
                SelectNextIdle(false);
            }
            else if (Root.WasKeyPressed(Keys.Tab))
            {
                SelectNextIdle(true);
            }
            // Uses the held button state rather than a click, so dragging across the minimap keeps
            // recentering; it relies on the coordinates recorded by the previous Draw.
            if (Root.Mouse_NewState.LeftButton == ButtonState.Pressed && MinimapMouseOverCoordinates.X != -1)
            {
                Session.CurrentCenterScreen = new Vector2(MinimapMouseOverCoordinates.X, MinimapMouseOverCoordinates.Y);
            }

            // Called every frame with no previous line, so when nothing is showing the next queued
            // line appears at once and is always given the new-quest prefix.
            CheckForLinesInQueue(null);

            // A left click is dispatched in priority order: pending button action, intervention
            // event, idle icons, map tile, and finally the town queue slot when the click is off
            // the map.
            if (Root.WasMouseLeftClick)
            {
                Tile tileUnderMouse = GetTileUnderMouse();

                // A non-null ActionToTake means an interface button was pressed; the button fires
                // on release, so the map must not act on the same click.
                if (UI.ActionToTake != null)
                {
                    // do not. wait until the mouse button is released
                }
                else if (mouseOverInterventionEvent != null)
                {
                    mouseOverInterventionEvent.LeftClick(this, Session);
                }
                else if (mouseOverIdleBearer)
                {
                    SelectNextIdle(false);
                }
                else if (mouseOverIdleExplorer)
                {
                    SelectNextIdle(true);
                }
                else if (tileUnderMouse != null)
                {

                    // A click on a pony's tile selects the pony first. Cities and quest sites need
                    // non-black shroud to be selectable, so unexplored towns stay hidden.
                    if (tileUnderMouse.Occupant != null)
                    {
                        SelectActor(tileUnderMouse.Occupant);
                    }
                    else if (tileUnderMouse.Type == TileType.City && tileUnderMouse.ShroudLevel != ShroudLevel.Black)
                    {
                        // Selecting a town plays a bell sound.
                        SFX.PlaySFX(SoundEffect.Bell, PlaybackDelay.PlayImmediately);
                        SelectActor(tileUnderMouse.Town);
                    }
                    else if (tileUnderMouse.QuestTile != null && tileUnderMouse.ShroudLevel != ShroudLevel.Black)
                    {
                        SelectActor(tileUnderMouse.QuestTile);
                    }
                    else if (tileUnderMouse.ControllingTown != null && tileUnderMouse.ControllingTown.PlayerOwned && tileUnderMouse.ControllingTown == Session.SelectedActor)
                    {
                        // town already selected and tile is under its control and player-owned, plan cultivation
                        if (tileUnderMouse.CanBeCultivated)
                        {
                            // enqueue cultivation of this tile
                            if (!Session.FunctionsDisabled[Function.EnqueueCultivation])
                            {
                                // Only reached when the selected town controls the tile and is
                                // player owned, matching the lime highlight in DrawMap.
                                tileUnderMouse.ControllingTown.Enqueue(SlotType.Cultivation, tileUnderMouse);
                            }
                            else
                            {
                                Root.SendToast("The tutorial forbids you from cultivating tiles at this point.", null, 5, GUIIcon.Warning);
                            }
                        }
                        else if (tileUnderMouse.ScheduledForCultivationUpToLevel > tileUnderMouse.CultivationLevel)
                        {
                            // remove this tile from queue
                            tileUnderMouse.ControllingTown.DequeueFirstCultivationOf(tileUnderMouse);
                        }

                    }
                    else if (tileUnderMouse.Walkable && Session.SelectedActor is Pony)
                    {
                        Pony toMove = Session.SelectedActor as Pony;
                        // Any walkable tile becomes a movement order for the selected pony; the
                        // movement loop below carries it out.
                        Session.OrderMovement(toMove, tileUnderMouse);
                    }
                    else
                    {
                        // Clicking anything else deselects.
                        DeselectActor();
                    }
                }
                else
                {

                    // An off-map click with a hovered queue slot removes that item, unless the
                    // tutorial disables removal.
                    if (Session.SelectedActor is Town && mouseOverEnqueuedItem != null) // clicked the queue, remove an item
                    {
                        if (!Session.FunctionsDisabled[Function.RemoveFromQueue])
                        {
                            (Session.SelectedActor as Town).Dequeue(mouseOverEnqueuedItem);
                        }
                        else
                        {
                            Root.SendToast("The tutorial forbids you from removing items from the queue at this point.", null, 5, GUIIcon.Warning);
                        }
                    }
                }

                // Quest completion is checked after every left click, which covers progress added
                // by the quest tile buttons.
                Session.Rules.Quests_VerifyCompletion();
            }
            if (Root.WasMouseRightClick)
            {
                // A right click goes to the hovered event if there is one, otherwise it deselects.
                if (mouseOverInterventionEvent != null)
                {
                    mouseOverInterventionEvent.RightClick(this, Session);
                }
                else
                {
                    DeselectActor();
                }

            }

            TutorialUpdate();

            // Each pony is either travelling one step or, when Fresh, picks its next step. A pony
            // that finishes a step this frame takes the next one on a later frame because of the
            // continue below.
            foreach (Pony pony in Session.Ponies)
            {
                pony.Update();
                if (pony.InTravel)
                {
                    float x = pony.DetailedPosition.X;
                    float y = pony.DetailedPosition.Y;
                    // Distance this frame in tiles: at speed 2 and 0.016 s it is 0.032. Diagonal
                    // directions add it to both axes.
                    float dist = pony.TravelSpeed * elapsedSeconds;
                    switch (pony.FacingDirection)
                    {
                        case Direction.Bottom:
                            y += dist;
                            break;
                        case Direction.BottomLeft:
                            y += dist;
                            x -= dist;
                            break;
                        case Direction.BottomRight:
                            x += dist;
                            y += dist;
                            break;
                        case Direction.Left:
                            x -= dist;
                            break;
                        case Direction.Right:
                            x += dist;
                            break;
                        case Direction.Top:
                            y -= dist;
                            break;
                        case Direction.TopLeft:
                            x -= dist;
                            y -= dist;
                            break;
                        case Direction.TopRight:
                            x += dist;
                            y -= dist;
                            break;
                    }
                    pony.DetailedPosition = new Vector2(x, y);
                    pony.DistanceToCover -= dist;
                    if (pony.DistanceToCover <= 0.0f)
                    {
                        // On arrival the pony snaps to the target tile's center, which discards
                        // any overshoot from the last frame, and becomes Fresh so it can take the
                        // next queued tile.
                        pony.DetailedPosition = new Vector2(pony.TravelTarget.Coordinates.X + 0.5f, pony.TravelTarget.Coordinates.Y + 0.5f);
                        pony.TravelTarget = null;
                        pony.Fresh = true; // can travel further
                        pony.InTravel = false;
                    }
                    continue;
                }
                // A Fresh pony takes the next tile off its queue. An occupied tile is dropped, and
                // the pony is ordered toward PathTarget again so a new path is computed. With no
                // target, the pony stops and stops being Fresh.
                if (pony.Fresh)
                {
                    // this pony is not in travel. do we have a queue to push?
                    Tile queued = null;
                    if (pony.TravelQueue != null && pony.TravelQueue.Count > 0)
                    {
                        queued = pony.TravelQueue[0];
                        pony.TravelQueue.RemoveAt(0);
                    }
                    if (queued != null)
                    {
                        if (queued.Occupant != null)
                        {
                            queued = null;
                        }
                    }
                    if (queued == null)
                    {
                        if (pony.PathTarget != null) // not currently in HOLD
                        {
                            Session.OrderMovement(pony, pony.PathTarget);
                        }
                        else
                        {
                            pony.TravelQueue = null;
                            pony.Fresh = false; // stop here
                        }
                    }
                    else
                    {
                        // The step costs the tile's difficulty in movement energy. Pathfinding for
                        // the selected pony is recomputed because occupancy has just changed.
                        int difficulty = queued.GetDifficulty();
                        if (pony.MovementEnergy >= difficulty)
                        {
                            Session.Rules.BeginMovementToAdjacent(pony, queued);
                            // if a pony is selected, recalculate pathfinding
                            if (Session.SelectedActor is Pony)
                            {
                                Pathfinding.RecalculatePathfinding(Session, Session.SelectedActor as Pony);
                            }

                            // Once the pony stands on its path target, the target is cleared so an
                            // empty queue ends travel instead of reissuing the order.
                            if (pony.PathTarget == pony.OccupiedTile)
                            {
                                pony.PathTarget = null;
                            }
                        } // else, we cannot begin travel , so put the destination back at the start and don't travel:
                        else
                        {
                            // Without enough energy, the tile goes back to the front of the queue
                            // and the pony stops being Fresh, so it no longer blocks ending the
                            // turn and can continue later.
                            pony.Fresh = false; // needs more movement energy, so this moves don't count
                            pony.TravelQueue.Insert(0, queued); // we don't have enough energy, we must stop here
                        }
                    }
                }
            }
            
            // SCROllING
            if ((Root.Mouse_NewState.X > -SCREEN_EDGE_WIDTH && Root.Mouse_NewState.X <= SCREEN_EDGE_WIDTH) || (Root.Keyboard_NewState.IsKeyDown(Keys.Left) || Root.Keyboard_NewState.IsKeyDown(Keys.A)))
            {
                Session.CurrentCenterScreen.X -= ScrollingSpeedPerSecond / Session.Zoom * elapsedSeconds;
                SmartCenterInProgress = false;
            }
            // The right and bottom edges use the full screen size, so these bands lie over the
            // right panel and the tooltip strip.
            if ((Root.Mouse_NewState.X < Root.ScreenWidth + SCREEN_EDGE_WIDTH && Root.Mouse_NewState.X >= Root.ScreenWidth - SCREEN_EDGE_WIDTH) || (Root.Keyboard_NewState.IsKeyDown(Keys.Right) || Root.Keyboard_NewState.IsKeyDown(Keys.D)))
            {
                Session.CurrentCenterScreen.X += ScrollingSpeedPerSecond / Session.Zoom * elapsedSeconds;
                SmartCenterInProgress = false;
            }
            if ((Root.Mouse_NewState.Y > -SCREEN_EDGE_WIDTH && Root.Mouse_NewState.Y <= SCREEN_EDGE_WIDTH) || (Root.Keyboard_NewState.IsKeyDown(Keys.Up) || Root.Keyboard_NewState.IsKeyDown(Keys.W)))
            {
                Session.CurrentCenterScreen.Y -= ScrollingSpeedPerSecond / Session.Zoom * elapsedSeconds;
                SmartCenterInProgress = false;
            }
            if ((Root.Mouse_NewState.Y < Root.ScreenHeight + SCREEN_EDGE_WIDTH && Root.Mouse_NewState.Y >= Root.ScreenHeight - SCREEN_EDGE_WIDTH) || (Root.Keyboard_NewState.IsKeyDown(Keys.Down) || Root.Keyboard_NewState.IsKeyDown(Keys.S)))
            {
                Session.CurrentCenterScreen.Y += ScrollingSpeedPerSecond / Session.Zoom * elapsedSeconds;
                SmartCenterInProgress = false;
            }
            // The wheel or P doubles the zoom while it is below 50, and the wheel or O halves it
            // while above 0.1. From 1, zooming in goes 2, 4, …, 32, 64 and zooming out goes 0.5,
            // 0.25, 0.125, 0.0625.
            if (Root.Mouse_NewState.ScrollWheelValue > Root.Mouse_OldState.ScrollWheelValue || Root.WasKeyPressed(Keys.P))
            {
                if (Session.Zoom < 50)
                {
                    Session.Zoom *= 2;
                }
            }
            if (Root.Mouse_NewState.ScrollWheelValue < Root.Mouse_OldState.ScrollWheelValue || Root.WasKeyPressed(Keys.O))
            {
                if (Session.Zoom > .1f)
                {
                    Session.Zoom /= 2;
                }
            }

            if (SmartCenterInProgress)
            {
                // Moves by speed times the smaller of the remaining time and the frame time, so
                // the total matches the distance exactly. A distance of (4,0) over 0.2 s gives
                // speed 20; two 0.1 s frames move 2 + 2 = 4.
                Session.CurrentCenterScreen += SmartZoomSpeed * Math.Min(SmartZoomTimeRemains, elapsedSeconds);
                SmartZoomTimeRemains -= elapsedSeconds;
                if (SmartZoomTimeRemains <= 0.0f)
                {
                    SmartCenterInProgress = false;
                }
            }
            // The UI updates after the map logic; base.Update runs last.
            UI.Update();
            base.Update(game, elapsedSeconds);
        }
        private void gotoFeats()
        {
            Root.PushPhase(new FeatPhase(Session));
        }

        private void gotoHighVirtues()
        {
            Root.PushPhase(new VirtuesPhase(Session));
        }
        
        /// <summary>
        /// Shows the next queued line when none is showing. A "[New Quest: …]" prefix is added when
        /// there is no previous line or its quest differs, and the quest's short description is
        /// appended when this is the last line for that quest. Sentence is changed in place. The
        /// line is added to the front of Spike's log (newest first) and reported to the rules.
        /// </summary>
        private void CheckForLinesInQueue(Line previousLine)
        {
            if (Session.CurrentLine == null && Session.Lines.Count > 0)
            {
                Session.CurrentLine = Session.Lines.Dequeue();
                if (previousLine == null || (previousLine.AssociatedQuest != Session.CurrentLine.AssociatedQuest))
                {
                    Session.CurrentLine.Sentence = "[New Quest: " + Session.CurrentLine.AssociatedQuest.Name + "] " + Session.CurrentLine.Sentence;
                }
                if (Session.Lines.Count == 0 || ((Session.Lines.Peek().AssociatedQuest != Session.CurrentLine.AssociatedQuest)))
                {
                    // finish
                    Session.CurrentLine.Sentence += " [" + Session.CurrentLine.AssociatedQuest.ShortDescription + "]";
                }
                Session.SpikesLog.AddFirst(Session.CurrentLine);
                Session.Rules.LineIsBeingShownToPlayer(Session.CurrentLine);
            }
        }

        /// <summary>
        /// Also clears the hovered queue item, since a different actor's bar no longer has that
        /// slot. Centering on coordinates +1 hits the middle of a town's 2x2 block: a town at
        /// (10,10) centres on (11,11).
        /// </summary>
        public void SelectActor(Actor actor)
        {
            mouseOverEnqueuedItem = null;
            Session.SelectedActor = actor;
            SmartCenterOn(new Vector2(actor.Coordinates.X + 1, actor.Coordinates.Y + 1));
            if (actor is Pony)
            {
                // Pathfinding is computed right away so DrawMap can preview paths on the next
                // frame.
                Pathfinding.RecalculatePathfinding(Session, actor as Pony);
            }
        }

        /// <summary>
        /// Speed is computed from the current center, so a new call during a glide restarts it with
        /// the full 0.2 s toward the new point.
        /// </summary>
        public void SmartCenterOn(Vector2 rulesVector)
        {
            SmartCenterInProgress = true;
            SmartZoomingTo = rulesVector;
            SmartZoomTimeRemains = SMARTZOOM_TAKES_X_SECONDS;
            SmartZoomSpeed = (rulesVector - Session.CurrentCenterScreen) / SMARTZOOM_TAKES_X_SECONDS;
        }

        private void DeselectActor()
        {
            Session.DeselectActor();
        }

        /// <summary>
        /// Month numbers 1-12 map to English names; anything else returns an error string instead
        /// of throwing.
        /// </summary>
        public static string MonthToText(int monthid)
        {
            switch (monthid)
            {
                case 1:
                    return "January";
                case 2:
                    return "February";
                case 3:
                    return "March";
                case 4:
                    return "April";
                case 5:
                    return "May";
                case 6:
                    return "June";
                case 7:
                    return "July";
                case 8:
                    return "August";
                case 9:
                    return "September";
                case 10:
                    return "October";
                case 11:
                    return "November";
                case 12:
                    return "December";
                default:
                    return "UNKNOWN MONTH ERROR";
            }
        }

        /// <summary>
        /// Formats an amount with thousands grouping using the Czech culture's group separator, so
        /// 1234567 shows as "1 234 567" whatever the user's locale.
        /// </summary>
        public static string AsCurrency(int currency)
        {
            // A format of only '#' placeholders prints nothing for zero, so zero is returned as
            // "0" directly.
            if (currency == 0)
            {
                // unnessecary, but
                return "0";
            }
            else
            {
                return currency.ToString("##,#", System.Globalization.CultureInfo.CreateSpecificCulture("cs-CZ"));
            }
        }
		
		// mouseover idle pony
		
        bool mouseOverIdleExplorer = false;
        /// <summary>
        /// Hover flags for the idle icons, set by Draw and read by the next left click in Update.
        /// </summary>
        bool mouseOverIdleBearer = false;
        /// <summary>
        /// Whether any idle explorer or idle bearer exists, rebuilt each Draw to decide whether to
        /// show the icons.
        /// </summary>
        bool IdleExplorer;
        bool IdleBearer;

        /// <summary>
        /// Shared game state; both Draw and Update read and change it, and button callbacks change
        /// it directly.
        /// </summary>
        public Session Session;
        /// <summary>
        /// Set by SmartCenterOn, cleared when the glide time runs out or the player scrolls
        /// manually.
        /// </summary>
        private bool SmartCenterInProgress;
        /// <summary>
        /// Destination of the current smooth re-center.
        /// </summary>
        private Vector2 SmartZoomingTo;
        /// <summary>
        /// Velocity of the glide in map units per second.
        /// </summary>
        private Vector2 SmartZoomSpeed;
        /// <summary>
        /// Seconds left in the glide; it can go negative on the final frame, which ends the glide.
        /// </summary>
        private float SmartZoomTimeRemains;
        /// <summary>
        /// Event row under the mouse, set by Draw and used by Update for left and right clicks.
        /// </summary>
        private IInterventionEvent mouseOverInterventionEvent;

        /// <summary>
        /// Draws the bottom panel for a pony: name and role header, a portrait and movement or
        /// merge buttons for bearers, an extract button for explorers on unclaimed element tiles,
        /// and help text for its role.
        /// </summary>
        private void DrawPonyBar(SpriteBatch sb, Pony pony)
        {
            Rectangle background = new Rectangle(0, Root.ScreenHeight - TOOLTIPBAR_HEIGHT - TOWNBAR_HEIGHT, Root.ScreenWidth - RightBarWidth, TOWNBAR_HEIGHT);
            Rectangle titlebg = new Rectangle(0, Root.ScreenHeight - TOOLTIPBAR_HEIGHT - TOWNBAR_HEIGHT + TOOLTIPBAR_HEIGHT, Root.ScreenWidth - RightBarWidth, 160);
            Rectangle topbg = new Rectangle(0, background.Y - TOOLTIPBAR_HEIGHT, background.Width, 40);
            Primitives.DrawAndFillRectangle(background, Data.BackgroundColor, Color.Black);
            Primitives.DrawAndFillRoundedRectangle(topbg, Data.LightBackgroundColor, Color.Black);

            SpriteFont fnt = Data.FontBold;

            // draw pony name
            Primitives.DrawSingleLineText(pony.Name.ToUpper(), new Vector2(topbg.X + 14, topbg.Y + 7), Color.Black, fnt);

            Vector2 textSize = Data.FontBold.MeasureString(pony.Name.ToUpper());

            // An explorer is labelled as such; a bearer shows its element amount and type. A
            // movement-expended note is added when its energy is 0.
            string str = (pony.Explorer ? "(explorer)" : "(element bearer of " + pony.ElementAmount + " " + pony.ElementWorn + ")") +
                        (pony.MovementEnergy == 0 ? " [movement expended]" : "");

            fnt = Data.FontNormal;
            Primitives.DrawSingleLineText(str, new Vector2(textSize.X + topbg.X + 27, topbg.Y + 7), Color.Black, fnt);

            fnt = Data.FontMidi;
            if (pony.IsElementBearer)
            {
                // The portrait is a square the height of the content area minus 4 px.
                pony.Draw(sb, new Rectangle(titlebg.X + 2, titlebg.Y + 2, titlebg.Height - 4, titlebg.Height - 4));

                // Merge sits at the right end; Cancel Movement goes 200 px to its left so both can
                // appear together.
                Rectangle merge = new Rectangle(titlebg.Right - 210, titlebg.Y + 5, 200, 40);

                if (pony.PathTarget != null)
                {
                    // Clearing the target and queue stops the pony at its next Fresh check in
                    // Update.
                    UI.DrawButton("Cancel Movement", new Rectangle(titlebg.Right - 410, titlebg.Y + 5, 200, 40), () =>
                    {
                        // can be done only when user chose a valid destination already
                        pony.PathTarget = null;
                        pony.TravelQueue = null;
                    }, "This will annul the path that this " + Version.i("pony", "minion") + " intends to take next turn.", ButtonStyle.Regular, true);
                }

                // landed adjacent to town - offer to merge into it
                if (pony.OccupiedTile.IsAdjacentToTown)
                {
                    if (pony.OccupiedTile.ControllingTown.PlayerOwned)
                    {
                        UI.DrawButton("Merge", merge, () =>
                        {
                            Session.MergePonyToTown(pony, pony.OccupiedTile.ControllingTown);
                        }, "Transfer all elements from this " + Version.i("pony", "minion") + " to " + pony.OccupiedTile.ControllingTown.Name, ButtonStyle.Regular, true);
                    }
                    else if (pony.OccupiedTile.ControllingTown.AcquisitionStillRequires(pony.ElementWorn))
                    {
                        UI.DrawButton("Merge", merge, () =>
                        {
                            pony.OccupiedTile.ControllingTown.AcquisitionMergePony(Session, pony);
                        }, "Merge elements with " + pony.OccupiedTile.ControllingTown.Name + " in order to fulfill acquisition requirements.", ButtonStyle.Regular, true);
                    }
                }
            }

            // Same spot as Merge. The two never appear together: merging needs a bearer and
            // extracting needs an explorer on an unclaimed element tile.
            Rectangle extract = new Rectangle(titlebg.Right - 210, titlebg.Y + 5, 200, 40);
            bool canExtract = false;
            if (pony.Explorer && pony.OccupiedTile.ControllingTown == null && pony.OccupiedTile.Type == TileType.Element)
            {
                canExtract = true;
                UI.DrawButton("Extract", extract, () =>
                {
                    // The rules turn the explorer into a bearer, and per the tooltip the element
                    // aura is removed for good.
                    Session.ExtractElementAura(pony);
                }, "Transform this " + Version.i("pony", "minion") + " to an Element Bearer by mining all (" + 50 + ") Elements from this tile.", ButtonStyle.Regular, canExtract);
            }

            // The help text starts with the movement hint and adds the explanation for the pony's
            // role.
            string helpText = "Left-click any tile to order this " + Version.i("pony", "minion") + " to begin moving there." + Environment.NewLine;

            if (pony.IsElementBearer)
            {
                helpText += "Element Bearer. (If adjacent to a town, you may merge this " + Version.i("pony", "minion") + " with it, transferring its Elements to the town. Cannot move through unexplored areas.)";
            }

            if (pony.Explorer)
            {
                helpText += "Explorer. (Can move into unexplored areas. Moves faster in explored ones. When standing on an Element Aura, you may have this " + Version.i("pony", "minion") + " extract it. This will transform " + Version.i("her", "it") + " into an Element Bearer and will remove the Element Aura permanently. This option will only be available for Element Auras that cannot ever be cultivated normally.";
            }

            fnt = Data.FontMidi;
            Primitives.DrawMultiLineText(helpText, new Rectangle(titlebg.X + 200, titlebg.Y + 50, titlebg.Width - 210, titlebg.Height - 55), Color.Black, fnt, Primitives.TextAlignment.CenterLeftY);
        }
    }
}

/*
 * Draws and runs the title screen: a backdrop with drifting clouds, character art and a logo
 * scaled to the screen, five menu buttons, and a tooltip strip along the bottom. Update advances
 * the cloud offset and handles Escape. Draw reads that offset to place two copies of the cloud
 * image side by side, so the scroll wraps without a gap. Starting a game builds a new Session,
 * stores it as the session in progress, and pushes the map phase and then the difficulty chooser
 * on top of this menu, so the chooser is seen first.
 */
using System;
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PrincessCivilization.Phases;

namespace PrincessCivilization
{
    class MainMenuPhase : GamePhase
    {
        /// <summary>
        /// Horizontal cloud shift in pixels, which Update keeps within [0, ScreenWidth).
        /// </summary>
        float cloudsOffset;

        public MainMenuPhase()
        {
        }

        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            UI.BeginDraw();

            Primitives.DrawImage(Data.MenuTwilightBackground, Root.Screen);

            // clouds drift slowly from left to right
            int offset = (int)cloudsOffset;
            // The left copy fills the gap the right copy leaves as it moves right. For example, at
            // offset 300 on a 1280-wide screen the copies span -980 to 300 and 300 to 1580.
            Primitives.DrawImage(Data.CloudsBackground, new Rectangle(offset - Root.ScreenWidth, 0, Root.ScreenWidth, Root.ScreenHeight), Color.FromNonPremultiplied(255, 255, 255, 120));
            Primitives.DrawImage(Data.CloudsBackground, new Rectangle(offset, 0, Root.ScreenWidth, Root.ScreenHeight), Color.FromNonPremultiplied(255, 255, 255, 120));

            // Fits the art's height into the screen minus 220 pixels without ever enlarging it,
            // then scales the width by the same ratio to keep the aspect.
            int twilightHeight = Math.Min(Data.AlicornTwilight.Height, Root.ScreenHeight - 220);
            int twilightWidth = Data.AlicornTwilight.Width * twilightHeight / Data.AlicornTwilight.Height;
            Primitives.DrawImage(Data.AlicornTwilight, new Rectangle(Root.ScreenWidth - twilightWidth - 40, Root.ScreenHeight - twilightHeight - 40, twilightWidth, twilightHeight));
            Primitives.DrawImage(Data.Discord, new Rectangle(10, Root.ScreenHeight - 20 - 138, 128, 128), Color.FromNonPremultiplied(255, 255, 255, 90));

            // Same aspect-keeping fit for the logo, this time by width. logoHeight then places the
            // button bar just below the logo.
            int logoWidth = Math.Min(Data.Logo.Width, Root.ScreenWidth - 40);
            int logoHeight = Data.Logo.Height * logoWidth / Data.Logo.Width;
            Primitives.DrawImage(Data.Logo, new Rectangle(Root.ScreenWidth / 2 - logoWidth / 2, 10, logoWidth, logoHeight));

            // The bar height holds five buttons at a 64-pixel step, plus 20 pixels of padding.
            Rectangle bar = new Rectangle(Root.ScreenWidth / 2 - 200, logoHeight + 20, 400, 5 * 64 + 20);
            Primitives.DrawImage(Data.BarBackground, bar);
            Primitives.DrawRectangle(bar, Color.Black, 2);

            int x = bar.X + 23;
            int y = bar.Y + 12;
            UI.DrawButton("New Story Game", new Rectangle(x, y, 354, 60), () => startNewGame(true),
                "Begin Twilight's story: the tutorial, quests, letters and chapters.", ButtonStyle.Regular, true);
            y += 64;
            UI.DrawButton("New Free Game", new Rectangle(x, y, 354, 60), () => startNewGame(false),
                "Rule the kingdom freely, without the story and its quests.", ButtonStyle.Regular, true);
            y += 64;
            UI.DrawButton("Load Game", new Rectangle(x, y, 354, 60), () => Root.PushPhase(new SaveLoadPhase(true)),
                "Continue one of your saved games.", ButtonStyle.Regular, true);
            y += 64;
            UI.DrawButton("Cinematics", new Rectangle(x, y, 354, 60), () => Root.PushPhase(new CinematicsChoosePhase()),
                "Watch the cinematics of the chapters you have seen.", ButtonStyle.Regular, true);
            y += 64;
            UI.DrawButton("[Esc] Exit", new Rectangle(x, y, 354, 60), () => game.Exit(),
                "Quits the game.", ButtonStyle.Regular, true);

            Rectangle tooltipRectangle = new Rectangle(0, Root.ScreenHeight - 20, Root.ScreenWidth, 20);
            Primitives.FillRectangle(tooltipRectangle, Data.BackgroundColor);
            Primitives.DrawSingleLineText(UI.CurrentTooltip, new Vector2(tooltipRectangle.X + 6, tooltipRectangle.Y + 2), Color.Black, Data.FontSmall, 1);

            base.Draw(sb, game, elapsedSeconds);
        }

        /// <summary>
        /// storyMode picks between the story game and the free game, and the version flag is passed
        /// along to session generation.
        /// </summary>
        void startNewGame(bool storyMode)
        {
            Session session = new Session();
            session.GenerateNewSession(storyMode, Version.IsPony);
            ImprovedGame.SessionInProgress = session;
            // the menu stays below the map, so that "Return to Main Menu" comes back here
            Root.PushPhase(new MainPhase(session));
            // Pushed last so it sits above the map phase and is shown first.
            Root.PushPhase(new ChooseDifficultyPhase(session, true));
        }

        public override void Update(Game game, float elapsedSeconds)
        {
            // Moves the clouds 15 pixels per second; the modulo wraps the offset back into one
            // screen width.
            cloudsOffset = (cloudsOffset + elapsedSeconds * 15) % Root.ScreenWidth;

            if (Root.WasKeyPressed(Keys.Escape))
            {
                game.Exit();
            }

            UI.Update();
            base.Update(game, elapsedSeconds);
        }
    }
}

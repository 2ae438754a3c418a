/*
 * Draws a centred popup listing the game's cinematics, one button per video. Each button pushes a
 * CinematicPhase for its CinematicID, passing the game's content manager. A Return button starts
 * the popup's fade. Every element is drawn with the phase's AlphaInt, so the whole panel fades in
 * and out together.
 */
using Auxiliary;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace PrincessCivilization.Phases
{
    class CinematicsChoosePhase:PrincessPopupGamePhase
    {
        public override void Draw(SpriteBatch spriteBatch, Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
            base.Draw(spriteBatch, game, elapsedSeconds);
            // A 700-pixel square centred on screen. All buttons below are positioned relative to
            // it, so moving or resizing it moves them too.
            Rectangle bubble = new Rectangle(Root.ScreenWidth / 2 - 350, Root.ScreenHeight / 2 - 350, 700, 700);
            Primitives.DrawAndFillRoundedRectangle(bubble, Data.Alpha(Data.BackgroundColor, AlphaInt), Color.FromNonPremultiplied(0, 0, 0, AlphaInt));


            Primitives.DrawMultiLineText("CINEMATICS", new Rectangle(bubble.X, bubble.Y, bubble.Width, 40), AlphaBlack,
                Data.FontBold, Primitives.TextAlignment.Center);

            // Buttons stack 40 pixels apart, starting 70 pixels below the panel top. A new entry
            // would go at offset 70 + 200, which still ends well above the Return button at 60
            // pixels from the bottom.
            UI.DrawButton("Chapter 1: Behold, Princess Twilight Sparkle", new Rectangle(bubble.X + 10, bubble.Y + 70, bubble.Width - 20, 40),
                delegate { Root.PushPhase(new CinematicPhase(CinematicID.Prologue, game.Content));  }, "Watch this video", ButtonStyle.Regular, false, false, false, AlphaInt);

            UI.DrawButton("Chapter 2: Night of the Falling Stars", new Rectangle(bubble.X + 10, bubble.Y + 70 + 40, bubble.Width - 20, 40),
                delegate { Root.PushPhase(new CinematicPhase(CinematicID.Chapter2Intro, game.Content)); }, "Watch this video (spoiler warning!)", ButtonStyle.Regular, false, false, false, AlphaInt);

            UI.DrawButton("Chapter 3: True Friends", new Rectangle(bubble.X + 10, bubble.Y + 70 + 80, bubble.Width - 20, 40),
                delegate { Root.PushPhase(new CinematicPhase(CinematicID.Chapter3Intro, game.Content)); }, "Watch this video (spoiler warning!)", ButtonStyle.Regular, false, false, false, AlphaInt);

            UI.DrawButton("Ending: Friendship is Magic", new Rectangle(bubble.X + 10, bubble.Y + 70 + 120, bubble.Width - 20, 40),
                delegate { Root.PushPhase(new CinematicPhase(CinematicID.Ending, game.Content)); }, "Watch this video (spoiler warning!)", ButtonStyle.Regular, false, false, false, AlphaInt);
            UI.DrawButton("Bonus: \"And Chaos Will Come\"", new Rectangle(bubble.X + 10, bubble.Y + 70 + 160, bubble.Width - 20, 40),
                delegate { Root.PushPhase(new CinematicPhase(CinematicID.AndChaosWillCome, game.Content)); }, "Watch this video", ButtonStyle.Regular, false, false, false, AlphaInt);

            // Uses the same fade as Escape, so leaving either way closes the popup the same way.
            UI.DrawButton("Return", new Rectangle(bubble.Right - 220, bubble.Bottom - 60, 200, 40),
                () => { BeginFade(); },
                "[Esc] Resume", ButtonStyle.Regular, false, false, false, AlphaInt);
            // Drawn last so the tooltip appears on top of the buttons.
            DrawTooltip();
        }
    }
}

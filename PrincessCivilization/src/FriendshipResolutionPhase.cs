/*
 * Shows the outcome of advice given on a friendship problem. The caption and verdict come from the
 * option's Correct flag, followed by one row per nonzero high-virtue change with its explanation.
 * This class only displays these values and changes no element or virtue. OK, Escape or Space fade
 * the popup out.
 */
using System;
using PrincessCivilization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Auxiliary;

namespace PrincessCivilization
{
    class FriendshipResolutionPhase : PrincessPopupGamePhase
    {
        private FriendshipProblem Problem;

        private FriendshipOption Option;

        /// <summary>
        /// Alpha starts at 1, so the popup appears fully visible instead of fading in.
        /// </summary>
        public FriendshipResolutionPhase(FriendshipProblem problem, FriendshipOption selectedOption)
        {
            Problem = problem;
            Option = selectedOption;

            Alpha = 1;
        }

        public override void Initialize(Microsoft.Xna.Framework.Game game)
        {
            base.Initialize(game);
            // Set again after base initialization as well, which keeps the popup opaque from its
            // first frame.
            Alpha = 1;
        }

        public override void Draw(SpriteBatch sb, Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
 	        base.Draw(sb, game, elapsedSeconds);

            var correct = Option.Correct;
            string caption = correct ? "Friendship Problem Resolved" : "Incorrect Advice Given";
            string explanation = correct ? "You have given correct advice." : "You have given wrong advice.";

            var window = new Rectangle(Root.ScreenWidth / 2 - 350, Root.ScreenHeight / 2 - 350, 700, 700);
            Primitives.DrawAndFillRoundedRectangle(window, Data.Alpha(Data.BackgroundColor, AlphaInt), Microsoft.Xna.Framework.Color.FromNonPremultiplied(0, 0, 0, AlphaInt), 2);

            Primitives.DrawMultiLineText(caption, new Rectangle(window.X, window.Y, window.Width, 40), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);

            Primitives.DrawMultiLineText(explanation, new Rectangle(window.X + 10, window.Y + 400, window.Width - 20, 200), AlphaBlack, Data.FontNormal, Primitives.TextAlignment.Center);

            // The surge lines appear only for correct advice and are display text only.
            if (correct)
            {
                Primitives.DrawSingleLineText(Problem.Town.Name + " Friendship Surge +5", new Vector2(window.X + 10, window.Y + 110), AlphaBlack, Data.FontNormal);
                Primitives.DrawSingleLineText("This town gets +5 of all elements.", new Vector2(window.X + 10, window.Y + 135), AlphaBlack, Data.FontMidi);
            }

            var pos = window.Y + 160;

            // Zero changes are skipped so they leave no gap. Each shown change takes 50 pixels,
            // starting 160 pixels into the window: its name line, with the explanation 25 pixels
            // below. The explanation is looked up by the same key, so every nonzero change needs
            // an entry in HighVirtueExplanations.
            foreach (var kvp in Option.HighVirtueChanges)
            {
                if (kvp.Value != 0)
                {
                    Primitives.DrawSingleLineText(Version.HighVirtueName(kvp.Key) + ": " + Version.WithPlus(kvp.Value), new Vector2(window.X + 10, pos), AlphaBlack, Data.FontNormal);
                    Primitives.DrawSingleLineText(Option.HighVirtueExplanations[kvp.Key], new Vector2(window.X + 10, pos + 25), AlphaBlack, Data.FontMidi);
                    pos += 50;
                }
            }

            UI.DrawButton("OK", new Rectangle(window.Left + 10, window.Bottom - 60, UI.SMALL_WIDTH, 40), BeginFade, "Close this window.", ButtonStyle.Regular, false, false, false, AlphaInt);

            DrawTooltip();
        }

        public override void Update(Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
            if (Root.WasKeyPressed(Keys.Escape) || Root.WasKeyPressed(Keys.Space))
            {
                BeginFade();
            }
 	        base.Update(game, elapsedSeconds);
        }
    }
}

/*
 * Shows a popup where the player types feedback into a multi-line textbox and sends it through
 * Equatec.SendFeedback. Each Update copies the typed text into a static draft. Closing the popup
 * without sending therefore keeps the draft, and the next popup's textbox starts with it. Sending
 * clears the draft, marks the phase as sent, shows a toast and fades the popup out. The submit
 * button stays disabled while the draft is empty.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Auxiliary;
using Cother;

namespace PrincessCivilization
{
    class FeedbackPhase : PrincessPopupGamePhase
    {
        Textbox FeedbackBox;
        /// <summary>
        /// Static so the draft outlives the popup; the constructor seeds each new textbox with it.
        /// </summary>
        static string FeedbackText = "";
        /// <summary>
        /// Set once the feedback is sent; from then on Update stops reading the box.
        /// </summary>
        bool Sent;
        /// <summary>
        /// Computed from the screen size at the moment the popup is built: 700 by 700, centered.
        /// </summary>
        Rectangle rectInGameMenu = new Rectangle(Root.ScreenWidth / 2 - 350, Root.ScreenHeight / 2 - 350, 700, 700);

        public FeedbackPhase()
        {
            // The text area spans the panel width less 10 pixels on each side, is 400 pixels tall
            // and starts below the intro text.
            FeedbackBox = new Textbox(FeedbackText, new Rectangle(rectInGameMenu.X + 10, rectInGameMenu.Y + 140, rectInGameMenu.Width - 20, 400), true);
        }

        public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
        {
            base.Draw(sb, game, elapsedSeconds);

            Primitives.DrawAndFillRoundedRectangle(rectInGameMenu, Data.Alpha(Data.BackgroundColor, this.AlphaInt), Color.FromNonPremultiplied(0, 0, 0, this.AlphaInt), 2);
            Primitives.DrawMultiLineText("SUBMIT FEEDBACK", new Rectangle(rectInGameMenu.X, rectInGameMenu.Y, rectInGameMenu.Width, 40), this.AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);
            Primitives.DrawMultiLineText("Anything you write will be sent privately to the developers. We welcome all feedback, be it " +
                "praise or a list of things you liked or didn't. Especially valuable would be input on what part of the game " +
                "you liked the most, or even specific Friendship Problems or Quests.\n\nIf you wish to receive a reply, please include your e-mail address in the message.", 
                new Rectangle(rectInGameMenu.X + 10, rectInGameMenu.Y + 50, rectInGameMenu.Width - 20, 80), this.AlphaBlack, Data.FontMidi, Primitives.TextAlignment.CenterJustified);

            FeedbackBox.Draw();

            DrawTooltip();

            // The caption and the disabled state both come from the static draft rather than the
            // box, so they follow whatever text Update last copied.
            UI.DrawButton((FeedbackText == "" ? "Submit Feedback (nothing written yet)" : "Submit Feedback (thank you)"), new Rectangle(rectInGameMenu.X + 10, rectInGameMenu.Bottom - 120, rectInGameMenu.Width - 20, 50), delegate()
            {
                submitTheFeedback();
            }, "Send this feedback to the developers (thank you)", ButtonStyle.Regular, true, FeedbackText == "", alpha: this.AlphaInt);

            UI.DrawButton("Return", new Rectangle(rectInGameMenu.Right - 220, rectInGameMenu.Bottom - 60, 200, 40), delegate()
            {
                BeginFade();
            }, "Do not submit feedback.", alpha: this.AlphaInt);
        }

        private void submitTheFeedback()
        {
            Equatec.SendFeedback(FeedbackBox.Text);
            // Clearing the draft means the next feedback popup opens empty.
            FeedbackText = "";
            FeedbackBox.Text = "[sent]";
            Sent = true;

            Root.SendToast("Feedback sent.", icon: Auxiliary.GUIIcon.Success);
            BeginFade();
        }

        public override void Update(Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
            if (!Sent) // while it fades out, the box says "[sent]": not a draft to keep
            {
                FeedbackBox.Update();
                FeedbackText = FeedbackBox.Text;
            }

            base.Update(game, elapsedSeconds);
        }

    }
}

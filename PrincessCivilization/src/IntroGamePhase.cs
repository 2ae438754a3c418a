/*
 * Shows an intro splash (a centered image on the background color, with a prompt near the bottom)
 * until any key or mouse click, or until four seconds pass. Either way it swaps itself for the
 * main menu phase through the phase stack.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace PrincessCivilization
{
    internal class IntroGamePhase : Auxiliary.GamePhase
    {
        public DateTime AutoEndWhen;
        public override void Draw(SpriteBatch sb, Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
            Auxiliary.Primitives.FillRectangle(Auxiliary.Root.Screen, Data.BackgroundColor);
            // Offsets of half the image size center it; an 800x600 screen gives top-left (172,
            // 180).
            sb.Draw(Data.MLGD, new Rectangle(Auxiliary.Root.ScreenWidth / 2 - 228, Auxiliary.Root.ScreenHeight / 2 - 120, 456, 240), Color.White);
            Auxiliary.Primitives.DrawMultiLineText("Press any key to proceed to the main menu.", new Rectangle(0, Auxiliary.Root.ScreenHeight - 100, Auxiliary.Root.ScreenWidth, 100), Color.Black, null, Auxiliary.Primitives.TextAlignment.Center);
        }
        public override void Initialize(Microsoft.Xna.Framework.Game game)
        {
            // The four-second deadline starts counting at Initialize, not when the phase object is
            // constructed.
            this.AutoEndWhen = DateTime.Now.AddSeconds(4.0f);
            base.Initialize(game);
        }
        public override void Update(Microsoft.Xna.Framework.Game game, float elapsedSeconds)
        {
            // Input and timeout lead to the same pop-then-push switch.
            if (Auxiliary.Root.Keyboard_NewState.GetPressedKeys().Count() > 0 || Auxiliary.Root.WasMouseLeftClick || Auxiliary.Root.WasMouseRightClick)
            {
                Auxiliary.Root.PopFromPhase();
                Auxiliary.Root.PushPhase(new MainMenuPhase());
            }
            else if (this.AutoEndWhen < DateTime.Now)
            {
                Auxiliary.Root.PopFromPhase();
                Auxiliary.Root.PushPhase(new MainMenuPhase());
            }
            base.Update(game, elapsedSeconds);
        }
    }
}

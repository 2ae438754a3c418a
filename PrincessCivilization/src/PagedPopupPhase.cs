using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace PrincessCivilization
{
    /// <summary>
    /// A popup whose list is shown from FirstShown on, paged with Up and Down, the mouse wheel and Page Up/Down.
    /// </summary>
    abstract class PagedPopupPhase : PrincessPopupGamePhase
    {
        /// <summary>
        /// FirstShown is the index of the first row shown and never drops below 0. MoreBelow is
        /// read here to decide whether scrolling down is allowed.
        /// </summary>
        protected int FirstShown;
        protected bool MoreBelow;
        Keys CloseKey;

        protected PagedPopupPhase(Keys closeKey)
        {
            CloseKey = closeKey;
        }

        /// <summary>Up and Down from x at the bottom of the area, Return at its bottom right, then the tooltip.</summary>
        protected void DrawPagingAndReturn(Rectangle area, int x)
        {
            // The flags passed to Up and Down mirror the guards in Update, so both buttons and
            // keys stop at the same limits.
            UI.DrawButton("Up", new Rectangle(x, area.Bottom - 60, 118, 35), () => FirstShown--,
                "[Mouse wheel, Page Up] Scroll up.", ButtonStyle.Regular, true, FirstShown == 0, false, AlphaInt);
            UI.DrawButton("Down", new Rectangle(x + 123, area.Bottom - 60, 118, 35), () => FirstShown++,
                "[Mouse wheel, Page Down] Scroll down.", ButtonStyle.Regular, true, !MoreBelow, false, AlphaInt);
            UI.DrawButton("Return", new Rectangle(area.Right - 220, area.Bottom - 60, 200, 40), () => BeginFade(),
                "[Esc] Resume", ButtonStyle.Regular, false, false, false, AlphaInt);

            DrawTooltip();
        }

        public override void Update(Game game, float elapsedSeconds)
        {
            // Escape always closes, as does the key chosen by the subclass.
            if (Root.WasKeyPressed(Keys.Escape) || Root.WasKeyPressed(CloseKey))
            {
                BeginFade();
            }
            // At most one row per frame, however far the wheel moved.
            if ((Root.Mouse_NewState.ScrollWheelValue > Root.Mouse_OldState.ScrollWheelValue || Root.WasKeyPressed(Keys.PageUp)) && FirstShown > 0)
            {
                FirstShown--;
            }
            if ((Root.Mouse_NewState.ScrollWheelValue < Root.Mouse_OldState.ScrollWheelValue || Root.WasKeyPressed(Keys.PageDown)) && MoreBelow)
            {
                FirstShown++;
            }

            base.Update(game, elapsedSeconds);
        }
    }
}

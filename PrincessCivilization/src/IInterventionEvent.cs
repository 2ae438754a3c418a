/*
 * Contract for an interactive event: it provides captions, a color, a tooltip, and left- and
 * right-click handlers.
 */
using Microsoft.Xna.Framework;

namespace PrincessCivilization
{
    public interface IInterventionEvent
    {
        string GetCaption();
        string GetUpperCaption();
        Color GetColor(bool pony);
        string GetTooltip();
        void RightClick(MainPhase mainPhase, Session session);
        void LeftClick(MainPhase mainPhase, Session session);
    }
}

/*
 * A serializable notice tied to a town. A left-click selects the town, and a later left-click,
 * once the screen is centered on it, dismisses the notice; a right-click dismisses it at once.
 */
using System;
using PrincessCivilization;
using Cother;
using Microsoft.Xna.Framework;

namespace PrincessCivilization
{
    [Serializable]
    class TownNoticeEvent : IInterventionEvent
    {
        public string Caption;

        public Town Town;

        public TownNoticeEvent(Town town, string caption)
        {
            Town = town;
            Caption = caption;
        }

        public string GetCaption()
        {
            return Caption;
        }

        public string GetUpperCaption()
        {
            return "Town Notice: " + Town.Name;
        }

        public Color GetColor(bool pony)
        {
            return Data.LightBackgroundColor;
        }

        public string GetTooltip()
        {
            return "Left-click to select this town and move to it. Right-click to dismiss.";
        }

        public void RightClick(MainPhase mainPhase, Session session)
        {
            session.DismissEvent(this);
        }

        public void LeftClick(MainPhase mainPhase, Session session)
        {
            // The view counts as centered when the screen center is approximately at the town's
            // coordinates plus one on each axis. Otherwise the town is selected and the notice
            // stays.
            if (session.CurrentCenterScreen.X.ApproximatelyEqual(Town.Coordinates.X + 1) && session.CurrentCenterScreen.Y.ApproximatelyEqual(Town.Coordinates.Y + 1))
            {
                session.DismissEvent(this);
            }
            else
            {
                mainPhase.SelectActor(Town);
            }
        }
    }
}

/*
 * Timed event asking the player to choose a host town for a festival. A left click opens
 * FestivalSchedulingPhase for that festival. A right click only shows a toast, so the event cannot
 * be dismissed.
 */
using System;
using Auxiliary;
using Microsoft.Xna.Framework;
namespace PrincessCivilization
{
    [Serializable]
    class SchedulingEvent : TimedEvent
    {
        Festival Festival; 

        public SchedulingEvent(Session session, Festival festival)
            : base(festival.GetNearestDate(session.CurrentTurnNumber) - session.CurrentTurnNumber + 1)
        {
            this.Festival = festival;
        }

        public override string GetCaption()
        {
            return this.Festival.Name;
        }

        public override string GetUpperCaption()
        {
            return "Event Scheduling";
        }

        public override Microsoft.Xna.Framework.Color GetColor(bool pony)
        {
            // Red marks an undelayable event, and all others are green-yellow.
            if (this.Undelayable) return Color.Red;
            return Color.GreenYellow;
        }

        public override string GetTooltip()
        {
            return "Left-click to choose a town to host this festival.";
        }

        public override void RightClick(MainPhase mainPhase, Session session)
        {
            Root.SendToast("This festival cannot be dismissed.", icon: GUIIcon.Questionmark);
        }

        public override void LeftClick(MainPhase mainPhase, Session session)
        {
            Root.PushPhase(new FestivalSchedulingPhase(session, this.Festival, this));
        }
    }
}

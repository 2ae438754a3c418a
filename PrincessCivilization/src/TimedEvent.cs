/*
 * Abstract base for intervention events with a turn countdown. Subclasses supply captions, colour,
 * tooltip and click handling. Undelayable is true only when exactly one turn remains until
 * expiration.
 */
namespace PrincessCivilization
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using System;
	[Serializable]
	abstract class TimedEvent : IInterventionEvent
	{
		public int TurnsUntilExpiration;
		public abstract string GetCaption ();
		public abstract string GetUpperCaption();
		public abstract Color GetColor (bool pony);
		public abstract string GetTooltip ();
		public abstract void RightClick (MainPhase mainPhase, Session session);
		public abstract void LeftClick (MainPhase mainPhase, Session session);

		protected TimedEvent (int turnsUntilExpire)
		{
			TurnsUntilExpiration = turnsUntilExpire;
		}

		public bool Undelayable { get { return TurnsUntilExpiration == 1; }}
	}
}

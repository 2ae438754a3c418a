/*
 * Presents a Letter as an intervention event: its caption is the letter's headline, left-click
 * opens the letter in a reading phase, and right-click dismisses the event from the session.
 */
using System ;
using Microsoft.Xna.Framework ;

namespace PrincessCivilization
{
	[Serializable]
	class LetterEvent : IInterventionEvent
	{
		public string Supercaption ;
		public Letter Letter ;
		public LetterEvent( string supercaption, Letter letter )
		{
			Supercaption = supercaption ;
			Letter = letter ;
		}
		public string GetUpperCaption ()
		{
			return Supercaption ;
		}
		/// <summary>
		/// Ignores its argument and uses the same background color for every letter.
		/// </summary>
		public Microsoft.Xna.Framework.Color GetColor( bool pony )
		{
			return Data.LightBackgroundColor ;
		}
		public string GetTooltip ()
		{
			return "Left-click to read this letter. Right-click to dismiss. You will be able to read it later in Spike's log." ;
		}
		public void RightClick( MainPhase mainPhase, Session session )
		{
			session.DismissEvent( this ) ;
		}
		public void LeftClick (MainPhase mainPhase, Session session)
		{
			// Passes itself along, so the reading phase can refer back to this event.
			Auxiliary.Root.PushPhase( new LetterReadPhase( session, Letter, this ) ) ;
		}
		public string GetCaption ()
		{
			return Letter.Headline ;
		}
	}
}

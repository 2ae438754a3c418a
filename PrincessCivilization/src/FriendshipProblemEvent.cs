/*
 * Wraps a friendship problem as a timed event that starts ten turns from expiry. It shows the
 * problem and its town as captions and opens the resolution popup on left click, while right click
 * only shows a toast and does not dismiss it.
 */
namespace PrincessCivilization
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Auxiliary;
	using System;
	
	[Serializable]
	internal class FriendshipProblemEvent : TimedEvent
	{
		FriendshipProblem Problem;
		public FriendshipProblemEvent(FriendshipProblem problem) : base(10)
		{
			this.Problem = problem;
		}

		public override string GetCaption()
		{
			return Problem.Name;
		}
		public override string GetUpperCaption()
		{
			return "Friendship Problem: " + Problem.Town.Name;
		}
		public override Color GetColor(bool pony)
		{
			// Turns red when a single turn remains (Undelayable) and is light green otherwise; the
			// pony flag is not used.
			if (Undelayable) { return Color.Red; }
			return Color.LightGreen;
		}
		public override string GetTooltip()
		{
			return "Left-click to bring up the Friendship Problem Resolution menu.";
		}
		public override void RightClick(MainPhase mainPhase, Session session)
		{
			// can't do it
			Root.SendToast("This problem cannot be dismissed.", null, 5, GUIIcon.Red);
		}
		public override void LeftClick(MainPhase mainPhase, Session session)
		{
			Root.PushPhase(new FriendshipProblemResolutionPhase(session, this, Problem));
		}
	}
}

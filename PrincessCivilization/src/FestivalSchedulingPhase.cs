/*
 * Shows a popup where the player picks which of their towns hosts a festival, then applies that
 * choice. Draw rebuilds the list of eligible towns every frame and records which town the cursor
 * is over. A click copies that town into selectedTown, and the confirm button appears only after
 * that. Confirming passes the festival to the session's rules and dismisses the event, while
 * Return or Escape only fades the popup out.
 */
using System;
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrincessCivilization
{
	class FestivalSchedulingPhase : PrincessPopupGamePhase
	{
		public Festival Festival;
		public SchedulingEvent Event;
		public Session Session;
		Town selectedTown;
		Town mouseOverTown;

		public FestivalSchedulingPhase(Session session, Festival festival, SchedulingEvent schedulingEvent)
		{
			Festival = festival;
			Session = session;
			Event = schedulingEvent;
		}

		public override void Draw(SpriteBatch sb, Microsoft.Xna.Framework.Game game, float elapsedSeconds)
		{
			base.Draw(sb, game, elapsedSeconds);

			Rectangle rectPhase = new Rectangle(Root.ScreenWidth / 2 - 350, Root.ScreenHeight / 2 - 350, 700, 700);

			Primitives.DrawAndFillRoundedRectangle(rectPhase, Data.Alpha(Data.BackgroundColor, AlphaInt), Color.FromNonPremultiplied(0, 0, 0, AlphaInt), 2);
			Primitives.DrawMultiLineText(Festival.Name.ToUpper() + Environment.NewLine + "Event Scheduling", new Rectangle(rectPhase.X, rectPhase.Y, rectPhase.Width, 50), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);
			Primitives.DrawMultiLineText(Festival.Description + Environment.NewLine + Environment.NewLine + Festival.RewardsToString(), new Rectangle(rectPhase.X + 10, rectPhase.Y + 60, rectPhase.Width - 20, rectPhase.Height - 150), AlphaBlack, Data.FontNormal, Primitives.TextAlignment.Left);

			// Cleared every frame, so a click can select only a town whose button is under the
			// cursor in this frame.
			mouseOverTown = null;

			int y = rectPhase.Y + 360;

			bool anyTownListed = false;
			// Each button is 300 wide on a 310 step, which puts two on a row: x goes 10, then 320,
			// and then 630 is over 600, so x wraps to 10 and the row moves 35 lower.
			int x = 10;
			foreach (Town town in Session.Towns) {
				if(town.PlayerOwned && Festival.CanBeHostedIn(town))
				{
					Rectangle buttonRectangle = new Rectangle(rectPhase.X + x, y, 300, 30);
					if(Root.IsMouseOver(buttonRectangle)) { mouseOverTown = town; }
					anyTownListed = true;
					// The handler does not capture town. It reads mouseOverTown, which is set just
					// above from the cursor. The button is checked when its ID matches
					// selectedTown.
					UI.DrawButton("" + town.Name + " (" + town.PopulationLevel + "/" + town.FriendshipLevel + ")", buttonRectangle, () => selectThisTown(), "Choose " + town.Name + " as the host town for this festival.", ButtonStyle.CheckButton, false, false, selectedTown != null ? selectedTown.ID == town.ID : false, AlphaInt);
					x += 310;
					if(x > 600)
					{
						x = 10;
						y += 35;
					}
				}
			}

			if(!anyTownListed)
			{
				Primitives.DrawSingleLineText("No town fulfills the host town requirements.", new Vector2(rectPhase.X + 20, rectPhase.Y + 215), AlphaBlack, Data.FontNormal);
			}

			if(selectedTown != null)
			{
				UI.DrawButton("Confirm host town", new Rectangle(rectPhase.X + 10, rectPhase.Bottom - 130, rectPhase.Width - 20, 60), confirmFestival, "Confirm that this town will host the festival this year.", ButtonStyle.Regular, true, false, false, AlphaInt);
			}

			UI.DrawButton("Return", new Rectangle(rectPhase.Right - 220, rectPhase.Bottom - 60, 200, 40), () => 
				{
					BeginFade();
				}, "[Esc] Resume", ButtonStyle.Regular, false, false, false, AlphaInt);

			DrawTooltip();
		}

		void selectThisTown()
		{
			selectedTown = mouseOverTown;
		}

		/// <summary>
		/// Reached through the confirm button, which is drawn only while selectedTown is set. The
		/// host is assigned before FestivalHappens, and quest completion is checked last.
		/// </summary>
		void confirmFestival()
		{
			Festival.ScheduledToHappenWhere = selectedTown;
			Session.Rules.FestivalHappens (Festival);
			Session.DismissEvent(Event);
			Session.SetEndOfTurnWarningIfAppropriate();
			Session.Rules.Quests_VerifyCompletion();
			BeginFade();
		}

		/// <summary>
		/// Dismisses the event without setting a host or calling FestivalHappens.
		/// </summary>
		void cancelFestival()
		{
			Session.DismissEvent(Event);
			Session.SetEndOfTurnWarningIfAppropriate();
			BeginFade();
		}

		public override void Update(Microsoft.Xna.Framework.Game game, float elapsedSeconds)
		{
			if (Root.WasKeyPressed (Microsoft.Xna.Framework.Input.Keys.Escape))
			{
				BeginFade ();
			}

			base.Update(game, elapsedSeconds);
		}

	}
}

/*
 * Popup that presents a friendship problem's town, name and description and four advice options.
 * Draw recomputes the hovered option in overslot on every frame, and Update turns a left click on
 * it into confirmedSlot. That highlights the row in orange and reveals the Confirm button.
 * Confirming dismisses the event from the session, removes this popup and passes the chosen option
 * to the rules to resolve.
 */
namespace PrincessCivilization
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Auxiliary;
	internal class FriendshipProblemResolutionPhase : PrincessPopupGamePhase
	{
		FriendshipProblem Problem;
		FriendshipProblemEvent Event;
		Session Session;
		/// <summary>
		/// -1 means no option. overslot is reset in every Draw, while confirmedSlot keeps its value
		/// until another option is clicked.
		/// </summary>
		public int overslot = -1;
		public int confirmedSlot = -1;

		public FriendshipProblemResolutionPhase (Session session, FriendshipProblemEvent problemEvent, FriendshipProblem problem)
		{
			this.Session = session;
			this.Event = problemEvent;
			this.Problem = problem;
		}

		public override void Draw (SpriteBatch sb, Game game, float elapsedSeconds)
		{
			base.Draw(sb, game, elapsedSeconds);
			
			Rectangle background = new Rectangle(Root.ScreenWidth / 2 - 350, Root.ScreenHeight / 2 - 350, 700, 700);
			Primitives.DrawAndFillRoundedRectangle(background, Data.Alpha(Data.BackgroundColor, AlphaInt), Color.FromNonPremultiplied(0,0,0,AlphaInt), 2);
			Primitives.DrawMultiLineText(Problem.Town.Name, new Rectangle(background.X, background.Y, background.Width, 40), AlphaBlack, Data.FontNormal, Primitives.TextAlignment.Center);
			Primitives.DrawMultiLineText(Problem.Name, new Rectangle(background.X, background.Y + 40, background.Width, 80), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);
			Primitives.DrawMultiLineText(Problem.Description + Environment.NewLine + Environment.NewLine + "What is your advice to " + Problem.FirstPonyName + ", Princess?", new Rectangle(background.X + 10, background.Y + 120, background.Width - 20, background.Height - 150), AlphaBlack, Data.FontNormal, Primitives.TextAlignment.UpperLeft);

			int height = 40;
			overslot = -1;
			// Exactly four options are read, so Problem.Options must hold at least four entries.
			for (int n = 0; n < 4; n += 1) {
				string text = Problem.Options[n].Text;
				// Rows are 40 pixels tall and start 400 pixels below the panel top; option 2, for
				// example, spans 480 to 520.
				Rectangle buttonRectangle = new Rectangle(background.X + 10, background.Y + 400 + n * height, 680, height);
				bool mouseOver = Root.IsMouseOver(buttonRectangle);
				if (mouseOver) { overslot = n; }
				// The chosen option's orange takes precedence over the hover colour.
				Primitives.DrawAndFillRectangle(buttonRectangle, n == confirmedSlot ? Data.Alpha(Color.Orange, AlphaInt) : mouseOver ? Data.Alpha(Data.MouseOverButtonColor, AlphaInt) : Data.Alpha(Data.LightBackgroundColor, AlphaInt), AlphaBlack, 1);
				Primitives.DrawSingleLineText(text, new Vector2(buttonRectangle.X + 5, buttonRectangle.Y + 8), Data.Alpha(Color.Black, AlphaInt), Data.FontNormal, 1);
			}
			Primitives.DrawSingleLineText("Multiple answers may be correct.", new Vector2(background.X + 10, background.Y + 580), AlphaBlack, Data.FontNormal, 1);

			if (confirmedSlot != -1) {
				UI.DrawButton("Confirm choice", new Rectangle(background.Left + 10, background.Bottom - 60, 200, 40), confirmChoice, "Give this advice to the pony.", ButtonStyle.Regular, false, false, false, AlphaInt);
			}
			UI.DrawButton("Return", new Rectangle(background.Right - 220, background.Bottom - 60, 200, 40), delegate { this.BeginFade(); }, "[Esc] Do not solve the problem at this time.", ButtonStyle.Regular, false, false, false, AlphaInt);
			DrawTooltip();
		}

		/// <summary>
		/// The popup is removed at once through PopFromPhase rather than by fading; nothing happens
		/// while no option has been chosen.
		/// </summary>
		void confirmChoice() {
			if (confirmedSlot != -1) {
				Session.DismissEvent(Event);
				Root.PopFromPhase();
				Session.Rules.ResolveFriendshipProblem(Problem, Problem.Options[confirmedSlot]);
			}
		}

		public override void Update (Game game, float elapsedSeconds)
		{
			/* other */ {
				if (Root.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape)) { this.BeginFade(); }
				// Any click over an option replaces the previous choice.
				if (Root.WasMouseLeftClick && overslot != -1) {
					confirmedSlot = overslot;
				}
			}

			base.Update(game, elapsedSeconds);
		}
	}
}

/*
 * Shows a popup with a textbox prefilled with the town's current name and writes the edited text
 * back to the town. Pressing Enter passes the RENAME tag and the text to Equatec.SendEvent, then
 * renames. The Confirm button renames without that call. Cancel and Escape fade out without
 * changing the name.
 */
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PrincessCivilization
{
	class RenamePhase : PrincessPopupGamePhase
	{
		/// <summary>
		/// Field initializers run before the constructor body, so this rectangle is ready when the
		/// constructor places the textbox 50 pixels in from each side and 35 down.
		/// </summary>
		Rectangle rectPhase = new Rectangle(Root.ScreenWidth / 2 - 300, Root.ScreenHeight / 2 - 50, 600, 130);
		Town TownToBeRenamed;
		Textbox TextboxName;

		public RenamePhase(Town town)
		{
			TownToBeRenamed = town;

			TextboxName = new Textbox(town.Name, rectPhase.X + 50, rectPhase.Y + 35, rectPhase.Width - 100);
			TextboxName.EnterPress+= TextboxName_EnterPress;
		}

		void TextboxName_EnterPress(Textbox textbox)
		{
			Equatec.SendEvent(Equatec.RENAME, TextboxName.Text);
			TownToBeRenamed.Name = TextboxName.Text;
			BeginFade();
		}

		public override void Draw(SpriteBatch sb, Microsoft.Xna.Framework.Game game, float elapsedSeconds)
		{
			base.Draw(sb, game, elapsedSeconds);
			Primitives.DrawAndFillRoundedRectangle(rectPhase, Data.Alpha(Data.BackgroundColor, AlphaInt), Color.FromNonPremultiplied(0, 0, 0, AlphaInt), 2);

			Primitives.DrawMultiLineText("Rename " + TownToBeRenamed.Name + " to: ", new Rectangle(rectPhase.X, rectPhase.Y , rectPhase.Width, 40), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);

			TextboxName.Draw();

			UI.DrawButton("Confirm", new Rectangle(rectPhase.X + 170, rectPhase.Bottom - 45, UI.SMALL_WIDTH, 40), () =>
				{
					TownToBeRenamed.Name = TextboxName.Text;
					BeginFade();
				}, "Change this town's name. You will be able to change it back at any time.", ButtonStyle.Regular, false, false, false, AlphaInt);

			UI.DrawButton("Cancel", new Rectangle(rectPhase.X + 390, rectPhase.Bottom - 45, UI.SMALL_WIDTH, 40), () =>
				{
					BeginFade();
				}, "Return without changing this town's name.", ButtonStyle.Regular, false, false, false, AlphaInt);

			DrawTooltip();
		}

		public override void Update(Microsoft.Xna.Framework.Game game, float elapsedSeconds)
		{
			// Escape starts the fade without touching the name, and the textbox still gets its
			// update for this frame below.
			if(Root.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape))
			{
				BeginFade ();
			}

			TextboxName.Update();
			base.Update(game, elapsedSeconds);
		}
	}
}

/*
 * Draws the pause menu popup and routes each button to its action. Resume and Escape both just
 * fade the popup out. Load and Save push a SaveLoadPhase on top of it, with true passed for
 * loading and false for saving.
 */
using Auxiliary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PrincessCivilization
{
	class InGameMenuPhase: PrincessPopupGamePhase
	{
		public override void Draw(SpriteBatch sb, Microsoft.Xna.Framework.Game game, float elapsedSeconds)
		{
			base.Draw(sb, game, elapsedSeconds);

			Rectangle rectPhase = new Rectangle(Root.ScreenWidth / 2 - 250, Root.ScreenHeight / 2 - 300, 500, 600);

			Primitives.DrawAndFillRoundedRectangle(rectPhase, Data.Alpha(Data.BackgroundColor, AlphaInt), Color.FromNonPremultiplied(0, 0, 0, AlphaInt), 2);
			Primitives.DrawMultiLineText("IN-GAME MENU", new Rectangle(rectPhase.X, rectPhase.Y, rectPhase.Width, 40), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);

			// Buttons are 40 tall and y advances by 40 each time, with the bare increments acting
			// as blank gaps. Measured from the panel top, Resume sits at 100, Load at 180, Save at
			// 220, Main Menu at 420 and Exit at 460, ending at 500 inside the 600-high panel.
			int y = rectPhase.Y + 100;
			UI.DrawButton("[Esc] Resume Game", new Rectangle(rectPhase.X + 100, y, 300, 40), () => BeginFade(),
				"[Esc] Returns you to the game", ButtonStyle.Regular, false, false, false, AlphaInt);
			y += 40;

			y += 40;

			UI.DrawButton("Load Game", new Rectangle(rectPhase.X + 100, y, 300, 40), () => Root.PushPhase(new SaveLoadPhase(true)),
				"Reload one of your old saved games.", ButtonStyle.Regular, false, false, false, AlphaInt);
			y += 40;
			UI.DrawButton("Save Game", new Rectangle(rectPhase.X + 100, y, 300, 40), () => Root.PushPhase(new SaveLoadPhase(false)),
				"Save files are located in your user AppData folder.", ButtonStyle.Regular, false, false, false, AlphaInt);
			y += 40;

			y += 40;
			y += 40;
			y += 40;
			y += 40;
			UI.DrawButton("Return to Main Menu", new Rectangle(rectPhase.X + 100, y, 300, 40), () =>
			{
				// Clears the session and pops this menu first. The index Count - 2 is then taken
				// on the shortened stack, so the phase destructed is the one just below the new
				// top.
				ImprovedGame.SessionInProgress = null;
				Root.PopFromPhase();
				Root.PhaseStack[Root.PhaseStack.Count - 2].Destruct(game);
			}, "Exits to the main menu without confirmation. Your progress is auto-saved at the end of each turn.", ButtonStyle.Regular, false, false, false, AlphaInt);
			y += 40;

			UI.DrawButton("[Alt+F4] Exit to Windows", new Rectangle(rectPhase.X + 100, y, 300, 40), () => ImprovedGame.Main.Exit(),
				"Quits the game without asking for confirmation. Your progress is auto-saved at the end of each turn.", ButtonStyle.Regular, false, false, false, AlphaInt);

			DrawTooltip();
		}

		public override void Update(Microsoft.Xna.Framework.Game game, float elapsedSeconds)
		{
			if (Root.WasKeyPressed (Keys.Escape))
			{
				 BeginFade ();
			}

			base.Update(game, elapsedSeconds);
		}
	}
}

/*
 * Shows a popup that lists every entry in the session's feat dictionary as a two-column grid of
 * tiles, lets the player pick one, and shows its description along with an acquire button when the
 * rules allow it. Draw works out FeatMouseOver from the mouse position on every frame, and the
 * next Update turns a left click into FeatSelected. Acquiring a feat takes its cost from the royal
 * treasury, marks it as owned in Session.Feats, then tells the rules and rechecks quests.
 */
namespace PrincessCivilization
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Auxiliary;
	internal class FeatPhase : PrincessPopupGamePhase
	{
		public Session Session;

		public FeatPhase(Session session)
		{
			this.Session = session;
		}
		/// <summary>
		/// Feat.Null means nothing is selected; the value changes only in Update, when a click
		/// lands on a tile.
		/// </summary>
		public Feat FeatSelected = Feat.Null;
		public Feat FeatMouseOver = Feat.Null;

		public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
		{
			base.Draw(sb, game, elapsedSeconds);
			
			// Cleared before the tile loop so that it stays Feat.Null when the cursor is over no
			// tile.
			FeatMouseOver = Feat.Null;
			
			Rectangle background = new Rectangle(Root.ScreenWidth / 2 - 450, Root.ScreenHeight / 2 - 375, 900, 750);
			Primitives.DrawAndFillRoundedRectangle(background, Data.Alpha(Data.BackgroundColor, AlphaInt), Color.FromNonPremultiplied(0,0,0,AlphaInt), 2);
			Primitives.DrawMultiLineText("PRINCESS FEATS", new Rectangle(background.X, background.Y, background.Width, 40), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center);
			int x = 0;
			int y = 0;
			foreach (var kvp in this.Session.Feats) {
				// Tiles are 410x55 on a 420x60 grid; the third feat, for example, gets x=0, y=1
				// and sits at offset (10, 105) inside the panel.
				Rectangle featrectangle = new Rectangle(background.X + 10 + x * 420, background.Y + 45 + y * 60, 410, 55);
				bool mouseover = Root.IsMouseOver(featrectangle);
				Color color = Data.LightBackgroundColor;
				if (mouseover) {
					FeatMouseOver = kvp.Key;
					if (Root.Mouse_NewState.LeftButton == ButtonState.Pressed) {
						color = Color.OrangeRed; 
					}
					else { 
						color = Data.MouseOverButtonColor; 
					}
				}
				// Each later check overrides the earlier ones, so the colours rank: acquired
				// white, then unacquirable gray, then selected yellow, then the pressed or hover
				// colour.
				if (this.FeatSelected == kvp.Key) {
					color = Color.Yellow;
				}
				if (!Session.Rules.CanAcquireFeat(kvp.Key)) {
					color = Color.Gray;
				}
				if (kvp.Value == true) {
					color = Color.White;
				}
				Primitives.FillRectangle(featrectangle, Data.Alpha(color, AlphaInt));
				FeatProperties prop = FeatProperties.GetFeatProperties(kvp.Key);
				// The power clause says "satisfied" once the princess power level reaches the
				// feat's minimum, and shows the required number otherwise.
				string minorText = Version.i("bits: ", "gold: ") + MainPhase.AsCurrency(prop.MoneyCost) + "; minimum princess power: " + (this.Session.PrincessPowerLevel >= prop.MinimumPrincessPower ? "satisfied" : prop.MinimumPrincessPower.ToString());
				if (kvp.Value == true) {
					minorText = "Already acquired.";
				}
				Primitives.DrawSingleLineText(prop.Name, new Vector2(featrectangle.X + 5, featrectangle.Y + 5), AlphaBlack, Data.FontNormal, 1);
				Primitives.DrawSingleLineText(minorText, new Vector2(featrectangle.X + 10, featrectangle.Y + 30), AlphaBlack, Data.FontMidi, 1);
				Primitives.DrawRectangle(featrectangle, AlphaBlack, 1);

				x += 1; 
				// Wraps after the second column and starts a new row.
				if (x == 2) {
					x = 0;
					y += 1;
				}

			}
			/* bottom panel with details */ {
				Rectangle detailRectangle = new Rectangle(background.X + 5, background.Bottom - 200, background.Width - 10, 130);
				{
					Primitives.DrawSingleLineText("Royal Treasury: " + MainPhase.AsCurrency(this.Session.RoyalTreasury), new Vector2(detailRectangle.X + 20, detailRectangle.Y - 30), AlphaBlack, Data.FontNormal, 1);
					Primitives.DrawAndFillRectangle(detailRectangle, AlphaWhite, AlphaBlack, 1);

					if (FeatSelected != Feat.Null) {
						FeatProperties prop = FeatProperties.GetFeatProperties(FeatSelected);
						Primitives.DrawMultiLineText(prop.Description, new Rectangle(detailRectangle.X + 5, detailRectangle.Y + 5, detailRectangle.Width - 10, detailRectangle.Height - 10), AlphaBlack, null, Primitives.TextAlignment.UpperLeft);
					}
					// The button is drawn only while the rules allow the selected feat, and it is
					// the only route into acquireFeat.
					if (FeatSelected != Feat.Null && Session.Rules.CanAcquireFeat(FeatSelected)) {
						UI.DrawButton("Acquire Feat", new Rectangle(background.X + 10, background.Bottom - 60, 300, 40), acquireFeat, "Pay the appropriate amount of bits and acquire this permanent advantage.", ButtonStyle.Regular, false, false, false, AlphaInt);
					}
					UI.DrawButton("Return", new Rectangle(background.Right - 220, background.Bottom - 60, 200, 40), delegate { this.BeginFade(); }, "[Esc] Return to game", ButtonStyle.Regular, false, false, false, AlphaInt);
					DrawTooltip();
				}
			}
		}

		/// <summary>
		/// Subtracts the cost, flags the feat as owned, then lets the rules react before quest
		/// completion is checked again.
		/// </summary>
		void acquireFeat() {
			FeatProperties prop = FeatProperties.GetFeatProperties(FeatSelected);
			Session.RoyalTreasury -= prop.MoneyCost;
			Session.Feats[FeatSelected] = true;
			Session.Rules.FeatHasBeenAcquired(FeatSelected);
			Session.Rules.Quests_VerifyCompletion();
		}

		public override void Update(Game game, float elapsedSeconds)
		{
			/* other */ {
				if (Root.WasKeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape)) { this.BeginFade(); }
				// Reads the tile hovered during the last Draw; a click changes the selection only
				// while UI.ActionToTake is null.
				if (Root.WasMouseLeftClick && UI.ActionToTake == null && FeatMouseOver != Feat.Null) {
					FeatSelected = FeatMouseOver;
				}
			}
			// Runs last, so the fade animation and UI state advance after this phase has handled
			// its input.
			base.Update(game, elapsedSeconds);
		}
	}
}

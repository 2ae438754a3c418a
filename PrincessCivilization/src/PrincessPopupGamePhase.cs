/*
 * Base class for modal popups that fade in and out by animating Alpha between 0 and 1, darken the
 * screen behind them and keep a tooltip bar at the bottom. Subclasses draw after calling base.Draw
 * and call base.Update last. BeginFade starts the fade-out, and the phase pops itself once Alpha
 * reaches zero.
 */
namespace PrincessCivilization
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Auxiliary;
	internal class PrincessPopupGamePhase : GamePhase
	{
		/// <summary>
		/// Alpha units per second, so a full fade takes 1/8 second; at 60 frames per second that is
		/// about 0.133 per frame, or roughly 8 frames.
		/// </summary>
		const float ALPHASPEED = 8;
		/// <summary>
		/// Level of transparency applied to the popup phase itself (not its contents; use AlphaInt).
		/// </summary>
		protected float Alpha;
		/// <summary>
		/// Scales Alpha from 0–1 to 0–255 by truncation; an Alpha of 0.5, for example, gives 127.
		/// </summary>
		protected int AlphaInt { get { return (int)(255 * Alpha); } }
		protected Color AlphaBlack { get { return Color.FromNonPremultiplied(0,0,0,AlphaInt); } }
		protected Color AlphaWhite { get { return Color.FromNonPremultiplied(255,255,255,AlphaInt); } }
		enum AlphaStatusEnumeration
		{
			Steady = 0,
			Appearing = 1,
			Fading = 2
		}
		AlphaStatusEnumeration AlphaStatus;

		public override void Initialize(Game game)
		{
			this.Alpha = 0f;
			this.AlphaStatus = AlphaStatusEnumeration.Appearing;
			base.Initialize(game);
		}
		public override void Draw(SpriteBatch sb, Game game, float elapsedSeconds)
		{
			UI.BeginDraw();
			// The darkening overlay reaches at most alpha 50 out of 255.
			Primitives.FillRectangle (Root.Screen, Color.FromNonPremultiplied(0,0,0, (int)(50 * Alpha))); // darkening
			DrawTooltip();

			base.Draw(sb, game, elapsedSeconds);
		}
		/// <summary>
		/// A 20-pixel strip across the bottom of the screen. Subclasses call it again after drawing
		/// their buttons so that the bar is painted above their panel.
		/// </summary>
		protected static void DrawTooltip() {
			Rectangle tooltipRectangle = new Rectangle(0, Root.ScreenHeight - 20, Root.ScreenWidth, 20);
			Primitives.FillRectangle(tooltipRectangle, Data.BackgroundColor);
			Primitives.DrawSingleLineText(UI.CurrentTooltip, new Vector2(tooltipRectangle.X + 6, tooltipRectangle.Y + 2), Color.Black, Data.FontSmall, 1); 
		}

		public override void Update(Game game, float elapsedSeconds)
		{
			switch (this.AlphaStatus) {
				case AlphaStatusEnumeration.Appearing:
					this.Alpha += elapsedSeconds * ALPHASPEED;
					if (this.Alpha > 1) {
						this.Alpha = 1f;
						this.AlphaStatus = AlphaStatusEnumeration.Steady;
					}
					break;
				case AlphaStatusEnumeration.Fading:
					this.Alpha -= elapsedSeconds * ALPHASPEED;
					// Popping happens in the first frame where Alpha drops to zero or below.
					if (this.Alpha <= 0) { Root.PopFromPhase(); }
					break;
			}
			UI.Update();
			base.Update(game, elapsedSeconds);
		}
		public void BeginFade()
		{
			this.AlphaStatus = AlphaStatusEnumeration.Fading;
		}
	}
}

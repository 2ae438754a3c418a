/*
 * Shows a popup offering Easy, Normal and Hard, with a description of each, and stores the
 * confirmed choice in the session. Draw recomputes DifficultyMouseOver on every frame and
 * highlights the rows; Update turns a left click on a row into DifficultyChosen. Confirm writes
 * the choice to the session and can bypass the tutorial. When Beginning is true, Escape is
 * ignored, so Confirm is the only way out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Auxiliary;

namespace PrincessCivilization
{
	class ChooseDifficultyPhase: PrincessPopupGamePhase
	{
		public Session Session ;
		public bool Beginning ;
		/// <summary>
		/// Set by Draw on every frame; Difficulty.Null when the mouse is over no row.
		/// </summary>
		Difficulty DifficultyMouseOver ;
		/// <summary>
		/// The pending choice; the session only receives it on Confirm.
		/// </summary>
		Difficulty DifficultyChosen ;
		/// <summary>
		/// Can only be turned on through the checkbox, which is drawn only at game start in story
		/// mode.
		/// </summary>
		bool skipTutorial = false ;
		
		public ChooseDifficultyPhase( Session session, bool beginning )
		{
			Session = session ;
			DifficultyMouseOver = Difficulty.Null ;
			// Preselects the session's current difficulty, so confirming without clicking keeps it
			// unchanged.
			DifficultyChosen = Session.Difficulty ;
			Beginning = beginning ;
		}
		
		public override void Draw (SpriteBatch sb, Game game, float elapsedSeconds)
		{
			base.Draw (sb, game, elapsedSeconds);
			
			// A centered 700x700 panel.
			Rectangle r2 = new Rectangle( Root.ScreenWidth/2 - 350, Root.ScreenHeight/2 - 350, 700, 700) ;
			
			Primitives.DrawAndFillRoundedRectangle( r2, Data.Alpha(Data.BackgroundColor, AlphaInt ), Color.FromNonPremultiplied( 0, 0, 0, AlphaInt ), 2 );
			
			Primitives.DrawMultiLineText( Beginning ? "You are starting a new game!" : "Change difficulty", new Rectangle( r2.X, r2.Y, r2.Width, 40 ), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center ) ;
			Primitives.DrawMultiLineText( Beginning ? "Choose a difficulty level now. You will be able to change it later." : "To return without changing difficulty, press Escape.", new Rectangle( r2.X + 10, r2.Y + 50, r2.Width - 20, r2.Height - 150 ), AlphaBlack, Data.FontNormal, Primitives.TextAlignment.Left ) ;

			Difficulty[] difficulties = new Difficulty[]{ Difficulty.Easy, Difficulty.Normal, Difficulty.Hard } ;
			
			DifficultyMouseOver = Difficulty.Null ;
			
			// Three rows spaced 130 px apart, starting 130 px below the panel top; Hard (i = 2)
			// starts 390 px down.
			for( int i = 0; i <= 2; i ++ )
			{
				Rectangle r3 = new Rectangle( r2.X + 10, r2.Y + 130 + 130 * i, r2.Width - 20, 125 ) ;
				
				var color = Color.LightBlue ;
				if( Root.IsMouseOver( r3 ) )
				{
					DifficultyMouseOver = difficulties [i] ;
					color = Color.White ;
					if (Root.Mouse_NewState.LeftButton == ButtonState.Pressed)
						color = Color.Red ;
				}
				// The chosen difficulty stays yellow even while hovered or pressed.
				if( DifficultyChosen == difficulties[i] )
					color = Color.Yellow ;
				
				
				Primitives.DrawAndFillRoundedRectangle( r3, color, AlphaBlack, 1 );
				
				Primitives.DrawMultiLineText( difficulties [i].ToString(), new Rectangle( r3.X, r3.Y, r3.Width, 50 ), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center ) ;
				Primitives.DrawMultiLineText( getDifficultyDescription( difficulties[i] ), new Rectangle( r3.X + 5, r3.Y + 50, r3.Width - 10, 100 ), AlphaBlack, Data.FontMidi, Primitives.TextAlignment.Left ) ;
			}
			
			if( Beginning && Session.StoryMode )
			{			
				UI.DrawCheckbox( "Skip tutorial (not recommended)", new Rectangle( r2.X + 10, r2.Bottom - 160, 600, 40 ), skipTutorial, (b) => { skipTutorial = b ; }, "It is very recommended to play the tutorial or at least to read the manual LORE.", AlphaInt ) ;
			}
			
			UI.DrawButton( "Confirm", new Rectangle( r2.X + 10, r2.Bottom - 60, 300, 40 ), difficultyConfirmed, "Confirm the selected difficulty choice" ) ;

			PrincessPopupGamePhase.DrawTooltip() ;
			
		}

		/// <summary>
		/// Any value other than the three listed, including Difficulty.Null, throws.
		/// </summary>
		string getDifficultyDescription( Difficulty difficulty )
		{
			switch( difficulty )
			{
			case Difficulty.Easy :
				return "Your towns cannot deteriorate. There are no enemies. There is no time limit. You cannot lose." ;
			case Difficulty.Normal :
				return "Starting at turn 35, enemy draconequi appear near fallen stars. When adjacent to your town, they suspend its production and slowly drain friendship. You can destroy them with Explorers or by spending XP." ;
			case Difficulty.Hard :
				return "Starting at turn 20, enemy draconequi appear (and more frequently) near fallen stars. When adjacent to your town, they suspend its production and drain its friendship and population. You can destroy them with Explorers or by spending XP." ;
			default :
				throw new NotImplementedException( "Weird difficulty." ) ;
			}
		}

		void difficultyConfirmed ()
		{
			// Assigned even when the choice is unchanged; the tutorial is bypassed only when the
			// popup opened at game start.
			Session.Difficulty = DifficultyChosen ;
			if( Beginning &&  skipTutorial )
				Session.BypassTutorial() ;
			BeginFade () ;
		}
		
		public override void Update (Game game, float elapsedSeconds)
		{
			if( Root.WasKeyPressed( Keys.Escape ) && ! Beginning )
				BeginFade() ;
			
			if( Root.WasMouseLeftClick && DifficultyMouseOver != Difficulty.Null )
			{
				DifficultyChosen = DifficultyMouseOver ;
				// Clears the shared click flag so later checks in this frame see no click.
				Root.WasMouseLeftClick = false ;
			}
						
			base.Update (game, elapsedSeconds);
		}
	}
}

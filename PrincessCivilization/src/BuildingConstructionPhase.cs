/*
 * Shows a popup listing every building of a town as a two-column grid of buttons, colored and
 * captioned by each building's state, and lets the player select one and enqueue its construction.
 * Draw rebuilds BuildingMouseOver from the mouse position on every frame, and Update turns a left
 * click into BuildingSelected using the value from the most recent Draw. The Begin button and the
 * Enter key both go through beginConstruction, which adds a construction slot to the town's queue.
 * Escape and the Return button start the fade that closes the popup.
 */
using System ;
using Microsoft.Xna.Framework ;
using Microsoft.Xna.Framework.Input ;
using Microsoft.Xna.Framework.Graphics ;
using Auxiliary ;

namespace PrincessCivilization
{
	class BuildingConstructionPhase : PrincessPopupGamePhase
	{
		public Town Town ;
		/// <summary>
		/// BuildingID.Null means nothing is selected, which hides both the description text and the
		/// Begin button.
		/// </summary>
		public BuildingID BuildingSelected = BuildingID.Null ;
		/// <summary>
		/// Only Draw writes this; Update reads it to decide what a click selects.
		/// </summary>
		public BuildingID BuildingMouseOver = BuildingID.Null ;
		
		public Session Session ;
		
		public BuildingConstructionPhase( Session session, Town town )
		{
			Session = session ;
			Town = town ;
		}
		
		public override void Draw (SpriteBatch sb, Game game, float elapsedSeconds)
		{
			base.Draw (sb, game, elapsedSeconds);
			// Reset before the grid loop so that, when the mouse is over no button, it stays Null
			// and a click selects nothing.
			BuildingMouseOver = BuildingID.Null ;
			
			// A 900x750 panel centered on screen; on a 1920x1080 screen it starts at (510, 165).
			var r1 = new Rectangle( Root.ScreenWidth/2 - 450, Root.ScreenHeight/2 - 375, 900, 750  ) ;
			Primitives.DrawAndFillRoundedRectangle( r1, Data.Alpha(Data.BackgroundColor, AlphaInt), Color.FromNonPremultiplied( 0, 0, 0, AlphaInt), 2 ) ;
			
			Primitives.DrawMultiLineText( "CONSTRUCTION OPTIONS", new Rectangle( r1.X, r1.Y, r1.Width, 40 ), AlphaBlack, Data.FontBold, Primitives.TextAlignment.Center ) ;

			int col = 0, row = 0 ;
			foreach( var bKV in Town.Buildings )
			{
				// Buttons sit 420 px apart across two columns and 60 px apart down rows; the
				// fourth building (col 1, row 1) lands 430 px right and 105 px below the panel's
				// top-left corner.
				var rButton = new Rectangle( r1.X + 10 + col * 420, r1.Y + 45 + row * 60, 410, 55 ) ;
				var mouseOver = Root.IsMouseOver( rButton ) ;
				var colorButton = Data.LightBackgroundColor ;
				if( mouseOver)
				{
					BuildingMouseOver = bKV.Key ;
					if( Root.Mouse_NewState.LeftButton == ButtonState.Pressed )
						colorButton = Color.OrangeRed ;
					else
						colorButton = Data.MouseOverButtonColor  ;
				}
				// Each later check overwrites the color: constructed (white) beats not startable
				// (gray), which beats selected (yellow), which beats hover or press.
				if( BuildingSelected == bKV.Key )
					colorButton = Color.Yellow ;
				
				if( ! Town.CanBeginToConstruct( bKV.Key ) )
					colorButton = Color.Gray ;
				
				if( bKV.Value.Constructed )
					colorButton = Color.White ;
				
				Primitives.FillRectangle( rButton, Data.Alpha( colorButton, AlphaInt ) ) ;
				
				int money = bKV.Value.Template.MoneyToBuild ;
				int time = bKV.Value.Template.TimeToBuild ;
				
				// The caption follows the same rule, so the last matching condition wins; the
				// missing Explorers feat overrides every other message for ExplorerPony.
				string text = Version.i( "bits: ", "gold: " ) + MainPhase.AsCurrency(money) + "; turns: " + time ;
				if( Town.FriendshipLevel < bKV.Value.Template.FriendshipLevelRequired )
					text = "Requires Friendship Level " + bKV.Value.Template.FriendshipLevelRequired ;
				if( bKV.Value.Constructed )
					text = "Already constructed." ;
				if( bKV.Value.InConstruction )
					text = "Construction in progress..." ;
				if( bKV.Key == BuildingID.ExplorerPony && ! ImprovedGame.SessionInProgress.Feats[Feat.Explorers] )
					text = "Requires a Princess Feat." ;
				
				Primitives.DrawSingleLineText( bKV.Value.Template.Name, new Vector2( rButton.X + 5, rButton.Y + 5 ), AlphaBlack, Data.FontNormal, TextSizeMultiplier: 1.0f ) ;
				Primitives.DrawSingleLineText( text, new Vector2( rButton.X + 10, rButton.Y + 30 ), AlphaBlack, Data.FontMidi, TextSizeMultiplier: 1.0f ) ;
				
				Primitives.DrawRectangle( rButton, AlphaBlack, 1 ) ;
				
				col ++ ;
				// Wrap to a new row after the second column.
				if( col == 2 )
				{
					col = 0 ;
					row ++ ;
				}
			}
			{
				{
					// Description box, 150 px high, ending 70 px above the panel's bottom edge.
					var rBuilding = new Rectangle( r1.X + 5, r1.Bottom - 220, r1.Width - 10, 150 ) ;
					Primitives.DrawAndFillRectangle( rBuilding, AlphaWhite, AlphaBlack, 1 ) ;
					if( BuildingSelected != BuildingID.Null )
						Primitives.DrawMultiLineText( Town.Buildings[BuildingSelected].Template.Description, new Rectangle( rBuilding.X + 5, rBuilding.Y + 5, rBuilding.Width - 10, rBuilding.Height - 10 ), AlphaBlack, TextAlignment: Primitives.TextAlignment.Justified ) ;
				}
				// The checkbox shows the inverse of DoNotWarnIfQueueIsEmpty, and its callback
				// stores the inverse back. After each change the session re-evaluates its
				// end-of-turn warning.
				UI.DrawCheckbox( "Trigger a warning when this town's queue is empty", new Rectangle( r1.X + 5, r1.Bottom - 280, r1.Width, 30 ), ! Town.DoNotWarnIfQueueIsEmpty, (newvalue) => { Town.DoNotWarnIfQueueIsEmpty = ! newvalue ; Session.SetEndOfTurnWarningIfAppropriate() ; }, "You will not able to end the turn while this town's queue is empty.", AlphaInt ) ;
				Primitives.DrawSingleLineText( "Royal Treasury: " + MainPhase.AsCurrency(Session.RoyalTreasury), new Vector2( r1.X + 20, r1.Bottom - 365 ), AlphaBlack, Data.FontNormal, TextSizeMultiplier: 1.0f ) ;
				// This writes a global game option, so it applies to every town, not only this
				// one.
				UI.DrawCheckbox( "Insert construction at the beginning of queue", new Rectangle( r1.X + 5, r1.Bottom - 280 - 30, r1.Width, 30 ), GameOptions.InsertBuildingsAtBeginningOfQueue, (newvalue) => { GameOptions.InsertBuildingsAtBeginningOfQueue = newvalue ; }, "Construct this building before continuing work on tiles.", AlphaInt ) ;
				
				// The button appears only while the selection can actually be started; its label
				// and tooltip change for ExplorerPony.
				if( BuildingSelected != BuildingID.Null && Town.CanBeginToConstruct( BuildingSelected ) )
				{
					UI.DrawButton( BuildingSelected == BuildingID.ExplorerPony ? "Train" : "Begin Construction", new Rectangle( r1.X + 10, r1.Bottom - 60, 300, 40 ), beginConstruction, "[Enter] " + (BuildingSelected == BuildingID.ExplorerPony ? "Enqueues the training of an explorer pony." : "Enqueues the construction of this building."), ButtonStyle.Regular, false, false, false, AlphaInt ) ;
				}
				
				UI.DrawButton( "Return", new Rectangle( r1.Right - 220, r1.Bottom - 60, 200, 40 ), () => BeginFade(), "[Esc] Return to game", ButtonStyle.Regular, false, false, false, AlphaInt ) ;
				PrincessPopupGamePhase.DrawTooltip() ;
			}
		}
		
		/// <summary>
		/// Enqueues the selected building. It then re-checks it, and if it can no longer be started
		/// it clears the selection, which also hides the Begin button. Otherwise the selection
		/// stays, so the same item can be enqueued again.
		/// </summary>
		void beginConstruction()
		{
			Town.Enqueue( SlotType.Construction, BuildingSelected ) ;
			if( ! Town.CanBeginToConstruct( BuildingSelected ) )
				BuildingSelected = BuildingID.Null ;
		}
		
		public override void Update (Game game, float elapsedSeconds)
		{
			// Exit
			if(Root.WasKeyPressed(Keys.Escape))
				BeginFade();
			
			else if( Root.WasKeyPressed( Keys.Enter ) && BuildingSelected != BuildingID.Null )
			{
				if( Town.CanBeginToConstruct( BuildingSelected ) )
					beginConstruction() ;	// Don't return to screen, since this is a quick task.
			}
			
			// A click selects the hovered building only when no button or checkbox action is
			// pending, so a click taken by those controls does not also change the selection.
			if( Root.WasMouseLeftClick && UI.ActionToTake == null && UI.CheckboxActionToTake == null ) 
				if( BuildingMouseOver != BuildingID.Null )
					BuildingSelected = BuildingMouseOver ;
			
			// The base update runs after this phase's own input handling.
			base.Update (game, elapsedSeconds);
		}
	}
}

/*
 * Builds and refreshes the strip of play-mode buttons on the main menu. Awake orders a list of
 * panels and can pull Story or Puzzle to the middle. It then creates one button per listed panel,
 * in list order, keeping each in its own field. Show calls Refresh. Refresh asks
 * MainMenu2.MenuValidate about each button to set its art, lock state and selection text, sets the
 * attention cues, and scrolls back to the middle. Buttons whose panel was not listed stay null and
 * are skipped by updateItem and updateCue.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;
using System.Collections.Generic;

using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class PlayBuffetPanel : MainMenuBuffetPanel<PlayBuffetPanel>
	{
		public ScrollRect    ScrollRect;
		public Texture2D     StoryArt;
		public Texture2D     StoryHighlightArt;
		public Texture2D     GauntletArt;
		public Texture2D     GauntletHighlightArt;
		public Texture2D     ArenaArt;
		public Texture2D     ArenaHighlightArt;
		public Texture2D     BrawlArt;
		public Texture2D     BrawlHighlightArt;
		public Texture2D     PuzzleArt;
		public Texture2D     PuzzleHighlightArt;
		public Texture2D     Casual1v1Art;
		public Texture2D     Casual1v1HighlightArt;
		public Texture2D     Casual2v2Art;
		public Texture2D     Casual2v2HighlightArt;
		public Texture2D     RankedArt;
		public Texture2D     RankedHighlightArt;
		public Texture2D     EventArt;
		public Texture2D     EventHighlightArt;
		public Texture2D     TourneyArt;
		public Texture2D     TourneyHighlightArt;
		public Color         DisabledTitleColor   = Color.gray;
		public TextMeshProUGUI InfoTitle;
		public TextMeshProUGUI InfoText;
		MainMenuProxyButton  StoryButton;
		MainMenuProxyButton  Casual1v1Button;
		MainMenuProxyButton  RankedButton;
		MainMenuProxyButton  Casual2v2Button;
		MainMenuProxyButton  BrawlButton;
		MainMenuProxyButton  TrialsButton;
		MainMenuProxyButton  TourneyButton;
		MainMenuProxyButton  PuzzleButton;
		MainMenuProxyButton  GauntletButton;
		MainMenuProxyButton  ArenaButton;
		MainMenuProxyButton  EventButton;

		protected override void Awake()
		{
			base.Awake();

			//Opting for a list for easy management because some panels can be moved to the middle
			List<EPanel> panels = new List<EPanel>() {EPanel.Story, EPanel.Casual2v2, EPanel.Ranked, EPanel.Casual1v1, EPanel.Brawl, EPanel.Gauntlet, EPanel.Arena, EPanel.Puzzle};

			// Tourney is appended before any centering, so it counts toward the list length that
			// moveToCenter uses.
			if( GlobalSingleton<ClientController>.Instance.TournamentsEnabled )
				panels.Add( EPanel.TourneySchedule );

			//This will unconditionally bubble the given match type to the center of the buffet UI

			//If user is on a story mission, then automatically bring the story panel to the center, and focus the story mission
			if( GlobalSingleton<ClientController>.Instance.HasMissionState && GlobalSingleton<ClientController>.Instance.MissionState.HasCombatMission )
				moveToCenter( panels, EPanel.Story );
			//If there is a cue on the puzzle, then bring it to the center
			if( Puzzle.PuzzleHasCue(GlobalSingleton<ClientController>.Instance.PuzzleProgress, GlobalSingleton<ClientController>.Instance.PlayerLevel ) )
				moveToCenter( panels, EPanel.Puzzle );

			// Buttons are added in the final list order, so the moves above decide where each
			// button ends up.
			foreach( EPanel panel in panels )
			{
				switch( panel )
				{
					case EPanel.Story:  StoryButton = addButton( panel ); break;
					case EPanel.Casual1v1:  Casual1v1Button = addButton( panel ); break;
					case EPanel.Ranked: RankedButton = addButton( panel ); break;
					case EPanel.Casual2v2: Casual2v2Button = addButton( panel ); break;
					case EPanel.Brawl: BrawlButton = addButton( panel ); break;
					case EPanel.Trials: TrialsButton = addButton( panel ); break;
					case EPanel.Puzzle: PuzzleButton = addButton( panel ); break;
					case EPanel.Gauntlet: GauntletButton = addButton( panel ); break;
					case EPanel.Arena: ArenaButton = addButton( panel ); break;
					case EPanel.TourneySchedule: TourneyButton = addButton( panel ); break;
				}
			}
		}

		private static void moveToCenter( List<EPanel> list, EPanel ii )
		{
			// For 8 panels this gives 8/2-1 = 3. For 9 panels it also gives 3.
			int centerPoint = ( ( list.Count / 2 ) - 1 ).Max( 0 );
			//Slightly unusual 'find' and 'remove' but actually a very nice clean method to do this

			int panelIndex = list.FindIndex( jj => jj == ii );
			if( panelIndex >= 0 )
			{
				// The panel is removed before inserting, so the list length is the same
				// afterwards. If the panel is absent, it is still inserted and the list grows by
				// one.
				list.RemoveAt( panelIndex );

				// Shifts the slot right when an item after the middle is taken out of an even
				// remainder. Example with 9 panels and Puzzle at index 7: removal leaves 8, 7 > 3
				// moves the slot to 4, and Puzzle lands at index 4, the middle of 9. With 8 panels
				// and Story at 0, 7 remain (odd), and Story goes in at 3.
				if(list.Count % 2 == 0 && panelIndex > centerPoint)
				{
					centerPoint++;
				}
			}
			list.Insert(centerPoint, ii  );
		}

		public override void Show( bool immediate = false, object param = null )
		{
			base.Show( immediate, param );

			// Runs on every Show so lock states, tooltips and cues match the client state at that
			// moment.
			Refresh();
		}

		private MainMenuProxyButton addButton( EPanel panel, object param = null )
		{
			// The lambda captures panel and param, so each button reports its own panel to
			// MenuClick.
			var button = AddItem( ()=>MainMenu2.Instance.MenuClick( panel, false, param ) );
			button.Instance.SetPointerEnterAction( ( PointerEventData args )=>{
				// Check if the pointer is over an XButton (or XToggle), focus its gameObject if so
				XButton hoveredButton = args.pointerEnter.GetComponentInParent<XButton>();
				if( hoveredButton != null )
				{
					// Moves EventSystem selection onto the hovered button, so hover and keyboard
					// or controller focus point at the same button.
					EventSystem.current.SetSelectedGameObject( hoveredButton.gameObject );
				}
			});
			return button;
		}

		private void setInfoText( bool enabled, string titleKey, string tooltip, string tooltip2, Color tooltip2Color )
		{
			//sets the text in the description slug
			if( XDebug.Verify(InfoTitle != null) )
			{
				string title = Localization.Get( titleKey );
				// Only the first line of the localized title is used. "A\nB" shows as "A".
				title = title.Split( '\n' )[0];
				InfoTitle.text = title;
			}

			if( XDebug.Verify(InfoText != null) )
			{
				if( string.IsNullOrEmpty( tooltip2 ) )
				{
					InfoText.text = tooltip;
				}
				else
				{
					// The second tooltip goes on a new line inside a TextMeshPro colour tag.
					// ToHtmlStringRGB drops alpha, so pure red becomes "FF0000".
					InfoText.text = string.Format( "{0}\n<color=#{1}>{2}</color>", tooltip, ColorUtility.ToHtmlStringRGB( tooltip2Color ), tooltip2 );
				}
			}
		}

		private void updateCue( MainMenuProxyButton button, bool enableCue )
		{
			if( button != null )
				button.SetCueEnabled( enableCue );
		}

		private void updateItem( MainMenuProxyButton button, EPanel panel, string titleKey, Texture2D artTexture, Texture2D highlightTexture )
		{
			if( button != null )
			{
				string tooltip;
				string tooltip2;
				Color tooltip2Color;
				// The out values are captured by the select lambda below. The info text therefore
				// shows what validation returned at the last Refresh, and each Refresh replaces
				// the earlier select action.
				bool itemEnabled = MainMenu2.Instance.MenuValidate( panel, out tooltip, out tooltip2, out tooltip2Color );
				button.UpdateItem( titleKey, artTexture, highlightTexture, tooltip2, tooltip2Color, Tooltip2Size );
				button.SetLocked( !itemEnabled );

				//this takes an action for when the item is selected
				//the three items in the arg are for the description slug
				button.Instance.SetSelectAction( ( BaseEventData args )=>{
					setInfoText( itemEnabled, titleKey, tooltip, tooltip2, tooltip2Color );
				});
			}
		}

		public void Refresh()
		{
			// Setup the description text
			if( XDebug.Verify(InfoTitle != null) )
			{
				// Resets the description to the generic play text. Selecting a button later
				// overwrites it through setInfoText.
				InfoTitle.text = Localization.Get( "Menu_PlayTitle" );
			}

			if( XDebug.Verify(InfoText != null) )
			{
				InfoText.text = Localization.Get( "Menu_PlayDescription" );
			}

			updateItem( StoryButton,   EPanel.Story,  "Menu_Story",    StoryArt,   StoryHighlightArt );
			updateItem( BrawlButton,   EPanel.Brawl,  "Menu_Brawl",    BrawlArt,   BrawlHighlightArt );
			updateItem( TourneyButton, EPanel.TourneySchedule, "Menu_Tourney",  TourneyArt, TourneyHighlightArt );
			updateItem( PuzzleButton,  EPanel.Puzzle, "Menu_Puzzle",   PuzzleArt,  PuzzleHighlightArt );
			updateItem( Casual1v1Button,   EPanel.Casual1v1, "Menu_Casual1v1", Casual1v1Art, Casual1v1HighlightArt );
			updateItem( Casual2v2Button, EPanel.Casual2v2, "Menu_Casual2v2", Casual2v2Art, Casual2v2HighlightArt );
			updateItem( RankedButton,  EPanel.Ranked, "Menu_Ranked",   RankedArt,  RankedHighlightArt );
			updateItem( GauntletButton,EPanel.Gauntlet, "Menu_Gauntlet", GauntletArt, GauntletHighlightArt );
			updateItem( ArenaButton,   EPanel.Arena, "Menu_Arena",    ArenaArt,   ArenaHighlightArt );
			updateItem( EventButton,   EPanel.Casual1v1, "Event",        EventArt,   EventHighlightArt );

			updateCue( StoryButton,   MainMenu2.Instance.StoryHasCue() );
			updateCue( BrawlButton,   MainMenu2.Instance.BrawlHasCue() );
			updateCue( TrialsButton,  MainMenu2.Instance.TrialsHasCue() );
			updateCue( TourneyButton, MainMenu2.Instance.TourneyHasCue() );
			updateCue( PuzzleButton,  MainMenu2.Instance.PuzzleHasCue() );
			updateCue( GauntletButton,MainMenu2.Instance.GauntletHasCue() );
			updateCue( ArenaButton,   MainMenu2.Instance.ArenaHasCue() );
			updateCue( Casual1v1Button,MainMenu2.Instance.Casual1v1HasCue() );
			updateCue( Casual2v2Button,MainMenu2.Instance.Casual2v2HasCue() );
			updateCue( RankedButton , MainMenu2.Instance.RankedHasCue() );
			updateCue( EventButton, false );

			//FYI this is to reset the scroll rect to start showing the middle of the buffet
			if( XDebug.Verify(ScrollRect != null) )
				ScrollRect.horizontalNormalizedPosition = 0.5f;
		}
	}
}

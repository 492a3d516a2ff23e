/*
 * Shows a gauntlet run as a scrolling list of nodes, one draft node followed by one node per
 * battle stage, with action buttons, a rewards or abandon button, level texts, escrowed gold and
 * life pips. Show asks the ClientController for the gauntlet state, and when the reply arrives
 * UpdateState rebuilds every part of the panel from ClientController.Instance.GauntletState. Each
 * click handler first disables the buttons and then starts a flow. Starting or continuing a draft
 * animates node 0 and opens the draft or the deck editor, and a finished edit sends the deck to
 * the server. Next or continued battles animate the stage node and load the combat scene.
 * Collecting rewards sends a request, shows the rewards screen, resets the state and refreshes the
 * panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg {
public class GauntletPanel : XBandPanel<GauntletPanel> {
    public Text			LevelText;

    public Text			InstructionText;
    public Text			CoinText;
	public Text			ExpireText;
    /// <summary>
    /// Font size placed in the rich-text size tag around the second line of two-line button labels.
    /// </summary>
    public int			DetailTextSize = 48;

    public ProxyButton  ButtonA;
    public ProxyButton  ButtonB;
    public ProxyButton	BackButton;
    /// <summary>
    /// Placeholder art for stages with no known opponent. It is indexed modulo its length, so with
    /// 9 entries stage 10 wraps to entry 1.
    /// </summary>
    public Texture2D[]  UnknownAntagonistImage = new Texture2D[9];
    public XScrollList  StagesScrollList;
    /// <summary>
    /// Passed to ScrollIntoView when UpdateState scrolls to the most advanced node.
    /// </summary>
    public float        ScrollVelocity = 0.05f;

    /// <summary>
    /// Editor flags passed in the EditorSettings built by both edit and draftDone.
    /// </summary>
    public static EditorSettings.EFlags	EditorFlags = EditorSettings.EFlags.DraftFilter | EditorSettings.EFlags.DisallowImport | EditorSettings.EFlags.DisallowOverInclude;

    public Sprite LifePipFull;
    public Sprite LifePipEmpty;
    /// <summary>
    /// Number of pip children, named Pip0 to Pip2, that UpdateState looks for under PipsPanel.
    /// </summary>
    private const int MaxNumPips = 3;
    public GameObject LivesPanel;
    public GameObject PipsPanel;

	public Texture2D	DraftImage;
	public ProxyButton	RewardsButton;

	/// <summary>
	/// The rewards and back buttons start hidden. UpdateState later decides whether the rewards
	/// button is shown.
	/// </summary>
	protected override void Awake() {
		base.Awake();

        ProxyButton.VerifySetButtonActive( RewardsButton, false );
        ProxyButton.VerifySetButtonActive( BackButton, false );
    }

    protected override void Start() {
        // Widens the scroll content to the panel's Width before base.Start runs, so the list lays
        // out at panel width.
        if ( XDebug.Verify( StagesScrollList != null && StagesScrollList.Content != null ) ) {
            StagesScrollList.Content.sizeDelta = new Vector2( Width, StagesScrollList.Content.sizeDelta.y );
        }

        base.Start();
    }

    /// <summary>
    /// An inactive pip keeps its old sprite. An active pip gets the full or the empty sprite.
    /// </summary>
    private void SetupLifePip( GameObject pipObject, bool active, bool full ) {
        pipObject.SetActive( active );

        if ( active ) {
            Image image = pipObject.GetComponent<Image>();
            if ( XDebug.Verify( image != null ) ) {
                image.sprite = full ? LifePipFull : LifePipEmpty;
            }
        }
    }

    /// <summary>
    /// With textA "A", textB "B" and DetailTextSize 48 this gives "A
    /// &lt;size=48&gt;B&lt;/size&gt;", which shows B in the smaller detail size.
    /// </summary>
    private string generateDoubleLineButtonText( string textA, string textB ) {
        return string.Format( "{0} <size={1}>{2}</size>", textA, DetailTextSize, textB );
    }

    /// <summary>
    /// Hides the expiry text and disables the buttons until the state request answers. The real
    /// refresh happens later in the retrieveGauntletState callback.
    /// </summary>
    public override void Show( bool immediate = false, object param = null ) {
        base.Show( immediate, param );

		ExpireText.SetGameObjectActive( false );

		disableButtons();
        retrieveGauntletState();
    }

	private void retrieveGauntletState() {
		// The instance is captured now so the callback can check that the modal state still
		// belongs to this panel. If the panel was destroyed or the modal was cleared before the
		// reply, nothing is updated.
		GauntletPanel capturedInstance = instance;

		GlobalSingleton<ClientController>.Instance.RetrieveGauntletState( () => {
            if ( !IsInstantiated || !ModalStates.Instance.IsActive( ModalState.MainMenuLoadInPanel, capturedInstance ) ) {
                return;
            }

			UpdateState();
		} );
	}

	/// <summary>
	/// Rebuilds the whole panel from the current GauntletState. Each section is guarded on its own
	/// by Verify, so a missing reference skips only that section. A null state or missing
	/// ButtonA/ButtonB returns early, before the final Interactable = true. CollectReward also
	/// calls this method after a reset.
	/// </summary>
	private void UpdateState() {
        GauntletState gs = ClientController.Instance.GauntletState;
        if ( !XDebug.Verify( gs != null ) ) {
            return;
        }

        // Gauntlet expiry
        if ( XDebug.Verify( ExpireText != null ) ) {
	        if ( gs.InProgress && gs.State != GauntletState.EState.Complete ) {
		        ExpireText.SetGameObjectActive( true );
                // Remaining time is LastPlayTime + Expiry − now, clamped at zero. Example: last
                // play at 1000 ms, Expiry 10000 ms and now 4000 ms give 7000 ms left. An overdue
                // run shows zero rather than a negative time.
                TimeSpan timeRemaining = TimeSpan.FromMilliseconds( Math.Max( 0, gs.LastPlayTime + GauntletState.Expiry - XTime.Milliseconds ) );
		        ExpireText.text = Localization.GetCountdownTimer( "GauntletExpiryCountdown", timeRemaining );
	        } else {
		        ExpireText.SetGameObjectActive( false );
	        }
        }

        // Scroll list
        if ( XDebug.Verify( StagesScrollList != null ) ) {
            XDebug.Verify( StagesScrollList.ListItemPrefab != null );

            // Add stages
            int numStages = gs.Stages != null ? gs.Stages.Length : MTSingleton<WorldDatabase>.Instance.gauntletdb.GetNumStagesInLevel( gs.Level );

            // The list is rebuilt from scratch on every refresh. Item 0 is the draft node and
            // items 1 to numStages are the battle nodes, hence the reservation of 1 + numStages.
            StagesScrollList.ClearItems();
            StagesScrollList.Reserve( 1 + numStages );

            // The first node is labelled as a draft while drafting and as deck editing in every
            // later state.
            string detailText = gs.State == GauntletState.EState.Drafting ? "GauntletNode_Draft" : "GauntletNode_EditDeck";
            GauntletNode lastAddedNode = StagesScrollList.AddItem( Localization.Get( detailText ), 0 ) as GauntletNode;

            // Set initial image
            if ( XDebug.Verify( lastAddedNode != null && DraftImage != null ) ) {
                lastAddedNode.SetImage( DraftImage );
            }

            // Set battle images
            for ( int k = 1; k <= numStages; ++k ) {
                // Fight labels count from 1, so the first battle uses the key GauntletNode_Fight1.
                string fightText = string.Format( "GauntletNode_Fight{0}", k );
                lastAddedNode = StagesScrollList.AddItem( Localization.Get( fightText ), k ) as GauntletNode;

                // Set initial image
                if ( XDebug.Verify( lastAddedNode != null && UnknownAntagonistImage[k % UnknownAntagonistImage.Length] != null ) ) {
                    lastAddedNode.SetImage( UnknownAntagonistImage[k % UnknownAntagonistImage.Length] );
                }
            }

            // Set up scroll item for the current stage
            GauntletNode scrolledNode = null;

            List<XScrollListItem> scrollItems = StagesScrollList.Items;

            // Draft node
            lastAddedNode = scrollItems[0] as GauntletNode;
            if ( XDebug.Verify( lastAddedNode != null ) ) {
                // The done icon depends on enum order: any state declared after OnDeck counts as
                // past the draft. The node can be clicked only while Drafting or OnDeck.
                lastAddedNode.SetIcon( gs.State > GauntletState.EState.OnDeck ? GauntletNode.IconStyle.Done : GauntletNode.IconStyle.None );
                lastAddedNode.Interactable = gs.State == GauntletState.EState.Drafting || gs.State == GauntletState.EState.OnDeck;
                
                // True only when the draft has finished but the state is still Drafting. In that
                // case the draft node opens the editor instead of resuming the draft.
                bool hasDraftCards = gs.State == GauntletState.EState.Drafting && gs.DraftState != null && gs.DraftState.Done;

                if ( gs.State == GauntletState.EState.Drafting && !hasDraftCards ) {
                    lastAddedNode.SetClickAction( delegate () { ContinueDraft(); } );
                }
                else if ( gs.State == GauntletState.EState.OnDeck || hasDraftCards ) {
                    lastAddedNode.SetClickAction( delegate () { EditDeck(); } );
                }

                scrolledNode = lastAddedNode;
            }
            
            // Battle nodes
            for ( int k = 1; k < scrollItems.Count; ++k ) {
                // Scroll item k maps to gs.Stages[k − 1], the same zero-based numbering as
                // gs.Stage.
                int stage = k - 1;

                lastAddedNode = scrollItems[k] as GauntletNode;
                if ( XDebug.Verify( lastAddedNode != null ) ) {
                    GauntletState.GauntletStage.EState stageState = GauntletState.GauntletStage.EState.None;
                    GUID stageArt = GUID.Invalid;
                    // If the stage array or its entry is missing, stageState stays None and the
                    // art stays Invalid, so the node falls back to placeholder art.
                    if ( gs.Stages != null && XDebug.Verify( stage < gs.Stages.Length ) && gs.Stages[stage] != null ) {
                        stageState = gs.Stages[stage].State;
                        stageArt = gs.Stages[stage].Art;
                    }
                    switch ( stageState ) {
                        case GauntletState.GauntletStage.EState.None:
                            // Set initial image
                            {
                                // Wraps the stage index into the placeholder array. With 9 images,
                                // stage 9 uses image 0.
                                int k2 = stage % UnknownAntagonistImage.Length;
                                if ( XDebug.Verify( UnknownAntagonistImage != null && UnknownAntagonistImage.Length != 0 && UnknownAntagonistImage[k2] != null ) ) {
                                    lastAddedNode.SetImage( UnknownAntagonistImage[k2] );
	                            }
	                        }

                            lastAddedNode.SetIcon( GauntletNode.IconStyle.None );
                            // Only the current stage, and only while OnDeck, can be clicked to
                            // start. For example, gs.Stage 2 makes scroll item 3 clickable.
                            if ( gs.State == GauntletState.EState.OnDeck && gs.Stage == stage ) {
                                lastAddedNode.Interactable = true;
                                lastAddedNode.SetClickAction( delegate () { NextBattle(); } );
                                scrolledNode = lastAddedNode;
                            }
                            else {
                                lastAddedNode.Interactable = false;
                                lastAddedNode.SetClickAction( null );
                            }

                            break;
                        case GauntletState.GauntletStage.EState.InProgress:
                            // A stage in progress can be resumed only if it is the current stage
                            // and the run is InCombat. Otherwise the node keeps what the first
                            // loop gave it.
                            if ( XDebug.Verify( stage == gs.Stage ) && gs.State == GauntletState.EState.InCombat ) {
	                            lastAddedNode.SetImage( stageArt );
                                lastAddedNode.SetIcon( GauntletNode.IconStyle.None );
                                lastAddedNode.Interactable = true;
                                lastAddedNode.SetClickAction( delegate () { ContinueBattle(); } );
                                scrolledNode = lastAddedNode;
                            }

                            break;
                        // A won stage shows the opponent's art and the won icon, and cannot be
                        // clicked.
                        case GauntletState.GauntletStage.EState.Won:
	                        lastAddedNode.SetImage( stageArt );
                            lastAddedNode.SetIcon( GauntletNode.IconStyle.Won );
                            lastAddedNode.Interactable = false;
                            lastAddedNode.SetClickAction( null );
                            scrolledNode = lastAddedNode;
                            break;
                        case GauntletState.GauntletStage.EState.Lost:
	                        lastAddedNode.SetImage( stageArt );

                            // A lost stage that is the current one while the run is back OnDeck is
                            // offered again through NextBattle. Any other lost stage shows the
                            // lose icon and cannot be clicked.
                            if ( XDebug.Verify( stage == gs.Stage ) && gs.State == GauntletState.EState.OnDeck ) {
                                lastAddedNode.SetIcon( GauntletNode.IconStyle.None );
                                lastAddedNode.Interactable = true;
                                lastAddedNode.SetClickAction( delegate () { NextBattle(); } );
                            }
                            else {
                                lastAddedNode.SetIcon( GauntletNode.IconStyle.Lose );
                                lastAddedNode.Interactable = false;
                                lastAddedNode.SetClickAction( null );
                            }

                            scrolledNode = lastAddedNode;
                            break;
                    }
                }
            }

            // Scrolls to the furthest-progressed node that was set. If none was set, the scroll
            // position is left alone.
            if ( scrolledNode != null ) {
                StagesScrollList.ScrollIntoView( scrolledNode, ScrollVelocity );
            }
        }

        // Life pips and buttons
        if ( !XDebug.Verify( ButtonA != null && ButtonB != null ) ) {
            return;
        }

        // Despite its name, this flag controls the rewards/abandon button. It ends up true only
        // for OnDeck and Complete.
        bool showButtonB = false;
        switch ( gs.State ) {
            case GauntletState.EState.None:
            case GauntletState.EState.Expired:
                ButtonA.gameObject.SetActive( true );

                // Entry fee in gold. A fee of zero gives a one-line label. The button is enabled
                // only when gold ≥ fee, so a fee of 150 with 100 gold leaves it disabled.
                int gauntletCost = ClientController.Instance.GameSettings.GauntletEntryFeeGold;
                if ( gauntletCost > 0 ) {
                    ButtonA.Text = generateDoubleLineButtonText( Localization.Get( "Enter Gauntlet" ),
	                    Localization.GetFormatted( "Enter Gauntlet Gold", gauntletCost ) );
                }
                else {
                    ButtonA.Text = Localization.Get( "Enter Gauntlet" );
                }

                ButtonA.Instance.Interactable = ClientController.Instance.Gold >= gauntletCost;
                // Paid entry. The server request's result is then passed to draft(bool).
                ProxyButton.VerifySetButtonClickHandler( ButtonA, delegate () { StartGauntlet( true ); } );

                ButtonB.gameObject.SetActive( false );
                break;

            case GauntletState.EState.Drafting:
                ButtonA.gameObject.SetActive( true );
                // A missing draft state counts as an unfinished draft, so the button offers to
                // continue drafting.
                if ( gs.DraftState == null || !gs.DraftState.Done ) {
                    ButtonA.Text = Localization.Get( "Continue Draft" );
                    ProxyButton.VerifySetButtonClickHandler( ButtonA, delegate () { ContinueDraft(); } );
                }
                else {
                    ButtonA.Text = Localization.Get( "Edit Deck" );
                    ProxyButton.VerifySetButtonClickHandler( ButtonA, delegate () { EditDeck(); } );
                }

				ButtonA.Instance.Interactable = true;

	            ButtonB.gameObject.SetActive( false );
                break;

            case GauntletState.EState.OnDeck:
                ButtonA.gameObject.SetActive( true );
                // Names the next fight by its number gs.Stage + 1, matching the node label, so
                // Stage 0 becomes Fight1. The button is enabled only when the deck is valid.
                ButtonA.Text = Localization.GetFormatted( "Next Battle", Localization.Get( string.Format( "GauntletNode_Fight{0}", gs.Stage + 1 ) ) );
				ButtonA.Instance.Interactable = gs.IsDeckValid;
                ProxyButton.VerifySetButtonClickHandler( ButtonA, delegate () { NextBattle(); } );

                ButtonB.Text = Localization.Get( "Edit Deck" );
				ButtonB.Instance.Interactable = true;
                ProxyButton.VerifySetButtonClickHandler( ButtonB, delegate () { EditDeck(); } );
                ButtonB.gameObject.SetActive( true );
                showButtonB = true;

                break;

            case GauntletState.EState.InCombat:
                ButtonA.gameObject.SetActive( true );
                ButtonA.Text = Localization.Get( "Continue Battle" );
				ButtonA.Instance.Interactable = true;
                ProxyButton.VerifySetButtonClickHandler( ButtonA, delegate () { ContinueBattle(); } );

                ButtonB.gameObject.SetActive( false );
                showButtonB = false;

                break;

			// Both action buttons are hidden, but showButtonB is set so the rewards button
			// appears.
			case GauntletState.EState.Complete:
				ButtonA.gameObject.SetActive( false );
				ButtonB.gameObject.SetActive( false );
				showButtonB = true;
				break;
        }

        // Rewards/quit button
        if ( XDebug.Verify( RewardsButton != null ) ) {
	        ProxyButton.VerifySetButtonActive( RewardsButton, showButtonB );
	        ProxyButton.VerifySetButtonInteractable( RewardsButton, showButtonB );
	        // Once the run is complete the button collects rewards. It reads "Collect Reward"
	        // after at least one stage (Stage > 0) and "End Gauntlet" otherwise. Before completion
	        // it becomes an abandon button whose confirmation leads into the same CollectReward
	        // path.
	        if ( gs.State == GauntletState.EState.Complete ) {
		        ProxyButton.VerifySetButtonClickHandler( RewardsButton, CollectReward );
		        RewardsButton.Text = gs.Stage > 0 ? "Collect Reward" : "End Gauntlet";
	        }
			else {
		        RewardsButton.Text = "Abandon Gauntlet";
		        ProxyButton.VerifySetButtonClickHandler( RewardsButton, delegate () {
			        // The panel stays disabled while the dialog is open. Cancel re-enables it, and
			        // OK hands control to CollectReward.
			        Interactable = false;
			        // gs is the state captured when UpdateState ran. The warning text depends on
			        // whether any stage has been passed.
			        GameDialog.Show( Localization.Get( gs.Stage > 0 ? "AbandonGauntletWarning" : "AbandonGauntletNoRewards" ), Localization.Get( "OK" ), delegate ( int tok ) {
				        GameDialog.Hide( tok );
				        CollectReward();
			        }, Localization.Get( "Cancel" ), delegate ( int tok ) {
				        GameDialog.Hide( tok );
				        Interactable = true;
			        }, 0.7f, 0.0f );
		        } );
	        }
        }

        // Button visibility and text changed in this pass, so the button container's layout is
        // rebuilt at once to size it correctly.
        if ( XDebug.Verify( ButtonA != null && ButtonA.transform.parent != null ) ) {
            var rt = ButtonA.transform.parent.GetComponent<RectTransform>();
            if ( rt != null ) {
                LayoutRebuilder.ForceRebuildLayoutImmediate( rt );
            }
        }

        if ( XDebug.Verify( LevelText != null ) ) {
            // The key is built from the level number, so level 2 reads "GauntletLevel_Name2".
            LevelText.text = Localization.Get( "GauntletLevel_Name" + gs.Level );
        }

        if ( XDebug.Verify( InstructionText != null ) ) {
            bool withLuckyCoin;
            // Estimates the trickle gold reward. The lucky-coin result picks the highlight or
            // lowlight colour injected into the instruction text.
            int goldReward = BaseGameMode.EstimateTrickleGoldReward( ClientController.Instance.GameSettings, ClientController.Instance.PlayerData, false, true, 1, out withLuckyCoin );
	        var ud = GameDatabase.UiData;
	        var color = withLuckyCoin ? ud.UiCostHighlightColor : ud.UiCostLowlightColor;

	        string key = "GauntletLevel_Instruction" + gs.Level;
	        InstructionText.text = Localization.GetFormatted( key, goldReward, color.ToHtmlColorString() );
        }

        if ( XDebug.Verify( CoinText != null ) ) {
            // Sums only the gold entries in escrow, and a null escrow gives 0. Escrowed gold of 50
            // and 25 plus a card shows 75.
            int goldReward = gs.RewardsEscrow?.Sum( r => r.type == Rewards.Type.Gold ? r.value.iValue : 0 ) ?? 0;
            CoinText.text = goldReward.ToString();
        }

        var level = MTSingleton<WorldDatabase>.Instance.gauntletdb.GetLevel( gs.Level );
        if ( level != null ) {
            // Lives
            if ( XDebug.Verify( LivesPanel != null && PipsPanel != null ) ) {
                // Lives are shown only if another bout remains and the level allows more than one
                // life. Pip k is visible if k < level.Lives and full if k < gs.Lives, so 3 level
                // lives with 2 remaining show full, full, empty. No more than 3 pips are ever
                // shown.
                if ( gs.HasNextBout && level.Lives > 1 ) {
                    LivesPanel.SetActive( true );

                    for ( var k = 0; k < MaxNumPips; k++ ) {
                        var t = PipsPanel.transform.Find( string.Format( "Pip{0}", k ) );
                        if ( XDebug.Verify( t != null ) ) {
                            SetupLifePip( t.gameObject, k < level.Lives, k < gs.Lives );
                        }
                    }
                }
                else {
                    LivesPanel.SetActive( false );
                }
            }
        }
        
        // done
        Interactable = true;
    }

    public override void Hide( bool immediate = false ) {
        base.Hide( immediate );
    }

    public void ClickBack() {
        // Closes the panel by clearing its modal state. A state reply still pending then fails the
        // modal check and is ignored.
        ModalStates.Instance.Clear( ModalState.MainMenuLoadInPanel, instance );
    }

    /// <summary>
    /// Called at the start of every action so a second click cannot start another request.
    /// UpdateState turns the buttons back on.
    /// </summary>
    private void disableButtons() {
        ButtonA.Instance.Interactable = false;
        ButtonB.Instance.Interactable = false;
    }

    public void StartGauntlet( bool gold ) {
        disableButtons();
        // If the start fails, draft(false) does nothing and the buttons stay disabled until the
        // next UpdateState.
        ClientController.Instance.StartGauntlet( gold, delegate ( bool success ) { draft( success ); } );
    }

    public void ContinueDraft() {
        disableButtons();
        draft( true );
    }

    public void EditDeck() {
        disableButtons();
        edit();
    }

    /// <summary>
    /// Runs the callback only when the caller supplied one.
    /// </summary>
    private static void doOnComplete( Action<bool> onComplete, bool value ) {
        if ( onComplete != null ) {
            onComplete( value );
        }
    }

    /// <summary>
    /// Sends the run's deck to the server. When not logged in nothing is sent and onComplete is
    /// never called. The reply counts as success only if it is a deck action with Value 1, and only
    /// then is SetDeck applied to the local state. The handler is registered first so its id can go
    /// into the outgoing message.
    /// </summary>
    public static void SendDeck( Action<bool> onComplete ) {
        if ( ClientController.Instance.IsLoggedIn ) {
            Deck deck = ClientController.Instance.GauntletState.Deck;
            if ( !XDebug.Verify( deck != null ) ) {
                return;
            }

            ulong id = ClientController.Instance.RegisterMessageHandler( null, delegate ( NetMessage untypedMessage, ResponseTable.CallbackContext callbackContext ) {
                var message = untypedMessage as GauntletAction_FeCl;
                bool success = message != null && message.Action == GauntletState.EAction.Deck && message.Value == 1;
                if ( success ) {
                    ClientController.Instance.GauntletState.SetDeck();
                }

                doOnComplete( onComplete, success );
            } );

            ClientController.Instance.Send( new GauntletActionSendDeck_ClFe( id, GauntletState.EAction.Deck, deck.Cards, deck.PlayerModifiers, deck.Name, deck.Art, deck.Cardback ) );
        }
    }

    /// <summary>
    /// Node index is gs.Stage + 1 because item 0 is the draft node. On success the list is locked,
    /// the node shows the opponent's art and plays its activation, and then the combat scene loads.
    /// On failure nothing changes and the buttons stay disabled.
    /// </summary>
    public void NextBattle() {
        disableButtons();
        if ( !XDebug.Verify( ClientController.Instance.HasGauntletState ) ) {
            return;
        }

        GauntletState gs = ClientController.Instance.GauntletState;
        if ( !XDebug.Verify( gs.IsDeckValid ) ) {
            return;
        }

        GauntletNode node = getNode( gs.Stage + 1 );
        if ( XDebug.Verify( node != null ) ) {
            ClientController.Instance.BeginGauntletBout(
                delegate ( bool success ) {
                    if ( success ) {
                        StagesScrollList.Interactable = false;

                        GUID art = gs.CurrentOpponentArt;
                        if ( XDebug.Verify( art != GUID.Invalid ) ) {
                            node.SetImage( art );
                        }

                        node.Activate( delegate () {
                            ClientController.Instance.LoadCombatScene( "Gauntlet" );
                        } );
                    }
                } );
        }
    }

    /// <summary>
    /// Asks the server to resume the current stage, and returns true once the request is sent. A
    /// ResumeGame reply is ignored without an assert. A next-bout reply installs the game setup,
    /// updates the stage and loads the combat scene. Any other reply reaches the "Unexpected
    /// response" check.
    /// </summary>
    private bool continueBout() {
        if ( !XDebug.Verify( ClientController.Instance.GauntletState != null ) || !XDebug.Verify( ClientController.Instance.GauntletState.InCombat ) ) {
            return false;
        }
        if ( XDebug.Verify( ClientController.Instance.IsLoggedIn ) ) {
            ulong id = ClientController.Instance.RegisterMessageHandler( this, delegate ( NetMessage untypedMessage, ResponseTable.CallbackContext callbackContext ) {
                switch ( untypedMessage.EMessage ) {
                    case EMessage.ResumeGame:
                        return;

                    case EMessage.GauntletAction: {
                        var message = untypedMessage as GauntletActionNextBout_FeCl;
                        if ( message != null && message.Action == GauntletState.EAction.Next && message.GameSetup != null &&
                             message.Stage != null && ClientController.Instance.GauntletState != null ) {
                            ClientController.Instance.SetGameSetup( message.GameSetup );
                            ClientController.Instance.GauntletState.HandleNextBout( message.Stage );

                            ClientController.Instance.LoadCombatScene( "Gauntlet" );
                            return;
                        }

                        break;
                    }
                }

                XDebug.Verify( false, "Unexpected response" );
            } );

            ClientController.Instance.Send( new GauntletAction_ClFe( id, GauntletState.EAction.Continue, ClientController.Instance.GauntletState.Stage ) );
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same node mapping as NextBattle. The continue request is sent only after the node's
    /// activation finishes, with the list locked meanwhile.
    /// </summary>
    public void ContinueBattle() {
        disableButtons();
        if ( !XDebug.Verify( ClientController.Instance.HasGauntletState ) ) {
            return;
        }

        GauntletState gs = ClientController.Instance.GauntletState;
        if ( !XDebug.Verify( gs.InCombat ) ) {
            return;
        }

        GauntletNode node = getNode( gs.Stage + 1 );
        if ( XDebug.Verify( node != null ) ) {
            StagesScrollList.Interactable = false;
            node.Activate( delegate () { continueBout(); } );
        }
    }

    /// <summary>
    /// Opens with the coin-limit warning for the escrowed gold. Declining re-enables the panel.
    /// Accepting sends a CollectReward request. Its reply applies any rewards and shows the rewards
    /// screen. Only after that screen completes is the state reset, the in-progress flag cleared
    /// and the panel refreshed to its entry state.
    /// </summary>
    private void CollectReward() {
        XDebug.Log("Collect reward");

        if ( !XDebug.Verify( ClientController.Instance.HasGauntletState ) ) {
            return;
        }

        GauntletState gs = ClientController.Instance.GauntletState;

        int goldReward = CoinLimitWarning.CalculateGoldRewardMax( gs.RewardsEscrow );
        // The parent is null when no MainMenu2 instance exists, and the null is passed on as is.
        CoinLimitWarning.ShowIfNeeded( goldReward, SceneSingleton<MainMenu2>.Instance?.LoadInPanelParent, continueAnyway => {
            if ( continueAnyway ) {
                disableButtons();
                if ( XDebug.Verify( ClientController.Instance.IsLoggedIn ) ) {
                    ulong id = ClientController.Instance.RegisterMessageHandler( this, delegate ( NetMessage untypedMessage, ResponseTable.CallbackContext callbackContext ) {
                        switch ( untypedMessage.EMessage ) {
                            case EMessage.GauntletAction: {
                                var message = untypedMessage as GauntletActionRewards_FeCl;
                                if ( XDebug.Verify( message != null ) ) {
                                    if ( message.Rewards != null && message.Rewards.Count > 0 ) {
                                        ClientController.Instance.ApplyRewards( message.Rewards, MatchType.Gauntlet );
                                    }

                                    showRewards( "No Rewards", message.Rewards, delegate () {
                                    	SceneSingleton<RewardsController>.Instance.Hide();

                                        gs.Reset( "collect rewards" );
                                        ClientController.Instance.SetPlayerDataFlag( PlayerDataStatusFlags.GauntletInProgress, false );
                                        UpdateState();
                                    } );

                                    return;
                                }
                                break;
                            }
                        }

                        XDebug.Verify( false, "Unexpected response" );
                    } );

                    ClientController.Instance.Send( new GauntletAction_ClFe( id, GauntletState.EAction.CollectReward, 0 ) );
                    return;
                }
            }
            else {
                Interactable = true;
            }
        } );
    }

    private void showRewards( string noRewardsText, Rewards rewards, Action onRewardsComplete ) {
        RewardsController.InstantiateAndShow( noRewardsText, rewards, onRewardsComplete );
    }

    /// <summary>
    /// On the first edit the deck is built from the draft and given the favourite cardback. Later
    /// edits reuse gs.Deck. The current scene is pushed before the editor opens, and editDone runs
    /// when the editor finishes.
    /// </summary>
    private void edit() {
        GauntletState gs = ClientController.Instance.GauntletState;
        if ( XDebug.Verify( gs != null && ( gs.DraftState != null || gs.Deck != null ) ) ) {
            if ( gs.Deck == null ) {
                gs.Deck = gs.DraftState.ConstructDeck();
                gs.Deck.Cardback = ClientController.Instance.FavoriteCardback;
            }

            ClientController.Instance.PushScene( "MainMenu2", "Gauntlet" );
            ClientController.Instance.ShowEditor( new EditorSettings( "Title_GauntletEdit", gs.Relics, gs.Collection, gs.Deck, EditorFlags, (uint)gs.MinDeckSize, delegate ( DeckEditorUi ui ) { editDone( ui ); } ) );
        }
    }

    /// <summary>
    /// Called by the draft scene when the draft ends. It builds the deck the same way as edit, but
    /// opens the editor only if the draft UI is present.
    /// </summary>
    private void draftDone( Draft draftUi ) {
        GauntletState gs = ClientController.Instance.GauntletState;
        if ( XDebug.Verify( gs != null && ( gs.DraftState != null || gs.Deck != null ) ) ) {
            if ( gs.Deck == null ) {
                gs.Deck = gs.DraftState.ConstructDeck();
                gs.Deck.Cardback = ClientController.Instance.FavoriteCardback;
            }

            if ( XDebug.Verify( draftUi != null ) ) {
                ClientController.Instance.PushScene( "MainMenu2", "Gauntlet" );
                ClientController.Instance.ShowEditor( new EditorSettings( "Title_GauntletEdit", gs.Relics, gs.Collection, gs.Deck, EditorFlags, (uint)gs.MinDeckSize, delegate ( DeckEditorUi ui ) { editDone( ui ); } ) );
            }
        }
    }

    /// <summary>
    /// An invalid deck shows a dialog naming the minimum size and is not sent. A valid deck is
    /// sent, and on success with an editor present the gauntlet scene is pushed and loaded again.
    /// </summary>
    private static void editDone( DeckEditorUi editorUi ) {
        GauntletState gs = ClientController.Instance.GauntletState;
        if ( !XDebug.Verify( gs != null && gs.Deck != null ) ) {
            return;
        }

        if ( !gs.IsDeckValid ) {
            GameDialog.Show( Localization.GetFormatted( "InvalidDraftDeck", gs.MinDeckSize ) );
            return;
        }

        SendDeck( delegate ( bool success ) {
            if ( success && editorUi != null ) {
                ClientController.Instance.PushScene( "MainMenu2", "Gauntlet" );
	            ClientController.Instance.LoadLastScene();
            }
        } );
    }

    /// <summary>
    /// A finished draft goes straight to the editor. Otherwise the draft scene loads, calling
    /// draftPick after each pick and draftDone at the end.
    /// </summary>
    private void draft() {
        if ( !XDebug.Verify( ClientController.Instance.HasGauntletState ) ) {
            return;
        }

        GauntletState gs = ClientController.Instance.GauntletState;
        if ( !XDebug.Verify( gs.DraftState != null ) ) {
            return;
        }

        if ( gs.DraftState.Done ) {
            edit();
        }
        else {
            ClientController.Instance.LoadDraft( gs.DraftState, "Gauntlet", null, "Title_GauntletDraft", draftPick, draftDone );
        }
    }

    // Online the server keeps the run's draft (the draft sends each pick).
    private static void draftPick() {
        // In stand-alone mode there is no server copy, so the draft is saved locally after every
        // pick.
        if ( ClientController.Instance.IsStandAlone ) {
            _ = ClientController.Instance.GauntletState;
            ClientController.Instance.SaveLocal( false, true );
        }
    }

    /// <summary>
    /// After a successful start, the list is locked and node 0 plays its activation before the
    /// draft opens. A failed start does nothing.
    /// </summary>
    private void draft( bool success ) {
        if ( success ) {
            GauntletNode node = getNode( 0 );
            if ( XDebug.Verify( node != null ) ) {
                StagesScrollList.Interactable = false;
                node.Activate( delegate () { draft(); } );
            }
        }
    }

    /// <summary>
    /// Index 0 is the draft node and index n is battle stage n − 1. Returns null when the list is
    /// missing or the item is not a GauntletNode.
    /// </summary>
    private GauntletNode getNode( int index ) {
        if ( !XDebug.Verify( StagesScrollList != null ) ) {
            return null;
        }

        return StagesScrollList.GetItem( index ) as GauntletNode;
    }
}
}

/*
 * Drives the arena screen of the main menu. It asks ClientController for the player's arena run
 * and rebuilds a scroll list of one draft node and nine fight nodes from that state. It also sets
 * the two action buttons, the rewards button and the win-loss record to match the run's phase.
 * Clicks move the run forward: an entry fee starts it, the draft and deck editor open through
 * ClientController with callbacks back into this class, a finished deck is sent to the server, and
 * the next battle opens MatchPanel and queues a bout under matchToken. Collecting or abandoning
 * requests rewards, resets the local arena state and shows the panel again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class ArenaPanel : XBandPanel<ArenaPanel>
    {
        public Text InstructionText;
        public ProxyButton ButtonA;
        public ProxyButton ButtonB;
        public ProxyButton BackButton;
        public XScrollList StagesScrollList;
        public GameObject RecordPanel;
        public Text RecordText;
        /// <summary>
        /// Point size used in the rich-text size tag that generateDoubleLineButtonText wraps around
        /// a button's second line.
        /// </summary>
        public int DetailTextSize = 48;
        public Texture2D DraftImage;
        /// <summary>
        /// Placeholder portraits for fights that have no opponent yet. UpdateState picks a slot by
        /// taking the stage number modulo the array length, so any non-empty length works.
        /// </summary>
        public Texture2D[] UnknownAntagonistImage = new Texture2D[9];
        /// <summary>
        /// Passed to StagesScrollList.ScrollIntoView when the list scrolls to the current node.
        /// </summary>
        public float ScrollVelocity = 0.05f;
        public ProxyButton RewardsButton;
        /// <summary>
        /// Applied as both arguments of SetLabelFontSize on won and lost fight nodes, which show
        /// the opponent's name.
        /// </summary>
        public int OpponentNameFontSize = 16;

        public MatchPanel       MatchPanelInstance;
        public LerpToggleCanvasGroup MatchPanelLerpToggle;

        /// <summary>
        /// Token of the arena bout requested in NextBattle. A value of 0 means no bout is pending;
        /// cancelMatch resets it to 0 after unregistering its handler.
        /// </summary>
        private           ulong     matchToken;
        private MatchType matchType = MatchType.Arena;

        /// <summary>
        /// True only while ClientController exists and its match queue is for this panel's match
        /// type. Show and cancelMatch use it to tell whether an arena search is still running.
        /// </summary>
        public bool IsMatchmaking
        {
            get
            {
                return GlobalSingleton<ClientController>.IsInstantiated &&
                       GlobalSingleton<ClientController>.Instance.MatchQueueMatchType == matchType;
            }
        }

        /// <summary>
        /// Constant false, passed to MatchPanelInstance.Init, so the match panel opened here is set
        /// up without AI matches.
        /// </summary>
        public bool AllowAiMatch
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Constant false, passed to MatchPanelInstance.Init alongside AllowAiMatch.
        /// </summary>
        public bool AllowExpandedWindow
        {
            get
            {
                return false;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // The rewards and back buttons start hidden. UpdateState shows the rewards button
            // later, once the arena state says a run is active or complete.
            ProxyButton.VerifySetButtonActive(this.RewardsButton, false);
            ProxyButton.VerifySetButtonActive(this.BackButton, false);
        }

        protected override void Start()
        {
            if (XDebug.Verify(StagesScrollList != null && StagesScrollList.Content != null))
            {
                // Widens the scroll content to the panel's Width and keeps its current height, so
                // the stage nodes are laid out across the full panel.
                StagesScrollList.Content.sizeDelta = new Vector2(Width, StagesScrollList.Content.sizeDelta.y);
            }

            if (XDebug.Verify(this.InstructionText != null))
            {
                this.InstructionText.text = Localization.Get(string.Format("Arena_Instruction"));
            }

            // The base Start runs only after the list width and instruction text are set.
            base.Start();
        }

        private string generateDoubleLineButtonText(string textA, string textB)
        {
            // For example, textA "A", textB "B" and DetailTextSize 48 give "A <size=48>B</size>",
            // so the second part renders at its own point size.
            return $"{textA} <size={this.DetailTextSize}>{textB}</size>";
        }

        public override void Show(bool immediate = false, object param = null)
        {
            base.Show(immediate, param);
            // Removing the handler before adding it keeps exactly one subscription. Without this,
            // calling Show twice without Hide would run onMatchMakingDataChanged twice per event.
            GlobalSingleton<ClientController>.Instance.OnMatchMakingDataChanged -=
                onMatchMakingDataChanged;
            GlobalSingleton<ClientController>.Instance.OnMatchMakingDataChanged +=
                onMatchMakingDataChanged;
            // Both action buttons stay disabled until UpdateState runs from the arena state
            // callback and sets them again.
            enableButtons(false);
            // With no arena state loaded yet, the list is cleared and placeholder entry buttons
            // show both fees but cannot be clicked. The screen looks complete while the request is
            // in flight.
            if (!GlobalSingleton<ClientController>.Instance.HasArenaState)
            {
                this.StagesScrollList.ClearItems();
                RecordPanel.SetActive(false);

                ProxyButton.VerifySetButtonActive(this.RewardsButton, false);

                int feeG =  GlobalSingleton<ClientController>.Instance.GameSettings.ArenaEntryFeeGold;
                this.ButtonA.Text =
                    generateDoubleLineButtonText(Localization.Get("Enter Arena"), Localization.GetFormatted("Enter Arena Gold", feeG));
                ProxyButton.VerifySetButtonInteractable(this.ButtonA, false);
                this.ButtonA.gameObject.SetActive(true);

                int feeM = GlobalSingleton<ClientController>.Instance.GameSettings.ArenaEntryFeeMythril;
                this.ButtonB.Text   =
                    generateDoubleLineButtonText(Localization.Get("Enter Arena"), Localization.GetFormatted("Enter Arena Mythril", feeM));
                ProxyButton.VerifySetButtonInteractable(this.ButtonB, false);
                this.ButtonB.gameObject.SetActive(true);
            }

            // This request ends in UpdateState, which replaces everything set above once the state
            // arrives.
            retrieveArenaState();

            this.MatchPanelLerpToggle.SetGameObjectActive(true);
            // SnapTo jumps the match panel straight to open or closed with no transition,
            // depending on whether an arena search is already running when the panel appears.
            this.MatchPanelLerpToggle.SnapTo(IsMatchmaking ? 1 : 0);

            if (IsMatchmaking)
            {
                // An ongoing search re-attaches the match panel. The second callback argument is
                // null here, while NextBattle passes onBackClickedMatch. Replaying a StatusUpdate
                // then brings the panel's display up to date with the queue.
                this.MatchPanelInstance.Init(matchType,
                    null,
                    null,
                    cancelMatch,
                    allowAiMatch: AllowAiMatch,
                    allowExpandedWindow: AllowExpandedWindow);
                this.MatchPanelInstance.Show(true);
                this.MatchPanelInstance.SetSelectedDeckText(null);
                onMatchMakingDataChanged(ClientController.MatchMakingEvent.StatusUpdate, matchType);
            }
            
        }

        private void retrieveArenaState()
        {
            // The callback checks the panel still exists and the main-menu modal state is still
            // active for the instance captured here. If either fails, UpdateState is skipped, so a
            // late reply after the panel closed changes nothing.
            var capturedInstance = ArenaPanel.instance; // this may be destroyed by the time we get callback,
            GlobalSingleton<ClientController>.Instance.RetrieveArenaState(() =>
            {
                if (!ArenaPanel.IsInstantiated || !ModalStates.Instance.IsActive(ModalState.MainMenuLoadInPanel, capturedInstance))
                {
                    return;
                }
                UpdateState();
            });
        }

        /// <summary>
        /// Rebuilds the whole screen from ClientController.ArenaState in order: the stage list, the
        /// action buttons per run state, the rewards button, the layout, and the record text.
        /// Nothing is done if no state is loaded.
        /// </summary>
        private void UpdateState()
        {
            var arenaState = GlobalSingleton<ClientController>.Instance.ArenaState;
            if (!XDebug.Verify(arenaState != null))
            {
                return;
            }

            if (XDebug.Verify(StagesScrollList != null))
            {
                XDebug.Verify(StagesScrollList.ListItemPrefab != null);

                // List item 0 is the draft or edit-deck node, and items 1 to 9 are fights. Item i
                // shows stage i - 1 of arenaState.Stages.
                const int numFightStages = 9;

                StagesScrollList.ClearItems();
                StagesScrollList.Reserve(1 + numFightStages);
                // While drafting, the first node is labelled as the draft; in every other state it
                // is labelled as deck editing.
                var         draftStageName = arenaState.State == ArenaState.EState.Drafting ? "GauntletNode_Draft" : "GauntletNode_EditDeck";
                GauntletNode node          = StagesScrollList.AddItem(Localization.Get(draftStageName), 0) as GauntletNode;
                if (XDebug.Verify(node != null && DraftImage != null))
                {
                    node.SetImage(this.DraftImage);
                }

                for (int i = 1; i <= numFightStages; i++)
                {
                    string nodeName = string.Format("GauntletNode_Fight{0}", i);
                    node = StagesScrollList.AddItem(Localization.Get(nodeName), i) as GauntletNode;
                    // Item i takes placeholder slot i modulo the array length; with 9 slots, item
                    // 9 takes slot 0. For stages still in state None, the second loop below
                    // replaces this image with slot (i - 1) modulo the length.
                    if (XDebug.Verify(node != null && this.UnknownAntagonistImage[i % this.UnknownAntagonistImage.Length] != null))
                    {
                        node.SetImage(this.UnknownAntagonistImage[i % this.UnknownAntagonistImage.Length]);
                    }
                }

                GauntletNode                node2Scroll   = null;
                IReadOnlyList<XScrollListItem> scrollListItems = StagesScrollList.Items;
                node = scrollListItems[0] as GauntletNode;
                if (XDebug.Verify(node != null))
                {
                    // Icon style 1 is used for every state declared after BonusDraft in
                    // ArenaState.EState, and style 0 otherwise. This depends on the enum's
                    // declaration order.
                    node.SetIcon((GauntletNode.IconStyle) (arenaState.State > ArenaState.EState.BonusDraft ? 1 : 0));
                    node.Interactable = (arenaState.State == ArenaState.EState.Drafting)
                                        || (arenaState.State == ArenaState.EState.BonusDraft)
                                        || (arenaState.State == ArenaState.EState.OnDeck);
                    var alreadyDrafted = (arenaState.State == ArenaState.EState.Drafting) && (arenaState.DraftState != null) && arenaState.DraftState.Done;
                    // Drafting and BonusDraft make the first node continue the draft, and OnDeck
                    // makes it open the editor. ContinueDraft itself goes to the editor once the
                    // draft is done, which covers alreadyDrafted.
                    if (((arenaState.State == ArenaState.EState.Drafting) || (arenaState.State == ArenaState.EState.BonusDraft)) || alreadyDrafted)
                    {
                        node.SetClickAction(() => { ContinueDraft(); });
                    }
                    else if ((arenaState.State == ArenaState.EState.OnDeck) || alreadyDrafted)
                    {
                        node.SetClickAction(() => { EditDeck(); });
                    }

                    // The list scrolls to the first node by default. The current fight node
                    // replaces it below when a battle is ready.
                    node2Scroll = node;
                }

                for (int i = 1; i < scrollListItems.Count; i++)
                {
                    int index = i - 1;
                    node = scrollListItems[i] as GauntletNode;
                    if (XDebug.Verify(node != null))
                    {
                        var        state = ArenaState.ArenaStage.EState.None;
                        GUID       art   = GUID.Invalid;
                        string     name  = null;
                        // Missing or null stage data leaves the node in state None with an invalid
                        // art GUID and no name, so it is drawn as a locked placeholder.
                        if (arenaState.Stages != null)
                        {
                            if (XDebug.Verify(index < arenaState.Stages.Length) && arenaState.Stages[index] != null)
                            {
                                state = arenaState.Stages[index].State;
                                art   = arenaState.Stages[index].Art;
                                name  = arenaState.Stages[index].Name;
                            }
                        }

                        switch (state)
                        {
                        case ArenaState.ArenaStage.EState.None:
                            int newIndex = index % this.UnknownAntagonistImage.Length;
                            if (XDebug.Verify(this.UnknownAntagonistImage != null
                                              && this.UnknownAntagonistImage.Length != 0
                                              && this.UnknownAntagonistImage[newIndex] != null))
                            {
                                node.SetImage(this.UnknownAntagonistImage[newIndex]);
                            }

                            node.SetIcon(GauntletNode.IconStyle.None);
                            // Only the fight whose stage index equals arenaState.Stage becomes
                            // clickable, and only while OnDeck. For example, Stage 2 unlocks item
                            // 3, which is also the node NextBattle looks up with getNode(Stage +
                            // 1).
                            if (arenaState.State == ArenaState.EState.OnDeck && arenaState.Stage == index)
                            {
                                node.Interactable = true;
                                node.SetClickAction(() => { NextBattle(); });
                                node2Scroll = node;
                            }
                            else
                            {
                                node.Interactable = false;
                                node.SetClickAction(null);
                            }

                            break;
                        case ArenaState.ArenaStage.EState.InProgress:
                            // A stage still marked InProgress is not expected when the list is
                            // built. It is reported through XDebug.Verify and its node is left as
                            // the first loop made it.
                            XDebug.Verify(false);
                            break;
                        // Finished fights show the opponent's art and name with a won or lost
                        // icon, and can no longer be clicked.
                        case ArenaState.ArenaStage.EState.Won:
                            node.SetImage(art);
                            node.SetIcon(GauntletNode.IconStyle.Won);
                            node.SetLabel(name);
                            node.SetLabelFontSize(this.OpponentNameFontSize, this.OpponentNameFontSize);
                            node.Interactable = false;
                            node.SetClickAction(null);
                            break;
                        case ArenaState.ArenaStage.EState.Lost:
                            node.SetImage(art);
                            node.SetIcon(GauntletNode.IconStyle.Lose);
                            node.SetLabel(name);
                            node.SetLabelFontSize(this.OpponentNameFontSize, this.OpponentNameFontSize);
                            node.Interactable = false;
                            node.SetClickAction(null);
                            break;
                        default:
                            break;
                        }
                    }
                }

                // ScrollIntoView moves the list to the chosen node at ScrollVelocity: the draft
                // node, or the next fight when one is ready.
                if (node2Scroll != null)
                {
                    StagesScrollList.ScrollIntoView(node2Scroll, this.ScrollVelocity);
                }
            }

            if (!XDebug.Verify(ButtonA != null && ButtonB != null))
            {
                return;
            }

            // Set in every state where the run has begun (BonusDraft, OnDeck, Complete). It
            // controls whether the rewards button is shown and can be clicked. States None,
            // Expired and Drafting leave it false.
            bool rewardsAreButtonsA = false;
            switch (arenaState.State)
            {
            // With no run, or an expired one, both buttons offer entry. Each is clickable only if
            // the player holds at least that fee, for example 150 gold against a 100 fee.
            // StartArena(true) pays gold and StartArena(false) pays mythril.
            case ArenaState.EState.None:
            case ArenaState.EState.Expired:
                int goldFee = GlobalSingleton<ClientController>.Instance.GameSettings.ArenaEntryFeeGold;
                this.ButtonA.Text  = generateDoubleLineButtonText(Localization.Get("Enter Arena"), Localization.GetFormatted("Enter Arena Gold", goldFee));
                this.ButtonA.Instance.Interactable = GlobalSingleton<ClientController>.Instance.Gold >= goldFee;
                ProxyButton.VerifySetButtonClickHandler(this.ButtonA, () => StartArena(true));
                this.ButtonA.gameObject.SetActive(true);
                
                int mythFee = GlobalSingleton<ClientController>.Instance.GameSettings.ArenaEntryFeeMythril;
                this.ButtonB.Text   = generateDoubleLineButtonText(Localization.Get("Enter Arena"), Localization.GetFormatted("Enter Arena Mythril", mythFee));
                this.ButtonB.Instance.Interactable = GlobalSingleton<ClientController>.Instance.Mythril >= mythFee;
                ProxyButton.VerifySetButtonClickHandler(this.ButtonB, () => StartArena(false));
                this.ButtonB.gameObject.SetActive(true);
                break;

            case ArenaState.EState.Drafting:
                // A missing or unfinished draft keeps the label on continuing the draft. A
                // finished draft switches the button to the deck editor.
                if (arenaState.DraftState == null || !arenaState.DraftState.Done)
                {
                    this.ButtonA.Text = Localization.Get("Continue Draft");
                    ProxyButton.VerifySetButtonClickHandler(this.ButtonA, () => ContinueDraft());
                }
                else
                {
                    this.ButtonA.Text = Localization.Get("Edit Deck");
                    ProxyButton.VerifySetButtonClickHandler(this.ButtonA, () => EditDeck());
                }

                this.ButtonA.Instance.Interactable = true;
                this.ButtonA.gameObject.SetActive(true);
                this.ButtonB.gameObject.SetActive(false);
                break;

            case ArenaState.EState.BonusDraft:
                this.ButtonA.Text       = Localization.Get("Bonus Draft");
                this.ButtonA.Instance.Interactable = true;
                ProxyButton.VerifySetButtonClickHandler(this.ButtonA, () => ContinueDraft());
                this.ButtonA.gameObject.SetActive(true);
                this.ButtonB.gameObject.SetActive(false);
                rewardsAreButtonsA = true;
                break;

            case ArenaState.EState.OnDeck:
                // The label names the next fight by its 1-based number: Stage 0 gives
                // "GauntletNode_Fight1". The button stays disabled until the arena deck is valid.
                var nextBattleId = Localization.Get(string.Format("GauntletNode_Fight{0}", arenaState.Stage + 1));
                this.ButtonA.Text = Localization.GetFormatted("Next Battle", nextBattleId);
                this.ButtonA.Instance.Interactable = arenaState.IsDeckValid;
                ProxyButton.VerifySetButtonClickHandler(this.ButtonA, () => NextBattle());
                this.ButtonA.gameObject.SetActive(true);

                this.ButtonB.Text       = Localization.Get("Edit Deck");
                this.ButtonB.Instance.Interactable = true;
                ProxyButton.VerifySetButtonClickHandler(this.ButtonB, () => EditDeck());
                this.ButtonB.gameObject.SetActive(true);
                rewardsAreButtonsA = true;
                break;
            case ArenaState.EState.Complete:
                this.ButtonA.gameObject.SetActive(false);
                this.ButtonB.gameObject.SetActive(false);
                rewardsAreButtonsA = true;
                break;
            }

            if (XDebug.Verify(this.RewardsButton != null))
            {
                ProxyButton.VerifySetButtonActive(this.RewardsButton, rewardsAreButtonsA);
                ProxyButton.VerifySetButtonInteractable(this.RewardsButton, rewardsAreButtonsA);

                // A completed run offers collection, labelled by whether any fight was won. In any
                // other active state the same button abandons the run: it shows a confirmation
                // dialog, and OK runs CollectReward too.
                if (arenaState.State == ArenaState.EState.Complete)
                {
                    ProxyButton.VerifySetButtonClickHandler(this.RewardsButton, CollectReward);
                    this.RewardsButton.Text = arenaState.Wins > 0
                                               ? "Collect Reward"
                                               : "End Arena";
                }
                else
                {
                    this.RewardsButton.Text = "Abandon Arena";

                    ProxyButton.VerifySetButtonClickHandler(this.RewardsButton, () =>
                    {
                        // The panel is locked while the dialog is open. Cancel unlocks it here;
                        // the OK path unlocks it in CollectReward, once the reward response
                        // arrives or the coin warning is declined.
                        Interactable = false;

                        GameDialog.Show(
                            Localization.Get(arenaState.Wins > 0 ? "AbandonArenaWarning" : "AbandonArenaNoRewards"), 
                            Localization.Get("OK"), tok => { GameDialog.Hide(tok); CollectReward(); },
                            Localization.Get("Cancel"), tok =>
                            {
                                GameDialog.Hide(tok);
                                Interactable = true;
                            }, .7f, 0);
                    });
                }
            }

            if (XDebug.Verify(ButtonA != null && ButtonA.transform.parent != null))
            {
                var rectTransform = ButtonA.transform.parent.GetComponent<RectTransform>();
                if (rectTransform != null)
                {
                    // Rebuilds the buttons' parent layout immediately, so text and visibility
                    // changes made above are measured in this frame rather than at the next layout
                    // pass.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
                }
            }

            if (XDebug.Verify(RecordPanel != null && RecordText != null))
            {
                if (arenaState?.InProgress == true)
                {
                    RecordPanel.SetActive(true);
                    // Each count is clamped to 0–9, and ties are the stages played minus wins and
                    // losses. For example, Stage 5, Wins 3 and Losses 1 give ties 1 and "3-1-1".
                    // Stage 4 with the same record gives ties 0 and "3-1".
                    var wins   = XMath.Clamp(arenaState.Wins, 0, 9);
                    var losses = XMath.Clamp(arenaState.Losses, 0, 9);
                    var ties   = XMath.Clamp(arenaState.Stage - wins - losses, 0, 9);
                    var format = ties == 0 ? "{0}-{1}" : "{0}-{1}-{2}";
                    RecordText.text = string.Format(format, wins, losses, ties);
                }
                else
                {
                    RecordPanel.SetActive(false);
                }
            }
        }

        public override void Hide(bool immediate = false)
        {
            base.Hide(immediate);
            // The controller may already be gone during teardown, so the handler is removed only
            // when the singleton still exists.
            if (GlobalSingleton<ClientController>.IsInstantiated)
            {
                GlobalSingleton<ClientController>.Instance.OnMatchMakingDataChanged -=
                    onMatchMakingDataChanged;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (GlobalSingleton<ClientController>.IsInstantiated)
            {
                GlobalSingleton<ClientController>.Instance.OnMatchMakingDataChanged -=
                    onMatchMakingDataChanged;
            }
        }

        private void onBackClicked()
        {
            // Closes the main-menu modal state that this panel instance holds.
            ModalStates.Instance.Clear(ModalState.MainMenuLoadInPanel, instance);
        }

        /// <summary>
        /// Affects only ButtonA and ButtonB; the rewards button and the stage list keep their own
        /// state.
        /// </summary>
        private void enableButtons(bool value)
        {
            this.ButtonA.Instance.Interactable = value;
            this.ButtonB.Instance.Interactable = value;
        }

        public void StartArena(bool gold)
        {
            enableButtons(false);
            // The controller reports whether the paid start succeeded, and draft(bool) decides
            // whether to open the draft.
            GlobalSingleton<ClientController>.Instance.StartArena(gold, success => draft(success));
        }

        public void ContinueDraft()
        {
            enableButtons(false);
            draft(true);
        }

        public void EditDeck()
        {
            enableButtons(false);
            edit();
        }

        private static void doOnComplete(System.Action<bool> onComplete, bool value)
        {
            if (onComplete != null)
            {
                onComplete(value);
            }
        }

        /// <summary>
        /// Sends the run's current deck under a fresh response token. onComplete receives true only
        /// when the reply is an ArenaAction_FeCl for the Deck action with Value 1; the local state
        /// then moves to OnDeck. If there is no deck, it returns without sending and without
        /// calling onComplete.
        /// </summary>
        public static void SendDeck(System.Action<bool> onComplete)
        {
            Deck deck = GlobalSingleton<ClientController>.Instance.ArenaState.Deck;
            if (!XDebug.Verify(deck != null))
            {
                return;
            }

            var token = GlobalSingleton<ClientController>.Instance.RegisterMessageHandler(null, (untypedMessage, callbackContext) =>
            {
                var response = untypedMessage as ArenaAction_FeCl;
                var success = (response != null && response.Action == ArenaState.EAction.Deck && response.Value == 1);
                if (success)
                {
                    GlobalSingleton<ClientController>.Instance.ArenaState.OnDeck();
                }

                doOnComplete(onComplete, success);
            });
            GlobalSingleton<ClientController>.Instance.Send(new ArenaActionSendDeck_ClFe(token, ArenaState.EAction.Deck, deck.Cards, deck.PlayerModifiers, deck.Name, deck.Art, deck.Cardback));
        }

        /// <summary>
        /// Needs a loaded arena state and a valid deck. It then opens the match panel with its
        /// intro and registers matchResponseFromServer under a new token before BeginArenaBout, so
        /// replies sent with that token reach this panel.
        /// </summary>
        public void NextBattle()
        {
            if (!XDebug.Verify(GlobalSingleton<ClientController>.Instance.HasArenaState))
            {
                return;
            }

            var arenaState = GlobalSingleton<ClientController>.Instance.ArenaState;
            if (!XDebug.Verify(arenaState.IsDeckValid))
            {
                return;
            }

            enableButtons(false);
            if (XDebug.Verify(getNode(arenaState.Stage + 1) != null))
            {
                this.MatchPanelInstance.Init(matchType, null, onBackClickedMatch, cancelMatch, allowAiMatch: AllowAiMatch, allowExpandedWindow: AllowExpandedWindow);
                this.MatchPanelInstance.Show(true);
                this.MatchPanelInstance.ShowIntro();
                this.MatchPanelInstance.SetSelectedDeckText(null);
                matchToken = GlobalSingleton<ClientController>.Instance.GetResponseToken();
                GlobalSingleton<ClientController>.Instance.RegisterMessageHandler(this, matchToken, (untypedResponse, callbackContext) => matchResponseFromServer(untypedResponse, callbackContext));
                GlobalSingleton<ClientController>.Instance.BeginArenaBout(matchToken);
            }
        }

        private void reregisterMatchHandler()
        {
            // Registers again only while a bout token is still held; after cancelMatch zeroes the
            // token, replies are ignored.
            if (this.matchToken != 0)
            {
                GlobalSingleton<ClientController>.Instance.RegisterMessageHandler(this, this.matchToken, (untypedResponse, callbackContext) => matchResponseFromServer(untypedResponse, callbackContext));
            }
        }
        
        private void onBackClickedMatch()
        {
            // Closes the match panel through its toggle. The matchmaking state is left as it is.
            this.MatchPanelLerpToggle.IsOn = false;
        }

        /// <summary>
        /// Leaves the arena queue if a search is running. If a bout token is held, it also
        /// re-enables the action buttons, drops the token's handler and resets matchToken to 0, so
        /// later replies no longer reach this panel.
        /// </summary>
        private void cancelMatch()
        {
            if (IsMatchmaking)
            {
                GlobalSingleton<ClientController>.Instance.CancelMatchQueue();
            }

            if (matchToken != 0)
            {
                enableButtons(true);
                GlobalSingleton<ClientController>.Instance.UnregisterMessageHandler(matchToken);
                matchToken = 0;
            }
        }

        private void matchResponseFromServer(NetMessage untypedResponse, ResponseTable.CallbackContext callbackContext)
        {
            var eMessage = untypedResponse.EMessage;
            switch (eMessage)
            {
            // An error reply ends the bout attempt the same way a user cancel does.
            case EMessage.Error:
                cancelMatch();
                break;
            default:
                // the queue's answers (in the queue, on deck) come with the bout's token
                reregisterMatchHandler();
                break;
            }
        }

        /// <summary>
        /// Events for other match types are ignored. For arena events, the panel toggle follows
        /// whether the arena search is still running, and the event is passed on to the match
        /// panel.
        /// </summary>
        private void onMatchMakingDataChanged(ClientController.MatchMakingEvent matchMakingEvent, MatchType eventMatchType)
        {
            if (eventMatchType != matchType)
            {
                return;
            }
            this.MatchPanelLerpToggle.IsOn = IsMatchmaking;
            this.MatchPanelInstance.OnMatchMakingDataChanged(matchMakingEvent, IsMatchmaking);
        }

        /// <summary>
        /// Shows a coin-limit warning based on the most gold the escrowed rewards could pay, then
        /// asks the server to collect. If the player declines the warning, the panel is only
        /// unlocked again.
        /// </summary>
        public void CollectReward()
        {
            if (!XDebug.Verify(GlobalSingleton<ClientController>.Instance.HasArenaState))
            {
                return;
            }

            var arenaState = GlobalSingleton<ClientController>.Instance.ArenaState;
            CoinLimitWarning.ShowIfNeeded(CoinLimitWarning.CalculateGoldRewardMax(arenaState.RewardsEscrow), SceneSingleton<MainMenu2>.Instance?.LoadInPanelParent, 
                continueAnyway =>
                {
                    if (continueAnyway)
                    {
                        if (XDebug.Verify(GlobalSingleton<ClientController>.Instance.IsLoggedIn))
                        {
                            enableButtons(false);
                            var collectRewardToken = GlobalSingleton<ClientController>.Instance.RegisterMessageHandler(this, (untypedMessage, callbackContext) =>
                            {
                                var eMessage = untypedMessage.EMessage;
                                // Only an ArenaAction reply that is an ArenaActionRewards_FeCl is
                                // handled. Anything else falls through to the "Unexpected
                                // response" check below.
                                if (eMessage == EMessage.ArenaAction)
                                {
                                    var response = untypedMessage as ArenaActionRewards_FeCl;
                                    if (XDebug.Verify(response != null))
                                    {
                                        Interactable = true;
                                        // Rewards are applied locally only when there is at least
                                        // one. The rewards screen is shown either way, with its
                                        // "No Rewards" text for an empty result.
                                        if (response.Rewards != null && response.Rewards.Count > 0)
                                        {
                                            GlobalSingleton<ClientController>.Instance.ApplyRewards(response.Rewards, MatchType.Arena, true);
                                        }

                                        showRewards("No Rewards", response.Rewards, () =>
                                        {
                                            // After the rewards screen closes, the local run is
                                            // reset and its in-progress flag cleared. Show then
                                            // rebuilds the panel, which starts a new arena state
                                            // request.
                                            SceneSingleton<RewardsController>.Instance.Hide();
                                            arenaState.Reset("collect rewards");
                                            GlobalSingleton<ClientController>.Instance.SetPlayerDataFlag(PlayerDataStatusFlags.ArenaInProgress, false);
                                            Show();
                                        });
                                        return;
                                    }
                                }

                                XDebug.Verify(false, "Unexpected response");
                            });
                            GlobalSingleton<ClientController>.Instance.Send(new ArenaAction_ClFe(collectRewardToken, ArenaState.EAction.CollectReward, 0));
                        }
                    }
                    else
                    {
                        Interactable = true;
                    }
                });
        }

        private void showRewards(string noRewardsText, Rewards rewards, System.Action onRewardsComplete)
        {
            // Opens the rewards screen with the fixed "No Rewards" text and hands it the callback
            // to run when the screen finishes.
            RewardsController.InstantiateAndShow("No Rewards", rewards, onRewardsComplete);
        }

        private void edit()
        {
            var arenaState = GlobalSingleton<ClientController>.Instance.ArenaState;
            if (XDebug.Verify(arenaState != null && (arenaState.DraftState != null || arenaState.Deck != null)))
            {
                // A run with no deck yet gets one built from the draft, using the player's
                // favourite cardback. The precondition above ensures DraftState exists whenever
                // Deck is null.
                if (arenaState.Deck == null)
                {
                    arenaState.Deck = arenaState.DraftState.ConstructDeck();
                    arenaState.Deck.Cardback = GlobalSingleton<ClientController>.Instance.FavoriteCardback;
                }

                // Pushes this menu scene before opening the editor; editDone pushes it again and
                // loads the last scene when the deck is accepted.
                GlobalSingleton<ClientController>.Instance.PushScene("MainMenu2", "Arena");
                GlobalSingleton<ClientController>.Instance.ShowEditor(new EditorSettings(
                    "Title_ArenaEdit", arenaState.Relics, arenaState.Collection, arenaState.Deck, GauntletPanel.EditorFlags, (uint) arenaState.MinDeckSize, ui => editDone(ui)));
            }
        }

        private void draftDone(Draft draftUi)
        {
            var arenaState = GlobalSingleton<ClientController>.Instance.ArenaState;
            if (XDebug.Verify(arenaState != null && (arenaState.DraftState != null || arenaState.Deck != null)))
            {
                // Same deck preparation as edit. The editor opens only when the draft screen
                // passed a non-null Draft.
                if (arenaState.Deck == null)
                {
                    arenaState.Deck = arenaState.DraftState.ConstructDeck();
                    arenaState.Deck.Cardback = GlobalSingleton<ClientController>.Instance.FavoriteCardback;
                }

                if (XDebug.Verify(draftUi != null))
                {
                    GlobalSingleton<ClientController>.Instance.PushScene("MainMenu2", "Arena");
                    GlobalSingleton<ClientController>.Instance.ShowEditor(new EditorSettings("Title_ArenaEdit",
                                                                             arenaState.Relics,
                                                                             arenaState.Collection,
                                                                             arenaState.Deck,
                                                                             GauntletPanel.EditorFlags,
                                                                             (uint) arenaState.MinDeckSize,
                                                                             ui => editDone(ui)));
                }
            }
        }

        /// <summary>
        /// Static, so it relies only on ClientController state, not on this panel instance. An
        /// invalid deck shows the minimum-size message and sends nothing. Otherwise the deck is
        /// sent; acceptance returns to the menu scene and rejection shows the same message.
        /// </summary>
        private static void editDone(DeckEditorUi editorUi)
        {
            var arenaState = GlobalSingleton<ClientController>.Instance.ArenaState;
            if (!XDebug.Verify(arenaState != null && arenaState.Deck != null))
            {
                return;
            }

            if (!arenaState.IsDeckValid)
            {
                GameDialog.Show(Localization.GetFormatted("InvalidDraftDeck", arenaState.MinDeckSize), Localization.Get("OK"), null, 0, -1);
                return;
            }

            SendDeck(success =>
            {
                // With a null editorUi, the send still happens but the editor gets no follow-up
                // from this callback.
                if (editorUi != null)
                {
                    if (success)
                    {
                        GlobalSingleton<ClientController>.Instance.PushScene("MainMenu2", "Arena");
                        GlobalSingleton<ClientController>.Instance.LoadLastScene();
                    }
                    else
                    {
                        GameDialog.Show(Localization.GetFormatted("InvalidDraftDeck", arenaState.MinDeckSize), Localization.Get("OK"), null, 0, -1);
                    }
                }
            });
        }

        private void draft()
        {
            if (!XDebug.Verify(GlobalSingleton<ClientController>.Instance.HasArenaState))
            {
                return;
            }

            var arenaState = GlobalSingleton<ClientController>.Instance.ArenaState;
            if (!XDebug.Verify(arenaState.DraftState != null))
            {
                return;
            }

            // A finished draft goes straight to the editor. Otherwise the draft screen opens with
            // draftPick after each pick and draftDone at the end.
            if (arenaState.DraftState.Done)
            {
                edit();
            }
            else
            {
                GlobalSingleton<ClientController>.Instance.LoadDraft(arenaState.DraftState, "Arena", null, "Title_ArenaDraft",  () => draftPick(), value => draftDone(value));
            }
        }

        // Online the server keeps the run's draft (the draft sends each pick); stand-alone the local player holds it.
        private static void draftPick()
        {
            if (GlobalSingleton<ClientController>.Instance.IsStandAlone)
            {
                // Saves locally only when running stand-alone; online play does nothing here.
                GlobalSingleton<ClientController>.Instance.SaveLocal(false, true);
            }
        }

        private void draft(bool success)
        {
            // If the arena did not start, nothing happens. Otherwise the list is locked and the
            // draft node's activation runs first, then the draft opens.
            if (success)
            {
                var node = getNode(0);
                if (XDebug.Verify(node != null))
                {
                    StagesScrollList.Interactable = false;
                    node.Activate(() => draft());
                }
            }
        }

        private GauntletNode getNode(int index)
        {
            if (!XDebug.Verify(this.StagesScrollList != null))
            {
                return null;
            }

            // Returns null when the list is missing, or when the item at index is missing or is
            // not a GauntletNode. Callers check the result with XDebug.Verify.
            return StagesScrollList.GetItem(index) as GauntletNode;
        }
    }
}

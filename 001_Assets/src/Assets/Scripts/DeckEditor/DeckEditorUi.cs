/*
 * Runs the deck editor scene, where cards move between a collection panel and a deck panel by
 * drag, right-click, double-click, keyboard or controller input. Editor settings are put in a
 * static field before the scene loads and read in Start. Their flag bits decide read-only mode,
 * naming, import, export, relic selection, layout, and whether copies beyond those owned (phantom
 * copies) may be added. Each add or remove is checked against a deck total of 200, a per-rarity
 * cap and the owned count, then applied to the Deck model, both panel views and the histogram.
 * Selection, zoom, drag and animated in-flight cards are tracked here so input handlers can refuse
 * an action while another is under way. Leaving goes through a back panel that validates and saves
 * the deck before the previous scene is loaded.
 */
using Moona;
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using CardDatabase = BrisaTec.Ccg.CardDatabase;
using System;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Holds all editing state for the scene in one object. Its pointer, drag and zoom handlers
    /// take the card involved as an argument, so card components can route their events here rather
    /// than each keeping its own state.
    /// </summary>
    public class DeckEditorUi : BrisaTec.Util.SceneSingleton<DeckEditorUi>
    {
        /// <summary>
        /// Only one of the two layout roots is active at a time; setupLayout and
        /// showDeckEditorLayout pick between them with IsVerticalDeckEditor.
        /// </summary>
        public GameObject HorizontalEditorLayout;
        public GameObject VerticalEditorLayout;
        public GameObject collectionPanelH;
        public GameObject collectionPanelV;
        public GameObject deckPanelH;
        public GameObject deckPanelV;
        public DraftPicksContainerResizer histogramToggleH;
        public DraftPicksContainerResizer histogramToggleV;
        public Transform tutorialsH;
        public Transform tutorialsV;
        public GameObject TopBarOverlay;
        /// <summary>
        /// Zoomed cards are moved to this target, except path cards, which go to cardZoomTargetPath
        /// instead (see Zoom).
        /// </summary>
        public Transform cardZoomTarget;
        public Transform cardZoomTargetPath;
        public Transform tooltipTarget;
        public Transform tooltipTransform;
        public Canvas BackPanel;
        public Transform LoadInParent;
        public RelicSelectionPanel RelicSelectionPanelPrefab;
        public RelicSelectionPanel RelicSelectionPanel { get; private set; }
        public BrisaTec.Util.XButton NameButton;
        public GameObject EditNameButtonObject;
        public ProxyButton EditNameButton;
        public GameObject ExportButtonObject;
        public ProxyButton ExportButton;
        public GameObject ImportButtonObject;
        public ProxyButton ImportButton;
        public GameObject SnapshotButtonObject;
        public ProxyButton SnapshotButton;
        public GameObject PurchaseEssenceObject;
        public ProxyButton PurchaseEssenceButton;
        public Transform[] DragGuides;
        public ArtSelectorUi ArtSelectorUi;
        public CardInfoPanel CardInfoPanel;
        public CraftingPanel CraftingPanel;
        public Marquee Marquee;
        public BrisaTec.Util.XButton HelpButton;
        public Camera RenderToTextureCamera;

        Canvas canvas;

        /// <summary>
        /// Decides whether Back exits at once or opens the save panel, and which tooltip key the
        /// top bar back button shows. It is set by SetModified and cleared in Start and exit.
        /// </summary>
        bool hasBeenModified;
        /// <summary>
        /// The card under the hover, keyboard or controller cursor. It changes only through Select,
        /// which keeps it and the owning panel's selection in step.
        /// </summary>
        BaseEditorCard selectedCard;
        /// <summary>
        /// Non-null from Zoom until OnUnzoomed; while set, scrolling is disabled and Enter, the
        /// wheel and the triggers act as unzoom.
        /// </summary>
        BaseEditorCard zoomedCard;
        /// <summary>
        /// The free-floating duplicate that follows the pointer during a drag; IsDragging and
        /// IsSelectionEnabled read it.
        /// </summary>
        EditorCard draggingCard;
        /// <summary>
        /// Animated duplicates travelling from the collection to the deck. They are not yet in the
        /// Deck model, but their counts are added to the pending totals so repeated clicks respect
        /// the limits before the animations land.
        /// </summary>
        List<EditorCard> inFlightToDeck = new List<EditorCard>();
        /// <summary>
        /// Animated duplicates travelling back to the collection. Their cards have already been
        /// removed from the Deck model; only the collection view count waits for the animation to
        /// finish.
        /// </summary>
        List<EditorCard> inFlightToCollection = new List<EditorCard>();
        /// <summary>
        /// Set by arrow keys and touches, cleared by mouse motion in handleMouseInput. While either
        /// flag is set, hovering does not move the selection.
        /// </summary>
        bool keyboardActivated;
        bool touchActivated;
        /// <summary>
        /// The panel that keyboard and controller navigation works on. Show sets it to the
        /// collection; it follows each selected card and switches on up/down input.
        /// </summary>
        CardScrollUi activePanel;
        /// <summary>
        /// A helper object instantiated for each drag and tied to the dragged card's transform. At
        /// most one exists; beginDragging destroys a leftover, and EndDrag destroys the current
        /// one.
        /// </summary>
        Dangly dangly;
        /// <summary>
        /// Time and card of the last left click, compared in OnPointerClick to spot a double click
        /// on the same card.
        /// </summary>
        float lastClickTime;
        BaseEditorCard lastClickCard;

        /// <summary>
        /// Static so that settings passed to ShowDeckEditor survive the scene load and reach Start.
        /// OnDestroy clears it, so the next open without settings falls back to defaults.
        /// </summary>
        static EditorSettings s_settings;
        public BaseEditorCard SelectedCard { get { return selectedCard; } }
        public bool KeyboardActive { get { return keyboardActivated; } }
        public bool TouchActive { get { return touchActivated; } }
        public bool IsDragging { get { return draggingCard != null; } }
        public bool IsZooming { get { return zoomedCard != null; } }
        /// <summary>
        /// Unlike the other flag properties, this one also tolerates missing settings and then
        /// reports false.
        /// </summary>
        public bool IsDraft { get { return s_settings != null && (s_settings.Flags & EditorSettings.EFlags.DraftFilter) != 0; } }
        public static EditorSettings Settings { get { return s_settings; } set { s_settings = value; } }
        public HashSet<GUID> Relics { get { return s_settings.Relics; } }
        public CardList Collection { get { return s_settings.Collection; } }
        public Deck Deck { get { return s_settings.Deck; } }

        public GameObject CollectionPanel { get; private set; }
        public DeckEditorCollectionUi CollectionUi { get; private set; }
        public GameObject DeckPanel { get; private set; }
        public DeckEditorDeckUi DeckUi { get; private set; }
        public CardHistogram Histogram { get; private set; }
        public DraftPicksContainerResizer HistogramToggle { get; private set; }
        public Transform Tutorials { get; private set; }
        public LerpToggleCanvasGroup TopPanelTutorial { get; private set; }
        public LerpToggleCanvasGroup BottomPanelTutorial { get; private set; }
        public LerpToggleCanvasGroup CardletButtonTutorial { get; private set; }
        public LerpToggleCanvasGroup FilterButtonTutorial { get; private set; }
        public LerpToggleCanvasGroup RenameDeckTutorial { get; private set; }
        public LerpToggleCanvasGroup HistogramTutorial { get; private set; }
        public LerpToggleCanvasGroup PageTutorial { get; private set; }

        public string Title { get { return s_settings.Title; } }
        public uint MinDeckSize { get { return s_settings.MinDeckSize; } }
        /// <summary>
        /// The Readonly flag overrides the individual permissions: it turns off naming, relic
        /// selection, editing and import. Export in the next lines stays governed only by its own
        /// flag.
        /// </summary>
        public bool AllowDeckNaming { get { return (s_settings.Flags & (EditorSettings.EFlags.DisallowDeckNaming | EditorSettings.EFlags.Readonly)) == 0; } }
        public bool AllowRelicSelection { get { return (s_settings.Flags & (EditorSettings.EFlags.DisallowRelicSelection | EditorSettings.EFlags.Readonly)) == 0; } }
        public bool AllowDeckEditing { get { return (s_settings.Flags & EditorSettings.EFlags.Readonly) == 0; } }
        public bool AllowDeckImport { get { return (s_settings.Flags & (EditorSettings.EFlags.DisallowImport | EditorSettings.EFlags.Readonly)) == 0; } }
        public bool AllowDeckExport { get { return (s_settings.Flags & EditorSettings.EFlags.DisallowExport) == 0; } }
        public bool DraftFilter { get { return (s_settings.Flags & EditorSettings.EFlags.DraftFilter) != 0; } }
        public bool SkipDeckValidation { get { return (s_settings.Flags & EditorSettings.EFlags.SkipDeckValidation) != 0; } }
        /// <summary>
        /// When settings carry a back action, OnBackButtonPressed calls it instead of opening the
        /// save panel, and SetModified leaves the back button tooltip alone.
        /// </summary>
        public bool HasBackAction { get { return (s_settings.BackAction != null); } }

        LerpToggleBase showedTutorial;
        /// <summary>
        /// Index of the next tutorial step to show. OnHelpClicked resets it to zero and
        /// DoShowTutorial advances it.
        /// </summary>
        int DeckEditorHelpStage = 0;
        CanvasGroup backPanelCanvasGroup;
        /// <summary>
        /// Holds the running safe-area update so that Start and resize events start it through the
        /// same field rather than stacking copies.
        /// </summary>
        Coroutine updateSafeAreaCoroutine;

        /// <summary>
        /// Passes this editor to the callback so the caller that supplied the settings decides how
        /// the scene ends.
        /// </summary>
        public void BackAction()
        {
            if (s_settings.BackAction != null)
                s_settings.BackAction(this);
        }

        public bool IsPlayerCollection { get { return (s_settings.Flags & EditorSettings.EFlags.PlayerCollection) != 0; } }

        /// <summary>
        /// The settings must be stored before the scene load, because Start of the newly loaded
        /// editor reads the static field.
        /// </summary>
        public static void ShowDeckEditor(EditorSettings settings)
        {
            Settings = settings;
            ClientController.Instance.LoadScene("DeckEditor");
        }

        /// <summary>
        /// Per-axis repeat registers for controller navigation, carried between frames by
        /// handleJoystickDirection, handleJoystickSwitchPanel and handleLeftRightTriggerZoom.
        /// </summary>
        float controllerDpadX;
        float controllerDpadY;
        float controllerLeftStickX;
        float controllerLeftStickY;
        float controllerLRTrigger;

        /// <summary>
        /// Startup order matters: settings are completed first, then Show builds the layout and
        /// finds CollectionUi, which ResetFilter needs right after.
        /// </summary>
        void Start()
        {
            ClientController.ApplicationInitialize();
            canvas = GetComponentInParent<Canvas>();

            if (XDebug.Verify(BackPanel != null))
                backPanelCanvasGroup = BackPanel.GetComponent<CanvasGroup>();

            if (XDebug.Verify(ArtSelectorUi != null))
                ArtSelectorUi.Hide();

            hasBeenModified = false;

            // The scene was opened without ShowDeckEditor, so default settings are built and the
            // player's equipped deck is edited through a clone.
            if (s_settings == null)
            {
                s_settings = new EditorSettings();
                s_settings.ResetToDefault();

                if (ClientController.Instance.EquippedDigest != null)
                {
                    // clone the deck so we can modify it without messing up the player's version
                    Deck deck = ClientController.Instance.GetDeck(ClientController.Instance.EquippedDigest.Dbid);
                    if (XDebug.Verify(deck != null))
                        s_settings.Deck = deck.Clone(deck.Dbid);
                }
            }

            Show();
            CollectionUi.ResetFilter();
            FullScreenOverlay.Instance.FadeInScene();
            if (CraftingPanel != null)
                CraftingPanel.ResetUndo();

            if ( XDebug.Verify( HelpButton != null ) )
                HelpButton.SetClickAction( OnHelpClicked );

            // The safe-area update waits a frame before reading canvas offsets (see
            // updateSafeArea).
            BrisaTec.Util.MonoBehaviourUtil.SafeStartSingleCoroutine( this, ref updateSafeAreaCoroutine, updateSafeArea() );
        }

        /// <summary>
        /// Activates the layout that matches IsVerticalDeckEditor, deactivates the other, and
        /// caches the histogram, both panel UIs, the histogram toggle and the tutorial panels found
        /// under it. Most later code reads these cached properties, so this must run before show
        /// and before any input handling.
        /// </summary>
        void setupLayout()
        {
            GameObject selectedLayoutObject = HorizontalEditorLayout;
            GameObject inactiveLayoutObject = VerticalEditorLayout;
            if ( IsVerticalDeckEditor == true )
            {
                selectedLayoutObject = VerticalEditorLayout;
                inactiveLayoutObject = HorizontalEditorLayout;
            }

            if ( XDebug.Verify( selectedLayoutObject != null &&
                                inactiveLayoutObject != null ) )
            {
                selectedLayoutObject.SetActive(true);
                inactiveLayoutObject.SetActive(false);

                // The true argument includes inactive children, so the components are found even
                // when their objects start disabled.
                Histogram = selectedLayoutObject.GetComponentInChildren<CardHistogram>(true);
                XDebug.Verify( Histogram != null );

                CollectionUi = selectedLayoutObject.GetComponentInChildren<DeckEditorCollectionUi>(true);
                if ( XDebug.Verify( CollectionUi != null ) )
                {
                    // The panel object is chosen by the collection UI's own orientation, not by
                    // the layout flag, so the CanvasGroup checks in isEnabled use the matching
                    // panel.
                    CollectionPanel = CollectionUi .IsVertical? collectionPanelV: collectionPanelH;
                }

                DeckUi = selectedLayoutObject.GetComponentInChildren<DeckEditorDeckUi>(true);
                if ( XDebug.Verify( DeckUi != null ) )
                {
                    DeckPanel = DeckUi.IsVertical? deckPanelV: deckPanelH;
                }

                HistogramToggle = selectedLayoutObject.GetComponentInChildren<DraftPicksContainerResizer>(true);
                XDebug.Verify( HistogramToggle != null );

                //-- set up tutorials
                Tutorials = DeckUi.IsVertical? tutorialsV: tutorialsH;
                if ( XDebug.Verify( Tutorials != null ) )
                {
                    // Tutorial panels are located by child name under the chosen tutorials root; a
                    // missing required one fails verification and leaves the property null.
                    TopPanelTutorial = findTutorial<LerpToggleCanvasGroup>( Tutorials, "TopPanelTutorial" );
                    BottomPanelTutorial = findTutorial<LerpToggleCanvasGroup>( Tutorials, "BottomPanelTutorial" );
                    // The cardlet tutorial is optional; when absent, DoShowTutorial skips its
                    // step.
                    CardletButtonTutorial = findTutorial<LerpToggleCanvasGroup>( Tutorials, "CardletButtonTutorial", false );
                    FilterButtonTutorial = findTutorial<LerpToggleCanvasGroup>( Tutorials, "FilterPanelTutorial" );
                    RenameDeckTutorial = findTutorial<LerpToggleCanvasGroup>( Tutorials, "RenameDeckTutorial" );
                    HistogramTutorial = findTutorial<LerpToggleCanvasGroup>( Tutorials, "HistogramTutorial" );
                    PageTutorial = findTutorial<LerpToggleCanvasGroup>( Tutorials, "PageTutorial" );
                }
            }
        }

        /// <summary>
        /// Looks the name up with Transform.Find under the given parent. A missing child returns
        /// null and fails verification only when required is true; a found child without the
        /// component also fails verification and returns null.
        /// </summary>
        T findTutorial<T>( Transform tutorialsParent, string name, bool required = true ) where T : LerpToggleBase
        {
            if ( tutorialsParent == null )
                return null;

            Transform r = tutorialsParent.Find( name );
            if ( r == null )
            {
                XDebug.Verify( required == false );
                return null;
            }

            T rs = r.GetComponent<T>();
            XDebug.Verify( rs != null );
            return rs;
        }

        /// <summary>
        /// Builds the layout, shows both panels and configures the top-level buttons from the
        /// settings flags. It may start the first-run tutorial. It is called again by Show(Deck) to
        /// rebuild everything around a new deck.
        /// </summary>
        public void Show()
        {
            // Must come before show(true), since show and Enable use CollectionUi and DeckUi,
            // which setupLayout finds.
            setupLayout();
            show(true);
            // Any cards still animating belong to the previous state and are dropped from the
            // pending counts.
            inFlightToDeck.Clear();
            inFlightToCollection.Clear();
            CollectionUi.Show();
            DeckUi.Show();
            // Applies the saved histogram visibility to the toggle.
            EnableStats(SettingsController.GetOrCreateInstance().HistogramVisible);
            activePanel = CollectionUi;

            if ( XDebug.Verify( NameButton != null ) )
            {
                NameButton.gameObject.SetActive(true);
                NameButton.interactable = AllowDeckNaming;
            }

            if ( XDebug.Verify( EditNameButton != null &&
                                EditNameButtonObject != null ) )
            {
                // The edit name button is hidden, not just disabled, when naming is not allowed,
                // and its click handler is attached only when it is shown.
                EditNameButtonObject.SetActive( AllowDeckNaming );
                if ( AllowDeckNaming == true )
                {
                    ProxyButton.VerifySetButtonClickHandler( EditNameButton, OnSettingsNameButtonClicked );
                }
            }

            if ( XDebug.Verify( ExportButton != null &&
                                ExportButtonObject != null ) )
            {
                // Export is allowed even in read-only mode; only DisallowExport hides it.
                bool allowDeckExport = AllowDeckExport;
                ExportButtonObject.SetActive( allowDeckExport );
                if ( allowDeckExport == true )
                {
                    ProxyButton.VerifySetButtonClickHandler( ExportButton, OnExportButtonClicked );
                }
            }
            
            if ( XDebug.Verify( ImportButton != null &&
                                ImportButtonObject != null ) )
            {
                bool allowDeckImport = AllowDeckImport;
                ImportButtonObject.SetActive( allowDeckImport );
                if ( allowDeckImport == true )
                {
                    ProxyButton.VerifySetButtonClickHandler( ImportButton, OnImportButtonClicked );
                }
            }

            if ( XDebug.Verify( SnapshotButton != null &&
                                SnapshotButtonObject != null ) )
            {
                bool showSnapshotButton = false;
                SnapshotButtonObject.SetActive( showSnapshotButton );
                if ( showSnapshotButton == true )
                {
                    ProxyButton.VerifySetButtonClickHandler( SnapshotButton, OnSnapshotButtonClicked );
                }
            }

            if ( XDebug.Verify( PurchaseEssenceButton != null &&
                                PurchaseEssenceObject != null ) )
            {
                PurchaseEssenceObject.SetActive( false );
            }

            initHistogram();

            // The tutorial opens by itself only until the DeckEditor hint has been recorded
            // (DoShowTutorial records it on the last step), only when hints are enabled, and never
            // on mobile.
            if (ClientController.Instance.SHints.Get(Hint.DeckEditor) == 0 && ClientController.Instance.IsHintsEnabled && !isMob)
                OnHelpClicked();

            // The vertical editor always starts with the deck panel in slug mode.
            if ( IsVerticalDeckEditor == true )
            {
                DeckUi.ShowSlugs( true, true );
            }
        }

        /// <summary>
        /// The slug setting is saved per orientation: the vertical editor toggles the collection
        /// panel, the horizontal one toggles the deck panel.
        /// </summary>
        public void ShowSlugs( bool value )
        {
            if ( IsVerticalDeckEditor == true )
            {
                SettingsController.GetOrCreateInstance().EditorCollectionSlugMode = value;
                CollectionUi.ShowSlugs( value, false );
            }
            else
            {
                SettingsController.GetOrCreateInstance().EditorSlugMode = value;
                DeckUi.ShowSlugs( value, false );
            }
        }

        /// <summary>
        /// Replaces the deck being edited and rebuilds the whole editor around it, then clears the
        /// collection filter.
        /// </summary>
        public void Show(Deck deck)
        {
            s_settings.Deck = deck;
            Show();
            CollectionUi.ResetFilter();
        }

        public void Hide()
        {
            show(false);
        }

        /// <summary>
        /// Advances the tutorial by one visible step each call and returns true while a step is
        /// showing. It is registered as the tutorial modal's click action. If a step's panel is
        /// missing, showTutorialPanel returns false and the loop moves to the next stage. For
        /// example, without a cardlet tutorial, stage 2 hides the bottom panel and stage 3 then
        /// shows the filter panel in the same call.
        /// </summary>
        bool DoShowTutorial()
        {
            // The stage is read and then incremented, so every pass of the loop, including one for
            // a skipped stage, consumes one stage.
            while (true)
            {
                int stage = DeckEditorHelpStage;
                DeckEditorHelpStage++;
                switch (stage)
                {
                    case 0:
                        if (showTutorialPanel(null, TopPanelTutorial))
                            return true;
                        break;
                    case 1:
                        if (showTutorialPanel(TopPanelTutorial, BottomPanelTutorial))
                            return true;
                        break;
                    case 2:
                        if (showTutorialPanel(BottomPanelTutorial, CardletButtonTutorial))
                            return true;
                        break;
                    case 3:
                        if (showTutorialPanel(CardletButtonTutorial, FilterButtonTutorial))
                            return true;
                        break;
                    // The histogram tutorial points at the histogram, so this step opens it, and
                    // the next step closes it again.
                    case 4:
                        if (showTutorialPanel(FilterButtonTutorial, HistogramTutorial))
                        {
                            if (XDebug.Verify(Histogram != null && Histogram.Toggle != null))
                            {
                                Histogram.Toggle.IsOn = true;
                                return true;
                            }
                        }
                        break;
                    case 5:
                        if (showTutorialPanel(HistogramTutorial, RenameDeckTutorial))
                        {
                            if (XDebug.Verify(Histogram != null && Histogram.Toggle != null))
                            {
                                Histogram.Toggle.IsOn = false;
                                return true;
                            }
                        }
                        break;
                    // Past the last stage, the rename tutorial fades out, the DeckEditor hint is
                    // recorded so Show stops opening the tutorial by itself, and false ends the
                    // sequence.
                    default:
                        showTutorialPanel(RenameDeckTutorial, null, true);
                        if (ClientController.Instance.SHints.Get(Hint.DeckEditor) == 0)
                            ClientController.Instance.SetHint(Hint.DeckEditor);
                        return false;
                }
            }
        }

        /// <summary>
        /// Hides prev and shows cur, returning false when there is no cur, so DoShowTutorial can
        /// skip to the next stage. With last set, a one-shot completion handler deactivates the
        /// whole tutorials root once prev has finished fading.
        /// </summary>
        bool showTutorialPanel(LerpToggleBase prev, LerpToggleBase cur, bool last = false)
        {
            if (prev != null)
            {
                if (last)
                {
                    // Earlier handlers are cleared first so that only this one runs, and it clears
                    // itself when it fires.
                    prev.ClearOnLerpComplete();
                    prev.OnLerpComplete += (object o, LerpCompleteArgs s) =>
                    {
                        prev.ClearOnLerpComplete();
                        Tutorials.gameObject.SetActive(false);
                    };
                }
                prev.IsOn = false;
            }
            if (cur == null)
                return false;
            cur.gameObject.SetActive(true);
            cur.IsOn = true;

            //-- Hack: to ensure content size fitter fits the _animating_ element instead of
            //-- some frame before the element started animating. Otherwise, the resulting 
            //-- size is off. Ref: CW-2197.
            foreach (UnityEngine.UI.ContentSizeFitter csf in cur.GetComponentsInChildren<UnityEngine.UI.ContentSizeFitter>())
                csf.SetLayoutHorizontal();
            return true;
        }

        /// <summary>
        /// Phantom copies beyond the owned count may be added only when the settings do not forbid
        /// it and the collection filter that shows unowned cards is switched on. Missing filter
        /// objects fail verification and count as not allowed.
        /// </summary>
        public bool AllowOverInclude
        {
            get
            {
                return 0 == (s_settings.Flags & EditorSettings.EFlags.DisallowOverInclude) &&
                                XDebug.Verify(CollectionUi != null && CollectionUi.Filters != null && CollectionUi.Filters.filterUnownedCards != null) &&
                                CollectionUi.Filters.filterUnownedCards.isOn;
            }
        }

        /// <summary>
        /// Restarts the tutorial from stage 0 and makes each click on the tutorial modal call
        /// DoShowTutorial for the next step. It does nothing when no tutorials root was found.
        /// </summary>
        void OnHelpClicked()
        {
            if (Tutorials != null)
            {
                Tutorials.gameObject.SetActive(true);
                DeckEditorHelpStage = 0;
                ModalStates.Instance.Set(ModalState.DeckEditorTutorial, null, null);
                ModalStates.Instance.SetClickAction(ModalState.DeckEditorTutorial, DoShowTutorial);
                DoShowTutorial();
            }
        }

        /// <summary>
        /// Writes the setting only when it differs, to avoid redundant writes. The method is also
        /// passed to the histogram as its toggle callback in initHistogram.
        /// </summary>
        public void EnableStats(bool enabled)
        {
            if (XDebug.Verify(HistogramToggle != null) == true)
            {
                HistogramToggle.IsOn = enabled;

                if (SettingsController.GetOrCreateInstance().HistogramVisible != enabled)
                    SettingsController.GetOrCreateInstance().HistogramVisible = enabled;
            }
        }

        /// <summary>
        /// Rebuilds the histogram from scratch by adding the card data and count of each deck
        /// entry. It does nothing when there is no deck.
        /// </summary>
        private void initHistogram()
        {
            // count number of cards per elementEnum type in the deck and initialize it
            CardHistogram hg = Histogram;

            if (Deck != null)
            {
                if (XDebug.Verify(hg != null) == true)
                {
                    hg.Init(HistogramToggle, IsVerticalDeckEditor, EnableStats, SettingsController.GetOrCreateInstance().HistogramVisible);
                    hg.Clear();
                    foreach (KeyValuePair<GUID, CardList.CardInfo> kvp in Deck)
                    {
                        hg.Add(CardDatabase.Instance.GetCardData(kvp.Key), (uint)kvp.Value.Count);
                    }
                }
            }
        }

        /// <summary>
        /// Shared show and hide path. Scrolling panels are stopped first so no momentum carries
        /// over. Showing resets all modal states, normalises input and rebuilds the top bar with
        /// this editor's back and escape handlers.
        /// </summary>
        void show(bool value)
        {
            stopMovement();

            if (value)
            {
                showDeckEditorLayout(true);
                enabled = true;

                ModalStates.Instance.HardReset();

                InputNormalizer.Normalize();
                
                TopBar.Init(Title, false, NavButtonType.Back, OnBackButtonPressed, EscapeKeyHandler);
                if (XDebug.Verify(TopBar.IsInstantiated && TopBar.Instance.BackButton != null))
                    TopBar.Instance.BackButton.Tooltip = hasBeenModified ? "SaveOrCancelTooltip" : "Cancel";
                if (XDebug.Verify(TopBarOverlay != null))
                    TopBarOverlay.SetActive(true);
            }
            else
            {
                enabled = false;
                CollectionUi.Hide();
                DeckUi.Hide();
                if (XDebug.Verify(TopBarOverlay != null))
                    TopBarOverlay.SetActive(false);
                showDeckEditorLayout(false);
            }

            // Tooltips are cleared and both panels enabled or disabled on every call, whichever
            // way the visibility goes.
            TooltipManager<UITooltip>.Clear();

            Enable(value);
        }

        public void Enable(bool value)
        {
            CollectionUi.Enable(value);
            DeckUi.Enable(value);
        }

        /// <summary>
        /// A forced vertical flag wins over a forced horizontal flag; with neither set, or with
        /// settings missing, the client's layout preference decides.
        /// </summary>
        public bool IsVerticalDeckEditor
        {
            get
            {
                if ( XDebug.Verify( s_settings != null ) == true )
                {
                    if ( (s_settings.Flags & EditorSettings.EFlags.ForceVerticalEditor) != 0 )
                        return true;
                    if ( (s_settings.Flags & EditorSettings.EFlags.ForceHorizontalEditor) != 0 )
                        return false;
                }

                return ClientController.Instance.VerticalDeckEditor;
            }
        }

        /// <summary>
        /// True only when both panels have a CanvasGroup and both are interactable. A missing panel
        /// or group counts as disabled, which stops Update from handling input.
        /// </summary>
        bool isEnabled
        {
            get
            {
                var col = CollectionPanel;
                var deck = DeckPanel;
                if (!XDebug.Verify(col != null && deck != null))
                    return false;

                var ecol = col.GetComponent<CanvasGroup>();
                if (XDebug.Verify(ecol != null))
                {
                    if (!ecol.interactable)
                        return false;
                }
                else
                {
                    return false;
                }

                var edeck = deck.GetComponent<CanvasGroup>();
                if (XDebug.Verify(edeck != null))
                {
                    if (!edeck.interactable)
                        return false;
                }
                else
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The tooltip is switched to the save-or-cancel key only when Back will open the save
        /// panel, that is when the settings have no back action.
        /// </summary>
        public void SetModified()
        {
            hasBeenModified = true;
            if (XDebug.Verify(TopBar.IsInstantiated && TopBar.Instance.BackButton != null) && s_settings.BackAction == null)
                TopBar.Instance.BackButton.Tooltip = "SaveOrCancelTooltip";
        }

        /// <summary>
        /// Applies each GUID as a deck player modifier, then refreshes the deck view and marks the
        /// deck modified.
        /// </summary>
        public void SetPlayerModifiers(List<GUID> cardguids)
        {
            foreach ( var guid in cardguids )
            {
                Deck.SetPlayerModifier(guid);
            }
            DeckUi.UpdateCardCount();

            DeckUi.RefreshCards();

            SetModified();
        }

        /// <summary>
        /// Falls back to 1 when no parent canvas was found in Start.
        /// </summary>
        public float GetCanvasScaleFactor()
        {
            if (canvas != null)
                return canvas.scaleFactor;
            return 1f;
        }

        /// <summary>
        /// Input is read only while the application has focus and both panels are interactable. A
        /// touch switches the editor into touch mode, and mouse motion in handleMouseInput switches
        /// it back.
        /// </summary>
        void Update()
        {
            if (Application.isFocused && isEnabled)
            {
                handleMouseInput();
                handleKeyboardInput();

                if (Input.touchCount > 0)
                {
                    touchActivated = true;
                }
            }
        }

        /// <summary>
        /// Direction follows the card's panel: a collection card is added to the deck and a deck
        /// card is removed, each with an animation. multiAdd moves the whole stack. The deck counts
        /// as modified only when the move actually started.
        /// </summary>
        void doAddOrRemoveCard(BaseEditorCard baseCard, bool multiAdd = false)
        {
            if (!AllowDeckEditing)
                return;

            var card = baseCard as EditorCard;
            if (card != null)
            {
                card.DisableInteractableHighlight();
                CardScrollUi ui = getScrollUi(card);
                if (!XDebug.Verify(ui != null))
                    return;
                if (ui == CollectionUi)
                {
                    if (rightClickAddCardToDeck(card, multiAdd))
                        SetModified();
                }
                else if (ui == DeckUi)
                {
                    if (rightClickRemoveCardFromDeck(card, multiAdd))
                        SetModified();
                }
            }
        }

        /// <summary>
        /// Used for alternate-button presses: finds the same card in the opposite panel and scrolls
        /// to it when it is not already fully visible.
        /// </summary>
        void showCardInOtherView(BaseEditorCard baseCard)
        {
            var card = baseCard as EditorCard;
            if (card == null)
                return;
            CardScrollUi ui = getScrollUi(card) == CollectionUi ? (CardScrollUi)DeckUi : CollectionUi;
            BaseEditorCard newCard = ui.FindCard(card.Guid);
            if (newCard != null && !ui.IsFullyInView(newCard))
                ui.ScrollToTarget(newCard, false);
        }

        /// <summary>
        /// The wheel works differently per orientation. Scrolling down unzooms a zoomed card unless
        /// the gallery is open, and this is checked before the selection gate so it works while
        /// zoomed. In the vertical layout the wheel scrolls the active panel by one cell; in the
        /// horizontal layout scrolling up zooms the selected idle card.
        /// </summary>
        void handleMouseInput()
        {
            var mouseWheelInput = Input.GetAxis("Mouse ScrollWheel");

            if (mouseWheelInput < 0f && zoomedCard != null && !ModalStates.Instance.IsActive(ModalState.Gallery))
            {
                Unzoom();
                return;
            }

            if (!IsSelectionEnabled())
                return;

            if (Input.GetAxis("Mouse X") != 0f || Input.GetAxis("Mouse Y") != 0f)
            {
                keyboardActivated = false;
                touchActivated = false;
            }
            
            if (activePanel.IsVertical)
            {
                if (activePanel.DenormalizedHeight > 0f)
                {
                    if (mouseWheelInput < 0f)
                    {
                        // Converts the normalised position to pixels, steps one cell and converts
                        // back, clamped to 0..1. For example, with a position of 0.5, a height of
                        // 1000 and a cell of 100, y is 400 and the panel scrolls to 0.4.
                        var y = activePanel.VerticalNormalizedPosition * activePanel.DenormalizedHeight - activePanel.CellHeight;
                        activePanel.ScrollToTarget(Math.Max(0f, y / activePanel.DenormalizedHeight));
                        return;
                    }
                    else if (mouseWheelInput > 0f)
                    {
                        var y = activePanel.VerticalNormalizedPosition * activePanel.DenormalizedHeight + activePanel.CellHeight;
                        activePanel.ScrollToTarget(Math.Min(1f, y / activePanel.DenormalizedHeight));
                        return;
                    }
                }
            }
            else
            {
                if (mouseWheelInput > 0f)
                {
                    if (selectedCard != null && selectedCard.IsIdle && zoomedCard == null)
                    {
                        Zoom(selectedCard);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Marks keyboard mode so hover stops changing the selection, selects the card and scrolls
        /// its panel only when the card is not fully visible. A null card just sets the mode.
        /// </summary>
        void directionArrowHelper(BaseEditorCard card)
        {
            keyboardActivated = true;
            if (card != null)
            {
                Select(card);
                if (card.container != null && !card.container.IsFullyInView(card))
                    card.container.ScrollToTarget(card);
            }
        }

        /// <summary>
        /// Moves |dir| steps from the active panel's last selected card, along rows or columns. It
        /// stops before the first step that would give null, so a long jump ends at the edge
        /// instead of clearing the selection.
        /// </summary>
        void selectInDirection(int dir, bool row, bool wrap = true)
        {
            if (!IsSelectionEnabled())
                return;

            if (activePanel != null)
            {
                BaseEditorCard card = activePanel.LastSelectedCard;
                // With nothing currently selected, the first key press reselects the panel's last
                // selected card instead of moving away from it.
                if (selectedCard != null)
                {
                    for (int i = 0; i < Math.Abs(dir) && card != null; i++) // allow for n-step with abs(dir)
                    {
                        // only advance if it would result a non-null result
                        var nextCard = dir < 0 ? activePanel.GetPrevCard(card, row, wrap) : activePanel.GetNextCard(card, row, wrap);
                        if (nextCard == null)
                            break;
                        card = nextCard;
                    }                    
                }
                directionArrowHelper(card);
            }
        }

        /// <summary>
        /// Keyboard navigation is ignored while the search field has focus, so typing does not move
        /// the selection, and while the settings menu is open.
        /// </summary>
        void handleKeyboardInput()
        {
            if (CollectionUi != null && CollectionUi.filters != null && CollectionUi.filters.IsSearchFieldFocused)
            {
                return;
            }

            if (ModalStates.Instance.IsActive(ModalState.SettingsMenu))
            {
                return;
            }

            // Enter toggles zoom: it zooms an idle selected card when no zoom is active, or
            // unzooms a card that is zoomed or zooming.
            if (Input.GetKeyUp(KeyCode.Return))
            {
                if (selectedCard != null)
                {
                    if (!ModalStates.Instance.IsActive(ModalState.CardZoom) && zoomedCard == null && selectedCard.IsIdle)
                    {
                        Zoom(selectedCard);
                    }
                    else if (selectedCard.Zoomed || selectedCard.Zooming)
                    {
                        Unzoom();
                    }
                }
            }

            if (Input.GetKeyUp(KeyCode.PageUp))
            {
                if (activePanel != null)
                {
                    // A page jump is one less than the panel's page width but at least 2, and it
                    // does not wrap; for example a page width of 6 jumps 5 cards.
                    var jump = Math.Max( 2, activePanel.PageWidth - 1);
                    selectInDirection(-jump, false, false);
                }
            }

            if (Input.GetKeyUp(KeyCode.PageDown))
            {
                var jump = Math.Max( 2, activePanel.PageWidth - 1 );
                selectInDirection(jump, false, false);
            }

            // In the vertical layout the arrows only navigate the collection panel. In the
            // horizontal layout left and right move within the active panel, and up and down
            // switch between panels, restoring each panel's last selected card.
            if (IsVerticalDeckEditor == true)
            {
                if (activePanel == CollectionUi)
                {
                    if (Input.GetKeyUp(KeyCode.UpArrow))
                        selectInDirection(-1, true);

                    if (Input.GetKeyUp(KeyCode.DownArrow))
                        selectInDirection(1, true);

                    if (Input.GetKeyUp(KeyCode.LeftArrow))
                        selectInDirection(-1, false);

                    if (Input.GetKeyUp(KeyCode.RightArrow))
                        selectInDirection(1, false);
                }
            }
            else
            {
                if (Input.GetKeyUp(KeyCode.LeftArrow))
                    selectInDirection(-1, false);

                if (Input.GetKeyUp(KeyCode.RightArrow))
                    selectInDirection(1, false);

                if (Input.GetKeyUp(KeyCode.UpArrow) && activePanel == DeckUi)
                {
                    Select(null);
                    activePanel = CollectionUi;
                    directionArrowHelper(activePanel.LastSelectedCard);
                }

                if (Input.GetKeyUp(KeyCode.DownArrow) && activePanel == CollectionUi)
                {
                    Select(null);
                    activePanel = DeckUi;
                    directionArrowHelper(activePanel.LastSelectedCard);
                }
            }

            // Space adds or removes the selected card like a right click, and Ctrl+C and Ctrl+V
            // export to and import from the clipboard.
            if (Input.GetKeyUp(KeyCode.Space) && selectedCard != null)
                doAddOrRemoveCard(selectedCard);

            var ctrlDown = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            if (Input.GetKeyUp(KeyCode.C) && ctrlDown)
                exportDeck();

            if (Input.GetKeyUp(KeyCode.V) && ctrlDown)
                importDeck();
        }

        /// <summary>
        /// Turns a held axis into repeated one-step moves. The first deflection past the deadzone
        /// sets the register to ±100 and moves at once. Later frames add delta times sensitivity
        /// and move again each time the register reaches ±100. For example, at delta -0.5 and
        /// sensitivity 10 the register goes -100, then -1, then -6, and so on, moving again about
        /// 20 frames later. An axis reading of exactly zero resets the register so the next press
        /// moves immediately.
        /// </summary>
        void handleJoystickDirection(string name, bool row, float delta, ref float register, float deadzone, float sensitivity)
        {
            if (!IsSelectionEnabled())
                return;

            if (delta < -deadzone)
            {
                register = register == 0 ? -100.0f : register + delta * sensitivity;
                if (register <= -100f)
                {
                    selectInDirection(-1, row, false);
                    // After a move the register keeps the overshoot beyond ±100 but is kept at
                    // least one unit from zero, so the next frame does not look like a fresh
                    // press.
                    register = Math.Min(-1f, register + 100f);
                    return;
                }
            }
            else if (delta > deadzone)
            {
                register = register == 0 ? 100.0f : register + delta * sensitivity;
                if (register >= 100f)
                {
                    selectInDirection(1, row, false);
                    register = Math.Max(1f, register - 100f);
                    return;
                }
            }
            else if (delta == 0 && register != 0)
            {
                register = 0;
            }
        }

        /// <summary>
        /// Edge-triggered: a trigger acts only on the frame it leaves zero, and its first value is
        /// kept until the axis reads exactly zero again. A negative pull beyond the sensitivity
        /// zooms an idle selected card or unzooms a zoomed one; a positive pull only unzooms.
        /// </summary>
        void handleLeftRightTriggerZoom()
        {
            var input = Input.GetAxis("LRTrigger");
            if (input == 0f)
            {
                controllerLRTrigger = 0f;
                return;
            }
            else if (input < -BrisaTec.Util.GlobalSingleton<GameDatabase>.Instance.uiData.LRTriggerSensitivity)
            {
                if (controllerLRTrigger == 0f)
                {
                    controllerLRTrigger = input;
                    if (selectedCard != null)
                    {
                        if (selectedCard.IsIdle)
                        {
                            Zoom(selectedCard);
                            return;
                        }
                        else if (selectedCard.Zoomed || selectedCard.Zooming)
                        {
                            Unzoom();
                            return;
                        }
                    }
                }
            }
            else if (input > BrisaTec.Util.GlobalSingleton<GameDatabase>.Instance.uiData.LRTriggerSensitivity)
            {
                if (controllerLRTrigger == 0f)
                {
                    controllerLRTrigger = input;
                    if (selectedCard != null)
                    {
                        if (selectedCard.Zoomed || selectedCard.Zooming)
                        {
                            Unzoom();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Switches between collection and deck once per deflection. The register holds the last
        /// value past the deadzone, and only a return inside the deadzone clears it, so holding the
        /// stick does not flip panels back and forth.
        /// </summary>
        void handleJoystickSwitchPanel(string name, float delta, ref float register, float deadzone)
        {
            if (!IsSelectionEnabled())
                return;

            if (delta < -deadzone)
            {
                if (register == 0 && activePanel == DeckUi)
                {
                    Select(null);
                    activePanel = CollectionUi;
                    directionArrowHelper(activePanel.LastSelectedCard);
                }
                register = delta;
            }
            else if (delta > deadzone)
            {
                if (register == 0 && activePanel == CollectionUi)
                {
                    Select(null);
                    activePanel = DeckUi;
                    directionArrowHelper(activePanel.LastSelectedCard);
                }
                register = delta;
            }
            else
            {
                register = 0f;
            }
        }

        /// <summary>
        /// Polls the controller axes each call: the X axes step within a panel, the Y axes switch
        /// panels, the triggers zoom, and Fire1 adds or removes the selected card.
        /// </summary>
        void handleJoystickInput()
        {
            handleJoystickDirection("DpadX", false, Input.GetAxis("DpadX"), ref controllerDpadX, 0f, GameDatabase.Instance.uiData.DPadSensitivityX);
            // The D-pad Y reading is negated so that it switches panels in the same direction as
            // the left stick.
            handleJoystickSwitchPanel("DpadY", -Input.GetAxis("DpadY"), ref controllerDpadY, 0f);

            handleJoystickDirection("LeftStickX", false, Input.GetAxis("LeftStickX"), ref controllerLeftStickX, GameDatabase.Instance.uiData.LeftStickDeadZone, GameDatabase.Instance.uiData.LeftStickSensitivityX);
            handleJoystickSwitchPanel("LeftStickY", Input.GetAxis("LeftStickY"), ref controllerLeftStickY, GameDatabase.Instance.uiData.DeckEditorLeftStickDeadZoneY);
            
            handleLeftRightTriggerZoom();

            if (Input.GetButtonDown("Fire1") && selectedCard != null)
                doAddOrRemoveCard(selectedCard);
        }

        /// <summary>
        /// The cast yields null for a card without a container, which callers check.
        /// </summary>
        CardScrollUi getScrollUi(BaseEditorCard card)
        {
            return (CardScrollUi)card.container;
        }

        CardScrollUi getSourceUi(BaseEditorCard card)
        {
            return (CardScrollUi)card.SourceContainer;
        }

        /// <summary>
        /// Returns false, with a failed verification, for a null card or a card with no container,
        /// such as a dragged duplicate.
        /// </summary>
        bool isInCollectionUi(BaseEditorCard card)
        {
            if (!XDebug.Verify(card != null && card.container != null))
                return false;
            return card.container == CollectionUi;
        }

        bool isInDeckUi(BaseEditorCard card)
        {
            if (!XDebug.Verify(card != null && card.container != null))
                return false;
            return card.container == DeckUi;
        }

        public void SetActivePanel(CardScrollUi panel)
        {
            activePanel = panel;
        }

        /// <summary>
        /// Keeps activePanel pointing at the panel of whatever card was just selected, so keyboard
        /// navigation continues there.
        /// </summary>
        void setActivePanelFromCard(BaseEditorCard card)
        {
            if (card != null && card.container != null)
            {
                if (isInDeckUi(card))
                    activePanel = DeckUi;
                else if (isInCollectionUi(card))
                    activePanel = CollectionUi;
            }
        }

        void stopCardContainerMovement(EditorCard card)
        {
            if (card != null && card.container != null)
            {
                if (isInDeckUi(card))
                {
                    DeckUi.StopMovement();
                }
                else if (isInCollectionUi(card))
                {
                    CollectionUi.StopMovement();
                }
            }
        }

        /// <summary>
        /// Selection is blocked while a modal state disables it, while a card is being dragged, or
        /// while either panel is being drag-scrolled.
        /// </summary>
        public bool IsSelectionEnabled()
        {
            if ((ModalStates.Instance != null && ModalStates.Instance.IsSelectionDisabled()) || IsDragging)
                return false;

            if (DeckUi.IsDragging || CollectionUi.IsDragging)
                return false;

            return true;
        }

        /// <summary>
        /// Changes the selection through the card's container so that the panel's own selection
        /// stays in step. The change is refused while the current card is unzooming. When the
        /// target's panel is being dragged or still moving, the old card is deselected but no new
        /// card is selected, so selectedCard ends up null.
        /// </summary>
        public void Select(BaseEditorCard card)
        {
            if ((selectedCard == card))
                return;

            if (selectedCard != null)
            {
                if (selectedCard.Unzooming)
                    return;

                var unselectedCard = selectedCard;
                selectedCard = null;

                // A card outside any panel, such as a drag duplicate, is deselected directly.
                if (unselectedCard.container != null)
                    unselectedCard.container.Select(null);
                else
                    unselectedCard.Unselect();
            }

            if (card != null && card.container != null)
            {
                if (isInCollectionUi(card))
                {
                    if (CollectionUi.IsDragging || CollectionUi.HasVelocity)
                        return;
                }
                else if (isInDeckUi(card))
                {
                    if (DeckUi.IsDragging || DeckUi.HasVelocity)
                        return;
                }
            }

            selectedCard = card;

            if (card != null)
            {
                setActivePanelFromCard(card);
                if( XDebug.Verify( card.container != null ) )
                    card.container.Select(selectedCard);
                else
                    selectedCard.Select();
            }
        }

        /// <summary>
        /// Hover selects only in mouse mode: not during any drag, not with the cursor hidden, and
        /// not when the keyboard or touch flags are set. The card must also be idle.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData, BaseEditorCard card)
        {
            if (!IsSelectionEnabled() || DeckUi.IsDragging || !Cursor.visible || CollectionUi.IsDragging)
                return;

            if (!KeyboardActive && !TouchActive && !IsDragging && card.IsIdle)
            {
                Select(card);
            }
        }

        /// <summary>
        /// Leaving a card clears the selection only in mouse mode and only for an idle card. In
        /// deck slug mode the zoomed card keeps its selection.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData, BaseEditorCard card)
        {
            if (selectedCard == card && card.IsIdle && !KeyboardActive)
            {
                if (DeckUi.SlugMode && zoomedCard == card)
                    return;
                Select(null);
            }
        }

        /// <summary>
        /// Pressing selects at once, so a drag that follows starts from the pressed card. An
        /// alternate-button press also reveals the same card in the other panel.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData, BaseEditorCard card)
        {
            if (!IsSelectionEnabled())
                return;

            if (selectedCard != card)
                Select(card);

            if (InputNormalizer.IsAltMouseButtonClicked(eventData))
                showCardInOtherView(card);
        }

        public void OnPointerUp(PointerEventData eventData, BaseEditorCard card)
        {
        }

        /// <summary>
        /// Handle of the pending single-click action and the id of the marquee message it shows; a
        /// double click cancels both.
        /// </summary>
        Coroutine DelayedCardSingleClickCoroutine;
        int LastMarqueeMessage;
        
        /// <summary>
        /// A left click starts a delayed single-click action. A second click on the same card
        /// within the double-press window zooms it instead and cancels that action and its message.
        /// An alternate-button click opens relic selection for path cards, or adds or removes the
        /// card, with Shift moving the whole stack.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData, BaseEditorCard card)
        {
            if ( !XDebug.Verify(eventData != null && card != null) )
                return;

            if (!IsSelectionEnabled())
                return;

            if (eventData.button == PointerEventData.InputButton.Left)
            {
                // An inactive card object is still accepted when it sits in the deck panel while
                // that panel is in slug mode.
                if ( (DeckUi.SlugMode && isInDeckUi( card )) || card.gameObject.activeSelf)
                {
                    // The double click counts only when no zoom is active, the second click comes
                    // within InputNormalizer.DoublePressTimeSensitivity of the first, and both
                    // clicks hit the same card.
                    if (!ModalStates.Instance.IsActive(ModalState.CardZoom) && zoomedCard == null && Time.time < (lastClickTime + InputNormalizer.DoublePressTimeSensitivity) && lastClickCard == card)
                    {
                        Zoom(card);
                        // ClearDoubleClick also runs here, so a third quick click starts a new
                        // single-click wait rather than counting as another double click.
                        ClearDoubleClick();
                        BrisaTec.Util.MonoBehaviourUtil.SafeStopCoroutine( this, ref DelayedCardSingleClickCoroutine );
                        if ( LastMarqueeMessage > 0 )
                        {
                            Marquee.Cancel( ref LastMarqueeMessage );
                        }
                    }
                    else
                    {
                        BrisaTec.Util.MonoBehaviourUtil.SafeStartSingleCoroutine( this, ref DelayedCardSingleClickCoroutine, DelayedSingleClick( card ) );
                    }

                    // Recorded after both branches, so each click becomes the possible first half
                    // of the next double click.
                    lastClickTime = Time.time;
                    lastClickCard = card;
                }
            }
            else if (InputNormalizer.IsAltMouseButtonClicked(eventData, true))
            {
                if ( card.CardData.UsePathCard )
                {
                    if ( AllowRelicSelection == true )
                    {
                        showRelicSelectionPanel();
                    }
                }
                else
                {
                    doAddOrRemoveCard(card, InputController.IsShiftModifier);
                }
            }
        }

        /// <summary>
        /// Runs only if no second click cancels it within the double-press window. A path card then
        /// opens relic selection when allowed; any other card shows a marquee hint whose
        /// localisation key depends on the card's panel and gets a Vert suffix in the vertical
        /// layout.
        /// </summary>
        IEnumerator DelayedSingleClick( BaseEditorCard card )
        {
            yield return new WaitForSeconds( InputNormalizer.DoublePressTimeSensitivity );

            if ( card.CardData.UsePathCard )
            {
                if ( AllowRelicSelection == true )
                {
                    showRelicSelectionPanel();
                }
            }
            else
            {
                string localizedString = isInDeckUi( card ) ? "ErrorDeckEditorDeckSingleClick" : "ErrorDeckEditorCollectionSingleClick";
                if ( IsVerticalDeckEditor == true )
                {
                    localizedString += "Vert";
                }

                var localizedMessage = Localization.Get(localizedString);
                displayMarqueeMessage( localizedMessage, TextAnchor.MiddleCenter, Color.white, 2f );
            }

            // Clears the handle on normal completion so a later double click does not try to stop
            // a finished coroutine.
            DelayedCardSingleClickCoroutine = null;
        }

        /// <summary>
        /// Only one marquee message shows at a time: the previous one is cancelled, and the new id
        /// is kept for the next cancel.
        /// </summary>
        void displayMarqueeMessage( string localizedMessage, TextAnchor anchor, Color color, float duration )
        {
            if ( LastMarqueeMessage > 0 )
            {
                Marquee.Cancel( ref LastMarqueeMessage );
            }
            LastMarqueeMessage = Marquee.Display( localizedMessage, anchor, color, duration, false, -1f, Marquee.EntryBehavior.FadeIn, Marquee.ExitBehavior.FadeOut );
        }

        /// <summary>
        /// Like displayMarqueeMessage but pops in and plays the error sound; an empty or null
        /// message shows nothing and plays no sound.
        /// </summary>
        void displayMarqueeError( string localizedMessage, TextAnchor anchor, Color color, float duration )
        {
            if ( string.IsNullOrEmpty( localizedMessage ) == false )
            {
                if ( LastMarqueeMessage > 0 )
                {
                    Marquee.Cancel( ref LastMarqueeMessage );
                }                
                LastMarqueeMessage = Marquee.Display( localizedMessage, anchor, color, duration, false, -1f, Marquee.EntryBehavior.PopIn, Marquee.ExitBehavior.FadeOut );
                AudioData.Instance.GameplayError?.Play2D();
            }
        }

        /// <summary>
        /// Negative infinity makes the time test in OnPointerClick fail for any click, so the next
        /// click cannot complete a double click.
        /// </summary>
        void ClearDoubleClick()
        {
            lastClickTime = float.NegativeInfinity;
            lastClickCard = null;
        }

        void stopMovement()
        {
            DeckUi.StopMovement();
            CollectionUi.StopMovement();
        }

        void disableScrolling()
        {
            DeckUi.DisableScrolling();
            CollectionUi.DisableScrolling();
        }

        void enableScrolling()
        {
            DeckUi.EnableScrolling();
            CollectionUi.EnableScrolling();
        }

        /// <summary>
        /// Ends a zoom: clears the zoom state and re-enables scrolling, which Zoom disabled. It
        /// restores the card's pip counts and selects whatever card is now under the pointer.
        /// </summary>
        public void OnUnzoomed(BaseEditorCard card)
        {
            zoomedCard = null;
            enableScrolling();
            var ec = card as EditorCard;
            if (ec != null)
            {
                ec.ShowPipCount(ec.Count, ec.CountHighlighted, ec.CountPhantomHighlighted);
            }
            refreshCardUnderPointer();
        }

        /// <summary>
        /// The deck panel is checked first; if neither panel has a card under the pointer, the
        /// selection is cleared.
        /// </summary>
        void refreshCardUnderPointer()
        {
            BaseEditorCard card = DeckUi.GetCardUnderPointer();
            if (card == null)
                card = CollectionUi.GetCardUnderPointer();

            Select(card);
        }

        /// <summary>
        /// Re-reads both counts when leaving a zoom, because the zoom view can host the crafting
        /// panel. The deck card is flagged as phantom when the deck holds more copies than the
        /// collection.
        /// </summary>
        void updateCountInDeckViewAfterUnzoom(GUID cardGuid)
        {
            uint collectionCount = getCollectionCount(cardGuid);
            uint deckCount = Deck.GetCardCount(cardGuid);
            DeckUi.UpdateCount(cardGuid, collectionCount, deckCount, deckCount > collectionCount);
        }

        void updateCountInCollectionViewAfterCraft(GUID cardGuid)
        {
            updateCollectionCardCount(cardGuid, false);
        }

        void updateCountInDeckViewAfterCraft(GUID cardGuid)
        {
            uint collectionCount = getCollectionCount(cardGuid);
            DeckUi.UpdateCountAfterCraft(cardGuid, collectionCount);
        }

        /// <summary>
        /// Copies the player's current count for the card into the editor's collection list, then
        /// refreshes the collection card and the deck card that shows it. It is used as the
        /// crafting callback through craftingUpdate.
        /// </summary>
        public void UpdateCard(GUID cardGuid)
        {
            uint guidCount = ClientController.Instance.Collection.GetCardCount( cardGuid );
            Collection.SetCardCount(cardGuid, guidCount);

            updateCountInCollectionViewAfterCraft(cardGuid);
            CollectionUi.UpdateCardCount( null );
            updateCountInDeckViewAfterCraft(cardGuid);
        }

        void craftingUpdate(EditorCard card)
        {
            if (XDebug.Verify(card != null && Collection != null))
            {
                UpdateCard(card.Guid);
            }
        }

        /// <summary>
        /// Fades the card info panel out while the gallery shows and back in when it closes.
        /// </summary>
        void onGallery(bool showGallery)
        {
            if (XDebug.Verify(CardInfoPanel != null))
            {
                CardInfoPanel.FadeInOut(!showGallery);
            }
        }

        /// <summary>
        /// Starts a zoom. It disables scrolling, records the zoomed card and registers unzoom as
        /// the CardZoom modal state's callback. The panel then animates the card to its zoom
        /// target; path cards use a separate target. Unzooming goes through that modal state, and
        /// Unzoom only clears it.
        /// </summary>
        void Zoom(BaseEditorCard baseCard)
        {
            var card = baseCard as EditorCard;
            disableScrolling();
            zoomedCard = baseCard;
            var t = baseCard.IsPathCard ? cardZoomTargetPath : cardZoomTarget;

            ModalStates.Instance.Set(ModalState.CardZoom, baseCard, () => unzoom(baseCard));

            var ui = baseCard != null ? baseCard.container as CardScrollUi : null;
            if (ui != null)
            {
                if (card != null)
                {
                    // The count pip is hidden while the card is zoomed; OnUnzoomed shows it again.
                    card.HideCount();
                }
                ui.Zoom(baseCard, t, CardInfoPanel, (z, b) =>
                {
                    var c = z as EditorCard;
                    if (c != null)
                    {
                        c.OnGalleryFn = onGallery;
                        // Only in the player's collection does the zoom show the owned count and
                        // the card info panel wired to the crafting panel. The crafting filter
                        // toggle is passed to that panel.
                        if (Settings.IsPlayerCollection)
                        {
                            if (XDebug.Verify(CardInfoPanel != null && CraftingPanel != null))
                            {
                                c.ShowCount(getCollectionCount(card.Guid));
                                bool filter = CollectionUi.filters != null && CollectionUi.filters.filterCrafting.isOn;
                                CardInfoPanel.Init(c, filter, CraftingPanel, craftingUpdate);
                                CardInfoPanel.Show(false);
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Undoes Zoom for the card's panel. In the player's collection it also refreshes the deck
        /// count, which crafting may have changed, hides the info panel and clears the crafting
        /// panel's card.
        /// </summary>
        void unzoom(BaseEditorCard baseCard)
        {
            if (baseCard == null)
                return;

            var zoomIn = baseCard.container as CardScrollUi;
            if (zoomIn != null)
            {
                zoomIn.Unzoom(baseCard);
                if (Settings.IsPlayerCollection)
                {
                    updateCountInDeckViewAfterUnzoom(baseCard.Guid);
                    if (XDebug.Verify(CardInfoPanel != null))
                    {
                        CardInfoPanel.Hide(false);
                        if (XDebug.Verify(CraftingPanel != null))
                        {
                            CraftingPanel.ClearCard();
                        }
                    }
                }

                var ec = baseCard as EditorCard;
                if (ec != null)
                {
                    ec.HideCount();
                }
            }
        }

        /// <summary>
        /// Clearing the CardZoom state is the only unzoom path shown here; the callback registered
        /// in Zoom receives the card.
        /// </summary>
        void Unzoom()
        {
            ModalStates.Instance.Clear(ModalState.CardZoom);
        }

        void hideCardTooltips()
        {
            if (SelectedCard == null)
                return;

            CollectionUi.HideTooltipCard(SelectedCard.Guid);
            DeckUi.HideTooltipCard(SelectedCard.Guid);
        }

        /// <summary>
        /// Returns true when selection is blocked or when a card drag started. It returns false in
        /// read-only mode, for cards that are not EditorCards, and for drags whose direction reads
        /// as a scroll of the panel.
        /// </summary>
        public bool OnBeginDrag(PointerEventData eventData, BaseEditorCard baseCard)
        {
            if (!IsSelectionEnabled())
                return true;

            if (!AllowDeckEditing)
                return false;

            var card = baseCard as EditorCard;
            if (card == null)
                return false;

            if (isScrollDrag(eventData, baseCard))
                return false;

            BeginDrag(baseCard);
            return true;
        }

        /// <summary>
        /// Classifies a drag by its angle from the press position. Each panel has one direction
        /// that leads toward the other panel; a drag further than 90 minus DragScrollViewAngle
        /// degrees from it counts as a scroll. For example, with a setting of 30, a drag more than
        /// 60 degrees off that direction scrolls the panel.
        /// </summary>
        bool isScrollDrag(PointerEventData eventData, BaseEditorCard card)
        {
            Vector2 offset = eventData.position - eventData.pressPosition;
            CardScrollUi ui = getScrollUi(card);
            if (ui != null)
            {
                bool isCollection = isInCollectionUi(card);
                bool isVertical = ui.IsVertical;

                // Collection drags point right in the vertical layout and down in the horizontal
                // one; deck drags point the opposite way.
                Vector2 checkDirection = isCollection && isVertical ? new Vector2(1f, 0f) : // goes from collection to deck & vertical
                                         !isCollection && isVertical ? new Vector2(-1f, 0f) : // goes from deck to collection & vertical
                                         isCollection && !isVertical ? new Vector2(0f, -1f) : // goes from collection to deck & horizontal
                                         new Vector2(0f, 1f); // goes from deck to collection & horizontal

                float angle = 90 - BrisaTec.Util.GlobalSingleton<GameDatabase>.Instance.uiData.DragScrollViewAngle;

                if (Vector2.Angle(offset, checkDirection) > angle) // the drag is sufficiently away from the allowed drag direction so consider it a scroll
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Ends the tracked duplicate's drag, whatever card raised the event.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData, BaseEditorCard card)
        {
            EndDrag(draggingCard);
        }

        public void OnDrag(PointerEventData eventData, BaseEditorCard card)
        {
            updateDraggingCardPosition();
        }

        /// <summary>
        /// The dragged card follows the mouse on a plane one unit in front of the canvas plane, as
        /// seen through the main camera.
        /// </summary>
        void updateDraggingCardPosition()
        {
            if (draggingCard != null)
            {
                var mPos = Input.mousePosition;
                mPos.z = (canvas.planeDistance - 1);
                draggingCard.transform.position = Camera.main.ScreenToWorldPoint(mPos);
            }
        }

        /// <summary>
        /// Creates an unparented copy that shows one card with the same ownership, gallery and
        /// phantom state. Its SourceContainer points at the original panel while its own container
        /// stays unset, which EndDrag and the animation finish methods check.
        /// </summary>
        EditorCard duplicateCard(EditorCard card)
        {
            var instance = GameObject.Instantiate(card.gameObject);
            instance.transform.position = card.transform.position;
            instance.transform.rotation = card.transform.rotation;
            // The copy has no parent, so its local scale is set to the original's world scale to
            // keep the same size on screen.
            instance.transform.localScale = card.transform.lossyScale;
            instance.SetActive(true);
            
            var newCard = instance.GetComponent<EditorCard>();
            newCard.info = new EditorCardInfo(card.Guid, 1, card.IsOwned, card.AllowGallery);
            newCard.Phantom = card.Phantom;
            newCard.Setup(true, true);
            newCard.SourceContainer = card.container;
            return newCard;
        }

        /// <summary>
        /// Clears any earlier drag, disables scrolling and hands off by source panel. Each start
        /// branch re-enables scrolling itself when the drag is refused.
        /// </summary>
        void BeginDrag(BaseEditorCard baseCard)
        {
            draggingCard = null;

            var card = baseCard as EditorCard;
            if (card == null)
                return;

            disableScrolling();

            // Hovering another card while dragging would leave a stale selection, so it is cleared
            // unless the dragged card is the one selected.
            if (selectedCard != card)
                Select(null);

            card.DisableInteractableHighlight();

            CardScrollUi ui = getScrollUi(card);
            if (ui == CollectionUi)
            {
                beginDragFromCollection(card);
            }
            else if (ui == DeckUi)
            {
                beginDragFromDeck(card);
            }
        }

        void beginDragFromCollection(EditorCard card)
        {
            uint slotCapacity;
            // The drag is refused when the card cannot be added or no slot is left.
            // canAddCardToDeck counts cards already in the deck view and in flight.
            if ( canAddCardToDeck( card, out slotCapacity ) != null || slotCapacity == 0 )
            {
                enableScrolling();
                return;
            }

            // Shift drags every remaining slot at once. The copy is phantom when the cards already
            // pending plus this drag exceed the owned count; for example, owning 2 with 2 already
            // pending makes a single-card drag phantom.
            uint dragCount = (uint)(InputController.IsShiftModifier ? slotCapacity : 1);
            draggingCard = duplicateCard(card);
            uint collectionCount = getCollectionCount(card.Guid);
            bool phantom = getPendingCount(card.Guid, DeckUi, inFlightToDeck) + dragCount > collectionCount;
            beginDragging(draggingCard, phantom, dragCount);
        }

        /// <summary>
        /// The deck view count drops by the dragged amount at once, while the Deck model changes
        /// only on a successful drop. dragFromDeckFailed puts the view count back. For example, 3
        /// copies dragged without Shift leave the view showing 2.
        /// </summary>
        void beginDragFromDeck(EditorCard card)
        {
            if (card.Count <= 0)
            {
                enableScrolling();
                return;
            }

            uint dragCount = (uint)(InputController.IsShiftModifier ? card.Count : 1);
            uint deckCount = card.Count - dragCount;
            draggingCard = duplicateCard(card);
            // The copy is resized to collection card size, since the collection is where it can
            // land.
            draggingCard.transform.localScale = CollectionUi.GetCardScale();
            beginDragging(draggingCard, card.Phantom, dragCount);
            uint collectionCount = getCollectionCount(card.Guid);
            bool isPhantom = collectionCount < deckCount;
            DeckUi.UpdateCount(card.Guid, collectionCount, deckCount, isPhantom);
        }

        /// <summary>
        /// Shared drag setup: hides tooltips, applies the phantom flag and puts the card on the
        /// layer above the overlay. A count of one hides the pip; larger counts are shown. The card
        /// is placed under the pointer and a fresh helper object is attached to follow it.
        /// </summary>
        void beginDragging(EditorCard draggingCard, bool phantom, uint count)
        {
            if (!XDebug.Verify(draggingCard != null))
                return;

            hideCardTooltips();
            draggingCard.ShowTooltipCollection(false);
            draggingCard.Phantom = phantom;

            // A helper left from an earlier drag is destroyed so only one exists.
            if (!XDebug.Verify(dangly == null))
            {
                GameObject.Destroy(dangly.gameObject);
            }

            draggingCard.SetLayer(Layers.AboveOverlay);
            draggingCard.BeginDrag();
            if (count == 1)
            {
                draggingCard.SetupCount(count);
                draggingCard.HideCount();
            }
            else
                draggingCard.ShowCount(count);
            updateDraggingCardPosition();
            dangly = GameObject.Instantiate(BrisaTec.Util.GlobalSingleton<GameDatabase>.Instance.prefabs.Dangly);
            dangly.transform.rotation = Quaternion.LookRotation(Vector3.up, new Vector3(0f, 0f, -1f));
            dangly.Init(draggingCard.transform, BrisaTec.Util.GlobalSingleton<GameDatabase>.Instance.uiData.EditorDanglyScaler);
        }

        /// <summary>
        /// Finishes a drag: tears down the helper and restores scrolling. The drop target is chosen
        /// from which panel's rectangle contains the mouse. Only collection-to-deck and
        /// deck-to-collection drops do anything; any other drop falls back to the failure path for
        /// the source panel. The duplicate is destroyed in every case that passes the checks.
        /// </summary>
        void EndDrag(BaseEditorCard baseCard)
        {
            if (draggingCard == null)
                return;

            var card = baseCard as EditorCard;
            // The card must be the tracked duplicate, outside any panel, with a known source
            // panel; otherwise nothing is torn down.
            if (!XDebug.Verify(card != null && card == draggingCard && card.container == null && card.SourceContainer != null))
                return;

            card.EndDrag();
            GameObject.Destroy(dangly.gameObject);
            dangly = null;
            enableScrolling();

            CardScrollUi srcUi = getSourceUi(card);
            bool fromCollection = CollectionUi == srcUi;
            bool fromDeck = DeckUi == srcUi;
            bool collection = checkIntersection(CollectionUi, Input.mousePosition);
            bool deck = checkIntersection(DeckUi, Input.mousePosition);
            bool dropSuccessful = false;

            if (fromCollection)
            {
                if (deck)
                    dropSuccessful = dragFromCollectionToDeck(card);
            }
            else if (fromDeck)
            {
                if (collection)
                    dropSuccessful = dragFromDeckToCollection(card);
            }

            if (!dropSuccessful)
            {
                if (fromCollection)
                    dragFromCollectionFailed(card);
                else if (fromDeck)
                    dragFromDeckFailed(card);
            }

            GameObject.Destroy(card.gameObject);
        }

        /// <summary>
        /// Applies a drop on the deck after rechecking the limits. An error key is shown as a
        /// marquee error; zero capacity without an error fails silently.
        /// </summary>
        bool dragFromCollectionToDeck(EditorCard card)
        {
            if (XDebug.Verify(card != null && getSourceUi(card) == CollectionUi))
            {
                uint limit;
                string err = canAddCardToDeck(card, out limit);
                if (err == null && limit > 0)
                {
                    addCardToDeck(card);
                    return true;
                }
                else if (err != null)
                {
                    displayMarqueeError( Localization.Get( err ), TextAnchor.MiddleCenter, Color.white, 2f );
                }
            }
            return false;
        }

        /// <summary>
        /// A drop on the collection removes the dragged count from the Deck model and scrolls the
        /// collection to the card, refreshing its count.
        /// </summary>
        bool dragFromDeckToCollection(EditorCard card)
        {
            if (XDebug.Verify(card != null && getSourceUi(card) == DeckUi))
            {
                removeCardFromDeckFinalize(card);
                updateCollectionCardCount(card.Guid, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Nothing to undo: a drag from the collection changes no counts before the drop.
        /// </summary>
        void dragFromCollectionFailed(EditorCard card)
        {
            XDebug.Verify(card != null && getSourceUi(card) == CollectionUi, "dragFromCollectionFailed() - null card or unexpected source");
        }

        /// <summary>
        /// Restores the deck view count that beginDragFromDeck lowered. The sum is capped by the
        /// rarity limit, or by 200 on mobile, and without over-include also by the owned count;
        /// with over-include the excess is flagged phantom. For example, showing 2 after a one-card
        /// drag restores 3.
        /// </summary>
        void dragFromDeckFailed(EditorCard card)
        {
            if (!XDebug.Verify(card != null && getSourceUi(card) == DeckUi, "dragFromDeckFailed() - null card or unexpected source"))
                return;

            var sourceCard = DeckUi.FindCard(card.Guid) as EditorCard;
            if (sourceCard == null)
            {
                XDebug.Log("dragFromDeckFailed() - failed to find source card");
                return;
            }

            CardRarity rarity = card.CardData.rarity;
            uint maxInDeck = isMob ? 200 : GameDatabase.GetMaxCountInDeckByRarity(rarity);
            uint deckCount = sourceCard.Count + card.Count;
            deckCount = Math.Min(deckCount, maxInDeck);
            uint collectionCount = getCollectionCount(sourceCard.Guid);
            bool phantom = false;
            if (!AllowOverInclude)
            {
                deckCount = Math.Min(deckCount, collectionCount);
            }
            else 
            {
                phantom = deckCount > collectionCount;
            }
            DeckUi.UpdateCount(card.Guid, collectionCount, deckCount, phantom);
        }

        /// <summary>
        /// Uses the main camera for the screen-to-rectangle test, like updateDraggingCardPosition.
        /// </summary>
        bool checkIntersection(CardScrollUi scrollview, Vector3 screenpos)
        {
            bool r;
            if (RectTransformUtility.RectangleContainsScreenPoint(scrollview.GetComponent<RectTransform>(), screenpos, Camera.main))
                r = true;
            else
                r = false;
            return r;
        }

        /// <summary>
        /// Sums the counts of the in-flight duplicates that show the given card; a null list fails
        /// verification and counts zero.
        /// </summary>
        uint getInFlightCount(List<EditorCard> inFlightList, GUID cardGuid)
        {
            if (!XDebug.Verify(inFlightList != null))
                return 0;

            uint totalCount = 0;
            foreach (var card in inFlightList)
            {
                if (card.Guid == cardGuid)
                    totalCount += card.Count;
            }
            return totalCount;
        }

        /// <summary>
        /// Reads the editor's collection copy, not the player's live collection, and returns 0 when
        /// there is none.
        /// </summary>
        public uint getCollectionCount(GUID cardGuid)
        {
            if (Collection == null)
                return 0;

            uint collectionCount = Collection.GetCardCount(cardGuid);

            return collectionCount;
        }

        /// <summary>
        /// Copies of one card that the panel shows plus those still animating toward it, so limits
        /// count cards before they land.
        /// </summary>
        uint getPendingCount(GUID cardGuid, CardScrollUi ui, List<EditorCard> inFlightList)
        {
            uint pendingCount = 0;
            var pendingCard = ui.FindCard(cardGuid) as EditorCard;
            if (pendingCard != null)
                pendingCount += pendingCard.Count;

            return pendingCount + getInFlightCount(inFlightList, cardGuid);
        }

        /// <summary>
        /// Total of every card in the panel plus every in-flight card, used for the 200-card deck
        /// cap.
        /// </summary>
        uint getPendingCount(CardScrollUi ui, List<EditorCard> inFlightLookup)
        {
            uint pendingCount = 0;
            foreach (var card in ui.Cards)
            {
                var editorCard = card as EditorCard;
                if (editorCard != null)
                    pendingCount += editorCard.Count;
            }

            if (XDebug.Verify(inFlightLookup != null))
            {
                foreach (var card in inFlightLookup)
                {
                    pendingCount += card.Count;
                }
            }

            return pendingCount;
        }

        void finishInFlightCards()
        {
            finishInFlightCards(inFlightToCollection);
            finishInFlightCards(inFlightToDeck);
        }

        /// <summary>
        /// Cancels every running add or remove animation so the deck reaches a settled state before
        /// leaving, renaming, exporting or importing. It loops over a copy so that entries removed
        /// from the original list during cancellation do not disturb the loop.
        /// </summary>
        void finishInFlightCards(List<EditorCard> inFlightList)
        {
            if (XDebug.Verify(inFlightList != null))
            {
                var lookup = new List<EditorCard>(inFlightList);
                foreach (var card in lookup)
                {
                    AnimPath.Cancel(card.gameObject, true);
                }
            }
        }

        void removeInFlightCard(List<EditorCard> inFlightList, EditorCard card)
        {
            if (!XDebug.Verify(inFlightList != null && card != null))
                return;

            // The removal is verified because each duplicate must have been added to the list when
            // its animation started.
            XDebug.Verify(inFlightList.Remove(card));
        }

        /// <summary>
        /// Checks validity, ownership and limits, then sends an animated duplicate from the
        /// collection to the deck. The Deck model changes only when the animation finishes
        /// (rightClickAddCardToDeckFinish). Until then the duplicate sits in inFlightToDeck so its
        /// count blocks further adds.
        /// </summary>
        bool rightClickAddCardToDeck(EditorCard card, bool stack = false)
        {
            if (!XDebug.Verify(card != null && getScrollUi(card) == CollectionUi))
                return false;

            if (!card.IsValidInDeck)
                return false;

            uint deckPending = getPendingCount(card.Guid, DeckUi as CardScrollUi, inFlightToDeck);
            uint collectionCount = getCollectionCount(card.Guid);
            // The unsigned difference is cast to int so that more pending than owned reads as
            // negative; for example, 2 owned and 3 pending gives -1 and stops the add unless
            // over-include is allowed.
            int cardsLeft = (int)(collectionCount - deckPending);
            if (!AllowOverInclude && cardsLeft <= 0)
            {
                AudioData.Instance.GameplayError?.Play2D();
                displayMarqueeMessage( Localization.Get("AllCopiesAdded"), TextAnchor.MiddleCenter, Color.white, 2f );
                return false;
            }

            uint slotCapacity;
            string err = canAddCardToDeck(card, out slotCapacity);
            // A missing error with zero capacity plays only the error sound, without a message.
            if (err != null || slotCapacity <= 0)
            {
                if (err != null)
                    displayMarqueeMessage( Localization.Get( err ), TextAnchor.MiddleCenter, Color.white, 2f );
                AudioData.Instance.GameplayError?.Play2D();
                return false;
            }

            uint dragCount = (uint)(stack ? slotCapacity : 1);
            if (dragCount == 0)
            {
                AudioData.Instance.GameplayError?.Play2D();
                return false;
            }

            hideCardTooltips();
            disableScrolling();
            var animatedCard = duplicateCard(card);
            // Phantom when the cards already pending plus this add exceed the owned count.
            animatedCard.Phantom = deckPending + dragCount > collectionCount;
            animatedCard.SetupCount(dragCount);
            animatedCard.HideCount();
            animatedCard.BeginDrag();
            // The animation rises from the collection card by the popup offset, then travels to
            // the slot that DeckUi reports for the card.
            Vector3 source = CollectionUi.GetCardOrSlugPosition(card) + new Vector3(0f, 0f, GameDatabase.Instance.uiData.DeckEditorAddRemoveCardPopupZ);
            Vector3 dest = DeckUi.GetCardDestination(card);
            AnimPath.Animate(animatedCard.gameObject, new[] {
                    new AnimPath.Node(source, card.transform.rotation, animatedCard.transform.localScale, GameDatabase.Instance.uiData.DeckEditorAddRemoveCardAnim0),
                    new AnimPath.Node(dest, card.transform.rotation, animatedCard.transform.localScale, GameDatabase.Instance.uiData.DeckEditorAddRemoveCardAnim1),
                },
                () => rightClickAddCardToDeckFinish(animatedCard));
            inFlightToDeck.Add(animatedCard);
            return true;
        }

        /// <summary>
        /// Unlike adding, removal updates the deck view and the Deck model at once, before the
        /// animation. Only the collection count waits for the card to arrive
        /// (rightClickRemoveCardFromDeckFinish).
        /// </summary>
        bool rightClickRemoveCardFromDeck(EditorCard card, bool stack = false)
        {
            if (!XDebug.Verify(card != null && getScrollUi(card) == DeckUi))
                return false;

            if (card.Count == 0)
                return false;

            // Refuses when the view count and the Deck model disagree, so the removal starts from
            // a consistent count.
            if (!XDebug.Verify(Deck.GetCardCount(card.Guid) == card.Count))
                return false;

            hideCardTooltips();
            disableScrolling();
            
            uint dragCount = (uint)(stack ? card.Count : 1);
            // Shift removes the whole stack, leaving zero; otherwise one copy goes and the rest
            // stay. For example, 3 copies become 2.
            uint deckCount = card.Count >= dragCount ? (uint)(card.Count - dragCount) : 0;
            Vector3 source = DeckUi.GetCardOrSlugPosition(card);

            var animatedCard = duplicateCard(card);
            animatedCard.SetupCount(dragCount);
            animatedCard.HideCount();
            animatedCard.transform.position = source;
            animatedCard.transform.localScale = CollectionUi.GetCardScale();
            uint collectionCount = getCollectionCount(card.Guid);
            bool isPhantom = deckCount > collectionCount;
            DeckUi.UpdateCount(card.Guid, collectionCount, deckCount, isPhantom);
            // Called after the view count is lowered, so a card whose count reached zero, with
            // nothing in flight to the deck, is removed from the deck view.
            removeCardFromDeckFinalize(animatedCard);
            DeckUi.OnScroll(Vector2.zero);
            animatedCard.BeginDrag();
            Vector3 mid = source + new Vector3(0f, 0f, GameDatabase.Instance.uiData.DeckEditorAddRemoveCardPopupZ);
            Vector3 dest = CollectionUi.GetCardDestination(card);
            AnimPath.Animate(animatedCard.gameObject, new[] {
                    new AnimPath.Node(mid, card.transform.rotation, animatedCard.transform.localScale, GameDatabase.Instance.uiData.DeckEditorAddRemoveCardAnim0),
                    new AnimPath.Node(dest, card.transform.rotation, animatedCard.transform.localScale, GameDatabase.Instance.uiData.DeckEditorAddRemoveCardAnim1),
                },
                () => rightClickRemoveCardFromDeckFinish(animatedCard));
            inFlightToCollection.Add(animatedCard);
            return true;
        }

        /// <summary>
        /// Scrolling comes back before the checks so that a failed check cannot leave the panels
        /// frozen; the duplicate then leaves the in-flight list and its count is added to the Deck
        /// model.
        /// </summary>
        void rightClickAddCardToDeckFinish(EditorCard card)
        {
            enableScrolling();

            if (!XDebug.Verify(card != null && card.container == null && getSourceUi(card) == CollectionUi))
                return;

            removeInFlightCard(inFlightToDeck, card);
            addCardToDeck(card);
            GameObject.Destroy(card.gameObject);
        }

        /// <summary>
        /// The Deck model was already updated when the removal started; here only the collection
        /// card count is refreshed and scrolled to.
        /// </summary>
        void rightClickRemoveCardFromDeckFinish(EditorCard card)
        {
            enableScrolling();

            if (!XDebug.Verify(card != null && card.container == null && getSourceUi(card) == DeckUi))
                return;

            removeInFlightCard(inFlightToCollection, card);
            updateCollectionCardCount(card.Guid, true);
            GameObject.Destroy(card.gameObject);
        }

        /// <summary>
        /// Adds as many copies of the card's count as still fit. The room left is the rarity cap
        /// when over-include is allowed, or the owned count otherwise, minus what the deck already
        /// holds. For example, 3 owned, 2 in the deck and a count of 4 adds 1. On success the deck
        /// view, the count label, the histogram and the collection card are all updated.
        /// </summary>
        void addCardToDeck(EditorCard card)
        {
            if (!XDebug.Verify(card != null && card.CardData != null) || card.Count <= 0)
                return;

            uint existentCount = Deck.GetCardCount(card.Guid);
            CardRarity rarity = card.CardData.rarity;
            uint maxInDeck = GameDatabase.GetMaxCountInDeckByRarity(rarity);
            uint collectionCount = getCollectionCount(card.Guid);
            uint availCount = AllowOverInclude ? maxInDeck : collectionCount;
            availCount = (uint)(availCount >= existentCount ? (availCount - existentCount) : 0);
            uint addCount = Math.Min(availCount, card.Count);
            if (addCount <= 0)
                return;

            // The collection is passed as a hard limit to the Deck model only when phantom copies
            // are not allowed.
            CardList forceLimitList = AllowOverInclude ? null : Collection;
            if (Deck.AddCardFromCollection(forceLimitList, card.Guid, addCount, out existentCount, isMob))
            {
                SetModified();
                // existentCount now holds the deck's new total, which decides whether the deck
                // card shows as phantom.
                bool phantom = collectionCount < existentCount;
                DeckUi.SetCardCount(card.Guid, existentCount, card.IsOwned, card.AllowGallery, false, phantom, true);
                DeckUi.UpdateCount(card.Guid, collectionCount, existentCount, phantom);
                DeckUi.UpdateCardCount();
                DeckUi.OnScroll(Vector2.zero);

                var hg = Histogram;
                if (XDebug.Verify(hg != null))
                    hg.Add(card.CardData, addCount);

                updateCollectionCardCount(card.Guid, false);
            }
            else
            {
                XDebug.Log("addCardToDeck - fail:{0}; added={1};", card);
            }
        }

        /// <summary>
        /// Removes the card's count from the Deck model and the histogram. The deck view card is
        /// removed only when nothing of it remains visible or in flight. The panel's horizontal
        /// scroll position is kept across the removal.
        /// </summary>
        void removeCardFromDeckFinalize(EditorCard card)
        {
            if (!XDebug.Verify(card != null))
                return;

            if (getPendingCount(card.Guid, DeckUi, inFlightToDeck) == 0)
            {
                var deckCard = DeckUi.FindCard(card.Guid);
                if (SelectedCard == deckCard)
                    Select(null);
                float normalizedPosition = DeckUi.HorizontalNormalizedPosition;
                DeckUi.RemoveCard(deckCard as EditorCard);
                DeckUi.HorizontalNormalizedPosition = normalizedPosition;
            }

            uint removeCount = card.Count;
            Deck.RemoveCard(card.Guid, removeCount);
            SetModified();
            DeckUi.UpdateCardCount();
            var hg = Histogram;
            if (XDebug.Verify(hg != null))
                hg.Remove(card.CardData, removeCount);
        }

        /// <summary>
        /// Returns null with the number of copies that may still be added, or a localisation error
        /// key with a limit of 0. Checks run in order: card validity, the 200-card total including
        /// in-flight cards, the mobile shortcut, the per-rarity cap and, without over-include, the
        /// owned count. For example, 40 pending in total, a rarity cap of 3, 1 pending of this card
        /// and 2 owned gives min(160, 2), then min(2, 1), so 1.
        /// </summary>
        string canAddCardToDeck(EditorCard card, out uint limit)
        {
            if (!XDebug.Verify(card != null))
            {
                limit = 0;
                return "InternalError";
            }

            if (!card.IsValidInDeck)
            {
                limit = 0;
                return "NotValidInDeck";
            }

            uint totalDeckPending = getPendingCount(DeckUi, inFlightToDeck);
            if (totalDeckPending >= 200)
            {
                limit = 0;
                return "DeckMaxReached";
            }

            // On mobile only the total cap applies, and at most 4 copies are offered per add; with
            // 198 pending, 2 are offered.
            if (isMob)
            {
                limit = Math.Min(4, (200 - totalDeckPending));
                return null;
            }

            uint cardDeckPending = getPendingCount(card.Guid, DeckUi, inFlightToDeck);

            CardRarity rarity = card.CardData.rarity;
            uint limitByRarity = GameDatabase.GetMaxCountInDeckByRarity(rarity);
            if (cardDeckPending >= limitByRarity)
            {
                limit = 0;
                return getLimitByRarityErrorString(card.Rarity);
            }

            limit = Math.Min(200 - totalDeckPending, limitByRarity - cardDeckPending);
            if (!AllowOverInclude)
            {
                uint collectionCount = getCollectionCount(card.Guid);
                // The limit is zeroed before the Min, so it stays 0 even when the unsigned
                // subtraction wraps because pending is at or above the owned count.
                if (collectionCount <= cardDeckPending)
                    limit = 0;
                limit = Math.Min(limit, collectionCount - cardDeckPending);
            }
            return null;
        }

        /// <summary>
        /// Maps a rarity to its localisation key; any other rarity logs a warning and falls back to
        /// InternalError.
        /// </summary>
        string getLimitByRarityErrorString(CardRarity rarity)
        {
            switch (rarity)
            {
                case CardRarity.Common:
                    return "DeckMaxCommon";
                case CardRarity.Uncommon:
                    return "DeckMaxUncommon";
                case CardRarity.Rare:
                    return "DeckMaxRare";
                case CardRarity.Epic:
                    return "DeckMaxEpic";
                default:
                    XDebug.LogWarning("Unhandled card rarity: {0}", rarity);
                    break;
            }
            return "InternalError";
        }

        /// <summary>
        /// Refreshes the collection card for a GUID from the owned count and the deck count. Owned
        /// and collected both mean at least one copy is owned, and phantom means the deck holds
        /// more than are owned. scrollTo brings the card into view.
        /// </summary>
        void updateCollectionCardCount(GUID cardguid, bool scrollTo)
        {
            uint alloc = getCollectionCount(cardguid);
            uint deck = Deck.GetCardCount(cardguid);
            bool collected = alloc != 0;
            bool owned = collected;
            bool phantom = deck > alloc;
            var cd = CardDatabase.Instance.GetCardData(cardguid);
            if (!XDebug.Verify(cd != null))
                return;
            bool isFullArt = cd.IsFullArt;
            CollectionUi.SetCardCount(cardguid, alloc, collected, owned, isFullArt, phantom, scrollTo);

            EditorCard collectionCard = CollectionUi.FindCard(cardguid) as EditorCard;
            if (collectionCard != null)
            {
                // The pips show owned, in-deck and excess counts. The excess is clamped at zero
                // after the unsigned subtraction is cast to int; for example, 1 in the deck and 3
                // owned gives 0.
                collectionCard.SetupPipCount(alloc, deck, (uint)Math.Max(0, (int)(deck - alloc)));
            }
        }

        /// <summary>
        /// Pushes the editor scene so that leaving the collection screen can come back here.
        /// </summary>
        public void OnCollectionButtonClicked()
        {
            ClientController.Instance.PushScene("DeckEditor");
            ClientController.Instance.ShowCardCollection();
        }

        /// <summary>
        /// Leaves without saving: clears the modified flag and every modal state, then returns to
        /// the previous scene.
        /// </summary>
        public void exit()
        {
            hasBeenModified = false;
            ModalStates.Instance.Clear(ModalState.SettingsMenu);
            ModalStates.Instance.HardReset();
            ClientController.Instance.LoadLastScene();
        }

        /// <summary>
        /// Settles animating cards first so the deck is consistent, then either runs the supplied
        /// back action or the built-in save-or-leave flow.
        /// </summary>
        public void OnBackButtonPressed()
        {
            finishInFlightCards();
            
            if (HasBackAction)
                BackAction();
            else
                displayBackPanel();
        }

        /// <summary>
        /// Escape closes the topmost modal first, then backs out of the filter panel, and only then
        /// acts as Back.
        /// </summary>
        public void EscapeKeyHandler()
        {
            if (Application.isFocused)
            {
                if (ModalStates.TryEscape())
                    return;

                if (CollectionUi != null && CollectionUi.Filters != null)
                {
                    if (CollectionUi.Filters.TryEscape())
                        return;
                }

                OnBackButtonPressed();
            }
        }

        /// <summary>
        /// Not used in draft mode. Without edits it leaves at once; with edits it shows the back
        /// panel as the settings menu modal, whose clear callback hides the panel again.
        /// </summary>
        void displayBackPanel()
        {
            if (!XDebug.Verify(!DraftFilter))
                return;

            if (!hasBeenModified)
            {
                exit();
                return;
            }

            // show window
            BackPanel.gameObject.SetActive(true);
            ModalStates.Instance.Set(ModalState.SettingsMenu, null, () => BackPanel.gameObject.SetActive(false));
            AudioData.Instance.UiNotificationLow?.Play2D();
        }

        // menu callbacks

        public void OnSettingsSaveAndExitButtonClicked()
        {
            // Outside mobile and unless validation is skipped, the deck is validated first. An
            // invalid deck selected for the current match cannot be saved and gets only an OK
            // dialog; any other invalid deck asks for confirmation. A deck with an unset or
            // default path or power, while a non-default relic of that type is available, also
            // asks first. Each Yes saves through saveAndExit.
            ModalStates.Instance.Clear(ModalState.SettingsMenu);

            if (!isMob && !SkipDeckValidation)
            {
                // validate deck here and show a popup if not ok
                Deck.Validate( Collection, Relics, ClientController.Instance.IsMob, ClientController.Instance.GameSettings);
                if (!Deck.IsEquippable)
                {
                    if (ClientController.Instance.MatchSelectedDeckId.IsValid && Deck.Dbid == ClientController.Instance.MatchSelectedDeckId)
                    {
                        GameDialog.Show(Localization.Get("Match_DeckInUse"),
                            Localization.Get("OK"), (tok) => GameDialog.Hide(tok), 0f);
                        return;
                    }

                    GameDialog.Show(
                        Localization.GetFormatted(Deck.IsPhantom ? "InvalidDeckPrompt_Phantom" : "InvalidDeckPrompt", MinDeckSize),
                        Localization.Get("Yes"), (tok) => { GameDialog.Hide(tok); saveAndExit(); },
                        Localization.Get("No"), GameDialog.Hide, -1f
                    );
                    return;
                }

                // clearCrafted is true when the deck's path modifier is set and is not the default
                // path, and clearDraft likewise for the power modifier.
                GUID pathGuid = Deck.PathPlayerModifier;
                GUID powerGuid = Deck.PowerPlayerModifier;
                GUID defaultPathGuid = CardDatabase.Instance.Relics.DefaultPath != null ? CardDatabase.Instance.Relics.DefaultPath.guid : GUID.Invalid;
                GUID defaultPowerGuid = CardDatabase.Instance.Relics.DefaultPower != null ? CardDatabase.Instance.Relics.DefaultPower.guid : GUID.Invalid;
                bool clearCrafted = pathGuid != GUID.Invalid && pathGuid != defaultPathGuid;
                bool clearDraft = powerGuid != GUID.Invalid && powerGuid != defaultPowerGuid;
                if (!clearCrafted || !clearDraft)
                {
                    bool hasCraftedPower = false;
                    bool hasDraftedPath = false;
                    foreach (var guid in Relics)
                    {
                        if (guid != defaultPathGuid && guid != defaultPowerGuid)
                        {
                            CardData cd = CardDatabase.Instance.GetCardData(guid);
                            if (cd != null)
                            {
                                if (cd.type == CardType.Power)
                                {
                                    hasCraftedPower = true;
                                }
                                else if (cd.type == CardType.Path)
                                {
                                    hasDraftedPath = true;
                                }
                            }
                        }
                    }
                    // The prompt appears only for a slot left at its default while a non-default
                    // option of that type is available.
                    if ((!clearDraft && hasCraftedPower) || (!clearCrafted && hasDraftedPath))
                    {
                        GameDialog.Show(
                            Localization.GetFormatted("SetPathAndPowerPrompt"),
                            Localization.Get("Yes"), (tok) => { GameDialog.Hide(tok); saveAndExit(); },
                            Localization.Get("No"), GameDialog.Hide, -1f
                        );
                        return;
                    }
                }
            }

            saveAndExit();
        }

        /// <summary>
        /// Not allowed in draft mode; leaves without saving.
        /// </summary>
        public void OnSettingsExitWithoutSavingButtonClicked()
        {
            if ( XDebug.Verify( DraftFilter == false ) )
            {
                exit();
            }
        }

        public void OnSettingsCancelButtonClicked()
        {
            ModalStates.Instance.Clear(ModalState.SettingsMenu);
        }

        /// <summary>
        /// Makes the back panel non-interactive so its buttons cannot start a second save, requests
        /// the save with exit as its completion, and equips a valid deck with a database id right
        /// after the request, without waiting for the save to complete.
        /// </summary>
        void saveAndExit()
        {
            if ( XDebug.Verify( DraftFilter == false ) )
            {
                if ( XDebug.Verify( backPanelCanvasGroup != null ) )
                {
                    backPanelCanvasGroup.interactable = false;
                }
            
                ClientController.Instance.SaveDeck(Deck, () =>
                {
                    exit();
                });
                if (Deck.Dbid != DBID.Invalid && Deck.IsEquippable)
                {
                    ClientController.Instance.SetEquippedDeck(Deck.Dbid);
                }
            }
        }

        /// <summary>
        /// Despite the variable name, this toggles whichever layout root matches the current
        /// orientation.
        /// </summary>
        void showDeckEditorLayout( bool value )
        {
            var horLayout = IsVerticalDeckEditor == true? VerticalEditorLayout: HorizontalEditorLayout;
            if ( XDebug.Verify( horLayout != null ) )
            {
                horLayout.SetActive( value );
            }
        }

        /// <summary>
        /// Settles animating cards, closes the settings menu and opens the art selector for the
        /// deck.
        /// </summary>
        public void OnSettingsNameButtonClicked()
        {
            finishInFlightCards();
            ModalStates.Instance.Clear(ModalState.SettingsMenu);

            if ( XDebug.Verify( ArtSelectorUi != null ) )
            {
                ArtSelectorUi.Show( Deck );
            }
        }

        public void OnExportButtonClicked()
        {
            finishInFlightCards();
            ModalStates.Instance.Clear(ModalState.SettingsMenu);
            exportDeck();
        }

        /// <summary>
        /// Copies the deck's human-readable text to the system clipboard and confirms; an empty
        /// export shows nothing.
        /// </summary>
        void exportDeck()
        {
            var export = Deck.ExportHumanReadable();
            if (!String.IsNullOrEmpty(export))
            {
                GUIUtility.systemCopyBuffer = export;
                GameDialog.ShowOk(Localization.Get( "DeckExported" ) );
            }
        }

        public void OnImportButtonClicked()
        {
            ModalStates.Instance.Clear(ModalState.SettingsMenu);
            importDeck();
        }

        /// <summary>
        /// Reads a deck from the clipboard. An empty clipboard gets its own message, and replacing
        /// a non-empty deck asks for confirmation first.
        /// </summary>
        void importDeck()
        {
            finishInFlightCards();
            var import = GUIUtility.systemCopyBuffer;
            if (String.IsNullOrEmpty(import))
            {
                GameDialog.ShowOk(Localization.Get("DeckImportEmptyClipboard" ) );
                return;
            }
            if (Deck != null && Deck.Count > 0)
            {
                GameDialog.Show(Localization.Get("DeckImportConfirm"), Localization.Get("OK"), (tok) =>
                {
                    importDeck(import);
                    GameDialog.Hide(tok);
                }, Localization.Get("Cancel"), (tok) =>
                {
                    GameDialog.Hide(tok);
                }, -1);
                return;
            }
            importDeck(import);
        }

        /// <summary>
        /// Any parse result that is null or empty, or that fails to apply, ends in the same import
        /// error dialog.
        /// </summary>
        void importDeck(string import)
        {
            var deck = Deck.Import(import);
            if (deck != null && deck.Count > 0 && importDeck(deck))
                return;

            GameDialog.ShowOk(Localization.Get("DeckImportError" ) );
        }

        /// <summary>
        /// Copies the imported deck into the edited one: name only when non-empty, art, player
        /// modifiers (replaced, not merged) and all cards. It then rebuilds the histogram, marks
        /// the deck modified and refreshes both panels.
        /// </summary>
        bool importDeck(Deck deck)
        {
            if (!XDebug.Verify(DeckUi != null))
                return false;

            if (!XDebug.Verify(deck != null && deck.Cards != null))
                return false;
                
            // The finally block re-enables scrolling even if applying the import throws.
            try
            {
                disableScrolling();

                // only set the name if it is a non-empty string. By Design
                // since we do not have tutorial decks with a name, 
                // we do prevent such actions from happening.
                if ( string.IsNullOrEmpty( deck.Name ) == false)
                {
                    Deck.Name = deck.Name;
                }
                Deck.Art = deck.Art;

                Deck.ClearPlayerModifiers();
                if (deck.PlayerModifiers != null)
                {
                    foreach (var playerModifier in deck.PlayerModifiers)
                    {
                        Deck.SetPlayerModifier(playerModifier);
                    }
                }

                Deck.SetAllCards(deck.Cards);

                // count number of cards per elementEnum type in the deck and initialize it
                var hg = Histogram;
                if (XDebug.Verify(hg != null) == true)
                {
                    hg.Clear();
                    foreach (var kvp in Deck)
                    {
                        hg.Add(CardDatabase.Instance.GetCardData(kvp.Key), (uint)kvp.Value.Count);
                    }
                }

                SetModified();
                DeckUi.RefreshCards();
                DeckUi.UpdateDeckName();
                DeckUi.UpdateCardCount();
                CollectionUi.RefreshCards();
            }
            finally
            {
                enableScrolling();
            }
            return true;
        }

        public void OnSnapshotButtonClicked()
        {
            ModalStates.Instance.Clear(ModalState.SettingsMenu);

            snapshotDeck();
        }

        protected IEnumerator snapshotDeck()
        {
            if ( XDebug.Verify( RenderToTextureCamera != null ) == false )
                yield return null;

            yield return Util.TempObject.WaitForFixedUpdate;
        }

        /// <summary>
        /// The first call instantiates and shows the panel and returns. Later calls reuse it, do
        /// nothing while the relic selection modal is already active, and otherwise register that
        /// modal with a hide callback before showing the panel.
        /// </summary>
        protected void showRelicSelectionPanel()
        {
            if ( RelicSelectionPanel == null )
            {
                // LoadInParent is tested through Unity's object-to-bool conversion, which fails
                // for a missing or destroyed transform.
                if ( XDebug.Verify( RelicSelectionPanelPrefab != null && LoadInParent ) )
                {
                    RelicSelectionPanel = RelicSelectionPanel.InstantiateAndShow( this );
                }
                return;
            }

            if ( ModalStates.Instance.IsActive( ModalState.RelicSelection ) )
            {
                XDebug.Verify( RelicSelectionPanel.IsActive() );
                return;
            }

            ModalStates.Instance.Set( ModalState.RelicSelection, RelicSelectionPanel, () => RelicSelectionPanel.Hide() );
            RelicSelectionPanel.Show();
        }

        /// <summary>
        /// Mobile relaxes several limits: a fixed 200 cap when restoring deck counts, only the
        /// total cap when adding, no save validation, and no automatic tutorial.
        /// </summary>
        bool isMob { get { return ClientController.Instance.IsMob; } }

        void errorDialog( string message, bool localize = true )
        {
            if( localize == true )
            {
                message = Localization.Get( message );
            }
            GameDialog.Show( message, Localization.Get( "OK" ), null );
        }

        /// <summary>
        /// Shows a message, localised by default, whose OK button returns to the main menu.
        /// </summary>
        void fatalError( string message, bool localize = true )
        {
            if ( localize == true )
            {
                message = Localization.Get( message );
            }

            GameDialog.Show( message, Localization.Get( "OK" ), (gdtok) => ClientController.Instance.LoadMainMenu() );
        }

        /// <summary>
        /// Clearing the static settings means a later scene load without ShowDeckEditor starts from
        /// defaults instead of reusing this session's settings.
        /// </summary>
        public override void OnDestroy()
        {
            s_settings = null;
            base.OnDestroy();
        }

        /// <summary>
        /// Any change to the rect's size restarts the safe-area update.
        /// </summary>
        protected void OnRectTransformDimensionsChange()
        {
            BrisaTec.Util.MonoBehaviourUtil.SafeStartSingleCoroutine( this, ref updateSafeAreaCoroutine, updateSafeArea() );
        }

        /// <summary>
        /// Waits one frame so the layout settles, then passes the canvas safe-area offsets to the
        /// histogram, which is the only element adjusted here.
        /// </summary>
        IEnumerator updateSafeArea()
        {
            yield return null;

            if ( XDebug.Verify( Histogram != null ) )
            {
                var offsets = BrisaTec.Util.SafeAreaFitter.GetOffsetsInCanvasCoordinates( transform.GetComponent<Canvas>() );
                Histogram.UpdateSafeArea( offsets );
            }
        }
    }
}

/*
 * Deck customization screen that takes the deck editor's place while open, where the user picks
 * cover art from a scroll view of slugs, renames the deck, and picks a cardback background and
 * trim through a shared CardbackSelectionUi. Show hides the editor, runs the one-time Start
 * wiring, builds the art slugs from the deck and its cards, and preselects the current art. Edits
 * stay in CurrentDeckArtSelection, the name field and CardbackSelection until OK copies each
 * changed value into the deck. OK, Cancel and the top bar Back all hide this screen and show the
 * deck editor again. Resolution changes rescale the cardback preview to the canvas height.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg {
    public class ArtSelectorUi : MonoBehaviour, IResolutionChangeHandler {

        public DeckEditorUi DeckEditorUi;

        public GameObject TopBarOverlay;
        public GameObject LayoutParent;
        public GameObject NamePanel;
        public Color DeckNameColor = Color.white;
        public DeckSlug DeckSlugPrefab;
        public DeckManagerScrollView ScrollView;
        public ProxyInputField NameField;
        public ProxyButton OKButton;
        public ProxyButton CancelButton;
        public ProxyToggle SelectDeckArtButton;
        public ProxyToggle SelectCardBackButton;
        public ProxyToggle SelectCardTrimButton;
        public CardbackSelectionUi CardbackSelection;
        public RawImage DeckArtPreview;
        public float CardbackPreviewScale = 95f;

        [HideInInspector]
        public GUID CurrentDeckArtSelection;
        /// <summary>
        /// Passed to ScrollView.Init in Start; initSlugs searches it for the current art and gives
        /// the found index to ScrollView.Select, so its order has to match the scroll view's slugs.
        /// </summary>
        private List<DeckSlug> artslugs = new List<DeckSlug>();
        private Deck deck;
        /// <summary>
        /// Start is called by Unity and again by every Show, so this guard keeps the listeners and
        /// delegates from being added more than once.
        /// </summary>
        private bool started = false;
        private bool hasShownCardMaterials = false;
        private bool hasShownCardTrims = false;
        private Canvas canvas;

        /// <summary>
        /// Compares the parent canvas height with a 500-unit reference, so a 1000-unit tall canvas
        /// gives 2.0. Returns 1.0 while no canvas has been found, which is the case before Start
        /// has run.
        /// </summary>
        public float GetCanvasScaleFactor() {
            float scaleFactor = 1.0f;
            if(canvas != null) {
                scaleFactor = canvas.gameObject.GetComponent<RectTransform>().rect.height / 500.0f;
            }
            return scaleFactor;
        }

        #region Unity API

        void Start() {
            if(!started) {
                // The canvas is assigned inside the check; the empty body is intentional because
                // only the assignment matters.
                if (XDebug.Verify((canvas = gameObject.GetComponentInParent<Canvas>()) != null)) { }

                if (XDebug.Verify(ScrollView != null)) {
                    ScrollView.AutoSelectOnScroll = true;
                    ScrollView.Init(artslugs);
                    ScrollView.OnSelect += onScrollViewSelect;
                }

                if (XDebug.Verify(NameField != null)) {
                    // Each typed character is passed to onDeckNameValidateInput, and names are
                    // capped at 40 characters.
                    NameField.Instance.characterLimit = 40;
                    NameField.Instance.onValidateInput = onDeckNameValidateInput;
                    NameField.Instance.onValueChanged.AddListener(onNameChanged);
                }

                ProxyButton.VerifySetButtonClickHandler(OKButton, OnClickOk);
                ProxyButton.VerifySetButtonClickHandler(CancelButton, OnClickCancel);

                // Each tab toggle reacts only when it turns on, so turning a toggle off does
                // nothing here.
                ProxyToggle.VerifySetValueChangedAction(SelectDeckArtButton, delegate (bool value) {
                    if(value) {
                        OnSelectDeckArtButton();
                    }
                });

                ProxyToggle.VerifySetValueChangedAction(SelectCardBackButton, delegate (bool value) {
                    if(value) {
                        OnSelectCardMaterialButton();
                    }
                });

                // The background tab can only be used if at least one background cardback is
                // visible, locked or unlocked. This is worked out once, on the first Start.
                hasShownCardMaterials = CardbackSelectionUi.GetVisibleUnlockedCardbacks(CardbackType.Background).Count > 0 
                    || CardbackSelectionUi.GetVisibleLockedCardbacks(CardbackType.Background).Count > 0;

                ProxyToggle.VerifySetValueChangedAction(SelectCardTrimButton, delegate (bool value) {
                    if(value) {
                        OnSelectCardTrimButton();
                    }
                });

                hasShownCardTrims = CardbackSelectionUi.GetVisibleUnlockedCardbacks(CardbackType.Trim).Count > 0 
                    || CardbackSelectionUi.GetVisibleLockedCardbacks(CardbackType.Trim).Count > 0;

                started = true;
            }

            // Runs on every call, including the calls from Show, and reapplies the flags worked
            // out on the first Start.
            ProxyToggle.VerifySetInteractable(SelectDeckArtButton, true);
            ProxyToggle.VerifySetInteractable(SelectCardBackButton, hasShownCardMaterials);
            ProxyToggle.VerifySetInteractable(SelectCardTrimButton, hasShownCardTrims);
        }

        #endregion

        #region Public API

        /// <summary>
        /// Calls Start directly so the listeners exist even if Unity has not started this component
        /// yet. The deck is stored before initSlugs, which reads it.
        /// </summary>
        public void Show(Deck deck) {
            if (XDebug.Verify(LayoutParent != null)) {
                LayoutParent.SetActive(true);
            }

            Start();

            this.deck = deck;

            if (XDebug.Verify(DeckEditorUi != null)) {
                DeckEditorUi.Hide();
            }

            initSlugs();

            if (XDebug.Verify(NameField != null && deck != null)) {
                NameField.Instance.text = deck.Name;
            }

            gameObject.SetActive(true);

            if (XDebug.Verify(NamePanel != null)) {
                NamePanel.SetActive(true);
            }

            //Set up top bar:
            TopBar.SetNavButton(NavButtonType.Back, OnBackButtonPressed);
            if (XDebug.Verify(TopBar.IsInstantiated && TopBar.Instance.BackButton != null)) {
                TopBar.Instance.BackButton.Tooltip = "Cancel";
            }
            // Removes any tooltip still showing from the editor before this screen takes over.
            TooltipManager<UITooltip>.Clear();
            if (XDebug.Verify(TopBarOverlay != null)) {
                TopBarOverlay.SetActive(true);
            }

            // The cardback is only preselected when there is a deck; otherwise CardbackSelection
            // keeps whatever it had.
            if (XDebug.Verify(CardbackSelection != null) && deck != null) {
                CardbackSelection.SetSelectedCardback(deck.Cardback);
            }

            if (XDebug.Verify(SelectDeckArtButton != null)) {
                // Opens on the deck art tab; that toggle's value-changed action shows the scroll
                // view and hides the cardback selection.
                SelectDeckArtButton.isOn = true;
            }
        }

        /// <summary>
        /// Undoes what Show did but leaves the deck alone; OK and Cancel show DeckEditorUi
        /// afterwards.
        /// </summary>
        public void Hide() {
            gameObject.SetActive(false);

            if (XDebug.Verify(NamePanel != null)) {
                NamePanel.SetActive(false);
            }

            if (XDebug.Verify(TopBarOverlay != null)) {
                TopBarOverlay.SetActive(false);
            }

            if (XDebug.Verify(CardbackSelection != null)) {
                CardbackSelection.Hide();
            }
            TooltipManager<UITooltip>.Clear();

            if (XDebug.Verify(LayoutParent != null)) {
                LayoutParent.SetActive(false);
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds the slugs: the default NewDeckArt cover always comes first, then one slug for
        /// each card in the deck that has deck art, in CardDatabase order. A deck whose Art is
        /// invalid counts as using NewDeckArt, so slug 0 is selected. If the deck's art matches no
        /// slug, nothing is selected. When two slugs share the same art, FindIndex picks the first
        /// one.
        /// </summary>
        void initSlugs() {
            ScrollView.Clear();

            GUID currentArt = GUID.Invalid;
            if (XDebug.Verify(deck != null)) {
                currentArt = deck.Art;
            }

            if (currentArt == GUID.Invalid) {
                currentArt = Globals.NewDeckArt; //if we're editing a new deck, let the default selection be the default deck cover.
            }

            //deck cover art
            if (deck != null) {
                // The first slug uses NewDeckArt whatever deck.Art is, so the default cover can
                // always be chosen.
                ScrollView.AddSlug(DeckSlugPrefab).Init(null, DBID.Invalid, deck.Name, Color.white, Globals.NewDeckArt, null, deck.PathPlayerModifier, deck.PowerPlayerModifier, deck.CardColorFlags);

                //cards in the deck with cover art
                foreach (var kv in CardDatabase.Instance.byguid) {
                    // Only cards the deck actually holds (count above 0) that also have valid deck
                    // art get a slug.
                    if (deck.GetCardCount(kv.Key) > 0 && kv.Value.deckArt != GUID.Invalid) {
                        ScrollView.AddSlug(DeckSlugPrefab).Init(null, DBID.Invalid, deck.Name, Color.white, kv.Value.deckArt, null, deck.PathPlayerModifier, deck.PowerPlayerModifier, deck.CardColorFlags);
                    }
                }
            }
            ScrollView.Show(true);

            //find the index of the art we're editing
            var currentArtIndex = artslugs.FindIndex(ii => ii.DeckArt == currentArt);

            //select the proper art
            if (currentArtIndex >= 0) {
                ScrollView.Select(currentArtIndex, true);
            }
        }

        /// <summary>
        /// The cached size starts at 0x0, so the first Update always triggers a rescale and records
        /// the real screen size.
        /// </summary>
        private void detectResolutionChange() {
            if (Screen.width != resolutionWidth || Screen.height != resolutionHeight) {
                OnResolutionChange();
                resolutionWidth = Screen.width;
                resolutionHeight = Screen.height;
            }
        }

        public void Update() {
            detectResolutionChange();
        }

        /// <summary>
        /// Rescales every time the screen is enabled; the cached size is not changed here.
        /// </summary>
        public void OnEnable() {
            OnResolutionChange();
        }

        private int resolutionWidth;
        private int resolutionHeight;

        /// <summary>
        /// Multiplies the inspector scale by the canvas factor, so 95 on a 750-unit tall canvas
        /// gives 95 × 1.5 = 142.5 on x and y. The preview's z scale is left as it is.
        /// </summary>
        public void OnResolutionChange() {
            float scaleFactor = GetCanvasScaleFactor();
            if (XDebug.Verify(CardbackSelection != null && CardbackSelection.PreviewSlug != null)) {
                float scale = CardbackPreviewScale * scaleFactor;
                CardbackSelection.PreviewSlug.transform.localScale = new Vector3(scale, scale, CardbackSelection.PreviewSlug.transform.localScale.z);
            }
        }

        /// <summary>
        /// Commits each of the three settings on its own and only if it changed, calling
        /// SetModified for each change. An invalid art selection is never written.
        /// </summary>
        void OnClickOk() {
            if (XDebug.Verify(deck != null) && deck.Art != CurrentDeckArtSelection && CurrentDeckArtSelection != GUID.Invalid) {
                DeckEditorUi.SetModified();
                //Update the deck art.
                deck.Art = CurrentDeckArtSelection;
            }

            // The name is written only if it is valid and differs in a case-sensitive comparison,
            // so renaming "deck" to "Deck" counts as a change.
            if (XDebug.Verify(deck != null) && Deck.ValidateDeckName(NameField.Instance.text) && string.Compare(deck.Name, NameField.Instance.text, false) != 0)
            {
                DeckEditorUi.SetModified();
                //Update the deck name.
                deck.Name = NameField.Instance.text;
            }

            if (XDebug.Verify(deck != null) && !deck.Cardback.Equals(CardbackSelection.SelectedCardback)) {
                DeckEditorUi.SetModified();
                //Update the cardback selection.
                deck.Cardback = CardbackSelection.SelectedCardback;
            }

            Hide();
            if (XDebug.Verify(DeckEditorUi != null)) {
                DeckEditorUi.Show();
            }
        }

        /// <summary>
        /// Nothing is written to the deck before OK, so hiding is enough to throw the edits away.
        /// </summary>
        void OnClickCancel() {
            Hide();

            if (XDebug.Verify(DeckEditorUi != null))// really should never be null. 
            {
                DeckEditorUi.Show();
            }
        }

        void OnBackButtonPressed() {
            OnClickCancel();
        }

        void OnSelectDeckArtButton() {
            ScrollView.gameObject.SetActive(true);
            ScrollView.Show(false);

            CardbackSelection.Hide();
        }

        /// <summary>
        /// The background and trim tabs both hide the scroll view and reuse the same
        /// CardbackSelection, changing only the cardback type.
        /// </summary>
        void OnSelectCardMaterialButton() {
            ScrollView.gameObject.SetActive(false);

            CardbackSelection.Show(CardbackType.Background);
        }

        void OnSelectCardTrimButton() {
            ScrollView.gameObject.SetActive(false);

            CardbackSelection.Show(CardbackType.Trim);
        }

        /// <summary>
        /// Returning '\0' makes the Unity input field drop the character, so only characters in
        /// Globals.AllowedNameCharacters can be typed.
        /// </summary>
        char onDeckNameValidateInput(string text, int charIndex, char ch) {
            return Globals.AllowedNameCharacters.IndexOf(ch) >= 0 ? ch : '\0';
        }

        /// <summary>
        /// The top bar nav button can only be used while the current text is a valid deck name.
        /// </summary>
        void onNameChanged(string str) {
            if (XDebug.Verify(NameField != null)) {
                TopBar.SetNavButtonInteractable(Deck.ValidateDeckName(NameField.Instance.text));
            }
        }

        /// <summary>
        /// With AutoSelectOnScroll on, this also fires while scrolling. It records the slug's art
        /// and loads that art into the preview with its UV rect.
        /// </summary>
        void onScrollViewSelect() {
            DeckSlug ds = ScrollView.CurrentSlug;
            if (ds != null) {
                CurrentDeckArtSelection = ds.DeckArt;
                if (XDebug.Verify(DeckArtPreview != null)) {
                    var tex = CardUtil.LoadTexture(ds.DeckArt, ArtTextureQuality.Default);
                    DeckArtPreview.texture = tex;
                    DeckArtPreview.uvRect = ArtDatabase.Instance.GetUVRect(ds.DeckArt, tex, 1.0f, false);
                }
            }
        }
    }
}

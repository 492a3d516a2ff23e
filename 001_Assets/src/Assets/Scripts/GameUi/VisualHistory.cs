/*
 * Keeps a horizontal scroll strip of tiles, one per game action, and shows a tooltip panel with
 * rendered cards when a tile is hovered or clicked. AddTile filters actions by type and picks an
 * icon; addTileInternal builds, places and counts the tile and grows the scroll content. Populate
 * rebuilds the strip from a saved history by replaying every action on a simulated game and
 * checking checksums before and after each one. Pointer events go through the private
 * showCardTooltip, then ShowCardTooltip, then a delayed coroutine, then buildTooltip,
 * createTooltipCard and setCard, and finally the renderCard coroutine. Shared state is
 * mouseOverTile, currentTooltipPanel, zoomLocked and dragging, while Update resizes the strip
 * after screen changes and hides tiles that are out of view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class VisualHistory : SceneSingleton<VisualHistory>
    {
        // ----------------------------------------------
        // Public Members
        // ----------------------------------------------
        public Canvas                  Canvas;
        public VisualHistoryTile       TilePrefab;
        public XScrollRect             ScrollRect;
        /// <summary>
        /// Gap between the outer tiles and the content edges, at both the left and right ends.
        /// </summary>
        public float                   TileMargin = 8;
        public float                   TileWidth  = 40;
        /// <summary>
        /// Distance between tile centres, used for placement, content width, visibility tests and
        /// auto-scroll speed.
        /// </summary>
        public float                   TileGridWidth = 41;
        public float                   SpacingLeft = 120;
        /// <summary>
        /// Seconds to wait after the pointer leaves a tile before the strip scrolls back to its
        /// newest tile.
        /// </summary>
        public float                   ScrollToEndDelay = 1.0f;
        public float                   AutoScrollVelocity = 300;
        /// <summary>
        /// Fraction of the safe area width a tooltip panel may fill before scaleToFit shrinks it.
        /// </summary>
        public float                   TooltipMargin = 0.9f;
        /// <summary>
        /// Seconds between hovering a tile and the tooltip being built.
        /// </summary>
        public float                   TooltipDelay = 0.3f;
        public Sprite                  AllyBar;
        public Sprite                  EnemyBar;
        public Sprite                  IconBurn;
        public Sprite                  IconPlay;
        public Sprite                  IconAttack;
        public Sprite                  IconActivate;
        public Sprite                  IconMove;
        public Sprite                  IconOther;
        public Text                    Label;
        public LerpToggleBase          LerpText;
        public Transform               TooltipContainer;
        public LerpToggleBase          TooltipPanelLerpPrefab;
        public VisualHistoryCard       CardPrefab;
        public VisualHistoryCard       PathCardPrefab;
        public VisualHistoryArrow      ArrowPrefab;
        public VisualHistoryPortrait   PortraitPrefab;

        public Sprite            Arrow1;
        public Sprite            Arrow2;
        public Sprite            BurnIcon;
        public Sprite            AttackIcon;
        public Sprite            MoveIcon;
        public Sprite            ActivateIcon;
        public Sprite            EnergyActivateIcon;
        public Sprite            CastIcon;
        public Sprite            DeathIcon;
        public Sprite            BounceIcon;
        public Sprite            TransformIcon;

        /// <summary>
        /// Set in Start from a parent SafeAreaFitter; while it is null, recalculateDimensions fails
        /// and scaleToFit does nothing.
        /// </summary>
        public RectTransform     SafeArea { get; set; }

        // ----------------------------------------------
        // Private Members
        // ----------------------------------------------
        int                      rectTransformDimensionsChanged;      
        List<VisualHistoryTile>  tiles = new List<VisualHistoryTile>();
        /// <summary>
        /// Screen size at the last successful recalculation; the zero start value forces one on the
        /// first frames.
        /// </summary>
        Vector2                  oldScreen = Vector2.zero;
        VisualHistoryTile        mouseOverTile;

        Coroutine                scrollToEndCoroutine;
        Coroutine                showTooltipCoroutine;
        LerpToggleBase           currentTooltipPanel;
        /// <summary>
        /// Set when a tile is added and consumed by Update, so visibility culling runs at most once
        /// per frame for any number of additions.
        /// </summary>
        bool                     refreshRequired;
        /// <summary>
        /// True only while hideOthers runs; HideTooltip and hideOthers ignore calls made during
        /// that time.
        /// </summary>
        bool                     recursionGuard;
        /// <summary>
        /// Set by a click so that pointer exit leaves the zoomed tooltip open until the modal state
        /// closes it.
        /// </summary>
        bool                     zoomLocked;
        /// <summary>
        /// True while the scroll rect is being dragged; hovering tiles then opens no tooltip.
        /// </summary>
        bool                     dragging;


        // ----------------------------------------------
        // Private Functions
        // ----------------------------------------------
        void Start()
        {
            // If either check fails, no scroll or drag handlers are attached and the strip never
            // culls on scroll.
            if (!XDebug.Verify(TilePrefab != null))
                return;
            if (!XDebug.Verify(ScrollRect != null && ScrollRect.content != null))
                return;

            ScrollRect.onValueChanged.AddListener(onScroll);
            ScrollRect.OnBeginDragHandler = onBeginDrag;
            ScrollRect.OnEndDragHandler = onEndDrag;
            // Scales the scroll rect's input with a factor of 1.0 through the project's
            // normalizer.
            InputNormalizer.Normalize(ScrollRect, 1.0f);

            // Looks up the fitter on this object or any ancestor; without one SafeArea stays null.
            var fitter = GetComponentInParent<SafeAreaFitter>();
            SafeArea = (fitter != null) ? fitter.SafeRect : null;
        }

        /// <summary>
        /// Resets tracking state after a failed Populate; StopAllCoroutines cancels pending scroll,
        /// tooltip, resize and render coroutines together.
        /// </summary>
        void Clear()
        {
            tiles.Clear();
            // A zero size never matches the screen, so the next Update frames recalculate the
            // strip width.
            oldScreen = Vector2.zero;
            mouseOverTile = null;

            StopAllCoroutines();
            scrollToEndCoroutine = null;
            zoomLocked = false;
        }

        public override void OnDestroy()
        {
            // Hides any card tooltip registered by this component before the singleton teardown.
            CardTooltipController.Hide(this, true);
            base.OnDestroy();
        }

        /// <summary>
        /// Maps the action type to a tile icon and, for ability activations, to the acting entity,
        /// then adds a tile whose card view replays the action. Types in the final group, Invalid
        /// and any type not listed return without a tile. A missing icon sprite fails its check and
        /// leaves icon null while the tile is still added.
        /// </summary>
        public void AddTile(SGame sgame, DBID accountId, GameAction action)
        {
            if (!XDebug.Verify(TilePrefab != null && ScrollRect != null && ScrollRect.content != null))
                return;

            int player = sgame.GetPlayer(accountId);
            Sprite icon = null;
            ISEntity sactor = null;

            switch (action.type)
            {
            default:
                return;
            case GameAction.Type.Invalid:
                return;
            case GameAction.Type.Burn:
                if (XDebug.Verify(IconBurn != null))
                    icon = IconBurn;
                break;
            case GameAction.Type.CastArtifact:
            case GameAction.Type.CastSpell:
            case GameAction.Type.Summon:
            case GameAction.Type.EnchantLane:
            case GameAction.Type.CastArtifactOutOfTurn:
            case GameAction.Type.CastSpellOutOfTurn:
            case GameAction.Type.SummonOutOfTurn:
            case GameAction.Type.EnchantLaneOutOfTurn:
                if (XDebug.Verify(IconPlay != null))
                    icon = IconPlay;
                break;
            case GameAction.Type.Attack:
                if (XDebug.Verify(IconAttack != null))
                    icon = IconAttack;
                break;

            case GameAction.Type.ActivateAbility:
            case GameAction.Type.ActivateTriggeredAbility:
                if (XDebug.Verify(IconActivate != null))
                {
                    icon = IconActivate;
                    // The actor is read from the game's current phase state, so sgame must still
                    // be in the state from before this action; Populate passes the pre-action
                    // game.
                    var apstate = sgame.CurrentPhaseState as ActivateTargetedAbilityPhaseState;
                    if (apstate != null)
                    {
                        // When the actor IID no longer resolves to an entity, an untyped source is
                        // built from the phase state instead.
                        sactor = sgame.GetEntity(apstate.actorIID);
                        if (sactor == null)
                            sactor = apstate.BuildUntypedSource();
                    }
                }
                break;
            case GameAction.Type.Move:
                if (XDebug.Verify(IconMove != null))
                    icon = IconMove;
                break;
            case GameAction.Type.SwapMove:
                if (XDebug.Verify(IconMove != null))
                    icon = IconMove;
                break;

            case GameAction.Type.Pillage:
            case GameAction.Type.DivinationChoice:
            case GameAction.Type.ShuffleHandCardsIntoLibrary:
            case GameAction.Type.Discard:
            case GameAction.Type.DiscardEffect:
            case GameAction.Type.EndTurn:
            case GameAction.Type.Concede:
            case GameAction.Type.Retry:
            case GameAction.Type.ForceDecision:
            case GameAction.Type.NoActionOutOfTurn:
                return;
            }

            addTileInternal(sgame, sactor, player, icon, action, true);
        }

        /// <summary>
        /// Adds a tile for an action supplied from outside; simulateAction is false, so setCard
        /// shows the given game state without applying the action to a copy.
        /// </summary>
        public void AddCustomTile(SGame sgame, ISEntity sactor, int playerIdx, Sprite icon, GameAction action)
        {
            addTileInternal(sgame, sactor, playerIdx, icon, action, false);
        }

        /// <summary>
        /// Creates the tile under the scroll content, then lets it initialise; a failed Init
        /// destroys the tile and leaves the list, content size and scroll position untouched.
        /// </summary>
        void addTileInternal(SGame sgame, ISEntity sactor, int playerIdx, Sprite icon, GameAction action, bool simulateAction)
        {
            VisualHistoryTile tile = Instantiate(TilePrefab, ScrollRect.content);

            // Chooses the ally or enemy bar from the relation between player index 0 and the
            // action's actor, not from playerIdx.
            Sprite bar = GlobalExt.IsRelationFriendly(GameController.Instance.GetRelation(0, action.actor.PlayerIdx)) ? AllyBar : EnemyBar;
            XDebug.Verify(bar != null);

            if (!tile.Init(this, sgame, sactor, playerIdx, bar, icon, action, simulateAction))
            {
                Destroy(tile.gameObject);
                return;
            }

            // Centres the new tile half a grid step past the previous ones: with margin 8 and grid
            // 41 the first tile sits at 28.5 and the third at 110.5.
            tile.SetPosition(TileMargin + (tiles.Count+0.5f) * TileGridWidth);
            tiles.Add(tile);
            // Content width is both margins plus one grid step per tile, e.g. 16 + 3 × 41 = 139
            // for three tiles.
            ScrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, TileMargin * 2 + tiles.Count * TileGridWidth);

            // While a tile is hovered the view stays where it is, so adding a tile does not pull
            // the strip away from the pointer.
            if (mouseOverTile == null)
                ScrollRect.horizontalNormalizedPosition = 1.0f; //  Scroll To End

            // Culling runs in the next Update so the new tile is activated or hidden against the
            // updated content size.
            refreshRequired = true;
        }

        void setPortrait(VisualHistoryPortrait vportrait, SPlayer splayer)
        {
            if (!XDebug.Verify(vportrait != null && vportrait.Portrait != null && splayer != null && splayer.SetupData != null))
                return;

            // Loads the player's portrait texture from the setup data at default art quality.
            var texture = CardUtil.LoadTexture(splayer.SetupData.portrait, ArtTextureQuality.Default);
            if (XDebug.Verify(texture != null))
                vportrait.Portrait.texture = texture;
        }

        /// <summary>
        /// Path cards come from their own factory with no card data; every other card is built from
        /// its CardData.
        /// </summary>
        BaseCard instantiateCard(CardData cardData)
        {
            if (cardData.UsePathCard)
                return PathCard.Instantiate();

            return Card.Instantiate(cardData);
        }

        /// <summary>
        /// Builds a card object for source, applies its stats and reveal state, then starts
        /// renderCard to copy its face into vcard's image. If the source has no SCard, a temporary
        /// one is made from its CardData with an invalid IID. The tile's game is cloned and, when
        /// SimulateAction is set, the action is applied to the clone so the post-action entity can
        /// be read.
        /// </summary>
        void setCard(Transform panel, VisualHistoryCard vcard, VisualHistoryTile tile, ISEntity source, bool usePost)
        {
            if (!XDebug.Verify(vcard != null && vcard.Image != null))
                return;

            SCard scard = source.SCard;
            if (!XDebug.Verify(source != null))
                return;

            if (scard == null)
            {
                if (!XDebug.Verify(source.CardData != null))
                    return;
                scard = new SCard(tile.SGame, IID.Invalid, source.CardData.guid, source.GetPlayerIdx(tile.SGame), CardFlags.None, false, false);
            }

            // The image stays hidden until renderCard has captured the card face, so no stale
            // texture shows in the meantime.
            vcard.Image.enabled = false;
            SGame clientsim = tile.SGame.Clone(true, false, -1, true);
            if (tile.SimulateAction)
                GameSimulator.ApplyAction(clientsim, tile.PlayerIdx, tile.Action, false);

            // Post Game
            ISEntity postSource = clientsim.GetEntity(source.Iid);
            // Pre-action reveal flags come from the game; post-action flags default to the same
            // value unless the entity still has a card after the action.
            uint stealth = tile.SGame.AllPlayersRevealedFlags;
            uint postStealth = stealth;
            if (postSource != null && postSource.HasCard && postSource.SCard != null)
            {
                postStealth = postSource.SCard.revealedStealth;
                // With usePost the displayed card is the post-action one, as buildTooltip requests
                // for summons, artifacts and lane enchantments.
                if (usePost)
                    scard = postSource.SCard;
            }

            CardData cardData = scard.CardData;
            var card = instantiateCard(cardData);
            if (!XDebug.Verify(card != null))
                return;

            card.transform.SetParent(vcard.transform);
            card.Init(IID.Invalid, cardData, scard.GetPlayerIdx(scard.SGame), CardFlags.None, false);
            card.SetDisplayOnly(scard);

            // Position card
            CardTooltip.PositionCardForRender(card);

            // Set card properties
            if (card as Card is Card c)
            {
                c.SetReveal(stealth, postStealth, false, source);
                c.BurnState = scard.BurnState;
            }

            card.CardFlags = scard.Flags;
            card.OverwriteAbilities(scard);
            card.Setup(scard);
            
            // The face is kept disabled here and is only enabled in renderCard, one frame later,
            // right before the imposter capture.
            card.IsFaceDisabled = true;
            card.UpdateFaceActive();

            if (card as Card is Card misc)
            {
                // Creatures show their current attack and health and player modifiers their
                // durability, taken from the pre-action source rather than the card data.
                switch (source.ActionTargetType)
                {
                case ActionTarget.Type.Creature:
                    SCreature sc = source as SCreature;
                    if (XDebug.Verify(sc != null))
                    {
                        misc.Attack = sc.Attack;
                        misc.SetHealth(sc.CurHealth, sc.MaxHealth);
                    }
                    break;

                case ActionTarget.Type.PlayerModifier:
                    SPlayerModifier spm = source as SPlayerModifier;
                    if (XDebug.Verify(spm != null))
                        misc.SetDurability(spm.Durability);
                    break;
                }
            }

            StartCoroutine(renderCard(panel, vcard, card));
        }

        /// <summary>
        /// Waits until the end of the frame so the card is fully set up, then renders its face to a
        /// screen-space imposter and moves that texture into the tooltip image.
        /// </summary>
        IEnumerator renderCard(Transform panel, VisualHistoryCard vcard, BaseCard card)
        {
            if (!XDebug.Verify(vcard != null && vcard.Image != null && card != null && card.FaceImposter != null))
                yield break;

            yield return new WaitForEndOfFrame();

            // Stops if the tooltip this card belongs to has been replaced or hidden in the
            // meantime, or the card is gone.
            if (currentTooltipPanel == null || currentTooltipPanel.transform != panel || card == null || card.gameObject == null) // Tooltip canceled
                yield break;

            card.IsFaceDisabled = false;
            card.EnableFaceImposter(true, BaseCard.ImposterRenderMode.ScreenSpace);

            if (XDebug.Verify(card.FaceImposter != null && card.FaceImposter.material != null && card.FaceImposter.material.mainTexture != null))
            {
                // Destroys the texture the image held before, so that texture is not kept alive
                // once the image shows the new one.
                if (vcard.Image.texture != null)
                    Destroy(vcard.Image.texture);
                vcard.Image.enabled = true;
                vcard.Image.texture = card.FaceImposter.material.mainTexture;

                // The card object is deactivated after capture; only its rendered texture stays
                // visible.
                card.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hides all other card tooltips; the guard keeps any call back into HideTooltip from this
        /// class while HideAll runs from closing this tooltip again.
        /// </summary>
        void hideOthers()
        {
            if (recursionGuard)
                return;

            try
            {
                recursionGuard = true;
                CardTooltipController.HideAll();
            }
            finally
            {
                recursionGuard = false;
            }
        }

        /// <summary>
        /// Show with a null tile does nothing; show with a tile closes other tooltips and the
        /// current panel, then builds the new one after TooltipDelay, or at once when delay is
        /// false. Hide stops any pending build and fades the current panel out.
        /// </summary>
        void ShowCardTooltip(VisualHistoryTile tile, bool show, bool delay = true, bool lerp = true)
        {
            if (show && tile != null)
            {
                hideOthers();
                hideCurrentTooltipPanel(delay);
                this.SafeStartSingleCoroutine(ref showTooltipCoroutine, showCardTooltip(tile, delay ? TooltipDelay : 0, lerp));
            }
            else if (!show)
            {
                this.SafeStopCoroutine(ref showTooltipCoroutine);
                hideCurrentTooltipPanel(delay);
            }
        }

        /// <summary>
        /// Coroutine overload that actually builds and opens the panel; lerp false snaps it open
        /// without animation.
        /// </summary>
        IEnumerator showCardTooltip(VisualHistoryTile tile, float delay, bool lerp)
        {
            if (delay > 0)
                yield return new WaitForSeconds(delay);

            currentTooltipPanel = buildTooltip(tile);
            if (XDebug.Verify(currentTooltipPanel != null))
            {
                currentTooltipPanel.IsOn = true;
                if (!lerp)
                    currentTooltipPanel.Snap();
            }
        }

        /// <summary>
        /// Clears currentTooltipPanel first so a renderCard still waiting for the old panel sees
        /// the change and aborts. The old panel fades out and onFadeOut destroys it once the lerp
        /// completes; without delay, Snap finishes the fade at once.
        /// </summary>
        void hideCurrentTooltipPanel(bool delay)
        {
            if (currentTooltipPanel == null)
                return;

            // Any hide ends zoom lock, so a following pointer exit can close tooltips normally
            // again.
            zoomLocked = false;

            LerpToggleBase lpanel = currentTooltipPanel;
            currentTooltipPanel = null;
            lpanel.ClearOnLerpComplete();
            lpanel.SetIsOnWithComplete(false, (s, a) => onFadeOut(lpanel.gameObject));
            if (!delay)
                lpanel.Snap();

            return;
        }

        /// <summary>
        /// Lays out the panel left to right by action type: the actor, an arrow with the action
        /// icon, then the target or defenders, each with a result icon or health change. Types
        /// without a case, and cases that add nothing, leave the panel empty, and it is destroyed
        /// and null returned.
        /// </summary>
        LerpToggleBase buildTooltip(VisualHistoryTile tile)
        {
            if (!XDebug.Verify(TooltipContainer != null && TooltipPanelLerpPrefab != null && CardPrefab != null && tile != null && tile.Actor != null))
                return null;

            LerpToggleBase lt = Instantiate(TooltipPanelLerpPrefab, TooltipContainer);
            if (!XDebug.Verify(lt != null))
                return null;

            switch (tile.Action.type)
            {
            case GameAction.Type.Burn:
                XDebug.Verify(BurnIcon != null);
                createTooltipCard(lt.transform, tile, tile.Actor, false, BurnIcon);
                break;

            case GameAction.Type.CastArtifact:
            case GameAction.Type.Summon:
            case GameAction.Type.EnchantLane:
            case GameAction.Type.CastArtifactOutOfTurn:
            case GameAction.Type.SummonOutOfTurn:
            case GameAction.Type.EnchantLaneOutOfTurn:
                createTooltipCard(lt.transform, tile, tile.Actor, true);
                break;

            case GameAction.Type.Move:
                createTooltipCard(lt.transform, tile, tile.Actor, false, MoveIcon);
                break;

            // A swap shows both moved entities with a move arrow between them and no result icons.
            case GameAction.Type.SwapMove:
                createTooltipCard(lt.transform, tile, tile.Actor, false);
                createArrowIcon(lt.transform, Arrow2, MoveIcon);
                createTooltipCard(lt.transform, tile, tile.Target, false);
                break;

            case GameAction.Type.CastSpell:
            case GameAction.Type.Pillage:
            case GameAction.Type.CastSpellOutOfTurn:
                createTooltipCard(lt.transform, tile, tile.Actor, false);
                {
                    var target = tile.GetSpellTarget();
                    if (target != null)
                    {
                        Sprite icon;
                        string text;
                        createArrowIcon(lt.transform, Arrow1, CastIcon);
                        getActionResults(tile, target, out icon, out text);
                        createTooltipCard(lt.transform, tile, target, false, icon, text);
                    }
                }
                break;

            // Result icons for the attacker are computed first; with no defenders the attacker
            // shows the attack icon instead of its result.
            case GameAction.Type.Attack:
                {
                    IReadOnlyList<ISEntity> defenders = tile.GetAttackDefenders();
                    Sprite icon;
                    string text;
                    getActionResults(tile, tile.Actor, out icon, out text);
                    if (defenders != null && defenders.Count > 0)
                    {
                        createTooltipCard(lt.transform, tile, tile.Actor, false, icon, text);
                        createArrowIcon(lt.transform, Arrow1, AttackIcon);
                        foreach (ISEntity d in defenders)
                        {
                            getActionResults(tile, d, out icon, out text);
                            createTooltipCard(lt.transform, tile, d, false, icon, text);
                        }
                    }
                    else
                    {
                        createTooltipCard(lt.transform, tile, tile.Actor, false, AttackIcon);
                    }
                }
                break;

            case GameAction.Type.ActivateAbility:
            case GameAction.Type.ActivateTriggeredAbility:
                {
                    // energy selects the energy variant of the activate icon for both the arrow
                    // and the actor-only layout.
                    bool energy;
                    var target = tile.GetActivateAbilityTarget(out energy);
                    Sprite abilityIcon = energy ? EnergyActivateIcon : ActivateIcon;

                    if (target != null)
                    {
                        Sprite icon;
                        string text;
                        getActionResults(tile, tile.Actor, out icon, out text);
                        createTooltipCard(lt.transform, tile, tile.Actor, false, icon, text);

                        createArrowIcon(lt.transform, Arrow1, abilityIcon);
                        getActionResults(tile, target, out icon, out text);
                        createTooltipCard(lt.transform, tile, target, false, icon, text);
                    }
                    else
                    {
                        createTooltipCard(lt.transform, tile, tile.Actor, false, abilityIcon);
                    }
                }
                break;

            case GameAction.Type.Event:
                createTooltipCard(lt.transform, tile, tile.Actor, false);
                break;
            }

            if (lt.transform.childCount == 0)
            {
                Destroy(lt.gameObject);
                return null;
            }

            // Scaling waits a frame because the panel's width is only known after layout.
            StartCoroutine(scaleToFit(lt.GetComponent<RectTransform>()));
            return lt;
        }

        /// <summary>
        /// Shrinks the panel uniformly if it is wider than TooltipMargin of the safe area: safe
        /// width 1000 and margin 0.9 give 900, so a 1200-wide panel is scaled by 0.75. Safe areas
        /// giving 100 or less are ignored.
        /// </summary>
        IEnumerator scaleToFit(RectTransform rect)
        {
            yield return new WaitForEndOfFrame();
            if (rect == null || rect.gameObject == null || !rect.gameObject.activeSelf || SafeArea == null)
                yield break;

            float panelWidth = rect.rect.width;
            float maxWidth   = SafeArea.rect.width * TooltipMargin;
            if (maxWidth > 100 && panelWidth > maxWidth)
            {
                float scale = maxWidth / panelWidth;
                rect.transform.localScale = new Vector3(scale, scale, scale);
            }
        }

        /// <summary>
        /// Compares entity before the tile's action with its counterpart in the resulting game and
        /// reports either an icon or a signed change as text. A bounce wins over all other results;
        /// a missing resulting game leaves both outputs null.
        /// </summary>
        void getActionResults(VisualHistoryTile tile, ISEntity entity, out Sprite icon, out string text)
        {
            icon = null;
            text = null;

            if (!XDebug.Verify(tile != null && entity != null))
                return;

            SGame prevGame = tile.SGame;
            ISEntity prevEntity = entity;
            SGame postGame = tile.GetResultingGame();

            if (prevGame != null && postGame != null)
            {
                ISEntity postEntity = postGame.GetEntity(entity.Iid);
                // Checked first so that a card returned to hand or library, which is also missing
                // from the board, is not shown as dead.
                if (hasBeenBounced(prevGame, postGame, prevEntity, postEntity))
                {
                    icon = BounceIcon;
                    return;
                }
                if (entity.ActionTargetType == ActionTarget.Type.Creature)
                {
                    var prevC = prevEntity as SCreature;
                    var postC = postEntity as SCreature;
                    // A creature that is gone, dead or without a card counts as dead; a different
                    // card guid on the same IID means it was transformed.
                    if (prevC != null && postC != null && postC.IsAlive && postC.HasCard)
                    {
                        if (postC.CardGuid != prevC.CardGuid)
                            icon = TransformIcon;
                        else
                        {
                            int delta = postC.CurHealth - prevC.CurHealth;
                            // Formats the health change with an explicit plus for gains: 5 to 3
                            // gives "-2", 5 to 7 gives "+2", and no change gives no text.
                            if (delta != 0)
                                text = (delta > 0 ? "+" : "") + delta;
                        }
                    }
                    else
                        icon = DeathIcon;
                }
                else if (entity.ActionTargetType == ActionTarget.Type.Player)
                {
                    var prevP = prevEntity as SPlayer;
                    var postP = postEntity as SPlayer;
                    if (prevP != null && postP != null)
                    {
                        // A player is shown dead when not alive or at zero or less health.
                        if (postP.IsAlive && postP.CurHealth > 0)
                        {
                            int delta = postP.CurHealth - prevP.CurHealth;
                            if (delta != 0)
                                text = (delta > 0 ? "+" : "") + delta;
                        }
                        else
                            icon = DeathIcon;
                    }
                }
                else if (entity.ActionTargetType == ActionTarget.Type.LaneEnchantment)
                {
                    // A lane enchantment only reports removal; its other changes show no result.
                    var postLE = postEntity as SLaneEnchantment;
                    if (postLE == null)
                        icon = DeathIcon;
                }
                else if (entity.ActionTargetType == ActionTarget.Type.PlayerModifier)
                {
                    var prevP = prevEntity as SPlayerModifier;
                    var postP = postEntity as SPlayerModifier;
                    if (prevP != null && postP != null && postP.IsAlive && postP.HasCard)
                    {
                        if (postP.CardGuid != prevP.CardGuid)
                            icon = TransformIcon;
                        else
                        {
                            // Player modifiers report durability change the same way creatures
                            // report health.
                            int delta = postP.Durability - prevP.Durability;
                            if (delta != 0)
                                text = (delta > 0 ? "+" : "") + delta;
                        }
                    }
                    else
                        icon = DeathIcon;
                }
            }
        }

        /// <summary>
        /// True when the entity is gone after the action but its card's IID now sits in its owner's
        /// hand or library in the resulting game.
        /// </summary>
        bool hasBeenBounced(SGame prevGame, SGame postGame, ISEntity prevEntity, ISEntity postEntity)
        {
            if (postEntity == null && prevEntity.HasCard)
            {
                var player = postGame.GetPlayer(prevEntity.SCard.owner);
                if (player != null)
                {
                    IID cardiid = prevEntity.SCard.iid;
                    if (player.hand.FindIndex(ii => ii.iid == cardiid) >= 0)
                        return true;
                    if (player.library.FindIndex(ii => ii.iid == cardiid) >= 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds one entry to the panel: a portrait for players, a path card prefab for brands,
        /// powers and paths, or a normal card otherwise. If a prefab check fails the next branch is
        /// tried, down to the normal card prefab.
        /// </summary>
        bool createTooltipCard(Transform panel, VisualHistoryTile tile, ISEntity entity, bool usePost, Sprite icon = null, string text = null)
        {
            if (!XDebug.Verify(panel != null && entity != null))
                return false;

            if (entity.ActionTargetType == ActionTarget.Type.Player && XDebug.Verify(PortraitPrefab != null))
            {
                SPlayer splayer = entity as SPlayer;
                if (!XDebug.Verify(splayer != null))
                    return false;

                VisualHistoryPortrait newPanel = Instantiate(PortraitPrefab, panel.transform);
                if (!XDebug.Verify(newPanel != null))
                    return false;

                setPortrait(newPanel, splayer);
                newPanel.SetIconOrText(icon, text);
            }
            else if (entity.ActionTargetType == ActionTarget.Type.Brand && XDebug.Verify(PathCardPrefab != null))
            {
                VisualHistoryCard newPanel = Instantiate(PathCardPrefab, panel.transform);
                if (!XDebug.Verify(newPanel != null))
                    return false;

                setCard(panel, newPanel, tile, entity, usePost);

                newPanel.Image.raycastTarget = true;
                newPanel.SetIconOrText(icon, text);
                return true;
            }
            else if ((entity.ActionTargetType == ActionTarget.Type.Power || entity.ActionTargetType == ActionTarget.Type.Path) && XDebug.Verify(PathCardPrefab != null))
            {
                VisualHistoryCard newPanel = Instantiate(PathCardPrefab, panel.transform);
                if (!XDebug.Verify(newPanel != null))
                    return false;

                setCard(panel, newPanel, tile, entity, usePost);

                newPanel.Image.raycastTarget = true;
                newPanel.SetIconOrText(icon, text);
                return true;
            }
            else if (XDebug.Verify(CardPrefab != null))
            {
                VisualHistoryCard newPanel = Instantiate(CardPrefab, panel.transform);
                if (!XDebug.Verify(newPanel != null))
                    return false;

                setCard(panel, newPanel, tile, entity, usePost);

                newPanel.Image.raycastTarget = true;
                newPanel.SetIconOrText(icon, text);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds an arrow with the given style sprite and action icon; all of panel, prefab, style
        /// and icon must be set or nothing is created.
        /// </summary>
        public bool createArrowIcon(Transform panel, Sprite style, Sprite icon)
        {
            if (!XDebug.Verify(panel != null && ArrowPrefab != null && style != null && icon != null))
                return false;

            VisualHistoryArrow arrow = Instantiate(ArrowPrefab, panel.transform);
            if (!XDebug.Verify(arrow != null))
                return false;

            if (XDebug.Verify(arrow.Image != null))
                arrow.Image.sprite = style;
            if (XDebug.Verify(arrow.Icon != null))
                arrow.Icon.sprite = icon;

            return true;
        }

        void onFadeOut(GameObject go)
        {
            if (XDebug.Verify(go != null))
                Destroy(go);
        }

        /// <summary>
        /// Marks tile as hovered, shows its text label, cancels any pending scroll to the end and
        /// opens its tooltip. Calling it again for the tile already hovered returns at once,
        /// leaving the tooltip started earlier in place.
        /// </summary>
        void showCardTooltip(VisualHistoryTile tile, bool delay)
        {
            if (mouseOverTile == tile)
                return;

            if (XDebug.Verify(tile != null))
            {
                mouseOverTile = tile;

                if (XDebug.Verify(Label != null))
                    Label.text = tile.Text;

                if (XDebug.Verify(LerpText != null))
                    LerpText.IsOn = true;
            }
            
            this.SafeStopCoroutine(ref scrollToEndCoroutine);
            ShowCardTooltip(tile, true, delay);
        }

        public void OnPointerEnter(VisualHistoryTile tile)
        {
            if (dragging)
                return;

            showCardTooltip(tile, true);
        }

        /// <summary>
        /// Closes whatever tile is hovered; ignored while hideOthers runs.
        /// </summary>
        public void HideTooltip()
        {
            if (recursionGuard == false)
                hideCardTooltip(mouseOverTile);
        }

        /// <summary>
        /// Only the hovered tile clears hover state, hides the label and schedules the scroll to
        /// the end; the tooltip panel is hidden whatever tile is passed.
        /// </summary>
        void hideCardTooltip(VisualHistoryTile tile)
        {
            if (mouseOverTile == tile)
            {
                mouseOverTile = null;
                if (XDebug.Verify(LerpText != null))
                    LerpText.IsOn = false;

                // At most one scroll-to-end coroutine runs; a new one is started only when none is
                // pending.
                if (scrollToEndCoroutine == null)
                    scrollToEndCoroutine = StartCoroutine(scrollToEnd());
            }

            ShowCardTooltip(null, false);
        }

        public void OnPointerExit(VisualHistoryTile tile)
        {
            if (!zoomLocked)
                hideCardTooltip(tile);
        }

        /// <summary>
        /// Locks the tooltip open, shows it with no delay and enters the zoom modal state; leaving
        /// that state calls back to hide the tile's tooltip.
        /// </summary>
        public void OnPointerClick(VisualHistoryTile tile)
        {
            zoomLocked = true;

            showCardTooltip(tile, false);
            ModalStates.Instance.Set(ModalState.VisualHistoryZoom, this,
                delegate
                {
                    hideCardTooltip(tile);
                }
            );
        }

        protected void onBeginDrag(PointerEventData eventData)
        {
            dragging = true;
            HideTooltip();
        }

        protected void onEndDrag(PointerEventData eventData)
        {
            dragging = false;
        }

        /// <summary>
        /// Sets the strip width so it ends at a screen landmark, returning false when the game,
        /// canvas, safe area, camera or landmark is not ready yet so Update retries on a later
        /// frame.
        /// </summary>
        bool recalculateDimensions()
        {
            if (!GameController.IsInstantiated)
                return false;

            if (!XDebug.Verify(Canvas != null))
                return false;

            if (GameController.Instance.SGame == null)
                return false;

            var canvasRect = Canvas.GetComponent<RectTransform>();
            if (!XDebug.Verify(canvasRect != null))
                return false;

            if (canvasRect.rect.width <= 0 || Canvas.scaleFactor <= 0)
                return false;

            if (!XDebug.Verify(SafeArea != null))
                return false;
            if (SafeArea.rect.width <= 0)
                return false;

            var rect = GetComponent<RectTransform>();
            if (!XDebug.Verify(rect != null))
                return false;
            
            var camera = Camera.main;
            if (camera == null)
                return false;

            Vector3 left = rect.TransformPoint(new Vector3(rect.rect.xMin, 0, 0));
            Vector2 leftScreenSpace = RectTransformUtility.WorldToScreenPoint(camera, left);

            float right = 0;
            // In four-player games the width runs to the horizontal centre of the top screen edge.
            if (GameController.Instance.IsFourPlayer)
            {
                // Width from the left side of history to the needle
                Vector2 backPlayer = new Vector2(Screen.width/2, Screen.height);
                Vector2 backPlayerLocal;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, backPlayer, camera, out backPlayerLocal);
                right = backPlayerLocal.x - rect.rect.xMin;
            }
            else
            {
                // Width from the left side of history to the left of the mana bar
                Player manaPlayer = GameController.Instance.BackPlayer;
                if (manaPlayer == null)
                    return false;
                var mana = manaPlayer.manaBarZone != null ? manaPlayer.manaBarZone.GetComponent<RectTransform>() : null;
                if (!XDebug.Verify(mana != null))
                    return false;

                if (mana.GetComponentInParent<Canvas>() == null)
                    return false;

                Vector3 manaLeft = mana.TransformPoint(new Vector3(mana.rect.xMin, 0, 0));
                Vector2 manaLeftScreenSpace = RectTransformUtility.WorldToScreenPoint(camera, manaLeft);
                // The gap before the mana bar scales with screen width against a 1600 pixel base:
                // 120 at 3200 wide becomes 240 pixels.
                manaLeftScreenSpace.x -= SpacingLeft * Screen.width/1600.0f;

                Vector2 manaScreenRect;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, manaLeftScreenSpace, camera, out manaScreenRect);
                right = manaScreenRect.x - rect.rect.xMin;
            }

            // The strip is never narrower than 120 units, even when the landmark lies left of it.
            right = XMath.Max(right, 120);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, right);

            return true;
        }

        /// <summary>
        /// After ScrollToEndDelay, if nothing is hovered, starts a flick toward the newest tile
        /// with speed growing with the distance left.
        /// </summary>
        IEnumerator scrollToEnd()
        {
            yield return new WaitForSeconds(ScrollToEndDelay);

            // Verify player still not mousing over the history panel
            if (mouseOverTile == null)
            {
                // Keeping the position inside 0.001 to 0.999 leaves at least 0.1 % of the width as
                // distance, so the flick is never zero speed.
                ScrollRect.horizontalNormalizedPosition = XMath.Clamp(ScrollRect.horizontalNormalizedPosition, 0.001f, 0.999f);
                Rect rect = ScrollRect.content.rect;
                float width = rect.width;
                float adjust = (1.0f - ScrollRect.horizontalNormalizedPosition) * width;

                // Speed is AutoScrollVelocity per tile width left: content 410 wide at position
                // 0.5 leaves 205, or 5 tiles, giving an x velocity of -1500.
                ScrollRect.velocity = Vector2.right * -AutoScrollVelocity * (adjust/TileGridWidth);
            }
        }

        /// <summary>
        /// Handles screen size changes across frames, then culls tiles if any were added since the
        /// last update.
        /// </summary>
        void Update()
        {
            if (Screen.width != oldScreen.x || Screen.height != oldScreen.y)
            {
                // Skip the first update after a screen size change before recalculating
                if ( rectTransformDimensionsChanged == 0 )
                {
                    rectTransformDimensionsChanged++;
                }
                else if ( recalculateDimensions() )
                {
                    oldScreen = new Vector2(Screen.width, Screen.height);
                    rectTransformDimensionsChanged = 0;
                }
            }

            if (refreshRequired)
                refreshTiles();
        }

        /// <summary>
        /// Every scroll change re-culls, so tiles scrolled into view become active.
        /// </summary>
        void onScroll(Vector2 scrollDelta)
        {
            refreshTiles();
        }

        void refreshTiles() // Only show those tiles visible in the current view
        {
            refreshRequired = false;
            foreach (VisualHistoryTile tile in tiles)
            {
                if (isInView(tile))
                    tile.gameObject.SetActive(true);
                else
                    tile.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the visible part of the content in content coordinates, from the normalized
        /// scroll position: content 500 wide, view 200 and position 0.5 give x from 150 to 350.
        /// </summary>
        Rect getCurrentView()
        {
            Rect content = ScrollRect.content.GetComponent<RectTransform>().rect;
            Rect view = ScrollRect.viewport.GetComponent<RectTransform>().rect;
             
            float x = (content.width - view.width) * ScrollRect.horizontalNormalizedPosition;
            float y = (content.height - view.height) * ScrollRect.verticalNormalizedPosition;

            return new Rect(x, y, view.width, view.height);
        }

        /// <summary>
        /// A tile counts as visible when its grid slot, centre ± half a grid step, overlaps the
        /// view at all; a tile centred at 110.5 spans 90 to 131 and is hidden in a view from 150 to
        /// 350.
        /// </summary>
        bool isInView(VisualHistoryTile tile)
        {
            float tileMin = tile.GetComponent<RectTransform>().anchoredPosition.x - TileGridWidth * 0.5f;
            float tileMax = tile.GetComponent<RectTransform>().anchoredPosition.x + TileGridWidth * 0.5f;

            Rect view = getCurrentView();
            return (tileMax >= view.xMin && tileMin <= view.xMax);
        }

        /// <summary>
        /// Replays a saved history on a fresh simulated game and adds one tile per entry. Each
        /// entry's pre-checksum must match the current game, its player must exist, and its action
        /// must validate and apply with the stated post-checksum. The first failure logs a warning,
        /// calls Clear and stops, leaving the tiles already added.
        /// </summary>
        public void Populate(GameSetup gameSetup, GameHistory history)
        {
            if (gameSetup == null || history == null)
                return;

            // Setup Game
            SGame sgame = new SGame(gameSetup, true);
            sgame.IsPopulateOnReload = true;
            GameSimulator.SetupGame(sgame, GameController.Instance.GetLocalController(gameSetup), false);
            GameSimulator.BeginGame(sgame);

            // Compute the start game checksum
            uint checksum = sgame.Checksum(0);
            for (int i=0; i<history.Count; ++i)
            {
                // Verify checksum validity
                if (!XDebug.Verify(checksum == history[i].PreChecksum))
                {
                    XDebug.LogWarning(string.Format("Visual history populate failed at node: {0}", i));
                    Clear();
                    return;
                }

                // Find player tile
                int playerIdx = sgame.GetPlayer(history[i].AccountId);
                if (!XDebug.Verify(playerIdx >= 0))
                {
                    string msg = $"VisualHistory.Populate index:{i}  action:{history[i].Action}  invalid player:{history[i].AccountId}";
                    XDebug.LogWarning(msg);
                    Clear();
                    return;
                }

                // Validate action
                GameAction action = history[i].Action;
                SGame losDebug;
                uint losChecksum;
                string result = GameSimulator.ValidateAction(sgame, playerIdx, action, out losDebug, out losChecksum);
                if (!XDebug.Verify(result == null))
                {
                    result = $"VisualHistory.Populate action {history[i].Action} validate failed: {result}";
                    XDebug.LogWarning(result);
                    Clear();
                    return;
                }
                
                // Test Validation
                SGame clientsim = sgame.CloneForValidation();
                result = GameSimulator.ApplyAction(clientsim, playerIdx, history[i].Action, false);
                if (!XDebug.Verify(result == null))
                {
                    result = $"VisualHistory.Populate action {history[i].Action} apply failed: {result}";
                    XDebug.LogWarning(result);
                    Clear();
                    return;
                }

                // Confirm post-checksum
                checksum = clientsim.Checksum(0);
                if (!XDebug.Verify(checksum == history[i].PostChecksum))
                {
                    result = $"VisualHistory.Populate postchecksum failed for action:{history[i].Action}  index:{i}.";
                    XDebug.LogWarning(result);

                    sgame.DebugLog($"Client game state for index {i-1}");
                    clientsim.DebugLog($"Client game state for index {i}");
                    Clear();
                    return;
                }

                // Finally add action to history
                AddTile(sgame, history[i].AccountId, history[i].Action);

                // The post-action copy becomes the pre-action state of the next entry, whose
                // pre-checksum must equal this one's post-checksum.
                sgame = clientsim;
            }
        }
    }
}

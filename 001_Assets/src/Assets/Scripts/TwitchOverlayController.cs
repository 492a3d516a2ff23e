/*
 * Publishes a live description of the game screen to a Twitch extension message endpoint about
 * once a second, and holds a few scene components. TwitchOverlayController runs one DoUpdate
 * coroutine, started through TryStartUpdate from Start, from the streaming setter and on each
 * GetPlayerData message. Each pass waits for player data, a valid account and a logged-in client,
 * then fetches a Twitch token through a correlated server request and refreshes it before it
 * expires. It then builds a TwitchOverlayGameState of on-screen hotspots with viewport positions,
 * sizes and tooltips, and POSTs it as JSON. AccountId, TwitchData and the request flags are shared
 * with the callbacks, and Reset clears them when the account changes or Twitch gets linked.
 * Underglow fades and cross-fades a glow sprite and moves it, each frame, to where a ray from its
 * emitter meets the battle mat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace BrisaTec.Ccg
{
    public class TwitchOverlayController : GlobalSingleton< TwitchOverlayController >
    {
        /// <summary>
        /// Stamped into every TwitchOverlayGameState that DoUpdate builds, for both the combat and
        /// main menu payloads.
        /// </summary>
        readonly int Version = 1;

        /// <summary>
        /// Handle of the running DoUpdate loop. Null means no loop runs, which TryStartUpdate
        /// checks so that at most one loop is started. DoUpdate sets it back to null before each
        /// yield break so the loop can be started again.
        /// </summary>
        private Coroutine DoUpdateCoroutine = null;
        /// <summary>
        /// Delay between passes while the loop waits, and also the pause taken before awaiting each
        /// publish request, so a publishing pass lasts at least this long.
        /// </summary>
        static TimeSpan UpdateRate = TimeSpan.FromSeconds(1);
        /// <summary>
        /// A token refresh starts once the current time is within this span of AccessTokenExpiry.
        /// </summary>
        static TimeSpan AccessTokenExpiryRefreshWindow = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Minimum gap between refresh requests while a reply is outstanding; a reply resets the
        /// timestamp to MinValue, which lifts the gap at once.
        /// </summary>
        static TimeSpan RefreshTwitchTokenTimeout = TimeSpan.FromSeconds(30);

        public bool IsStreamingEnabled
        {
            // A missing key reads as 1, so streaming counts as enabled until it is explicitly
            // turned off.
            get { return PlayerPrefs.GetInt(PlayerPrefsKeyEnableTwitchStreaming, 1) != 0; }
            set
            {
                PlayerPrefs.SetInt(PlayerPrefsKeyEnableTwitchStreaming, value ? 1 : 0);

                // Only enabling starts the loop. Disabling is seen by a running loop on its next
                // pass that gets past the login checks, and that pass ends the loop.
                if (value)
                    TryStartUpdate();
            }
        }

        private void Start()
        {
            // Starts the loop right away; it idles until player data and login are ready.
            TryStartUpdate();

            ClientController.Instance.MessageHandler.Register(EMessage.LinkOAuthProviderBrowserLinked, onOAuthLinked);
            ClientController.Instance.MessageHandler.Register(EMessage.GetPlayerData, onGetPlayerData);
        }

        private System.Collections.IEnumerator DoUpdate()
        {
            while (true)
            {
                // Every pass re-reads player data, so a later login or account switch is picked up
                // without restarting the loop.
                PlayerData playerData = ClientController.Instance.PlayerData;
                if (playerData == null)
                {
                    XDebug.LogWarning("Null player data");
                    yield return new WaitForSecondsRealtime((float) UpdateRate.TotalSeconds);
                    continue;
                }

                // On an account change, the Twitch data and request flag of the previous account
                // are dropped before the new id is adopted, so its token is never published for
                // the new account.
                if (AccountId != playerData.AccountId)
                {
                    Reset();
                    AccountId = playerData.AccountId;
                }

                if (!AccountId.IsValid)
                {
                    yield return new WaitForSecondsRealtime((float) UpdateRate.TotalSeconds);
                    continue;
                }

                // don't do anything until the client is logged in - in case some messages need to be sent
                if (ClientController.Instance.ConnectionState != ConnectionState.LoggedIn)
                {
                    yield return new WaitForSecondsRealtime((float) UpdateRate.TotalSeconds);
                    continue;
                }

                if (!IsStreamingEnabled)
                {
                    Log("Stopping TwitchOverlayController.DoUpdate because streaming is disabled.");
                    DoUpdateCoroutine = null;
                    yield break;
                }

                // Token fetch. requestedTwitchData lets only one request go out; later passes just
                // poll each second until the callback fills TwitchData. If a reply of another type
                // arrives, TwitchData stays null and no new request is sent until Reset clears the
                // flag.
                if (TwitchData == null)
                {
                    if (!requestedTwitchData)
                    {
                        ulong correlationId = ClientController.Instance.RegisterMessageHandler(this, (untypedResponse, callbackContext) =>
                        {
                            if (untypedResponse is TwitchTokenGetResponse_FeCl response)
                            {
                                // The reply's expiry is relative, so it is turned into an absolute
                                // UTC time on receipt; the fields passed as null here are not read
                                // by this loop.
                                TwitchData = new TwitchData(response.Id, null, null, null, response.AccessToken, DateTime.UtcNow + response.Expiry, null);
                            }
                            else
                            {
                                XDebug.LogWarning("Unhandled response: {0}", untypedResponse);
                            }
                        });
                        requestedTwitchData = true;

                        ClientController.Instance.Send(new TwitchTokenGet_ClFe(correlationId));
                    }

                    yield return new WaitForSecondsRealtime((float) UpdateRate.TotalSeconds);
                    continue;
                }
                else if (String.IsNullOrEmpty(TwitchData.Id))
                {
                    Log($"Stopping TwitchOverlayController.DoUpdate account {AccountId} is not linked to twitch");
                    DoUpdateCoroutine = null;
                    yield break;
                }

                // Example: with expiry at 12:00:00 the refresh window opens at 11:58:00; a request
                // sent at 11:58:05 that gets no reply blocks the next one until 11:58:35. The
                // timestamp starts as DateTime.MinValue, so the first due refresh is never held
                // back.
                if (DateTime.UtcNow > TwitchData.AccessTokenExpiry - AccessTokenExpiryRefreshWindow && DateTime.UtcNow > requestedTwitchTokenRefreshTimestamp + RefreshTwitchTokenTimeout)
                {
                    ulong correlationId = ClientController.Instance.RegisterMessageHandler(this, (untypedResponse, callbackContext) =>
                    {
                        if (untypedResponse is TwitchTokenGetResponse_FeCl response)
                        {
                            // The refreshed token must belong to the same Twitch id as the one
                            // already held.
                            XDebug.Verify(TwitchData.Id == response.Id);
                            TwitchData.AccessToken = response.AccessToken;
                            TwitchData.AccessTokenExpiry = DateTime.UtcNow + response.Expiry;
                        }
                        else
                        {
                            XDebug.LogWarning("Unhandled response: {0}", untypedResponse);
                        }

                        // Cleared for any reply type, so a refresh can be sent again on the next
                        // pass if the token is still inside the window.
                        requestedTwitchTokenRefreshTimestamp = DateTime.MinValue;
                    });
                    ClientController.Instance.Send(new TwitchTokenGet_ClFe(correlationId));
                    requestedTwitchTokenRefreshTimestamp = DateTime.UtcNow;
                }

                // Stays null outside a valid game and the main menu scene, and then nothing is
                // posted and the loop just waits.
                TwitchOverlayGameState gameState = null;

                Scene activeScene = SceneManager.GetActiveScene();
                if (GameController.IsGameValid)
                {
                    Camera camera = Camera.main;
                    gameState = new TwitchOverlayGameState(Version, TwitchOverlayGameStateScene.Combat);
                    gameState.entities = new List<TwitchOverlayEntity>();
                    // One corner buffer serves every rectangle; each entity takes its position and
                    // size from it before the next GetWorldCorners call overwrites it.
                    Vector3[] corners = new Vector3[4];
                    // The front player is the viewpoint used to decide which hand cards are
                    // visible.
                    Player player = SceneSingleton<GameController>.Instance.FrontPlayer;
                    foreach (Player t in SceneSingleton<GameController>.Instance.Players)
                    {
                        PathObject pathObject = t.Path;
                        if (pathObject != null && pathObject.HasCard)
                        {
                            if (XDebug.Verify(pathObject.GetGetWorldCorners(corners, camera)))
                            {
                                // Verify guards the GetWorldCorners call, so the card is added
                                // only when it returns true.
                                addRectCardEntity(gameState, corners, pathObject, camera);
                            }
                        }

                        // The portrait's path icon adds a second hotspot for the same path card;
                        // it needs the path to hold a card.
                        PathIcon pathIcon = t?.Portrait?.pathIcon;
                        if (pathIcon != null && pathObject != null && pathObject.HasCard)
                        {
                            if (XDebug.Verify(pathIcon.PointerHitRect != null))
                            {
                                pathIcon.PointerHitRect.GetWorldCorners(corners);
                                addRectCardEntity(gameState, corners, pathObject , camera);
                            }
                        }

                        PowerObject powerObject = t.Power;
                        if (powerObject != null && powerObject.HasCard)
                        {
                            if (XDebug.Verify(powerObject.PointerHitRect != null))
                            {
                                powerObject.PointerHitRect.GetWorldCorners(corners);
                                addRectCardEntity(gameState, corners, powerObject, camera);
                            }
                        }

                        // hand cards
                        for (int i = 0; i < t.Hand.transform.childCount; i++)
                        {
                            // A hand child is either a Placeholder that refers to a card or the
                            // Card itself.
                            Transform childTransform = t.Hand.transform.GetChild(i);
                            Placeholder placeholder = childTransform.gameObject.GetComponent<Placeholder>();
                            Card card = placeholder != null ? placeholder.card as Card : childTransform.gameObject.GetComponent<Card>();
                            // Hand cards go out only when the front player may see this player's
                            // hidden info and the card is revealed to the front player, so hidden
                            // cards of other players stay out of the payload.
                            if (player.CanSeeHiddenInfoFrom(t.Index) && card != null && card.IsRevealed(player))
                            {
                                // The card's rest slot in the hand is used, not its current
                                // transform, so a card that is still animating reports its layout
                                // position.
                                t.Hand.GetPositionInHand(i, out Vector3 restPosition, out Quaternion restRotation, out Vector3 restScale);
                                Vector3 cardPosViewPos = camera.WorldToViewportPoint(restPosition);
                                Vector3 cardColliderSize = card.Collider.size;
                                Vector2 cardSize = GetCardSize(restPosition, restRotation, restScale, cardColliderSize, camera);
                                // Unlike rectangle hotspots, a hand card's size comes from its
                                // collider projected at the rest pose.
                                TwitchOverlayEntity entity = new TwitchOverlayEntity(TwitchOverlayHotspotType.Card, card.Iid, card.CardGuid, cardPosViewPos, cardSize);
                                entity.tooltips = GetTooltips(card.CardData);
                                gameState.entities.Add(entity);
                            }
                        }

                        foreach (PlayerModifier pm in t.PlayerModifiers)
                        {
                            if (pm!= null && pm.HasCard && XDebug.Verify(pm.PointerHitRect != null))
                            {
                                pm.PointerHitRect.GetWorldCorners(corners);
                                addRectCardEntity(gameState, corners, pm, camera);
                            }
                        }

                        // graveyard
                        if (t.Graveyard.CardCount > 0 && XDebug.Verify(t.Graveyard.PointerHitRect != null))
                        {
                            // The boneyard hotspot lists its cards as subentities that carry ids
                            // and tooltips but no screen position.
                            t.Graveyard.PointerHitRect.GetWorldCorners(corners);
                            TwitchOverlayEntity boneYardEntity = addRectEntity(gameState, corners, t.Graveyard, TwitchOverlayHotspotType.Boneyard, camera);

                            boneYardEntity.subentities = new List<TwitchOverlayContainedEntity>();
                            addContainedCards(boneYardEntity.subentities, t.Graveyard.Cards);
                        }

                        // deck
                        if (t.Library.KnownCount > 0 && XDebug.Verify(t.Library.PointerHitRect != null))
                        {
                            // The deck lists only cards whose identity is known, and only when
                            // there is at least one.
                            t.Library.PointerHitRect.GetWorldCorners(corners);
                            TwitchOverlayEntity deckEntity = addRectEntity(gameState, corners, t.Library, TwitchOverlayHotspotType.Deck, camera);

                            deckEntity.subentities = new List<TwitchOverlayContainedEntity>();
                            addContainedCards(deckEntity.subentities, t.Library.KnownCards);
                        }


                    }

                    foreach (Team team in SceneSingleton<GameController>.Instance.Teams)
                    {
                        for (int i = 0; i < team.Lanes.Count; i++)
                        {
                            // Each lane's hit rect is one rectangle that may hold a creature, an
                            // enchantment, or both.
                            Lane lane = team.Lanes.Get(i);
                            if (XDebug.Verify(lane != null) && XDebug.Verify(lane.PointerHitRect != null))
                            {
                                lane.PointerHitRect.GetWorldCorners(corners);

                                Creature lanePortrait = team.Lanes.GetCreature(i);
                                LaneEnchantment laneEnchantment = team.Lanes.GetEnchantment(i);
                                bool hasPortrait = lanePortrait != null && lanePortrait.HasCard;
                                bool hasLaneEnchantmemt = laneEnchantment != null && laneEnchantment.HasCard;
                                // When both are present, the rect is split at the midpoints of
                                // edges 0–1 and 2–3. With corners (0,0),(0,2),(4,2),(4,0) the
                                // creature gets the half with y from 1 to 2 and the enchantment
                                // gets y from 0 to 1. Both halves keep the source corner order
                                // that GetRectWorldSizeToViewport relies on.
                                if (hasPortrait && hasLaneEnchantmemt)
                                {
                                    Vector3[] leftCorners = new Vector3[] {
                                        (corners[0] + corners[1]) * 0.5f,
                                        corners[1],
                                        corners[2],
                                        (corners[2] + corners[3]) * 0.5f
                                    };
                                    Vector3[] rightCorners = new Vector3[] {
                                        corners[0],
                                        (corners[0] + corners[1]) * 0.5f,
                                        (corners[2] + corners[3]) * 0.5f,
                                        corners[3]
                                    };
                                    addRectCardEntity(gameState, leftCorners, lanePortrait, camera);
                                    addRectCardEntity(gameState, rightCorners, laneEnchantment, camera);
                                }
                                else if (hasPortrait)
                                {
                                    addRectCardEntity(gameState, corners, lanePortrait, camera);
                                }
                                else if (hasLaneEnchantmemt)
                                {
                                    addRectCardEntity(gameState, corners, laneEnchantment, camera);
                                }
                            }
                        }
                    }
                }
                else if ("MainMenu2".EqualsIgnoreCase(activeScene.name))
                {
                    // The main menu state carries no entities; it only reports the scene.
                    gameState = new TwitchOverlayGameState(Version, TwitchOverlayGameStateScene.MainMenu);
                }

                if (gameState != null)
                {
                    GameSettings gameSettings = ClientController.Instance.GameSettings;
                    string urlBase = gameSettings.TwitchOverlayPubSubUrlBase;
                    // The message goes to an address built from the Twitch id of the linked
                    // account.
                    string url = HttpUtil.JoinPath(urlBase, $"extensions/message/{TwitchData.Id}");
                    UnityWebRequest request = new UnityWebRequest(url, "POST");
                    // The game state is written to a JSON string that becomes a field of the
                    // pubsub message, which is then written to JSON again, so the state arrives as
                    // an encoded string inside the body.
                    TwitchPubSubMessage pubSubMessage = new TwitchPubSubMessage(Json.Write(gameState, Json.OptionFlags.WriteEnumsAsStrings), TwitchPubSubMessageTarget.Broadcast);
                    string requestBodyStr = Json.Write(pubSubMessage, Json.OptionFlags.WriteEnumsAsStrings);
                    Log("Http " + request.method + " " + request.url + " body: " + requestBodyStr);
                    byte[] requestBodyRaw = System.Text.Encoding.UTF8.GetBytes(requestBodyStr);
                    // The handlers are disposed when the using block ends, which is after the
                    // request has been awaited.
                    using (UploadHandlerRaw uploadHandler = new UploadHandlerRaw(requestBodyRaw))
                    using (DownloadHandlerBuffer downloadHandler = new DownloadHandlerBuffer())
                    {
                        uploadHandler.contentType = "application/json";
                        request.uploadHandler = uploadHandler;
                        request.downloadHandler = downloadHandler;

                        string accessToken = TwitchData.AccessToken;

                        request.SetRequestHeader("Content-Type", "application/json");
                        request.SetRequestHeader("Client-Id", gameSettings.TwitchOverlayOAuthClientId);
                        // The token is read when the request is built, so a refresh that lands
                        // later applies only to the next pass.
                        request.SetRequestHeader("Authorization", $"Bearer {accessToken}");
                        // Turns off chunked transfer encoding, so the body is sent in one piece
                        // with a known length.
                        request.chunkedTransfer = false;

                        UnityWebRequestAsyncOperation requestSendOperation = request.SendWebRequest();

                        // the overall request only times out at the end of the request.
                        yield return new WaitForSecondsRealtime((float)UpdateRate.TotalSeconds);
                        // Resumes once the request finishes, whether it succeeded or failed.
                        yield return requestSendOperation;

                        // Check for network errors
                        if (request.isNetworkError)
                        {
                            // Network failures do not stop the loop; publishing is tried again on
                            // the next pass.
                            LogPublishError("Failed to http " + request.method + " to " + request.url + " body: " + requestBodyStr + ": Network error");
                        }
                        else
                        {
                            // The response body is kept for both the error and the success log
                            // lines.
                            string responseBodyStr = downloadHandler.text;
                            if (request.isHttpError)
                            {
                                LogPublishError($"Failed to http {request.method} to {request.url} body: {requestBodyStr}, status: {request.responseCode} response body: {responseBodyStr}");
                            }
                            else
                            {
                                Log($"Successfully http {request.method} to {request.url} body: {requestBodyStr}, status: {request.responseCode} response body: {responseBodyStr}");
                            }
                        }
                    }
                }
                else
                {
                    yield return new WaitForSecondsRealtime((float)UpdateRate.TotalSeconds);
                }
            }
        }

        /// <summary>
        /// Returns null when there is nothing to show (null card data or no tooltips), since the
        /// list is only created on the first Add. Order: energy first, then keyword tooltips
        /// matched by effect flags, then live abilities. createdGuids is shared across all of them,
        /// so a keyword that is also one of the card's abilities appears once.
        /// </summary>
        private List<TwitchOverlayTooltip> GetTooltips(CardData carddata)
        {
            List<TwitchOverlayTooltip> result = null;

            if (carddata != null)
            {
                if (carddata.HasEnergy)
                {
                    XList.GetAndCreateIfNull(ref result).Add(new TwitchOverlayTooltip("Energy", "EnergyTooltip"));
                }

                // need to track created guids since show up multiple places (both card's abilities and effectFlags)
                HashSet<GUID> createdGuids = new HashSet<GUID>();
                CardEffectFlagSet inflictEffectFlags = carddata.EffectFlags;
                foreach (CardEffect.KeywordData keywordData in CardEffect.KeywordList)
                {
                    // A keyword is matched through the flags of its first effect; keywords with no
                    // flags are skipped.
                    CardEffectFlagSet keywordEffectFlags = keywordData.data.effects[0].Effect.Flags;
                    if (keywordEffectFlags == CardEffectFlagSet.None) continue;
                    if ((inflictEffectFlags & keywordEffectFlags).HasAnyFlags)

                    {
                        string[] dummyAbilityValues = null;
                        CardEffect.EffectCache cacheType = keywordData.data.effects[0].Effect.CacheIndex;
                        if (cacheType != CardEffect.EffectCache.None)
                        {
                            // A cached value of zero counts as no value, and the tooltip is then
                            // built with null values.
                            int effectValue = carddata.GetEffectCacheValue(cacheType);
                            if (effectValue != 0)
                            {
                                dummyAbilityValues = new[] { effectValue.ToString() };
                            }
                        }
                        createTooltip(ref result, createdGuids, CardTooltipCollection.CreateDummyAbility(keywordData.data, dummyAbilityValues));
                    }
                }

                foreach (SCardAbility ability in carddata.Abilities)
                {
                    // Abilities that are no longer alive get no tooltip.
                    if (!ability.IsAlive) continue;

                    createTooltip(ref result, createdGuids, ability);
                }
            }

            return result;
        }

        /// <summary>
        /// Records the ability guid before adding its tooltip, then adds the awaken tooltip if the
        /// ability awakens, then any extra tooltips it lists. Every guid is recorded before its
        /// tooltip is added, so repeats across the card are skipped.
        /// </summary>
        private void createTooltip(ref List<TwitchOverlayTooltip> result, HashSet<GUID> createdGuids, SCardAbility ability)
        {
            if (!createdGuids.Contains(ability.Data.guid))
            {
                createdGuids.Add(ability.Data.guid);
                createAndAddAbilityTooltip(ref result, ability);

                if (ability.Data.IsAwaken)
                {
                    CardAbilityData render = CardAbilityDatabase.Instance.Awaken;
                    if (XDebug.Verify(render != null))
                    {
                        // The awaken guid is recorded so that a later pass over the same guid
                        // through createTooltip adds nothing.
                        createdGuids.Add(render.guid);
                        createAndAddAbilityTooltip(ref result, CardTooltipCollection.CreateDummyAbility(render, null));
                    }
                }

                // this is for abilities that are triggered by other abilities, e.g. Disorder being triggered by Attack Disorder Ally,
                // but doesn't have an explicit Activate Ability 'Create Effect' but live in 2 states
                if (ability.Data.tooltipAdditionGuids != null)
                {
                    foreach (var addition in ability.Data.tooltipAdditionGuids)
                    {
                        if (!createdGuids.Contains(addition.Guid))
                        {
                            // Recorded even when the lookup below fails, so a missing guid is
                            // warned about only once per card.
                            createdGuids.Add(addition.Guid);

                            if (CardAbilityDatabase.Instance.byguid.TryGetValue(addition.Guid, out CardAbilityData additionAbility))
                            {
                                createAndAddAbilityTooltip(ref result, CardTooltipCollection.CreateDummyAbility(additionAbility, addition.Values));
                            }
                            else
                            {
                                XDebug.LogWarning($"In {ability.Data.name} [{ability.Data.guid}], failed to find tooltipAddition guid {addition.Guid}");
                            }
                        }
                    }
                }
            }
        }

        private void createAndAddAbilityTooltip(ref List<TwitchOverlayTooltip> result, SCardAbility ability)
        {
            // An ability with no tooltip text adds nothing, but its guid has already been recorded
            // by the caller.
            if (String.IsNullOrEmpty(ability.Data.tooltip))
                return;

            string[] values = null;
            if (ability.Values != null && ability.Values.Length != 0)
            {
                // Values are evaluated against an empty activation context; a value that throws
                // becomes an empty string, so the array stays index-aligned with the ability's
                // values.
                SActivationContext ac = new SActivationContext();
                values = new string[ability.Values.Length];
                for (int i = 0; i < ability.Values.Length; i++)
                {
                    try
                    {
                        values[i] = ability.Values[i].EvaluateLong(ref ac).ToString();
                    }
                    catch
                    {
                        values[i] = String.Empty;
                    }
                }
            }

            XList.GetAndCreateIfNull(ref result).Add(new TwitchOverlayTooltip(ability.Data.name, ability.Data.tooltip, values));
        }

        /// <summary>
        /// Builds the four corners of the collider's XY face around pos, rotates them by rot,
        /// projects them to the viewport and averages the two spans. Example: projected x of 0.6,
        /// 0.6, 0.4, 0.4 gives width (0.6+0.6−0.4−0.4)/2 = 0.2. The collider's z size plays no
        /// part.
        /// </summary>
        private Vector2 GetCardSize(Vector3 pos, Quaternion rot, Vector3 sca, Vector3 size, Camera camera)
        {
            Vector3 s = size * 0.5f;
            Vector3[] viewSpaceCorners = new Vector3[] {
                camera.WorldToViewportPoint(pos + (rot * new Vector3(+s.x, +s.y, 0.0f))),
                camera.WorldToViewportPoint(pos + (rot * new Vector3(+s.x, -s.y, 0.0f))),
                camera.WorldToViewportPoint(pos + (rot * new Vector3(-s.x, +s.y, 0.0f))),
                camera.WorldToViewportPoint(pos + (rot * new Vector3(-s.x, -s.y, 0.0f))),
            };
            return new Vector2((viewSpaceCorners[0].x + viewSpaceCorners[1].x - viewSpaceCorners[2].x - viewSpaceCorners[3].x) * 0.5f,
                               (viewSpaceCorners[0].y + viewSpaceCorners[2].y - viewSpaceCorners[1].y - viewSpaceCorners[3].y) * 0.5f);
        }

        private Vector2 GetRectWorldPosToViewport(Vector3[] corners, Camera camera)
        {
            // The centre is the mean of the four corners; the returned Vector2 drops the projected
            // depth.
            Vector3 worldPos = (corners[0] + corners[1] + corners[2] + corners[3]) * 0.25f;
            Vector3 viewPos = camera.WorldToViewportPoint(worldPos);
            return viewPos;
        }

        private Vector2 GetRectWorldSizeToViewport(Vector3[] corners, Camera camera)
        {
            Vector3[] viewSpaceCorners = new Vector3[] {
                camera.WorldToViewportPoint(corners[0]),
                camera.WorldToViewportPoint(corners[1]),
                camera.WorldToViewportPoint(corners[2]),
                camera.WorldToViewportPoint(corners[3]),
            };
            // Width averages the x spans of edges 0→3 and 1→2, and height averages the y spans of
            // 0→1 and 3→2. Example: projected corners (0.1,0.2),(0.1,0.5),(0.3,0.5),(0.3,0.2) give
            // width 0.2 and height 0.3. The corners must come in the order GetWorldCorners gives
            // them.
            float viewSpaceWidth = (viewSpaceCorners[3].x - viewSpaceCorners[0].x + (viewSpaceCorners[2].x - viewSpaceCorners[1].x)) * 0.5f;
            float viewSpaceHeight = (viewSpaceCorners[1].y - viewSpaceCorners[0].y + (viewSpaceCorners[2].y - viewSpaceCorners[3].y)) * 0.5f;
            return new Vector2(viewSpaceWidth, viewSpaceHeight);
        }

        private TwitchOverlayEntity addRectCardEntity(TwitchOverlayGameState gs, Vector3[] corners, IEntity entity, Camera camera)
        {
            return addRectEntity(gs, corners, entity, TwitchOverlayHotspotType.Card, camera);
        }

        /// <summary>
        /// Returns the new entity so callers can attach subentities, as the boneyard and deck
        /// branches do.
        /// </summary>
        private TwitchOverlayEntity addRectEntity(TwitchOverlayGameState gs, Vector3[] corners, IEntity entity, TwitchOverlayHotspotType type, Camera camera)
        {
            Vector2 viewportPos = GetRectWorldPosToViewport(corners, camera);
            Vector2 viewportSize = GetRectWorldSizeToViewport(corners, camera);
            TwitchOverlayEntity twitchEntity = new TwitchOverlayEntity(type, entity.Iid, entity.CardGuid, viewportPos, viewportSize);
            twitchEntity.tooltips = GetTooltips(entity.CardData);
            gs.entities.Add(twitchEntity);
            return twitchEntity;
        }

        private void addContainedCards(List<TwitchOverlayContainedEntity> container, IEnumerable<Card> containedCards)
        {
            // Each card becomes a contained entry with ids and tooltips but no screen geometry.
            foreach (Card card in containedCards)
            {
                TwitchOverlayContainedEntity cardEntity = new TwitchOverlayContainedEntity(card.Iid, card.CardGuid);
                cardEntity.tooltips = GetTooltips(card.CardData);
                container.Add(cardEntity);
            }
        }

        // Log the publish error each time it starts happening, but log it only once if it's the same as last time.
        // We want to keep the publish enabled all the time to enable the Twitch Extension to know that the server is enabled.
        private void LogPublishError(string message)
        {
            // The flag is set by the first error and not cleared in this class, so after that
            // every publish error is logged at normal level.
            if (!hasLoggedPublishError)
            {
                hasLoggedPublishError = true;
                LogWarning(message);
            }
            else
            {
                XDebug.Log(message);
            }
        }

        private void Log(string message)
        {
        }

        private void LogWarning(string message)
        {
            XDebug.LogWarning(message);
        }

        /// <summary>
        /// Called on account change and on a new Twitch link. It leaves the loop handle and the
        /// refresh timestamp untouched, so a running loop just requests a fresh token on its next
        /// pass.
        /// </summary>
        private void Reset()
        {
            AccountId = DBID.Invalid;
            TwitchData = null;
            requestedTwitchData = false;
        }

        private void onGetPlayerData(NetMessage untypedMessage)
        {
            // potentially an already logged in app has to act differently if it needs to link (get twitch token data)
            TryStartUpdate();
        }

        /// <summary>
        /// Only a Twitch link matters. It resets the token state but starts nothing, so a loop that
        /// already ended for a missing link waits for TryStartUpdate from another trigger.
        /// </summary>
        private void onOAuthLinked(NetMessage untypedMessage)
        {
            if (untypedMessage is LinkOAuthProviderBrowserLinked_FeCl message && message.OAuthProvider == OAuthProvider.Twitch)
            {
                Reset();
            }
        }

        /// <summary>
        /// The null check keeps a second loop from starting while one is running.
        /// </summary>
        private void TryStartUpdate()
        {
            if (DoUpdateCoroutine == null)
            {
                this.SafeStartCoroutine(ref DoUpdateCoroutine, DoUpdate());
            }
        }

        /// <summary>
        /// Account whose Twitch data is held; compared each pass against the current player's
        /// account.
        /// </summary>
        DBID AccountId;

        const string PlayerPrefsKeyEnableTwitchStreaming = "EnableTwitchStreaming";
        TwitchData TwitchData;
        /// <summary>
        /// Set once a token request is sent, so that only one initial request is outstanding.
        /// </summary>
        bool requestedTwitchData;
        /// <summary>
        /// Time the last refresh request was sent, or DateTime.MinValue when none is pending.
        /// </summary>
        DateTime requestedTwitchTokenRefreshTimestamp;
        bool hasLoggedPublishError = false;
    }

    /// <summary>
    /// Each frame, fades a glow sprite's alpha between off and on, cross-fades its colour, and
    /// places it where a ray from Emitter meets a plane just above the battle mat.
    /// </summary>
    public class Underglow : MonoBehaviour
    {
        public Transform Emitter;   // The point that emits light (the bottom front of the base) for ray casting.
        public SpriteRenderer Glow;

        /// <summary>
        /// Seconds for a full fade between off and on; zero switches at once.
        /// </summary>
        public float OnTransitionSeconds;

        /// <summary>
        /// The setter also starts a zero-length cross-fade to the same colour, so the next
        /// updateColor keeps it instead of lerping back to an older target.
        /// </summary>
        public Color Color
        {
            get { return Glow.color; }
            set
            {
                Glow.color = value;
                CrossFade(value, 0f);
            }
        }

        float isOnProportion; //0 == off, 1 = on
        bool isOn;
        public bool IsOn
        {
            get { return isOn; }
            // A change only matters when the fade isn't already at the new end. The object is
            // activated so Update keeps running the fade; turning off fades until the proportion
            // hits 0, and then updateColor deactivates it.
            set
            {
                if (isOn != value)
                {
                    isOn = value;
                    if (isOnProportion != (isOn? 1 : 0))
                    {
                        updateColor();
                        SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Assigned in Start from the battle mat; Update depends on it.
        /// </summary>
        Transform Surface;   // The primary surface to place the underglow on.

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void CrossFade(Color newColor, float overSeconds)
        {
            // The start colour is read back from the sprite, so it carries whatever alpha the fade
            // has already applied.
            startColor = Color;
            colorStartTime = Time.time;
            targetColor = newColor;
            colorOverSeconds = overSeconds;
        }

        void Start()
        {
            Surface = GameController.Instance.BattleMat;
        }

        Color startColor;
        Color targetColor;
        float colorStartTime;
        float colorOverSeconds;
        /// <summary>
        /// Example: OnTransitionSeconds 0.5 and deltaTime 0.1 move the proportion by 0.2 a frame,
        /// so a full fade takes five frames. Reaching the end snaps it exactly; at 0 while off, the
        /// object is deactivated.
        /// </summary>
        void updateColor()
        {
            float direction = isOn ? 1 : -1;
            float i = isOn ? 1f : 0f; 
            if (OnTransitionSeconds != 0)
            {
                isOnProportion += (Time.deltaTime / OnTransitionSeconds) * direction;
                isOnProportion = Mathf.Clamp01(isOnProportion);
            }
            else
            {
                isOnProportion = i;
            }
            if (Mathf.Approximately(isOnProportion, i))
            {
                isOnProportion = i;
                if (!isOn)
                {
                    SetActive(false);
                }
            }                
            // A zero duration jumps straight to the target. Past the duration t exceeds 1, and
            // Color.Lerp clamps it, so the colour holds at the target.
            float colorT = colorOverSeconds == 0 ? 1 : ((Time.time - colorStartTime) / colorOverSeconds); 
            Color newColor = Color.Lerp(startColor, targetColor, colorT);
            // Fade is applied through alpha only, on top of the cross-faded colour.
            newColor.a *= isOnProportion;
            Glow.color = newColor;
        }
        
        void Update()
        {
            updateColor();
            
            Vector3 surfacePos = Surface.position;
            // Offset the plane ever so slightly to deal with decals overlapping geometry.
            surfacePos.y += 0.06f;
            // The plane uses the mat's up direction as its normal, so the glow follows a tilted
            // mat.
            Plane surface = new Plane(Surface.rotation * Vector3.up, surfacePos);
           
            Ray ray = new Ray(Emitter.position, Emitter.rotation * Vector3.forward);
            float distance;
            // If the ray misses the plane (parallel or facing away), the glow keeps its last
            // position.
            if (surface.Raycast(ray, out distance))
            {
                Glow.transform.position = ray.GetPoint(distance);
            }
        }
    }

    public class VectorOffset : MonoBehaviour
    {
        /// <summary>
        /// Holds only an offset value; nothing in this class uses it.
        /// </summary>
        public Vector3 Offset;
    }

    public class VideoStreamer : MonoBehaviour
    {
        /// <summary>
        /// Holds only a reference to a UI raw image; nothing in this class uses it.
        /// </summary>
        public UnityEngine.UI.RawImage Image;
    }
}

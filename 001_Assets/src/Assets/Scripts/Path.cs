using UnityEngine;
using BrisaTec.Util;
using System.Linq;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// A relic that shows a path card as a world prefab under PathTargetTransform, drives that
    /// prefab's animator from turn, game-over and energy changes, and writes a per-card label into
    /// the controller portrait's path icon.
    /// </summary>
    public class PathObject : RelicObject, IBeginPlayPhaseHandler, IEndPlayPhaseHandler, IEndGameHandler
    {
        /// <summary>
        /// Parameter names are hashed once so that every animator call and the parameter check
        /// compare integers, not strings.
        /// </summary>
        private static readonly int ParamIsOwnerTurn = Animator.StringToHash("IsOwnerTurn");
        private static readonly int ParamEnergy = Animator.StringToHash("Energy");

        /// <summary>
        /// This is the single spawned path prefab; destroyWorldObject clears it together with its
        /// animator so that the two references never go stale apart.
        /// </summary>
        GameObject worldObject;
        Animator worldObjectAnimator;
        /// <summary>
        /// This is the parent for both the path prefab and any special-event prefab, so they follow
        /// its transform.
        /// </summary>
        public Transform PathTargetTransform;
        /// <summary>
        /// When this is false, Init and CreateDefault skip spawning the world prefab, but the
        /// portrait tooltip is still set up.
        /// </summary>
        public bool InstantiateInWorld = true;
        /// <summary>
        /// GetGetWorldCorners reads this collider's size, and returns false while it is null.
        /// </summary>
        public BoxCollider Collider;

        /// <summary>
        /// These flags are set when a prefab is spawned, so that animator values are only written
        /// to parameters the prefab's animator actually has.
        /// </summary>
        bool hasIsOwnerTurnParam = false;
        bool hasEnergyParam = false;

        protected override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Queues the spawning of the database's default path for a player, keyed to that player's
        /// Iid in the presentation sequence; it does nothing if the presentation is not active.
        /// </summary>
        public static void CreateDefault(Presentation presentation, SPlayer splayer)
        {
            if (!XDebug.Verify(presentation.IsActive))
            {
                return;
            }

            int playerIndex = splayer.Index;

            // Only the index is captured, so the Player is looked up again when the sequence step
            // runs rather than when it is queued.
            presentation.Sequence(splayer.Iid, 0,
                delegate
                {
                    var player = GameController.GetPlayer(playerIndex);

                    if (XDebug.Verify(player.Path != null &&
                        MTSingleton<CardDatabase>.Instance.Relics.DefaultPath != null) &&
                        player.Path.InstantiateInWorld)
                    {
                        player.Path.instanceWorldObject(player, MTSingleton<CardDatabase>.Instance.Relics.DefaultPath.guid);
                    }
                });
        }

        /// <summary>
        /// Re-initialising replaces any earlier prefab, because the old one is destroyed before the
        /// new card's asset is spawned.
        /// </summary>
        public override void Init(Player player, IID iid, PathCard card, Transform tooltipTarget)
        {
            base.Init(player, iid, card, tooltipTarget);
            destroyWorldObject();

            if (InstantiateInWorld)
            {
                if (XDebug.Verify(Owner != null && PathTargetTransform != null))
                {
                    // Even after a spawn attempt, worldObject stays null when the card has no
                    // relic data or its asset fails to load, which triggers the warning below.
                    instanceWorldObject(Owner, card.CardGuid);

                    if (worldObject == null)
                    {
                        XDebug.LogWarning("Path card {0} missing world asset.", card.Name);
                    }
                }
            }

            if (XDebug.Verify(player != null && player.Portrait != null) &&
                player.Portrait.PathIcon != null)
            {
                player.Portrait.PathIcon.InitTooltipCard(card);
            }
        }

        /// <summary>
        /// This chain yields nothing, with no error, at each failed step: the GUID is not in the
        /// relic table, the asset does not load, or instantiation returns null.
        /// </summary>
        private void instanceWorldObject(Player player, GUID cardGuid)
        {
            destroyWorldObject();

            if (MTSingleton<CardDatabase>.Instance.Relics.ByCardGuid.TryGetValue(cardGuid, out RelicData data))
            {
                // The back and front players use separate assets for the same relic.
                var assetPath = player.IsBackPlayer ? data.assetback : data.assetfront;
                var asset = GlobalSingleton<AssetBundleLoader>.Instance.Load<GameObject>(assetPath);

                if (asset != null)
                {
                    worldObject = Instantiate(asset, PathTargetTransform);

                    if (worldObject != null)
                    {
                        worldObjectAnimator = worldObject.GetComponentInChildren<Animator>();

                        // When no animator is found, or it has no parameters, the flags keep their
                        // earlier values; UpdatePhase and UpdateEnergy still do nothing because
                        // worldObjectAnimator is null or the parameter check fails.
                        if (worldObjectAnimator != null && worldObjectAnimator.parameterCount > 0)
                        {
                            hasEnergyParam = worldObjectAnimator.parameters.Any(value => value.nameHash == ParamEnergy);
                            hasIsOwnerTurnParam = worldObjectAnimator.parameters.Any(value => value.nameHash == ParamIsOwnerTurn);
                        }

                        initSpecialEvents(player, cardGuid);
                    }
                }
            }
        }

        private void destroyWorldObject()
        {
            if (worldObject != null)
            {
                Destroy(worldObject);
                worldObject = null;
                worldObjectAnimator = null;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            destroyWorldObject();
        }

        /// <summary>
        /// This fills four corners of the collider's footprint in the XZ plane at the transform's
        /// height, using lossyScale times the collider size, and ignores rotation and the
        /// collider's centre. For example, with position (0,0,0), lossyScale (2,2,2) and size
        /// (1,1,3), the half-extents are 1 and 3, giving (-1,0,-3), (-1,0,3), (1,0,3) and (1,0,-3).
        /// </summary>
        public bool GetGetWorldCorners(Vector3[] corners, Camera camera)
        {
            if (XDebug.Verify(corners != null) &&
                XDebug.Verify(corners.Length == 4) &&
                Collider != null)
            {
                corners[0] = new Vector3(
                    transform.position.x - transform.lossyScale.x * Collider.size.x * 0.5f,
                    transform.position.y,
                    transform.position.z - transform.lossyScale.z * Collider.size.z * 0.5f);
                corners[1] = new Vector3(
                    transform.position.x - transform.lossyScale.x * Collider.size.x * 0.5f,
                    transform.position.y,
                    transform.position.z + transform.lossyScale.z * Collider.size.z * 0.5f);
                corners[2] = new Vector3(
                    transform.position.x + transform.lossyScale.x * Collider.size.x * 0.5f,
                    transform.position.y,
                    transform.position.z + transform.lossyScale.z * Collider.size.z * 0.5f);
                corners[3] = new Vector3(
                    transform.position.x + transform.lossyScale.x * Collider.size.x * 0.5f,
                    transform.position.y,
                    transform.position.z - transform.lossyScale.z * Collider.size.z * 0.5f);

                return true;
            }

            return false;
        }

        /// <summary>
        /// All three phase hooks recompute the same flag, so the animator reflects the state at
        /// that moment rather than tracking events.
        /// </summary>
        public void OnBeginPlayPhase(bool resume)
        {
            UpdatePhase();
        }

        public void OnEndPlayPhase()
        {
            UpdatePhase();
        }

        public void OnEndGame(int winnerIndex)
        {
            UpdatePhase();
        }

        private void UpdatePhase()
        {
            if (worldObjectAnimator != null && hasIsOwnerTurnParam)
            {
                // This is false once the game is over even on the owner's turn, so OnEndGame
                // switches the animation off.
                var active = Owner.IsCurrentTurn && SceneSingleton<GameController>.Instance.SGame.IsGameOn;
                worldObjectAnimator.SetBool(ParamIsOwnerTurn, active);
            }
        }


        /// <summary>
        /// This is indexed by the energy value clamped to 0..4.
        /// </summary>
        static readonly string[] TurnOfSeasonsLookup = { "F", "Sp", "Su", "F", "W" };


        /// <summary>Updates the path's energy.</summary>
        public override void UpdateEnergy(int energy)
        {
            // The animator and the portrait label are updated independently, so a missing prefab
            // does not stop the label from changing.
            base.UpdateEnergy(energy);

            if (worldObjectAnimator != null && hasEnergyParam)
            {
                worldObjectAnimator.SetInteger(ParamEnergy, energy);
            }

            if (Controller != null && Controller.Portrait != null && Controller.Portrait.PathIcon != null)
            {
                if (XDebug.Verify(Controller.Portrait.PathIcon.Text != null))
                {
                    switch (CardData.guid.value)
                    {
                        case 772182121413973265ul:
                            Controller.Portrait.PathIcon.Text.text = energy.ToString();
                            break;

                        case 283432959796209129ul:
                            Controller.Portrait.PathIcon.Text.text = energy.ToString();
                            break;

                        // Turn of the Seasons
                        case 831228504288151294ul:
                            // The clamp keeps the index in range: energy 7 uses index 4 and energy
                            // -1 uses index 0.
                            Controller.Portrait.PathIcon.Text.text = TurnOfSeasonsLookup[XMath.Clamp(energy, 0, 4)];
                            break;

                        // Day and Night: "D" for day, "N" for night
                        case 744025280027763960ul:
                            // Energy 3 shows "D" and energy 4 shows "N"; a negative odd value
                            // gives a remainder of -1 and so also shows "D".
                            Controller.Portrait.PathIcon.Text.text = (energy % 2 == 0) ? "N" : "D";
                            break;

                        // These two paths are recognised but leave the label text as it is.
                        case 969589472071753652ul:
                        case 1022784975247314530ul:
                            break;

                        default:
                            XDebug.LogError($"Unrecognized path: {CardData.guid}");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// This spawns an extra prefab only for one specific card GUID, in a month-and-day window
        /// of server time rather than device time, outside TwoHG matches. The extra instance is not
        /// stored, so destroyWorldObject does not remove it directly.
        /// </summary>
        private void initSpecialEvents(Player player, GUID cardGuid)
        {
            var curTime = GlobalSingleton<ClientController>.Instance.ServerTimeUtc;

            // St Pat's special
            if (curTime.Month == 3 &&
                curTime.Day >= 12 && curTime.Day <= 18 &&
                cardGuid == new GUID(1022784975247314530ul) &&
                SceneSingleton<GameController>.Instance.MatchType != MatchType.TwoHG)
            {
                // The front and back players get separate prefabs.
                var prefabName = player.IsFrontPlayer ? "LeprechaunFrontPlayer" : "LeprechaunBackPlayer";
                var asset = GlobalSingleton<AssetBundleLoader>.Instance.Load<GameObject>("SpecialEvents/StPatricks/" + prefabName);

                if (XDebug.Verify(asset != null))
                {
                    XDebug.Verify(Instantiate(asset, PathTargetTransform) != null);
                }
            }
        }
    }

    /// <summary>
    /// This removes its own GameObject on the first frame in which card is null, including when
    /// card was never assigned.
    /// </summary>
    public class Placeholder : MonoBehaviour
    {
        public BaseCard card { get; set; }

        void Update()
        {
            if (card == null)
            {
                Destroy(this.gameObject);
            }
        }
    }
}

/*
 * Holds the client's presentation settings, prefab references, deck rules and world scrolling
 * limits in four serializable groups on a singleton, reached through Instance or the UiData
 * shortcut. On Awake, once the base class accepts the instance, it builds an inactive holder
 * object. It then walks the public fields of the UI and prefab groups by reflection, giving each
 * empty Unity object reference, and each empty element of such arrays, a placeholder. A
 * placeholder is a bare GameObject or component under the holder, an asset loaded from Resources
 * by the field's name, or a newly constructed instance. The remaining methods read these groups or
 * load sprites from Resources by a composed path.
 */
using System;
using System.Reflection;
using BrisaTec.Util;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The client's tuning values, art and prefabs (uiData, prefabs) and the game rules kept beside them (gameData,
	/// worldData). In Unity a prefab holds their values; here the fields start with their defaults, and art and prefabs
	/// that nothing set are blank placeholders made on Awake.
	/// </summary>
	public class GameDatabase : GlobalSingleton<GameDatabase>
	{
		/// <summary>
		/// Treats Epic as the last rarity and rarities as numbered from 0, so this is the number of
		/// rarities; it sizes raritySymbols and SlugRarityBar so that a rarity's number indexes
		/// them.
		/// </summary>
		private const int RarityCount = (int)CardRarity.Epic + 1;

		/// <summary>
		/// Field names here serve as placeholder names and as Resources paths in fillBlanks, so
		/// renaming a Unity object field changes which "Art/" asset is loaded for it.
		/// </summary>
		[Serializable]
		public class UIData
		{
			public float ArtifactActivateWindDownTime = 0.3f;
			public float ArtifactActivateWindUpTime = 0.3f;
			public float ArtifactArtInverseAspectRatio = 1f;
			public Material ArtMaterial;
			public Material ArtMaterialGray;
			public Material ArtMaterialGrayTransparent;
			public Material ArtMaterialTransparent;
			/// <summary>
			/// Created up front, so these fields hold an object even before any serialized values
			/// arrive.
			/// </summary>
			public Creature.SideConfig BackSideConfig = new Creature.SideConfig();
			public Creature.SideConfig BackSideConfig2v2 = new Creature.SideConfig();
			public Sprite BlankManaGem;
			public float BlastProjectileFxTime = 0.5f;
			public float BoardToHandTime = 0.5f;
			public float BoardToLibraryTime = 0.5f;
			/// <summary>
			/// Arrays sized by ManaType.Count hold one element per mana type, indexed by its
			/// number; fillBlanks names each empty element after the field plus its index, for
			/// example "BurnCircleBurnable0".
			/// </summary>
			public Sprite[] BurnCircleBurnable = new Sprite[(int)ManaType.Count];
			public Sprite BurnCircleBurnt;
			public Color[] BurnCircleColor = new Color[(int)ManaType.Count];
			public Sprite BurnCircleUnburnable;
			public Sprite[] burnedGems = new Sprite[(int)ManaType.Count];
			public float BurnHoverDelay = 0.5f;
			public Color BurntCardNameColor = Color.gray;
			public float CardBanishTime = 0.5f;
			public Material[] CardBlankMaterials = new Material[(int)ManaType.Count];
			public float CardDragHeightAboveBattleMat = 1f;
			public float CardDragHeightAboveDragGuide = 1f;
			public float CardDragHeightChangeSpeed = 10f;
			/// <summary>
			/// Sized by CardType.Count, so each card type's number indexes its own sprite.
			/// </summary>
			public Sprite[] CardEmblems = new Sprite[(int)CardType.Count];
			public Color CardNameColorPhantom = Color.gray;
			public Color CardNameColorPhantomBurnt = Color.gray;
			public Material[] CardSlugBackgroundMaterials = new Material[(int)ManaType.Count];
			public Vector3 CardSlugTooltipScale = Vector3.one;
			public Sprite[] CardStripes = new Sprite[(int)ManaType.Count];
			public Sprite[] CardStripesBurnt = new Sprite[(int)ManaType.Count];
			public Sprite CardStripeUnburnable;
			public float CardTooltipSpacingFullZoom = 10f;
			public Sprite[] CardTypeIcons = new Sprite[(int)CardType.Count];
			public float CoastingVelocityThreshold = 1f;
			public AttackAnimationSpec CombatAnimationBase = new AttackAnimationSpec();
			/// <summary>
			/// Starts with no entries, so fillBlanks has nothing to fill here.
			/// </summary>
			public AttackAnimationSpec[] CombatAttackSpecs = new AttackAnimationSpec[0];
			public Material CombatPreviewBounce;
			public float CreatureAbilityIconCycleSec = 2f;
			public float CreatureAbilityIconCycleTransitionSec = 0.25f;
			public AnimationClip CreatureAbilityTargetBegin;
			public AnimationClip CreatureAbilityTargetEnd;
			public float CreatureAbilityTargetFadeInTime = 0.2f;
			public float CreatureAbilityTargetFadeOutTime = 0.2f;
			public AnimationClip CreatureAbilityTargetLoop;
			public float CreatureAbilityTargetLoopFadeInTime = 0.2f;
			public float CreatureAbilityTargetLoopFadeOutTime = 0.2f;
			public AnimationClip CreatureActionableAnimationBegin;
			public float CreatureActionableAnimationBeginLoopBlendOffset = 0.2f;
			public AnimationClip CreatureActionableAnimationEnd;
			public AnimationClip CreatureActionableAnimationLoop;
			public float CreatureActionableAnimationLoopEndBlendDuration = 0.2f;
			public float CreatureAttackHealthSpringAnchorDamping = 0.5f;
			public float CreatureAttackHealthSpringAnchorMaxDistance = 1f;
			public float CreatureAttackHealthSpringAnchorMinDistance = 0f;
			public float CreatureAttackHealthSpringAnchorSpringConstant = 10f;
			public AnimationClip CreatureAttackProngBegin;
			public AnimationClip CreatureAttackProngEnd;
			public AnimationClip CreatureAttackProngFrenzyBegin;
			public AnimationClip CreatureAttackProngFrenzyBeginFromNormal;
			public AnimationClip CreatureAttackProngFrenzyEnd;
			public AnimationClip CreatureAttackProngFrenzySecondAttack;
			public AnimationClip CreatureAttackProngFrenzySecondAttackEnd;
			public float CreatureBrainWashingTime = 1f;
			public float CreatureHealthModifySec = 0.5f;
			public float CreatureSummonDelay = 0.1f;
			public float CreatureSummonDisplayPauseTime = 0.5f;
			public float CreatureSummonLocalDisplayPauseTime = 0.25f;
			public float CreatureSummonLocalToDisplayTargetTime = 0.25f;
			public float CreatureSummonRelease = 0.25f;
			public float CreatureSummonToBattleMat = 0.3f;
			public float CreatureSummonToDisplayTargetTime = 0.3f;
			public Texture CreatureTokenHighlightBackline;
			public Texture CreatureTokenHighlightDefault;
			public Texture CreatureTokenHighlightDefender;
			public Material CreatureTokenMaterialBackline;
			public Material CreatureTokenMaterialDefault;
			public Material CreatureTokenMaterialDefender;
			public Mesh CreatureTokenMeshBackline;
			public Mesh CreatureTokenMeshDefault;
			public Mesh CreatureTokenMeshDefender;
			public float DarkAlphaLvl1 = 0.5f;
			public Material Death;
			public float DeckArtAspectRatio = 1f;
			public float DeckEditorAddRemoveCardAnim0 = 0.15f;
			public float DeckEditorAddRemoveCardAnim1 = 0.25f;
			public float DeckEditorAddRemoveCardPopupZ = -1f;
			public float DeckEditorAutoscrollAcceleration = 1000f;
			public float DeckEditorAutoscrollMaxVelocity = 2000f;
			public float DeckEditorLeftStickDeadZoneY = 0.5f;
			public Color DefaultCardNameColor = Color.white;
			public Color DefaultTargetingArrowColor = Color.white;
			public float DoubleClickTimeSensitivity = 0.3f;
			public float DoubleTapTimeSensitivity = 0.3f;
			public float DPadSensitivityX = 0.5f;
			public float DPadSensitivityY = 0.5f;
			public float DragScrollViewAngle = 45f;
			public float DrawZoomEnd = 0.2f;
			public float DrawZoomStart = 0.2f;
			public float DrawZoomTime = 0.8f;
			public float EditorDanglyScaler = 1f;
			public float EditorUnzoomSpeed = 0.25f;
			public float EditorZoomSpeed = 0.25f;
			public float EmoteDisplayFadeSec = 0.5f;
			public float EmoteDisplaySecMinimum = 2f;
			public float EmoteDisplaySecPerCharacter = 0.05f;
			public Color EmoteTextColor = Color.white;
			public float ErrorMessageTime = 3f;
			public Material FloatingHealthTextMaterialDefault;
			public Material FloatingHealthTextMaterialDown;
			public Material FloatingHealthTextMaterialUp;
			public Creature.SideConfig FrontSideConfig = new Creature.SideConfig();
			public Creature.SideConfig FrontSideConfig2v2 = new Creature.SideConfig();
			public float GalleryBorderPoints = 8f;
			public float GalleryZoomSec = 0.3f;
			public float GraveyardAddTimeSec = 0.5f;
			public float HandAdjustTime = 0.3f;
			public Color HandBackgroundColor = Color.white;
			public float LaneEnchFadePeriod = 0.5f;
			public float LeftStickDeadZone = 0.2f;
			public float LeftStickSensitivityX = 0.5f;
			public float LeftStickSensitivityY = 0.5f;
			public float LibraryShuffleAnimLength = 1f;
			public float LibraryTextFadeLow = 0.5f;
			public float LibraryTextFadeRequested = 0.25f;
			public float LibraryTextHoverDelay = 0.5f;
			public int LibraryWarningThresholdHigh = 10;
			public int LibraryWarningThresholdLow = 5;
			public float LoadingTipDisplaySeconds = 5f;
			public float LRTriggerSensitivity = 0.5f;
			/// <summary>
			/// An ordering of mana types rather than a table indexed by mana number; it holds enum
			/// values, not Unity objects, so fillBlanks leaves it alone.
			/// </summary>
			public ManaType[] ManaDisplayOrder = { ManaType.Blue, ManaType.Yellow, ManaType.Red, ManaType.Green, ManaType.Orange, ManaType.Purple, ManaType.Clear };
			public Color[] ManaGlowColors = new Color[(int)ManaType.Count];
			public float ManaSymbolOffset = 1f;
			public Sprite[] manaSymbols = new Sprite[(int)ManaType.Count];
			public Color MarqueeErrorColor = Color.red;
			public Color MarqueeHintColor = Color.white;
			public float MinimumDiscardTime = 5f;
			public float PathCardAspectRatio = 0.7f;
			public float PathSlugArtInverseAspectRatio = 0.25f;
			public float PlayCardAnimateTime = 0.3f;
			/// <summary>
			/// One slot per rarity, sized by RarityCount, as SlugRarityBar is.
			/// </summary>
			public Sprite[] raritySymbols = new Sprite[RarityCount];
			public float SceneFadeOutTime = 0.5f;
			public float SecondaryTooltipDelay = 0.5f;
			public float SelectionDelayAfterBurn = 0.3f;
			public float ShowCastArtifactTime = 1f;
			public float ShowPlayedCardTime = 1f;
			public float SlugArtInverseAspectRatio = 0.25f;
			public Texture SlugArtMaskNumber;
			public Texture SlugArtMaskSingle;
			public Color SlugBorderColor = Color.white;
			public Color SlugBorderColorPhantom = Color.gray;
			public Color SlugNameColor = Color.white;
			public Color SlugNameColorPhantom = Color.gray;
			public Sprite[] SlugRarityBar = new Sprite[RarityCount];
			public Sprite SocialNotifyChallenge;
			public Color SpellAbilityTargetingArrowColor = Color.white;
			public Color SpentManaGemColor = Color.gray;
			public Color StandardActionTargetingArrowColor = Color.white;
			public Color SummonTargetingArrowColor = Color.white;
			public Color TempManaGemColor = Color.yellow;
			public float TokenArtInverseAspectRatio = 1f;
			public Vector3 TooltipCardCorner;
			public float TooltipDelay = 0.5f;
			public Vector3 TooltipOffset;
			public Material Transform;
			/// <summary>
			/// Color32 channels are bytes from 0 to 255: the highlight is opaque white, and the
			/// lowlight is opaque grey at 128 on each colour channel.
			/// </summary>
			public Color32 UiCostHighlightColor = new Color32(255, 255, 255, 255);
			public Color32 UiCostLowlightColor = new Color32(128, 128, 128, 255);
			public Sprite UnburnableCardSymbol;
			public Color UnspentManaGemColor = Color.white;
			public float UnzoomTime = 0.3f;
		}

		/// <summary>
		/// Each field whose type is GameObject or a non-abstract component gets a bare object under
		/// the inactive holder when nothing set it; fields of other Unity object types go through
		/// Resources instead.
		/// </summary>
		[Serializable]
		public class Prefabs
		{
			public GameObject abilityIcon;
			public Animator ActivatableAbilityGlow;
			public FxRoot ArtifactDamageFx;
			public FxRoot ArtifactDestroyFx;
			public FxRoot ArtifactRepairFx;
			public FxRoot BlastProjectileFx;
			public Material BurntCardMaterial;
			public FxRoot CardDrawFromWheel;
			/// <summary>
			/// Handled by the array branch of fillBlanks: each empty element gets its own object
			/// named after the field plus its index.
			/// </summary>
			public RectTransform[] CardHistogramColorSegments = new RectTransform[(int)ManaType.Count];
			public CardPack CardPack;
			public CardSlug CardSlug;
			public CardTooltipCollection CardTooltipCollection;
			public ClientCrashReporter ClientCrashReporter;
			public ClosedBetaAccessRequiredPanel ClosedBetaAccessRequiredPanel;
			public CoinLimitWarning CoinLimitWarning;
			public MeshRenderer CombatPreviewSymbol;
			public TypogenicText CombatPreviewText;
			public GameObject creature;
			public GameObject CreatureAgileDefault;
			public GameObject CreatureAgileDefender;
			public GameObject CreatureAgileLurker;
			public FxRoot CreatureBanishFxDefault;
			public FxRoot CreatureDeathFxDefault;
			public FxRoot CreatureDefenderToLurkerFx;
			public FxRoot CreatureDefenderToNormalFx;
			public FxRoot CreatureLifeStealFxDefault;
			public FxRoot CreatureLurkerToDefenderFx;
			public FxRoot CreatureLurkerToNormalFx;
			public FxRoot CreatureNormalToDefenderFx;
			public FxRoot CreatureNormalToLurkerFx;
			public FxRoot CreatureStealthHiddenPersistentFx;
			public FxRoot CreatureStealthOwnerPersistentFx;
			public FxRoot CreatureThreatenedByAnother;
			public FxRoot CreatureUnthreatenedByAnother;
			public GameObject CrucibleChestRewardCorePack;
			public GameObject CrucibleChestRewardGold;
			public CrucibleChestRewardWrapper CrucibleChestRewardWrapper;
			public CrucibleNode CrucibleNode;
			public CrucibleNodeConnector CrucibleNodeConnector;
			public CrucibleRewardGoldPieces CrucibleRewardGoldPieces;
			public DailyMission DailyMission;
			public Dangly Dangly;
			public DeclineActionPanel DeclineActionPanel;
			public EditorCard EditorCard;
			public EditorCardEx EditorCardEx;
			public EditorPathCard EditorPathCard;
			public EditorPathCardGraphic EditorPathCardGraphic;
			public GameDialog GameDialog;
			public GameObject laneEnchantment;
			public FxRoot MakeFx;
			public FxRoot MakeWildFx;
			public FxRoot ManaDownFx;
			public FxRoot ManaUpFx;
			public OptionsPanel OptionsPanel;
			public PathCardSlug PathSlug;
			public PathCardSlug PathSlugV;
			public PerformanceTracker PerformanceTracker;
			public PlayerProfileDetailsPanel PlayerProfileDetailsPanel;
			public PlayerModifier PlayerModifier;
			public PathCardSlug PowerSlug;
			public PathCardSlug PowerSlugV;
			public RegisterInGamePanel RegisterInGamePanel;
			public RewardEssence RewardEssenceFx;
			public RewardGold RewardGoldFx;
			public RewardsController RewardsController;
			public FxRoot StealthRevealFx;
			public StorePanel StorePanel;
			public TargetingArrowBase TargetingArrow;
			public TextInputDialog TextInputDialog;
			public FxRoot ThickSkinnedFx;
			public FxRoot UnmakeFx;
		}

		/// <summary>
		/// Not passed to fillBlanks; its array is read by GetMaxCountInDeckByRarity, which checks
		/// the bounds because the array's length is set apart from the number of rarities.
		/// </summary>
		[Serializable]
		public class GameData
		{
			/// <summary>How many copies of a card of each rarity a deck may hold.</summary>
			public uint[] MaxCountInDeckByRarity = { 4, 4, 4, 4 };
		}

		/// <summary>
		/// Holds only plain numbers, and fillBlanks never visits it.
		/// </summary>
		[Serializable]
		public class WorldData
		{
			public float MaxWorldScrollSpeedX = 20f;
			public float MaxWorldScrollSpeedZ = 20f;
			public float WorldScrollSenstivityX = 1f;
			public float WorldScrollSenstivityZ = 1f;
		}

		/// <summary>
		/// Each group exists from construction, so fillBlanks and the static readers never meet a
		/// null group.
		/// </summary>
		public UIData uiData = new UIData();
		public Prefabs prefabs = new Prefabs();
		public GameData gameData = new GameData();
		public WorldData worldData = new WorldData();

		/// <summary>
		/// Parent of every GameObject placeholder; Awake creates it, and it must exist before
		/// makeBlank runs.
		/// </summary>
		private GameObject prefabRoot;

		public static UIData UiData
		{
			// Goes through Instance, so it relies on the singleton being present.
			get { return Instance.uiData; }
		}

		public override bool Awake()
		{
			// When the base Awake returns false, no holder or placeholders are made on this
			// instance, and false is passed on.
			if (!base.Awake())
			{
				return false;
			}
			// Prefabs wait under an inactive object: they neither wake nor are found, and their copies are active.
			prefabRoot = new GameObject("Prefabs");
			prefabRoot.SetActive(false);
			// Placed under the database's own transform, keeping local coordinates, so the holder
			// and its placeholders go wherever the database goes.
			prefabRoot.transform.SetParent(transform, false);
			// Must follow the holder's creation, since makeBlank parents new objects to
			// prefabRoot; gameData and worldData hold no Unity objects and are not walked.
			fillBlanks(uiData);
			fillBlanks(prefabs);
			return true;
		}

		/// <summary>Each art or prefab field (or array element) left empty gets a blank placeholder.</summary>
		private void fillBlanks(object data)
		{
			// GetFields with no flags returns public fields only, so a private field would never
			// be filled.
			foreach (FieldInfo field in data.GetType().GetFields())
			{
				Type type = field.FieldType;
				// Only arrays whose element type is a Unity object take this branch; plain values
				// such as floats, colours and enums match neither branch.
				if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
				{
					var array = (Array)field.GetValue(data);
					// A null array is skipped by the loop condition rather than replaced.
					for (int i = 0; array != null && i < array.Length; i++)
					{
						// The cast makes Unity's overloaded == apply, so a destroyed object also
						// counts as empty.
						if ((Object)array.GetValue(i) == null)
						{
							// The placeholder name is the field name plus the index; for example,
							// element 3 of CardStripes becomes "CardStripes3", which is also its
							// Resources path under "Art/".
							array.SetValue(makeBlank(type.GetElementType(), field.Name + i), i);
						}
					}
				}
				else if (typeof(Object).IsAssignableFrom(type) && (Object)field.GetValue(data) == null)
				{
					// For example, an empty BlankManaGem field gets a placeholder named
					// "BlankManaGem", loaded from "Art/BlankManaGem" when such a sprite exists.
					field.SetValue(data, makeBlank(type, field.Name));
				}
			}
		}

		private Object makeBlank(Type type, string name)
		{
			// An abstract type can be neither constructed nor added as a component, so it gets
			// null and the field stays empty.
			if (type.IsAbstract)
			{
				return null;
			}
			// A new object placed under the inactive holder is itself inactive in the hierarchy.
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				var prefab = new GameObject(name);
				prefab.transform.SetParent(prefabRoot.transform, false);
				if (type == typeof(GameObject))
				{
					return prefab;
				}
				// A Transform is returned directly, since every GameObject already has one; other
				// component types are looked up first and added if absent. For example, an empty
				// ActivatableAbilityGlow field gets a GameObject of that name carrying an
				// Animator.
				return type == typeof(Transform) ? prefab.transform : prefab.GetComponent(type) ?? prefab.AddComponent(type);
			}
			// Assets that are not GameObjects or components try Resources first, with the field
			// name as the path under "Art/". Failing that, an instance is created with the type's
			// parameterless constructor, and passing true lets it be non-public.
			Object art = Resources.Load("Art/" + name, type) ?? (Object)Activator.CreateInstance(type, true);
			// Either result is renamed after the field, so a placeholder can be identified by
			// name.
			art.name = name;
			return art;
		}

		public static uint GetMaxCountInDeckByRarity(CardRarity rarity)
		{
			uint[] counts = Instance.gameData.MaxCountInDeckByRarity;
			// If Verify returns false for a rarity outside the array, the method returns 0,
			// allowing no copies of that card.
			if (!XDebug.Verify((int)rarity >= 0 && (int)rarity < counts.Length, "GetMaxCountInDeckByRarity: no count for rarity {0}", rarity))
			{
				return 0;
			}
			// With the default table, whose 4 entries are all 4, any rarity from 0 to 3 allows 4
			// copies.
			return counts[(int)rarity];
		}

		/// <summary>The icon of a wild card of that set, rarity and mana colour.</summary>
		public Sprite GetWildCardIcon(CardSet set, CardRarity rarity, ManaType burn = ManaType.Clear)
		{
			// The enum names come from ToString; for example, rarity Epic with the default burn
			// Clear gives "Art/WildCard_<set>_Epic_Clear", and Resources.Load returns null when no
			// sprite is at that path.
			return Resources.Load<Sprite>(string.Format("Art/WildCard_{0}_{1}_{2}", set, rarity, burn));
		}

		/// <summary>The icon of an item type (gold, a booster, ...), named by its GUID.</summary>
		public Sprite GetSpriteFromItemGuid(GUID itemGuid)
		{
			// The path ends with the GUID's string form; Resources.Load returns null when nothing
			// is there.
			return Resources.Load<Sprite>("Art/Items/" + itemGuid);
		}

		/// <summary>Keeps a copy of a loaded database, as WorldDatabase does for its own.</summary>
		public static void Backup(object obj, string filename, uint checksum)
		{
			// Arguments are forwarded in a different order: the filename first, then the object.
			WorldDatabase.Backup(filename, obj, checksum);
		}
	}
}

/*
 * Shared game and UI contracts: text refresh, resolution and settings change handlers, sorting
 * order, weekly chest data access and store action handling. The enums cover library insertion,
 * replay, shadows, social actions and notifications, store actions, story events, targeting,
 * threat checks, triggers and tutorials. Several enums have value layouts noted below.
 */
namespace BrisaTec.Ccg {
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.EventSystems;

	public interface IRefreshText {
		void RefreshText();
	}

	/// <summary>
	/// Attach this script to any game object to receive resolution and focus
	/// change notifications. To change the resolution programmatically, use
	/// the method Root.ConfigureResolution instead of using Screen.SetResolution.
	/// </summary>
	public interface IResolutionChangeHandler : IEventSystemHandler {
		void OnResolutionChange();
	}

	/// <summary>
	/// Like IResolutionChangeHandler, this extends IEventSystemHandler, which Unity's ExecuteEvents
	/// requires of any interface it delivers to objects.
	/// </summary>
	public interface ISettingsChangeHandler : IEventSystemHandler {
		void OnSettingsChange();
	}

	/// <summary>
	/// Sorting layer id and order in layer are the two keys Unity uses to order renderers.
	/// </summary>
	internal interface ISortLayerAndOrder {
		int SortingLayerId { get; set; }
		int OrderInLayer { get; set; }
		bool ExistsInScene { get; }
		void Update();
	}

	internal interface ISortOrderOverrideStackEntryData {
		void Pop();
	}

	/// <summary>
	/// Holds the same chest data that IPlayerData exposes as Emblems, WeeklyChestLastOpen,
	/// WeeklyChestEnergyTimestamp and WeeklyChestSeed, under shorter names, plus GameSettings.
	/// </summary>
	public interface IStoreWeeklyChestDataAccessor {
		int Emblems { get; set; }
		DateTime LastOpen { get; set; }
		DateTime EnergyTimestamp { get; set; }
		ulong ChestSeed { get; set; }
		GameSettings GameSettings { get; }
	}

	/// <summary>
	/// Validate and Perform take identical parameters, so one call site can pass the same values to
	/// both. isRefund covers refunds, and updateMessages is passed by ref, so a handler may assign
	/// a new list as well as add to it.
	/// </summary>
	public interface IStoreActionHandler {
		PurchaseResult Validate(IServerSettings serverSettings, IPlayerData playerData, StoreSkuData storeData, int count, bool isRefund, SRewardsController rewardsController, ref List<NetMessage> updateMessages);
		PurchaseResult Perform(IServerSettings serverSettings, IPlayerData playerData, StoreSkuData storeData, int count, bool isRefund, SRewardsController rewardsController, ref List<NetMessage> updateMessages);
	}

	public enum LibraryInsertTarget {
		Top,
		Bottom,
		Shuffle
	}

	public enum ReplaySpeed {
		Original,
		Short,
		Fast
	}

	public enum ReplayType {
		Live,
		Replay,
		Spectate
	}

	public enum ShadowQualityT {
		Disabled,
		Low,
		High
	}

	/// <summary>
	/// LastFromClient is 13 and divides the values: every member listed before it is lower, and the
	/// By notifications, game entry and exit, and Blocked listed after it are all higher, so one
	/// comparison separates the two groups. Last is 30.
	/// </summary>
	public enum SocialAction {
		Follow,
		Unfollow,
		Block,
		Unblock,
		Favorite,
		Unfavorite,
		Challenge1v1,
		Challenge2v2,
		Challenge2v2Ally,
		CancelChallenge,
		AcceptChallenge,
		DeclineChallenge,
		BeginChallenge,

		LastFromClient,

		FollowedBy,
		UnfollowedBy,
		FollowedByLink,
		BlockedBy,
		UnblockedBy,
		FavoritedBy,
		UnfavoritedBy,

		EnterGame,
		ExitGame,

		Challenge1v1By,
		Challenge2v2By,
		Challenge2v2AllyBy,
		CancelChallengeBy,
		AcceptChallengeBy,
		DeclineChallengeBy,

		Blocked,

		Last
	}

	/// <summary>
	/// These are bit values, so a contact can be both favorite and blocked: Favorite | Blocked is
	/// 3.
	/// </summary>
	[Flags]
	public enum SocialFlags {
		None = 0,
		Favorite = 1,
		Blocked = 2,
	}

	public enum SocialNotify {
		Login,
		Logout,
		EnterGame,
		ExitGame,
		SpectatorEnter,
		SpectatorLeave,

		Follow,
		Unfollow,
		FollowedBy,

		Block,
		Unblock,

		Favorite,
		Unfavorite,

		Challenge1v1,
		Challenge2v2,
		Challenge2v2Ally,

		Challenged1v1By,
		Challenged2v2By,
		Challenged2v2AllyBy,
		CancelChallenge,
		CancelChallengeBy,
		DeclineChallengeBy,
		AcceptChallengeBy,
		BeginChallenge,

		BeginChallengeBy,
		ChallengePending,

		MatchInQueue,
		MatchOnDeck,

		NotificationBroadcast,
	}

	public enum StoreAction {
		GrantPack,
		GrantMythril,
		WeeklyChest,
		GrantLootTablePurchaseCap,
		RedemptionCode,
	}

	public struct StoryAbilityEvent {
		public float Time;
		public SCardAbility Ability;
	}

	public enum StorySequenceAction {
		Start,
		Skip,
		Finish
	}

	/// <summary>
	/// Identifies a story sequence by its mission GUID and trigger event.
	/// </summary>
	public struct StorySequenceId {
		public GUID Mission;
		public StoryTriggerEvent Trigger;
	}

	public enum StoryTriggerEvent {
		Intro,
		OutroWin,
		OutroLose,
		Script0,
		Script1,
		Script2,
		Script3,
		Script4,
		Script5,
		Script6,
		Script7,
		Test
	}

	/// <summary>
	/// Values run from 1 to 0x2F, one apart, and are not bits, so they are compared rather than
	/// combined: Owner | Ally gives 0x03, which is Opponent.
	/// </summary>
	public enum TargetFlag {
		Owner = 0x01,
		Ally = 0x02,
		Opponent = 0x03,
		OpponentAlly = 0x04,
		Card = 0x05,
		Creature = 0x06,
		Lane = 0x07,
		LaneEnchantment = 0x08,
		Player = 0x09,
		Library = 0x0A,
		Graveyard = 0x0B,
		PlayerModifier = 0x0C,
		PlayerModifierSlot = 0x0D,
		Brand = 0x0E,
		Path = 0x0F,
		Power = 0x10,
		CreatureInGraveyard = 0x11,
		LaneEnchantmentInGraveyard = 0x12,
		SpellInGraveyard = 0x13,
		PlayerModifierInGraveyard = 0x14,
		CreatureInLibrary = 0x15,
		LaneEnchantmentInLibrary = 0x16,
		SpellInLibrary = 0x17,
		PlayerModifierInLibrary = 0x18,
		CreatureInHand = 0x19,
		LaneEnchantmentInHand = 0x1A,
		SpellInHand = 0x1B,
		PlayerModifierInHand = 0x1C,
		InheritTarget = 0x1D,
		EffectController = 0x1E,
		Activator = 0x1F,
		TargetController = 0x20,
		TargetOpposingController = 0x21,
		OpposingPlayer = 0x22,
		OccupyingCreature = 0x23,
		OccupyingLaneEnchantment = 0x24,
		TargetsAssets = 0x25,
		InGraveyard = 0x26,
		InLibrary = 0x27,
		SrcRange = 0x28,
		DstRange = 0x29,
		ActivatorLane = 0x2A,
		TargetLane = 0x2B,
		First = 0x2C,
		Last = 0x2D,
		ExcludeSelf = 0x2E,
		AbilitySource = 0x2F,
	}

	public enum TargetZone {
		InPlay,
		Hand,
		Graveyard,
		Library
	}

	/// <summary>
	/// Values rise with the blank-line groups: InvalidLane is 0, NotEnemy to OutOfRange are 1 to 4,
	/// Lurking to MinionBlockingPlayer are 5 to 7, and CanAttack to CanAttackPlayerViaTridentAttack
	/// are 8 to 15, so every CanAttack result is at least 8.
	/// </summary>
	public enum ThreatenResult {
		InvalidLane,

		NotEnemy,
		DefendersCantAttack,
		AttackRestriction,
		OutOfRange,

		Lurking,
		Defended,
		MinionBlockingPlayer,

		CanAttack,
		CanAttackMinionViaAgile,
		CanAttackMinionViaTridentAttack,
		CanAttackMinionWithDefender,
		CanAttackMinion,
		CanAttackPlayer,
		CanAttackPlayerViaAgile,
		CanAttackPlayerViaTridentAttack,
	}

	public struct TourCash {
		public int coin;
		public int packs;
	}

	/// <summary>
	/// This is not a flags enum. Last is 49, the number of triggers listed before it, so it can
	/// size a per-trigger array.
	/// </summary>
	public enum Trigger {
		CastSpell,
		CastItem,
		Activate,
		PreEnterPlay,
		EnterPlay,
		LeavePlay,
		Death,
		BeginPlayPhase,
		BeginOpponentPlayPhase,
		EndPlayPhase,
		EndOpponentPlayPhase,
		WinMatch,
		PreCombatAttack,
		PreCombatDefend,
		DealDamage,
		DealCombatDamageToPlayer,
		DealCombatDamageToCreature,
		TakeCombatDamage,
		TakeDamage,
		PostCombatAttack,
		PostCombatDefend,
		CombatKill,
		TransformBefore,
		TransformAfter,
		Move,
		Burn,
		Summon,
		Occupied,
		HealthGained,
		HealthLost,
		Draw,
		PlayCard,
		AddCardToHand,
		Discard,
		ChangeController,
		UsePower,
		Clobber,
		Unsilenced,
		TriggeredActivation,
		BreakStealth,
		AddCardToGraveyard,
		PropertyChanged,
		ExpireUnoccupiedAbilities,
		AddRangedAbilities,
		OwnerGlobal,
		AllyGlobal,
		OpponentGlobal,
		OpponentAllyGlobal,
		ExcludeSelf,
		Last
	}

	/// <summary>
	/// The lowercase gameObject matches Unity's Component.gameObject, so a MonoBehaviour implements
	/// it without extra code.
	/// </summary>
	public interface TutorialHelper {
		bool HideTutorial { get; set; }
		GameObject gameObject { get; }
		void ResetAnimationTrigger();
		void TriggerAnimation();
	}

	public enum TutorialHintInfoArrow {
		None,
		Up,
		Down,
		Left,
		Right
	}

	public enum TutorialLevel {
		Uninitialized,
		Attack,
		ManaAndSpells,
		Abilities,
		MultiColor,
		CombinationBattle
	}
}

/*
 * UI-side enums and selection interfaces: presentation channels as bits, zoom and selection
 * contracts, player properties, modal states, navigation buttons, node functions, and targeting
 * modes and styles.
 */
namespace BrisaTec.Ccg {

	/// <summary>
	/// Channels are powers of two from 1 to 1024, so they combine with |. None is 0, and All is -1,
	/// with every bit of the int set, so All &amp; c equals c for any channel.
	/// </summary>
	[System.Flags]
	public enum PresentationChannel {
		None = 0,
		Marquee = 1,
		FocusCard = 2,
		PlayerHealth = 4,
		ManaBar = 8,
		Library = 16,
		Graveyard = 32,
		Emote = 64,
		PlayerModifiers = 128,
		Position = 256,
		Property = 512,
		Fx = 1024,
		All = -1
	}

	/// <summary>
	/// Pairs each action with a check, CanBeZoomed with Zoom and CanBeUnzoomed with Unzoom, while
	/// IsZoomed reports the current state.
	/// </summary>
	public interface IZoomableObject {
		bool IsZoomed { get; }
		bool CanBeZoomed();
		void Zoom();
		bool CanBeUnzoomed();
		void Unzoom();
	}

	/// <summary>
	/// The selection callbacks receive the SelectionController involved.
	/// </summary>
	public interface ISelectableObject : IZoomableObject {
		bool IsSelectable(SelectionController controller);
		void OnSelected(SelectionController controller);
		void OnUnselected(SelectionController controller);
	}

	/// <summary>
	/// Declared with an explicit int base; Gold is 0 and Karma is 13.
	/// </summary>
	public enum Property : int {
		Gold,
		Essence,
		Mythril,
		Experience,
		Maat,
		Emblems,
		RP,
		MMR,
		PveBonusEarnedToday,
		PvpBonusEarnedToday,
		PersistentBonusEarnedToday,
		PersistentBonus,
		DailyWins,
		Karma,
	}

	/// <summary>
	/// None is zero, the default when no modal state is set.
	/// </summary>
	public enum ModalState {
		None,
		Intro,
		StorySequence,
		Tutorial,
		TutorialDarken,
		BetweenTurns,
		CardZoom,
		CardDragging,
		CardWheel,
		CardWheelModal,
		OneStageCast,
		TwoStageCast,
		CastingChoice,
		TargetingPlayerCard,
		CreatureActionMenuPre,
		CreatureActionMenu,
		CreatureDragging,
		Targeting,
		TargetingDarken,
		VisualHistoryZoom,
		CardTrackerZoom,
		BattleHint,
		GameEnd,
		SettingsMenu,
		GameDialog,
		MenuDialog,
		Gallery,
		CrucibleNodeZoom,
		CrucibleReward,
		CardPackDragging,
		PackOpening,
		PackOpenRevealCards,
		LostFocus,
		DailyMission,
		DailyMissionFocused,
		DailyMissionRerollConfirmation,
		Achievements,
		Options,
		StoreConfirmation,
		StoreConfirmationProcessing,
		StoreWeeklyChest,
		Crafting,
		DisplayReward,
		MainMenu,
		MainMenuLoadInPanel,
		CombatLoadInPanel,
		CancelModalPanel,
		RelicSelection,
		RegisterInGamePanel,
		ResetPasswordPanel,
		AccountUnverifiedWarning,
		ChangeEmail,
		DeckEditorTutorial,
		DeckEditorFilters,
		DeckStatsDialog,
		WinLoseBlackout,
		WelcomePanel,
		ContextMenu,
		LinkRegisterRhinoAccountPanel,
		LoginNotification,
		TriggeredActivateTargeting,
		CreatureActivateAbilityTargeting,
		PlayerModifierActivateTargeting,
		PowerActivateTargeting,
		FindPlayerDialog,
		CointLimitWarning,
	}

	public enum NavButtonType {
		None,
		Settings,
		Back
	}

	public enum NodeFunc {
		None,
		GoArea
	}

	public enum TargetingMode {
		None,
		Single,
		DragSingle,
		Toggle,
		ToggleAndDrag,
		Serial
	}

	public enum TargetingStyle {
		Default,
		Summon,
		SummonSecondPhase,
		SpellAbility,
		SpellAbilitySecondPhase,
		StandardAction,
		ActivateTargetedAbility,
		ActivateTargetedAbilityCancellable
	}
}

using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The modal states of the UI (a zoomed card, targeting, a dialog, a menu panel, ...), in the order they were set:
	/// the last one that is not suppressed is the current mode. Each may have an actor (the object that set it), an end
	/// function (called when it is cleared), and may be dismissed by a click on the full-screen overlay or by Escape.
	/// </summary>
	public class ModalStates
	{
		private class Entry
		{
			public ModalState State;
			public object Actor;
			public Action EndFunction;
			public Func<bool> ClickAction;
			public bool ClickToClear;
			public bool Suppressed;
		}

		// States that leave selection of the board's and the collection's objects enabled (targeting, the creature's
		// action menu, drags, casting and the markers that only darken or delay): every other state disables it.
		private static readonly HashSet<ModalState> selectionStates = new HashSet<ModalState>
		{
			ModalState.None,
			ModalState.Tutorial,
			ModalState.TutorialDarken,
			ModalState.BetweenTurns,
			ModalState.CardDragging,
			ModalState.OneStageCast,
			ModalState.TwoStageCast,
			ModalState.TargetingPlayerCard,
			ModalState.CreatureActionMenuPre,
			ModalState.CreatureActionMenu,
			ModalState.CreatureDragging,
			ModalState.Targeting,
			ModalState.TargetingDarken,
			ModalState.BattleHint,
			ModalState.MainMenu,
			ModalState.MainMenuLoadInPanel,
			ModalState.CombatLoadInPanel,
			ModalState.TriggeredActivateTargeting,
			ModalState.CreatureActivateAbilityTargeting,
			ModalState.PlayerModifierActivateTargeting,
			ModalState.PowerActivateTargeting,
		};

		// Markers that only darken or delay: a click or Escape passes over them to the state below.
		private static readonly HashSet<ModalState> passiveStates = new HashSet<ModalState>
		{
			ModalState.TutorialDarken,
			ModalState.TargetingDarken,
			ModalState.BetweenTurns,
			ModalState.CreatureActionMenuPre,
			ModalState.WinLoseBlackout,
		};

		// States that are dismissed only once their owner enables it (after a delay, when the screen is ready).
		private static readonly HashSet<ModalState> clickEnabledLater = new HashSet<ModalState>
		{
			ModalState.DisplayReward,
			ModalState.GameEnd,
		};

		private static ModalStates instance;

		public static ModalStates Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ModalStates();
				}
				return instance;
			}
		}

		private readonly List<Entry> entries = new List<Entry>();

		/// <summary>A state was set or cleared.</summary>
		public event EventHandler<ModalStateChangedArgs> Changed;

		/// <summary>The last set state that is not suppressed; None if there is none.</summary>
		public ModalState Mode
		{
			get
			{
				Entry top = getTop(false);
				return top != null ? top.State : ModalState.None;
			}
		}

		/// <summary>The state is set (by this actor, if one is given).</summary>
		public bool IsActive(ModalState state, object actor = null)
		{
			return find(state, actor) != null;
		}

		public bool IsActiveAndUnsuppressed(ModalState state, object actor = null)
		{
			Entry entry = find(state, actor);
			return entry != null && !entry.Suppressed;
		}

		/// <summary>A state that is set and not suppressed keeps the player from selecting objects.</summary>
		public bool IsSelectionDisabled()
		{
			foreach (Entry entry in entries)
			{
				if (!entry.Suppressed && !selectionStates.Contains(entry.State))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sets the state on top, with its actor and the function to call when it ends. Set again (by the same actor,
		/// or with none), it comes back on top, unsuppressed, with the new actor and end function; set by another
		/// actor (a panel over another), it stands again for that one.
		/// </summary>
		public void Set(ModalState state, object actor = null, Action endFunction = null)
		{
			if (!XDebug.Verify(state != ModalState.None, "ModalStates.Set: None"))
			{
				return;
			}
			Entry entry = find(state, actor);
			if (entry != null)
			{
				entries.Remove(entry);
			}
			else
			{
				entry = new Entry { State = state, ClickToClear = !clickEnabledLater.Contains(state) };
			}
			entry.Actor = actor;
			entry.EndFunction = endFunction;
			entry.Suppressed = false;
			entries.Add(entry);
			raiseChanged(state, true);
		}

		/// <summary>Clears the state (only if this actor set it, when one is given) and calls its end function.</summary>
		public void Clear(ModalState state, object actor = null)
		{
			Entry entry = find(state, actor);
			if (entry != null)
			{
				end(entry);
			}
		}

		/// <summary>
		/// Forgets every state, calling no end function and raising no event: a new scene or screen starts, and the
		/// objects that set them may be gone.
		/// </summary>
		public void HardReset()
		{
			entries.Clear();
		}

		public void SetEndFunction(ModalState state, Action endFunction)
		{
			Entry entry = find(state, null);
			if (XDebug.Verify(entry != null, "ModalStates.SetEndFunction: {0} is not set", state))
			{
				entry.EndFunction = endFunction;
			}
		}

		/// <summary>A click on the overlay first calls the action: if it returns true the click is used and the state stays.</summary>
		public void SetClickAction(ModalState state, Func<bool> clickAction)
		{
			Entry entry = find(state, null);
			if (XDebug.Verify(entry != null, "ModalStates.SetClickAction: {0} is not set", state))
			{
				entry.ClickAction = clickAction;
			}
		}

		public void EnableClickToClear(ModalState state)
		{
			setClickToClear(state, true);
		}

		public void DisableClickToClear(ModalState state)
		{
			setClickToClear(state, false);
		}

		/// <summary>Keeps the state set but out of the way (a panel under another, a hidden end screen).</summary>
		public void Suppress(ModalState state, object actor = null)
		{
			Entry entry = find(state, actor);
			if (entry != null)
			{
				entry.Suppressed = true;
			}
		}

		public void Unsuppress(ModalState state, object actor = null)
		{
			Entry entry = find(state, actor);
			if (entry != null)
			{
				entry.Suppressed = false;
			}
		}

		public object GetActorForState(ModalState state)
		{
			Entry entry = find(state, null);
			return entry != null ? entry.Actor : null;
		}

		public T GetActorForState<T>(ModalState state) where T : class
		{
			return GetActorForState(state) as T;
		}

		/// <summary>The current state may be dismissed by a click.</summary>
		public bool IsClickToClear
		{
			get
			{
				Entry entry = getTop(true);
				return entry != null && entry.ClickToClear;
			}
		}

		/// <summary>A click on the overlay: the current state's click action, else the state is cleared. False if nothing took it.</summary>
		public bool Click()
		{
			Entry entry = getTop(true);
			if (entry == null || !entry.ClickToClear)
			{
				return false;
			}
			if (entry.ClickAction != null && entry.ClickAction())
			{
				return true;
			}
			end(entry);
			return true;
		}

		/// <summary>Escape clears the current state if it may be dismissed; false if there was none to clear.</summary>
		public static bool TryEscape()
		{
			Entry entry = Instance.getTop(true);
			if (entry == null || !entry.ClickToClear)
			{
				return false;
			}
			Instance.end(entry);
			return true;
		}

		private void end(Entry entry)
		{
			if (entries.Remove(entry))
			{
				if (entry.EndFunction != null)
				{
					entry.EndFunction();
				}
				raiseChanged(entry.State, false);
			}
		}

		private void setClickToClear(ModalState state, bool value)
		{
			Entry entry = find(state, null);
			if (XDebug.Verify(entry != null, "ModalStates: {0} is not set", state))
			{
				entry.ClickToClear = value;
			}
		}

		// The last set entry of the state (set by this actor, if one is given).
		private Entry find(ModalState state, object actor)
		{
			for (int i = entries.Count - 1; i >= 0; i--)
			{
				Entry entry = entries[i];
				if (entry.State == state && (actor == null || ReferenceEquals(entry.Actor, actor)))
				{
					return entry;
				}
			}
			return null;
		}

		// The last unsuppressed state; skipPassive passes over the markers (to the state that takes clicks).
		private Entry getTop(bool skipPassive)
		{
			for (int i = entries.Count - 1; i >= 0; i--)
			{
				Entry entry = entries[i];
				if (!entry.Suppressed && !(skipPassive && passiveStates.Contains(entry.State)))
				{
					return entry;
				}
			}
			return null;
		}

		private void raiseChanged(ModalState state, bool set)
		{
			if (Changed != null)
			{
				Changed(this, new ModalStateChangedArgs(state, set));
			}
		}
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Base of the board's MonoBehaviours that stand for a simulation entity.</summary>
	public abstract class Entity : MonoBehaviour, IEntity
	{
		/// <summary>This object as an IEntity.</summary>
		public abstract IEntity IEntity { get; }

		// Every entity is an IEntity: each kind implements it again with its own members, which these give way to.
		IID IEntity.Iid { get { return IEntity.Iid; } }
		string IEntity.Desc { get { return IEntity.Desc; } }
		int IEntity.PlayerIdx { get { return IEntity.PlayerIdx; } }
		int IEntity.Lane { get { return IEntity.Lane; } }
		GUID IEntity.CardGuid { get { return IEntity.CardGuid; } }
		CardData IEntity.CardData { get { return IEntity.CardData; } }
		SAbilities IEntity.Abilities { get { return IEntity.Abilities; } }
		ActionTarget.Type IEntity.ActionTargetType { get { return IEntity.ActionTargetType; } }
		ActionTarget IEntity.BuildActionTarget() { return IEntity.BuildActionTarget(); }
		Transform IEntity.Transform { get { return IEntity.Transform; } }
		MonoBehaviour IEntity.ToMonoBehaviour() { return IEntity.ToMonoBehaviour(); }

		/// <summary>The MonoBehaviour-level setup of an entity: ties its targetable object (if any) to it.</summary>
		public void Init()
		{
			TargetableObject targetable = GetComponent<TargetableObject>();
			if (targetable != null)
			{
				targetable.Init(IEntity);
			}
		}

		/// <summary>Plays an fx from this entity at a target (this entity when none); none without a prefab (FxRoot warns).</summary>
		public FxRoot PlayFxFromPrefab(FxRoot fxPrefab, Entity target = null, int? intensity = null)
		{
			return FxRoot.PlayFromPrefab(fxPrefab, new FxParams(this, target != null ? target : this, intensity));
		}

		/// <summary>Draws a casting arrow from this entity to each target of an ability another client's player used.</summary>
		protected void ShowTargetingLines(Player player, IEnumerable<ISEntity> targets)
		{
			if (targets == null || !XDebug.Verify(player != null && GameController.IsGameValid))
			{
				return;
			}
			Color color = GlobalSingleton<GameDatabase>.Instance.uiData.SpellAbilityTargetingArrowColor;
			foreach (ISEntity starget in targets)
			{
				IEntity target = GameController.Instance.TryGetEntity(starget);
				if (target != null)
				{
					TargetingController.Instance.CreateCastingArrow(color, IEntity, target);
				}
			}
		}

		/// <summary>Whether this entity's ability of that index, used by the player, may target the entity.</summary>
		protected bool AbilityCanTargetEntity(Player player, int abilityIndex, IEntity entity)
		{
			if (player == null || entity == null || !GameController.IsGameValid)
			{
				return false;
			}
			SGame sgame = GameController.Instance.SGame;
			ISEntity sactor = sgame.GetEntity(IEntity.Iid);
			SPlayer splayer = sgame.GetPlayer(player.Index);
			if (sactor == null || splayer == null)
			{
				return false;
			}
			SCardAbility[] abilities = sactor.Abilities.GetAbilities(sactor.CardData);
			if (abilities == null || !abilities.IsValidIdx(abilityIndex))
			{
				return false;
			}
			foreach (ISEntity starget in sgame.GetTargets(splayer, sactor, abilities[abilityIndex], abilityIndex))
			{
				if (starget != null && starget.Iid == entity.Iid)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>The ability picks cards from a library, and the target chosen is the player (or library) whose cards they are.</summary>
		protected static bool AbilityCanTargetCardInTargetLibrary(SGame sgame, int playerIndex, SCardAbility[] abilities, int abilityIndex, ISEntity starget)
		{
			return targetsCardsOf(sgame, abilities, abilityIndex, starget, TargetFlagPreset.CardsInLibrary | TargetFlag.InLibrary, ActionTarget.Type.Library);
		}

		/// <summary>The ability picks cards from a graveyard, and the target chosen is the player (or graveyard) whose cards they are.</summary>
		protected static bool AbilityCanTargetCardInTargetGraveyard(SGame sgame, int playerIndex, ISEntity sactor, SCardAbility[] abilities, int abilityIndex, ISEntity starget)
		{
			return targetsCardsOf(sgame, abilities, abilityIndex, starget, TargetFlagPreset.CardsInGraveyard | TargetFlag.InGraveyard, ActionTarget.Type.Graveyard);
		}

		/// <summary>The ability picks cards from a hand, and the target chosen is the player whose hand it is.</summary>
		protected static bool AbilityCanTargetCardInTargetHand(SGame sgame, int playerIndex, ISEntity sactor, SCardAbility[] abilities, int abilityIndex, ISEntity starget)
		{
			return targetsCardsOf(sgame, abilities, abilityIndex, starget, TargetFlagPreset.CardsInHand, ActionTarget.Type.Player);
		}

		private static bool targetsCardsOf(SGame sgame, SCardAbility[] abilities, int abilityIndex, ISEntity starget, TargetFlagSet cardFlags, ActionTarget.Type zoneType)
		{
			if (sgame == null || abilities == null || !abilities.IsValidIdx(abilityIndex) || starget == null)
			{
				return false;
			}
			ActionTarget.Type type = starget.ActionTargetType;
			return (type == ActionTarget.Type.Player || type == zoneType)
				&& sgame.IsValidPlayerIndex(starget.GetPlayerIdx(sgame))
				&& abilities[abilityIndex].Data.targetFlags.HasAnyFlags(cardFlags);
		}
	}
}

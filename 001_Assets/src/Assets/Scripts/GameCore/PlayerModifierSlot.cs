/*
 * A board slot that holds one player modifier. Initialize gives the slot its IID and player index
 * and registers it with the game controller. SetPlayerModifier links the slot and the modifier
 * both ways, and the tooltip target is placed at an offset that turns with the slot. As an entity,
 * the slot reports no lane, card or abilities, and BuildActionTarget asks the simulation entity
 * with the same IID for its target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>One of a player's slots for player modifiers (artifacts): shown or hidden, and where its card tooltip goes.</summary>
	public class PlayerModifierSlot : Entity, IEntity
	{
		public int SlotIndex;
		public HighlightSelector HighlightSelector;
		public Transform TooltipTarget;
		[Tooltip("Where the tooltip goes relative to the slot.")]
		public Vector3 TooltipOffset;

		/// <summary>
		/// Stays IID.Invalid until Initialize runs; Iid and BuildActionTarget use whatever value is
		/// set here.
		/// </summary>
		private IID iid = IID.Invalid;

		public int PlayerIdx { get; private set; }
		public PlayerModifier PlayerModifier { get; private set; }

		public void Initialize(IID iid, int playerIdx)
		{
			this.iid = iid;
			PlayerIdx = playerIdx;
			GameController.AddEntity(this);
		}

		public void SetPlayerModifier(PlayerModifier playerModifier)
		{
			// Passing null empties the slot; only a non-null modifier gets its Slot pointed back
			// at this slot.
			PlayerModifier = playerModifier;
			if (playerModifier != null)
			{
				playerModifier.Slot = this;
			}
		}

		public void Show() { gameObject.SetActive(true); }
		public void Hide() { gameObject.SetActive(false); }

		public void UpdateTooltipTargetPositionAndRotation()
		{
			if (TooltipTarget != null)
			{
				Vector3 pos;
				Quaternion rot;
				GetTooltipTargetPositionAndRotation(out pos, out rot);
				TooltipTarget.position = pos;
				TooltipTarget.rotation = rot;
			}
		}

		public void GetTooltipTargetPositionAndRotation(out Vector3 pos, out Quaternion rot)
		{
			// TooltipOffset is in the slot's local axes: it is rotated by the slot's rotation and
			// then added, so an offset of (0,1,0) on a slot turned 90° about z ends up one unit
			// along world -x.
			pos = transform.position + transform.rotation * TooltipOffset;
			rot = transform.rotation;
		}

		public override IEntity IEntity { get { return this; } }
		public IID Iid { get { return iid; } }
		public string Desc { get { return String.Format("Player[{0}].ModifierSlot[{1}]", PlayerIdx, SlotIndex); } }
		public int Lane { get { return -1; } }
		public GUID CardGuid { get { return GUID.Invalid; } }
		public CardData CardData { get { return null; } }
		public SAbilities Abilities { get { return default(SAbilities); } }
		public ActionTarget.Type ActionTargetType { get { return ActionTarget.Type.PlayerModifierSlot; } }
		public ActionTarget BuildActionTarget() { return GameController.Instance.SGame.GetEntity<SEntity>(iid).ISEntity.BuildActionTarget(); }
		public Transform Transform { get { return transform; } }
		public MonoBehaviour ToMonoBehaviour() { return this; }
	}
}

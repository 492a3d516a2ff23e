/*
 * A board lane entity. Init gives it its iid, team, index and owning player and registers it with
 * GameController, and OnDestroy unregisters it. As an IEntity it answers with lane-only values (no
 * card, no abilities) and builds action targets from the simulation entity of the same iid. Its
 * anchors tell where creatures and the enchantment stand, falling back to the lane's own
 * transform. SelectNext walks neighbouring lanes of the owner to move the selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>One lane of a team's side of the board: where its creatures and its enchantment stand.</summary>
	public class Lane : Entity, IEntity
	{
		[Tooltip("Where the creature of each lane line stands.")]
		public Transform[] CreatureAnchors;
		public Transform EnchantmentAnchor;
		[Tooltip("Where attacks on the player through this lane go.")]
		public Transform PlayerAttackTarget;
		public RectTransform PointerHitRect;

		private IID iid = IID.Invalid;

		public int Index { get; private set; }
		public int TeamIndex { get; private set; }
		public int PlayerIdx { get; private set; }

		public void Init(IID iid, int teamIndex, int index, int playerIdx)
		{
			this.iid = iid;
			TeamIndex = teamIndex;
			Index = index;
			PlayerIdx = playerIdx;
			GameController.AddEntity(this);
		}

		private void OnDestroy()
		{
			// Only a lane that went through Init was registered, so a lane destroyed before Init
			// has nothing to remove.
			if (iid != IID.Invalid)
			{
				GameController.RemoveEntity(iid);
			}
		}

		public override IEntity IEntity { get { return this; } }
		public IID Iid { get { return iid; } }
		public string Desc { get { return String.Format("Lane {0}.{1}[{2}]", TeamIndex, Index, iid); } }
		int IEntity.Lane { get { return Index; } }
		public GUID CardGuid { get { return GUID.Invalid; } }
		public CardData CardData { get { return null; } }
		public SAbilities Abilities { get { return default(SAbilities); } }
		public ActionTarget.Type ActionTargetType { get { return ActionTarget.Type.Lane; } }
		public ActionTarget BuildActionTarget() { return GameController.Instance.SGame.GetEntity<SEntity>(iid).ISEntity.BuildActionTarget(); }
		public Transform Transform { get { return transform; } }
		public MonoBehaviour ToMonoBehaviour() { return this; }

		/// <summary>Where a creature on the given lane line stands.</summary>
		public void GetCreaturePosition(out Vector3 position, out Quaternion rotation, out Vector3 scale, int laneLine = 0)
		{
			Transform anchor = CreatureAnchors != null && CreatureAnchors.Length > 0
				? CreatureAnchors[Mathf.Clamp(laneLine, 0, CreatureAnchors.Length - 1)] : transform;
			position = anchor.position;
			rotation = anchor.rotation;
			scale = anchor.lossyScale;
		}

		/// <summary>Where a creature on the given lane line stands.</summary>
		public Vector3 GetCreaturePosition(int laneLine)
		{
			Vector3 position, scale;
			Quaternion rotation;
			GetCreaturePosition(out position, out rotation, out scale, laneLine);
			return position;
		}

		public void GetEnchantmentPosition(out Vector3 position, out Quaternion rotation, out Vector3 scale)
		{
			Transform anchor = EnchantmentAnchor != null ? EnchantmentAnchor : transform;
			position = anchor.position;
			rotation = anchor.rotation;
			scale = anchor.lossyScale;
		}

		/// <summary>Selects the creature of the next lane in a direction (-1 or 1) on the same side; false when none.</summary>
		public bool SelectNext(int dir)
		{
			Player player = GameController.GetPlayer(PlayerIdx);
			if (player == null)
			{
				return false;
			}
			// Walks outward one lane at a time and skips lanes without a Creature child. The walk
			// ends below index 0 or at a lane GetLaneByIndex does not return. From lane 2 with dir
			// -1 it tries lane 1, then lane 0.
			for (int i = Index + dir; i >= 0; i += dir)
			{
				Lane next = player.GetLaneByIndex(i);
				if (next == null)
				{
					break;
				}
				Creature creature = next.GetComponentInChildren<Creature>();
				if (creature != null)
				{
					// The first creature found decides the result: if TrySelect refuses it, the
					// answer is false and no further lanes are tried.
					return player.SelectionController.TrySelect(creature);
				}
			}
			return false;
		}
	}
}

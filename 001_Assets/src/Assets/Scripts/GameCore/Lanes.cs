using System.Collections.Generic;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The lanes of one side of the board (the Lane children of the team's lanes zone, in order), with the creatures and
	/// enchantments placed in them, and which creature of the side is dragged, selected or choosing an action target.
	/// </summary>
	public class Lanes : MonoBehaviour
	{
		/// <summary>The side nearest the camera.</summary>
		public bool Front;

		List<Lane> lanes;
		Creature draggedCreature;
		Creature selectedCreature;
		Creature targetingCreature;

		List<Lane> all
		{
			get
			{
				if ( lanes == null || lanes.Count == 0 )
				{
					lanes = new List<Lane>( GetComponentsInChildren<Lane>( true ) );
				}
				return lanes;
			}
		}

		public int Count => all.Count;

		/// <summary>Takes the team's first laneCount lanes (tied to the simulation's lane entities) and hides the rest.</summary>
		public void Init( Team team, int laneCount )
		{
			lanes = null;
			XDebug.Verify( all.Count >= laneCount, "Lanes.Init: {0} lanes shown, {1} needed", all.Count, laneCount );
			SGame sgame = GameController.IsGameValid ? GameController.Instance.SGame : null;
			SLanes slanes = sgame != null ? sgame.GetTeam( team.TeamIndex ).lanes : default( SLanes );
			for ( int i = 0; i < all.Count; i++ )
			{
				bool used = i < laneCount;
				all[i].gameObject.SetActive( used );
				if ( used )
				{
					IID iid = slanes.IsValid && slanes.IsValidIdx( i ) ? slanes.GetLaneEntity( i ).Iid : IID.Invalid;
					all[i].Init( iid, team.TeamIndex, i, team.PrimaryPlayerIndex );
				}
			}
		}

		/// <summary>Whether the creatures and enchantments shown stand as in the simulation's lanes.</summary>
		public bool Validate( SLanes slanes )
		{
			if ( !XDebug.Verify( slanes.IsValid && slanes.Count <= all.Count, "Lanes.Validate: lane count mismatch" ) )
			{
				return false;
			}
			for ( int i = 0; i < slanes.Count; i++ )
			{
				SCreature screature = slanes.GetCreature( i );
				Creature creature = GetCreature( i );
				if ( !XDebug.Verify( (screature == null) == (creature == null), "Lanes.Validate: lane {0} creature mismatch (Presentation:{1}  Simulation:{2})", i, creature, screature ) )
				{
					return false;
				}
				if ( creature != null && !creature.Validate( screature, i ) )
				{
					return false;
				}
				bool simEnchanted = slanes.GetEnchantment( i ) != null;
				bool shownEnchanted = GetEnchantment( i ) != null;
				if ( !XDebug.Verify( simEnchanted == shownEnchanted, "Lanes.Validate: lane {0} enchantment mismatch (Presentation:{1}  Simulation:{2})", i, shownEnchanted, simEnchanted ) )
				{
					return false;
				}
			}
			return true;
		}

		public Lane Get( int index ) => index >= 0 && index < all.Count ? all[index] : null;

		public Creature GetCreature( int index )
		{
			var lane = Get( index );
			return lane != null ? lane.GetComponentInChildren<Creature>() : null;
		}

		public LaneEnchantment GetEnchantment( int index )
		{
			var lane = Get( index );
			return lane != null ? lane.GetComponentInChildren<LaneEnchantment>() : null;
		}

		public IEnumerable<Creature> Creatures
		{
			get
			{
				for ( int i = 0; i < all.Count; i++ )
				{
					var creature = GetCreature( i );
					if ( creature != null )
					{
						yield return creature;
					}
				}
			}
		}

		bool isOnThisSide( Creature creature )
		{
			for ( var parent = creature != null ? creature.transform : null; parent != null; parent = parent.parent )
			{
				if ( parent == transform )
				{
					return true;
				}
			}
			return false;
		}

		public void OnBeginDragCreature( Creature creature )
		{
			draggedCreature = isOnThisSide( creature ) ? creature : null;
		}

		public void OnEndDragCreature( Creature creature )
		{
			if ( draggedCreature == creature )
			{
				draggedCreature = null;
			}
		}

		/// <summary>Starts choosing an action target for a creature of this side; false when another one is choosing.</summary>
		public bool TryCreatureActionTargeting( Creature creature )
		{
			if ( !isOnThisSide( creature ) || (targetingCreature != null && targetingCreature != creature) )
			{
				return false;
			}
			targetingCreature = creature;
			return true;
		}

		public void EndCreatureActionTargeting( Creature creature )
		{
			if ( targetingCreature == creature )
			{
				targetingCreature = null;
			}
		}

		/// <summary>Selects a creature of this side: the index of the lane it stands in; -1 (and nothing selected) when it is not on this side.</summary>
		public int OnSelectCreature( Creature creature )
		{
			if ( !isOnThisSide( creature ) )
			{
				return -1;
			}
			selectedCreature = creature;
			for ( int i = 0; i < all.Count; i++ )
			{
				if ( GetCreature( i ) == creature )
				{
					return i;
				}
			}
			return -1;
		}

		public void OnUnselectCreature( Creature creature )
		{
			if ( selectedCreature == creature )
			{
				selectedCreature = null;
			}
		}
	}
}

using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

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

		/// <summary>
		/// Sets up the lanes of the team's side: the first laneCount lanes are shown, each with the IID the simulation gives
		/// that lane of the team, and in a four player game the player of its half.
		/// </summary>
		public void Init( Team team, int laneCount )
		{
			lanes = null;
			int half = (laneCount + 1) / 2;
			for ( int i = 0; i < all.Count; i++ )
			{
				var lane = all[i];
				lane.gameObject.SetActive( i < laneCount );
				if ( i < laneCount )
				{
					int playerIdx = laneCount > 7 ? team.TeamIndex * 2 + (i < half ? 0 : 1) : team.TeamIndex;
					lane.Init( new IID( LaneIidBegin + (uint)team.TeamIndex * LaneIidSpace + (uint)i ), team.TeamIndex, i, playerIdx );
				}
			}
		}

		/// <summary>The IIDs of lane entities, as SGame.CreateStaticIID gives them.</summary>
		const uint LaneIidBegin = 29;
		const uint LaneIidSpace = 13;

		/// <summary>The board shows the creatures of the simulation's lanes, each in its lane.</summary>
		public bool Validate( SLanes slanes )
		{
			bool ok = true;
			for ( int i = 0; i < slanes.Count && i < all.Count; i++ )
			{
				var creature = GetCreature( i );
				var screature = slanes.GetCreature( i );
				if ( !XDebug.Verify( (creature == null) == (screature == null), "Lane {0}: board creature {1}, simulation creature {2}", i, creature, screature ) )
				{
					ok = false;
				}
				else if ( creature != null )
				{
					ok &= creature.Validate( screature, i );
				}
			}
			return ok;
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

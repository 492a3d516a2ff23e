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

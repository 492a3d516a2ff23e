/*
 * Holds what occupies one lane, a creature and an enchantment, either of which may be null. After
 * JSON deserialization it forwards both passes to whichever occupants are present, creature first.
 * It stops at the first failure and returns false.
 */
using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	[Serializable]
	public struct SLane
	{
		public SCreature creature;
		public SLaneEnchantment enchantment;

		public SLane( SCreature creature, SLaneEnchantment enchantment )
		{
			this.creature = creature;
			this.enchantment = enchantment;
		}


		public bool OnAfterJsonDeserialize1Self( SGame sgame, SPlayer splayer )
		{
			if ( creature != null && !creature.OnAfterJsonDeserialize1Self( sgame, splayer ) )
				return false;

			if ( enchantment != null && !enchantment.OnAfterJsonDeserialize1Self( sgame, splayer ) )
				return false;

			return true;
		}

		public bool OnAfterJsonDeserialize2Post( SGame sgame, SPlayer splayer )
		{
			if ( creature != null && !creature.OnAfterJsonDeserialize2Post( sgame, splayer ) )
				return false;

			if ( enchantment != null && !enchantment.OnAfterJsonDeserialize2Post( sgame, splayer ) )
				return false;

			return true;
		}


	}

}

/*
 * Builds and compares the serializable record of an action's target or actor. The builders taking
 * an ISEntity find the entity's game by matching its concrete type and read its player and team
 * from it; those taking a board IEntity take the player from the object and leave the team at -1.
 * A null entity fails a verify and yields None. Lanes carry a team and lane but no IID or player,
 * and only library cards carry a card guid.
 */
using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The target (or actor) of a GameAction as it travels and is saved: what kind of entity, its IID, the player (and team)
	/// it belongs to, and its index there (the lane of a creature, enchantment or lane, the slot of a player modifier, the
	/// library position of a library card).
	/// </summary>
	[Serializable]
	[Readable]
	public struct ActionTarget : IEquatable<ActionTarget>
	{
		public enum Type
		{
			None,
			Invalid,
			Null,
			UntypedSource,
			Card,
			LibraryCard,
			Creature,
			LaneEnchantment,
			Lane,
			Player,
			PlayerModifier,
			PlayerModifierSlot,
			Brand,
			Path,
			Power,
			Library,
			Graveyard,
		}

		/// <summary>
		/// Invalid IID with player, team and index all -1.
		/// </summary>
		public static readonly ActionTarget None = new ActionTarget( Type.None, IID.Invalid, -1, -1, -1 );

		public Type type;
		public IID iid;
		public int PlayerIdx;
		public int TeamIdx;
		public int index;
		/// <summary>
		/// Set only by BuildLibraryCard; every other builder leaves it Invalid.
		/// </summary>
		[OmitIfDefault]
		public GUID guid;

		public ActionTarget( Type type, IID iid, int playerIdx, int teamIdx, int index )
		{
			this.type = type;
			this.iid = iid;
			this.PlayerIdx = playerIdx;
			this.TeamIdx = teamIdx;
			this.index = index;
			this.guid = GUID.Invalid;
		}

		public IID Iid => iid;

		/// <summary>
		/// Entity types not listed here give null, which makes the team -1 in build.
		/// </summary>
		static SGame gameOf( ISEntity entity )
		{
			switch ( entity )
			{
				case SCreature screature: return screature.SGame;
				case SPlayer splayer: return splayer.SGame;
				case SCard scard: return scard.SGame;
				case SPlayerModifier splayerModifier: return splayerModifier.SGame;
				case SLaneEnchantment slaneEnchantment: return slaneEnchantment.SGame;
				default: return null;
			}
		}

		static ActionTarget build( Type type, ISEntity entity, int index )
		{
			if ( !XDebug.Verify( entity != null, "ActionTarget: null {0}", type ) )
			{
				return None;
			}
			SGame sgame = gameOf( entity );
			int playerIdx = entity.GetPlayerIdx( sgame );
			// The team needs the game, so it stays -1 when gameOf found none.
			int teamIdx = sgame != null ? entity.GetTeamIndex( sgame ) : -1;
			return new ActionTarget( type, entity.Iid, playerIdx, teamIdx, index );
		}

		/// <summary>The target of a board object (what the player clicked): its kind, IID, player and lane.</summary>
		static ActionTarget build( Type type, IEntity entity, int index )
		{
			if ( !XDebug.Verify( entity != null, "ActionTarget: null {0}", type ) )
			{
				return None;
			}
			// Board objects give no team, so it is always -1 here.
			return new ActionTarget( type, entity.Iid, entity.PlayerIdx, -1, index );
		}

		/// <summary>
		/// The index is the creature's lane.
		/// </summary>
		public static ActionTarget BuildCreature( IEntity creature ) => build( Type.Creature, creature, creature.Lane );
		public static ActionTarget BuildPlayer( IEntity player ) => build( Type.Player, player, -1 );
		public static ActionTarget BuildPlayerModifier( IEntity playerModifier ) => build( Type.PlayerModifier, playerModifier, -1 );
		public static ActionTarget BuildBrand( IEntity brand ) => build( Type.Brand, brand, -1 );
		/// <summary>
		/// Anything not marked as Power is recorded as a Path.
		/// </summary>
		public static ActionTarget BuildRelic( IEntity relic ) => build( relic.ActionTargetType == Type.Power ? Type.Power : Type.Path, relic, -1 );
		public static ActionTarget BuildGraveyard( IEntity graveyard ) => build( Type.Graveyard, graveyard, -1 );
		public static ActionTarget BuildLibrary( IEntity library ) => build( Type.Library, library, -1 );

		public static ActionTarget BuildCard( ISEntity card ) => build( Type.Card, card, -1 );

		public static ActionTarget BuildCreature( ISEntity creature ) => build( Type.Creature, creature, creature.Lane );

		public static ActionTarget BuildLaneEnchantment( ISEntity enchantment ) => build( Type.LaneEnchantment, enchantment, enchantment.Lane );

		/// <summary>
		/// The index is the modifier's slot, or -1 when the entity is not an SPlayerModifier.
		/// </summary>
		public static ActionTarget BuildPlayerModifier( ISEntity playerModifier ) => build( Type.PlayerModifier, playerModifier, slotOf( playerModifier ) );

		/// <summary>
		/// Brands get a slot only when they are SPlayerModifier instances; any other brand gets
		/// index -1.
		/// </summary>
		public static ActionTarget BuildBrand( ISEntity brand ) => build( Type.Brand, brand, slotOf( brand ) );

		public static ActionTarget BuildRelic( ISEntity relic ) => build( relic.ActionTargetType == Type.Power ? Type.Power : Type.Path, relic, -1 );

		public static ActionTarget BuildGraveyard( ISEntity graveyard ) => build( Type.Graveyard, graveyard, -1 );

		public static ActionTarget BuildLibrary( ISEntity library ) => build( Type.Library, library, -1 );

		/// <summary>A player; lane is the lane attacked when the player is the target of an attack.</summary>
		public static ActionTarget BuildPlayer( ISEntity player, int lane = -1 ) => build( Type.Player, player, lane );

		/// <summary>
		/// BuildLane(1, 2) gives type Lane, an invalid IID, player -1, team 1 and index 2.
		/// </summary>
		public static ActionTarget BuildLane( int team, int lane )
		{
			return new ActionTarget( Type.Lane, IID.Invalid, -1, team, lane );
		}

		public static ActionTarget BuildPlayerModifierSlot( SGame sgame, SPlayerModifierSlot slot )
		{
			int playerIdx = slot.GetPlayerIdx( sgame );
			// The team comes from the game, and is -1 without one.
			return new ActionTarget( Type.PlayerModifierSlot, slot.Iid, playerIdx, sgame != null ? sgame.GetTeamIndex( playerIdx ) : -1, slot.SlotIndex );
		}

		public static ActionTarget BuildLibraryCard( IID iid, int playerIndex, GUID cardGuid )
		{
			var target = new ActionTarget( Type.LibraryCard, iid, playerIndex, -1, -1 );
			// Set after the constructor, which always resets guid to Invalid.
			target.guid = cardGuid;
			return target;
		}

		static int slotOf( ISEntity entity )
		{
			var splayerModifier = entity as SPlayerModifier;
			return splayerModifier != null ? splayerModifier.SlotIndex : -1;
		}

		public bool Equals( ActionTarget other )
		{
			// All six fields must match, guid included.
			return type == other.type && iid == other.iid && PlayerIdx == other.PlayerIdx && TeamIdx == other.TeamIdx && index == other.index && guid == other.guid;
		}

		public override bool Equals( object obj ) => obj is ActionTarget other && Equals( other );
		/// <summary>
		/// Team and guid are left out of the hash, so targets differing only in them share a hash
		/// while Equals still tells them apart.
		/// </summary>
		public override int GetHashCode() => ((int)type * 397) ^ iid.GetHashCode() ^ (index << 8) ^ (PlayerIdx << 16);

		public override string ToString()
		{
			// The guid is not shown.
			return string.Format( "ActionTarget({0} iid:{1} player:{2} team:{3} index:{4})", type, iid, PlayerIdx, TeamIdx, index );
		}
	}
}

using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// One side of the board: a team's lanes with their creatures and enchantments. The lanes are kept (and saved) by the
	/// team's primary player; the team is rebuilt from the players when a game is loaded.
	/// </summary>
	public class STeam
	{
		readonly SGame sgame;
		readonly int teamIndex;

		public STeam( SGame sgame, int teamIndex )
		{
			this.sgame = sgame;
			this.teamIndex = teamIndex;
		}

		public int TeamIndex => teamIndex;

		/// <summary>The index of the team's primary player (the one who keeps its lanes).</summary>
		public int PrimaryPlayerIndex => sgame.IsFourPlayer ? teamIndex * 2 : teamIndex;

		public SLanes lanes
		{
			get
			{
				int primary = PrimaryPlayerIndex;
				return primary < sgame.players.Count ? sgame.players[primary].lanes : default( SLanes );
			}
		}

		public SLanes Lanes => lanes;

		/// <summary>The player of the other team than the attacker's who holds that lane (the lane's half in a four player game).</summary>
		public static int GetDefendingPlayer( SGame sgame, int attackingPlayerIndex, int lane )
		{
			int defendingTeam = 1 - sgame.GetTeamIndex( attackingPlayerIndex );
			return sgame.GetDefaultPlayerIndexFromTeamAndLaneIndex( defendingTeam, lane );
		}

		public SCreature GetCreatureFromLane( int lane ) => lanes.GetCreature( lane );

		public SLaneEnchantment GetEnchantmentFromLane( int lane ) => lanes.GetEnchantment( lane );

		public SLaneEntity GetLaneEntity( int lane ) => lanes.GetLaneEntity( lane );

		public bool CanControl( SGame sgame, int playerIndex, int lane ) => lanes.CanControl( sgame, playerIndex, lane );

		public void AddCreatureToLane( SCreature creature, int lane )
		{
			lanes.SetCreature( lane, creature );
			creature.TeamIndex = teamIndex;
		}

		public void RemoveCreatureFromLane( SCreature creature )
		{
			lanes.RemoveCreature( creature );
		}

		public void AddEnchantmentToLane( SLaneEnchantment enchantment, int lane )
		{
			lanes.SetEnchantment( lane, enchantment );
			enchantment.TeamIndex = teamIndex;
		}

		public void RemoveEnchantmentFromLane( SLaneEnchantment enchantment )
		{
			lanes.RemoveEnchantment( enchantment );
		}

		/// <summary>The team of the cloned game (its lanes come with the cloned players).</summary>
		public STeam Clone( SGame clone )
		{
			return new STeam( clone, teamIndex );
		}

		public bool OnAfterJsonDeserialize( SGame sgame, int teamIndex )
		{
			return XDebug.Verify( this.teamIndex == teamIndex && this.sgame == sgame );
		}

		public uint Checksum( uint crc, ChecksumFlags checksumFlags )
		{
			crc = CRC32.Add( teamIndex, crc );
			return lanes.IsValid ? lanes.Checksum( crc, checksumFlags ) : crc;
		}

		public uint Print( StringBuilder strb, uint crc, ChecksumFlags checksumFlags )
		{
			strb.AppendFormat( "teamIndex: {0} [{1:x}]\n", teamIndex, crc = CRC32.Add( teamIndex, crc ) );
			return lanes.IsValid ? lanes.Print( strb, crc, checksumFlags ) : crc;
		}

		public override string ToString()
		{
			return string.Format( "STeam({0})", teamIndex );
		}
	}
}

namespace BrisaTec.Ccg
{
	/// <summary>
	/// SGame's look-up of its entities by IID (the SGame part that its other files call).
	/// </summary>
	public partial class SGame
	{
		/// <summary>The entity of that IID, or null when the game has none. The lanes and the player modifier slots have
		/// static IIDs (CreateStaticIID) and are found through their team and player.</summary>
		public ISEntity GetEntity( IID iid )
		{
			SEntity entity;
			if ( entityLookup.TryGetValue( iid, out entity ) )
			{
				return entity.ISEntity;
			}
			uint value = iid.value;
			if ( value >= staticIID_lanesBegin && value < staticIID_lanesBegin + teams.Length * staticIID_lanesSpace )
			{
				int team = (int)( ( value - staticIID_lanesBegin ) / staticIID_lanesSpace ), lane = (int)( ( value - staticIID_lanesBegin ) % staticIID_lanesSpace );
				return teams[team] != null && lane < LanesPerSide ? teams[team].GetLaneEntity( lane ) : null;
			}
			if ( value >= staticIID_playerModifierBegin && value < staticIID_playerModifierBegin + players.Count * staticIID_playerModifierSpace )
			{
				SPlayer player = players[(int)( ( value - staticIID_playerModifierBegin ) / staticIID_playerModifierSpace )];
				int slot = (int)( ( value - staticIID_playerModifierBegin ) % staticIID_playerModifierSpace );
				return slot < player.PlayerModifiersMax ? player.GetPlayerModifierSlot( slot ) : null;
			}
			return null;
		}
	}
}

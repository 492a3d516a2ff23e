using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg
{
    public static class RankingVersioner
    {
    	/// <summary>
    	/// Most recent change listed first.
    	/// 
    	/// 2024-08-14: RETROACTIVE VERSION UPDATE due to not properlying setting up Ranking.versioning.cs when version change was first implemented
    	/// </summary>
    	public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data)
    	{
    		// Best practice is to change dataVersion (and call base class implementation if available)
    		// to indicate the version it has been converted to reflect any deeper conversions.
    		if (data != null)
    		{
    			// Walks backwards so RemoveAt does not shift entries that have not been visited
    			// yet. An entry without a non-negative Season aborts the whole conversion.
    			int converTo = 12; // 2024-08-14			RETROACTIVE VERSION UPDATE

    			if (dataVersion < converTo && targetVersion >= converTo)
    			{
    				if (data.TryGetSubobject("Data", out List<object> dataObjects))
    				{
    					for (int i = dataObjects.Count - 1; i >= 0; i--)
    					{
    						var representation = dataObjects[i] as Dictionary<string, object>;

    						if (!XDebug.Verify(representation != null)) return false;

    						if (!XDebug.Verify(representation.TryGetSubobject("Season", out int season))) return false;

    						if (!XDebug.Verify(season >= 0)) return false;

    						var dbid = representation.GetDbId("League");

    						if (dbid == DBID.Invalid)
    						{
    							// There is a bug where state gets saved out with some garbage leagues.
    							// We don't want to carry the bad ones through so remove them.
    							dataObjects.RemoveAt(i);
    						}
    						else if (season != SeasonInfo.GetSeasonFromLeagueDbid(dbid))
    						{
    							// There is a bug for where if user crosses over a season boundary they 
    							// may get the wrong league, so remove that League section; we will regenerate it.
    							// Specificaly at the start of season 2 it was possible to get into the 
    							// League of Holders tier from season 1, which should not ever happen.
    							dataObjects.RemoveAt(i);
    						}
    						else
    						{
    							var tier = SeasonInfo.GetTierFromLeagueDbid(dbid);

    							// Kept entries have a tier strictly between None and
    							// League_of_Holders and a league index of at most 2.
    							if (tier <= RankTier.None || tier >= RankTier.League_of_Holders)
    							{
    								// Filter out entries with a tier that is useless in League tracking.
    								dataObjects.RemoveAt(i);
    							}
    							else if (SeasonInfo.GetIndexFromLeagueDbid(dbid) > 2)
    							{
    								// Filter out entries with an index not supported by the game.
    								dataObjects.RemoveAt(i);
    							}
    						}
    					}
    				}

    				// Updating dataVersion lets the version-19 step below run on the same call, so
    				// data older than 12 goes through both steps in order.
    				dataVersion = converTo;
    			}

    			converTo = 19;  // 2024-03-29			
    							// Added to Versioning system and marked a few Ranking file fields obsolete
    							// We are not really changing versions, just using it to stay in sync
    			if (dataVersion < converTo && targetVersion >= converTo)
    			{
    				// Version 19 drops the top-level Tier, Rank and Points fields.
    				data.TryDeleteKey("Tier");
    				data.TryDeleteKey("Rank");
    				data.TryDeleteKey("Points");
    				dataVersion = converTo;
    			}
    		}
    		return true;
    	}
    }
}

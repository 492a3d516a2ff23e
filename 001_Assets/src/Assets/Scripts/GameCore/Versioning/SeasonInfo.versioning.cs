using UnityEngine;
using System.Collections.Generic;
using BrisaTec.Util;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg
{
    public static class SeasonInfoVersioner
    {
        /// <summary>
        /// Most recent change listed first.  
        /// 
        /// 2024-08-14: RETROACTIVE VERSION UPDATE due to not correctly setting up SeasonInfo.versioning.cs when version change was first implemented
        /// </summary>
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data)
    	{
    		// Best practice is to change dataVersion (and call base class implementation if available)
    		// to indicate the version it has been converted to reflect any deeper conversions.
    		if (data != null)
    		{
    			int converTo = 12; // 2024-08-14			RETROACTIVE VERSION UPDATE

    			if (dataVersion < converTo && targetVersion >= converTo)
    			{
    				// Kept before dataVersion changes, so every tier is converted from the version
    				// the data was saved at.
    				int sourceVersion = dataVersion;
    				if (!XDebug.Verify(data.TryGetSubobject("Index", out int seasonIndex)))
    				{
    					return false;
    				}
    				if (!XDebug.Verify(data.TryGetSubobject("Tiers", out Dictionary<string, object> tiers)))
    				{
    					return false;
    				}
    				foreach (var tierKVP in tiers)
    				{
    					if (!XDebug.Verify(EnumUtil.TryParse(tierKVP.Key, out RankTier rankTier)))
    					{
    						return false;
    					}
    					// One bad tier aborts the whole conversion with false.
    					if (!XDebug.Verify(convertTierInfo(sourceVersion, targetVersion, seasonIndex, rankTier, tierKVP.Value as Dictionary<string, object>))) 
    					{
    						return false;
    					}
    				}
    				dataVersion = converTo;
    			}
    		}
    		return true;
    	}

    	private static bool convertTierInfo(int dataVersion, int targetVersion, int season, RankTier tier, Dictionary<string, object> data)
    	{
    		if (data != null)
    		{
    			int converTo = 12;		 // 2024-08-14		RETROACTIVE VERSION UPDATE

    			if (dataVersion < converTo && targetVersion >= converTo)
    			{
    				if (!XDebug.Verify(data.TryGetSubobject("Leagues", out Dictionary<string, object> leagues)))
    				{
    					return false;
    				}

    				// Keys are collected first and deleted after the loop, because removing from a
    				// Dictionary while enumerating it throws.
    				var invalidLeagues = new List<string>();

    				foreach (var leagueKVP in leagues)
    				{
    					var leage = leagueKVP.Value as Dictionary<string, object>;
    					if (!XDebug.Verify(leage != null))
    					{
    						return false;
    					}

    					if (!XDebug.Verify(leage.TryGetSubobject("Index", out int idx)))
    					{
    						return false;
    					}

    					var dbid = leage.GetDbId("Dbid");
    					// A league survives only if its Dbid matches this season, tier and index.
    					if (!SeasonInfo.IsValidLeagueDbid(dbid, season, tier, idx))
    					{
    						invalidLeagues.Add(leagueKVP.Key);
    					}
    				}

    				foreach (var invalidKey in invalidLeagues)
    				{
    					leagues.TryDeleteKey(invalidKey);
    				}

    				dataVersion = converTo;
    			}
    		}
    		return true;
    	}
    }
}

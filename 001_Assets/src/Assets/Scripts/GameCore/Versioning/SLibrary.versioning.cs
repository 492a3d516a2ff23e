using UnityEngine;
using System.Collections.Generic;
using BrisaTec.Util;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg
{
    public static class SLibraryVersioner
    {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data)
    	{
    		// Best practice is to change dataVersion (and call base class implementation if available)
    		// to indicate the version it has been converted to reflect any deeper conversions.
    		if (data != null)
    		{
    			int converTo = 7;

    			// Version 7 moves the top-level "cards" list into a new "library" object.
    			// Conversion fails if "cards" cannot be removed or "library" cannot be added.
    			if (dataVersion < converTo && targetVersion >= converTo)
    			{
                    List<object> cards;
    				if (!XDebug.Verify(data.Remove<List<object>>("cards", out cards)))
    				{
    					return false;
    				}

    				var library = new Dictionary<string, object>();
    				library.Add("cards", cards);

    				if (!XDebug.Verify(data.TryAdd("library", library)))
                    {
    					return false;
    				}

    				dataVersion = converTo;
    			}
    		}
    		return true;
    	}
    }
}

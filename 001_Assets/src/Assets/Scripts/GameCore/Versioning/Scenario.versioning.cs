using BrisaTec.Util.Versioner;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
    public static class ScenarioScriptVersioner
    {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data)
        {
            if (data == null) { return true; } // ignore null values, do not report an error.

            //v19: .Rewards property is deprecated, and changed to RewardBundle script. 
            // In actual scenario script data, it is mostly empty(1 exception), therefore just delete the key is reasonable approach
            if (dataVersion < 19 && targetVersion >= 19)
            {
                // Every scenario below v19 upgraded to v19 or later loses Rewards whatever it
                // held; nothing else in the data is touched.
                data.TryDeleteKey("Rewards");
                dataVersion = 19;
            }

            return true;
        }
    }
}

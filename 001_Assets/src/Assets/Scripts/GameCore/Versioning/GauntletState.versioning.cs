/*
 * Upgrades a gauntlet state dictionary through steps 13, 15, 16, 19 and 26. It hands the draft
 * state to DraftVersioner, each "Stages" entry to GauntletStageVersioner, and the collection and
 * deck to the card list and deck converters. Each step caps the target at its own version and then
 * advances dataVersion.
 */
using BrisaTec.Util.Versioner;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
    public static class GauntletStateVersioner
    {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data)
        {
            if (data == null) { return true; } // ignore null values, do not report an error.

            if (dataVersion < 13 && targetVersion >= 13)
            {
                // Data older than v13 is discarded entirely, so every later step runs on an empty
                // dictionary.
                data.Clear();
                dataVersion = 13;
            }

            if (dataVersion < 15 && targetVersion >= 15)
            {
                VersionerUtil.ConvertSubobjectOptional(dataVersion, 15, data, "DraftState", DraftVersioner.Convert);
                dataVersion = 15;
            }

            if (dataVersion < 16 && targetVersion >= 16)
            {
                VersionerUtil.ConvertSubobjectListOptional(dataVersion, 16, data, "Stages", GauntletStageVersioner.Convert, false);
                dataVersion = 16;
            }

            if (dataVersion < 19 && targetVersion >= 19)
            {
                int _preVersion = dataVersion; //closure won't be able to capture ref value 'dataVersion'
                // The collection and deck conversions must succeed; either one failing returns
                // false before the stages are touched.
                bool isVerified = VersionerUtil.ConvertSubobjectOptional(_preVersion, 19, data, "Collection", CardListVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }
                isVerified = VersionerUtil.ConvertSubobjectOptional(_preVersion, 19, data, "Deck", DeckVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }

                VersionerUtil.ConvertSubobjectListOptional(_preVersion, 19, data, "Stages", GauntletStageVersioner.Convert, false);

                dataVersion = 19;
            }

            if (dataVersion < 26 && targetVersion >= 26)
            {
                // Unlike step 19, a failure in any stage aborts the conversion at this step.
                bool isVerified = VersionerUtil.ConvertSubobjectListOptional(dataVersion, 26, data, "Stages", GauntletStageVersioner.Convert, onError: true);
                if (!XDebug.Verify(isVerified)) { return false; }

                dataVersion = 26;
            }
            return true;
        }
    }
}

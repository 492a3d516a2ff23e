using BrisaTec.Util.Versioner;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
    public static class PlayerSaveDataVersioner
    {
        /// <summary>
        /// Steps run in ascending order, each gated on both versions, so one call can take a v1
        /// save to v33. Any checked failure returns false and leaves data partly upgraded.
        /// </summary>
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data)
        {
            if (data == null) { return true; } // ignore null values, do not report an error.

            //v2: changed DeckList class to ListDeck class
            if (dataVersion < 2 && targetVersion >= 2)
            {
                int _preVersion = dataVersion; //closure won't be able to capture ref value 'dataVersion'
                // Each of v2, v3 and v4 reconverts collection and decks to that step's version.
                // Both results are checked, so either failure aborts.
                bool isVerified = VersionerUtil.ConvertSubobject(_preVersion, 2, data, "collection", CardListVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }
                isVerified = VersionerUtil.ConvertSubobjectList(_preVersion, 2, data, "decks", DeckVersioner.Convert, isOptional: false);
                if (!XDebug.Verify(isVerified)) { return false; }
                dataVersion = 2;
            }
            //v3: changed internal structure of CardList class
            if (dataVersion < 3 && targetVersion >= 3)
            {
                int _preVersion = dataVersion; //closure won't be able to capture ref value 'dataVersion'
                bool isVerified = VersionerUtil.ConvertSubobject(_preVersion, 3, data, "collection", CardListVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }
                isVerified = VersionerUtil.ConvertSubobjectList(_preVersion, 3, data, "decks", DeckVersioner.Convert, isOptional: false);
                if (!XDebug.Verify(isVerified)) { return false; }

                //v3: changed internal structure of Deck class
                //v3: changed initial collection from {30UC,4UC,1UL,1CH,1CR} => {35UC,5UC,2UL,1CH,1CR}
                //v3: changed initial decks from {10UL:20UC, 10UC:20UC} => {17UL,2CH:11UC, 11UC,2CH:17UL}
                var cardLists = data.GetList<Dictionary<string, object>>("decks");
                if (cardLists == null) { return false; }

                dataVersion = 3;
            }

            //v4: replace wrong gauntlet card
            if (dataVersion < 4 && targetVersion >= 4)
            {
                int _preVersion = dataVersion; //closure won't be able to capture ref value 'dataVersion'
                bool isVerified = VersionerUtil.ConvertSubobject(_preVersion, 4, data, "collection", CardListVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }
                isVerified = VersionerUtil.ConvertSubobjectList(_preVersion, 4, data, "decks", DeckVersioner.Convert, isOptional: false);
                if (!XDebug.Verify(isVerified)) { return false; }
                dataVersion = 4;
            }

            //v6: tutorial completion to phase and unlock bitflag
            if (dataVersion < 6 && targetVersion >= 6)
            {
                data.TryDeleteKey("TutorFlags");                //v6
                data.TryDeleteKey("playerModifiers");           //v6
                dataVersion = 6;
            }

            //AST Simplified Matching Tiers
            //add Ranking class
            if (dataVersion < 12 && targetVersion >= 12)
            {
                // Ranking is optional, but if present it must convert to v12.
                bool isVerified = VersionerUtil.ConvertSubobjectOptional(dataVersion, 12, data, "Ranking", RankingVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }
                dataVersion = 12;
            }

            //v18: obsolete trickle gold feature
            if (dataVersion < 18 && targetVersion >= 18)
            {
                data.TryDeleteKey("TrickleGoldDay");
                data.TryDeleteKey("TrickleGoldEarnedToday");
                dataVersion = 18;
            }

            //v19: DeckIdCounter is taken out
            //v19: DeckList is taken out of PlayerSaveData, and put in Account Server under PlayerProfile
            if (dataVersion < 19 && targetVersion >= 19)
            {
                // Unlike v2 to v4, this decks conversion's result is not checked, and the decks
                // key itself stays in the data.
                VersionerUtil.ConvertSubobjectList(dataVersion, 19, data, "decks", DeckVersioner.Convert, isOptional: false);
                data.TryDeleteKey("DeckIdCounter");   //v18
                dataVersion = 19;
            }


            if (dataVersion < 26 && targetVersion >= 26)
            {
                int _preVersion = dataVersion; //closure won't be able to capture ref value 'dataVersion'
                // Each nested state is converted from the version before this step to 26. Absent
                // ones are allowed; any failed one aborts.
                bool isVerified = VersionerUtil.ConvertSubobjectOptional(_preVersion, 26, data, "GauntletState", GauntletStateVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }
                isVerified = VersionerUtil.ConvertSubobjectOptional(_preVersion, 26, data, "ArenaState", ArenaStateVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }
                isVerified = VersionerUtil.ConvertSubobjectOptional(_preVersion, 26, data, "SavedGameState", SGameVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }
                dataVersion = 26;
            }

            if (dataVersion < 27 && targetVersion >= 27)
            {
                data.TryDeleteKey("Ka");
                dataVersion = 27;
            }
            //v28: convert DailyMissionCollection
            if (dataVersion < 28 && targetVersion >= 28)
            {
                // DailyMissionCollection is converted twice. A v27 save targeting v33 goes 27 to
                // 28 here, then 28 to 33 below.
                var isVerified = VersionerUtil.ConvertSubobjectOptional(dataVersion, 28, data, "DailyMissionCollection", DailyMissionCollectionVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }
                dataVersion = 28;
            }
            //PlayerProfile.DailyWins continuation from v27
            if (dataVersion < 30 && targetVersion >= 30)
            {
                data.TryDeleteKey("DailyWinsDay");
                dataVersion = 30;
            }

            //v33: DailyMissions changed
            if (dataVersion < 33 && targetVersion >= 33)
            {
                var isVerified = VersionerUtil.ConvertSubobjectOptional(dataVersion, 33, data, "DailyMissionCollection", DailyMissionCollectionVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }
                dataVersion = 33;
            }
            return true;
        }
    }
}

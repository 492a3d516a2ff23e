/*
 * Registers one Convert function per serialized type with XVersion, and does it only once per
 * process.
 */
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class GameVersioning
    {
        private static object cs_initialized = new object();
        /// <summary>
        /// Volatile, so that a thread reading this flag outside the lock sees the true value only
        /// after the registrations before it are done.
        /// </summary>
        private static volatile bool initialized = false;

        public static void Init()
        {
            if (!initialized)
            { //double-checked locking pattern
                // Two threads can both pass the first check; the lock together with the second
                // check lets only one of them register.
                lock (cs_initialized)
                {
                    if (!initialized)
                    { //double-checked locking pattern
                        XVersion.RegisterVersioning<PlayerSaveData>(PlayerSaveDataVersioner.Convert);
                        XVersion.RegisterVersioning<Deck>(DeckVersioner.Convert);
                        XVersion.RegisterVersioning<DeckList>(DeckListVersioner.Convert);
                        XVersion.RegisterVersioning<CardList>(CardListVersioner.Convert);
                        XVersion.RegisterVersioning<CardList.CardInfo>(CardInfoVersioner.Convert);
                        XVersion.RegisterVersioning<SLibrary>(SLibraryVersioner.Convert);
                        XVersion.RegisterVersioning<SGame>(SGameVersioner.Convert);
                        XVersion.RegisterVersioning<GameRecord>(GameRecordVersioner.Convert);
                        XVersion.RegisterVersioning<GauntletState>(GauntletStateVersioner.Convert);
                        XVersion.RegisterVersioning<ArenaState>(ArenaStateVersioner.Convert);
                        XVersion.RegisterVersioning<GameSetup>(GameSetupVersioner.Convert);
                        XVersion.RegisterVersioning<DbDeckList>(DbDeckListVersioner.Convert);
                        XVersion.RegisterVersioning<DbDeck>(DbDeckVersioner.Convert);
                        // Set last, so other threads skip the lock only once every registration
                        // above has completed.
                        initialized = true;
                    }
                }
            }
        }
    }
}

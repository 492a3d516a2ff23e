/*
 * Loads the loading tips from the JSON resource with versioning, registers the result as the
 * pending singleton instance, then post-processes each tip. It then computes a CRC32 over the
 * database and backs it up under the same name.
 */
using BrisaTec.Util;
using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
    public class LoadingTipsDatabase : MTSingleton<LoadingTipsDatabase>, ISingleton
    {
        [OmitFromChecksum]
        private const String filename = "LoadingTipsDb";   // json and repository name

        public List<LoadingTipData>      Tips = new List<LoadingTipData>();
        /// <summary>
        /// Kept out of the CRC, since it stores the CRC of this object.
        /// </summary>
        [OmitFromChecksum]
        public uint                      checksum;

        public ISingleton Init()
        {
            return LoadFromResource();
        }

        static public LoadingTipsDatabase LoadFromResource()
        {
            LoadingTipsDatabase db = Json.FromJsonResouceFile<LoadingTipsDatabase>(filename, true, Json.OptionFlags.PerformVersioning);
            setPendingInstance( db);
            db.PostProcess();
            return db;
        }

        private void PostProcess()
        {
            foreach (LoadingTipData tip in Tips)
                tip.PostProcess();

            // Runs after every tip's PostProcess, so the checksum reflects the processed tips.
            checksum = CRC32.AddObject(this);

            XDebug.Log("LoadingTipsDb count: {0}   crc: {1:x}", Tips.Count, checksum);
            GameDatabase.Backup(this, filename, checksum);
        }
    }
}

/*
 * A season table is loaded from a JSON resource and checked row by row in PostSerialize. That pass
 * fills a lookup by DBID, treats an unset end date as open-ended, primes the cached current
 * season, computes a CRC32 checksum and writes a backup. GetCurrent finds the season covering the
 * present UTC time by scanning forward from the cached index, which it only ever moves forward.
 */
namespace BrisaTec.Ccg {
  using BrisaTec.Util;
  using System;
  using System.Collections.Generic;
  using UnityEngine;

  [Serializable]
  public class SeasonData {
    public int Index;
    public DBID Dbid;
    public string Name;
    public DateTime Start;
    public DateTime End;

    public Rewards[] Rewards = new Rewards[4];
  }

  [Serializable]
  public class SeasonDatabase {
    public List<SeasonData> data = new List<SeasonData>();
    /// <summary>
    /// Filled by PostSerialize; Dictionary.Add throws on a duplicate Dbid.
    /// </summary>
    [NonSerialized, OmitFromChecksum] public Dictionary<DBID, SeasonData> bydbid = new Dictionary<DBID, SeasonData>();
    /// <summary>
    /// Index where GetCurrent starts scanning; data.Count means every season has ended.
    /// </summary>
    [NonSerialized, OmitFromChecksum] private volatile int current;

    [NonSerialized, OmitFromChecksum] private const string filename = "SeasonsDb";
    [NonSerialized, OmitFromChecksum] public uint checksum;

    private void PostSerialize() {
      for(var i=0; i<data.Count; i++) {
        XDebug.VerifyWarn(data[i].Index == i, "SeasonDb index mismatch in row:{0}", i+2);
        XDebug.VerifyWarn(data[i].Dbid != DBID.Invalid, "SeasonDb invalid dbid in row:{0}, row");
        XDebug.VerifyWarn(data[i].Start >= new DateTime(2018, 1, 1), "SeasonDb invalid start date in row:{0}", i+2);
        // An unset end date becomes the maximum, making that season open-ended.
        if(data[i].End == DateTime.MinValue) {
          data[i].End = DateTime.MaxValue;
        }
        XDebug.VerifyWarn(data[i].End > data[i].Start, "SeasonDb end date must be later than start in row:{0}", i+2);
        XDebug.VerifyWarn(i == 0 || data[i].Start >= data[i-1].End, "SeasonDb start date must be >= previous season's end date in row:{0}", i+2);

        bydbid.Add(data[i].Dbid, data[i]);
      }

      // Called for its side effect of priming current.
      GetCurrent();

      checksum = CRC32.AddObject(this);
      XDebug.Log("SeasonsDb count: {0}   crc: {1:x}", data.Count, checksum);

      WorldDatabase.Backup(filename, this, checksum);
    }

    public static SeasonDatabase LoadFromResource(WorldDatabase wdb) {
      var db = Json.FromJsonResouceFile<SeasonDatabase>(filename, true, Json.OptionFlags.PerformVersioning);
      db.PostSerialize();
      return db;
    }

    public SeasonData Get(int index) {
      if(!XDebug.Verify(index >= 0 && index < data.Count, "Invalid season index: {0}", index)) {
        return null;
      }
      return data[index];
    }

    public SeasonData GetCurrent() {
      var now = DateTime.UtcNow;
      // Rows are expected in time order without overlap, so scanning from the cached index finds
      // the active season or the next upcoming one; earlier rows are never revisited.
      for(var i=current<0 ? 0 : current; i<data.Count; i++) {
        if(now >= data[i].Start && now < data[i].End) {
          if(current != i) {
            current = i;
          }
          return data[i];
        }
        // In a gap before the next season it returns null but remembers that row.
        if(now < data[i].Start) {
          current = i;
          return null;
        }
      }

      // Past the last season, later calls skip the loop entirely.
      if(current != data.Count) {
        current = data.Count;
      }
      return null;
    }

    public SeasonData GetByDbid(DBID dbid) {
      SeasonData season;
      if(!bydbid.TryGetValue(dbid, out season)) {
        return null;
      }
      return season;
    }

    public static char GetTierCode(RankTier tier) {
      switch(tier) {
        case RankTier.Bronze:  return 'B'; 
        case RankTier.Silver:  return 'S'; 
        case RankTier.Gold:    return 'G'; 
        case RankTier.Mythril: return 'M';
      }
      // Any tier not listed maps to a space.
      return ' ';
    }

  }
}

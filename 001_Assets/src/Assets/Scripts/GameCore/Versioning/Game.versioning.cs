/*
 * Upgrades a saved game, held as nested string-keyed dictionaries, from its stored schema version
 * to a target version in numbered steps (7, 8, 16, 19, 26, 29, 35). A step runs only when
 * dataVersion is below it and targetVersion reaches it. Convert walks the top level and hands each
 * entry of "players" to a Context, whose methods descend through lanes, creatures, enchantments,
 * cards, relics, modifiers and abilities, each repeating the same step pattern on its own
 * subobject. At step 19 one Context serves two passes: GatherPlayerIds records every player's
 * "iid", then ConvertPlayer rewrites ability "source" values through that map. From step 26 on, a
 * false result from a nested converter propagates up and ends Convert with false.
 */
using System.Collections.Generic;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg {
   public static class SGameVersioner {
      /// <summary>
      /// Holds the player id map written by GatherPlayerIds and read by convertSCardAbility.
      /// Convert makes a new Context for every step, so the map carries data only within the
      /// step-19 block.
      /// </summary>
      private class Context {
         /// <summary>
         /// Only acts when data below 19 is moving to 19 or later. It maps the player's "iid" to
         /// the string of 55 plus its "index"; for example, index 2 gives "57". The index must be
         /// present and under 4, and the iid must be present and not seen before in this Context;
         /// otherwise it returns false. Any other version pair records nothing and returns true.
         /// </summary>
         public bool GatherPlayerIds(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (19 <= targetVersion && dataVersion < 19) {
               int index;
               if(!XDebug.Verify(data.TryGetSubobject("index", out index) && index < 4)) return false;

               string uid;
               if(!XDebug.Verify(data.TryGetSubobject("iid", out uid))) return false;

               // Instance Ids should be unique
               if(!XDebug.Verify(!playerIdConversion.ContainsKey(uid))) return false;

               playerIdConversion.Add(uid, (55 + index).ToString());
            }

            return true;
         }

         /// <summary>
         /// Runs each step above dataVersion and at most targetVersion, then raises dataVersion to
         /// that step so later steps see the upgraded state. Convert passes its current step as
         /// targetVersion, and its steps include all of these. Each call from Convert therefore
         /// runs one block; for example, dataVersion 16 with targetVersion 19 runs only the 19
         /// block.
         /// </summary>
         public bool ConvertPlayer(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (7 <= targetVersion && dataVersion < 7) {
               VersionerUtil.ConvertSubobject(dataVersion, 7, data, "library", SLibraryVersioner.Convert);

               dataVersion = 7;
            }

            if (16 <= targetVersion && dataVersion < 16) {
               VersionerUtil.ConvertSubobject(dataVersion, 16, data, "lanes", convertLanes);

               dataVersion = 16;
            }

            if (19 <= targetVersion && dataVersion < 19) {
               // Captured so every sub-conversion in this block starts from the player's version
               // before the step, unaffected by dataVersion being raised at its end.
               var oldDataVersion = dataVersion;


               VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 19, data, "abilities", convertSAbilities);

               // hand and PlayerModifiers get targetVersion rather than 19; when called from
               // Convert the two are equal.
               VersionerUtil.ConvertSubobjectListOptional(oldDataVersion, targetVersion, data, "hand", convertSCard);
               VersionerUtil.ConvertSubobject(oldDataVersion, 19, data, "lanes", convertLanes);
               VersionerUtil.ConvertSubobjectListOptional(oldDataVersion, targetVersion, data, "PlayerModifiers", convertPlayerModifier, retainOnce: true);

               VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 19, data, "path", convertRelic);
               VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 19, data, "power", convertRelic);
               dataVersion = 19;
            }

            if (26 <= targetVersion && dataVersion < 26) {
               var oldDataVersion = dataVersion;

               // From this step on each call is checked, and any failure ends the player
               // conversion with false.
               if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 26, data, "abilities", convertSAbilities))) return false; ;
               if (!XDebug.Verify(VersionerUtil.ConvertSubobjectListOptional(oldDataVersion, targetVersion, data, "hand", convertSCard))) return false; ;
               if (!XDebug.Verify(VersionerUtil.ConvertSubobject(oldDataVersion, 26, data, "lanes", convertLanes))) return false; ;
               if (!XDebug.Verify(VersionerUtil.ConvertSubobjectListOptional(oldDataVersion, targetVersion, data, "PlayerModifiers", convertPlayerModifier, retainOnce: true))) return false; ;
               if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 26, data, "path", convertRelic))) return false; ;
               if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 26, data, "power", convertRelic))) return false; ;
               dataVersion = 26;
            }

            if (35 <= targetVersion && dataVersion < 35) {
               if (!XDebug.Verify(VersionerUtil.ConvertSubobject(dataVersion, 35, data, "lanes", convertLanes))) return false; ;
               dataVersion = 35;
            }

            return true;
         }

         /// <summary>
         /// Receives the player's "lanes" object and converts the list stored under its own "lanes"
         /// key, so the data nests as player.lanes.lanes. Each step passes the current dataVersion
         /// and the caller's targetVersion to convertSLane for every lane. A null object returns
         /// true unchanged.
         /// </summary>
         private bool convertLanes(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
               if (16 <= targetVersion && dataVersion < 16) {
                  VersionerUtil.ConvertSubobjectList(dataVersion, targetVersion, data, "lanes", convertSLane);
                  dataVersion = 16;
               }

               if (19 <= targetVersion && dataVersion < 19) {
                  VersionerUtil.ConvertSubobjectList(dataVersion, targetVersion, data, "lanes", convertSLane);
                  dataVersion = 19;
               }

               if (26 <= targetVersion && dataVersion < 26) {
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectList(dataVersion, targetVersion, data, "lanes", convertSLane))) return false;
                  dataVersion = 26;
               }

               if (35 <= targetVersion && dataVersion < 35) {
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectList(dataVersion, targetVersion, data, "lanes", convertSLane))) return false;
                  dataVersion = 35;
               }
            }

            return true;
         }

         /// <summary>
         /// A lane may carry a "creature" and an "enchantment"; steps 16 to 26 convert both, while
         /// step 35 converts only the creature.
         /// </summary>
         private bool convertSLane(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
               if (16 <= targetVersion && dataVersion < 16) {
                  var oldDataVersion = dataVersion;
                  VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 16, data, "creature", convertCreature);
                  VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 16, data, "enchantment", convertLaneEnchantment);
                  dataVersion = 16;
               }

               if (19 <= targetVersion && dataVersion < 19) {
                  var oldDataVersion = dataVersion;
                  VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 19, data, "creature", convertCreature);
                  VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 19, data, "enchantment", convertLaneEnchantment);
                  dataVersion = 19;
               }

               if (26 <= targetVersion && dataVersion < 26) {
                  var oldDataVersion = dataVersion;
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 26, data, "creature", convertCreature))) return false;
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 26, data, "enchantment", convertLaneEnchantment))) return false;
                  dataVersion = 26;
               }

               if (35 <= targetVersion && dataVersion < 35) {
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(dataVersion, 35, data, "creature", convertCreature))) return false;
                  dataVersion = 35;
               }
            }

            return true;
         }

         /// <summary>
         /// Converts the card's optional "abilities" object at steps 19 and 26. At step 26 it also
         /// sets "revealedStealth" to the fixed string shown.
         /// </summary>
         private bool convertSCard(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
               if (19 <= targetVersion && dataVersion < 19) {
                  VersionerUtil.ConvertSubobjectOptional(dataVersion, 19, data, "abilities", convertSAbilities);
                  dataVersion = 19;
               }

               if (26 <= targetVersion && dataVersion < 26) {
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(dataVersion, 26, data, "abilities", convertSAbilities))) return false;
                  // Assigned through the indexer, so an existing entry is replaced rather than
                  // raising an error.
                  data["revealedStealth"] = "0xffffffff";
                  dataVersion = 26;
               }

            }

            return true;
         }

         /// <summary>
         /// Step 16 changes no data and only advances the version. Steps 19 and 26 convert the
         /// creature's "scard", and step 35 rewrites its action bits.
         /// </summary>
         private bool convertCreature(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
               if (16 <= targetVersion && dataVersion < 16) {
                  dataVersion = 16;
               }

               if (19 <= targetVersion && dataVersion < 19) {
                  VersionerUtil.ConvertSubobjectOptional(dataVersion, 19, data, "scard", convertSCard);

                  dataVersion = 19;
               }

               if (19 <= targetVersion && dataVersion < 19) {
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(dataVersion, 19, data, "scard", convertSCard))) return false; ;
                  dataVersion = 19;
               }

               if (26 <= targetVersion && dataVersion < 26) {
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(dataVersion, 26, data, "scard", convertSCard))) return false; ;
                  dataVersion = 26;
               }

               // Replaces the "actions" bit set with separate entries. For example, actions = 37
               // (bits 1, 4 and 32) with no "flags" yields StandardActions = 1, MoveActions = 1
               // and flags = 512, and "actions" is removed. A creature without "actions" is left
               // as it is.
               if (35 <= targetVersion && dataVersion < 35) {
                  object raw;
                  if (data.TryGetValue("actions", out raw)) {
                     // "actions" must be an int or the creature fails. A missing or non-int
                     // "flags" entry instead falls back to 0, and conversion continues.
                     if (!XDebug.Verify(raw is int)) return false;

                     int actions = (int)raw;
                     int flags = 0;
                     object rawFlags;
                     if (data.TryGetValue("flags", out rawFlags)) {
                        if (XDebug.Verify(rawFlags is int)) {
                           flags = (int)rawFlags;
                        }
                     }

                     const int laneAbility = 1;
                     const int noAction = 4096;
                     const int noAttack = 512;
                     const int startingUnexhausted = 2048;
                     const int noCounterattack = 4096;

                     // StandardActions needs bit 1 set and bit 4096 clear. The new keys are only
                     // ever set to 1 here, never cleared or set to 0.
                     if ((actions & laneAbility) != 0 && (actions & noAction) == 0) { data["StandardActions"] = 1; }
                     if ((actions & 4) != 0) { data["MoveActions"] = 1; }
                     if ((actions & 32) != 0) { flags |= noAttack; }
                     if ((actions & 128) != 0) { flags |= noCounterattack; }
                     if ((actions & 512) != 0) { flags |= startingUnexhausted; }

                     // Written back even when no bit was added, so every converted creature that
                     // had "actions" ends up with an int "flags" entry.
                     data["flags"] = flags;
                     data.Remove("actions");
                  }
                  dataVersion = 35;
               }
            }
            return true;
         }

         /// <summary>
         /// Step 16 only advances the version. Steps 19 and 26 convert the enchantment's optional
         /// "scard" through convertSCard.
         /// </summary>
         public bool convertLaneEnchantment(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
               if (16 <= targetVersion && dataVersion < 16) {
                  dataVersion = 16;
               }

               if (19 <= targetVersion && dataVersion < 19) {
                  VersionerUtil.ConvertSubobjectOptional(dataVersion, 19, data, "scard", convertSCard);
                  dataVersion = 19;
               }

               if (26 <= targetVersion && dataVersion < 26) {
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(dataVersion, 26, data, "scard", convertSCard))) return false; ;
                  dataVersion = 26;
               }
            }
            return true;
         }

         /// <summary>
         /// Used for the player's "path" and "power" entries; converts their optional "scard" at
         /// steps 19 and 26.
         /// </summary>
         private bool convertRelic(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
               if (19 <= targetVersion && dataVersion < 19) {
                  VersionerUtil.ConvertSubobjectOptional(dataVersion, 19, data, "scard", convertSCard);
                  dataVersion = 19;
               }

               if (26 <= targetVersion && dataVersion < 26) {
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(dataVersion, 26, data, "scard", convertSCard))) return false; ;
                  dataVersion = 26;
               }
            }

            return true;
         }

         /// <summary>
         /// Converts a modifier's "scard". At step 26 it also follows an optional "subEntity",
         /// which must name its type under "$type". Only the SPlayerModifier type is accepted; it
         /// is converted by a recursive call with the pre-step version, so nested modifiers are
         /// upgraded to any depth. Any other type fails the modifier.
         /// </summary>
         private bool convertPlayerModifier(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
               if (19 <= targetVersion && dataVersion < 19) {
                  VersionerUtil.ConvertSubobjectOptional(dataVersion, 19, data, "scard", convertSCard);
                  dataVersion = 19;
               }

               if (26 <= targetVersion && dataVersion < 26) {
                  var oldDataVersion = dataVersion;
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(oldDataVersion, 26, data, "scard", convertSCard))) return false; ;

                  Dictionary<string, object> subdata;
                  if (data.TryGetSubobject("subEntity", out subdata)) {
                     string type;
                     if (!XDebug.Verify(subdata.TryGetSubobject("$type", out type))) return false;

                     switch (type) {
                        case "BrisaTec.Ccg.SPlayerModifier":
                           if (!XDebug.Verify(convertPlayerModifier(oldDataVersion, 26, subdata))) return false;
                           break;
                        default:
                           XDebug.Verify(false);
                           return false;
                     }
                  }

                  dataVersion = 26;
               }
            }

            return true;
         }

         /// <summary>
         /// Receives an "abilities" object and converts the inner object also keyed "abilities"
         /// (abilities.abilities) through convertSAbilitiesInternal.
         /// </summary>
         private bool convertSAbilities(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
               if (19 <= targetVersion && dataVersion < 19) {
                  VersionerUtil.ConvertSubobjectOptional(dataVersion, 19, data, "abilities", convertSAbilitiesInternal);
                  dataVersion = 19;
               }

               if (26 <= targetVersion && dataVersion < 26) {
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(dataVersion, 26, data, "abilities", convertSAbilitiesInternal))) return false; ;
                  dataVersion = 26;
               }
            }

            return true;
         }

         /// <summary>
         /// Converts each entry of the optional "abilitiesOverride" list with convertSCardAbility,
         /// passing the step itself as the target.
         /// </summary>
         private bool convertSAbilitiesInternal(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
               if (19 <= targetVersion && dataVersion < 19) {
                  VersionerUtil.ConvertSubobjectListOptional(dataVersion, 19, data, "abilitiesOverride", convertSCardAbility);
                  dataVersion = 19;
               }

               if (26 <= targetVersion && dataVersion < 26) {
                  if (!XDebug.Verify(VersionerUtil.ConvertSubobjectListOptional(dataVersion, 26, data, "abilitiesOverride", convertSCardAbility))) return false; ;
                  dataVersion = 26;
               }
            }

            return true;
         }

         /// <summary>
         /// At step 19 it replaces "source" with the id GatherPlayerIds stored for that iid. For
         /// example, a source equal to the iid of the player with index 1 becomes "56". Sources
         /// missing from the map are kept, which applies to every source when GatherPlayerIds has
         /// not filled this Context. Step 26 sets "revealedStealth" in the same way as
         /// convertSCard.
         /// </summary>
         private bool convertSCardAbility(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
               if (19 <= targetVersion && dataVersion < 19) {
                  string id;
                  string newId;
                  if (data.TryGetSubobject("source", out id) && playerIdConversion.TryGetValue(id, out newId)) {
                     XDebug.Log("Converting source in SCardAbility from [" + id + "] to [" + newId + "]");
                     data["source"] = newId;
                  }
                  dataVersion = 19;
               }

               if (26 <= targetVersion && dataVersion < 26) {
                  data["revealedStealth"] = "0xffffffff";
                  dataVersion = 26;
               }
            }

            return true;
         }

         /// <summary>
         /// Keyed by old player instance id, valued by the new player id string; only
         /// GatherPlayerIds adds to it.
         /// </summary>
         Dictionary<string, string> playerIdConversion = new Dictionary<string, string>();
      }

      /// <summary>
      /// Upgrades data in place, running steps in ascending order up to the last one not above
      /// targetVersion. It returns true for null data and when all checked steps pass. A failed
      /// check in step 8, or from step 26 on, returns false, with earlier steps already applied to
      /// data.
      /// </summary>
      public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data) {
         if (data != null) {
            int version;

            #region   Schema changes in shared history
            version = 7; // Version S6
            // Sub-converters receive version, not targetVersion, so every player reaches exactly
            // this step before the next top-level step runs.
            if (dataVersion < version && targetVersion >= version) {
               int oldDataVersion = dataVersion;
               var ctx = new Context();
               VersionerUtil.ConvertSubobjectList(oldDataVersion, version, data, "players", ctx.ConvertPlayer);

               dataVersion = version;
            }

            version = 8; // Version S6
            // Moves a single "PhaseState" object into a one-element "PhaseStates" list after
            // converting it with the game's "GamePhase". GamePhase must be a non-empty string.
            // Saves without PhaseState only advance the version.
            if (dataVersion < version && targetVersion >= version) {
               Dictionary<string, object> objPhaseState;
               if (data.TryGetSubobject("PhaseState", out objPhaseState)) {
                  data.Remove("PhaseState");

                  string gamePhase;
                  object gamePhaseObj;

                  if (!XDebug.Verify(data.TryGetValue("GamePhase", out gamePhaseObj))) return false;
                  gamePhase = gamePhaseObj as string;

                  if (!XDebug.Verify(!string.IsNullOrEmpty(gamePhase))) return false;

                  // The phase converter also needs the phase name, since it is given gamePhase
                  // alongside the object; if it fails, Convert returns false.
                  if (PhaseStateVersioner.Convert(dataVersion, version, objPhaseState, gamePhase)) {
                     List<Dictionary<string, object>> phaseStates = new List<Dictionary<string, object>>();
                     phaseStates.Add(objPhaseState);
                     XDebug.Verify(data.TryAdd("PhaseStates", phaseStates));
                  } else {
                     XDebug.Verify(false);
                     return false;
                  }
               }

               dataVersion = version;
            }

            version = 16; // Version S7
            if (dataVersion < version && targetVersion >= version) {
               int oldDataVersion = dataVersion;
               var ctx = new Context();
               VersionerUtil.ConvertSubobjectList(oldDataVersion, version, data, "players", ctx.ConvertPlayer);

               dataVersion = version;
            }

            version = 19; // Version S8
            // gameSetup is converted first and the optional scenarioScript last.
            if (dataVersion < version && targetVersion >= version) {
               int oldDataVersion = dataVersion;

               VersionerUtil.ConvertSubobject(oldDataVersion, version, data, "gameSetup", GameSetupVersioner.Convert);
               var ctx = new Context();
               // The same ctx serves both passes over players. GatherPlayerIds must finish for
               // every player before ConvertPlayer starts, because an ability source in one player
               // may hold another player's iid.
               VersionerUtil.ConvertSubobjectList(oldDataVersion, version, data, "players", ctx.GatherPlayerIds);
               VersionerUtil.ConvertSubobjectList(oldDataVersion, version, data, "players", ctx.ConvertPlayer);
               VersionerUtil.ConvertSubobjectOptional(oldDataVersion, version, data, "scenarioScript", ScenarioScriptVersioner.Convert);
               dataVersion = version;
            }
            #endregion

            #region   Schema changes in release/v13 branch
            version = 26; // v13 Internal Version 1
            // Same parts as step 19 but without the id-gathering pass. Each sub-conversion is
            // checked, and the first failure returns false.
            if(dataVersion < version && targetVersion >= version) {
               int oldDataVersion = dataVersion;
               var ctx = new Context();

               if (!XDebug.Verify(VersionerUtil.ConvertSubobject(oldDataVersion, version, data, "gameSetup", GameSetupVersioner.Convert))) return false; ;
               if (!XDebug.Verify(VersionerUtil.ConvertSubobjectList(oldDataVersion, version, data, "players", ctx.ConvertPlayer))) return false; ;
               if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(oldDataVersion, version, data, "scenarioScript", ScenarioScriptVersioner.Convert))) return false; ;

               dataVersion = version;
            }

            version = 29; // v13 Internal Version 2
            // Only gameSetup changes at this step; players are not visited.
            if (dataVersion < version && targetVersion >= version) {
               int oldDataVersion = dataVersion;
               var ctx = new Context();
               if (!XDebug.Verify(VersionerUtil.ConvertSubobject(oldDataVersion, version, data, "gameSetup", GameSetupVersioner.Convert))) return false; ;

               dataVersion = version;
            }

            version = 35; // v13 Internal Version 3
            // Only players are visited; within them this reaches the lanes' creatures and their
            // action bits.
            if (dataVersion < version && targetVersion >= version) {
               int oldDataVersion = dataVersion;
               var ctx = new Context();
               if (!XDebug.Verify(VersionerUtil.ConvertSubobjectList(oldDataVersion, version, data, "players", ctx.ConvertPlayer))) return false; ;
               dataVersion = version;
            }
            #endregion
         }

         return true;
      }
   }
}

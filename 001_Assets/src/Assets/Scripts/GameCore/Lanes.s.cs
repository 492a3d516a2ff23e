/*
 * Holds one player's row of lane slots, each pairing an optional creature with an optional lane
 * enchantment, plus a parallel list of lane entities used for control checks. Only the primary
 * player builds the lists, either in Init for a new game or in the two-stage JSON load. In both
 * paths laneEntities is rebuilt from the lane count, because it is not saved. The Set and Remove
 * methods keep each occupant's lane field in step with its slot. The phase, checksum and print
 * passes walk the lanes in index order, handling the creature before the enchantment.
 */
using System.Collections.Generic;
using System.Text;

namespace BrisaTec.Ccg {
    [System.Serializable]
    public struct SLanes {
        /// <summary>
        /// Persisted through SerializeToJson. It stays null when the player is not primary, which
        /// is what IsValid reports and what the null guards below check for.
        /// </summary>
        [System.NonSerialized]
        [SerializeToJson]
        List<SLane> lanes;

        /// <summary>
        /// Parallel to lanes, with one entity per index created with the primary team index. It is
        /// never saved, so both Init and the first deserialize stage build it again.
        /// </summary>
        [System.NonSerialized]
        List<SLaneEntity> laneEntities;

        public const int IndexInvalid = -1;

        public int Count { get { return lanes.Count; } }
        public SLane this[int ii] { get { return lanes[ii]; } }

        public bool IsValid { get { return (null != lanes); } }
        public bool IsValidIdx(int ii) { return (ii >= 0 && ii < lanes.Count); }

        public void Init(SPlayer player) {
            SGame sgame = player.SGame;

            if (!XDebug.Verify(null != sgame)) {
                return;
            }

            // Only the primary player allocates. For any other player, lanes stays null and
            // IsValid is false.
            if (!player.IsPrimaryPlayer) {
                return;
            }

            int primaryTeamIndex = sgame.GetTeamIndex(player.Index);

            int laneCount = sgame.LanesPerSide;
            lanes = new List<SLane>(laneCount);
            laneEntities = new List<SLaneEntity>(laneCount);
            // Lanes start empty. Entity ii carries index ii, so CanControl can map a slot back to
            // its owner and team.
            for (var ii = 0; ii < laneCount; ii++) {
                lanes.Add(new SLane(null, null));
                laneEntities.Add(new SLaneEntity(sgame, primaryTeamIndex, ii));
            }
        }

        public bool OnAfterJsonDeserialize1Self(SPlayer player) {
            SGame sgame = player.SGame;

            if (!XDebug.Verify(null != sgame)) {
                return false;
            }

            if (!player.IsPrimaryPlayer) {
                // A non-primary player succeeds without allocating anything, which matches Init.
                return true;
            }

            int primaryTeamIndex = sgame.GetTeamIndex(player.Index);

            // Saved data without a lanes list gets LanesPerSide empty slots, so the loop below
            // still creates the entities.
            if (null == lanes) {
                int laneCount = sgame.LanesPerSide;
                lanes = new List<SLane>(laneCount);
                for (var ii = 0; ii < laneCount; ii++) {
                    lanes.Add(new SLane(null, null));
                }
            }

            // Sized from the saved lane count, not LanesPerSide. The loop returns false at the
            // first lane that fails, leaving laneEntities filled only up to that lane.
            laneEntities = new List<SLaneEntity>(lanes.Count);
            for (var ii = 0; ii < lanes.Count; ii++) {
                bool isOk = lanes[ii].OnAfterJsonDeserialize1Self(sgame, player);
                if (!isOk) return false;
                laneEntities.Add(new SLaneEntity(sgame, primaryTeamIndex, ii));
            }
            return true;
        }

        /// <summary>
        /// Second load stage, run after 1Self has set up the lanes. It stops at the first lane that
        /// reports failure.
        /// </summary>
        public bool OnAfterJsonDeserialize2Post(SPlayer player) {
            SGame sgame = player.SGame;
            if (!player.IsPrimaryPlayer) {
                return true;
            }
            foreach (SLane lane in lanes) {
                bool isOk = lane.OnAfterJsonDeserialize2Post(sgame, player);
                if (!isOk) return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the lane's owner and team through its entity and leaves the decision to
        /// SGame.CanControl. An out-of-range index fails Verify and returns false.
        /// </summary>
        public bool CanControl(SGame sgame, int playerIndex, int laneIndex) {
            if (!XDebug.Verify(IsValidIdx(laneIndex))) {
                return false;
            }
            SLaneEntity entity = laneEntities[laneIndex];
            return sgame.CanControl(playerIndex, entity.GetPlayerIdx(sgame), entity.TeamIndex, laneIndex);
        }

        /// <summary>
        /// Unlike CanControl, this does not range-check the index, so callers must pass a valid
        /// lane.
        /// </summary>
        public SLaneEntity GetLaneEntity(int laneIndex) {
            if (!XDebug.Verify(laneEntities != null)) {
                return null;
            }
            return laneEntities[laneIndex];
        }

        /// <summary>
        /// Returns null for an out-of-range index or an empty slot. An occupant whose Iid is
        /// invalid fails Verify and is also reported as absent.
        /// </summary>
        public SCreature GetCreature(int ii) {
            if (IsValidIdx(ii)) {
                SCreature creature = lanes[ii].creature;
                if (null != creature && XDebug.Verify(creature.Iid.IsValid)) {
                    return creature;
                }
            }
            return null;
        }

        /// <summary>
        /// Requires an empty creature slot. The current enchantment is carried into the replacement
        /// SLane so only the creature changes, and the creature's lane field is set to match.
        /// </summary>
        public void SetCreature(int ii, SCreature creature) {
            if (!XDebug.Verify(IsValidIdx(ii) && (null != creature))) {
                return;
            }

            if (!XDebug.Verify(lanes[ii].creature == null)) {
                return;
            }

            lanes[ii] = new SLane(creature, lanes[ii].enchantment);
            creature.lane = ii;
        }

        /// <summary>
        /// The creature must be the one stored at its own lane index. After the slot is cleared,
        /// its lane becomes the old index minus 20; for example, 2 becomes -18, which IsValidIdx
        /// rejects.
        /// </summary>
        public void RemoveCreature(SCreature creature) {
            if (!XDebug.Verify(creature != null && IsValidIdx(creature.lane))) {
                return;
            }

            if (!XDebug.Verify(lanes[creature.lane].creature == creature)) {
                return;
            }

            lanes[creature.lane] = new SLane(null, lanes[creature.lane].enchantment);
            creature.lane = creature.lane - 20;
        }

        public SLaneEnchantment GetEnchantment(int ii) {
            if (IsValidIdx(ii)) {
                SLaneEnchantment enchantment = lanes[ii].enchantment;
                if (null != enchantment && XDebug.Verify(enchantment.Iid.IsValid)) {
                    return enchantment;
                }
            }
            return null;
        }

        /// <summary>
        /// Same steps as SetCreature, applied to the enchantment slot, and the existing creature is
        /// kept.
        /// </summary>
        public void SetEnchantment(int ii, SLaneEnchantment enchantment) {
            if (!XDebug.Verify(IsValidIdx(ii) && (null != enchantment))) {
                return;
            }

            if (!XDebug.Verify(lanes[ii].enchantment == null)) {
                return;
            }

            lanes[ii] = new SLane(lanes[ii].creature, enchantment);
            enchantment.lane = ii;
        }

        /// <summary>
        /// Applies the same minus-20 step as RemoveCreature, so lane 0 becomes -20.
        /// </summary>
        public void RemoveEnchantment(SLaneEnchantment enchantment) {
            if (!XDebug.Verify(enchantment != null && IsValidIdx(enchantment.lane))) {
                return;
            }

            if (!XDebug.Verify(lanes[enchantment.lane].enchantment == enchantment)) {
                return;
            }

            lanes[enchantment.lane] = new SLane(lanes[enchantment.lane].creature, null);
            enchantment.lane = enchantment.lane - 20;
        }

        /// <summary>
        /// Copies each occupant through its own Clone and drops any whose Iid is invalid.
        /// laneEntities is assigned by reference, so the clone and the source share one entity
        /// list. A source with null lanes yields a default SLanes whose IsValid is false.
        /// </summary>
        public SLanes Clone(SGame sgame) {
            SLanes result = default(SLanes);
            if (null != lanes) {
                result.lanes = new List<SLane>(lanes.Count);
                result.laneEntities = laneEntities;
                for (int ii = 0; ii < lanes.Count; ii++) {
                    var srcLane = lanes[ii];
                    var destCreature = (null == srcLane.creature || !srcLane.creature.Iid.IsValid) ? null : srcLane.creature.Clone(sgame);
                    var destEnchantment = (null == srcLane.enchantment || !srcLane.enchantment.Iid.IsValid) ? null : srcLane.enchantment.Clone(sgame);
                    result.lanes.Add(new SLane(destCreature, destEnchantment));
                }
            }
            return result;
        }

        /// <summary>
        /// Lazily yields the occupied creature slots in lane order, and yields nothing when lanes
        /// is null.
        /// </summary>
        public IEnumerable<SCreature> Creatures {
            get {
                if (null != lanes) {
                    foreach (var lane in lanes) {
                        if (null != lane.creature) {
                            yield return lane.creature;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In each lane, the creature is notified before the enchantment.
        /// </summary>
        public void BeginPlayPhase(SGame sgame, bool activeTurn) {
            if (null != lanes) {
                for (int ii = 0; ii < lanes.Count; ii++) {
                    var creature = lanes[ii].creature;
                    if (null != creature) {
                        creature.BeginPlayPhase(sgame, activeTurn);
                    }
                    var enchantment = lanes[ii].enchantment;
                    if (null != enchantment) {
                        enchantment.BeginPlayPhase(sgame, activeTurn);
                    }
                }
            }
        }

        /// <summary>
        /// Only creatures are affected, and enchantments are skipped.
        /// </summary>
        public void Blight(SGame sgame) {
            if (null != lanes) {
                for (int ii = 0; ii < lanes.Count; ii++) {
                    var creature = lanes[ii].creature;
                    if (null != creature) {
                        creature.Blight(sgame);
                    }
                }
            }
        }
        public void EndPlayPhase(SGame sgame, bool activeTurn) {
            if (null != lanes) {
                for (int ii = 0; ii < lanes.Count; ii++) {
                    var creature = lanes[ii].creature;
                    if (null != creature) {
                        creature.EndPlayPhase(sgame, activeTurn);
                    }
                    var enchantment = lanes[ii].enchantment;
                    if (null != enchantment) {
                        enchantment.EndPlayPhase(sgame, activeTurn);
                    }
                }

                if (activeTurn) {
                    // Regenerate last iff active turn.
                    foreach (var creature in Creatures) {
                        // Runs as a separate pass over Creatures, so every creature and
                        // enchantment has finished EndPlayPhase before any creature regenerates.
                        creature.Regenerate(sgame);
                    }
                }
            }
        }

        /// <summary>
        /// Folds the occupants into the running CRC in lane order, creature before enchantment.
        /// Empty slots add nothing, so the result depends only on the sequence of occupants.
        /// </summary>
        public uint Checksum(uint crc, ChecksumFlags checksumFlags) {
            if (null != lanes) {
                for (int ii = 0; ii < lanes.Count; ii++) {
                    if (null != lanes[ii].creature) {
                        crc = lanes[ii].creature.Checksum(crc, checksumFlags);
                    }
                    if (null != lanes[ii].enchantment) {
                        crc = lanes[ii].enchantment.Checksum(crc, checksumFlags);
                    }
                }
            }
            return crc;
        }
        /// <summary>
        /// Uses the same order as Checksum and threads idx through each occupant's Print before
        /// returning it. Empty lanes produce no lines, and a null lanes list leaves strb untouched.
        /// </summary>
        public uint Print(StringBuilder strb, uint cur, ChecksumFlags checksumFlags) {
            uint idx = cur;
            if (null != lanes) {
                strb.Append("Lanes:\n");
                for (int ii = 0; ii < lanes.Count; ii++) {
                    var creature = lanes[ii].creature;
                    var enchantment = lanes[ii].enchantment;
                    if (null != creature || null != enchantment) {
                        strb.AppendFormat("Lane: {0}\n", ii);
                        if (null != creature) {
                            strb.Append("Creature:\n");
                            idx = creature.Print(strb, idx, checksumFlags);
                        }
                        if (null != enchantment) {
                            strb.Append("Lane enchantment:\n");
                            idx = enchantment.Print(strb, idx, checksumFlags);
                        }
                    }
                }
            }
            return idx;
        }
    }
}

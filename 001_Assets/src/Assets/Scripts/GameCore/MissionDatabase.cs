/*
 * Loads static game tables from JSON resources and turns each into lookup structures: card
 * rarities, areas, map nodes, missions grouped into chapters, and timed story rows. Each
 * database's static LoadFromResource deserializes its file and then calls a private PostSerialize.
 * PostSerialize validates or indexes the rows, computes a CRC32 checksum over the object, logs it,
 * and hands the object and checksum to WorldDatabase.Backup. Missions and story rows also have a
 * public PostProcess step that parses scripts, OnLoad expressions and ability specs; it runs
 * separately, on a database that has already been loaded.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;
using System;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// One row per rarity. PostSerialize requires make and unmake to be positive and unmake to be
    /// at most half of make; for example, make 40 allows unmake up to 20.
    /// </summary>
    [Serializable]
    public class RarityData
    {
        public CardRarity rarity;
        public string name;
        public int unmake;
        public int make;
    }

    [Serializable]
    public class RarityDatabase
    {
        public List<RarityData> data;
        /// <summary>
        /// Resource name used both for loading and as the key passed to WorldDatabase.Backup.
        /// </summary>
        [NonSerialized][OmitFromChecksum]
        const string filename = "RarityDb";
        [NonSerialized][OmitFromChecksum]
        public uint checksum;

        /// <summary>
        /// Expects exactly four rows, where row i holds the rarity whose enum value is i, so that
        /// Get can index the list by enum value. A failed check is only reported through
        /// XDebug.Verify; the checksum and backup still run.
        /// </summary>
        void PostSerialize()
        {
            if (XDebug.Verify(data != null && data.Count == 4))
            {
                for (int i = 0; i < 4; i++)
                {
                    XDebug.Verify(
                        data[i] != null
                        && (int)data[i].rarity == i
                        && !string.IsNullOrEmpty(data[i].name)
                        && data[i].make > 0
                        && data[i].unmake > 0
                        && data[i].unmake * 2 <= data[i].make
                    );
                }
            }

            checksum = BrisaTec.Util.CRC32.AddObject(this);
            XDebug.Log($"RarityDb count: {data.Count}   crc: {checksum:x}");
            WorldDatabase.Backup(filename, this, checksum);
        }

        public static RarityDatabase LoadFromResource(WorldDatabase wdb)
        {
            var db = Json.FromJsonResouceFile<RarityDatabase>(filename);
            db.PostSerialize();
            return db;
        }

        /// <summary>
        /// The rarity's integer value is used directly as the list index, so a rarity with value 2
        /// returns data[2]. An index outside the list fails Verify and returns null.
        /// </summary>
        public RarityData Get(CardRarity rarity)
        {
            int idx = (int)rarity;
            if (XDebug.Verify(idx >= 0 && idx < data.Count, "Invalid rarity: {0}", rarity))
            {
                return data[idx];
            }

            return null;
        }
    }
    [Serializable]
    public class AreaData
    {
        public GUID guid;
        public string name;
        public string prefab;
    }

    [Serializable]
    public class AreaDatabase
    {
        /// <summary>
        /// Serialized map from area guid to area. byname below is a second index that is built on
        /// demand from it.
        /// </summary>
        public Dictionary<GUID, AreaData> byguid;
        [NonSerialized][OmitFromChecksum]
        const string filename = "AreaDb";
        [NonSerialized][OmitFromChecksum]
        public uint checksum;
        [NonSerialized][OmitFromChecksum]
        public Dictionary<string, AreaData> byname;

        void PostSerialize()
        {
            checksum = BrisaTec.Util.CRC32.AddObject(this);
            XDebug.Log($"AreaDb areas: {byguid.Count}   crc: {checksum:x}");
            WorldDatabase.Backup(filename, this, checksum);
        }

        public static AreaDatabase LoadFromResource(WorldDatabase wdb)
        {
            var db = Json.FromJsonResouceFile<AreaDatabase>(filename);
            db.PostSerialize();
            return db;
        }

        public AreaData Get(GUID guid)
        {
            AreaData area;
            if (byguid.TryGetValue(guid, out area))
            {
                return area;
            }

            return null;
        }

        /// <summary>
        /// The first call builds byname from every area in byguid. Dictionary.Add throws if two
        /// areas share a name. Later calls reuse that index, so areas added to byguid afterwards
        /// are not found by name.
        /// </summary>
        public AreaData Get(string name)
        {
            if (byname == null)
            {
                byname = new Dictionary<string, AreaData>();
                foreach (var kvp in byguid)
                {
                    byname.Add(kvp.Value.name, kvp.Value);
                }
            }

            AreaData area;
            if (byname.TryGetValue(name, out area))
            {
                return area;
            }

            return null;
        }
    }
    [Serializable]
    public class NodeData
    {
        public GUID guid;
        public string name;
        public GUID area;
        public float x;
        public float y;
        public float zoffs;
        public NodeFunc nodefunc;
        public string param0;

        /// <summary>
        /// Resolves the area through WorldDatabase.Instance on each access, so it only works once
        /// that instance can answer GetArea. GUID.Invalid returns null without a lookup.
        /// </summary>
        public AreaData Area
        {
            get
            {
                if (area == GUID.Invalid)
                {
                    return null;
                }

                return WorldDatabase.Instance.GetArea(area);
            }
        }
    }

    [Serializable]
    public class NodeDatabase
    {
        public Dictionary<GUID, NodeData> byguid;
        [NonSerialized][OmitFromChecksum]
        const string filename = "NodeDb";
        [NonSerialized][OmitFromChecksum]
        public uint checksum;
        [NonSerialized][OmitFromChecksum]
        public Dictionary<string, NodeData> nodesByName;

        /// <summary>
        /// nodesByName is built after the checksum is taken. Because it is marked OmitFromChecksum,
        /// it does not affect the checksum either way. Two nodes with the same name make Add throw.
        /// </summary>
        void PostSerialize()
        {
            checksum = BrisaTec.Util.CRC32.AddObject(this);
            XDebug.Log($"NodeDb areas: {byguid.Count}   crc: {checksum:x}");

            nodesByName = new Dictionary<string, NodeData>();
            foreach (var nodeData in byguid)
            {
                nodesByName.Add(nodeData.Value.name, nodeData.Value);
            }

            WorldDatabase.Backup(filename, this, checksum);
        }

        public static NodeDatabase LoadFromResource(WorldDatabase wdb)
        {
            var db = Json.FromJsonResouceFile<NodeDatabase>(filename);
            db.PostSerialize();
            return db;
        }
    }
    /// <summary>
    /// Chapter rows, listed by chapter number. Episodes, Hide and DevOnly are not serialized;
    /// MissionDatabase.PostSerialize derives them from the missions.
    /// </summary>
    [Serializable]
    public class ChapterData
    {
        public int Chapter;
        public string Name;
        [NonSerialized][OmitFromChecksum]
        public List<MissionData> Episodes;   // filled in automatically at load time
        [NonSerialized][OmitFromChecksum]
        public bool Hide;
        [NonSerialized][OmitFromChecksum]
        public bool DevOnly;
    }
    /// <summary>
    /// One mission row. The first row with a given Chapter and Episode pair becomes that episode's
    /// entry; later rows with the same pair become its children.
    /// </summary>
    [Serializable]
    public class MissionData
    {
        public enum MissionType
        {
            None = 0,
            Battle,
        }

        public GUID Guid;
        public GUID Parent;
        public int Index;   // filled in automatically at load time
        public int Chapter;
        public int Episode;
        public bool Hide;
        public bool DevOnly;
        public string Name;
        public string Synopsis;
        public string State;
        public GUID QuicklaunchFraming;
        public GUID StoryPanelFraming;
        public MissionType Type;
        public CardBurnStyle CardBurnStyle;
        public string OnLoad;
        public IEval<long> OnLoadEval;
        public GUID Player;
        public GUID Mob;
        public string OnComplete;
        public GUID FollowedBy;
        public Rewards Rewards;
        public string AssetBundle;
        public string GameScriptFile;
        public List<GUID> PlayerCardOrder;
        public List<GUID> MobCardOrder;
        public string ReminderNotification;
        [NonSerialized]
        public ScenarioScript GameScript;
        [NonSerialized]
        List<MissionData> children = new List<MissionData>();

        public List<MissionData> Children
        {
            get { return children; }
        }

        /// <summary>
        /// Loads GameScript from the named resource and parses OnLoad into OnLoadEval. Either
        /// failure only logs a warning, so callers must cope with GameScript being null or
        /// OnLoadEval being unset.
        /// </summary>
        public void PostProcess()
        {
            if (!string.IsNullOrEmpty(GameScriptFile))
            {
                GameScript = Json.FromJsonResouceFile<ScenarioScript>(GameScriptFile);
                XDebug.VerifyWarn(GameScript != null, "Invalid game script file for mission='{0}' file='{1}'", Name, GameScriptFile);
            }

            if (!string.IsNullOrEmpty(OnLoad))
            {
                if (!EvalParser.TryParse(OnLoad, out OnLoadEval))
                {
                    XDebug.LogWarning("Error parsing OnLoad for mission='{0}' state={1} [guid={2}]", Name, State, Guid);
                }
            }
        }

        /// <summary>
        /// MissionDatabase.PostSerialize sets Parent only on the second and later missions of a
        /// chapter and episode pair. Missions with no Parent set therefore report true.
        /// </summary>
        public bool IsParent
        {
            get { return Parent == GUID.Invalid; }
        }
    }

    public class MissionDatabase
    {
        public List<MissionData> inorder;
        public List<ChapterData> chapters;
        [NonSerialized][OmitFromChecksum]
        public MissionData Story001;
        /// <summary>
        /// Fixed mission ids. Of these, PostSerialize only looks up Story001Guid, and stores the
        /// result in Story001.
        /// </summary>
        public static GUID Story001Guid = new GUID(913967330543814102L);
        public static GUID Story002Guid = new GUID(219977449237408625L);
        public static GUID Story003Guid = new GUID(924114967927450839L);
        public static GUID Story004Guid = new GUID(547112841959225048L);
        public static GUID Story005Guid = new GUID(15388707396463905L);
        public static GUID Story006Guid = new GUID(554575473067635457L);
        public static GUID Story007Guid = new GUID(703980184074308433L);
        public static GUID Story008Guid = new GUID(900913522762823248L);
        public static GUID Story009Guid = new GUID(309673492751431320L);
        public static GUID Story010Guid = new GUID(637278239513064456L);
        [NonSerialized][OmitFromChecksum]
        public Dictionary<GUID, MissionData> byguid;
        [NonSerialized][OmitFromChecksum]
        public Dictionary<GUID, GUID> relicFixup;
        [NonSerialized][OmitFromChecksum]
        const string filename = "MissionDb";
        [NonSerialized]
        [OmitFromChecksum]
        public uint checksum;

        /// <summary>
        /// Walks the missions in list order and builds byguid, the chapter episode lists and the
        /// parent and child links. Example: rows with pairs (1,0), (1,1), (1,1) give chapter 1 two
        /// episodes, and the third row becomes a child of the second.
        /// </summary>
        void PostSerialize()
        {
            if (inorder == null)
            {
                inorder = new List<MissionData>();
            }

            if (byguid == null)
            {
                byguid = new Dictionary<GUID, MissionData>();
            }

            if (chapters == null)
            {
                chapters = new List<ChapterData>();
            }

            // Maps each (Chapter, Episode) pair to the first mission seen with it. Because lookups
            // depend on list order, reordering inorder changes which mission is the parent.
            var parents = new Dictionary<STuple<int, int>, MissionData>();
            for (int idx = 0; idx < inorder.Count; idx++)
            {
                var mission = inorder[idx];
                // Index is set before the duplicate check, so a skipped duplicate still receives
                // its position.
                mission.Index = idx;
                // A mission whose guid is already present is left out of byguid, chapters and the
                // parent links.
                if (XDebug.Verify(!byguid.ContainsKey(mission.Guid)))
                {
                    byguid.Add(mission.Guid, mission);
                    var tuple = new STuple<int, int>(mission.Chapter, mission.Episode);
                    if (!parents.ContainsKey(tuple))
                    {
                        parents.Add(tuple, mission);
                        // Chapter is used as an index into chapters, so chapter rows must be
                        // listed from 0 with no gaps. If the index is out of range, the mission is
                        // still recorded as a parent but joins no chapter.
                        if (XDebug.Verify(mission.Chapter < chapters.Count))
                        {
                            var chapterd = chapters[mission.Chapter];
                            // A chapter starts as hidden and dev-only when it gets its first
                            // episode. Any parent mission that is shown, or is not dev-only,
                            // clears the matching flag. Child missions never affect these flags.
                            if (chapterd.Episodes == null)
                            {
                                chapterd.Episodes = new List<MissionData>();
                                chapterd.Hide = true;   // will be set false only in the case where at least one child is shown
                                chapterd.DevOnly = true;   // will be set false only in the case where at least one child is shown
                            }
                            chapterd.Episodes.Add(mission);

                            //Blank Missions can be marked hide, which is then used by the QL and other map displays to hide.  I don't want that to change the chapter for dev.
                            if (mission.Hide == false)
                            {
                                chapterd.Hide = false;
                            }

                            if (mission.DevOnly == false)
                            {
                                chapterd.DevOnly = false;
                            }
                        }
                    }
                    else
                    {
                        mission.Parent = parents[tuple].Guid;
                        parents[tuple].Children.Add(mission);
                    }
                }
            }

            // Story001 stays null if that guid is missing; the failure is only reported through
            // Verify.
            bool foundStory001 = byguid.TryGetValue(Story001Guid, out Story001);
            XDebug.Verify(foundStory001);
            // The checksum is taken after indexing. The derived fields are marked
            // OmitFromChecksum, so only the serialized rows feed it.
            checksum = BrisaTec.Util.CRC32.AddObject(this);
            XDebug.Log($"MissionDb missions: {byguid.Count}   crc: {checksum:x}");
            WorldDatabase.Backup(filename, this, checksum);
        }

        public static MissionDatabase LoadFromResource(WorldDatabase wdb)
        {
            var db = Json.FromJsonResouceFile<MissionDatabase>(filename);
            db.PostSerialize();
            return db;
        }

        /// <summary>
        /// Runs each mission's PostProcess in list order.
        /// </summary>
        public void PostProcess()
        {
            foreach (var mission in inorder)
            {
                mission.PostProcess();
            }
        }

        /// <summary>
        /// Returns null, after a failed Verify, when nothing is loaded or the guid is unknown.
        /// </summary>
        public MissionData Get(GUID guid)
        {
            if (!XDebug.Verify(byguid != null))
            {
                return null;
            }

            if (!XDebug.Verify(byguid.ContainsKey(guid)))
            {
                return null;
            }

            return byguid[guid];
        }
    }

    /// <summary>
    /// The story rows that share one mission guid and trigger, kept in the order StoryDb lists
    /// them.
    /// </summary>
    public class StorySequence
    {
        public List<StoryData> Sequence = new List<StoryData>();

        /// <summary>
        /// Returns the largest TimeEnd in the sequence, or 0 if it is empty. For example, rows
        /// ending at 2.5 and 4 give 4. Because the running value starts at 0, negative end times
        /// never lower the result.
        /// </summary>
        public float CalcSequenceLength()
        {
            float seqLen = 0;
            if (Sequence != null)
            {
                foreach(var s in Sequence)
                {
                    seqLen = BrisaTec.Util.XMath.Max(seqLen, s.TimeEnd);
                }
            }
            return seqLen;
        }

        /// <summary>
        /// Pairs each ability with the TimeStart of its row, then sorts by time. List.Sort is not
        /// stable, so abilities with equal times may not keep their row order.
        /// </summary>
        public StoryAbilityEvent[] GetAbilityEvents()
        {
            var events = new List<StoryAbilityEvent>();

            foreach(var evt in Sequence)
            {
                if (evt.Abilities != null)
                {
                    foreach (var ability in evt.Abilities)
                    {
                        events.Add(new StoryAbilityEvent { Time = evt.TimeStart, Ability = ability });
                    }
                }
            }
            events.Sort((StoryAbilityEvent a, StoryAbilityEvent b) =>
            {
                return a.Time.CompareTo(b.Time);
            });

            return events.ToArray();
        }
        /// <summary>
        /// The same abilities in the same time order as GetAbilityEvents, without the times.
        /// </summary>
        public SCardAbility[] GetAbilities()
        {
            var events = GetAbilityEvents();
            var abilities = new List<SCardAbility>();
            foreach(var evt in events)
            {
                abilities.Add(evt.Ability);
            }

            return abilities.ToArray();
        }
    }
    /// <summary>
    /// One timed story element for a mission trigger. A negative TimeEnd is replaced by the
    /// sequence length when the StoryDatabase is loaded.
    /// </summary>
    [Serializable]
    public class StoryData
    {
        public GUID Mission;
        public StoryTriggerEvent Trigger;
        public string Asset;
        public float TimeStart;
        public float TimeEnd;
        public enum AnchorType
        {
            None = 0,
            TopLeft,
            TopCenter,
            TopRight,
            MiddleLeft,
            MiddleCenter,
            MiddleRight,
            BottomLeft,
            BottomCenter,
            BottomRight,
            PrevRight,
            PrevBottom,
        }
        public AnchorType Anchor;
        public Vector2 PositionStart;
        public Vector2 PositionEnd;
        public Vector2 Velocity;
        public float FadeIn;
        public float FadeOut;
        public bool Pause;
        public float Scale;
        public string Text;
        public bool EnableDialogLines;
        public Vector2 DialogLineTargetCoord;
        public uint DialogLineColor;
        public uint DialogLineGlowColor;
        public AnchorType DialogLineAnchor;

        [NonSerialized]
        public SCardAbility[] Abilities;
        public List<AbilitySpec> AbilitySpecs = new List<AbilitySpec>();

        /// <summary>
        /// Builds one SCardAbility per ability spec, each with four values. Missing value strings
        /// become AbilityValue(null); for example, a value list of ["3"] yields "3" followed by
        /// three null-based values. If the ability guid is unknown, that slot stays null.
        /// </summary>
        public void PostProcess()
        {
            if (AbilitySpecs != null)
            {
                foreach(var spec in AbilitySpecs)
                {
                    spec.PostProcess();
                }
            }
            // The array length always matches AbilitySpecs, including slots whose ability data is
            // not found; a null list gives an empty array.
            Abilities = new SCardAbility[AbilitySpecs == null ? 0 : AbilitySpecs.Count];

            for (int i = 0; i < Abilities.Length; i++)
            {
                var spec = AbilitySpecs[i];
                var cardAbilityData = CardAbilityDatabase.Instance.GetCardAbilityData(spec.guid);
                if (XDebug.Verify(cardAbilityData != null))
                {
                    var values = new AbilityValue[4];
                    for (int v = 0; v < 4; v++)
                    {
                        string valueStr = null;
                        if (spec.value != null && v < spec.value.Length)
                        {
                            valueStr = spec.value[v];
                        }
                        values[v] = new AbilityValue(valueStr);
                    }
                    Abilities[i] = new SCardAbility(cardAbilityData, GUID.Invalid, SCardAbility.Flags.None, values, 0);
                }
            }
        }
    }

    /// <summary>
    /// Holds every story row plus an index of those rows grouped into sequences by mission and
    /// trigger.
    /// </summary>
    public class StoryDatabase
    {
        public List<StoryData> inorder = new List<StoryData>();
        [NonSerialized][OmitFromChecksum]
        public Dictionary<StorySequenceId, StorySequence> storySequences = new Dictionary<StorySequenceId, StorySequence>();
        [NonSerialized][OmitFromChecksum]
        const string filename = "StoryDb";
        [NonSerialized][OmitFromChecksum]
        public uint checksum;

        void PostSerialize()
        {
            // groups the rows into sequences keyed by mission guid and trigger
            for (int i = 0; i < inorder.Count; i++)
            {
                StoryData curData = inorder[i];

                var key = new StorySequenceId { Mission = curData.Mission, Trigger = curData.Trigger };

                storySequences.GetOrAdd(key).Sequence.Add(curData);
            }

            // This step needs the grouping above to be complete. Each negative TimeEnd becomes the
            // current length of its sequence, which includes end times already replaced earlier in
            // this loop. For example, rows ending at 3, -1 and 5 turn the -1 into 5.
            foreach (var anim in inorder)
            {
                if (anim.TimeEnd < 0)
                {
                    var animSeq = GetStorySequence(anim.Mission, anim.Trigger);
                    if (XDebug.Verify(animSeq != null))
                    {
                        anim.TimeEnd = animSeq.CalcSequenceLength();
                    }
                }
            }

            // Taken after end times are filled in, so the resolved TimeEnd values are part of the
            // checksum.
            checksum = BrisaTec.Util.CRC32.AddObject(this);
            XDebug.Log($"StoryDb rows: {inorder.Count} sequences: {storySequences.Count}   crc: {checksum:x}");
            WorldDatabase.Backup(filename, this, checksum);
        }

        /// <summary>
        /// Must run after CardAbilityDatabase.Instance can resolve ability guids, because each
        /// row's PostProcess looks them up.
        /// </summary>
        public void PostProcess()
        {
            foreach (var animation in inorder)
            {
                animation.PostProcess();
            }
        }

        public static StoryDatabase LoadFromResource(WorldDatabase wdb)
        {
            var db = Json.FromJsonResouceFile<StoryDatabase>(filename);
            db.PostSerialize();
            return db;
        }

        /// <summary>
        /// Returns null when no row has this mission and trigger.
        /// </summary>
        public StorySequence GetStorySequence(GUID missionGuid, StoryTriggerEvent storyTriggerEvent)
        {
            if (!XDebug.Verify(storySequences != null))
            {
                return null;
            }

            var key = new StorySequenceId() { Mission = missionGuid, Trigger = storyTriggerEvent };
            if (storySequences.ContainsKey(key))
            {
                return storySequences[key];
            }
            return null;
        }
    }
}

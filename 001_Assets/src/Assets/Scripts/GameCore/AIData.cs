/*
 * Holds the tuning values for a card-game AI and a table of per-card ratings that can replace each
 * card's own rating. The overrides are kept as a serializable list of guid/rating pairs.
 * Initialize copies that list into a dictionary, and both the Unity and the JSON after-deserialize
 * hooks call it, so the dictionary is rebuilt whenever the object is loaded. GetRating reads only
 * the dictionary, so changes to the list take effect only after Initialize runs again. A shared
 * Default instance is built and initialized once in the static constructor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UDebug = UnityEngine.Debug;
using BrisaTec;
using static BrisaTec.Util.Json;
using BrisaTec.Util;
using XDebug = BrisaTec.XDebug;
using JsonSerialized=BrisaTec.Util.Json.Serialized;

namespace BrisaTec.Ccg
{
    [System.SerializableAttribute()]
    public class AIData : UnityEngine.ISerializationCallbackReceiver, BrisaTec.Util.IJsonSerializeReceiver
    {
        /// <summary>
        /// One override: the card it applies to and the rating to use in place of that card's own
        /// rating.
        /// </summary>
        [Serializable]
        public struct CardRating
        {
            public GUID cardguid;
            public float rating;
        }
        public int halfDepths = 4;
        public float scoreIfDead = -100000f;
        public float scorePerUnplayableCard = 0.25f;
        public float scorePerPlayableCard = 0.35f;
        public float scorePerUnknownCard = 3f;
        public float scorePerCardInLane = 1;
        public float scorePerCreatureHealthBuff = 0.25f;
        public float scorePerCreatureAttackBuff = 0.25f;
        public float scorePerEnergy = 0.1f;
        public float scorePerOccupiedEnchantment = 0.5f;
        public float scorePerHealthM = 3;
        public float scorePerHealthP = 0.5f;
        public float scorePerHealthB;
        public float scorePerManaGemM = 1.1f;
        public float scorePerManaGemP = 0.25f;
        public float scorePerManaGemB = -0.33f;
        public float scoreIfOpponentDead = 100000;
        public float scorePerOppHealthM = -2;
        public float scorePerOppHealthP = 0.5f;
        public float scorePerOppHealthB;
        public float quickKillScoreFactor = 0.99f;
        public float aiPruneThreshold = -100000;
        public bool considerMoving = true;
        public AIType aiType;
        /// <summary>
        /// Serialized source of the overrides; overrideLookup is derived from this list and is
        /// refilled by Initialize.
        /// </summary>
        public List<CardRating> ratingOverrides = new List<CardRating>();
        [OmitFromChecksum]
        public Dictionary<GUID, float> overrideLookup = new Dictionary<GUID, float>();
        public long AIThinkTime = 4000;
        public long AIThinkMin = 1000;
        public long AIThinkThreshold = 500;
        public long AIThinkTimeEndTurnBuffer = 100;
        public long AIMoveDelay = 750;
        public void Initialize()
        {
            // Recreates the dictionary if it is null, so the Clear below cannot throw.
            if (overrideLookup == null)
            {
                overrideLookup = new Dictionary<GUID, float>();
            }
            overrideLookup.Clear();
            if (ratingOverrides != null)
            {
                for (int i = 0; i < ratingOverrides.Count; i++)
                {
                    // Dictionary.Add throws on a repeated key, so each cardguid may appear only
                    // once in ratingOverrides.
                    overrideLookup.Add(ratingOverrides[i].cardguid, ratingOverrides[i].rating);
                }
            }
        }
        /// <summary>
        /// Nothing to prepare, because the list is already the serialized form and the dictionary
        /// is rebuilt on load.
        /// </summary>
        public void OnBeforeSerialize()
        {
           
        }
        public void OnAfterDeserialize()
        {
            Initialize();
        }
        public void OnBeforeJsonSerialize(OptionFlags flags)
        {
            OnBeforeSerialize();
        }
        public void OnAfterJsonDeserialize(OptionFlags flags)
        {
            OnAfterDeserialize();
        }
        /// <summary>
        /// Returns the override for the card's guid if one exists, otherwise the card's own rating;
        /// for example, an override of 2.5 is returned even when the card's rating is 1.
        /// </summary>
        public float GetRating(BrisaTec.Ccg.CardData cardData)
        {
            float data;
            if (!overrideLookup.TryGetValue(cardData.guid, out data))
            {
                data = cardData.rating;
            }
            return data;
        }
        public static readonly AIData Default;
        static AIData()
        {
            Default = new AIData();
            Default.Initialize();
        }
    }
}

/*
 * Keeps per-defender combat data for one lane and schedules the visual effect for a blast
 * projectile. A DefenderContext is built with its player, creature and lane, and all its numbers
 * start at zero. Initialize then copies the creature's health values and alive flag into the
 * struct. sequenceBlastProjectile queues a timed presentation step on the target. When that step
 * runs, it looks up the source lane and target creature and plays the blast effect between them.
 */
using UnityEngine;



using BrisaTec.Util;

using BrisaTec.Ccg;
using static BrisaTec.Util.Json;

namespace BrisaTec.Ccg
{
    public partial class GameSimulator
    {
        public partial struct CombatContext
        {
            public struct DefenderContext
            {
                public SPlayer DefendingPlayer;
                /// <summary>
                /// The defender of the lane.
                /// </summary>
                public SCreature Defender;
                public int LaneIndex;

                // Stored data to avoid repeated property calls during strikes
                public int BaseHealth;
                /// <summary>
                /// Cached from the creature by Initialize, so strike code can read it without
                /// repeated property calls.
                /// </summary>
                public int BaseHealthMax;
                public int TemporaryHealth;
                public int TemporaryHealthMax;
                public bool IsAlive;

                // Dynamic data for within this combat round only (excluding battle cry)
                public bool ReceivedLethalDamage;
                public bool StrikesThisRound;
                /// <summary>
                /// Not set by this struct; it stays 0 unless combat code assigns it.
                /// </summary>
                public int HealthAtStartOfRound;
                public int DamageTakenThisRound;
                public int DamageDealtThisRound;
                public int RegenThisRound;
                public int DamageReduced;

                // Dynamic data for presentation only, not actual game logic
                public int PresentationAttack;
                public int PresentationAttackModifier;

                public int Health
                {
                    // Total health is base plus temporary; for example, 3 base and 2 temporary
                    // gives 5.
                    get { return BaseHealth + TemporaryHealth; }
                }

                /// <summary>
                /// Leaves every health value at 0 and IsAlive false, so a context that is never
                /// initialized reads as a dead defender with no health.
                /// </summary>
                public DefenderContext(SPlayer player, SCreature defender, int laneIndex)
                {
                    DefendingPlayer = player;
                    Defender = defender;
                    LaneIndex = laneIndex;

                    BaseHealth = BaseHealthMax = 0;
                    TemporaryHealth = TemporaryHealthMax = 0;
                    IsAlive = false;

                    StrikesThisRound = false;
                    HealthAtStartOfRound = 0;
                    ReceivedLethalDamage = false;
                    DamageTakenThisRound = 0;
                    DamageDealtThisRound = 0;
                    RegenThisRound = 0;
                    DamageReduced = 0;

                    PresentationAttack = 0;
                    PresentationAttackModifier = 0;
                }

                /// <summary>
                /// Must run after construction to load real values. With a null Defender it changes
                /// nothing and the zeroed defaults stay.
                /// </summary>
                public void Initialize()
                {
                    if (Defender != null)
                    {
                        BaseHealth = Defender.BaseHealth;
                        BaseHealthMax = Defender.BaseHealthMax;
                        TemporaryHealth = Defender.TemporaryHealth;
                        TemporaryHealthMax = Defender.TemporaryHealthMax;
                        IsAlive = Defender.IsAlive;
                    }
                }
            }

            private static void sequenceBlastProjectile(Presentation presentation, IID sourceIid, IID targetIid)
            {
                // The configured effect time is used as the length of the sequenced step.
                float fProjectileTime = GlobalSingleton<GameDatabase>.Instance.uiData.BlastProjectileFxTime;

                presentation.Sequence(targetIid, PresentationChannel.Position | PresentationChannel.Fx, 0, fProjectileTime, 
                    delegate()
                    {
                        // The source id is resolved as a Lane and the target id as a Creature when
                        // the step runs. If either lookup fails, no effect plays.
                        Lane lane = SceneSingleton<GameController>.Instance.TryGetObject<Lane>(sourceIid);
                        Creature creature = SceneSingleton<GameController>.Instance.TryGetObject<Creature>(targetIid);

                        if (lane != null && creature != null)
                        {
                            lane.PlayFxFromPrefab(GlobalSingleton<GameDatabase>.Instance.prefabs.BlastProjectileFx, creature, 0);
                        }
                    }
                );
            }
        }
    }
}

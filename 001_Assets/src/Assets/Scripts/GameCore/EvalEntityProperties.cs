/*
 * Evaluation nodes that each take one game entity (or an ability, or an ability value) from a
 * subexpression and read a single property from it: a related entity, a number, a string, card
 * data or a sequence of entities. Every node follows the same pattern: evaluate the subexpression
 * against the activation context, check the result's runtime type, then read the property. When
 * the entity, its card data or its owning player is missing, the node falls back to 0, -1, an
 * empty string, null or a null entity rather than throwing. Yes/no properties come back as the
 * longs 1 and 0. TriggerFlags and TargetFlags report which game events and target kinds a node
 * reacts to; many simply forward the subexpression's target flags.
 */
using System;
using System.Collections.Generic;

using UnityEngine.Scripting;

using BrisaTec.Ccg;



namespace BrisaTec.Ccg
{
    /// <summary>
    /// Returns the Path entity of the player who owns the subexpression's entity. Unlike most nodes
    /// here, it reports no triggers.
    /// </summary>
    [Preserve]
    class EvalPropertyPath : EvalUnaryBase<ISEntity, ISEntity>
    {
        public override TriggerSet TriggerFlags { get { return TriggerSet.None; } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalPropertyPath() : base(null) { }
        public EvalPropertyPath(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override ISEntity Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            // A player entity is its own owner, so the `as` cast skips the index lookup; any other
            // entity is mapped to its owner through GetPlayerIdx.
            SPlayer player = sent as SPlayer;            
            if (player == null)
                player = context.sgame.GetPlayer(sent.GetPlayerIdx(context.sgame));

            // The lookup can still find no player; the shared NullSEntity instance is returned so
            // callers always receive a non-null entity from this node.
            if (player == null)
                return NullSEntity.Instance;

            return player.Path;
        }
    }
    /// <summary>
    /// Same owner resolution as EvalPropertyPath, but returns the owning player's Power entity
    /// instead of Path.
    /// </summary>
    [Preserve]
    class EvalPropertyPower : EvalUnaryBase<ISEntity, ISEntity>
    {
        public override TriggerSet TriggerFlags { get { return TriggerSet.None; } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalPropertyPower() : base(null) { }
        public EvalPropertyPower(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override ISEntity Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            SPlayer player = sent as SPlayer;
            if (player == null)
                player = context.sgame.GetPlayer(sent.GetPlayerIdx(context.sgame));

            // As in EvalPropertyPath, a missing owner yields NullSEntity.Instance rather than
            // null.
            if (player == null)
                return NullSEntity.Instance;

            return player.Power;
        }
    }

    /// <summary>
    /// Yields the index of the player who owns the entity, as reported by the entity itself through
    /// the game state. Reevaluated on PropertyChanged.
    /// </summary>
    [Preserve]
    class EvalPropertyPlayerIndex : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return new TriggerSet(Trigger.PropertyChanged); } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalPropertyPlayerIndex() : base(null) { }
        public EvalPropertyPlayerIndex(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity ent = Subexpression.Evaluate(ref context);
            
            if (ent != null)
                return ent.GetPlayerIdx(context.sgame);

            // Reached only when the subexpression produced null; the warning is logged and 0 is
            // returned as the index.
            XDebug.LogWarning("sentity is null");

            return 0;
        }
    }

    /// <summary>
    /// Boolean test returning 1 when the subexpression's entity is an SPlayer and 0 otherwise.
    /// </summary>
    [Preserve]
    class EvalIsPlayer : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return new TriggerSet(Trigger.PropertyChanged); } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalIsPlayer() : base(null) { }
        public EvalIsPlayer(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            // `is` is false for null, so a null entity yields 0 without a separate check.
            return (Subexpression.Evaluate(ref context) is SPlayer) ? 1 : 0;
        }
    }

    /// <summary>
    /// Yields the numeric value of the entity's card art identifier, or 0 when either the entity or
    /// its CardData is null.
    /// </summary>
    [Preserve]
    class EvalPropertyCardArt : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return TriggerSet.None; } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalPropertyCardArt() : base(null) { }
        public EvalPropertyCardArt(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                CardData data = sent.CardData;

                if (data != null)
                    return (long)data.art.value;
            }

            return 0;
        }
    }
    /// <summary>
    /// Yields the name stored in the entity's CardData; a null entity or missing card data gives
    /// string.Empty rather than null.
    /// </summary>
    [Preserve]
    class EvalPropertyDisplayName : EvalUnaryBase<ISEntity, string>
    {
        public override TriggerSet TriggerFlags { get { return TriggerSet.None; } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalPropertyDisplayName() : base(null) { }
        public EvalPropertyDisplayName(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override string Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                CardData data = sent.CardData;

                if (data != null)
                    return data.name;
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Yields the entity's card guid value as a long, falling back to 0 when the entity or its card
    /// data is absent.
    /// </summary>
    [Preserve]
    class EvalPropertyGuid : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return TriggerSet.None; } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalPropertyGuid() : base(null) { }
        public EvalPropertyGuid(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                CardData data = sent.CardData;

                if (data != null)
                    return (long)data.guid.value;
            }

            return 0;
        }
    }

    /// <summary>
    /// Filters a sequence of entities, keeping those whose CardData.equiv equals the configured
    /// Guid. Input order is preserved.
    /// </summary>
    [Preserve]
    class EvalIsEquivGuid : EvalUnaryBase<IEnumerable<ISEntity>, IEnumerable<ISEntity>>
    {
        /// <summary>
        /// The GUID to match, stored with the expression when it is serialized to JSON.
        /// </summary>
        [SerializeToJson]
        private readonly GUID Guid;

        private EvalIsEquivGuid() : base(null) { }
        public EvalIsEquivGuid(IEval<IEnumerable<ISEntity>> subexpression, GUID guid)
            : base(subexpression)
        {
            this.Guid = guid;
        }

        public override IEnumerable<ISEntity> Evaluate(ref SActivationContext context)
        {
            // Evaluate takes the context by ref, and C# iterators cannot have ref parameters. So
            // the subexpression is evaluated eagerly here, and only the resulting sequence goes to
            // the iterator. Filtering is deferred until the caller enumerates, and each new
            // enumeration filters the same sequence again.
            return InternalEvaluate(Subexpression.Evaluate(ref context));
        }

        private IEnumerable<ISEntity> InternalEvaluate(IEnumerable<ISEntity> entities)
        {
            foreach (ISEntity entity in entities)
            {
                // Equality uses the GUID type's == operator against the card's equiv field, not
                // its own guid.
                if (entity.CardData.equiv == Guid)
                {
                    yield return entity;
                }
            }
        }
    }

    /// <summary>
    /// Yields the numeric value of the card's equiv GUID, or 0 when there is no entity or card
    /// data.
    /// </summary>
    [Preserve]
    class EvalPropertyEquivGuid : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return TriggerSet.None; } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalPropertyEquivGuid() : base(null) { }
        public EvalPropertyEquivGuid(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                CardData data = sent.CardData;

                if (data != null)
                    return (long)data.equiv.value;
            }

            return 0;
        }
    }

    /// <summary>
    /// Yields 1 when the entity is a creature whose stealth has been broken, else 0. It is tied to
    /// the BreakStealth trigger, so it is reevaluated when stealth breaks.
    /// </summary>
    [Preserve]
    class EvalPropertyHasBrokenStealth : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return new TriggerSet(Trigger.BreakStealth); } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalPropertyHasBrokenStealth() : base(null) { }
        public EvalPropertyHasBrokenStealth(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                SCreature sc = sent as SCreature;

                // Only SCreature carries this flag. A non-null entity of any other type logs a
                // warning naming the entity and falls through to 0.
                if (sc != null)
                    return sc.HasBrokenStealth ? 1 : 0;
                else
                    XDebug.LogWarning("EvalPropertyHasBrokenStealth - Unhandled entity: " + sent);
            }

            return 0;
        }
    }

    /// <summary>
    /// Yields the card's type as a long. The fallback is -1 rather than 0, so a missing entity or
    /// missing card data can be told apart from a type whose numeric value is 0.
    /// </summary>
    [Preserve]
    class EvalPropertyCardType : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return new TriggerSet(Trigger.PropertyChanged); } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalPropertyCardType() : base(null) { }
        public EvalPropertyCardType(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                CardData data = sent.CardData;

                if (data != null)
                    return (long)data.type;
            }

            return -1;
        }
    }
    /// <summary>
    /// Reads a value from an entity's value store under a fixed key and converts it to a long.
    /// Cards and players are supported; any other entity logs a warning and yields 0.
    /// </summary>
    [Preserve]
    class EvalLoadEntityValueStoreLong : EvalUnaryBase<ISEntity, long>
    {
        /// <summary>
        /// Lookup key into the value store; serialized to JSON with the expression.
        /// </summary>
        [SerializeToJson]
        private string Key;

        public override TriggerSet TriggerFlags { get { return new TriggerSet(Trigger.PropertyChanged); } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalLoadEntityValueStoreLong() : base(null) { }
        public EvalLoadEntityValueStoreLong(IEval<ISEntity> subexpression, string key)
            : base(subexpression)
        {
            Key = key;
        }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                // SCard is tested before SPlayer, so an entity that is a card reads the card's
                // store.
                SCard sCard = sent as SCard;
                CardData cardData = sent.CardData;
                SPlayer sPlayer = null;

                if (sCard != null)
                {
                    return GetValue(ref sCard.ValueStore);
                }
                else if ((sPlayer = sent as SPlayer) != null)
                {
                    return GetValue(ref sPlayer.ValueStore);
                }
                else
                    XDebug.LogWarning(String.Format("EvalPropertyValueStore not supported on {0}", sent));
            }

            return 0;
        }

        /// <summary>
        /// A missing key returns 0 silently. A present value goes through Lexical.Cast to long. For
        /// example, a stored value that Cast turns into a long 5 returns 5.
        /// </summary>
        private long GetValue(ref SValueStore valueStore)
        {
            object value = null;
            if (valueStore.TryGetValue(Key, out value))
            {
                object asLong = Lexical.Cast(typeof(long), value);
                // Only a result that is actually a boxed long is unboxed. Anything else is logged
                // with the original value and the method returns 0.
                if (asLong is long)
                    return (long)asLong;
                else
                    XDebug.LogWarning(String.Format("EvalPropertyValueStore failed ot cast {0} as long", value));
            }
            return 0;
        }
    }
    /// <summary>
    /// Yields the player's EmptyDrawDamage. The entity must be an SPlayer; otherwise, including for
    /// null, XDebug.Verify reports the formatted message and 0 is returned.
    /// </summary>
    [Preserve]
    class EvalPropertyDepletion : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return new TriggerSet(Trigger.PropertyChanged); } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalPropertyDepletion() : base(null) { }
        public EvalPropertyDepletion(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            // XDebug.Verify returns the condition it checks, so the same call both reports a
            // failure and selects the branch.
            if (XDebug.Verify(sent is SPlayer, "Unable to get depletion of {0}", sent))
                return (sent as SPlayer).EmptyDrawDamage;
            else
                return 0;
        }
    }
    /// <summary>
    /// Yields the raw value of the entity's instance id. A null entity gives IID.Invalid.value.
    /// TargetFlags is fixed to None instead of forwarding the subexpression's flags.
    /// </summary>
    [Preserve]
    class EvalPropertyIid : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return TriggerSet.None; } }
        public override TargetFlagSet TargetFlags { get { return TargetFlagPreset.None; } }

        private EvalPropertyIid() : base(null) { }
        public EvalPropertyIid(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                return sent.Iid.value;
            }

            return IID.Invalid.value;
        }
    }

    /// <summary>
    /// Player-only flag: 1 when the player's HasCreaturedKilledDuringOpponentsTurn is set, else 0.
    /// Listens for Death and targets creatures, since a creature death is what can change the
    /// answer.
    /// </summary>
    [Preserve]
    class EvalPropertyHasCreatureKilledDuringOpponentsTurn : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return new TriggerSet(Trigger.Death); } }
        public override TargetFlagSet TargetFlags { get { return new TargetFlagSet(TargetFlag.Creature); } }

        private EvalPropertyHasCreatureKilledDuringOpponentsTurn() : base(null) { }
        public EvalPropertyHasCreatureKilledDuringOpponentsTurn(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                SPlayer sp = sent as SPlayer;

                // A non-player entity fails the Verify and falls through to 0.
                if (XDebug.Verify(sp != null))
                    return sp.HasCreaturedKilledDuringOpponentsTurn ? 1 : 0;
            }

            return 0;
        }
    }
    /// <summary>
    /// Yields the turn in which a creature was created. Non-creature entities produce two Verify
    /// failures, the second naming the entity, and return 0.
    /// </summary>
    [Preserve]
    class EvalPropertyTurnCreated : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return TriggerSet.None; } }
        public override TargetFlagSet TargetFlags { get { return TargetFlagPreset.None; } }

        private EvalPropertyTurnCreated() : base(null) { }
        public EvalPropertyTurnCreated(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                SCreature sc = sent as SCreature;

                if (XDebug.Verify(sc != null))
                    return sc.TurnCreated;

                XDebug.Verify(false, "Implement for entity: {0}", sent);
            }

            return 0;
        }
    }

    /// <summary>
    /// Yields the player's count of creatures created this turn. The return type is TriggerSet, so
    /// Trigger.EnterPlay is converted implicitly, and each creature entering play prompts
    /// reevaluation.
    /// </summary>
    [Preserve]
    class EvalPropertyCreaturesCreatedThisTurnCount : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return Trigger.EnterPlay; } }
        public override TargetFlagSet TargetFlags { get { return TargetFlagPreset.AnyRelation | TargetFlag.Creature; } }

        private EvalPropertyCreaturesCreatedThisTurnCount() : base(null) { }
        public EvalPropertyCreaturesCreatedThisTurnCount(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                SPlayer sp = sent as SPlayer;

                // The entity must be an SPlayer. For any other non-null entity, the failed Verify
                // is followed by a second report that names the entity.
                if (XDebug.Verify(sp != null))
                    return sp.CreaturesCreatedThisTurnCount;

                XDebug.Verify(false, "Failed to get CreaturesCreatedThisTurnCount for sentity: {0}", sent);
            }

            return 0;
        }
    }

    /// <summary>
    /// Yields 1 if the creature attacked this turn by either route, AttackedThisTurn or
    /// AttackedThisTurnUsingStandard, and 0 otherwise. Tied to the PostCombatAttack trigger.
    /// </summary>
    [Preserve]
    class EvalPropertyAttackedThisTurn : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return Trigger.PostCombatAttack; } }
        public override TargetFlagSet TargetFlags { get { return new TargetFlagSet(TargetFlag.Creature) | TargetFlagPreset.AnyRelation; } }

        private EvalPropertyAttackedThisTurn() : base(null) { }
        public EvalPropertyAttackedThisTurn(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                SCreature sc = sent as SCreature;

                if (XDebug.Verify(sc != null))
                    return (sc.AttackedThisTurn || sc.AttackedThisTurnUsingStandard) ? 1 : 0;

                XDebug.Verify(false, "Failed to get AttackedThisTurn for sentity: {0}", sent);
            }

            return 0;
        }
    }

    /// <summary>
    /// Yields 1 if the creature moved this turn, else 0. Reevaluated on Move; non-creatures are
    /// reported through Verify and give 0.
    /// </summary>
    [Preserve]
    class EvalPropertyMovedThisTurn : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return Trigger.Move; } }
        public override TargetFlagSet TargetFlags { get { return new TargetFlagSet(TargetFlag.Creature) | TargetFlagPreset.AnyRelation; } }

        private EvalPropertyMovedThisTurn() : base(null) { }
        public EvalPropertyMovedThisTurn(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                SCreature sc = sent as SCreature;

                if (XDebug.Verify(sc != null))
                    return sc.MovedThisTurn ? 1 : 0;

                XDebug.Verify(false, "Failed to get MovedThisTurn for sentity: {0}", sent);
            }

            return 0;
        }
    }

    /// <summary>
    /// Wraps the top card of the owning player's library in a new SLibCardEntity tagged with the
    /// owner's player index. Reevaluated on Draw, since drawing changes which card is on top.
    /// </summary>
    [Preserve]
    class EvalPropertyLibraryCardTop : EvalUnaryBase<ISEntity, ISEntity>
    {
        public override TriggerSet TriggerFlags { get { return Trigger.Draw; } }
        public override TargetFlagSet TargetFlags { get { return new TargetFlagSet(TargetFlag.Card) | TargetFlagPreset.AnyRelation; } }

        private EvalPropertyLibraryCardTop() : base(null) { }
        public EvalPropertyLibraryCardTop(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override ISEntity Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                SLibCard libCard;
                // An empty library, or an owner that cannot be found, still yields an
                // SLibCardEntity, but with IID.Invalid and null data; only a null input entity
                // yields null.
                if (GetTopCard(ref context, sent, out libCard))
                    return new SLibCardEntity(sent.GetPlayerIdx(context.sgame), libCard.iid, libCard.Data);
                else
                    return new SLibCardEntity(sent.GetPlayerIdx(context.sgame), IID.Invalid, null);
            }

            return null;
        }

        /// <summary>
        /// Shared top-of-library lookup, also used by EvalPropertyLibraryCardTopCardData. The top
        /// card is the last list element: with 3 cards it reads index 2.
        /// </summary>
        internal static bool GetTopCard(ref SActivationContext context, ISEntity sentity, out SLibCard libcard)
        {
            SPlayer player = context.sgame.GetPlayer(sentity.GetPlayerIdx(context.sgame));
            if (player != null)
            {
                if (player.library.Count > 0)
                {
                    libcard = player.library[player.library.Count - 1];
                    return true;
                }
            }
            else
                XDebug.LogWarning("Failed to get player from sentity: {0}", sentity);

            // On failure the out parameter gets a default SLibCard so it is always assigned, and
            // false tells the caller not to use it.
            libcard = new SLibCard();
            return false;
        }
    }
    /// <summary>
    /// Returns the CardData of the owning player's top library card through
    /// EvalPropertyLibraryCardTop.GetTopCard. The result is null when the entity is null, the owner
    /// is missing or the library is empty.
    /// </summary>
    [Preserve]
    class EvalPropertyLibraryCardTopCardData : EvalUnaryBase<ISEntity, CardData>
    {
        public override TriggerSet TriggerFlags { get { return Trigger.Draw; } }
        public override TargetFlagSet TargetFlags { get { return new TargetFlagSet(TargetFlag.Card) | TargetFlagPreset.AnyRelation; } }

        private EvalPropertyLibraryCardTopCardData() : base(null) { }
        public EvalPropertyLibraryCardTopCardData(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override CardData Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            SLibCard libCard;
            if ((sent != null) && EvalPropertyLibraryCardTop.GetTopCard(ref context, sent, out libCard))
                return libCard.Data;
            else
                return null;
        }
    }

    /// <summary>
    /// Yields 1 when it is currently the turn of the player who owns the entity, 0 when it is
    /// another player's turn.
    /// </summary>
    [Preserve]
    class EvalPropertyIsCurrentTurn : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return new TriggerSet(Trigger.PropertyChanged); } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags; } }

        private EvalPropertyIsCurrentTurn() : base(null) { }
        public EvalPropertyIsCurrentTurn(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            // This path runs when the entity is non-null and its owner is found; the player index
            // is recomputed for the IsPlayersTurn call.
            if (XDebug.Verify(sent != null))
            {
                if (XDebug.Verify(context.sgame.GetPlayer(sent.GetPlayerIdx(context.sgame)) != null))
                    return context.sgame.IsPlayersTurn(sent.GetPlayerIdx(context.sgame)) ? 1 : 0;
            }

            // Reached only when the first path did not return. The entity is tried as a lane
            // entity, and the result is 1 when that team's lane at sle.Lane holds a creature.
            SLaneEntity sle = sent as SLaneEntity;
            if (XDebug.Verify(sent != null)
                && XDebug.Verify(sle != null))
                return (context.sgame.GetTeam(sle.TeamIndex).lanes[sle.Lane].creature == null) ? 0 : 1;

            return 0;
        }
    }

    /// <summary>
    /// Yields 1 when the card behind the entity is in its owner's graveyard. Reevaluated on
    /// PropertyChanged.
    /// </summary>
    [Preserve]
    class EvalPropertyIsInGraveyard : EvalUnaryBase<ISEntity, long>
    {
        public override TriggerSet TriggerFlags { get { return new TriggerSet(Trigger.PropertyChanged); } }
        /// <summary>
        /// &amp; binds tighter than |, so this is (subexpression flags &amp; AnyRelation) |
        /// Graveyard: only the relation bits of the subexpression are kept, and the Graveyard
        /// target is always added.
        /// </summary>
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags & TargetFlagPreset.AnyRelation | TargetFlag.Graveyard; } }

        private EvalPropertyIsInGraveyard() : base(null) { }
        public EvalPropertyIsInGraveyard(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (XDebug.Verify(sent != null))
            {
                // Resolves the underlying card: the entity itself if it is an SCard, otherwise the
                // SCard of a creature, otherwise the SCard of a lane enchantment. Any other entity
                // leaves card null and fails the Verify below.
                SCard card = sent as SCard;
                if (card == null)
                {
                    SCreature sCreature = sent as SCreature;
                    if (sCreature != null)
                        card = sCreature.SCard;
                }
                if (card == null)
                {
                    SLaneEnchantment sEnchantment = sent as SLaneEnchantment;
                    if (sEnchantment != null)
                        card = sEnchantment.SCard;
                }

                SPlayer player = context.sgame.GetPlayer(sent.GetPlayerIdx(context.sgame));
                if (XDebug.Verify(player != null)
                    && XDebug.Verify(card != null))
                    return (player.Graveyard.Contains(card)) ? 1 : 0;
            }

            return 0;
        }
    }
    /// <summary>
    /// Returns the graveyard cards that sit after the given card in its owner's graveyard, walking
    /// from the last entry back toward the card. A non-card entity, a missing owner or a card not
    /// in the graveyard gives an empty array.
    /// </summary>
    [Preserve]
    class EvalPropertyGraveyardCardsAbove : EvalUnaryBase<ISEntity, IEnumerable<ISEntity>>
    {
        public override TriggerSet TriggerFlags { get { return new TriggerSet(Trigger.PropertyChanged); } }
        public override TargetFlagSet TargetFlags { get { return Subexpression.TargetFlags & TargetFlagPreset.AnyRelation | TargetFlag.Graveyard; } }

        private EvalPropertyGraveyardCardsAbove() : base(null) { }
        public EvalPropertyGraveyardCardsAbove(IEval<ISEntity> subexpression)
            : base(subexpression)
        { }

        public override IEnumerable<ISEntity> Evaluate(ref SActivationContext context)
        {
            ISEntity sent = Subexpression.Evaluate(ref context);

            if (sent != null)
            {
                SPlayer player = context.sgame.GetPlayer(sent.GetPlayerIdx(context.sgame));
                SCard card = sent as SCard;

                if (XDebug.Verify(player != null) && card != null)
                {
                    // IndexOf gives -1 when the card is absent, which the check below turns into
                    // the empty result.
                    int idx = player.Graveyard.IndexOf(card);

                    if (idx >= 0)
                        return InternalEvaluate(player.Graveyard, idx);
                }
            }

            return new ISEntity[0];
        }

        /// <summary>
        /// Walks from the last index down to just above the card's index. For a 5-card graveyard
        /// with the card at index 1, it yields indices 4, 3 and 2; a card at the last index yields
        /// nothing. Being an iterator, it reads the graveyard only when enumerated.
        /// </summary>
        private IEnumerable<ISEntity> InternalEvaluate(SGraveyard graveyard, int index)
        {
            for (int ii = graveyard.Count - 1; (ii > index) && (ii >= 0); --ii)
            {
                yield return graveyard.At(ii);
            }
        }
    }

    /// <summary>
    /// Returns the Values collection of the ability produced by the subexpression.
    /// </summary>
    [Preserve]
    class EvalPropertyAbilityValues : EvalUnaryBase<SCardAbility, IEnumerable<AbilityValue>>
    {
        private EvalPropertyAbilityValues() : base(null) { }
        public EvalPropertyAbilityValues(IEval<SCardAbility> subexpression)
            : base(subexpression)
        { }

        public override IEnumerable<AbilityValue> Evaluate(ref SActivationContext context)
        {
            return Subexpression.Evaluate(ref context).Values;
        }
    }

    /// <summary>
    /// Evaluates an ability value as a long, passing the current activation context through to
    /// AbilityValue.EvaluateLong, so the result can depend on the activation.
    /// </summary>
    [Preserve]
    class EvalAbilityValueLong : EvalUnaryBase<AbilityValue, long>
    {
        private EvalAbilityValueLong() : base(null) { }
        public EvalAbilityValueLong(IEval<AbilityValue> subexpression)
            : base(subexpression)
        { }

        public override long Evaluate(ref SActivationContext context)
        {
            return Subexpression.Evaluate(ref context).EvaluateLong(ref context);
        }
    }
    /// <summary>
    /// String counterpart of EvalAbilityValueLong, delegating to AbilityValue.EvaluateString with
    /// the same context.
    /// </summary>
    [Preserve]
    class EvalAbilityValueString : EvalUnaryBase<AbilityValue, string>
    {
        private EvalAbilityValueString() : base(null) { }
        public EvalAbilityValueString(IEval<AbilityValue> subexpression)
            : base(subexpression)
        { }

        public override string Evaluate(ref SActivationContext context)
        {
            return Subexpression.Evaluate(ref context).EvaluateString(ref context);
        }
    }
}

/*
 * Supplies a different FX target when the source entity is a PlayerModifier with a live ability
 * whose GUID matches TargetAbilityGuid. The ability's value at index 2 is evaluated as an integer
 * in an activation context for the matching SGame entity. The result is looked up as an IID among
 * the controller's objects and wrapped in an FxEntity. Any miss along the way logs a warning and
 * falls back to the base class's target.
 */
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class FxImperativeBell : FxPersistentParamOverride
    {
        private const int AbilityValueIndex = 2;
        private static readonly GUID TargetAbilityGuid = new GUID(823115443571267222);
        
        protected override FxEntity GetTarget(FxRoot fxRoot)
        {
            PlayerModifier sourcePlayerModifier = fxRoot.FxParams.Source.Entity as PlayerModifier;
            if (sourcePlayerModifier != null)
            {
                // Abilities are scanned in order, and the break below ends the scan at the first
                // matching live ability, whether or not it produced a target.
                foreach (SCardAbility sCardAbility in sourcePlayerModifier.Abilities.GetAbilities(sourcePlayerModifier.CardData))
                {
                    if (sCardAbility.Data.guid == TargetAbilityGuid && sCardAbility.IsAlive)
                    {
                        if (ListExtensions.IsValidIdx(sCardAbility.Values, AbilityValueIndex))
                        {
                            ISEntity sSourcePlayerModifier = SceneSingleton<GameController>.Instance.SGame.GetEntity(
                                sourcePlayerModifier.Iid);
                            if (sSourcePlayerModifier != null)
                            {
                                SActivationContext cx = 
                                    new SActivationContext(SceneSingleton<GameController>.Instance.SGame, 
                                        sSourcePlayerModifier);
                                // The value is evaluated against the context rather than read
                                // directly, and the int result is reinterpreted as an unsigned
                                // IID.
                                int iid = sCardAbility.Values[AbilityValueIndex].EvaluateInteger(ref cx);
                                Entity iidTarget = SceneSingleton<GameController>.Instance.TryGetObject<Entity>(new IID((uint)iid));
                                if (iidTarget != null)
                                {
                                    return new FxEntity(iidTarget);
                                }
                                XDebug.LogWarning("Failed to ImperativeBell target from iid: {0}", iid);
                            }
                            else
                            {
                                XDebug.LogWarning("Failed to ImperativeBell ssourcePlayerModifier from iid: {0}", sourcePlayerModifier.Iid);                                    
                            }
                            
                        }
                        else
                        {
                            XDebug.LogWarning("Failed to ImperativeBell target iid from values. values index: {0} is invalid",
                                AbilityValueIndex);                            
                        }
                        break;
                    }
                }
            }
            // Reached when the source isn't a PlayerModifier, no matching live ability exists, or
            // any lookup failed.
            return base.GetTarget(fxRoot);
        }
    }
}

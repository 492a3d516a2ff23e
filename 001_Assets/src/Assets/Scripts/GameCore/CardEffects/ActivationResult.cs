/*
 * Carries the outcome of a card effect activation as bit flags in Type plus an optional error
 * message. Each boolean property reads or writes one flag of Type, so several outcomes, such as
 * NoTargets together with a stealth flag, can be held at once. SetError is the one member that
 * turns a result into a failure.
 */
namespace BrisaTec.Ccg
{
    public struct ActivationResult
    {
        public ActivationResultType Type;

        public string Error;

        public ActivationResult(ActivationResultType type, string error = null)
        {
            Type = type;
            Error = error;
        }

        /// <summary>
        /// True when any bit of flag is set in Type, so a flag value made of several bits matches
        /// if just one of its bits is present.
        /// </summary>
        private bool HasFlag(ActivationResultType flag)
        {
            return (Type & flag) != 0;
        }

        /// <summary>
        /// Sets or clears only the bits of flag and leaves every other bit of Type as it was.
        /// </summary>
        private void SetFlag(ActivationResultType flag, bool value)
        {
            if (value)
            {
                Type |= flag;
            }
            else
            {
                Type &= ~flag;
            }
        }

        public bool HadStealth { get => HasFlag(ActivationResultType.HasStealth); set => SetFlag(ActivationResultType.HasStealth, value); }
        public bool NoTargets { get => HasFlag(ActivationResultType.NoTargets); set => SetFlag(ActivationResultType.NoTargets, value); }
        public bool CantTarget { get => HasFlag(ActivationResultType.CantTarget); set => SetFlag(ActivationResultType.CantTarget, value); }
        public bool Invulnerable { get => HasFlag(ActivationResultType.Invulnerable); set => SetFlag(ActivationResultType.Invulnerable, value); }
        public bool Zero { get => HasFlag(ActivationResultType.Zero); set => SetFlag(ActivationResultType.Zero, value); }
        public bool Warded { get => HasFlag(ActivationResultType.Warded); set => SetFlag(ActivationResultType.Warded, value); }
        public bool Fizzled { get => HasFlag(ActivationResultType.Fizzled); set => SetFlag(ActivationResultType.Fizzled, value); }
        public bool IsAbilityRevealedToLocalPlayer { get => HasFlag(ActivationResultType.IsAbilityRevealedToLocalPlayer); set => SetFlag(ActivationResultType.IsAbilityRevealedToLocalPlayer, value); }
        public bool Success { get => HasFlag(ActivationResultType.Success); set => SetFlag(ActivationResultType.Success, value); }
        public bool Destroyed { get => HasFlag(ActivationResultType.Destroyed); set => SetFlag(ActivationResultType.Destroyed, value); }

        /// <summary>
        /// Clears Success and sets Error in one step, e.g. Type = Success | NoTargets becomes
        /// NoTargets | Error. The message replaces any earlier one.
        /// </summary>
        public void SetError(string error)
        {
            Type &= ~ActivationResultType.Success;
            Type |= ActivationResultType.Error;
            Error = error;
        }
    }
}

namespace BrisaTec.Ccg
{
	/// <summary>
	/// What an ability activation did (flags, several may be set at once).
	/// </summary>
	[System.Flags]
	public enum ActivationResultType
	{
		Zero = 0,
		Success = 1 << 0,
		Error = 1 << 1,
		NoTargets = 1 << 2,
		CantTarget = 1 << 3,
		Invulnerable = 1 << 4,
		Warded = 1 << 5,
		Fizzled = 1 << 6,
		HasStealth = 1 << 7,
		IsAbilityRevealedToLocalPlayer = 1 << 8,
		Destroyed = 1 << 9,
		GameOver = 1 << 10,
		Blocked = 1 << 11,
		DefaultFailed = Error | NoTargets | CantTarget | Fizzled,
	}
}

namespace BrisaTec.Ccg
{
	/// <summary>
	/// How the effects of an ability follow one another: all of them, or stopping after the first that fails or succeeds.
	/// </summary>
	public enum AbilityCascadeType
	{
		All,
		StopOnFailure,
		StopOnSuccess,
	}
}

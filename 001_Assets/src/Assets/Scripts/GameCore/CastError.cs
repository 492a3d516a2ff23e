namespace BrisaTec.Ccg
{
	/// <summary>
	/// Why a card cannot be played (None when it can).
	/// </summary>
	public enum CastError
	{
		None,
		OwnerCantPlay,
		InternalError,
	}
}

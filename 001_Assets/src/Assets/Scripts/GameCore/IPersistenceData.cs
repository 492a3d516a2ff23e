namespace BrisaTec.Ccg
{
	/// <summary>Player data that is stored on its own (a row of its own in the saved data).</summary>
	public interface IPersistenceData
	{
	}
}

namespace BrisaTec.Ccg
{
	/// <summary>Stored player data that carries the number of its last write, so that an older copy never replaces a newer one.</summary>
	public interface ISequencedPersistenceData : IPersistenceData
	{
		long PersistenceSequenceNumber { get; set; }
	}
}

namespace BrisaTec.Ccg
{
	/// <summary>A language whose string tables changed on the server: the hashes of its tables to load.</summary>
	public class DirtyLanguageTableRecord
	{
		public readonly string Language;
		public readonly string BaseHash;
		public readonly string WorldHash;
		public readonly string ServerHash;

		public DirtyLanguageTableRecord(string language, string baseHash, string worldHash, string serverHash)
		{
			Language = language;
			BaseHash = baseHash;
			WorldHash = worldHash;
			ServerHash = serverHash;
		}
	}
}

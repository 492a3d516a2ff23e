namespace BrisaTec.Ccg
{
	/// <summary>How a collection changed.</summary>
	public enum CollectionChangeType
	{
		Add,
		Remove,
		Reset,
	}
}

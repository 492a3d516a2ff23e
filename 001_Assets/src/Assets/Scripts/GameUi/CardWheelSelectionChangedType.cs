namespace BrisaTec.Ccg
{
	/// <summary>How the card wheel's underlying collection changed.</summary>
	public enum CardWheelSelectionChangedType
	{
		Add,
		Remove,
		Reset,
	}
}

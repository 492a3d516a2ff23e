namespace BrisaTec.Ccg
{
	/// <summary>What a store item is bought with.</summary>
	public enum Currency
	{
		Gold,
		Mythril,
		RealMoney,
	}
}

namespace BrisaTec.Ccg
{
	/// <summary>The values that a DynamicValue aggregates; numbered from 0 without gaps (DynamicValue.Values is indexed by them).</summary>
	public enum DynamicValueType
	{
		None = 0,
		Attack,
		Health,
	}
}

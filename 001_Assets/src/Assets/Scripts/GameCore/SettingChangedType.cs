namespace BrisaTec.Ccg
{
	/// <summary>What happened to a game setting.</summary>
	public enum SettingChangedType
	{
		/// <summary>The setting took a new value.</summary>
		Set,
		/// <summary>The setting went back to its default.</summary>
		Reset,
	}
}

namespace Moona
{
	/// <summary>A Moona audio object that plays for a known time.</summary>
	public interface MPlayable
	{
		/// <summary>Seconds the object plays for.</summary>
		float Length { get; }
	}
}

/// <summary>Moona audio: settings of one played instance of a sound.</summary>
public class MInstanceParameters
{
	public float Volume = 1f;
	public float Pitch = 1f;
	public float Delay;
}

/// <summary>The render layers the client puts objects on: Default, and AboveOverlay for what shows over the darkened screen.</summary>
public static class Layers
{
	public const int Default = 0;
	public const int AboveOverlay = 8;
}

namespace BrisaTec.Ccg
{
	/// <summary>The mouse buttons by the number Input.GetMouseButton* takes.</summary>
	public enum MouseButton
	{
		Left = 0,
		Right = 1,
		Middle = 2,
	}
}

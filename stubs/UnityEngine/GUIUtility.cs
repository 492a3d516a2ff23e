// Stand-in for Unity's immediate-mode GUI types (GUIUtility, Event, EventType): the clipboard is kept in memory, and headless there are no GUI events.
namespace UnityEngine
{
	public static class GUIUtility
	{
		public static string systemCopyBuffer { get; set; } = string.Empty;
	}

	public enum EventType
	{
		ScrollWheel = 6
	}

	public class Event
	{
		// No GUI event is being handled, as Unity outside OnGUI.
		public static Event current { get { return null; } }

		public EventType type { get; set; }
		public Vector2 delta { get; set; }
	}
}

namespace BrisaTec.Ccg
{
	/// <summary>A filter of editor cards: the flags of the cards shown and the text searched for.</summary>
	public class FilterInfo
	{
		public EditorFilterFlags FilterFlags;
		/// <summary>Shown cards have this in their (localized) name; null or empty for all.</summary>
		public string SearchString;
		/// <summary>Developer search: shown cards have this in their internal name or id; empty for all.</summary>
		public string dbgSearchString;
	}
}

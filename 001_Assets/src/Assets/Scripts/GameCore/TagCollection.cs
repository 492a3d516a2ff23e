using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>Tests on a set of tags (a card's, an ability's).</summary>
	public static class TagCollection
	{
		/// <summary>The set holds every one of the tags (no tags: true).</summary>
		public static bool HasTags( HashSet<string> tagSet, string[] tags )
		{
			if ( tags == null || tags.Length == 0 )
			{
				return true;
			}
			return tagSet != null && tagSet.IsSupersetOf( tags );
		}
	}
}

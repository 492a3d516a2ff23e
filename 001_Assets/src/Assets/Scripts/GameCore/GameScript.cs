using System;

namespace BrisaTec.Ccg
{
	/// <summary>The checks that game scripts make of the game they run in.</summary>
	public static class GameScript
	{
		/// <summary>
		/// A condition context names the kinds of match that a script counts in (MatchType names, separated by commas or
		/// spaces, any case); an empty one counts in every match.
		/// </summary>
		public static bool MatchesConditionContext(MatchType matchType, string conditionContext)
		{
			if (string.IsNullOrWhiteSpace(conditionContext))
			{
				return true;
			}
			foreach (string name in conditionContext.Split(new[] { ',', ' ', ';', '|' }, StringSplitOptions.RemoveEmptyEntries))
			{
				MatchType contextType;
				if (Enum.TryParse(name, true, out contextType) && contextType == matchType)
				{
					return true;
				}
				XDebug.Verify(Enum.TryParse(name, true, out contextType), "GameScript: unknown condition context {0}", name);
			}
			return false;
		}
	}
}

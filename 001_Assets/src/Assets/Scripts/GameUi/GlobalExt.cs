namespace BrisaTec.Ccg
{
	/// <summary>Which side a relation between two players stands on.</summary>
	public static class GlobalExt
	{
		/// <summary>The player itself or a teammate.</summary>
		public static bool IsRelationFriendly(Relation relation)
		{
			return relation == Relation.Owner || relation == Relation.Ally;
		}

		/// <summary>An opponent or an opponent's teammate.</summary>
		public static bool IsRelationHostile(Relation relation)
		{
			return relation == Relation.Opponent || relation == Relation.OpponentAlly;
		}
	}
}

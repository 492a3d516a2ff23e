namespace BrisaTec.Ccg
{
	/// <summary>Which side a relation between two players stands on.</summary>
	public static class GlobalExt
	{
		/// <summary>The player itself or a teammate.</summary>
		public static bool IsRelationFriendly(this Relation relation)
		{
			return relation == Relation.Owner || relation == Relation.Ally;
		}

		/// <summary>An opponent or an opponent's teammate.</summary>
		public static bool IsRelationHostile(this Relation relation)
		{
			return relation == Relation.Opponent || relation == Relation.OpponentAlly;
		}
	}
}

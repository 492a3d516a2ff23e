namespace BrisaTec.Ccg
{
	/// <summary>The colour of mana that an entity's effects give or take: its card's burn colour (clear for none).</summary>
	static class ManaColour
	{
		public static ManaType Of( ISEntity entity )
		{
			var cardData = entity != null ? entity.CardData : null;
			return cardData != null && cardData != CardData.Invalid ? cardData.burn : ManaType.Clear;
		}
	}
}

using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>What a deck of the client (Deck) and a deck as stored (DbDeck) both answer.</summary>
	public interface IDeck
	{
		uint Count { get; }
		bool IsPhantom { get; }
		bool IsStandardLegal { get; }
		uint CardColorFlags { get; }
		uint GetCardCount(GUID cardguid);
		uint AddCard(GUID cardguid, uint num, bool limitByRarity = true);
	}
}

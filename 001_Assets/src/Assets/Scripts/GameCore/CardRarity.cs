/*
 * Card rarities from Common to Epic; Max follows the last one.
 */
namespace BrisaTec.Ccg
{
	public enum CardRarity
	{
		Common,
		Uncommon,
		Rare,
		Epic,
		Max,
	}
}

/*
 * The card sets; CardSetData puts both in the current rotation.
 */
namespace BrisaTec.Ccg
{
	public enum CardSet
	{
		Core,
		CorePurple,
	}
}

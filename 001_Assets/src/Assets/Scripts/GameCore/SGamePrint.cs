using System.Text;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// SGame's print as GamePerformer calls it on a checksum mismatch: the whole state, from a zero seed.
	/// </summary>
	public partial class SGame
	{
		public uint Print( StringBuilder strb )
		{
			return Print( strb, 0 );
		}
	}
}

using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The paths and powers of the card set, gathered as it is read.</summary>
	public partial class CardDatabase
	{
		[NonSerialized]
		[OmitFromChecksum]
		public RelicsData Relics = new RelicsData();

		partial void postProcessCard(CardData cardData)
		{
			Relics.PostProcess(cardData);
		}
	}
}

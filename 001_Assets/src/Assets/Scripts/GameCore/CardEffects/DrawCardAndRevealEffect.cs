namespace BrisaTec.Ccg
{
	/// <summary>The target player draws the ability's number of cards (one when it gives none) and shows them to every player.</summary>
	class DrawCardAndRevealEffect : DrawCardEffect
	{
		protected override void OnDrawn( ref SActivationContext context, SCard card )
		{
			card.RevealCardFaceAll( context.sgame );
		}
	}
}

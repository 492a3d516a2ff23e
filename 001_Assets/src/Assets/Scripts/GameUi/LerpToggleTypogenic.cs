using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>Fades a TypogenicText in (on) and out (off) as the toggle lerps, up to the text's own alpha.</summary>
	public class LerpToggleTypogenic : LerpToggle
	{
		public TypogenicText Text;

		private bool hasColorOn;
		private Color colorOn;

		protected override void UpdateAffected()
		{
			if (Text == null)
				Text = GetComponent<TypogenicText>();

			if (XDebug.Verify(Text != null))
			{
				if (!hasColorOn)
				{
					colorOn = Text.ColorTopLeft;
					hasColorOn = true;
				}

				var color = colorOn;
				color.a = Mathf.Lerp(0.0f, colorOn.a, conversionProportion);
				Text.SetColor(color);
			}
		}
	}
}

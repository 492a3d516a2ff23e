using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>Fades a TypogenicText in (on) and out (off) as the toggle lerps, up to the text's own alpha.</summary>
	public class LerpToggleTypogenic : LerpToggle
	{
		public TypogenicText Text;

		private bool hasColorOn;
		private Color colorOn;

		/// <summary>Takes the text (its own, if none is set) and its colour now as the colour when on.</summary>
		public void Initialize()
		{
			if (Text == null)
				Text = GetComponent<TypogenicText>();

			if (XDebug.Verify(Text != null))
			{
				colorOn = Text.ColorTopLeft;
				hasColorOn = true;
			}
		}

		protected override void UpdateAffected()
		{
			if (!hasColorOn)
				Initialize();

			if (hasColorOn)
			{
				var color = colorOn;
				color.a = Mathf.Lerp(0.0f, colorOn.a, conversionProportion);
				Text.SetColor(color);
			}
		}
	}
}

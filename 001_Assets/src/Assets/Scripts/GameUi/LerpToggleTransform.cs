using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>Moves its object between PositionOff (off) and PositionOn (on) as the toggle lerps.</summary>
	public class LerpToggleTransform : LerpToggleBase
	{
		public Vector3 PositionOff;
		public Vector3 PositionOn;

		protected override void UpdateAffected()
		{
			transform.position = Vector3.Lerp(PositionOff, PositionOn, conversionProportion);
		}
	}
}

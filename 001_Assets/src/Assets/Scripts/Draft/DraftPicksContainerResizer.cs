using BrisaTec;
using UnityEngine;

/// <summary>
/// Changes various properties based on a 0f - 1f lerp range based on whether or not the toggle is on.
/// </summary>
public class DraftPicksContainerResizer : LerpToggleBase
{
	/// <summary>
	/// The rect transform to manage during the lerp.
	/// </summary>
	public RectTransform RectTransform;
	/// <summary>
	/// If isOn == true, the size delta to use. Otherwise the size delta will be set to sizeDeltaOff.
	/// </summary>
	public Vector2 sizeDeltaOn;
	/// <summary>
	/// If isOn == false, the size delta to use. Otherwise the size delta will be set to sizeDeltaOn.
	/// </summary>
	public Vector2 sizeDeltaOff;

	/// <summary>
	/// Called when properties on the toggleable object need to be updated.
	/// </summary>
	protected override void UpdateAffected()
	{
		if (XDebug.Verify(RectTransform != null))
		{
			RectTransform.sizeDelta = Vector2.Lerp(sizeDeltaOff, sizeDeltaOn, conversionProportion);
		}
	}
}

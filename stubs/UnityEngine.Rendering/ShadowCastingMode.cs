// Stand-in for Unity's UnityEngine.Rendering.ShadowCastingMode: whether a renderer casts shadows.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
		On,
		TwoSided,
		ShadowsOnly
	}
}

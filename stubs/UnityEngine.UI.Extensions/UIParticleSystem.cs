// Stand-in for the Unity UI Extensions package's UnityEngine.UI.Extensions.UIParticleSystem: a UI graphic showing the particle system beside it, kept and not drawn.
namespace UnityEngine.UI.Extensions
{
	public class UIParticleSystem : MaskableGraphic
	{
	}
}

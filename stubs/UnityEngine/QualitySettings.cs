// Stand-in for Unity's UnityEngine.QualitySettings and its enums: the settings are kept and change nothing drawn.
namespace UnityEngine
{
	public enum AnisotropicFiltering
	{
		Disable,
		Enable,
		ForceEnable
	}

	public enum ShadowQuality
	{
		Disable,
		HardOnly,
		All
	}

	public enum ShadowResolution
	{
		Low,
		Medium,
		High
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
		public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
		public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
		public static bool softParticles { get; set; }
	}
}

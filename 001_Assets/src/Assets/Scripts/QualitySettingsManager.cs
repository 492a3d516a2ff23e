using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class QualitySettingsManager : GlobalSingleton<QualitySettingsManager>
    {
        const AntiAliasLevelT defaultAntiAliasLevel = AntiAliasLevelT.Disabled;
        const AnisoLevelT     defaultAnisoLevel     = AnisoLevelT.ForceOn;
        const ShadowQualityT  defaultShadowQuality  = ShadowQualityT.High;
        const bool            defaultSoftParticles  = false;

        private AntiAliasLevelT antiAliasLevel;
        public AntiAliasLevelT AntiAliasLevel
        {
            get
            {
                return antiAliasLevel;
            }
            set
            {
                antiAliasLevel = value;
                PlayerPrefs.SetInt("AntiAliasLevel", (int)antiAliasLevel);
            }
        }

        private AnisoLevelT anisoLevel;
        public AnisoLevelT AnisoLevel
        {
            get
            {
                return anisoLevel;
            }
            set
            {
                anisoLevel = value;
                PlayerPrefs.SetInt("AnisoLevel", (int)anisoLevel);
            }
        }

        private ShadowQualityT shadowQuality;
        public ShadowQualityT ShadowQuality
        {
            get
            {
                return shadowQuality;
            }
            set
            {
                shadowQuality = value;
                PlayerPrefs.SetInt("ShadowQuality", (int)shadowQuality);
            }
        }

        private bool softParticles;
        public bool SoftParticles
        {
            get
            {
                return softParticles;
            }
            set
            {
                softParticles = value;
                PlayerPrefs.SetInt("SoftParticles", softParticles ? 1 : 0);
            }
        }

        private DpiLevelT dpiLevel;
        public DpiLevelT DpiLevel
        {
            get
            {
                return dpiLevel;
            }
            set
            {
                dpiLevel = value;
                PlayerPrefs.SetInt("DpiLevel", (int)dpiLevel);
            }
        }

        public event System.Action QualitySettingsChangedEvent;

        private bool initialized;
        private int defaultVSyncCount = 1;

        private Camera[] cameraArray;

        public static bool IsNativeResolutionAtStandardDpi()
        {
            bool isStandardDpi = true;

            return isStandardDpi;
        }

        public static DpiLevelT GetDefaultDpiLevel()
        {
#if UNITY_ANDROID
            return DpiLevelT.Low;
#else
            return DpiLevelT.High;
#endif
        }

        public void Init()
        {
            if (initialized)
                return;

            initialized = true;

            int antiAliasLevelInt = PlayerPrefs.GetInt("AntiAliasLevel", (int)defaultAntiAliasLevel);
            if (System.Enum.IsDefined(typeof(AntiAliasLevelT), antiAliasLevelInt))
            {
                antiAliasLevel = (AntiAliasLevelT)antiAliasLevelInt;
            }

            int anisoLevelInt = PlayerPrefs.GetInt("AnisoLevel", (int)defaultAnisoLevel);
            if (System.Enum.IsDefined(typeof(AnisoLevelT), anisoLevelInt))
            {
                anisoLevel = (AnisoLevelT)anisoLevelInt;
            }

            int shadowQualityInt = PlayerPrefs.GetInt("ShadowQuality", (int)defaultShadowQuality);
            if (System.Enum.IsDefined(typeof(ShadowQualityT), shadowQualityInt))
            {
                shadowQuality = (ShadowQualityT)shadowQualityInt;
            }

            softParticles = PlayerPrefs.GetInt("SoftParticles", defaultSoftParticles ? 1 : 0) != 0;

            dpiLevel = GetDefaultDpiLevel();
            int dpiLevelInt = PlayerPrefs.GetInt("DpiLevel", (int)dpiLevel);
            if (System.Enum.IsDefined(typeof(DpiLevelT), dpiLevelInt))
            {
                dpiLevel = (DpiLevelT)dpiLevelInt;
            }

            defaultVSyncCount = QualitySettings.vSyncCount;

            applyQualitySettings();
        }

        public void Start()
        {
            Init();
        }

        public void Update()
        {
            if (applyQualitySettings())
            {
                if (QualitySettingsChangedEvent != null)
                {
                    QualitySettingsChangedEvent();
                }
            }
        }

        public bool applyQualitySettings()
        {
            bool qualityChanged = false;

            int antiAliasing = (AntiAliasLevel == AntiAliasLevelT.MSAAx2) ? 2 :
                                (AntiAliasLevel == AntiAliasLevelT.MSAAx4) ? 4 : 0;

            if (QualitySettings.antiAliasing != antiAliasing)
            {
                QualitySettings.antiAliasing = antiAliasing;
                qualityChanged = true;
            }

            AnisotropicFiltering anisoLevel = (AnisoLevel == AnisoLevelT.PerTexture) ? AnisotropicFiltering.Enable :
                                              (AnisoLevel == AnisoLevelT.ForceOn) ? AnisotropicFiltering.ForceEnable : AnisotropicFiltering.Disable;

            if (QualitySettings.anisotropicFiltering != anisoLevel)
            {
                QualitySettings.anisotropicFiltering = anisoLevel;
                qualityChanged = true;
            }

            UnityEngine.ShadowQuality shadowQuality = (ShadowQuality == ShadowQualityT.High) ? UnityEngine.ShadowQuality.All :
            							  (ShadowQuality == ShadowQualityT.Disabled) ? UnityEngine.ShadowQuality.Disable : UnityEngine.ShadowQuality.HardOnly;

            if (QualitySettings.shadows != shadowQuality)
            {
                QualitySettings.shadows = shadowQuality;
                qualityChanged = true;
            }

            ShadowResolution shadowResolution = (ShadowQuality == ShadowQualityT.High) ? ShadowResolution.High : ShadowResolution.Medium;
            if (QualitySettings.shadowResolution != shadowResolution)
            {
                QualitySettings.shadowResolution = shadowResolution;
                qualityChanged = true;
            }

            if (QualitySettings.softParticles != SoftParticles)
            {
                QualitySettings.softParticles = SoftParticles;
                qualityChanged = true;
            }

            DepthTextureMode depthTextureMode = SoftParticles ? DepthTextureMode.Depth : DepthTextureMode.None;
            int cameraCount = Camera.allCamerasCount;
            if (cameraArray == null || cameraCount > cameraArray.Length)
            {
                cameraArray = new Camera[cameraCount];
            }

            Camera.GetAllCameras(cameraArray);
            for (int i = 0; i < cameraCount; ++i)
            {
                Camera camera = cameraArray[i];
                if (camera.depthTextureMode != depthTextureMode)
                {
                    camera.depthTextureMode = depthTextureMode;
                    qualityChanged = true;
                }
            }

#if UNITY_ANDROID
            int vSyncCount = defaultVSyncCount;            
            if (QualitySettings.vSyncCount != vSyncCount)
            {
                QualitySettings.vSyncCount = vSyncCount;
                qualityChanged = true;
            }
#endif
            
            return qualityChanged;
        }
    }
}

/*
 * Holds rendering options for named quality levels. Each name in SettingLevels maps to a Data
 * record of global, ocean and image-effect options. SetQualityLevel picks the current name and
 * adds a default Data if that name is new. CurrentSettings returns the Data for the current name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameGraphics
{
    public class GraphicsSettings
    {
        public enum TargetFps
        {
            Fps30 = 30,
            Fps60 = 60
        }

        public enum GeneralDownsample
        {
            Native = 0,
            Downsample2x2,
            Downsample4x4
        }

        /// <summary>
        /// Each value equals its sample count, and 1 means no multisampling.
        /// </summary>
        public enum AntiAliasing
        {
            None = 1,
            Multisampling2x = 2,
            Multisampling4x = 4,
            Multisampling8x = 8
        }

        public enum OceanRTSize
        {
            Full,
            Half
        }

        /// <summary>
        /// Buoyancy skips its update while Time.timeScale is at or below this value.
        /// </summary>
        public const float TimeScaleUIMode = 0.001f;
        public const float DefaultTimeScale = 1.0f;

        public class Data
        {
            // GLOBAL
            public AntiAliasing GeneralAntiAliasing = AntiAliasing.None;
            public TargetFps GeneralTargetFps = TargetFps.Fps30;
            public GeneralDownsample GeneralDownsample;

            // OCEAN
            public bool OceanReflectionOverride;
            /// <summary>
            /// -1 has every bit set, so all layers are included.
            /// </summary>
            public int OceanReflectionLayerMask = -1;
            public OceanRTSize OceanRTSize = OceanRTSize.Half;

            // IMAGE EFFECTS
            public bool PostProcessEnabled = true;
            public ImageEffects.Downsample ImageEffectsDownsample = ImageEffects.Downsample.Downsample2x2;
            public ImageEffects.BlurFilter ImageEffectsBlurFilter = ImageEffects.BlurFilter.Gaussian13x13;
            public bool BloomEnabled = true;
            public bool DoFEnabled = true;
            public bool DoFENearMiddleBlurEnabled = true;
            public bool DirtyLenseEnabled = true;
            public bool ColorGradingEnabled = true;
        }

        public Data CurrentSettings
        {
            get
            {
                Data currLevelData;
                // Returns null if the name has no entry; the Dictionary throws on a null key, so
                // SetQualityLevel must be called before this getter is read.
                SettingLevels.TryGetValue(_currentLevel, out currLevelData);

                if (Application.isPlaying)
                {
                }

                return currLevelData;
            }
        }

        public Dictionary<string, Data> SettingLevels = new Dictionary<string, Data>();
        private string _currentLevel;

        public GraphicsSettings()
        {
        }

        public void SetQualityLevel(string level)
        {
            _currentLevel = level;

            Data data;
            // Adds a default entry for a new name, so CurrentSettings returns a non-null Data once
            // this has run.
            if (!SettingLevels.TryGetValue(_currentLevel, out data))
            {
                data = new Data();
                SettingLevels[_currentLevel] = data;
            }
        }
    }
}

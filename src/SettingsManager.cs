/*
 * Holds the game's user options as static fields, reads them from a JSON file under the persistent
 * data path and writes them back. Init sets the file path, lists the screen resolutions and then
 * loads. Loading either applies each stored value through its setter or, when there is no file,
 * applies defaults and writes a new file. Each setter stores its value and pushes it to Unity's
 * quality or screen settings, the audio manager, the stats panel or an event. A setter saves only
 * when its second argument is true. Numbered options are kept as indices into the name, volume and
 * color arrays declared here.
 */
using System.IO;
using UnityEngine;

namespace balmy
{
    public class SettingsManager
    {
        /// <summary>
        /// Set by any loader that finds its key missing, so LoadSettings rewrites the file once
        /// with every key present; nothing in this class sets it back to false.
        /// </summary>
        static bool saveSettingsAfterLoad = false;
        private static string settingsPath;
        /// <summary>
        /// Parsed contents of the file from the last LoadSettings; the loaders read their keys from
        /// it, so it must be assigned before they run.
        /// </summary>
        public static JSONObject settingsObject;

        /// <summary>
        /// Indexed by windowModeSetting: 0 is fullscreen and 1 is windowed, matching the two cases
        /// in SetWindowMode.
        /// </summary>
        public static string[] windowModeSettingNames = new string[2] { "FULLSCREEN", "WINDOWED" };
        public static int windowModeSetting = 0;
        public static int windowModeDefaultSetting = 0;

        /// <summary>
        /// Filled by SetupResolutions from Screen.resolutions; resolutionStrings holds one label
        /// per entry at the same index, formatted like "1920x1080 (60Hz)".
        /// </summary>
        public static Resolution[] resolutions;
        public static string[] resolutionStrings;
        /// <summary>
        /// Kept only in memory: SaveSettings writes no resolution key, so LoadSettings does not
        /// restore it.
        /// </summary>
        public static int resolutionSettingIndex;

        public static bool vSyncEnabled = false;
        /// <summary>
        /// In the on/off options here, the default index is 0 when the default is true and 1 when
        /// it is false; for example, VSync defaults to off at index 1.
        /// </summary>
        public const int vSyncDefaultSettingIndex = 1;
        public const bool vSyncDefaultSetting = false;

        public static bool bloomEnabled = true;
        public const int bloomDefaultSettingIndex = 0;
        public const bool bloomDefaultSetting = true;

        public static bool shadowsEnabled = true;
        public const int shadowsDefaultSettingIndex = 0;
        public const bool shadowsDefaultSetting = true;

        /// <summary>
        /// Volume settings are indices 0 to 10 into volumeSettings and volumeSettingNames, and the
        /// float fields below hold the levels looked up from them. The start value 6 matches
        /// volumeMaster's 0.9, while the default index 5 gives 0.875.
        /// </summary>
        public static int volumeMasterSetting = 6;
        public const int volumeMasterDefaultSettingIndex = 5;
        /// <summary>
        /// Index 0 is silence, and indices 1 to 10 rise in steps of 0.025 from 0.775 to 1, so the
        /// "50%" label at index 5 maps to 0.875.
        /// </summary>
        private static float[] volumeSettings = new float[11]
        {
            0f,
            0.775f,
            0.8f,
            0.825f,
            0.85f,
            0.875f,
            0.9f,
            0.925f,
            0.95f,
            0.975f,
            1f,
        };
        public static string[] volumeSettingNames = new string[11]
        {
            "MUTED",
            "10%",
            "20%",
            "30%",
            "40%",
            "50%",
            "60%",
            "70%",
            "80%",
            "90%",
            "100%"
        };
        public static int volumeSFXSetting = 10;
        public const int volumeSFXDefaultSettingIndex = 10;

        public static int volumeMusicSetting = 10;
        public const int volumeMusicDefaultSettingIndex = 10;

        /// <summary>
        /// Derived from the three indices by AudioSettingsChanged or AudioSettingsLoaded, and
        /// overwritten whenever either of them runs.
        /// </summary>
        public static float volumeMaster = 0.9f;
        public static float volumeSFX = 1f;
        public static float volumeMusic = 1f;

        public static bool performanceStatsEnabled = true;
        public const int performanceStatsDefaultSettingIndex = 0;
        public const bool performanceStatsDefaultSetting = true;
        /// <summary>
        /// Shared by SaveSettings and PerformanceStatsSettingsLoaded so that both use the same key.
        /// </summary>
        private const string performanceStatsFN = "performancestats";

        public static int mouseControlSchemeDefaultSettingIndex = 0;
        public static int mouseControlScheme = 0;

        public static int mouseJoystickColorDefaultSetting = 0;
        public static int mouseJoystickColorSetting = 0;
        /// <summary>
        /// Indexed by mouseJoystickColorSetting; valid indices are 0 to 4, and the default of 0
        /// gives white.
        /// </summary>
        public static Color[] mouseJoystickColorSettings = new Color[5]
        {
            Color.white,
            Color.black,
            Color.red,
            Color.green,
            Color.blue
        };

        public static int tagVisibilityFFADefaultSetting = 1;
        public static int tagVisibilityFFASetting = 1;
        public static int tagVisibilityTeamsDefaultSettting = 1;
        public static int tagVisibilityTeamsSetting = 1;
        /// <summary>
        /// Indexed by both tag visibility settings; the default of 1 for each means "ALWAYS".
        /// </summary>
        public static string[] tagVisibilityNames = new string[3]
        {
            "ONLY AT START",
            "ALWAYS",
            "NEVER"
        };


        /// <summary>
        /// Order matters: the path must be set before LoadSettings opens the file, and the
        /// resolution list must exist before anything calls SetResolution. Loading also uses
        /// AudioManager.instance and UI_PerformanceStats.instance, so both must already exist.
        /// </summary>
        public static void Init()
        {
            settingsPath = Application.persistentDataPath + "/UserSettings.json";
            SetupResolutions();
            LoadSettings();
        }

        public static void LoadSettings()
        {
            // When there is no file, the else branch applies defaults through the setters without
            // saving each one, then writes a single file.
            if (File.Exists(settingsPath))
            {
                string settingsString = null;
                // Reads the whole file as text; a key that is absent then comes back as null from
                // the JSONObject indexer, which each loader checks.
                using (FileStream stream = new FileStream(settingsPath, FileMode.Open))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        settingsString = reader.ReadToEnd();
                    }
                }
                settingsObject = new JSONObject(settingsString);

                // Each loader applies its stored value with saving turned off; any loader that
                // falls back to a default sets saveSettingsAfterLoad, so the missing keys are
                // added in one write below.
                WindowModeLoaded();
                VSyncSettingsLoaded();
                BloomsettingsLoaded();
                ShadowSettingsLoaded();
                AudioSettingsLoaded();
                PerformanceStatsSettingsLoaded();
                mouseControlSchemeLoaded();
                mouseJoystickColorLoaded();
                tagVisibilityLoaded();
                if (saveSettingsAfterLoad) SaveSettings();
            }
            else
            {
                SetVSyncEnabled(false, false);
                SetBloomEnabled(true, false);
                SetShadowsEnabled(true, false);
                // Volumes are set as indices here and then converted to levels together by
                // AudioSettingsChanged.
                volumeMasterSetting = volumeMasterDefaultSettingIndex;
                volumeSFXSetting = volumeSFXDefaultSettingIndex;
                volumeMusicSetting = volumeMusicDefaultSettingIndex;
                AudioSettingsChanged(false);
                SetPerformanceStatsEnabled(true, false);
                SetMouseControlScheme(mouseControlSchemeDefaultSettingIndex, false);
                SetMouseJoystickColor(mouseJoystickColorDefaultSetting, false);
                // Creates the file; window mode and tag visibility keep their field initial
                // values, which SaveSettings also writes.
                SaveSettings();
            }
        }

        public static void SaveSettings()
        {
            // Each call builds a fresh object from the current fields, so the file reflects what
            // is in memory, not the last loaded settingsObject.
            JSONObject settingsJSONObject = new JSONObject();
            settingsJSONObject.AddField("WindowMode", windowModeSetting);
            settingsJSONObject.AddField("VSync", vSyncEnabled);
            settingsJSONObject.AddField("Bloom", bloomEnabled);
            settingsJSONObject.AddField("Shadows", shadowsEnabled);
            settingsJSONObject.AddField("VolumeMaster", volumeMasterSetting);
            settingsJSONObject.AddField("VolumeSFX", volumeSFXSetting);
            settingsJSONObject.AddField("VolumeMusic", volumeMusicSetting);
            settingsJSONObject.AddField(performanceStatsFN, performanceStatsEnabled);
            settingsJSONObject.AddField("MouseControlScheme", mouseControlScheme);
            settingsJSONObject.AddField("MouseJoystickColor", mouseJoystickColorSetting);
            settingsJSONObject.AddField("TagVisibilityFFA", tagVisibilityFFASetting);
            settingsJSONObject.AddField("TagVisibilityTeams", tagVisibilityTeamsSetting);
            // FileMode.Create replaces any existing file, so the written text is the complete set
            // of settings.
            string settingsString = settingsJSONObject.Print(true);
            using (FileStream stream = new FileStream(settingsPath, FileMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(settingsString);
                }
            }
        }

        private static void WindowModeLoaded()
        {
            if (settingsObject["WindowMode"] == null)
            {
                SetWindowMode(windowModeDefaultSetting, false);
                saveSettingsAfterLoad = true;
            }
            else
            {
                // Numbers come back as floats in .n and are cast to int indices; for example, a
                // stored 1 becomes index 1, which is windowed.
                SetWindowMode((int)settingsObject["WindowMode"].n, false);
            }
        }
        public static void SetupResolutions()
        {
            resolutions = Screen.resolutions;
            resolutionStrings = new string[resolutions.Length];
            for (int i = 0; i < resolutions.Length; i++)
            {
                resolutionStrings[i] = string.Format("{0}x{1} ({2}Hz)", resolutions[i].width, resolutions[i].height, resolutions[i].refreshRate);
            }
        }
        public static void SetResolution(int _index, bool _save)
        {
            resolutionSettingIndex = _index;
            // The fullscreen flag comes from the current window mode, so set the window mode first
            // if both change. An index outside the resolutions array throws.
            Screen.SetResolution(resolutions[_index].width, resolutions[_index].height, windowModeSetting == 0, 0);
            if (_save) SaveSettings();
        }
        public static void SetWindowMode(int _index, bool _save)
        {
            windowModeSetting = _index;
            // Indices other than 0 and 1 are stored but leave Screen.fullScreen unchanged.
            switch (_index)
            {
                case 0:
                    Screen.fullScreen = true;
                    break;
                case 1:
                    Screen.fullScreen = false;
                    break;
            }
            if (_save) SaveSettings();
        }
        private static void VSyncSettingsLoaded()
        {
            if (settingsObject["VSync"] == null)
            {
                SetVSyncEnabled(false, false);
                saveSettingsAfterLoad = true;
            }
            else
            {
                SetVSyncEnabled(settingsObject["VSync"].b, false);
            }
        }
        public static void SetVSyncEnabled(bool _enabled, bool _save)
        {
            vSyncEnabled = _enabled;
            // A vSyncCount of 1 waits for every vertical blank; 0 turns syncing off.
            if (_enabled) QualitySettings.vSyncCount = 1;
            else QualitySettings.vSyncCount = 0;
            if (_save) SaveSettings();
        }
        private static void BloomsettingsLoaded()
        {
            if (settingsObject["Bloom"] == null)
            {
                SetBloomEnabled(true, false);
                saveSettingsAfterLoad = true;
            }
            else
            {
                SetBloomEnabled(settingsObject["Bloom"].b, false);
            }
        }
        public static void SetBloomEnabled(bool _enabled, bool _save)
        {
            bloomEnabled = _enabled;
            // Bloom is not applied here; listeners on the event apply it, and with none subscribed
            // only the field and the file change.
            if (EventManager.BloomSettingChangedEvent != null) EventManager.BloomSettingChangedEvent(_enabled);
            if (_save) SaveSettings();
        }
        private static void ShadowSettingsLoaded()
        {
            if (settingsObject["Shadows"] == null)
            {
                SetShadowsEnabled(true, false);
                saveSettingsAfterLoad = true;
            }
            else
            {
                SetShadowsEnabled(settingsObject["Shadows"].b, false);
            }
        }
        public static void SetShadowsEnabled(bool _enabled, bool _save)
        {
            shadowsEnabled = _enabled;
            // Enabled means hard shadows only; soft shadows are never turned on here.
            if (_enabled) QualitySettings.shadows = ShadowQuality.HardOnly;
            else QualitySettings.shadows = ShadowQuality.Disable;
            if (_save) SaveSettings();
        }

        private static void AudioSettingsLoaded()
        {
            if (settingsObject["VolumeMaster"] == null)
            {
                volumeMasterSetting = volumeMasterDefaultSettingIndex;
                // Each volume lookup throws if the stored index is outside 0 to 10.
                volumeMaster = volumeSettings[volumeMasterSetting];
                saveSettingsAfterLoad = true;
            }
            else
            {
                volumeMasterSetting = (int)settingsObject["VolumeMaster"].n;
                volumeMaster = volumeSettings[volumeMasterSetting];
            }
            if (settingsObject["VolumeSFX"] == null)
            {
                volumeSFXSetting = volumeSFXDefaultSettingIndex;
                volumeSFX = volumeSettings[volumeSFXSetting];
                saveSettingsAfterLoad = true;
            }
            else
            {
                volumeSFXSetting = (int)settingsObject["VolumeSFX"].n;
                volumeSFX = volumeSettings[volumeSFXSetting];
            }
            if (settingsObject["VolumeMusic"] == null)
            {
                volumeMusicSetting = volumeMusicDefaultSettingIndex;
                volumeMusic = volumeSettings[volumeMusicSetting];
                saveSettingsAfterLoad = true;
            }
            else
            {
                volumeMusicSetting = (int)settingsObject["VolumeMusic"].n;
                volumeMusic = volumeSettings[volumeMusicSetting];
            }
            // Notifies the audio manager once, after all three levels are set.
            AudioManager.instance.VolumeSettingsChanged();
        }

        /// <summary>
        /// Call this after changing any of the three index fields; it recomputes all three levels
        /// before notifying the audio manager.
        /// </summary>
        public static void AudioSettingsChanged(bool _save)
        {
            volumeMaster = volumeSettings[volumeMasterSetting];
            volumeSFX = volumeSettings[volumeSFXSetting];
            volumeMusic = volumeSettings[volumeMusicSetting];
            AudioManager.instance.VolumeSettingsChanged();
            if (_save) SaveSettings();
        }
        private static void PerformanceStatsSettingsLoaded()
        {
            if (settingsObject[performanceStatsFN] == null)
            {
                SetPerformanceStatsEnabled(true, false);
                saveSettingsAfterLoad = true;
            }
            else
            {
                SetPerformanceStatsEnabled(settingsObject[performanceStatsFN].b, false);
            }
        }
        public static void SetPerformanceStatsEnabled(bool _enabled, bool _save)
        {
            performanceStatsEnabled = _enabled;
            // Requires the UI_PerformanceStats instance to exist, even during loading.
            UI_PerformanceStats.instance.SetEnabled(_enabled);
            if (_save) SaveSettings();
        }

        private static void mouseControlSchemeLoaded()
        {
            if (settingsObject["MouseControlScheme"] == null)
            {
                SetMouseControlScheme(mouseControlSchemeDefaultSettingIndex, false);
                saveSettingsAfterLoad = true;
            }
            else
            {
                SetMouseControlScheme((int)settingsObject["MouseControlScheme"].n, false);
            }
        }
        public static void SetMouseControlScheme(int _scheme, bool _save)
        {
            // The value is only stored; nothing here applies it, so code that reads
            // mouseControlScheme picks it up.
            mouseControlScheme = _scheme;
            if (_save) SaveSettings();
        }


        private static void mouseJoystickColorLoaded()
        {
            if (settingsObject["MouseJoystickColor"] == null)
            {
                SetMouseJoystickColor(mouseJoystickColorDefaultSetting, false);
                saveSettingsAfterLoad = true;
            }
            else
            {
                SetMouseJoystickColor((int)settingsObject["MouseJoystickColor"].n, false);
            }
        }
        public static void SetMouseJoystickColor(int _index, bool _save)
        {
            mouseJoystickColorSetting = _index;
            // Listeners receive the Color rather than the index; an index outside 0 to 4 throws
            // when the array is read.
            if (EventManager.MouseJoystickColorChangedEvent != null) EventManager.MouseJoystickColorChangedEvent(mouseJoystickColorSettings[_index]);
            if (_save) SaveSettings();
        }


        /// <summary>
        /// FFA and team visibility use separate keys, and each one falls back to its default and
        /// flags a save on its own.
        /// </summary>
        private static void tagVisibilityLoaded()
        {
            if (settingsObject["TagVisibilityFFA"] == null)
            {
                SetTagVisibilityFFA(tagVisibilityFFADefaultSetting, false);
                saveSettingsAfterLoad = true;
            }
            else
            {
                SetTagVisibilityFFA((int)settingsObject["TagVisibilityFFA"].n, false);
            }
            if (settingsObject["TagVisibilityTeams"] == null)
            {
                SetTagVisibilityTeams(tagVisibilityTeamsDefaultSettting, false);
                saveSettingsAfterLoad = true;
            }
            else
            {
                SetTagVisibilityTeams((int)settingsObject["TagVisibilityTeams"].n, false);
            }
        }
        public static void SetTagVisibilityFFA(int _setting, bool _save)
        {
            // The value is an index into tagVisibilityNames, and this setter only stores it.
            tagVisibilityFFASetting = _setting;
            if (_save) SaveSettings();
        }
        public static void SetTagVisibilityTeams(int _setting, bool _save)
        {
            tagVisibilityTeamsSetting = _setting;
            if (_save) SaveSettings();
        }
    }
}

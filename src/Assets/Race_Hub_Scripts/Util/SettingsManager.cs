namespace Assets.Race_Hub_Scripts.Util
{
    using UnityEngine;

    /// <summary>
    /// The app's own settings, kept in PlayerPrefs under the setting's name.
    /// </summary>
    public static class SettingsManager
    {
        public static bool GetBoolSetting(RaceHubSettingsBool setting)
        {
            return PlayerPrefs.GetInt(setting.ToString(), 0) == 1;
        }

        public static void SetBoolSetting(RaceHubSettingsBool setting, bool value)
        {
            PlayerPrefs.SetInt(setting.ToString(), value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }
}

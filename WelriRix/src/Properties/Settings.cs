namespace WelriRix.Properties
{
    /// <summary>
    /// User settings of WelriRix (user scope, stored in the user's user.config)
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings s_oDefault = (Settings)System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return s_oDefault; }
        }

        /// <summary>Folder of the parameter files; "defaultValue" until the first start set it up</summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("defaultValue")]
        public string ParamPath
        {
            get { return (string)this["ParamPath"]; }
            set { this["ParamPath"] = value; }
        }

        /// <summary>Language code of the user interface</summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("en-GB")]
        public string LanguageCode
        {
            get { return (string)this["LanguageCode"]; }
            set { this["LanguageCode"] = value; }
        }

        /// <summary>IP addresses used before, separated by '|'</summary>
        [System.Configuration.UserScopedSetting()]
        [System.Configuration.DefaultSettingValue("")]
        public string IPList
        {
            get { return (string)this["IPList"]; }
            set { this["IPList"] = value; }
        }
    }
}

/*
 * Declares the user-scoped connection settings, each stored by name through
 * ApplicationSettingsBase's indexer, with defaults of empty text and false.
 */
using System.Configuration;

namespace PS6DataflowConverter.Properties
{
    /// <summary>
    /// The connection the converter keeps between runs (user scope): Login writes it, frmMain reads it.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so its indexer can be used from several
        /// threads; Default always returns this same wrapper.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SQLServer
        {
            get { return (string)this["SQLServer"]; }
            set { this["SQLServer"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseIntegratedSecurity
        {
            // The default text "False" is converted to bool, so an unset value reads as false.
            get { return (bool)this["UseIntegratedSecurity"]; }
            set { this["UseIntegratedSecurity"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserName
        {
            get { return (string)this["UserName"]; }
            set { this["UserName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }
    }
}

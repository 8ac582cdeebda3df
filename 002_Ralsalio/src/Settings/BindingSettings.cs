using System;
using System.Configuration;

namespace Ralsalio.Settings
{
    /// <summary>
    /// Per-user settings of this machine, kept by RalsalioSettingsProvider in the profile's
    /// Settings.json.
    /// </summary>
    [SettingsProvider(typeof(RalsalioSettingsProvider))]
    public sealed class BindingSettings : ApplicationSettingsBase
    {
        private static BindingSettings mDefault = (BindingSettings)Synchronized(new BindingSettings());

        public static BindingSettings Default
        {
            get { return mDefault; }
        }

        /// <summary>
        /// Identifies this installation to the web service; Guid.Empty until Env.DeviceId creates one.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public Guid DeviceId
        {
            get { return (Guid)this["DeviceId"]; }
            set { this["DeviceId"] = value; }
        }
    }
}

/*
 * Each setting is a property that reads and writes the ApplicationSettingsBase indexer under a
 * string key equal to its own name. The key's declared type converts its DefaultSettingValue text
 * when nothing has been saved yet. One synchronized instance, Default, is shared by all callers.
 * App.OpenHost reads Agent_ServiceName from it to address the Agent's pipe. The window settings
 * (sizes, states, indexes, visibility) are plain values with no checks, so any value written is
 * stored as given.
 */
using System.Configuration;
using System.Windows;
using Ralsalio.Settings;

namespace Ralsalio.BranoVia.Properties
{
    /// <summary>
    /// The Agent's per-user settings, kept by RalsalioSettingsProvider in the profile's Settings.json.
    /// Sizes and indexes of -1 mean "not saved yet": the window keeps its XAML default.
    /// </summary>
    [SettingsProvider(typeof(RalsalioSettingsProvider))]
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that reads and writes through it are
        /// thread-safe. Default hands out only this wrapper, so the UI thread and the worker task
        /// started at startup share one set of values.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Service name of Plus's named pipe (Ralsalio.Ipc.Settings), which PlusClient dials.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("RalsalioPlus")]
        public string Plus_ServiceName
        {
            // The key string must match the property name exactly. The indexer looks the setting
            // up by that name and throws SettingsPropertyNotFoundException when none matches, so
            // renaming a property without its key breaks both the getter and the setter.
            get { return (string)this["Plus_ServiceName"]; }
            set { this["Plus_ServiceName"] = value; }
        }

        /// <summary>
        /// Service name of the Agent's own named pipe (IAgentService), which Plus and the add-in dial through AppUtil.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("RalsalioAgent")]
        public string Agent_ServiceName
        {
            // App.OpenHost combines this name with the current process's session id to build the
            // named-pipe address of the IAgentService host. The host is opened only at startup, so
            // a new value takes effect at the next start, and every caller must use the same name
            // to reach this Agent.
            get { return (string)this["Agent_ServiceName"]; }
            set { this["Agent_ServiceName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Window")]
        public ReminderMethod Reminder_Method
        {
            // The default text is converted to the enum by member name, so "Window" must stay the
            // name of a ReminderMethod member. Otherwise the default cannot be turned into a value
            // when nothing has been saved.
            get { return (ReminderMethod)this["Reminder_Method"]; }
            set { this["Reminder_Method"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Reminder_PlaySound
        {
            get { return (bool)this["Reminder_PlaySound"]; }
            set { this["Reminder_PlaySound"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Tasks_Width
        {
            get { return (double)this["Tasks_Width"]; }
            set { this["Tasks_Width"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Tasks_Height
        {
            get { return (double)this["Tasks_Height"]; }
            set { this["Tasks_Height"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public WindowState Tasks_WindowState
        {
            get { return (WindowState)this["Tasks_WindowState"]; }
            set { this["Tasks_WindowState"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Tasks_SummaryHeight
        {
            get { return (double)this["Tasks_SummaryHeight"]; }
            set { this["Tasks_SummaryHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Tasks_PreviewWidth
        {
            get { return (double)this["Tasks_PreviewWidth"]; }
            set { this["Tasks_PreviewWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Tasks_PreviewImageHeight
        {
            get { return (double)this["Tasks_PreviewImageHeight"]; }
            set { this["Tasks_PreviewImageHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Tasks_PreviewVisible
        {
            get { return (bool)this["Tasks_PreviewVisible"]; }
            set { this["Tasks_PreviewVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Tasks_RibbonIsMinimised
        {
            get { return (bool)this["Tasks_RibbonIsMinimised"]; }
            set { this["Tasks_RibbonIsMinimised"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Log_Width
        {
            get { return (double)this["Log_Width"]; }
            set { this["Log_Width"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Log_Height
        {
            get { return (double)this["Log_Height"]; }
            set { this["Log_Height"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public WindowState Log_WindowState
        {
            get { return (WindowState)this["Log_WindowState"]; }
            set { this["Log_WindowState"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public int Log_ForIndex
        {
            get { return (int)this["Log_ForIndex"]; }
            set { this["Log_ForIndex"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public int Log_LevelIndex
        {
            get { return (int)this["Log_LevelIndex"]; }
            set { this["Log_LevelIndex"] = value; }
        }
    }
}

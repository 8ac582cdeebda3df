/*
 * Declares Plus's per-user settings as typed properties over ApplicationSettingsBase. Each getter
 * and setter goes through the base indexer by the setting's name. When nothing is stored, the
 * attribute's string default is converted to the property's type. One synchronized instance serves
 * the whole process. App reads the two service names at start to build the named-pipe addresses,
 * and the window settings hold each window's last size, state and pane layout.
 */
using System.Configuration;
using System.Windows;

namespace Ralsalio.Plus.Properties
{
    /// <summary>
    /// Plus's settings, kept by RalsalioSettingsProvider in the profile's shared Settings.json (the
    /// names carry the window's prefix). A size of -1 means none saved: the window keeps its own.
    /// </summary>
    [SettingsProvider(typeof(Ralsalio.Settings.RalsalioSettingsProvider))]
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Created once, when the type is first used. Synchronized marks the instance so the base
        /// indexer locks on each read and write, and it returns the same object, which is why the
        /// cast back to Settings holds.
        /// </summary>
        private static Settings mDefault = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            // Every caller gets this one instance, so a value set through it is seen at once by
            // all windows and by App.
            get { return mDefault; }
        }

        /// <summary>
        /// Named-pipe service name of Plus (PlusService); the Agent's PlusClient dials the same (the
        /// Agent's setting of this name shares the key and default).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("RalsalioPlus")]
        public string Plus_ServiceName
        {
            // The indexer key must equal the property name exactly, since the base class finds the
            // setting by the property's name; a different key throws
            // SettingsPropertyNotFoundException at run time.
            get { return (string)this["Plus_ServiceName"]; }
            set { this["Plus_ServiceName"] = value; }
        }

        /// <summary>
        /// Named-pipe service name of the Agent (AgentService), which AppUtil.Agent dials.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("RalsalioAgent")]
        public string Agent_ServiceName
        {
            // App pairs this name with the current process's session id when it builds the
            // Ralsalio.Ipc.Settings given to AppUtil.Agent; Plus_ServiceName is paired the same
            // way for the PlusService endpoint.
            get { return (string)this["Agent_ServiceName"]; }
            set { this["Agent_ServiceName"] = value; }
        }

        /// <summary>
        /// The string "-1" becomes the double -1.0 when nothing is stored, and the same negative
        /// marker applies to every size setting below.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Card_Width
        {
            get { return (double)this["Card_Width"]; }
            set { this["Card_Width"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Card_Height
        {
            get { return (double)this["Card_Height"]; }
            set { this["Card_Height"] = value; }
        }

        /// <summary>
        /// The name "Normal" is converted to WindowState.Normal when nothing is stored, so a first
        /// start reads the card window as neither minimised nor maximised.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public WindowState Card_WindowState
        {
            get { return (WindowState)this["Card_WindowState"]; }
            set { this["Card_WindowState"] = value; }
        }

        /// <summary>
        /// Layout inside the card window: the picture strip's height, with the same -1 marker as
        /// the window size.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Card_PictureStripHeight
        {
            get { return (double)this["Card_PictureStripHeight"]; }
            set { this["Card_PictureStripHeight"] = value; }
        }

        /// <summary>
        /// Width of the card window's details pane; it is -1.0 until one is stored.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Card_DetailsPaneWidth
        {
            get { return (double)this["Card_DetailsPaneWidth"]; }
            set { this["Card_DetailsPaneWidth"] = value; }
        }

        /// <summary>
        /// False by default, so on a first start the card window's ribbon is read as not minimised.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Card_RibbonIsMinimised
        {
            get { return (bool)this["Card_RibbonIsMinimised"]; }
            set { this["Card_RibbonIsMinimised"] = value; }
        }

        /// <summary>
        /// The directory window keeps only size, state and ribbon settings; it has no pane or
        /// interval setting here.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Directory_Width
        {
            get { return (double)this["Directory_Width"]; }
            set { this["Directory_Width"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Directory_Height
        {
            get { return (double)this["Directory_Height"]; }
            set { this["Directory_Height"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public WindowState Directory_WindowState
        {
            get { return (WindowState)this["Directory_WindowState"]; }
            set { this["Directory_WindowState"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Directory_RibbonIsMinimised
        {
            get { return (bool)this["Directory_RibbonIsMinimised"]; }
            set { this["Directory_RibbonIsMinimised"] = value; }
        }

        /// <summary>
        /// Downloads window size, -1.0 until stored, like the other windows.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Downloads_Width
        {
            get { return (double)this["Downloads_Width"]; }
            set { this["Downloads_Width"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Downloads_Height
        {
            get { return (double)this["Downloads_Height"]; }
            set { this["Downloads_Height"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public WindowState Downloads_WindowState
        {
            get { return (WindowState)this["Downloads_WindowState"]; }
            set { this["Downloads_WindowState"] = value; }
        }

        /// <summary>
        /// Int setting with default 60; its unit is set by the code that reads it, not by this
        /// declaration.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("60")]
        public int Downloads_UpdateInterval
        {
            get { return (int)this["Downloads_UpdateInterval"]; }
            set { this["Downloads_UpdateInterval"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Gallery_Width
        {
            get { return (double)this["Gallery_Width"]; }
            set { this["Gallery_Width"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Gallery_Height
        {
            get { return (double)this["Gallery_Height"]; }
            set { this["Gallery_Height"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public WindowState Gallery_WindowState
        {
            get { return (WindowState)this["Gallery_WindowState"]; }
            set { this["Gallery_WindowState"] = value; }
        }

        /// <summary>
        /// Width of the gallery's preview column. Together with Gallery_PreviewColumnVisible below,
        /// it keeps the preview column's layout; -1.0 means no width is stored.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Gallery_PreviewColumnWidth
        {
            get { return (double)this["Gallery_PreviewColumnWidth"]; }
            set { this["Gallery_PreviewColumnWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Gallery_PreviewColumnVisible
        {
            get { return (bool)this["Gallery_PreviewColumnVisible"]; }
            set { this["Gallery_PreviewColumnVisible"] = value; }
        }

        /// <summary>
        /// Only the gallery has a showcase column setting; the search window's settings have no
        /// counterpart.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Gallery_ShowcaseColumnVisible
        {
            get { return (bool)this["Gallery_ShowcaseColumnVisible"]; }
            set { this["Gallery_ShowcaseColumnVisible"] = value; }
        }

        /// <summary>
        /// Height of the gallery's preview image, with the -1 marker.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Gallery_PreviewImageHeight
        {
            get { return (double)this["Gallery_PreviewImageHeight"]; }
            set { this["Gallery_PreviewImageHeight"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Gallery_RibbonIsMinimised
        {
            get { return (bool)this["Gallery_RibbonIsMinimised"]; }
            set { this["Gallery_RibbonIsMinimised"] = value; }
        }

        /// <summary>
        /// True by default and paired with Gallery_AutoUpdateInterval; the search window has
        /// neither setting.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Gallery_AutoUpdate
        {
            get { return (bool)this["Gallery_AutoUpdate"]; }
            set { this["Gallery_AutoUpdate"] = value; }
        }

        /// <summary>
        /// Int default 300; like Downloads_UpdateInterval, its unit is set by the reading code.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("300")]
        public int Gallery_AutoUpdateInterval
        {
            get { return (int)this["Gallery_AutoUpdateInterval"]; }
            set { this["Gallery_AutoUpdateInterval"] = value; }
        }

        /// <summary>
        /// The search window mirrors the gallery's size, state, preview and ribbon settings,
        /// without the showcase column and auto-update settings.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Search_Width
        {
            get { return (double)this["Search_Width"]; }
            set { this["Search_Width"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Search_Height
        {
            get { return (double)this["Search_Height"]; }
            set { this["Search_Height"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Normal")]
        public WindowState Search_WindowState
        {
            get { return (WindowState)this["Search_WindowState"]; }
            set { this["Search_WindowState"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Search_PreviewColumnWidth
        {
            get { return (double)this["Search_PreviewColumnWidth"]; }
            set { this["Search_PreviewColumnWidth"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Search_PreviewColumnVisible
        {
            get { return (bool)this["Search_PreviewColumnVisible"]; }
            set { this["Search_PreviewColumnVisible"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public double Search_PreviewImageHeight
        {
            get { return (double)this["Search_PreviewImageHeight"]; }
            set { this["Search_PreviewImageHeight"] = value; }
        }

        /// <summary>
        /// False by default, like the other ribbon flags.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Search_RibbonIsMinimised
        {
            get { return (bool)this["Search_RibbonIsMinimised"]; }
            set { this["Search_RibbonIsMinimised"] = value; }
        }
    }
}

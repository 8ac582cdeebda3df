/*
 * Keeps the add-in's user-scoped settings. Each stored property reads and writes the base indexer
 * under its own name and casts the boxed value, and its attribute gives the default used until a
 * value is stored. ThisAddIn copies Sync_Automatically and Sync_Interval into GlobalClass at
 * startup. The two window-state properties at the end are not settings themselves; they convert to
 * and from the stored integers.
 */
namespace Ralsalio.Outlook.Properties
{
    /// <summary>
    /// The add-in's user settings. Window states are stored as numbers, so that the settings class names no WPF type
    /// in what the jobs read (Mono has no WPF).
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that its members can be used from several
        /// threads; every caller goes through Default.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Sync_Automatically
        {
            // The indexer key must equal the property name: another name throws
            // SettingsPropertyNotFoundException, and the cast fails if the stored value has
            // another type.
            get { return ((bool)(this["Sync_Automatically"])); }
            set { this["Sync_Automatically"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        public int Sync_Interval
        {
            // Defaults to 15. ThisAddIn reads it once at startup into GlobalClass.Sync_Interval.
            get { return ((int)(this["Sync_Interval"])); }
            set { this["Sync_Interval"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public double Selection_Width
        {
            // Every size and width here defaults to -1, so a reader gets -1 until a value has been
            // stored.
            get { return ((double)(this["Selection_Width"])); }
            set { this["Selection_Width"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public double Selection_Height
        {
            get { return ((double)(this["Selection_Height"])); }
            set { this["Selection_Height"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public double Selection_PreviewColumnWidth
        {
            get { return ((double)(this["Selection_PreviewColumnWidth"])); }
            set { this["Selection_PreviewColumnWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool Selection_PreviewColumnVisible
        {
            // Unlike the sizes, this defaults to true, so the preview column counts as visible
            // until it is switched off.
            get { return ((bool)(this["Selection_PreviewColumnVisible"])); }
            set { this["Selection_PreviewColumnVisible"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public double Selection_PreviewImageHeight
        {
            get { return ((double)(this["Selection_PreviewImageHeight"])); }
            set { this["Selection_PreviewImageHeight"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Selection_WindowStateValue
        {
            // The default 0 becomes WindowState.Normal when Selection_WindowState casts it.
            get { return ((int)(this["Selection_WindowStateValue"])); }
            set { this["Selection_WindowStateValue"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Selection_RibbonIsMinimised
        {
            get { return ((bool)(this["Selection_RibbonIsMinimised"])); }
            set { this["Selection_RibbonIsMinimised"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public double Synchronise_Width
        {
            get { return ((double)(this["Synchronise_Width"])); }
            set { this["Synchronise_Width"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public double Synchronise_Height
        {
            get { return ((double)(this["Synchronise_Height"])); }
            set { this["Synchronise_Height"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Synchronise_WindowStateValue
        {
            get { return ((int)(this["Synchronise_WindowStateValue"])); }
            set { this["Synchronise_WindowStateValue"] = value; }
        }

        /// <summary>
        /// Carries no settings attribute, so it is never stored itself. It casts
        /// Selection_WindowStateValue to WindowState (0 Normal, 1 Minimized, 2 Maximized) and back.
        /// A stored number outside these casts without error to an undefined state.
        /// </summary>
        public System.Windows.WindowState Selection_WindowState
        {
            get { return (System.Windows.WindowState)Selection_WindowStateValue; }
            set { Selection_WindowStateValue = (int)value; }
        }

        /// <summary>
        /// The same conversion over Synchronise_WindowStateValue; for example, setting Maximized
        /// stores 2.
        /// </summary>
        public System.Windows.WindowState Synchronise_WindowState
        {
            get { return (System.Windows.WindowState)Synchronise_WindowStateValue; }
            set { Synchronise_WindowStateValue = (int)value; }
        }
    }
}

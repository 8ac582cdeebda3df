using System.Windows.Input;


namespace Ralsalio.Bootstrapper
{
    /// <summary>
    /// The routed commands of the setup window (Windows.Main binds them).
    /// </summary>
    public static class Commands
    {
        public static readonly RoutedUICommand Install = new RoutedUICommand("Install", "Install", typeof(Commands));
        public static readonly RoutedUICommand Uninstall = new RoutedUICommand("Uninstall", "Uninstall", typeof(Commands));
        public static readonly RoutedUICommand Cancel = new RoutedUICommand("Cancel", "Cancel", typeof(Commands));
        /// <summary>Starts Plus once setup has closed.</summary>
        public static readonly RoutedUICommand SetLaunch = new RoutedUICommand("Launch", "SetLaunch", typeof(Commands));
    }
}

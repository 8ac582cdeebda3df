// Stand-in for the Hardcodet WPF NotifyIcon (Hardcodet.Wpf.TaskbarNotification.TaskbarIcon, XAML namespace
// "http://www.hardcodet.net/taskbar"), the tray icon that the Agent's (006) Tasks window holds. Written from its
// callers in this tree: Tasks.xaml places it with a ContextMenu and the TrayMouseDoubleClick and
// TrayBalloonTipClicked events; Tasks.xaml.cs sets IconSource and ToolTipText and calls ShowBalloonTip and
// HideBalloonTip. A plain element: there is no notification area here, so it draws nothing and keeps the
// icon, tooltip and the balloon shown last. Linked into 006 (Ralsalio Agent) by its csproj; Tasks.xaml names
// it by its clr-namespace (an XmlnsDefinition does not reach XAML of its own assembly).
using System.Windows;
using System.Windows.Media;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// The icon shown in a balloon.
    /// </summary>
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// A tray icon with a tooltip, a context menu (FrameworkElement.ContextMenu) and balloon messages.
    /// </summary>
    public class TaskbarIcon : FrameworkElement
    {
        public static readonly RoutedEvent TrayMouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
            "TrayMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public static readonly RoutedEvent TrayBalloonTipClickedEvent = EventManager.RegisterRoutedEvent(
            "TrayBalloonTipClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        /// <summary>
        /// The user double-clicked the icon.
        /// </summary>
        public event RoutedEventHandler TrayMouseDoubleClick
        {
            add { AddHandler(TrayMouseDoubleClickEvent, value); }
            remove { RemoveHandler(TrayMouseDoubleClickEvent, value); }
        }

        /// <summary>
        /// The user clicked the balloon shown last.
        /// </summary>
        public event RoutedEventHandler TrayBalloonTipClicked
        {
            add { AddHandler(TrayBalloonTipClickedEvent, value); }
            remove { RemoveHandler(TrayBalloonTipClickedEvent, value); }
        }

        public TaskbarIcon()
        {
            Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The icon in the tray.
        /// </summary>
        public ImageSource IconSource { get; set; }

        /// <summary>
        /// The text shown when the pointer rests on the icon.
        /// </summary>
        public string ToolTipText { get; set; }

        // The balloon shown now (null when none is).
        private string BalloonTitle;
        private string BalloonMessage;

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            BalloonTitle = title;
            BalloonMessage = message;
        }

        public void HideBalloonTip()
        {
            BalloonTitle = null;
            BalloonMessage = null;
        }
    }
}

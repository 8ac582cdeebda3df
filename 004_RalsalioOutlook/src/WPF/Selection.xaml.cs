/*
 * Lets the user pick cards from a search list and returns their short codes. Each static entry
 * point builds a view model limited to one card ownership, sets the shared selection control's
 * labels, icons and single or multiple mode, and shows the window modally. The view model reports
 * completion through its messenger, whose handlers set DialogResult to true and close the window;
 * the selected short codes are read only in that case. Window size, state, ribbon state and
 * preview layout are kept in application settings, loaded when the window is constructed and saved
 * when it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.ComponentModel;
using Ralsalio.Controls;
using MvvmFoundation.Wpf;
using Ralsalio.Outlook.Properties;
using Ralsalio.Card;

namespace Ralsalio.Outlook.WPF
{
    /// <summary>
    ///   The selection window for attaching "My Card(s)" and "Other Card(s)".</summary>
    public partial class Selection : RibbonWindow
    {
        public Selection()
        {
            InitializeComponent();
            // This must follow InitializeComponent because it writes to SelectionControl, which
            // exists only once the XAML has loaded.
            LoadSettings();
        }

        private void LoadSettings()
        {
            var s = Properties.Settings.Default;
            // A stored -1 means no saved value, so the XAML default is kept. Preview visibility,
            // window state and ribbon state have no such check and are always applied.
            if (s.Selection_Width != -1) Width = s.Selection_Width;
            if (s.Selection_Height != -1) Height = s.Selection_Height;

            if (s.Selection_PreviewColumnWidth != -1) SelectionControl.PreviewColumnWidth = s.Selection_PreviewColumnWidth;
            SelectionControl.PreviewColumnVisible = s.Selection_PreviewColumnVisible;
            if (s.Selection_PreviewImageHeight != -1) SelectionControl.PreviewImageHeight = s.Selection_PreviewImageHeight;
            WindowState = s.Selection_WindowState;
            SelectionControl.SelectionRibbon.IsMinimised = s.Selection_RibbonIsMinimised;
        }

        private void SaveSettings()
        {
            var s = Properties.Settings.Default;
            s.Selection_Width = Width;
            s.Selection_Height = Height;
            s.Selection_RibbonIsMinimised = SelectionControl.SelectionRibbon.IsMinimised;
            s.Selection_PreviewColumnWidth = SelectionControl.PreviewColumnWidth;
            s.Selection_PreviewColumnVisible = SelectionControl.PreviewColumnVisible;
            s.Selection_PreviewImageHeight = SelectionControl.PreviewImageHeight;
            s.Selection_WindowState = WindowState;
            // Every current value is written on each close, so after the first close the -1
            // markers are replaced by real sizes.
            s.Save();
        }

        static string MyCardsLarge = "/Resources/Ribbon/32/mycards.png";
        static string MyCardsSmall = "/Resources/Ribbon/16/mycards.png";

        public static IList<string> ShowMyCards(SelectionMode SelectionMode)
        {
            IList<string> ShortCodes = new List<string>();

            // The dispatcher is taken from the calling thread, so this should run on the thread
            // that shows the window.
            SelectionViewModel vm = new SelectionViewModel(
                new SearchResultsViewModel("*", SelectionViewModel.DefaultCardType, "Loading", System.Windows.Threading.Dispatcher.CurrentDispatcher) { CardOwnership = CardOwnership.My },
                new Messenger());

            var window = new Selection();
            // Single mode picks the singular labels; any other mode picks the plural ones.
            window.SelectionControl.Set(SelectionMode == SelectionMode.Single ? "Attach My Card" : "Attach My Cards", SelectionMode == SelectionMode.Single ? "Attach Card" : "Attach Card(s)", "Attach", SelectionMode == SelectionMode.Single ? "Selected Item" : "Selected Item(s)", "No \"My Cards\" are available on this PC.", WpfUtil.ResourceBitmapImage(MyCardsLarge), WpfUtil.ResourceBitmapImage(MyCardsSmall), SelectionMode);
            window.Title = string.Format("{0} - {1}", SelectionMode == SelectionMode.Single ? "Attach My Card" : "Attach My Cards", Product.OutlookAddIn);
            window.DataContext = vm;
            // Both messages close the window with a true result and ignore their payload. The
            // chosen codes are read from the view model after ShowDialog returns.
            vm.Messenger.Register<string>("OpenCard", (p) => { window.DialogResult = true; window.Close(); });
            vm.Messenger.Register<IList<string>>("OpenCards", (p) => { window.DialogResult = true; window.Close(); });
            // Startup runs before ShowDialog, which blocks until the window closes.
            vm.Startup(null);

            window.ShowDialog();
            // Closing any other way leaves DialogResult not true, so an empty list is returned
            // rather than null.
            if (window.DialogResult == true) ShortCodes = vm.SearchResults.SelectedShortCodes;
            return ShortCodes;
        }

        static string CollectedCardsLarge = "/Resources/Ribbon/32/collectedcards.png";
        static string CollectedCardsSmall = "/Resources/Ribbon/16/collectedcards.png";

        /// <summary>
        /// Same flow as ShowMyCards, but limited to cards owned by others and using different icons
        /// and a different empty-list message.
        /// </summary>
        public static IList<string> ShowOtherCards(SelectionMode SelectionMode)
        {
            IList<string> ShortCodes = new List<string>();

            SelectionViewModel vm = new SelectionViewModel(
                new SearchResultsViewModel("*", SelectionViewModel.DefaultCardType, "Loading", System.Windows.Threading.Dispatcher.CurrentDispatcher) { CardOwnership = CardOwnership.Other },
                new Messenger());

            var window = new Selection();
            window.SelectionControl.Set(SelectionMode == SelectionMode.Single ? "Attach Other Card" : "Attach Other Cards", SelectionMode == SelectionMode.Single ? "Attach Card" : "Attach Card(s)", "Attach", SelectionMode == SelectionMode.Single ? "Selected Item" : "Selected Item(s)", "No Cards available.", WpfUtil.ResourceBitmapImage(CollectedCardsLarge), WpfUtil.ResourceBitmapImage(CollectedCardsSmall), SelectionMode);
            window.Title = string.Format("{0} - {1}", SelectionMode == SelectionMode.Single ? "Attach Other Card" : "Attach Other Cards", Product.OutlookAddIn);
            window.DataContext = vm;
            vm.Messenger.Register<string>("OpenCard", (p) => { window.DialogResult = true; window.Close(); });
            vm.Messenger.Register<IList<string>>("OpenCards", (p) => { window.DialogResult = true; window.Close(); });
            vm.Startup(null);

            window.ShowDialog();
            if (window.DialogResult == true) ShortCodes = vm.SearchResults.SelectedShortCodes;
            return ShortCodes;
        }

        /// <summary>
        /// Runs on every close, whether cards were attached or the window was cancelled.
        /// </summary>
        void Window_Closing(object sender, CancelEventArgs e)
        {
            SaveSettings();
        }
    }
}

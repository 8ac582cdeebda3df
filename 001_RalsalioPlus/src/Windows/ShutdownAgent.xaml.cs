/*
 * Hosts a dialog that shows error toasts in an info bar and resizes itself around them. The load
 * handler records the base height, the toast handler grows the window from that base, and the
 * clear handler shrinks it back. Message mirrors the shown error text and is null after clearing.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralsalio.Plus.Windows
{
    /// <summary>
    /// Interaction logic for ShutdownAgent.xaml
    /// </summary>
    public partial class ShutdownAgent
    {
        private double SavedHeight;

        public string Message { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShutdownAgent" /> class.
        /// </summary>
        public ShutdownAgent()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) => SavedHeight = ActualHeight;

        private void Toast_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter.ToString().Contains("cancelled by user"))
                return;

            InfoBar.Error(e.Parameter.ToString());
            Message = e.Parameter.ToString();
            WpfUtil.DoEvents();
            // The height is measured from the saved base, so repeated toasts never stack: a base
            // of 300 and a bar 40 high give 340 each time.
            Height = SavedHeight + InfoBar.ActualHeight;
        }

        private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            InfoBar.Clear();
            Message = null;
            Height = SavedHeight;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = ShutdownAgentControl.Success;
            Close();
        }
    }
}

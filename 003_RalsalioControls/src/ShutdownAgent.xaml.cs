/*
 * Shows a WPF control with go and cancel actions; each sets Success and then executes the routed
 * Close command from this control, so its host can read Success afterwards to learn which was
 * chosen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for ShutdownAgent.xaml
    /// </summary>
    public partial class ShutdownAgent : UserControl
    {

        public bool Success { get; set; } = false;
        public bool Error { get; set; } = false;
        private Logger Log = LogManager.GetCurrentClassLogger();

        public ShutdownAgent()
        {
            InitializeComponent();
            if (!WpfUtil.IsInDesignMode)
            {
                // Background is cleared only at run time, so the designer still shows the XAML
                // background.
                Background = null;
            }
        }

        private void Go_Click(object Sender, RoutedEventArgs e)
        {
            Commands.Clear.Execute(null, this);
            WpfUtil.DoEvents();
            Success = true;
            Error = false;
            ApplicationCommands.Close.Execute(null, this);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Go, this leaves Error unchanged.
            Success = false;
            ApplicationCommands.Close.Execute(null, this);
        }

    }
}

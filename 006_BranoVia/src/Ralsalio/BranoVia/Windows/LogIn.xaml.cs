/*
 * Hosts the log-in control in a dialog window that grows to fit an error bar. On close it reports
 * whether the log-in succeeded and whether the user name changed. The height measured at load is
 * the base that each error message adds to and that clearing restores.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsalio.BranoVia.Windows
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class LogIn : Window
    {
        private double SavedHeight;

        public string Message { get; set; }
        public bool UsernameChanged { get; set; }

        public LogIn()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SavedHeight = this.ActualHeight;
        }

        private void Toast_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Messages containing "cancelled by user" are dropped, so no error bar is shown for
            // them.
            if (e.Parameter.ToString().Contains("cancelled by user"))
            {
                return;
            }

            InfoBar.Error(e.Parameter.ToString());
            this.Message = e.Parameter.ToString();

            // Lets pending layout run so that InfoBar.ActualHeight reflects the new message before
            // the window is resized.
            WpfUtil.DoEvents();
            
            // The height is always the base plus the bar, so repeated messages do not keep growing
            // the window.
            this.Height = this.SavedHeight + InfoBar.ActualHeight;
        }

        private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            InfoBar.Clear();
            this.Message = null;
            this.Height = this.SavedHeight;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Copies the control's results to the window before closing, so the caller can read
            // them after ShowDialog returns.
            this.DialogResult = this.LogInControl.Success;
            this.UsernameChanged = this.LogInControl.UsernameChanged;
            this.Close();
        }

        private void SignUp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var x = new SignUp();
            x.ShowDialog();
        }
    }
}

/*
 * Runs the log-in dialog. It grows by the info bar's height while an error shows and shrinks back
 * when the error is cleared. On close it hands the log-in control's result to the caller.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralsalio.Plus.Windows
{
    /// <summary>
    /// Interaction logic for LogIn.xaml
    /// </summary>
    public partial class LogIn : Window
    {
        /// <summary>
        /// Height measured at load, the base that both resizes start from.
        /// </summary>
        private double SavedHeight;

        public string Message { get; set; }
        public bool UsernameChanged { get; set; }

        public LogIn()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) => SavedHeight = ActualHeight;

        private void Toast_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A user-cancelled sign-in is not shown as an error.
            if (e.Parameter.ToString().Contains("cancelled by user"))
                return;

            InfoBar.Error(e.Parameter.ToString());
            Message = e.Parameter.ToString();
            // Lets layout run so InfoBar.ActualHeight reflects the new message; for example, a
            // saved height of 300 and a bar 40 high give 340.
            WpfUtil.DoEvents();
            Height = SavedHeight + InfoBar.ActualHeight;
        }

        private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            InfoBar.Clear();
            Message = null;
            // Back to the loaded height, whatever the bar's height was.
            Height = SavedHeight;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The caller reads UsernameChanged after ShowDialog returns.
            DialogResult = LogInControl.Success;
            UsernameChanged = LogInControl.UsernameChanged;
            Close();
        }

        private void SignUp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Owned modal window: it stays over the log-in dialog and blocks it until closed.
            var SignUp = new SignUp();
            SignUp.Owner = this;
            SignUp.ShowDialog();
        }
    }
}

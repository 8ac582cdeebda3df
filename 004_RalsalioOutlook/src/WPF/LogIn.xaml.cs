/*
 * Hosts a login control in a dialog window and reacts to routed commands. Error toasts go to an
 * info bar that grows the window, and clearing shrinks the window back to the height saved at
 * load. Closing copies the control's success and username-changed flags out as the dialog result,
 * and sign-up closes the window before opening the sign-up page.
 */
namespace Ralsalio.Outlook.WPF
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using Ralsalio.Controls;

    /// <summary>
    /// Interaction logic for LogIn.xaml
    /// </summary>
    public partial class LogIn : Window
    {
        /// <summary>
        /// Height measured once the window has loaded; the info bar's height is added to it to show
        /// an error and dropped from it again on clear.
        /// </summary>
        private double SavedHeight;

        public string Message { get; set; }

        public bool UsernameChanged { get; set; }

        public LogIn()
        {
            this.InitializeComponent();
        }

        #region Window (WPF) Event Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SavedHeight = this.ActualHeight;
        }

        #endregion

        #region Control (WPF) Event Handlers
        private void Toast_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Messages containing this phrase are ignored, so nothing is shown, stored or resized
            // for them.
            if (e.Parameter.ToString().Contains("cancelled by user"))
            {
                return;
            }

            this.InfoBar.Error(e.Parameter.ToString());

            this.Message = e.Parameter.ToString();

            // Lets pending layout run so the info bar's ActualHeight already includes the new
            // message when it is added to the saved height.
            WpfUtil.DoEvents();

            this.Height = this.SavedHeight + this.InfoBar.ActualHeight;
        }

        private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.InfoBar.Clear();

            this.Message = null;

            this.Height = this.SavedHeight;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = this.LogInControl.Success;

            this.UsernameChanged = this.LogInControl.UsernameChanged;

            this.Close();
        }

        private void SignUp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();

            // Fire and (try to) forget.
            NetUtil.NavigateUrl(Env.UrlSignUp);
        }

        #endregion
    }
}

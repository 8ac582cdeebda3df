/*
 * Sign-up window that shows command-driven error messages in an info bar and grows to fit the bar.
 * Its height at load is kept so that clearing the bar can restore it. Closing reports the
 * registration result as the dialog result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsalio.Outlook.WPF
{
    /// <summary>
    /// Interaction logic for SignUp.xaml
    /// </summary>
    /// 

    public partial class SignUp : Window
    {
        double SavedHeight;

        public string Message { get; set; }

        public SignUp()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.SavedHeight = this.ActualHeight;
        }

        private void Toast_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter.ToString().Contains("cancelled by user"))
            {
                return;
            }
            InfoBar.Error(e.Parameter.ToString());
            Message = e.Parameter.ToString();

            // Lets layout run so InfoBar.ActualHeight reflects the new message before the window
            // height is computed.
            WpfUtil.DoEvents();
            this.Height = SavedHeight + InfoBar.ActualHeight;
        }

        private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            InfoBar.Clear();
            Message = null;
            this.Height = this.SavedHeight;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = RegisterControl.Success;
            this.Close();
        }
    }
}

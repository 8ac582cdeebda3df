using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for SignUp.xaml: opens the sign-up page in the browser and closes the host
    /// dialog, telling it through Success whether the page was opened.
    /// </summary>
    public partial class SignUp : UserControl
    {
        public bool Success { get; set; } = false;

        public SignUp()
        {
            InitializeComponent();
            if (!WpfUtil.IsInDesignMode)
            {
                // The design surface keeps its background; at runtime the host shows through.
                Background = null;
            }
        }

        private void Go_Click(object sender, RoutedEventArgs e)
        {
            Commands.Clear.Execute(null, this);
            WpfUtil.DoEvents();
            try
            {
                NetUtil.NavigateUrl(Env.UrlSignUp);
            }
            catch (Exception Bummer)
            {
                // The host shows the reason and the dialog stays open.
                Success = false;
                Commands.Toast.Execute(string.Format("Can't open the sign-up page ('{0}'): {1}", Env.UrlSignUp, Bummer.Message), this);
                return;
            }
            Success = true;
            Commands.Close.Execute(null, this);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Success = false;
            Commands.Close.Execute(null, this);
        }
    }
}

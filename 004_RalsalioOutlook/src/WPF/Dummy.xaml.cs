/*
 * User control with no logic of its own, whose constructor only loads the XAML layout.
 */
using System.Windows.Controls;
using System.Windows;

namespace Ralsalio.Outlook.WPF
{
    /// <summary>
    /// Interaction logic for Dummy.xaml
    /// </summary>
    /// 
    public partial class Dummy : System.Windows.Controls.UserControl
    {
        public Dummy()
        {
            this.InitializeComponent();
        }
    }
}

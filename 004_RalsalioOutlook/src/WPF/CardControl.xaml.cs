/*
 * User control whose code only loads its XAML layout and holds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Outlook.WPF
{
    public partial class CardControl : System.Windows.Controls.UserControl
    {
        public CardControl()
        {
            this.InitializeComponent();
        }
    }
}

/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using Ralsalio.Controls;
using System.Windows.Controls;

namespace Ralsalio.Controls
{
    public partial class BaseCondensed : UserControl
    {
        public BaseCondensed()
        {
            this.InitializeComponent();
        }
    }
}

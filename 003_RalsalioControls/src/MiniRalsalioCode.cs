/*
 * Code-behind for a user control whose constructor only loads its XAML; it has no logic of its
 * own.
 */
using NLog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for MiniRalsalioCode.xaml
    /// </summary>
    public partial class MiniRalsalioCode : UserControl
    {
        public MiniRalsalioCode()
        {
            InitializeComponent();
        }
    }
}

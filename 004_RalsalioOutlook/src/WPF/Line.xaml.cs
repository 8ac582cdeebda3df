namespace Ralsalio.Outlook.WPF
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Line.xaml
    /// </summary>
    public partial class Line : UserControl
    {
        /// <summary>
        /// Wraps a Separator so it can be placed as its own control.
        /// </summary>
        public Line()
        {
            InitializeComponent();
        }
    }
}

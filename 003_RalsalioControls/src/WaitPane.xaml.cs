/*
 * A WPF user control that exposes its Heading text as a dependency property, so XAML can bind,
 * style or animate it.
 */
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for WaitPane.xaml
    /// </summary>
    public partial class WaitPane : UserControl
    {
        public WaitPane()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Registered as "Heading" with a null default; the name must match the wrapper property
        /// for XAML to resolve it.
        /// </summary>
        public static readonly DependencyProperty HeadingProperty =
          DependencyProperty.Register("Heading", typeof(string), typeof(WaitPane), new UIPropertyMetadata(null));




        public string Heading
        {
            // Bindings call GetValue and SetValue directly, so logic added to this accessor may be
            // skipped.
            get { return (string)GetValue(HeadingProperty); }
            set { SetValue(HeadingProperty, value); }
        }

        NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
    }
}

/*
 * Code-behind for a resource dictionary: a Border in one of its templates calls this handler on
 * load to stretch the ContentPresenter that hosts it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls.Resources
{
    public partial class Common : ResourceDictionary
    {
        public Common() : base()
        {
            InitializeComponent();
        }

        // =====================================================================

        public void ExpanderSectionLoaded( object Sender, RoutedEventArgs e )
        {
            Border r = Sender as Border;
            // This handler expects to be attached to a Border whose templated parent is a
            // ContentPresenter.
            ContentPresenter p = r.TemplatedParent as ContentPresenter;
            p.HorizontalAlignment = HorizontalAlignment.Stretch;
        }
    }
}

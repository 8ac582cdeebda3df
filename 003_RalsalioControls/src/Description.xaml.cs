/*
 * Code-behind for a user control that, whenever its data context changes, points every BindingMeta
 * resource at the new data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls
{
    public partial class Description : UserControl
    {
        public Description()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Entries whose value is not a BindingMeta are left untouched.
            foreach (System.Collections.DictionaryEntry item in Resources)
            {
                if (item.Value is BindingMeta)
                {
                    (item.Value as BindingMeta).Source = this.DataContext;
                }
            }
        }
    }
}

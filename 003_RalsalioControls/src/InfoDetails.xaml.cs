/*
 * Shows or hides the image column by comparing the details grid's width with IdealMinWidth when
 * the control loads, and copies a bool from the notes-showing command onto the notes toggle
 * button.
 */
using System.Windows;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for InfoDetails.xaml
    /// </summary>
    public partial class InfoDetails : CardDetails
    {
        public InfoDetails()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Lockdown();
        }

        protected override void Lockdown()
        {
            // A grid narrower than the minimum hides the image column, and an equal or wider one
            // shows it; each setter runs only when the flag differs.
            if (DetailsGrid.ActualWidth < IdealMinWidth)
            {
                if (CardDetails.GetShowImageColumn(this))
                {
                    CardDetails.SetShowImageColumn(this, false);
                }
            }
            else if (DetailsGrid.ActualWidth >= IdealMinWidth)
            {
                if (!CardDetails.GetShowImageColumn(this))
                {
                    CardDetails.SetShowImageColumn(this, true);
                }
            }
        }

        private void NotesShowing_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // A null or non-bool parameter leaves the button unchanged.
            if (!(e.Parameter is bool))
            {
                return;
            }

            NotesButton.IsChecked = (bool)e.Parameter;
        }
    }
}

/*
 * Links the ribbon's preview toggle button to the Tasks control and handles the toggle-preview and
 * reset-dimensions commands for it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for TasksControl.xaml
    /// </summary>
    public partial class TasksControl : UserControl
    {
        // TasksRibbon, InfoBar and Tasks are the public x:Name fields of TasksControl.xaml.

        #region Properties - Public

        public bool PreviewColumnVisible
        {
            get
            {
                // An unset toggle (null) counts as hidden.
                return TasksRibbon.TogglePreviewButton.IsChecked ?? false;
            }

            set
            {
                // Writes only on a change, so setting the current value leaves the button
                // unchanged.
                if (TasksRibbon.TogglePreviewButton.IsChecked != value)
                {
                    TasksRibbon.TogglePreviewButton.IsChecked = value;
                }
            }
        }

        #endregion

        #region Constructor

        public TasksControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        private void TogglePreview_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Flips the toggle only when the parameter is a Tasks instance. Either way, the
            // current state is then pushed to Tasks.
            if (e.Parameter is Tasks)
                PreviewColumnVisible = !PreviewColumnVisible;

            Tasks.TogglePreview(PreviewColumnVisible);
        }

        private void ResetDimensions_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Reset is available only after the dimensions have moved away from their original
            // values.
            e.CanExecute = !Tasks.OriginalDimensions;
        }

        private void ResetDimensions_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Tasks.ResetDimensions();
        }
        #endregion
    }
}

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for TaskPanel.xaml: shows the task of the card in the card view model, or a
    /// prompt to add one while the card has no task.
    /// </summary>
    public partial class TaskPanel : UserControl
    {
        private Ralsalio.Card.Meta Meta;

        public TaskPanel()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) =>
            {
                var oldViewModel = e.OldValue as CardViewModel;
                if (oldViewModel != null)
                    oldViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                var newViewModel = e.NewValue as CardViewModel;
                if (newViewModel != null)
                    newViewModel.PropertyChanged += ViewModel_PropertyChanged;
                Update();
            };
            Update();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Card")
                Dispatcher.BeginInvoke(new System.Action(Update));
        }

        private void Meta_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new System.Action(Lockdown));
        }

        /// <summary>
        /// Follows the meta of the current card, whose task fields change as the task is edited.
        /// </summary>
        private void Update()
        {
            if (Meta != null)
                Meta.PropertyChanged -= Meta_PropertyChanged;

            var viewModel = DataContext as CardViewModel;
            Meta = viewModel != null && viewModel.Card != null ? viewModel.Card.Meta : null;

            if (Meta != null)
                Meta.PropertyChanged += Meta_PropertyChanged;

            Lockdown();
        }

        private void Lockdown()
        {
            bool hasTask = Meta != null && !Meta.IsTaskEmpty;
            TaskSummary.Visibility = hasTask ? Visibility.Visible : Visibility.Collapsed;
            NoTask.Visibility = hasTask ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}

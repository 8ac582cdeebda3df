using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for TagsPanel.xaml: shows the tags of the card in the card view model; a
    /// click opens or closes the tags editor in the card's dynamic pane.
    /// </summary>
    public partial class TagsPanel : UserControl
    {
        public TagsPanel()
        {
            InitializeComponent();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as CardControlViewModel;
            if (viewModel == null || viewModel.Card == null)
                return;

            viewModel.ShowTags = !viewModel.ShowTags;
            e.Handled = true;
        }
    }
}

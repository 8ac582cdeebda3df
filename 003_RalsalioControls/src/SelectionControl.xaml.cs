using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for SelectionControl.xaml: picks one or more local cards for the Outlook
    /// add-in. The host names the dialog's parts with Set and reads the chosen short codes from the
    /// view model once a choice has been sent.
    /// </summary>
    public partial class SelectionControl : UserControl
    {
        public static readonly DependencyProperty PreviewImageHeightProperty =
            DependencyProperty.Register("PreviewImageHeight", typeof(double), typeof(SelectionControl), new FrameworkPropertyMetadata(-1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Height of the picture in the preview; -1 keeps the preview's own height.
        /// </summary>
        public double PreviewImageHeight
        {
            get { return (double)GetValue(PreviewImageHeightProperty); }
            set { SetValue(PreviewImageHeightProperty, value); }
        }

        private double mPreviewColumnWidth = 260;
        /// <summary>
        /// Width of the preview column while it shows.
        /// </summary>
        public double PreviewColumnWidth
        {
            get { return PreviewColumnVisible ? PreviewColumn.Width.Value : mPreviewColumnWidth; }
            set
            {
                mPreviewColumnWidth = value;
                if (PreviewColumnVisible)
                    PreviewColumn.Width = new GridLength(value);
            }
        }

        public bool PreviewColumnVisible
        {
            get { return PreviewButton.IsChecked == true; }
            set { PreviewButton.IsChecked = value; }
        }

        public SelectionViewModel SelectionViewModel { get; private set; }

        private string mEmptyMessage;

        public SelectionControl()
        {
            InitializeComponent();
            PreviewButton.Checked += (sender, e) => ShowPreview();
            PreviewButton.Unchecked += (sender, e) => ShowPreview();
        }

        /// <summary>
        /// Names the dialog: the ribbon tab (Title), its group (GroupLabel), the select button (ButtonLabel,
        /// LargeImage, SmallImage), the list's name column (ListLabel), the text shown while there are no
        /// cards (EmptyMessage), and whether one or several cards may be chosen.
        /// </summary>
        public void Set(string Title, string GroupLabel, string ButtonLabel, string ListLabel, string EmptyMessage, ImageSource LargeImage, ImageSource SmallImage, SelectionMode SelectionMode)
        {
            SelectionTab.Header = Title;
            SelectionGroup.Header = GroupLabel;
            SelectButton.Label = ButtonLabel;
            SelectButton.LargeImageSource = LargeImage;
            SelectButton.SmallImageSource = SmallImage;
            NameColumn.Header = ListLabel;
            mEmptyMessage = EmptyMessage;
            EmptyText.Text = EmptyMessage;
            SearchResults.SelectionMode = SelectionMode;
            ShowEmpty();
        }

        private void ShowPreview()
        {
            if (PreviewButton.IsChecked == true)
            {
                PreviewColumn.Width = new GridLength(mPreviewColumnWidth);
                PreviewSplitter.Visibility = Visibility.Visible;
                Preview.Visibility = Visibility.Visible;
            }
            else
            {
                if (PreviewColumn.Width.Value > 0)
                    mPreviewColumnWidth = PreviewColumn.Width.Value;
                PreviewColumn.Width = new GridLength(0);
                PreviewSplitter.Visibility = Visibility.Collapsed;
                Preview.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The empty text shows once a search has finished without cards.
        /// </summary>
        private void ShowEmpty()
        {
            var results = SelectionViewModel == null ? null : SelectionViewModel.SearchResults;
            bool empty = results != null && results.Mode == null && (results.Cards == null || results.Cards.Count == 0);
            EmptyText.Visibility = empty && !string.IsNullOrEmpty(mEmptyMessage) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(DataContext is SelectionViewModel))
                return;

            SelectionViewModel = DataContext as SelectionViewModel;
            SelectionViewModel.SearchResults.PropertyChanged += SearchResults_PropertyChanged;
            ShowEmpty();
        }

        private void SearchResults_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Mode" || e.PropertyName == "Cards")
                Dispatcher.BeginInvoke(new System.Action(ShowEmpty));
        }

        private void QueryText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return || SelectionViewModel == null)
                return;

            SelectionViewModel.SearchResults.SearchCommand.Execute(QueryText.Text);
            e.Handled = true;
        }

        private void SearchResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectionViewModel == null)
                return;

            SelectionViewModel.SearchResults.SelectedCards = SearchResults.SelectedItems.Cast<CardViewModel>().ToList();
        }

        private void SearchResult_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListViewItem;
            if (SelectionViewModel == null || item == null || !(item.DataContext is CardViewModel))
                return;

            var card = (item.DataContext as CardViewModel).Card;
            if (card != null)
                SelectionViewModel.OpenCardCommand.Execute(card.ShortCode);
        }
    }
}

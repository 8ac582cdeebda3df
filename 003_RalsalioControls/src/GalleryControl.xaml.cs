using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for GalleryControl.xaml: the main window of Plus. It shows the
    /// GalleryViewModel it is given: the local cards found (with a preview of the selected one), the
    /// showcase of featured businesses, the gallery's messages and a subscription tab run by a
    /// SubscriptionViewModel that shares the gallery's Messenger.
    /// </summary>
    public partial class GalleryControl : UserControl
    {
        public static readonly DependencyProperty PreviewImageHeightProperty =
            DependencyProperty.Register("PreviewImageHeight", typeof(double), typeof(GalleryControl), new FrameworkPropertyMetadata(-1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Height of the picture in the preview; -1 keeps the preview's own height.
        /// </summary>
        public double PreviewImageHeight
        {
            get { return (double)GetValue(PreviewImageHeightProperty); }
            set { SetValue(PreviewImageHeightProperty, value); }
        }

        public double PreviewColumnWidth
        {
            get { return PreviewColumn.Width.Value; }
            set { PreviewColumn.Width = new GridLength(value); }
        }

        public bool RibbonIsMinimised
        {
            get { return Ribbon.IsMinimized; }
            set { Ribbon.IsMinimized = value; }
        }

        public GalleryViewModel GalleryViewModel { get; private set; }

        public SubscriptionViewModel SubscriptionViewModel { get; private set; }

        public GalleryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Refreshes the log-in, database and version state of the gallery and of the subscription.
        /// </summary>
        public void CheckCredentials()
        {
            if (GalleryViewModel != null)
                GalleryViewModel.CheckCredentials();
            if (SubscriptionViewModel != null)
                SubscriptionViewModel.CheckCredentials();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(DataContext is GalleryViewModel))
                return;

            GalleryViewModel = DataContext as GalleryViewModel;
            SubscriptionViewModel = new SubscriptionViewModel(Dispatcher) { Messenger = GalleryViewModel.Messenger };
            SubscriptionTab.DataContext = SubscriptionViewModel;
        }

        private void QueryText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return || GalleryViewModel == null)
                return;

            GalleryViewModel.SearchResults.SearchCommand.Execute(QueryText.Text);
            e.Handled = true;
        }

        private void SearchResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GalleryViewModel == null)
                return;

            GalleryViewModel.SearchResults.SelectedCards = SearchResults.SelectedItems.Cast<CardViewModel>().ToList();
        }

        private void SearchResult_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListViewItem;
            if (GalleryViewModel == null || item == null || !(item.DataContext is CardViewModel))
                return;

            var card = (item.DataContext as CardViewModel).Card;
            if (card != null)
                GalleryViewModel.OpenCardCommand.Execute(card.ShortCode);
        }
    }
}

/*
 * Connects the SearchViewModel that arrives as DataContext to the window's widgets. On that change
 * the control stores the model, subscribes the InfoBar to the model's exception and info messages,
 * and starts the credential check. Every other handler does nothing until the model is stored.
 * Enter runs the search, the list selection is copied into SelectedCards, and a double-click opens
 * a card by its short code.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for SearchControl.xaml: the search window of Plus. It shows the
    /// SearchViewModel it is given: the local cards found, a preview of the selected one, and in its
    /// InfoBar the messages the search sends through the Messenger (the host writes to it too).
    /// </summary>
    public partial class SearchControl : UserControl
    {
        public static readonly DependencyProperty PreviewImageHeightProperty =
            DependencyProperty.Register("PreviewImageHeight", typeof(double), typeof(SearchControl), new FrameworkPropertyMetadata(-1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Height of the picture in the preview; -1 keeps the preview's own height.
        /// </summary>
        public double PreviewImageHeight
        {
            get { return (double)GetValue(PreviewImageHeightProperty); }
            set { SetValue(PreviewImageHeightProperty, value); }
        }

        /// <summary>
        /// Setting always makes a fixed pixel width, and the getter returns only the number, so a
        /// star or Auto width reads back without its unit.
        /// </summary>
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

        public SearchViewModel SearchViewModel { get; private set; }

        public SearchControl()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(DataContext is SearchViewModel))
                return;

            SearchViewModel = DataContext as SearchViewModel;
            // With no Messenger the search still works, but the InfoBar gets nothing from the
            // model.
            if (SearchViewModel.Messenger != null)
            {
                // A null message clears the bar.
                SearchViewModel.Messenger.Register<MessageViewModel>(BaseViewModel.ExceptionMessage, Message => Dispatcher.BeginInvoke(new System.Action(() => Show(Message))));
                // BeginInvoke queues Show on the control's dispatcher thread, so a message sent
                // from a worker thread never touches the InfoBar directly.
                SearchViewModel.Messenger.Register<MessageViewModel>(BaseViewModel.InfoMessage, Message => Dispatcher.BeginInvoke(new System.Action(() => Show(Message))));
            }

            // Skipped in the designer, so the design surface does not run the model's credential
            // check.
            if (!WpfUtil.IsInDesignMode)
                SearchViewModel.CheckCredentials();
        }

        private void Show(MessageViewModel Message)
        {
            if (Message == null || Message.Message == null)
                InfoBar.Clear();
            else
                InfoBar.Custom(Message.Message, Message.Status, Message.Action);
        }

        private void QueryText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return || SearchViewModel == null)
                return;

            SearchViewModel.SearchResults.SearchCommand.Execute(QueryText.Text);
            // Marking the key as handled stops Enter from going any further through the routed
            // event route.
            e.Handled = true;
        }

        private void SearchResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SearchViewModel == null)
                return;

            // A new list is built from the whole current selection each time, so SelectedCards is
            // replaced rather than changed in place.
            SearchViewModel.SearchResults.SelectedCards = SearchResults.SelectedItems.Cast<CardViewModel>().ToList();
        }

        private void SearchResult_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListViewItem;
            if (SearchViewModel == null || item == null || !(item.DataContext is CardViewModel))
                return;

            var card = (item.DataContext as CardViewModel).Card;
            if (card != null)
                SearchViewModel.OpenCardCommand.Execute(card.ShortCode);
        }
    }
}

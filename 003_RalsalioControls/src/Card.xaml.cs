/*
 * Code-behind for a WPF card control that picks a details view to match the card's type and relays
 * picture strip, scroll and pane commands to a CardControlViewModel. DataContextChanged captures
 * the view model and subscribes to its PropertyChanged, so that a new non-null Card rebuilds the
 * details pane through SelectTemplates. Loaded then copies toolbar and logo widths into the view
 * model, sets IsLoaded and calls Lockdown. The command handlers mostly return early when no view
 * model is set and otherwise forward to its commands or flags. The mouse and selection handlers
 * share the PictureStrip selection, the DynamicPane readiness check and the view model's
 * DynamicItem.
 */
namespace Ralsalio.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    public partial class Card : UserControl
    {
        public Card()
        {
            this.InitializeComponent();
            this.SlideShow.Visibility = Visibility.Collapsed;
        }
        public CardControlViewModel CardControlViewModel { get; set; }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A zero ActualWidth means layout has not run yet, so a 1x1 arrange pass is forced
            // before the widths below are read.
            if (this.ActualWidth == 0)
            {
                this.Arrange(new Rect(0, 0, 1, 1));
            }
            if (this.CardControlViewModel != null)
            {
                this.CardControlViewModel.PictureStripToolbarWidth = this.PictureStripToolbar.ActualWidth;
                this.CardControlViewModel.DynamicPaneToolbarWidth = this.DynamicPaneToolbar.ActualWidth;
                this.CardControlViewModel.RalsalioLogoWidth = this.RalsalioLogo.ActualWidth;
                // The maximum details width is the sum of the two toolbar widths; for example, 200
                // and 300 give 500.
                this.CardControlViewModel.DetailsPaneMaxWidth = this.PictureStripToolbar.ActualWidth + this.DynamicPaneToolbar.ActualWidth;
                this.CardControlViewModel.IsLoaded = true;
                // Lockdown is called only after the widths and IsLoaded have been set.
                this.CardControlViewModel.Lockdown();
            }
        }
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is CardControlViewModel)
            {
                this.CardControlViewModel = this.DataContext as CardControlViewModel;
                if (this.CardControlViewModel != null)
                {
                    // Only the "Card" property is acted on. A non-null Card rebuilds the details
                    // pane through the application dispatcher, so the pane content is replaced on
                    // the UI thread even when the notification comes from elsewhere.
                    this.CardControlViewModel.PropertyChanged += (CardViewModel_Sender, CardViewModel_EventArgs) =>
                    {
                        switch (CardViewModel_EventArgs.PropertyName)
                        {
                            case "Card":
                                {
                                    if (this.CardControlViewModel.Card != null)
                                    {
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            this.SelectTemplates();
                                        }));
                                    }
                                    break;
                                }
                        }
                    };
                }
            }
            // This runs whatever the new DataContext is; if it is not a CardControlViewModel, the
            // previously captured view model and its card decide the template.
            SelectTemplates();
        }
        /// <summary>
        /// Does nothing without a view model or a card; otherwise it sets a fresh details control
        /// into DetailsPane on every call, replacing the old one. For example, OwnerGoods gets a
        /// ListingDetails, and any type not listed gets a BaseDetails.
        /// </summary>
        public void SelectTemplates()
        {
            if (this.CardControlViewModel == null)
                return;
            if (this.CardControlViewModel.Card == null)
                return;
            switch (this.CardControlViewModel.Card.CardType)
            {
                case Ralsalio.Card.CardType.Listing:
                case Ralsalio.Card.CardType.OwnerGoods:
                case Ralsalio.Card.CardType.OtherGoods:
                    {
                        var newContent = new ListingDetails();
                        this.DetailsPane.Content = newContent;
                        break;
                    }
                case Ralsalio.Card.CardType.Business:
                    {
                        var newContent = new BusinessDetails();
                        this.DetailsPane.Content = newContent;
                        break;
                    }
                case Ralsalio.Card.CardType.Personal:
                    {
                        var newContent = new PersonalDetails();
                        this.DetailsPane.Content = newContent;
                        break;
                    }
                case Ralsalio.Card.CardType.Info:
                    {
                        var newContent = new InfoDetails();
                        this.DetailsPane.Content = newContent;
                        break;
                    }
                case Ralsalio.Card.CardType.RealEstate:
                    {
                        var newContent = new RealEstateDetails();
                        this.DetailsPane.Content = newContent;
                        break;
                    }
                default:
                    {
                        var newContent = new BaseDetails();
                        this.DetailsPane.Content = newContent;
                        break;
                    }
            }
        }
        /// <summary>
        /// Runs ShowNoneCommand before scrolling the strip so the selected item is visible.
        /// </summary>
        private void SwitchImage()
        {
            this.CardControlViewModel.ShowNoneCommand.Execute(null);
            this.PictureStrip.ScrollIntoView(this.PictureStrip.SelectedItem);
        }
        private void DetailsPaneScroll_Executed(System.Object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is UIElement)
            {
                var element = e.Parameter as UIElement;
                // The element must sit inside DetailsPaneScroller for TransformToAncestor to
                // succeed.
                GeneralTransform transform = element.TransformToAncestor(this.DetailsPaneScroller);
                Rect rectangle = transform.TransformBounds(new Rect(new Point(0, 0), element.RenderSize));
                // The element's top relative to the visible area plus the current offset gives the
                // absolute offset that puts the element at the top; an element 120 below the
                // viewport top at offset 300 scrolls to 420.
                this.DetailsPaneScroller.ScrollToVerticalOffset(rectangle.Top + this.DetailsPaneScroller.VerticalOffset);
            }
        }
        private void Go_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.CardControlViewModel == null)
                return;
            if (e.Parameter == null)
                return;
            // Only CardImage parameters are forwarded to GoCommand; anything else is ignored.
            if (!(e.Parameter is Ralsalio.Card.Items.CardImage))
                return;
            var parameter = e.Parameter as Ralsalio.Card.Items.CardImage;
            this.CardControlViewModel.GoCommand.Execute(parameter);
        }
        private void PictureStrip_SelectionChanged(System.Object sender, SelectionChangedEventArgs e)
        {
            this.SwitchImage();
        }
        private void PictureStripItem_PreviewMouseLeftButtonDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Object listItemContext = null;
            var position = e.GetPosition(this.PictureStrip);
            // Hit-tests at the mouse position and walks up to the enclosing ListViewItem to find
            // the clicked item's data; a click outside any item leaves listItemContext null.
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(this.PictureStrip, position);
            if ((hitTestResult != null) && (hitTestResult.VisualHit is FrameworkElement))
            {
                var frameworkelement = WpfUtil.FindParentByType(typeof(ListViewItem), hitTestResult.VisualHit as FrameworkElement) as ListViewItem;
                if (frameworkelement != null)
                {
                    listItemContext = frameworkelement.DataContext;
                }
            }
            if (!this.DynamicPane.Ready(false))
            {
                // Marking the event handled while the dynamic pane is not ready stops the ListView
                // from changing the selection.
                e.Handled = true;
                return;
            }
            // Compared before assigning, because a changed selection raises SelectionChanged,
            // which already calls SwitchImage.
            bool isChanged = (this.PictureStrip.SelectedItem != listItemContext);
            this.PictureStrip.SelectedItem = listItemContext;
            // Re-clicking the selected item raises no SelectionChanged, so DynamicItem is set and
            // SwitchImage is called here instead.
            if (!isChanged)
            {
                this.CardControlViewModel.DynamicItem = this.PictureStrip.SelectedItem;
                this.SwitchImage();
            }
        }
        private void PictureStripItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.CardControlViewModel != null)
            {
                // A double-click on a strip item toggles the maximised state of the dynamic pane.
                this.CardControlViewModel.ToggleMaximiseDynamicPaneCommand.Execute(null);
            }
        }
        /// <summary>
        /// Notes, tags and task toggles (parameter true or false) and map requests (parameter the
        /// address's BindingMeta) raised in the details pane or the ribbon set what the dynamic pane
        /// shows.
        /// </summary>
        private void DynamicView_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.CardControlViewModel == null)
                return;
            // ShowMap is handled before the bool test because its parameter is a BindingMeta; any
            // other parameter type sets ShowMap to null.
            if (e.Command == Commands.ShowMap)
            {
                this.CardControlViewModel.ShowMap = e.Parameter as BindingMeta;
                return;
            }
            // The remaining commands need a bool parameter; a bool with an unrecognised command
            // changes nothing.
            if (!(e.Parameter is bool))
                return;
            var show = (bool)e.Parameter;
            if (e.Command == Commands.ShowNotes)
                this.CardControlViewModel.ShowNotes = show;
            else if (e.Command == Commands.ShowTags)
                this.CardControlViewModel.ShowTags = show;
            else if (e.Command == Commands.ShowTask)
                this.CardControlViewModel.ShowTask = show;
        }
        private void ResetCard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.CardControlViewModel == null)
                return;
            // Reset is delegated entirely to the view model's ResetCardCommand, with a null
            // parameter.
            this.CardControlViewModel.ResetCardCommand.Execute(null);
        }
    }
}

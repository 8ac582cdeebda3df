/*
 * Small card display that adapts to the CardViewModel in its DataContext. ImageHeight sizes the
 * image row on load, and -1 leaves the height set in XAML. A splitter drag writes the new height
 * back to ImageHeight. Action is an inheritable attached property, "View" by default, so nested
 * elements read an ancestor's value. On each DataContext change a condensed details control is
 * chosen from the card's type, and a real estate card also gets agency and agent tabs. A click on
 * the cover runs OpenCardCommand with the card's short code.
 */
using Ralsalio.Card;
using NLog;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for MiniCard.xaml
    /// UserControl for displaying card on small card on others cards
    /// </summary>
    public partial class MiniCard : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// -1 is the unset value checked in UserControl_Loaded.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty =
           DependencyProperty.Register("ImageHeight", typeof(double), typeof(MiniCard), new UIPropertyMetadata(-1d));

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        /// <summary>
        /// Inherits lets descendants pick up a value set on an ancestor unless they set their own.
        /// </summary>
        public static readonly DependencyProperty ActionProperty =
            DependencyProperty.RegisterAttached("Action", typeof(string), typeof(MiniCard), new FrameworkPropertyMetadata("View", FrameworkPropertyMetadataOptions.Inherits));

        public static void SetAction(UIElement Element, string value)
        {
            Element.SetValue(ActionProperty, value);
        }

        public static string GetAction(UIElement Element)
        {
            return (string)Element.GetValue(ActionProperty);
        }
        public string Action
        {
            get { return (string)GetValue(ActionProperty); }
            set { SetValue(ActionProperty, value); }
        }
        #endregion

        #region Constructor

        public MiniCard()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handler
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // ImageRow keeps its XAML height while ImageHeight is still -1.
            if(ImageHeight != -1)
            {
                ImageRow.Height = new GridLength(ImageHeight);
            }
        }

        
        void Cover_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(DataContext is CardViewModel)
            {
                CardViewModel cardViewModel = DataContext as CardViewModel;
                if (cardViewModel.Card != null)
                {
                    // The short code is passed as the command parameter; Handled stops the press
                    // from routing further.
                    cardViewModel.OpenCardCommand.Execute(cardViewModel.Card.ShortCode);
                    e.Handled = true;
                }
            }
        }

        void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is CardViewModel)
            {
                CardViewModel cardViewModel = DataContext as CardViewModel;
                // Details2 and Details3 are collapsed on every change, and only the real estate
                // branch below shows them again.
                Details1.Header = "Details";
                Details2.Visibility = Visibility.Collapsed;
                Details3.Visibility = Visibility.Collapsed;
                // The first matching type check wins and returns. A card of none of the four
                // types, including a null Card, falls through to BaseCondensed.
                if (cardViewModel.Card is Business)
                {
                    DetailsContent.Content = new BusinessCondensed();
                    return;
                }
                if (cardViewModel.Card is Listing)
                {
                    DetailsContent.Content = new ListingCondensed();
                    return;
                }
                if (cardViewModel.Card is Info)
                {
                    // Replacement is true only when DetailsContent already has a DataContext at
                    // this point.
                    DetailsContent.Content = new InfoCondensed() { Replacement = DetailsContent.DataContext != null ? true : false };
                    return;
                }
                if (cardViewModel.Card is RealEstate)
                {
                    DetailsContent.Content = new RealEstateCondensed();

                    Details2.Header = "Agency";
                    // The path resolves against the tab's DataContext, and the tab's visibility
                    // follows AgencyLink.ShortCode through IsNotNullToVisibilityConverter.
                    Binding VisibilityBinding1 = new Binding("AgencyLink.ShortCode");
                    VisibilityBinding1.Converter = new IsNotNullToVisibilityConverter();
                    Details2.SetBinding(VisibilityProperty, VisibilityBinding1);
                    Details2Content.Content = new RealEstateAgency();
                    (Details2Content.Content as DependencyObject).InvalidateProperty(CardDetails.ShowImageColumnProperty);

                    Details3.Header = "Sales Agent";
                    // Same pattern as the agency tab, keyed on AgentLink.ShortCode.
                    Binding VisibilityBinding2 = new Binding("AgentLink.ShortCode");
                    VisibilityBinding2.Converter = new IsNotNullToVisibilityConverter();
                    Details3.SetBinding(VisibilityProperty, VisibilityBinding2);
                    Details3Content.Content = new RealEstateAgent();
                    (Details3Content.Content as DependencyObject).InvalidateProperty(CardDetails.ShowImageColumnProperty);

                    
                    return;
                }
                DetailsContent.Content = new BaseCondensed();

            }
        }
        void GridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Stores the dragged height, so the Loaded handler applies it again when the control
            // reloads.
            ImageHeight= ImageRow.Height.Value;
        }
        #endregion
    }
}

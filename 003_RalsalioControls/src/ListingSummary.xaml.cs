/*
 * Shows a listing card's summary across two flow documents and a contact paragraph, hiding each
 * part whose value is empty. The constructor snapshots the markup's original blocks and inlines;
 * Tidy restores that snapshot and then removes empty parts whenever the DataContext becomes a
 * CardViewModel. Zoom is driven through InformationScrollViewer, and each zoom method copies the
 * result to DetailsScrollViewer. Link clicks go to NetUtil, and image clicks flip the QR-code flag
 * on a CardControlViewModel. PersonalCardConverter passes Personal cards through a binding and
 * yields UnsetValue for anything else.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsalio.Card;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for ListingSummary.xaml
    /// </summary>
    public partial class ListingSummary: UserControl, IDynamicControl, IZoomable
    {
        #region Interface : IZoomable

        /// <summary>
        /// Always false: the summary has no edits to report.
        /// </summary>
        public bool Dirty { get { return false; } }
        /// <summary>
        /// Reads and writes only InformationScrollViewer, so setting Zoom here leaves
        /// DetailsScrollViewer unchanged, unlike the three zoom methods below.
        /// </summary>
        public double Zoom { get { return this.InformationScrollViewer.Zoom; } set { this.InformationScrollViewer.Zoom = value; } }
        public double MaxZoom { get { return this.InformationScrollViewer.MaxZoom; } set { this.InformationScrollViewer.MaxZoom = value; } }
        public double MinZoom { get { return this.InformationScrollViewer.MinZoom; } set { this.InformationScrollViewer.MinZoom = value; } }
        /// <summary>
        /// A plain stored value: changing it does not touch either scroll viewer.
        /// </summary>
        public ZoomMode ZoomMode { get; set; }
        /// <summary>
        /// True whenever the control is not in Fit mode, so it turns true again after any manual
        /// zoom step.
        /// </summary>
        public bool CanZoomFit { get { return this.ZoomMode != ZoomMode.Fit; } }
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ListingSummary()
        {
            InitializeComponent();
            // Taken after InitializeComponent because the named elements exist only then, and
            // before Tidy can remove any of them. Each is a new list, so the later Clear calls do
            // not empty these snapshots.
            this.originalDetailsBlocks = new List<Block>(this.DetailsFlowDocument.Blocks);
            this.originalInformationBlocks = new List<Block>(this.InformationFlowDocument.Blocks);
            this.originalContactInlines = new List<Inline>(this.ContactDetails.Inlines);
            ZoomFit();
        }

        private readonly List<Block> originalDetailsBlocks;
        private readonly List<Block> originalInformationBlocks;
        private readonly List<Inline> originalContactInlines;

        #endregion

        #region Implementation : IDynamicControl

        /// <summary>
        /// Always true: the control is ready as soon as it is built.
        /// </summary>
        public bool DynamicControlReady()
        {
            return true;
        }

        /// <summary>
        /// Intentionally does nothing; there is nothing to release.
        /// </summary>
        public void DynamicControlCleanUp(IInputElement Target)
        {
        }

        /// <summary>
        /// Does nothing; nothing is reset when the target changes.
        /// </summary>
        public void DynamicControlReset(DependencyObject Target)
        {
        }

        #endregion
        
        public void DecreaseZoom()
        {
            // A manual step leaves Fit mode, which makes CanZoomFit true.
            this.ZoomMode = ZoomMode.Actual;
            this.InformationScrollViewer.DecreaseZoom();
            // Copied after the step so both viewers show the same zoom.
            this.DetailsScrollViewer.Zoom = this.InformationScrollViewer.Zoom;
        }

        public void IncreaseZoom()
        {
            this.ZoomMode = ZoomMode.Actual;
            this.InformationScrollViewer.IncreaseZoom();
            this.DetailsScrollViewer.Zoom = this.InformationScrollViewer.Zoom;
        }

        public void ZoomFit()
        {
            this.ZoomMode = ZoomMode.Fit;
            // Fit sets the fixed value 110 instead of measuring the content.
            this.InformationScrollViewer.Zoom = 110;
            this.DetailsScrollViewer.Zoom = this.InformationScrollViewer.Zoom;
        }        

        #region Implementation

        /// <summary>
        /// Blocks and inlines removed for an earlier card are put back first, so a card shows every
        /// part that has a value. Calling this again is
        /// harmless, because removing an element that is already gone only returns false.
        /// </summary>
        private void Tidy()
        {
            CardViewModel cardViewModel = this.DataContext as CardViewModel;

            // A null DataContext, or one of another type, fails this test and leaves the documents
            // unchanged.
            if (cardViewModel is CardViewModel)
            {
                Ralsalio.Card.Listing listing = cardViewModel.Card as Ralsalio.Card.Listing;

                // Non-listing cards return before the restore, so the documents keep whatever the
                // previous card left.
                if (listing == null)
                    return;

                // Restore all three collections from the constructor snapshots before removing
                // anything, so parts hidden for the previous card reappear.
                this.DetailsFlowDocument.Blocks.Clear();
                this.DetailsFlowDocument.Blocks.AddRange(this.originalDetailsBlocks);
                this.InformationFlowDocument.Blocks.Clear();
                this.InformationFlowDocument.Blocks.AddRange(this.originalInformationBlocks);
                this.ContactDetails.Inlines.Clear();
                this.ContactDetails.Inlines.AddRange(this.originalContactInlines);

                //
                // Hide the Slogan inline if its empty
                //
                if (string.IsNullOrEmpty(listing.Slogan))
                    this.DetailsFlowDocument.Blocks.Remove(this.Slogan);

                //
                // Hide the Address inline if its empty
                //
                if (string.IsNullOrEmpty(listing.Address.MultiLine))
                    this.DetailsFlowDocument.Blocks.Remove(this.Address);

                //
                // Hide the Description inline if its empty
                //
                if (string.IsNullOrWhiteSpace(listing.DescriptionShort))
                    this.InformationFlowDocument.Blocks.Remove(this.DescriptionShort);

                //
                // Hide the Phone #1 parts if its empty
                //
                if (listing.Phone1.IsEmpty)
                {
                    // Heading, country image, number and line break go together, so an empty phone
                    // leaves no label or blank line behind.
                    this.ContactDetails.Inlines.Remove(this.PhoneHeading);
                    this.ContactDetails.Inlines.Remove(this.PhoneCountryImage);
                    this.ContactDetails.Inlines.Remove(this.Phone);
                    this.ContactDetails.Inlines.Remove(this.PhoneBreak);
                }

                //
                // Hide the Fax parts if its empty
                //
                if (listing.Fax.IsEmpty)
                {
                    this.ContactDetails.Inlines.Remove(this.FaxHeading);
                    this.ContactDetails.Inlines.Remove(this.FaxCountryImage);
                    this.ContactDetails.Inlines.Remove(this.Fax);
                    this.ContactDetails.Inlines.Remove(this.FaxBreak);
                }

                //
                // Hide the Email parts if its empty
                //
                if (string.IsNullOrEmpty(listing.Email1))
                {
                    // The email group has no country image, so only three inlines are removed.
                    this.ContactDetails.Inlines.Remove(this.EmailHeading);
                    this.ContactDetails.Inlines.Remove(this.Email);
                    this.ContactDetails.Inlines.Remove(this.EmailBreak);
                }

                //
                // Hide the Url parts if its empty
                //
                if (string.IsNullOrEmpty(listing.Url))
                {
                    this.ContactDetails.Inlines.Remove(this.UrlHeading);
                    this.ContactDetails.Inlines.Remove(this.Url);
                    this.ContactDetails.Inlines.Remove(this.UrlBreak);
                }

                //
                // Hide the After Hours parts if its empty
                //
                if (listing.AfterHours.IsEmpty)
                {
                    // The after-hours group has no break inline, so only heading, image and number
                    // are removed.
                    this.ContactDetails.Inlines.Remove(this.AfterHoursHeading);
                    this.ContactDetails.Inlines.Remove(this.AfterHoursCountryImage);
                    this.ContactDetails.Inlines.Remove(this.AfterHours);
                }
            }
        }

        #endregion

        #region Events

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Both type tests come before the casts below, so a click with any other sender or
            // DataContext is ignored.
            if (sender is Hyperlink && this.DataContext is CardViewModel)
            {
                CardViewModel cardViewModel = this.DataContext as CardViewModel;

                Hyperlink _hyperlink = (Hyperlink)sender;
                // Passes the current card and the link's target string to NetUtil, with false as
                // the third argument.
                NetUtil.RedirectUrl(cardViewModel.Card, _hyperlink.NavigateUri.ToString(), false);
            }
        }

        private void Email_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink)
            {
                Hyperlink _hyperlink = (Hyperlink)sender;

                // Taken from the link's NavigateUri, which the markup sets.
                String returnValue = _hyperlink.NavigateUri.ToString();

                // A target without the scheme gets "mailto:" put in front; one that already
                // contains it anywhere is passed on unchanged.
                if (!returnValue.Contains("mailto:"))
                    returnValue = String.Format("{0}{1}", "mailto:", returnValue);

                NetUtil.Email(returnValue);
            }
        }

        /// <summary>
        /// Runs on every DataContext change, and Tidy checks again for a listing card.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is CardViewModel)
                Tidy();
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Checks for CardControlViewModel, a different type from the CardViewModel that Tidy
            // uses.
            if (!(this.DataContext is CardControlViewModel))
                return;

            var viewModel = this.DataContext as CardControlViewModel;
            // Each click flips the flag, so clicking twice returns the summary to its first state.
            viewModel.Summary_ShowQrCode = !viewModel.Summary_ShowQrCode;
        }

        private void Image_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is CardControlViewModel))
                return;

            var viewModel = this.DataContext as CardControlViewModel;
            // Same toggle as the image handler, so the image and its hyperlink both switch the
            // same flag.
            viewModel.Summary_ShowQrCode = !viewModel.Summary_ShowQrCode;
        }

        private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // WPF reports a positive Delta (usually 120 per notch) when the wheel turns forward,
            // so an offset of 300 becomes 180 and the view scrolls up. The event is not marked
            // handled here.
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.ContentVerticalOffset - e.Delta);
        }
        #endregion
    }

    /// <summary>
    /// Converter from base to specialised type
    /// </summary>
    [ValueConversion(sourceType: typeof(Base), targetType: typeof(Personal))]
    public class PersonalCardConverter : System.Windows.Data.IValueConverter
    {
        #region Implementation : IValueConverter

        /// <summary>
        /// Convert from a card to a Personal card.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Personal cards pass through unchanged; any other value, including null, yields
            // UnsetValue, so the binding falls back to its fallback or default value.
            if ((value is Ralsalio.Card.Personal))
                return value as Ralsalio.Card.Personal;
            return System.Windows.DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Convert from a Personal card to a card.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The as-cast yields null for any value that is not a Base.
            return value as Ralsalio.Card.Base;
        }

        #endregion
}
}

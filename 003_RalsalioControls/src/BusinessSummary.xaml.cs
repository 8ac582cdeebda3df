/*
 * A WPF control that shows a business card as an information page and a details page, each in its
 * own zoomable scroll viewer, and implements IDynamicControl and IZoomable. The zoom methods drive
 * InformationScrollViewer and then copy its zoom to DetailsScrollViewer, so both pages stay in
 * step. When the DataContext becomes a CardViewModel, Tidy restores the full layout and then
 * removes the blocks and inlines for empty business fields. Click handlers send links to NetUtil
 * or flip the QR code flag on a CardControlViewModel. A converter at the end passes only Listing
 * cards through a binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ralsalio;


namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for BusinessSummary.xaml
    /// </summary>
    public partial class BusinessSummary : UserControl, IDynamicControl, IZoomable
    {
        public bool Dirty { get { return false; } }

        /// <summary>
        /// The Zoom, MaxZoom and MinZoom properties read and write only InformationScrollViewer.
        /// Setting Zoom here does not update DetailsScrollViewer, unlike the Increase, Decrease and
        /// Fit methods below.
        /// </summary>
        public double Zoom
        {
            get { return InformationScrollViewer.Zoom; }
            set { InformationScrollViewer.Zoom = value; }
        }

        public double MaxZoom
        {
            get { return InformationScrollViewer.MaxZoom; }
            set { InformationScrollViewer.MaxZoom = value; }
        }

        public double MinZoom
        {
            get { return InformationScrollViewer.MinZoom; }
            set { InformationScrollViewer.MinZoom = value; }
        }

        public ZoomMode ZoomMode { get; set; }
        
        /// <summary>
        /// This is false only while the mode is Fit. A manual zoom switches the mode to Actual,
        /// which makes fitting available again.
        /// </summary>
        public bool CanZoomFit
        {
            get { return ZoomMode != ZoomMode.Fit; }
        }

        public BusinessSummary()
        {
            InitializeComponent();
            // This runs after InitializeComponent because the named scroll viewers exist only once
            // it has run.
            ZoomFit();
        }

        public bool DynamicControlReady()
        {
            return true;
        }

        /// <summary>
        /// Both cleanup methods do nothing, since the control keeps no state tied to a target.
        /// </summary>
        public void DynamicControlCleanUp(IInputElement Target)
        {
            return;
        }

        public void DynamicControlReset(DependencyObject Target)
        {
            return;
        }
        
        public void DecreaseZoom()
        {
            this.ZoomMode = ZoomMode.Actual; // if user has decide to change the zoom, stop doing auto resizing
            // InformationScrollViewer decides the size of the step, and the details viewer copies
            // the result.
            InformationScrollViewer.DecreaseZoom();
            DetailsScrollViewer.Zoom = InformationScrollViewer.Zoom;
        }

        public void IncreaseZoom()
        {
            this.ZoomMode = ZoomMode.Actual; // if user has decide to change the zoom, stop doing auto resizing
            InformationScrollViewer.IncreaseZoom();
            DetailsScrollViewer.Zoom = InformationScrollViewer.Zoom;
        }

        public void ZoomFit()
        {
            this.ZoomMode = ZoomMode.Fit;
            // Fit applies a fixed value of 110 to both viewers and takes no measurement. The
            // switch to Fit mode is what turns CanZoomFit off.
            InformationScrollViewer.Zoom = 110;
            DetailsScrollViewer.Zoom = InformationScrollViewer.Zoom;
        }
        
        /// <summary>
        /// These fields are snapshots of the full layout defined in XAML. They stay null until the
        /// first Tidy fills them.
        /// </summary>
        private List<Block> originalInformationBlocks;
        private List<Block> originalDetailsBlocks;
        private List<Inline> originalContactInlines;

        /// <summary>
        /// Removed blocks and inlines are put back before each tidy, so every card starts from the
        /// full layout. The short description is dropped when blank or whitespace; the
        /// other fields are dropped only when null or empty.
        /// </summary>
        void Tidy()
        {
            // The snapshot must be taken before any removal. Otherwise fields removed for one card
            // would be lost for every later card. For example, if card A has no fax, its fax
            // inlines are removed. Switching to card B, which has a fax, first restores them from
            // the snapshot and only then checks B.
            if (originalInformationBlocks == null)
            {
                // ToList copies the items into new lists, so the later Clear calls do not empty
                // the snapshots.
                originalInformationBlocks = InformationFlowDocument.Blocks.ToList();
                originalDetailsBlocks = DetailsFlowDocument.Blocks.ToList();
                originalContactInlines = ContactDetails.Inlines.ToList();
            }
            else
            {
                InformationFlowDocument.Blocks.Clear();
                InformationFlowDocument.Blocks.AddRange(originalInformationBlocks);
                DetailsFlowDocument.Blocks.Clear();
                DetailsFlowDocument.Blocks.AddRange(originalDetailsBlocks);
                ContactDetails.Inlines.Clear();
                ContactDetails.Inlines.AddRange(originalContactInlines);
            }

            // Quick fix to gut empty fields.
            if (this.DataContext is CardViewModel)
            {
                CardViewModel cvm = this.DataContext as CardViewModel;
                // Only Business cards are trimmed. Any other card type keeps the full restored
                // layout.
                if (cvm.Card != null)
                    if (cvm.Card is Ralsalio.Card.Business)
                    {
                        Ralsalio.Card.Business business = cvm.Card as Ralsalio.Card.Business;

                        // Information page
                        if (string.IsNullOrWhiteSpace(business.DescriptionShort))
                            InformationFlowDocument.Blocks.Remove(DescriptionShort);

                        // Details page
                        if (string.IsNullOrEmpty(business.CompanyName))
                            DetailsFlowDocument.Blocks.Remove(CompanyName);
                        
                        if (string.IsNullOrEmpty(business.Address.MultiLine))
                            DetailsFlowDocument.Blocks.Remove(Address); 
                        
                        // Each empty phone entry takes its heading, country image, number and line
                        // break out together. This leaves no label or blank line behind. The Url
                        // group removes only its heading and link.
                        if (business.Phone1.IsEmpty)
                        {
                            ContactDetails.Inlines.Remove(PhoneHeading);
                            ContactDetails.Inlines.Remove(PhoneCountryImage);
                            ContactDetails.Inlines.Remove(Phone);
                            ContactDetails.Inlines.Remove(PhoneBreak);
                        }

                        if (business.BusinessFax.IsEmpty)
                        {
                            ContactDetails.Inlines.Remove(FaxHeading);
                            ContactDetails.Inlines.Remove(FaxCountryImage);
                            ContactDetails.Inlines.Remove(Fax);
                            ContactDetails.Inlines.Remove(FaxBreak);
                        }

                        if (business.Mobile1.IsEmpty)
                        {
                            ContactDetails.Inlines.Remove(MobileHeading);
                            ContactDetails.Inlines.Remove(MobileCountryImage);
                            ContactDetails.Inlines.Remove(Mobile);
                            ContactDetails.Inlines.Remove(MobileBreak);                                
                        }

                        if (string.IsNullOrEmpty(business.Email1))
                        {
                            ContactDetails.Inlines.Remove(EmailHeading);
                            ContactDetails.Inlines.Remove(Email);
                            ContactDetails.Inlines.Remove(EmailBreak);
                        }

                        if (string.IsNullOrEmpty(business.Url))
                        {
                            ContactDetails.Inlines.Remove(UrlHeading);
                            ContactDetails.Inlines.Remove(Url);
                        }
                    }
            }
        }
        
        /// <summary>
        /// This does nothing unless the sender is a Hyperlink and the DataContext is a
        /// CardViewModel. It passes the card and the link target to NetUtil.RedirectUrl with false.
        /// </summary>
        void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink)
                if (this.DataContext is CardViewModel)
                {
                    Hyperlink hyperlink = (sender as Hyperlink);
                    NetUtil.RedirectUrl((this.DataContext as CardViewModel).Card, hyperlink.NavigateUri.ToString(), false);
                }
        }

        void Email_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink)
            {
                Hyperlink hyperlink = (sender as Hyperlink);
                string uri = hyperlink.NavigateUri.ToString();
                if (!uri.Contains("mailto:"))
                    uri = string.Format("{0}{1}", "mailto:", uri);
                NetUtil.Email(uri);
            }
        }

        /// <summary>
        /// Tidy runs only when the new context is a CardViewModel. A context of any other type
        /// leaves the current layout as it is.
        /// </summary>
        void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is CardViewModel)
                Tidy();
        }

        void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The image handlers expect a CardControlViewModel rather than a CardViewModel. Each
            // click or mouse-down flips Summary_ShowQrCode, so two activations return it to where
            // it started.
            if (!(this.DataContext is CardControlViewModel))
                return; // oops
            CardControlViewModel cvm = this.DataContext as CardControlViewModel;
            cvm.Summary_ShowQrCode = !cvm.Summary_ShowQrCode;
        }

        void Image_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is CardControlViewModel))
                return; // oops
            CardControlViewModel cvm = this.DataContext as CardControlViewModel;
            cvm.Summary_ShowQrCode = !cvm.Summary_ShowQrCode;
        }

        void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // If we dont do this things skew around weirdly.
            this.ScrollViewer.ScrollToVerticalOffset(this.ScrollViewer.ContentVerticalOffset - e.Delta);
        }
    }

    /// <summary>
    /// A Listing card is passed through unchanged. Any other value returns
    /// DependencyProperty.UnsetValue, which tells the binding that no value was produced.
    /// ConvertBack casts to Base and yields null when the value is not one.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(Ralsalio.Card.Base), typeof(Ralsalio.Card.Listing))]
    public class ListingCardConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Ralsalio.Card.Listing)
                return value as Ralsalio.Card.Listing;
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value as Ralsalio.Card.Base;
        }
    }
}

/*
 * Shows a summary of an Info card in a flow document and hides fields that are empty. The
 * constructor snapshots the document's original blocks and inlines. Each time the data context
 * becomes a CardViewModel, Tidy restores that snapshot and then removes the parts the current card
 * leaves empty, so fields hidden for one card come back for the next. Zoom commands act on the
 * information viewer and copy its zoom to the details and URL viewers. Hyperlink, image and
 * mouse-wheel handlers route clicks to links, email, the QR-code toggle or scrolling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Ralsalio;
using NLog;
using Ralsalio.Card;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for InfoSummary.xaml
    /// </summary>
    public partial class InfoSummary : UserControl, IDynamicControl, IZoomable
    {
        private CardViewModel CardViewModel { get; set; }
        /// <summary>
        /// These snapshots hold every element defined in the markup, so Tidy can rebuild the full
        /// layout before removing anything; they must be taken before any removal.
        /// </summary>
        private readonly List<Block> originalBlocks;
        private readonly List<Inline> originalContactInlines;
        private readonly List<Inline> originalPriceHeadingInlines;
        private readonly List<Inline> originalPriceInlines;

        public bool Dirty
        {
            // The control never reports unsaved changes.
            get { return false; }
        }

        public double Zoom
        {
            get { return this.InformationScrollViewer.Zoom; }
            set { this.InformationScrollViewer.Zoom = value; }
        }

        public double MaxZoom
        {
            get { return this.InformationScrollViewer.MaxZoom; }
            set { this.InformationScrollViewer.MaxZoom = value; }
        }

        public double MinZoom
        {
            get { return this.InformationScrollViewer.MinZoom; }
            set { this.InformationScrollViewer.MinZoom = value; }
        }

        public ZoomMode ZoomMode { get; set; }

        public bool CanZoomFit
        {
            // Fit is offered only while the control is not already in fit mode.
            get { return ZoomMode != ZoomMode.Fit; }
        }

        public InfoSummary()
        {
            InitializeComponent();
            this.originalBlocks = new List<Block>(this.FlowDocument.Blocks);
            this.originalContactInlines = new List<Inline>(this.ContactDetails.Inlines);
            this.originalPriceHeadingInlines = new List<Inline>(this.PriceHeading.Inlines);
            this.originalPriceInlines = new List<Inline>(this.Price.Inlines);

            // Starting in fit mode applies the same zoom to all three viewers from the outset.
            ZoomFit();
        }

        public bool DynamicControlReady()
        {
            return true;
        }

        public void DynamicControlCleanUp(IInputElement Target)
        {

        }

        public void DynamicControlReset(DependencyObject Target)
        {

        }

        public void DecreaseZoom()
        {
            // Any manual zoom step leaves fit mode, and the new zoom is copied to the other two
            // viewers so they stay in step.
            ZoomMode = ZoomMode.Actual;
            this.InformationScrollViewer.DecreaseZoom();
            this.DetailsScrollViewer.Zoom = this.InformationScrollViewer.Zoom;
            this.UrlScrollViewer.Zoom = this.InformationScrollViewer.Zoom;
        }

        public void IncreaseZoom()
        {
            ZoomMode = ZoomMode.Actual;
            this.InformationScrollViewer.IncreaseZoom();
            this.DetailsScrollViewer.Zoom = this.InformationScrollViewer.Zoom;
            this.UrlScrollViewer.Zoom = this.InformationScrollViewer.Zoom;
        }

        public void ZoomFit()
        {
            ZoomMode = ZoomMode.Fit;
            // Fit mode applies this fixed zoom value instead of measuring the content.
            this.InformationScrollViewer.Zoom = 110.0D;
            this.DetailsScrollViewer.Zoom = this.InformationScrollViewer.Zoom;
            this.UrlScrollViewer.Zoom = this.InformationScrollViewer.Zoom;
        }

        /// <summary>
        /// Removes the blocks and inlines for empty fields, after putting back those removed for an
        /// earlier card. Does nothing unless the card is an Info.
        /// Address must not be null.
        /// </summary>
        private void Tidy()
        {
            if (this.CardViewModel != null && this.CardViewModel.Card is Info)
            {
                Info CurrentInfo = (this.CardViewModel.Card as Info);

                // Restoring all four collections first means the removals below start from the
                // full layout, whatever the previous card removed.
                this.FlowDocument.Blocks.Clear();
                this.FlowDocument.Blocks.AddRange(this.originalBlocks);
                this.ContactDetails.Inlines.Clear();
                this.ContactDetails.Inlines.AddRange(this.originalContactInlines);
                this.PriceHeading.Inlines.Clear();
                this.PriceHeading.Inlines.AddRange(this.originalPriceHeadingInlines);
                this.Price.Inlines.Clear();
                this.Price.Inlines.AddRange(this.originalPriceInlines);

                if (String.IsNullOrEmpty(CurrentInfo.Name))
                {
                    this.FlowDocument.Blocks.Remove(this.CardName);
                }

                if (String.IsNullOrEmpty(CurrentInfo.Address.MultiLine))
                {
                    this.FlowDocument.Blocks.Remove(this.Address);
                }

                // Phone and mobile are removed as whole groups of heading, country image, number
                // and line break, so no empty line or lone heading remains.
                if (CurrentInfo.Phone1.IsEmpty)
                {
                    this.ContactDetails.Inlines.Remove(this.PhoneHeading);
                    this.ContactDetails.Inlines.Remove(this.PhoneCountryImage);
                    this.ContactDetails.Inlines.Remove(this.Phone);
                    this.ContactDetails.Inlines.Remove(this.PhoneBreak);
                }

                if (CurrentInfo.Mobile.IsEmpty)
                {
                    this.ContactDetails.Inlines.Remove(this.MobileHeading);
                    this.ContactDetails.Inlines.Remove(this.MobileCountryImage);
                    this.ContactDetails.Inlines.Remove(this.Mobile);
                    this.ContactDetails.Inlines.Remove(this.MobileBreak);
                }

                if (String.IsNullOrEmpty(CurrentInfo.Email1))
                {
                    this.ContactDetails.Inlines.Remove(this.EmailHeading);
                    this.ContactDetails.Inlines.Remove(this.Email);
                }

                if (CurrentInfo.PriceType == InfoPriceType.None)
                {
                    this.FlowDocument.Blocks.Remove(this.Price);
                }

                // For NA or Bargain the heading colon and the value go but the rest of the Price
                // paragraph stays; with Negotiable, the colon, the value and the negotiable note
                // all stay.
                if (CurrentInfo.PriceType == InfoPriceType.NA ||
                    CurrentInfo.PriceType == InfoPriceType.Bargain)
                {
                    this.PriceHeading.Inlines.Remove(this.PriceColon);
                    this.Price.Inlines.Remove(this.PriceValue);
                }

                // "(negotiable)" is kept only for Negotiable. For None the whole Price paragraph is
                // already gone.
                if (CurrentInfo.PriceType != InfoPriceType.Negotiable)
                {
                    this.Price.Inlines.Remove(this.PriceNegotiable);
                }

                if (CurrentInfo.Condition == InfoCondition.None)
                {
                    this.FlowDocument.Blocks.Remove(this.Condition);
                }
            }

            return;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink && this.DataContext is CardViewModel)
            {
                Hyperlink Source = (Hyperlink)sender;

                // The link is sent through NetUtil together with the card from the current data
                // context, not the cached view model.
                NetUtil.RedirectUrl((this.DataContext as CardViewModel).Card, Source.NavigateUri.ToString(), false);
            }

            return;
        }

        private void Email_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink)
            {
                Hyperlink Source = (Hyperlink)sender;

                string email = Source.NavigateUri.ToString();
                if (!email.Contains("mailto:"))
                    email = "mailto:" + email;

                NetUtil.Email(email);
            }

            return;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A data context of any other type leaves the cached view model and the document as
            // they were for the previous card.
            if (this.DataContext is CardViewModel)
            {
                this.CardViewModel = this.DataContext as CardViewModel;

                this.Tidy();
            }

            return;
        }

        /// <summary>
        /// This handler and Image_Hyperlink_Click both flip the QR-code flag on a
        /// CardControlViewModel, so an image click and a link click each toggle it once.
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(this.DataContext is CardControlViewModel))
                return;

            (this.DataContext as CardControlViewModel).Summary_ShowQrCode = !(this.DataContext as CardControlViewModel).Summary_ShowQrCode;
        }

        private void Image_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (!(this.DataContext is CardControlViewModel))
                return;

            (this.DataContext as CardControlViewModel).Summary_ShowQrCode = !(this.DataContext as CardControlViewModel).Summary_ShowQrCode;
        }

        private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A wheel step moves the offset against the delta, e.g. a delta of 120 scrolls up 120
            // units; the event is not marked handled.
            this.ScrollViewer.ScrollToVerticalOffset(this.ScrollViewer.ContentVerticalOffset - e.Delta);
        }
    }
}

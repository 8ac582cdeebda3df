/*
 * Shows a card's description in a zoomable flow document and hides paragraphs that do not apply to
 * the card in the data context. The constructor snapshots the document's blocks once. Each time
 * the data context becomes a CardViewModel, Tidy restores that snapshot and then removes the title
 * or short-description paragraph. Zoom members forward to InformationScrollViewer the same way as
 * in the address summary.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsalio.Card;
using Card = Ralsalio.Card;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;

namespace Ralsalio.Controls
{
    public partial class DescriptionSummary : UserControl, IDynamicControl, IZoomable
    {
        private CardViewModel CardViewModel { get; set; }
        private readonly System.Collections.Generic.List<System.Windows.Documents.Block> originalBlocks;

        public bool Dirty { get { return false; } }

        public double Zoom { get { return InformationScrollViewer.Zoom; } set { InformationScrollViewer.Zoom = value; } }
        public double MaxZoom { get { return InformationScrollViewer.MaxZoom; } set { InformationScrollViewer.MaxZoom = value; } }
        public double MinZoom { get { return InformationScrollViewer.MinZoom; } set { InformationScrollViewer.MinZoom = value; } }
        public ZoomMode ZoomMode { get; set; }
        public bool CanZoomFit { get { return ZoomMode != ZoomMode.Fit; } }

        public DescriptionSummary()
        {
            InitializeComponent();
            // Taken right after InitializeComponent, before any Tidy has removed a block, so it
            // holds every block defined in the markup.
            originalBlocks = new System.Collections.Generic.List<System.Windows.Documents.Block>(InformationFlowDocument.Blocks);
            ZoomFit();
        }

        private void Tidy()
        {
            InformationFlowDocument.Blocks.Clear();
            InformationFlowDocument.Blocks.AddRange(originalBlocks);
            // With no view model or no card, every original block stays visible.
            if (CardViewModel == null || CardViewModel.Card == null)
                return;

            // Real estate cards always drop the short description and keep the property title only
            // when it is non-empty. Other cards always drop the title and keep the short
            // description only when it is non-empty.
            switch (CardViewModel.Card.CardType)
            {
                case CardType.RealEstate:
                    // Blocks removed here are put back at the start of the next Tidy, so a later
                    // data context can show a paragraph an earlier one removed.
                    InformationFlowDocument.Blocks.Remove(DescriptionShort);
                    RealEstate realEstate = CardViewModel.Card as RealEstate;
                    if (string.IsNullOrEmpty(realEstate.Property.Title))
                        InformationFlowDocument.Blocks.Remove(PropertyTitle);
                    break;
                default:
                    InformationFlowDocument.Blocks.Remove(PropertyTitle);
                    if (string.IsNullOrEmpty(CardViewModel.Card.DescriptionShort))
                        InformationFlowDocument.Blocks.Remove(DescriptionShort);
                    break;
            }
        }
        #region Implementations of IDynamicControl
        public bool DynamicControlReady()
        {
            return true;
        }
        public void DynamicControlCleanUp(System.Windows.IInputElement Target)
        {
            return;
        }
        public void DynamicControlReset(System.Windows.DependencyObject Target)
        {
            return;
        }
        #endregion
        #region Implementations of IZoomable
        public void DecreaseZoom()
        {
            ZoomMode = Controls.ZoomMode.Actual;
            InformationScrollViewer.DecreaseZoom();
        }

        public void IncreaseZoom()
        {
            ZoomMode = Controls.ZoomMode.Actual;
            InformationScrollViewer.IncreaseZoom();
        }

        public void ZoomFit()
        {
            ZoomMode = Controls.ZoomMode.Fit;
            // Fit assigns the same fixed value 110 as the address summary, after setting Fit mode
            // so CanZoomFit reads false.
            InformationScrollViewer.Zoom = 110;
        }
        #endregion

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A data context of any other type is ignored, leaving the previous view model and
            // document layout in place.
            if (DataContext is CardViewModel)
            {
                CardViewModel = DataContext as CardViewModel;
                Tidy();
            }
        }
        private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive wheel delta lowers the vertical offset by that amount, e.g. 300 with
            // delta 120 becomes 180.
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.ContentVerticalOffset - e.Delta);
        }
    }
}

/*
 * Shows an image inside a zoom control. Zoom level and limits are passed straight through to the
 * control's content-scale properties. Stepped zoom and fit are handed to a ZoomAndPanHelper, which
 * the constructor builds from the named XAML elements. The mouse handlers act on the DataContext
 * only when it is a CardControlViewModel: a click on a linked CardImage runs the Go command, a
 * double click toggles the maximised pane, and another click hides the image description.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsalio.Card.Items;

namespace Ralsalio.Controls
{
    public partial class ZoomableImage : UserControl, IDynamicControl, IZoomable
    {
        /// <summary>
        /// Set once in the constructor, and every zoom command goes through it, so it must exist
        /// before any of them are called.
        /// </summary>
        private ZoomAndPanHelper ZoomAndPanHelper;

        public bool Dirty
        {
            get
            {
                // Always false, because this control holds no edits of its own to save.
                return false;
            }
        }

        public double Zoom
        {
            get
            {
                // Zoom, MinZoom and MaxZoom store nothing themselves and read and write
                // ZoomControl's scales directly.
                return ZoomControl.ContentScale;
            }
            set
            {
                ZoomControl.ContentScale = value;
            }
        }

        public double MinZoom
        {
            get
            {
                return ZoomControl.MinContentScale;
            }
            set
            {
                ZoomControl.MinContentScale = value;
            }
        }

        public double MaxZoom
        {
            get
            {
                return ZoomControl.MaxContentScale;
            }
            set
            {
                ZoomControl.MaxContentScale = value;
            }
        }

        public ZoomMode ZoomMode { get; set; }

        public bool CanZoomFit
        {
            get
            {
                // Fit can be offered in every mode except Fit. ZoomMode is a plain auto-property
                // that is not set anywhere in this class.
                return ZoomMode != ZoomMode.Fit;
            }
        }

        public ZoomableImage()
        {
            InitializeComponent();

            // This must run after InitializeComponent, because the named elements are only created
            // there.
            ZoomAndPanHelper = new ZoomAndPanHelper(this, this.ZoomControl, ZoomContent, DragZoomCanvas, DragZoomBorder);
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
            ZoomAndPanHelper.DecreaseZoom();
        }

        public void IncreaseZoom()
        {
            ZoomAndPanHelper.IncreaseZoom();
        }

        public void ZoomFit()
        {
            ZoomAndPanHelper.ZoomFit();
        }
        
        private void ZoomAndPan_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // If either scrollbar is visible, the click is left unhandled, so link navigation
            // happens only when the image fits in view.
            if (ScrollViewer.ComputedHorizontalScrollBarVisibility == Visibility.Visible || ScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                return;

            if (this.DataContext is CardControlViewModel)
            {
                CardControlViewModel mdl = this.DataContext as CardControlViewModel;
                if (mdl.DynamicItem != null && mdl.DynamicItem is CardImage)
                {
                    CardImage img = mdl.DynamicItem as CardImage;
                    if (img.IsLink)
                    {
                        Commands.Go.Execute(mdl.DynamicItem, this);
                        // Only a linked image marks the click handled. Any other click carries on
                        // to other handlers.
                        e.Handled = true;
                    }
                }
            }
        }

        private void CloseDesription_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any other DataContext, including null, is ignored.
            if (!(this.DataContext is CardControlViewModel))
                return;

            CardControlViewModel mdl = this.DataContext as CardControlViewModel;
            mdl.ShowImageDescription = false;
        }

        private void ZoomAndPan_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(this.DataContext is CardControlViewModel))
                return;

            CardControlViewModel mdl = this.DataContext as CardControlViewModel;
            mdl.ToggleMaximiseDynamicPaneCommand.Execute(null);
        }
    }
}

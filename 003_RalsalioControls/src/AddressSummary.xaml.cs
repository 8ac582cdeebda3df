/*
 * Provides a zoomable address summary control and a helper that adds wheel zoom, click zoom, drag
 * panning and rubber-band zoom to a ZoomAndPanControl. AddressSummary forwards its zoom properties
 * and commands to its InformationScrollViewer and records whether the last zoom action was a
 * manual step or a fit. ZoomAndPanHelper subscribes to the zoom control's mouse events in its
 * constructor. Mouse down chooses a gesture mode, mouse move pans or grows the drag rectangle, and
 * mouse up applies the zoom and resets the mode to None. Zoom changes made through the helper set
 * the IZoomable's ZoomMode, which the size-changed handler reads to decide whether to refit.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Input;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;

namespace Ralsalio.Controls
{
    public partial class AddressSummary : UserControl, IDynamicControl, IZoomable
    {
        /// <summary>
        /// Always false; nothing in this control changes it.
        /// </summary>
        public bool Dirty { get { return false;} }
        public double Zoom { get { return InformationScrollViewer.Zoom; } set { InformationScrollViewer.Zoom = value; } }
        public double MaxZoom { get { return InformationScrollViewer.MaxZoom; } set { InformationScrollViewer.MaxZoom = value; } }
        public double MinZoom { get { return InformationScrollViewer.MinZoom; } set { InformationScrollViewer.MinZoom = value; } }
        public ZoomMode ZoomMode { get; set; }
        /// <summary>
        /// True unless the last zoom action was ZoomFit, so fitting is offered again only after a
        /// manual zoom step.
        /// </summary>
        public bool CanZoomFit { get { return ZoomMode != ZoomMode.Fit; } }
        
        public AddressSummary()
        {
            InitializeComponent();
            // Starts in Fit mode with the fixed zoom that ZoomFit assigns.
            ZoomFit();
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
            // Any manual step leaves Fit mode, so CanZoomFit turns true again.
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
            // Fit here assigns the fixed value 110 to the scroll viewer rather than a size
            // computed from the content. ZoomMode is set first, so CanZoomFit reads false.
            InformationScrollViewer.Zoom = 110;
        }
        #endregion
        private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolls by the raw wheel delta. A positive delta lowers the offset, e.g. offset 300
            // with delta 120 becomes 180.
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.ContentVerticalOffset - e.Delta);
        }
    }

    /// <summary>
    /// Owns no visuals itself: the caller supplies the zoom control, its content, and the canvas
    /// and border that draw the drag rectangle, and this class drives them from mouse input.
    /// </summary>
    public class ZoomAndPanHelper
    {
        private IZoomable Zoomable;
        private ZoomAndPan.ZoomAndPanControl ZoomControl;
        private System.Windows.FrameworkElement ZoomContent;
        private System.Windows.Controls.Canvas DragZoomCanvas;
        private System.Windows.Controls.Border DragZoomBorder;

        /// <summary>
        /// Current gesture: set on mouse down, advanced by mouse move, cleared on mouse up.
        /// </summary>
        private MouseHandlingMode MouseMode = MouseHandlingMode.None;
        /// <summary>
        /// The press position in two coordinate spaces: control coordinates for the drag threshold,
        /// and content coordinates for panning and for the drag rectangle's anchor.
        /// </summary>
        private System.Windows.Point MousePointZoomControl;
        private System.Windows.Point MousePointContent;
        /// <summary>
        /// Read by mouse up and mouse move to choose zoom direction and whether a drag may start.
        /// </summary>
        private MouseButton ButtonDown = MouseButton.Left;
        private System.Windows.Rect prevZoomRect;
        private double prevZoomScale;

        public ZoomAndPanHelper(IZoomable Zoomable, ZoomAndPan.ZoomAndPanControl ZoomControl, System.Windows.FrameworkElement ZoomContent, System.Windows.Controls.Canvas DragZoomCanvas, System.Windows.Controls.Border DragZoomBorder)
        {
            // All five references are used by the handlers without null checks, so each is
            // required here.
            if (Zoomable == null) throw new ArgumentNullException("Zoomable");
            if (ZoomControl == null) throw new ArgumentNullException("ZoomControl");
            if (ZoomContent == null) throw new ArgumentNullException("ZoomContent");
            if (DragZoomCanvas == null) throw new ArgumentNullException("DragZoomCanvas");
            if (DragZoomBorder == null) throw new ArgumentNullException("DragZoomBorder");

            this.Zoomable = Zoomable;
            this.ZoomControl = ZoomControl;
            this.ZoomContent = ZoomContent;
            this.DragZoomCanvas = DragZoomCanvas;
            this.DragZoomBorder = DragZoomBorder;

            ZoomControl.MouseWheel += ZoomControl_MouseWheel;
            ZoomControl.MouseDown += ZoomControl_MouseDown;
            ZoomControl.MouseUp += ZoomControl_MouseUp;
            ZoomControl.MouseMove += ZoomControl_MouseMove;

            // Automatic refit on resize is wired only when the IZoomable is also a
            // FrameworkElement; otherwise Zoomable_SizeChanged never runs.
            if (Zoomable is System.Windows.FrameworkElement)
                (Zoomable as System.Windows.FrameworkElement).SizeChanged += Zoomable_SizeChanged;
        }

        public void DecreaseZoom()
        {
            // Half the content size, in content coordinates, to zoom about its centre.
            System.Windows.Point ptCenter = new System.Windows.Point(ZoomContent.ActualWidth / 2, ZoomContent.ActualHeight / 2);
            // Steps the scale by 0.1 about the content centre, e.g. 1.0 becomes 0.9. Custom mode
            // afterwards stops a resize from refitting.
            ZoomControl.ZoomAboutPoint(ZoomControl.ContentScale - 0.1, ptCenter);
            Zoomable.ZoomMode = ZoomMode.Custom;
        }

        public void IncreaseZoom()
        {
            System.Windows.Point ptCenter = new System.Windows.Point(ZoomContent.ActualWidth / 2, ZoomContent.ActualHeight / 2);
            // Same step upward, e.g. 1.0 becomes 1.1, about the same centre point.
            ZoomControl.ZoomAboutPoint(ZoomControl.ContentScale + 0.1, ptCenter);
            Zoomable.ZoomMode = ZoomMode.Custom;
        }

        public void ZoomFit()
        {
            // Fit mode after scaling lets later resizes of the IZoomable refit through
            // Zoomable_SizeChanged.
            ZoomControl.ScaleToFit();
            Zoomable.ZoomMode = ZoomMode.Fit;
        }

        private void SavePrevZoomRect()
        {
            // Records the visible content area and the scale before the drag zoom replaces them.
            prevZoomRect = new System.Windows.Rect(ZoomControl.ContentOffsetX, ZoomControl.ContentOffsetY, ZoomControl.ContentViewportWidth, ZoomControl.ContentViewportHeight);
            prevZoomScale = ZoomControl.ContentScale;
        }

        private void FadeOutDragZoomRect()
        {
            // Fades the border to opacity 0 with a duration argument of 0.1. The canvas is
            // collapsed only when the animation completes, so the rectangle disappears gradually
            // instead of at once.
            ZoomAndPan.AnimationHelper.StartAnimation(DragZoomBorder, System.Windows.Controls.Border.OpacityProperty, 0.0, 0.1, delegate(object sender, System.EventArgs e)
            {
                DragZoomCanvas.Visibility = System.Windows.Visibility.Collapsed;
            });
        }

        private void ApplyDragZoomRect()
        {
            SavePrevZoomRect();

            //
            // Retrieve the rectangle that the user draggged out and zoom in on it.
            //
            double contentX = System.Windows.Controls.Canvas.GetLeft(DragZoomBorder);
            double contentY = System.Windows.Controls.Canvas.GetTop(DragZoomBorder);
            double contentWidth = DragZoomBorder.Width;
            double contentHeight = DragZoomBorder.Height;
            // The border's position and size are in content coordinates, which is the space
            // AnimatedZoomTo receives.
            ZoomControl.AnimatedZoomTo(new System.Windows.Rect(contentX, contentY, contentWidth, contentHeight));
            Zoomable.ZoomMode = ZoomMode.Custom;

            FadeOutDragZoomRect();
        }

        private void SetDragZoomRect(Point pt1, Point pt2)
        {
            // Normalises two corners given in either order into a top-left point and a
            // non-negative size, e.g. (50,80) and (20,100) give x 20, y 80, width 30, height 20.
            double x, y, width, height;

            //
            // Compute the Rect used for the drag rectangle.
            //
            if (pt2.X < pt1.X)
            {
                x = pt2.X;
                width = pt1.X - pt2.X;
            }
            else
            {
                x = pt1.X;
                width = pt2.X - pt1.X;
            }
            if (pt2.Y < pt1.Y)
            {
                y = pt2.Y;
                height = pt1.Y - pt2.Y;
            }
            else
            {
                y = pt1.Y;
                height = pt2.Y - pt1.Y;
            }

            System.Windows.Controls.Canvas.SetLeft(DragZoomBorder, x);
            System.Windows.Controls.Canvas.SetTop(DragZoomBorder, y);
            DragZoomBorder.Width = width;
            DragZoomBorder.Height = height;
        }

        private void InitDragZoomRect(Point pt1, Point pt2)
        {
            SetDragZoomRect(pt1, pt2);

            DragZoomCanvas.Visibility = System.Windows.Visibility.Visible;
            // Opacity is reset because a previous FadeOutDragZoomRect leaves it at 0.
            DragZoomBorder.Opacity = 0.5;
        }

        private void ZoomControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marked handled so the wheel event goes no further than this handler.
            e.Handled = true;

            // Routes through the IZoomable rather than this helper's own methods. A delta of 0
            // changes nothing.
            if (e.Delta > 0)
                Zoomable.IncreaseZoom();
            else if (e.Delta < 0)
                Zoomable.DecreaseZoom();

            // Asks WPF to re-query CanExecute, so commands whose availability depends on the zoom
            // state refresh.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        private void ZoomControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //
            // Save starting point, used later when determining how much to scroll.
            //
            ZoomContent.Focus();
            System.Windows.Input.Keyboard.Focus(ZoomContent);

            ButtonDown = e.ChangedButton;
            MousePointZoomControl = e.GetPosition(ZoomControl);
            MousePointContent = e.GetPosition(ZoomContent);

            // Shift with the left or right button starts Zooming; without Shift those buttons
            // start Panning. Any other button leaves MouseMode unchanged, normally None, so
            // nothing is captured.
            switch (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Shift))
            {
                case true when e.ChangedButton == MouseButton.Left || e.ChangedButton == MouseButton.Right:
                    MouseMode = MouseHandlingMode.Zooming;
                    break;
                default:
                    switch (ButtonDown)
                    {
                        case MouseButton.Left:
                            MouseMode = MouseHandlingMode.Panning;
                            break;
                        case MouseButton.Right:
                            MouseMode = MouseHandlingMode.Panning;
                            break;
                    }
                    break;
            }

            if (MouseMode != MouseHandlingMode.None)
            {
                // Capture keeps move and up events arriving while the pointer is outside the
                // control, so a started gesture still reaches MouseUp and is reset.
                ZoomControl.CaptureMouse();
                e.Handled = true;
            }
        }

        private void ZoomControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            switch (MouseMode)
            {
                // With no gesture in progress, the event is left unhandled and capture is not
                // touched.
                case MouseHandlingMode.None:
                    return;
                // Zooming at mouse up means the pointer never passed the drag threshold, so the
                // press counts as a click: left zooms in, right zooms out.
                case MouseHandlingMode.Zooming:

                    switch (ButtonDown)
                    {
                        case MouseButton.Left:
                            Zoomable.IncreaseZoom();
                            break;
                        case MouseButton.Right:
                            Zoomable.DecreaseZoom();
                            break;
                    }
                    break;
                case MouseHandlingMode.DragZooming:

                    ApplyDragZoomRect();
                    break;
            }

            // Panning needs no action here. Every mode except None ends with capture released and
            // the mode cleared.
            ZoomControl.ReleaseMouseCapture();
            MouseMode = MouseHandlingMode.None;
            e.Handled = true;
        }

        private void ZoomControl_MouseMove(object sender, MouseEventArgs e)
        {
            switch (MouseMode)
            {
                case MouseHandlingMode.None:
                    break;
                case MouseHandlingMode.Panning:
                    // The anchor MousePointContent is never updated. Shifting the offset by the
                    // content-space delta brings the pressed content point back under the cursor;
                    // e.g. pressing at (100,50) and moving to content (110,50) lowers
                    // ContentOffsetX by 10.
                    Point ptContent = e.GetPosition(ZoomContent);
                    System.Windows.Vector ptDelta = (ptContent - MousePointContent);

                    ZoomControl.ContentOffsetX -= ptDelta.X;
                    ZoomControl.ContentOffsetY -= ptDelta.Y;

                    e.Handled = true;
                    break;
                case MouseHandlingMode.Zooming:

                    Point ptZoomControl = e.GetPosition(ZoomControl);
                    ptDelta = (ptZoomControl - MousePointZoomControl);

                    // Threshold in zoom-control units on either axis. A 12-unit move right turns
                    // the click into a drag zoom, while 8 units on each axis stays a click.
                    double fDeltaLimit = 10;
                    switch (ButtonDown)
                    {
                        case MouseButton.Left:
                        case MouseButton.Right:
                            if (Math.Abs(ptDelta.X) > fDeltaLimit || Math.Abs(ptDelta.Y) > fDeltaLimit)
                            {
                                MouseMode = MouseHandlingMode.DragZooming;
                                // The variable is reused for the content-space position, because
                                // the drag rectangle is kept in content coordinates.
                                ptZoomControl = e.GetPosition(ZoomContent);

                                InitDragZoomRect(MousePointContent, ptZoomControl);
                            }
                            break;
                    }

                    e.Handled = true;
                    break;
                case MouseHandlingMode.DragZooming:

                    Point ptZoomContent = e.GetPosition(ZoomContent);
                    // Redrawn on every move, from the fixed press point to the current position.
                    SetDragZoomRect(MousePointContent, ptZoomContent);

                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// A manual zoom or drag zoom leaves Fit mode, so resizing after one keeps the user's zoom.
        /// </summary>
        private void Zoomable_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // when the window is resized, scale to fit if required
            if (Zoomable.ZoomMode == ZoomMode.Fit)
                ZoomFit();
        }
    }
}

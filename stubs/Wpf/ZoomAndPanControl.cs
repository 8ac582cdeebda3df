// Stand-in for ZoomAndPan.ZoomAndPanControl (the CodeProject "zoom and pan" control whose AnimationHelper is
// carried in 003_RalsalioControls/src/ZoomAndPan). Written from the callers in this tree (003's
// ZoomAndPanHelper, ZoomableImage and RealEstateSummary): a content control that shows its content at
// ContentScale, scrolled to ContentOffsetX/Y (content units), and that a ScrollViewer with
// CanContentScroll scrolls through IScrollInfo.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ZoomAndPan
{
	public class ZoomAndPanControl : ContentControl, IScrollInfo
	{
		public static readonly DependencyProperty ContentScaleProperty =
			DependencyProperty.Register("ContentScale", typeof(double), typeof(ZoomAndPanControl),
				new FrameworkPropertyMetadata(1.0, OnLayoutPropertyChanged, CoerceContentScale));

		public static readonly DependencyProperty MinContentScaleProperty =
			DependencyProperty.Register("MinContentScale", typeof(double), typeof(ZoomAndPanControl),
				new FrameworkPropertyMetadata(0.01, OnScaleLimitChanged));

		public static readonly DependencyProperty MaxContentScaleProperty =
			DependencyProperty.Register("MaxContentScale", typeof(double), typeof(ZoomAndPanControl),
				new FrameworkPropertyMetadata(10.0, OnScaleLimitChanged));

		public static readonly DependencyProperty ContentOffsetXProperty =
			DependencyProperty.Register("ContentOffsetX", typeof(double), typeof(ZoomAndPanControl),
				new FrameworkPropertyMetadata(0.0, OnLayoutPropertyChanged, CoerceContentOffsetX));

		public static readonly DependencyProperty ContentOffsetYProperty =
			DependencyProperty.Register("ContentOffsetY", typeof(double), typeof(ZoomAndPanControl),
				new FrameworkPropertyMetadata(0.0, OnLayoutPropertyChanged, CoerceContentOffsetY));

		/// <summary>
		/// Seconds an animated zoom takes.
		/// </summary>
		public double AnimationDuration { get; set; } = 0.4;

		public double ContentScale
		{
			get { return (double)GetValue(ContentScaleProperty); }
			set { SetValue(ContentScaleProperty, value); }
		}

		public double MinContentScale
		{
			get { return (double)GetValue(MinContentScaleProperty); }
			set { SetValue(MinContentScaleProperty, value); }
		}

		public double MaxContentScale
		{
			get { return (double)GetValue(MaxContentScaleProperty); }
			set { SetValue(MaxContentScaleProperty, value); }
		}

		public double ContentOffsetX
		{
			get { return (double)GetValue(ContentOffsetXProperty); }
			set { SetValue(ContentOffsetXProperty, value); }
		}

		public double ContentOffsetY
		{
			get { return (double)GetValue(ContentOffsetYProperty); }
			set { SetValue(ContentOffsetYProperty, value); }
		}

		/// <summary>
		/// Width of the visible part of the content, in content units.
		/// </summary>
		public double ContentViewportWidth
		{
			get { return ViewportSize.Width / ContentScale; }
		}

		/// <summary>
		/// Height of the visible part of the content, in content units.
		/// </summary>
		public double ContentViewportHeight
		{
			get { return ViewportSize.Height / ContentScale; }
		}

		/// <summary>
		/// Size of the content at scale 1.
		/// </summary>
		private Size UnscaledExtent = new Size(0, 0);

		private Size ViewportSize = new Size(0, 0);

		private readonly TranslateTransform ContentOffsetTransform = new TranslateTransform();

		private readonly ScaleTransform ContentScaleTransform = new ScaleTransform();

		private UIElement TransformedContent;

		public ZoomAndPanControl()
		{
			ClipToBounds = true;
		}

		/// <summary>
		/// Zooms to NewContentScale keeping ContentZoomFocus (a point of the content) where it is shown.
		/// </summary>
		public void ZoomAboutPoint(double NewContentScale, Point ContentZoomFocus)
		{
			NewContentScale = Math.Min(Math.Max(NewContentScale, MinContentScale), MaxContentScale);

			double screenX = (ContentZoomFocus.X - ContentOffsetX) * ContentScale;
			double screenY = (ContentZoomFocus.Y - ContentOffsetY) * ContentScale;

			ContentScale = NewContentScale;
			ContentOffsetX = ContentZoomFocus.X - (screenX / NewContentScale);
			ContentOffsetY = ContentZoomFocus.Y - (screenY / NewContentScale);
		}

		/// <summary>
		/// Scales the whole content into the viewport and shows it from its top left corner.
		/// </summary>
		public void ScaleToFit()
		{
			if (UnscaledExtent.Width <= 0 || UnscaledExtent.Height <= 0 || ViewportSize.Width <= 0 || ViewportSize.Height <= 0)
				return;

			ContentScale = Math.Min(ViewportSize.Width / UnscaledExtent.Width, ViewportSize.Height / UnscaledExtent.Height);
			ContentOffsetX = 0;
			ContentOffsetY = 0;
		}

		/// <summary>
		/// Animates the scale and offsets so that ContentRect (in content units) fills the viewport.
		/// </summary>
		public void AnimatedZoomTo(Rect ContentRect)
		{
			if (ContentRect.Width <= 0 || ContentRect.Height <= 0 || ViewportSize.Width <= 0 || ViewportSize.Height <= 0)
				return;

			double scale = Math.Min(ViewportSize.Width / ContentRect.Width, ViewportSize.Height / ContentRect.Height);
			scale = Math.Min(Math.Max(scale, MinContentScale), MaxContentScale);

			// The rectangle is centred in the viewport.
			double offsetX = ContentRect.X + (ContentRect.Width / 2) - (ViewportSize.Width / scale / 2);
			double offsetY = ContentRect.Y + (ContentRect.Height / 2) - (ViewportSize.Height / scale / 2);

			AnimationHelper.StartAnimation(this, ContentScaleProperty, scale, AnimationDuration);
			AnimationHelper.StartAnimation(this, ContentOffsetXProperty, offsetX, AnimationDuration);
			AnimationHelper.StartAnimation(this, ContentOffsetYProperty, offsetY, AnimationDuration);
		}

		private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = (ZoomAndPanControl)d;
			if (e.Property == ContentScaleProperty)
			{
				// The offsets are bounded by the scaled extent, so they are checked again.
				control.CoerceValue(ContentOffsetXProperty);
				control.CoerceValue(ContentOffsetYProperty);
			}
			control.UpdateTransforms();
		}

		private static void OnScaleLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ZoomAndPanControl)d).CoerceValue(ContentScaleProperty);
		}

		private static object CoerceContentScale(DependencyObject d, object value)
		{
			var control = (ZoomAndPanControl)d;
			return Math.Min(Math.Max((double)value, control.MinContentScale), control.MaxContentScale);
		}

		private static object CoerceContentOffsetX(DependencyObject d, object value)
		{
			var control = (ZoomAndPanControl)d;
			double max = Math.Max(0, control.UnscaledExtent.Width - control.ContentViewportWidth);
			return Math.Min(Math.Max((double)value, 0), max);
		}

		private static object CoerceContentOffsetY(DependencyObject d, object value)
		{
			var control = (ZoomAndPanControl)d;
			double max = Math.Max(0, control.UnscaledExtent.Height - control.ContentViewportHeight);
			return Math.Min(Math.Max((double)value, 0), max);
		}

		private void UpdateTransforms()
		{
			ContentScaleTransform.ScaleX = ContentScale;
			ContentScaleTransform.ScaleY = ContentScale;
			ContentOffsetTransform.X = -ContentOffsetX;
			ContentOffsetTransform.Y = -ContentOffsetY;

			if (ScrollOwner != null)
				ScrollOwner.InvalidateScrollInfo();
		}

		protected override Size MeasureOverride(Size constraint)
		{
			var infinite = new Size(double.PositiveInfinity, double.PositiveInfinity);
			Size childSize = base.MeasureOverride(infinite);

			if (childSize != UnscaledExtent)
			{
				UnscaledExtent = childSize;
				CoerceValue(ContentOffsetXProperty);
				CoerceValue(ContentOffsetYProperty);
			}

			// The control takes the space it is given; without a bound it takes the scaled content.
			double width = double.IsInfinity(constraint.Width) ? childSize.Width * ContentScale : constraint.Width;
			double height = double.IsInfinity(constraint.Height) ? childSize.Height * ContentScale : constraint.Height;
			return new Size(width, height);
		}

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			// The content keeps its own size; the transforms scale and move it.
			if (VisualChildrenCount > 0)
			{
				var child = GetVisualChild(0) as UIElement;
				if (child != null)
					child.Arrange(new Rect(child.DesiredSize));
			}

			AttachTransforms();

			if (ViewportSize != arrangeBounds)
			{
				ViewportSize = arrangeBounds;
				CoerceValue(ContentOffsetXProperty);
				CoerceValue(ContentOffsetYProperty);
			}

			UpdateTransforms();
			return arrangeBounds;
		}

		/// <summary>
		/// Puts the offset and scale transforms on the content (offset first, in content units).
		/// </summary>
		private void AttachTransforms()
		{
			var content = Content as UIElement;
			if (content == null || content == TransformedContent)
				return;

			var group = new TransformGroup();
			group.Children.Add(ContentOffsetTransform);
			group.Children.Add(ContentScaleTransform);
			content.RenderTransform = group;
			TransformedContent = content;
		}

		#region IScrollInfo

		public bool CanVerticallyScroll { get; set; }

		public bool CanHorizontallyScroll { get; set; }

		public double ExtentWidth { get { return UnscaledExtent.Width * ContentScale; } }

		public double ExtentHeight { get { return UnscaledExtent.Height * ContentScale; } }

		public double ViewportWidth { get { return ViewportSize.Width; } }

		public double ViewportHeight { get { return ViewportSize.Height; } }

		public double HorizontalOffset { get { return ContentOffsetX * ContentScale; } }

		public double VerticalOffset { get { return ContentOffsetY * ContentScale; } }

		public ScrollViewer ScrollOwner { get; set; }

		private const double LineStep = 16;

		public void LineUp() { ContentOffsetY -= LineStep / ContentScale; }

		public void LineDown() { ContentOffsetY += LineStep / ContentScale; }

		public void LineLeft() { ContentOffsetX -= LineStep / ContentScale; }

		public void LineRight() { ContentOffsetX += LineStep / ContentScale; }

		public void PageUp() { ContentOffsetY -= ContentViewportHeight; }

		public void PageDown() { ContentOffsetY += ContentViewportHeight; }

		public void PageLeft() { ContentOffsetX -= ContentViewportWidth; }

		public void PageRight() { ContentOffsetX += ContentViewportWidth; }

		// The wheel zooms (the helper handles it); these only keep the interface whole.
		public void MouseWheelUp() { LineUp(); }

		public void MouseWheelDown() { LineDown(); }

		public void MouseWheelLeft() { LineLeft(); }

		public void MouseWheelRight() { LineRight(); }

		public void SetHorizontalOffset(double offset) { ContentOffsetX = offset / ContentScale; }

		public void SetVerticalOffset(double offset) { ContentOffsetY = offset / ContentScale; }

		public Rect MakeVisible(Visual visual, Rect rectangle)
		{
			if (visual is UIElement && Content is Visual && ((Visual)Content).IsAncestorOf(visual))
			{
				Rect bounds = visual.TransformToAncestor((Visual)Content).TransformBounds(rectangle);
				ContentOffsetX = bounds.X;
				ContentOffsetY = bounds.Y;
			}
			return rectangle;
		}

		#endregion
	}
}

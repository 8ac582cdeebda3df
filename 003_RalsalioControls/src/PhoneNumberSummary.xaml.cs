/*
 * Read-only phone summary that always reports itself clean and zooms through its
 * InformationScrollViewer. The Phone text's inlines are copied at construction and restored on
 * each data context change. The country image is then dropped when the shown phone has a blank
 * country code. The zoom in and out buttons switch the mode to Actual, while ZoomFit sets Fit mode
 * with a fixed zoom of 110.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ralsalio.Card;
using Ralsalio.Card.Items;
using Ralsalio.Sql;

namespace Ralsalio.Controls
{
	/// <summary>
	/// Interaction logic for PhoneNumberSummary.xaml
	/// </summary>
	public partial class PhoneNumberSummary : UserControl, IDynamicControl, IZoomable
	{
		public bool Dirty
		{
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
			// Fit is offered only while the view is not already in Fit mode.
			get { return this.ZoomMode != ZoomMode.Fit; }
		}

		private CardControlViewModel CardControlViewModel { get; set; }
		private readonly List<Inline> originalPhoneInlines;

		public PhoneNumberSummary()
		{
			this.InitializeComponent();
			// Copying the inlines before any removal keeps the country image available to put back
			// later.
			this.originalPhoneInlines = new List<Inline>(this.Phone.Inlines);
			// The control starts in Fit mode, so CanZoomFit is false until the user zooms in or
			// out.
			this.ZoomFit();
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.DataContext is CardViewModel)
			{
				this.CardControlViewModel = this.DataContext as CardControlViewModel;
				this.Tidy();
			}
		}

		/// <summary>
		/// Removes the country image when the shown phone's code is empty or whitespace, after
		/// putting it back if an earlier phone removed it.
		/// </summary>
		private void Tidy()
		{
			// Restoring the inlines first means a phone without a code does not leave the image
			// missing for the next phone shown.
			this.Phone.Inlines.Clear();
			this.Phone.Inlines.AddRange(this.originalPhoneInlines);

			if (this.CardControlViewModel == null)
				return;

			if (this.CardControlViewModel.ShowPhone == null || !(this.CardControlViewModel.ShowPhone.Value is Ralsalio.Card.Items.Phone))
				return;

			var T = this.CardControlViewModel.ShowPhone.Value as Ralsalio.Card.Items.Phone;

			if (string.IsNullOrWhiteSpace(T.CountryCode))
				this.Phone.Inlines.Remove(this.CountryImage);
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
			// Nothing to do here.
		}

		public void DecreaseZoom()
		{
			this.ZoomMode = ZoomMode.Actual;
			this.InformationScrollViewer.DecreaseZoom();
		}

		public void IncreaseZoom()
		{
			this.ZoomMode = ZoomMode.Actual;
			this.InformationScrollViewer.IncreaseZoom();
		}

		public void ZoomFit()
		{
			this.ZoomMode = ZoomMode.Fit;
			this.InformationScrollViewer.Zoom = 110;
		}

		private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Subtracting Delta scrolls down on a negative wheel delta. For example, a delta of
			// -120 at offset 200 scrolls to 320.
			this.ScrollViewer.ScrollToVerticalOffset(this.ScrollViewer.ContentVerticalOffset - e.Delta);
		}
	}
}

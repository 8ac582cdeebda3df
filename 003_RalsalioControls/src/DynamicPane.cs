using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsalio.Card;
using Ralsalio.Card.Items;

namespace Ralsalio.Controls
{
	/// <summary>
	/// The right-hand pane of the card control. It shows what the CardControlViewModel asks for: the
	/// selected picture (zoomable), the card's summary, the notes, tags or task editor, a phone number or
	/// an address. Before the shown control is replaced it is asked whether it is ready (an editor with
	/// unsaved changes asks the user); a control that is not ready stays. The zoom buttons of the card
	/// control act on the shown control when it can zoom.
	/// </summary>
	public class DynamicPane : ContentControl
	{
		private CardControlViewModel ViewModel;

		/// <summary>
		/// What the shown control was created for, so an unchanged request keeps the control.
		/// </summary>
		private string ShownView;

		private object ShownItem;

		private bool Switching;

		private bool SwitchPending;

		public DynamicPane()
		{
			DataContextChanged += DynamicPane_DataContextChanged;

			CommandBindings.Add(new CommandBinding(Commands.ShowNotes, (sender, e) => Show(CardControlViewModel.DynamicViewNotes, e.Parameter)));
			CommandBindings.Add(new CommandBinding(Commands.ShowTags, (sender, e) => Show(CardControlViewModel.DynamicViewTags, e.Parameter)));
			CommandBindings.Add(new CommandBinding(Commands.ShowTask, (sender, e) => Show(CardControlViewModel.DynamicViewTask, e.Parameter)));
			CommandBindings.Add(new CommandBinding(NavigationCommands.DecreaseZoom, (sender, e) => Zoomable.DecreaseZoom(), (sender, e) => e.CanExecute = Zoomable != null));
			CommandBindings.Add(new CommandBinding(NavigationCommands.IncreaseZoom, (sender, e) => Zoomable.IncreaseZoom(), (sender, e) => e.CanExecute = Zoomable != null));
			CommandBindings.Add(new CommandBinding(NavigationCommands.Zoom, (sender, e) => Zoomable.ZoomFit(), (sender, e) => e.CanExecute = Zoomable != null && Zoomable.CanZoomFit));
		}

		/// <summary>
		/// The shown control, when it can zoom.
		/// </summary>
		public IZoomable Zoomable
		{
			get { return Content as IZoomable; }
		}

		/// <summary>
		/// Whether the shown control may be replaced. An editor with unsaved changes asks the user, who
		/// may save, drop or keep editing. With CleanUp set, a ready control also closes its own view.
		/// </summary>
		public bool Ready(bool CleanUp)
		{
			var dynamicControl = Content as IDynamicControl;
			if (dynamicControl == null)
				return true;

			if (!dynamicControl.DynamicControlReady())
				return false;

			if (CleanUp)
				dynamicControl.DynamicControlCleanUp(this);

			return true;
		}

		private void Show(string View, object Parameter)
		{
			if (ViewModel == null || !(Parameter is bool))
				return;

			switch (View)
			{
				case CardControlViewModel.DynamicViewNotes:
					ViewModel.ShowNotes = (bool)Parameter;
					break;
				case CardControlViewModel.DynamicViewTags:
					ViewModel.ShowTags = (bool)Parameter;
					break;
				case CardControlViewModel.DynamicViewTask:
					ViewModel.ShowTask = (bool)Parameter;
					break;
			}
		}

		private void DynamicPane_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (ViewModel != null)
				ViewModel.PropertyChanged -= ViewModel_PropertyChanged;

			ViewModel = DataContext as CardControlViewModel;

			if (ViewModel != null)
				ViewModel.PropertyChanged += ViewModel_PropertyChanged;

			Switch();
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Card":
				case "DynamicItem":
				case "DynamicView":
				case "ShowPhone":
				case "ShowMap":
					if (Dispatcher.CheckAccess())
						Switch();
					else
						Dispatcher.BeginInvoke(new Action(Switch));
					break;
			}
		}

		/// <summary>
		/// Puts up the control for the view model's request, unless it is already showing or the shown
		/// control is not ready to go.
		/// </summary>
		private void Switch()
		{
			// Asking an editor may save or cancel it, which changes the request again; that change is
			// handled once this one is done.
			if (Switching)
			{
				SwitchPending = true;
				return;
			}

			Switching = true;
			try
			{
				do
				{
					SwitchPending = false;
					SwitchOnce();
				}
				while (SwitchPending);
			}
			finally
			{
				Switching = false;
			}
		}

		private void SwitchOnce()
		{
			string view = null;
			object item = null;
			Base card = null;

			if (ViewModel != null && ViewModel.Card != null)
			{
				card = ViewModel.Card;
				view = ViewModel.DynamicView;
				switch (view)
				{
					case CardControlViewModel.DynamicViewPhone:
						item = ViewModel.ShowPhone;
						break;
					case CardControlViewModel.DynamicViewMap:
						item = ViewModel.ShowMap;
						break;
					case null:
						item = ViewModel.DynamicItem;
						break;
					default:
						item = card;
						break;
				}
			}

			if (view == ShownView && item == ShownItem && Content != null)
				return;

			if (!Ready(false))
			{
				// The shown editor stays, and the view model is told so.
				if (ViewModel != null && ShownView != null && Content != null)
					ViewModel.DynamicView = ShownView;
				return;
			}

			var dynamicControl = Content as IDynamicControl;
			if (dynamicControl != null)
				dynamicControl.DynamicControlReset(this);

			Content = Create(view, item, card);
			ShownView = view;
			ShownItem = item;
		}

		private FrameworkElement Create(string View, object Item, Base Card)
		{
			if (Card == null)
				return null;

			switch (View)
			{
				case CardControlViewModel.DynamicViewNotes:
					return new Notes();
				case CardControlViewModel.DynamicViewTags:
					return new Tags();
				case CardControlViewModel.DynamicViewTask:
					return new Task() { CallingContext = Task.CallingContextEnum.Edit };
				case CardControlViewModel.DynamicViewPhone:
					return new PhoneNumberSummary();
				case CardControlViewModel.DynamicViewMap:
					return new AddressSummary();
				case CardControlViewModel.DynamicViewSummary:
					switch (Card.CardType)
					{
						case CardType.Business:
						case CardType.Personal:
							return new BusinessSummary();
						case CardType.Listing:
						case CardType.OwnerGoods:
						case CardType.OtherGoods:
							return new ListingSummary();
						case CardType.Info:
							return new InfoSummary();
						case CardType.RealEstate:
							// The real estate summary reads the card itself.
							return new RealEstateSummary() { DataContext = Card };
						default:
							return new DescriptionSummary();
					}
				default:
					if (Item is CardImage)
						return new ZoomableImage();
					return null;
			}
		}
	}
}

/*
 * Shows property listing details, and hides the image and type columns when DetailsGrid is too
 * narrow. On load it adds TypeColumnMinWidth to the horizontal offset of WashingMachineType to get
 * the type column boundary. It then runs Lockdown, which tests the grid width against
 * IdealMinWidth and that boundary. Clicks on the counts scroll to the matching expander.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsalio.Controls
{
	/// <summary>
	/// Interaction logic for RealEstateDetails.xaml
	/// </summary>
	public partial class RealEstateDetails : CardDetails, INotifyPropertyChanged
	{
		private bool mHaveAgencyCard = false;
		public bool HaveAgencyCard 
		{
			get
			{
				return mHaveAgencyCard;
			}
			set
			{
				// The event is raised only on a real change, so setting the same value again
				// notifies no bindings.
				if(mHaveAgencyCard != value)
				{
					mHaveAgencyCard = value;
					this.OnPropertyChanged("HaveAgencyCard");
				}
			}
		}
		private bool mHaveAgentCard = false;
		public bool HaveAgentCard 
		{
			get
			{
				return mHaveAgentCard;
			}
			set
			{
				if(mHaveAgentCard != value)
				{
					mHaveAgentCard = value;
					this.OnPropertyChanged("HaveAgentCard");
				}
			}
		}

		public event PropertyChangedEventHandler	PropertyChanged;
		protected void	OnPropertyChanged(String Name)
		{
			if(this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(Name));
			}
		}
		/// <summary>
		/// This stays zero until Loaded runs, so a Lockdown before then finds every width at or
		/// above the boundary and shows the type column.
		/// </summary>
		protected double TypeColumnBoundary;
		public RealEstateDetails()
		{
			InitializeComponent();
		}
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Calculate the type column boundary
			Vector	CalcOffset = System.Windows.Media.VisualTreeHelper.GetOffset(this.WashingMachineType);
			// For example, an X offset of 120 and a TypeColumnMinWidth of 80 give a boundary of
			// 200, so a grid narrower than 200 hides the type column.
			this.TypeColumnBoundary = CalcOffset.X + TypeColumnMinWidth;
			Lockdown();
		}
		private void CheckLinkedCards()
		{
		}
		protected override void Lockdown()
		{
			// Each attached property is written only when its current value disagrees with the
			// width test, so repeated calls leave it untouched.
			if(DetailsGrid.ActualWidth < IdealMinWidth && CardDetails.GetShowImageColumn(this) == true)
			{
				CardDetails.SetShowImageColumn(this, false);
			}
			else if(DetailsGrid.ActualWidth >= IdealMinWidth && CardDetails.GetShowImageColumn(this) == false)
			{
				CardDetails.SetShowImageColumn(this, true);
			}

			if(DetailsGrid.ActualWidth < TypeColumnBoundary && CardDetails.GetShowTypeColumn(this) == true)
			{
				CardDetails.SetShowTypeColumn(this, false);
			}
			else if(DetailsGrid.ActualWidth >= TypeColumnBoundary && CardDetails.GetShowTypeColumn(this) == false)
			{
				CardDetails.SetShowTypeColumn(this, true);
			}
		}
		private void BedroomsCount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Commands.Scroll.Execute(RoomsExpander, this);
		}

		private void BathroomsCount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Commands.Scroll.Execute(RoomsExpander, this);
		}

		private void CarsCount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Commands.Scroll.Execute(CarSpacesExpander, this);
		}

		private void NotesShowing_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// A null or non-Boolean parameter leaves the button's checked state as it is.
			if(e.Parameter is Boolean == false)
			{
				return;
			}
			NotesButton.IsChecked = (Boolean)e.Parameter;
		}
	}
}

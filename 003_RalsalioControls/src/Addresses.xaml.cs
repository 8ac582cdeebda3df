/*
 * When the data context becomes a CardViewModel, every BindingMeta in this control's resources
 * gets that view model's Card as its source.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls
{
	public partial class Addresses : UserControl
	{
		public Addresses()
		{
			this.InitializeComponent();
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// THIS IS CRITICAL TO FIND SOURCE OBJECT FOR BINDINGMETA
			var vm = this.DataContext as CardViewModel;
			// Other contexts, null included, leave earlier sources in place.
			if (vm == null) return;
			foreach (System.Collections.DictionaryEntry de in Resources)
			{
				var meta = de.Value as BindingMeta;
				if (meta != null)
				{
					meta.Source = vm.Card;
				}
			}
		}
	}
}

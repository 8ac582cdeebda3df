/*
 * Content control whose layout comes from its markup half, loaded in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralsalio.Controls {
	public partial class Phone : ContentControl {
		
		public Phone() : base() {
			InitializeComponent();
		}
	}
}

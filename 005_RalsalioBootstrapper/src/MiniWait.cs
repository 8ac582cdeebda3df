/*
 * Code-behind for a user control whose content comes entirely from its markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace Ralsalio.Bootstrapper
{
	public partial class MiniWait : UserControl
	{
		public MiniWait()
		{
			this.InitializeComponent();
		}
	}
}

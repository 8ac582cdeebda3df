// Stand-in for ObsaVo.DirtyChecking.Tracker, the change tracker that 003's Notes and Task editors place in
// their XAML (x:Name "Tracker"). Written from the callers in this tree, which read IsChanged and call
// AcceptChanges().
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObsaVo.DirtyChecking
{
	/// <summary>
	/// An invisible element placed inside an editor. It watches the input controls of the user control
	/// that holds it: AcceptChanges records their values (text boxes, check and toggle boxes, date pickers,
	/// combo and list selections), and IsChanged tells whether any of them now differs from the record.
	/// Values that pending bindings bring in right after AcceptChanges belong to the record too.
	/// </summary>
	public class Tracker : FrameworkElement
	{
		private Dictionary<DependencyObject, object> Accepted;

		public Tracker()
		{
			Visibility = Visibility.Collapsed;
			Loaded += (sender, e) =>
			{
				if (Accepted == null)
					AcceptChanges();
			};
		}

		/// <summary>
		/// The user control whose controls are tracked: the nearest one above the tracker.
		/// </summary>
		private FrameworkElement Owner
		{
			get
			{
				DependencyObject current = this;
				while (current != null)
				{
					current = LogicalTreeHelper.GetParent(current) ?? (current is Visual ? VisualTreeHelper.GetParent(current) : null);
					if (current is UserControl)
						return current as FrameworkElement;
				}
				return null;
			}
		}

		public bool IsChanged
		{
			get
			{
				if (Accepted == null)
					return false;

				var current = Snapshot();
				foreach (var entry in current)
				{
					object before;
					if (!Accepted.TryGetValue(entry.Key, out before))
						continue;
					if (!Equals(before, entry.Value))
						return true;
				}
				return false;
			}
		}

		public void AcceptChanges()
		{
			Accepted = Snapshot();
			// Bindings refreshed by the same change of data context transfer their values at DataBind
			// priority; the record is taken again after them, before any input is processed.
			Dispatcher.BeginInvoke(new Action(() => { Accepted = Snapshot(); }), DispatcherPriority.Loaded);
		}

		private Dictionary<DependencyObject, object> Snapshot()
		{
			var values = new Dictionary<DependencyObject, object>();
			var owner = Owner;
			if (owner != null)
				Collect(owner, values);
			return values;
		}

		private static void Collect(DependencyObject Parent, Dictionary<DependencyObject, object> Values)
		{
			foreach (object child in LogicalTreeHelper.GetChildren(Parent))
			{
				var element = child as DependencyObject;
				if (element == null)
					continue;

				if (element is TextBox)
					Values[element] = (element as TextBox).Text;
				else if (element is PasswordBox)
					Values[element] = (element as PasswordBox).Password;
				else if (element is ToggleButton)
					Values[element] = (element as ToggleButton).IsChecked;
				else if (element is DatePicker)
					Values[element] = (element as DatePicker).SelectedDate;
				else if (element is ComboBox && (element as ComboBox).IsEditable)
					Values[element] = (element as ComboBox).Text;
				else if (element is Selector)
					Values[element] = (element as Selector).SelectedItem;

				// The inside of a control (a combo box's items, a date picker's parts) is not an edit of
				// its own.
				if (!(element is Control) || element is UserControl)
					Collect(element, Values);
			}
		}
	}
}

/*
 * Wraps a WPF combo box listing the signatures in GlobalClass.SignatureList and reports each new
 * selection to listeners. Loading resets the recorded selection and fills the list, and
 * UpdateItemList can be called again to rebind after the list changes. A selection raises
 * ItemNameChange and then ItemIndexChange with one shared ComboBoxEventArgs.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Windows.Threading;

using Ralsalio.Outlook.WPF;

namespace Ralsalio.Outlook.WPF
{
    /// <summary>
    /// Interaction logic for ComboBox.xaml
    /// </summary>
    public partial class ComboBox : UserControl
    {
        public delegate void ComboBoxEventHandler(object sender, ComboBoxEventArgs args);

        public event ComboBoxEventHandler ItemNameChange;
        public event ComboBoxEventHandler ItemIndexChange;
        public string _isItemNameChanged;
        public int _isItemIndexChanged;
        public int _countForSignitures;

        public ComboBox()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _isItemNameChanged = "";
            _isItemIndexChanged = 0;
            _countForSignitures = 0;
            UpdateItemList();
        }

        public void UpdateItemList()
        {
            // Setting ItemsSource to null first forces a rebind when the same list instance is
            // assigned again. The notice then asks the user to select a signature, or to create
            // one when the list is empty.
            SignatureComboBox.ItemsSource = null;
            SignatureComboBox.ItemsSource = GlobalClass.SignatureList;
            if (GlobalClass.SignatureList.Count > 0)
            {
                Notice.Text = "Select a signature";
            }
            else if (GlobalClass.SignatureList.Count == 0)
            {
                Notice.Text = "Create new signature";
            }
        }

        public void SelectComboBoxItem(string item)
        {
            SignatureComboBox.Text = item;
        }

        private void SignatureComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, such as when the items are
            // replaced, and then no event is raised.
            if (SignatureComboBox.SelectedItem != null)
            {
                string itemName = SignatureComboBox.SelectedItem.ToString();
                int itemIndex = SignatureComboBox.SelectedIndex;
                _isItemNameChanged = itemName;
                _isItemIndexChanged = itemIndex;
                // Both events receive this one instance, so a change an ItemNameChange handler
                // makes to it is seen by ItemIndexChange handlers.
                ComboBoxEventArgs itemproperty = new ComboBoxEventArgs(_isItemNameChanged, _isItemIndexChanged);

                if (ItemNameChange != null)
                {
                    ItemNameChange(this, itemproperty);
                }
                if (ItemIndexChange != null)
                {
                    ItemIndexChange(this, itemproperty);
                }

                SignatureComboBox.Text = itemName;
            }

        }
    }
    /// <summary>
    /// Carries the selected signature's display text and its index in the list, and both can be
    /// reassigned by a handler.
    /// </summary>
    public class ComboBoxEventArgs : EventArgs
    {
        private string _itemname;
        private int _itemindex;
        public ComboBoxEventArgs(string itemname, int itemindex)
        {
            _itemname = itemname;
            _itemindex = itemindex;
        }

        public string ComboBoxItemName
        {
            set { _itemname = value; }
            get { return _itemname; }
        }
        public int ComboBoxItemIndex
        {
            set { _itemindex = value; }
            get { return _itemindex; }
        }
    }
    
}

/*
 * Code-behind for a resource dictionary. Its flag-image click handler flips ShowFormatted on the
 * Phone bound to the clicked image and ignores other senders or data contexts.
 */
using Ralsalio.Card.Items;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsalio.Controls.Resources
{
    public partial class Flags : ResourceDictionary
    {
        public Flags() { InitializeComponent(); }
        private void Flag_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Image)) return;
            var image = sender as Image;
            if (!(image.DataContext is Ralsalio.Card.Items.Phone)) return;
            var phone = image.DataContext as Ralsalio.Card.Items.Phone;
            phone.ShowFormatted = !phone.ShowFormatted;
        }
    }
}

/*
 * Provides a base user control for card detail views, with handlers that markup can wire to
 * covers, map buttons, summary toggles and hyperlinks. Two attached bool properties, both
 * defaulting to true and inherited down the element tree, let an ancestor turn the image and type
 * columns on or off for everything below it. Each size change calls the virtual Lockdown hook, and
 * each data context change points every BindingMeta resource at the current card. Cover clicks
 * come back out as a bubbling CoverClicked routed event, and map buttons pass the BindingMeta in
 * their Tag to the ShowMap command.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Ralsalio.Controls
{
    public class CardDetails : UserControl
    {
        // /////////////////////////////////////////////////////////////////////////
        // Attached (ShowImageColumn)
        // /////////////////////////////////////////////////////////////////////////
        #region Attached (ShowImageColumn)
        public static readonly DependencyProperty ShowImageColumnProperty = DependencyProperty.RegisterAttached("ShowImageColumn", typeof(Boolean), typeof(CardDetails), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));
        public static bool GetShowImageColumn(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowImageColumnProperty);
        }

        public static void SetShowImageColumn(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowImageColumnProperty, value);
        }
        #endregion Attached (ShowImageColumn)

        // /////////////////////////////////////////////////////////////////////////
        // Attached (ShowTypeColumn)
        // /////////////////////////////////////////////////////////////////////////
        #region Attached (ShowTypeColumn)
        public static readonly DependencyProperty ShowTypeColumnProperty = DependencyProperty.RegisterAttached("ShowTypeColumn", typeof(Boolean), typeof(CardDetails), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));
        public static bool GetShowTypeColumn(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShowTypeColumnProperty);
        }

        public static void SetShowTypeColumn(DependencyObject obj, bool value)
        {
            obj.SetValue(ShowTypeColumnProperty, value);
        }
        #endregion Attached (ShowTypeColumn)

        // /////////////////////////////////////////////////////////////////////////
        // Cover Event
        // /////////////////////////////////////////////////////////////////////////
        #region Cover Event
        public event RoutedEventHandler CoverClicked
        {
            add
            {
                this.AddHandler(CoverClickedEvent, value);
            }
            remove
            {
                this.RemoveHandler(CoverClickedEvent, value);
            }
        }
        /// <summary>
        /// Bubble routing sends the event from this control up through its ancestors, so any
        /// container can handle CoverClicked for the whole subtree.
        /// </summary>
        public static readonly RoutedEvent CoverClickedEvent = EventManager.RegisterRoutedEvent("CoverClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CardDetails));
        #endregion Cover Event

        // /////////////////////////////////////////////////////////////////////////

        protected double TypeColumnMinWidth = 100;
        private double mIdealMinWidth = 350;
        /// <summary>
        /// A plain field-backed property rather than a dependency property, so it cannot be the
        /// target of a binding or style setter.
        /// </summary>
        public double IdealMinWidth
        {
            get { return mIdealMinWidth; }
            set { mIdealMinWidth = value; }
        }

        // /////////////////////////////////////////////////////////////////////////

        public CardDetails()
            : base()
        {
            // The two subscriptions last for the control's lifetime; they drive the Lockdown hook
            // and the BindingMeta source updates.
            this.SizeChanged += BaseContent_SizeChanged;
            this.DataContextChanged += Content_DataContextChanged;
        }

        /// <summary>
        /// Runs on every size change; the base does nothing, so subclasses override it to adjust
        /// their layout to the new size.
        /// </summary>
        protected virtual void Lockdown()
        {
        }

        // /////////////////////////////////////////////////////////////////////////

        private void BaseContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Lockdown();
        }
        private void CoverClick(object sender)
        {
            // The clicked element becomes the event Source, so handlers up the tree can tell which
            // cover was hit even though the event is raised on this control.
            this.RaiseEvent(new RoutedEventArgs(CoverClickedEvent, sender));
        }

        // /////////////////////////////////////////////////////////////////////////

        public void ShowMap(object sender, RoutedEventArgs e)
        {
            // Only clicks that started on a Button go further, and that Button's Tag must hold a
            // BindingMeta; anything else is ignored.
            if (!(e.OriginalSource is Button))
                return;
            if (e.OriginalSource is Button)
            {
                var button = e.OriginalSource as Button;
                if (button.Tag is BindingMeta)
                {
                    var binding = button.Tag as BindingMeta;
                    // This control is passed as the command target, so routed command handling
                    // starts here.
                    Commands.ShowMap.Execute(binding, this);
                }
            }
        }

        // /////////////////////////////////////////////////////////////////////////

        private void Content_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null or other data context returns early, which leaves the resources pointing at
            // the previous card.
            if (!(DataContext is CardViewModel))
                return;
            foreach (DictionaryEntry entry in Resources)
            {
                // Every BindingMeta in this control's Resources gets the new card as Source, so
                // bindings declared through those resources follow the card that is now shown.
                if (entry.Value is BindingMeta)
                    (entry.Value as BindingMeta).Source = (DataContext as CardViewModel).Card;
            }
        }
        protected void Cover_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CoverClick(sender);
        }
        protected void ShowSummary_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The toggle runs only when the data context is a CardControlViewModel; for a plain
            // CardViewModel a click does nothing.
            if (DataContext is CardControlViewModel)
                (DataContext as CardControlViewModel).ToggleSummaryCommand.Execute(null);
        }
        protected void EmailHyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink)
            {
                Hyperlink link = (Hyperlink)sender;
                String target = link.NavigateUri.ToString();
                // The check looks for "mailto:" anywhere in the string, so a bare address gains
                // the prefix in front and a full mailto URI passes through unchanged.
                if (!target.Contains("mailto:"))
                    target = String.Format("{0}{1}", "mailto:", target);
                NetUtil.Email(target);
            }
        }
        protected void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if ((sender is Hyperlink) && (DataContext is CardViewModel))
            {
                Hyperlink link = (Hyperlink)sender;
                // Needs both a Hyperlink sender and a CardViewModel context, because the card is
                // passed along with the link's URI.
                NetUtil.RedirectUrl((DataContext as CardViewModel).Card, link.NavigateUri.ToString(), false);
            }
        }
        protected void MapIt_Click(object sender, RoutedEventArgs e)
        {
            // ShowMap reads e.OriginalSource rather than sender, so the same Button and Tag rules
            // apply here.
            ShowMap(sender, e);
        }
    }
}

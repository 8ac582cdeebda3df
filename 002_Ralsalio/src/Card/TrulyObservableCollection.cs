/*
 * An ObservableCollection that also raises a Reset collection change whenever a contained item
 * that implements INotifyPropertyChanged reports a property change. Each constructor subscribes
 * the starting items itself, then a CollectionChanged handler subscribes added items and
 * unsubscribes removed ones. ClearItems unsubscribes on its own, because the Reset that clearing
 * raises carries no old items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Ralsalio.Card
{
    /// <see cref="http://stackoverflow.com/questions/867783/how-to-make-a-collection-notify-changes-made-to-child-objects-in-a-collection"/>
    public class TrulyObservableCollection<T> : ObservableCollection<T>
    {

        public TrulyObservableCollection()
            : base()
        {
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(TrulyObservableCollection_CollectionChanged);
        }

        public TrulyObservableCollection(IList<T> Collection)
            : base(Collection)
        {
            // Items passed to the base constructor raise no CollectionChanged, so they have to be
            // wired here by hand.
            foreach (Object item in this.Items) {
                if (item is INotifyPropertyChanged) {
                    (item as INotifyPropertyChanged).PropertyChanged += Item_PropertyChanged;
                }
            }
            // The handler is attached after the loop, so the starting items are subscribed only
            // once.
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(TrulyObservableCollection_CollectionChanged);
        }

        public TrulyObservableCollection(IEnumerable<T> Collection)
            : base(Collection)
        {
            foreach (Object item in this.Items) {
                if (item is INotifyPropertyChanged) {
                    (item as INotifyPropertyChanged).PropertyChanged += Item_PropertyChanged;
                }
            }
            this.CollectionChanged += new NotifyCollectionChangedEventHandler(TrulyObservableCollection_CollectionChanged);
        }

        protected override void ClearItems() {
            // Unsubscribe before base.ClearItems, because the Reset it raises has null OldItems
            // and the handler below would leave these items attached.
            foreach (Object item in this.Items) {
                if (item is INotifyPropertyChanged) {
                    (item as INotifyPropertyChanged).PropertyChanged -= Item_PropertyChanged;
                }
            }
            base.ClearItems();
        }

        /// <summary>
        /// On a Replace both lists are set, so the new item is attached and the old one detached in
        /// the same pass.
        /// </summary>
        private void TrulyObservableCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.NewItems != null) {
                foreach (Object item in e.NewItems) {
                    if (item is INotifyPropertyChanged) {
                        (item as INotifyPropertyChanged).PropertyChanged += Item_PropertyChanged;

                    }
                }
            }
            if (e.OldItems != null) {
                foreach (Object item in e.OldItems) {
                    if (item is INotifyPropertyChanged) {
                        (item as INotifyPropertyChanged).PropertyChanged -= Item_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// A child notifed a property change - handle and propagate to activity collection
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Reset is used because the event names no changed item, so listeners must re-read the
            // whole collection; the handler above ignores it since both item lists are null.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}

/*
 * Holds a short code, a type string and a Base card reference. It raises PropertyChanged whenever
 * any of them is assigned a different value, so bound listeners can refresh.
 */
using System;
using System.ComponentModel;

namespace Ralsalio.Card.Items
{
    public class CardLink : INotifyPropertyChanged
    {
        private string mShortCode;
        public string ShortCode
        {
            get
            {
                return this.mShortCode;
            }
            set
            {
                // String != compares contents, so assigning an equal string that is a separate
                // instance neither stores it nor raises an event.
                if (this.mShortCode != value)
                {
                    this.mShortCode = value;
                    this.OnPropertyChanged("ShortCode");
                }
            }
        }

        private string mType;
        public string Type
        {
            get
            {
                return this.mType;
            }
            set
            {
                if (this.mType != value)
                {
                    this.mType = value;
                    this.OnPropertyChanged("Type");
                }
            }
        }
        
        private Base mBase;
        public Base Card
        {
            get
            {
                return this.mBase;
            }
            set
            {
                // Card is compared by reference, so a different Base object is stored and
                // announced even if it would compare equal.
                if (!object.ReferenceEquals(this.mBase, value))
                {
                    this.mBase = value;
                    this.OnPropertyChanged("Card");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string Name)
        {
            // With no subscribers the event field is null, and invoking it would throw.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(Name));
            }
        }

        public CardLink(string ShortCode, string Type, Base Card)
        {
            // The constructor assigns through the setters, but no handler can be attached yet, so
            // construction raises no events.
            this.ShortCode = ShortCode;
            this.Type = Type;
            this.Card = Card;
        }
    }
}

/*
 * Holds the display values for one category entry (two image strings, text, background, type,
 * visibility and width) and tells bound views when one of them changes. Each property setter
 * stores a new value only when it differs from the current one, then raises PropertyChanged with
 * the property's name through a single helper, so listeners refresh just that property.
 */
using System;
using System.ComponentModel;


namespace Ralsalio.Outlook
{
    public class OutlookCategories : INotifyPropertyChanged
    {
        private string mFirstImage = null;
        private string mText = null;
        private string mLastImage = null;
        private string mBackground = null;
        private string mType = null;
        private string mVisibility = null;
        /// <summary>
        /// Width starts as NaN, and NaN never equals itself under ==, so assigning NaN to Width
        /// while it is already NaN still raises a change.
        /// </summary>
        private double mWidth = double.NaN;

        /// <summary>
        /// Fields are assigned directly here, bypassing the setters, so no PropertyChanged fires
        /// during construction, and null arguments are stored as given.
        /// </summary>
        public OutlookCategories(string firstimage,
                                 string text,
                                 string lastimage,
                                 string background,
                                 string type,
                                 string visibility,
                                 double width)
        {
            mFirstImage = firstimage;

            mText = text;

            mLastImage = lastimage;

            mBackground = background;

            mType = type;

            mVisibility = visibility;

            mWidth = width;   
        }


        public double Width
        {
            get { return mWidth; }
            set
            {
                if (mWidth == value) return;

                mWidth = value;

                RaisePropertyChanged("Width");
            }
        }


        public string FirstImage
        {
            get { return mFirstImage; }
            set
            {
                // String == compares contents, so assigning an equal string held in a different
                // instance raises no event.
                if (mFirstImage == value) return;

                mFirstImage = value;

                RaisePropertyChanged("FirstImage");
            }
        }


        public string Text
        {
            get { return mText; }
            set
            {
                if (mText == value) return;

                mText = value;

                RaisePropertyChanged("Text");
            }
        }


        public string LastImage
        {
            get { return mLastImage; }
            set
            {
                if (mLastImage == value) return;

                mLastImage = value;

                RaisePropertyChanged("LastImage");
            }
        }

        public string Background
        {
            get { return mBackground; }
            set
            {
                if (mBackground == value) return;

                mBackground = value;

                RaisePropertyChanged("Background");
            }
        }

        public string Type
        {
            get { return mType; }
            set
            {
                if (mType == value) return;

                mType = value;

                RaisePropertyChanged("Type");
            }
        }


        public string Visibility
        {
            get { return mVisibility; }
            set
            {
                if (mVisibility == value) return;

                mVisibility = value;

                RaisePropertyChanged("Visibility");
            }
        }


        /// <summary>
        /// Returns Text, which may be null, so a list that shows the object without a template
        /// displays its text.
        /// </summary>
        public override string ToString()
        {
            return this.Text;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;


        private void RaisePropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // after the null check cannot make the call hit null.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}

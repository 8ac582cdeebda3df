/*
 * Holds two headings, a property name and a source object, and reads that named property from the
 * source by reflection so bindings can show it as Value or StringValue. Setting Source raises
 * change notices for both Source and Value, so bound targets reread Value.
 */
using System;
using System.ComponentModel;

namespace Ralsalio.Controls
{
    public class BindingMeta : INotifyPropertyChanged
    {
        private object mSource;
        public object Source
        {
            get { return mSource; }
            set 
            {
                // Reference comparison, so a distinct but equal object still counts as a change.
                if (mSource != value)
                {
                    mSource = value;
                    OnPropertyChanged("Source");
                    OnPropertyChanged("Value");
                }
            }
        }

        public string Heading { get; set; }
        public string AlternateHeading { get; set; }
        public string Path { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string Name)
        {
            var temp = PropertyChanged;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(Name));
            }
        }

        public object Value
        {
            get
            {
                object value;
                try
                {
                    if (this.Source == null) return null;

                    // Path is one property name looked up on the runtime type: Path "Name" reads
                    // Source.Name, while a dotted path matches nothing and yields null.
                    var pi = Source.GetType().GetProperty(Path);
                    if (pi == null) return null;

                    value = pi.GetValue(Source, null);
                    if (value == null) return null;
                }
                catch (NullReferenceException)
                {
                    return null;
                }
                return value;
            }
        }

        public string StringValue
        {
            get
            {
                var v = Value;
                if (v != null) return v.ToString();
                return null;
            }
        }
    }
}

/*
 * Copies a contact's file-as name and three email display names from an Outlook interop
 * ContactItem and raises PropertyChanged whenever one changes, so bound views can update. The
 * ContactItem constructor fills the fields through the property setters, so each copied value
 * sends its own notification. The parameterless constructor leaves all four values null.
 */
using System.ComponentModel;

namespace Ralsalio.Card.Auxiliary
{
    public class Outlook : INotifyPropertyChanged
    {
        string _fileas;
        string _displayname1;
        string _displayname2;
        string _displayname3;
        public event PropertyChangedEventHandler PropertyChanged;

        public string FileAs { get { return _fileas; } set { _fileas = value; OnPropertyChanged("FileAs"); } }

        public string DisplayName1 { get { return _displayname1; } set { _displayname1 = value; OnPropertyChanged("DisplayName1"); } }

        public string DisplayName2 { get { return _displayname2; } set { _displayname2 = value; OnPropertyChanged("DisplayName2"); } }

        public string DisplayName3 { get { return _displayname3; } set { _displayname3 = value; OnPropertyChanged("DisplayName3"); } }

        public Outlook() { ; }

        public Outlook(Microsoft.Office.Interop.Outlook.ContactItem contactitem)
        {
            FromOutlookContactItem(contactitem);
        }

        /// <summary>
        /// Reads each value once. Later edits to the Outlook contact do not reach this object.
        /// </summary>
        void FromOutlookContactItem(Microsoft.Office.Interop.Outlook.ContactItem _contactitem)
        {
            var item = _contactitem;
            FileAs = item.FileAs;
            DisplayName1 = item.Email1DisplayName;
            DisplayName2 = item.Email2DisplayName;
            DisplayName3 = item.Email3DisplayName;
        }

        void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local keeps the null check and the call on the same list,
            // even if the last handler unsubscribes in between.
            var handler = PropertyChanged;
            if (null != handler) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}

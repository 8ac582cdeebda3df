using System.ComponentModel;

namespace Ralsalio.Outlook
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// One row of the Synchronise window: a card to add to Outlook, a contact to update from its card, or a contact to delete.
    /// </summary>
    public class UpdateItem : INotifyPropertyChanged
    {
        private bool mSelected = true;
        private bool mProcessed = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public UpdateItem(string UpdateType, string CardNumber, Outlook.ContactItem ContactItem)
        {
            this.UpdateType = UpdateType;
            this.CardNumber = CardNumber;
            this.ContactItem = ContactItem;
        }

        public bool Selected { get { return mSelected; } set { mSelected = value; OnPropertyChanged("Selected"); } }
        public bool Processed { get { return mProcessed; } set { mProcessed = value; OnPropertyChanged("Processed"); } }
        /// <summary>"Update", "Add" or "Delete", followed by the contact's name.</summary>
        public string UpdateType { get; set; }
        public string CardNumber { get; set; }
        public Outlook.ContactItem ContactItem { get; set; }

        void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (null != handler) handler(this, new PropertyChangedEventArgs(name));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Exchange.WebServices.Data;
using Ralsalio.Card;
using Ralsalio.Controls;
using System.Drawing.Imaging;
using System.Windows.Interop;
using System.Threading;
using System.Diagnostics;
using System.Timers;
using System.Xml;
using System.Linq;
using System.Data.SQLite;

namespace Ralsalio.Outlook
{
    /// <summary>
    /// Manages the synchronization of contacts with related cards using Exchange Web Services.
    /// </summary>
    /// <remarks>
    /// This class uses the Exchange Web Services API to find contacts that carry a card number in a custom
    /// extended property, compares them field by field with the matching card and updates the contact where they differ.
    /// </remarks>
    public class ExchangeWebService
    {
        /// <summary>
        /// Represents a connection to exchange web services (service).
        /// </summary>
        /// <remarks>
        /// This static member holds the exchange service instance that's used throughout the synchronization process.
        /// It's configured during the initialization of the ExchangeWebService class.
        /// </remarks>
        static ExchangeService service;

        /// <summary>
        /// Represents the timer used for periodic synchronization tasks.
        /// </summary>
        /// <remarks>
        /// A static member that controls the frequency of synchronization operations. 
        /// It's initially set during the service startup and can be toggled between enabled and disabled states 
        /// as required.
        /// </remarks>
        static System.Timers.Timer timer;

        /// <summary>
        /// The time at which the service was initialised.
        /// </summary>
        static DateTime LastTime;

        /// <summary>
        /// A static readonly field representing a custom extended property definition.
        /// </summary>
        /// <remarks>
        /// This field is an instance of <see cref="ExtendedPropertyDefinition"/> that defines a custom string property named "Card Num".
        /// It is used to retrieve the card number from Exchange items.
        /// </remarks>
        private static readonly ExtendedPropertyDefinition CustomProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.PublicStrings, "Card Num", MapiPropertyType.String);

        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeWebService"/> class.
        /// </summary>
        /// <param name="exchangeService">The Exchange service to use for communication.</param>
        /// <remarks>
        /// Sets the connection service used for synchronization and resets the last synchronization time to the current time.
        /// </remarks>
        public ExchangeWebService(ExchangeService exchangeService)
        {
            // Initialize the object with the specified service.
            ExchangeWebService.service = exchangeService;
            // LastTime is set here on every construction but is not read anywhere else in this
            // class, so nothing here depends on it.
            LastTime = DateTime.Now;
        }

        /// <summary>
        /// Starts the periodic synchronisation timer.
        /// </summary>
        /// <remarks>
        /// Initialises the timer with a twenty second interval, attaches the event handler for the elapsed event,
        /// and begins the timing process.
        /// </remarks>
        public void Start()
        {
            // Setup and start the timer for regular interval synchronisation.
            timer = new System.Timers.Timer();
            // The interval is in milliseconds, so 20000 means a sync pass is attempted at most
            // every twenty seconds after the previous one finishes.
            timer.Interval = 20000;
            timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            // Each call to Start creates a new timer and attaches OnTimedEvent to it, so the
            // previous timer object is just replaced and is not reused.
            timer.Enabled = true;
        }

        /// <summary>
        /// Stops the periodic synchronisation timer.
        /// </summary>
        /// <remarks>
        /// Disables the timer to prevent further triggering of the elapsed event.
        /// </remarks>
        public void Stop()
        {
            // Stop assumes Start has already run; called first, timer is null and this line
            // throws.
            timer.Enabled = false;
        }

        /// <summary>
        /// Event handler for the elapsed timer event.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The elapsed event arguments.</param>
        /// <remarks>
        /// Calls the synchronisation function and displays any exceptions as message boxes. 
        /// Finally, restarts the timer.
        /// </remarks>
        public void OnTimedEvent(object sender, ElapsedEventArgs e)
        {
            // Stop the timer.
            Stop();

            // The timer is stopped before the pass and started again only in the finally block, so
            // a slow pass never overlaps the next tick, and the next tick is counted from when the
            // pass ends rather than from when it began.
            try
            {
                // The inner catch shows the error and lets the pass end normally, so one failing
                // pass never stops later ticks from running.
                try
                {
                    // Begin the synchronisation with Ralsalio items.
                    SynchronizationWithRalsalioItems();
                }
                catch (Exception ex)
                {
                    // Display any exceptions that occur during synchronisation.
                    MessageBox.Show(ex.ToString(), Product.OutlookAddInR);
                }
            }
            finally
            {
                // Ensure the timer is restarted regardless of exceptions.
                Start();
            }
        }

        /// <summary>
        /// Synchronises contacts between Exchange and the Ralsalio system.
        /// </summary>
        /// <remarks>
        /// Retrieves folders containing contacts, checks for the custom property, 
        /// and compares data with the Ralsalio system to ensure consistency.
        /// </remarks>
        private void SynchronizationWithRalsalioItems()
        {
            // Create a FolderView object, get all the Folders.
            FolderView view = new FolderView(int.MaxValue);

            // Indicate the properties to return.
            view.PropertySet = new PropertySet(BasePropertySet.IdOnly);
            // FolderClass has to be requested explicitly, because an IdOnly property set returns
            // only the folder ids.
            view.PropertySet.Add(FolderSchema.FolderClass);

            // Deep Transversal will get all folders beneath the search root.
            view.Traversal = FolderTraversal.Deep;

            // Setup search filter
            SearchFilter filterSearch = new SearchFilter.IsEqualTo(FolderSchema.FolderClass, "IPF.Contact");

            // Retrieve the Contacts Folder id's.
            FindFoldersResults ffr = service.FindFolders(WellKnownFolderName.MsgFolderRoot, filterSearch, view);

            // Iterate through each of the Folders looking for contacts that have an extended custom property.
            foreach (Folder folder in ffr)
            {
                // Define the Search Filter
                ItemView itemView = new ItemView(int.MaxValue);
                // The card number extended property is added to the first class properties so that
                // each found item carries it back, which lets the loop below read it without a
                // second request per item.
                itemView.PropertySet = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { CustomProperty });

                // Get all items that match the criteria
                FindItemsResults<Item> results = folder.FindItems(itemView);

                // Iterate through the contact list.
                foreach (var item in results.Items)
                {
                    // Only CustomProperty is asked for in the view, so any extended property
                    // returned on an item is expected to be the card number.
                    foreach (ExtendedProperty extendedProperty in item.ExtendedProperties)
                    {
                        // Items without a card number value are skipped, so contacts that were
                        // never tagged with a card are left unchanged.
                        if (extendedProperty.Value != null)
                        {
                            // Store the contact Card Id
                            string CardId = extendedProperty.Value.ToString();

                            // Retrieve the corresponding contact from Exchange.
                            Contact ExContact = Contact.Bind(service, new ItemId(item.Id.UniqueId));

                            // Compare and adjust/update Card and Exchange Contact
                            CompareValuesBetweenOutlookAndOWA(CardId, ExContact);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares Exchange and Card data and updates values if any are inconsistent.
        /// </summary>
        /// <param name="CardNumber">The card number to reference in the Ralsalio system.</param>
        /// <param name="Contact">The contact item from Exchange (OWA) to compare.</param>
        /// <remarks>
        /// Opens the cards index to retrieve the card associated with the provided number and compares the contact details with the card's data schema.
        /// </remarks>
        private void CompareValuesBetweenOutlookAndOWA(string CardNumber, Contact Contact)
        {
            // TaskCard stays null when the index has no card for the number, and in that case none
            // of the branches below match, so the contact is left unchanged.
            Ralsalio.Card.Base TaskCard = null;

            // Create a card object using the Lucene index and Card id.
            using (CardsIndex cardsIndex = new CardsIndex())
            {
                // Open the cards index.
                cardsIndex.Open(Env.CardsIndexFolder);

                // Get the card details based upon the card number from the Lucene index. (READ ONLY)
                TaskCard = cardsIndex.Card(CardNumber);

                // Close the Ralsalio card index.
                cardsIndex.Close();
            }

            // The type checks run in this order, so a card type that derives from more than one of
            // these matches the first one listed.
            if (TaskCard is Ralsalio.Card.Listing)
            {
                Ralsalio.Card.Listing Listing = TaskCard as Ralsalio.Card.Listing;

                // Compare Card and Contact schema values and update if different in Exchange.
                CompareWithListingSchema(Listing, Contact);
            }
            else if (TaskCard is Ralsalio.Card.Business)
            {
                Ralsalio.Card.Business Business = TaskCard as Ralsalio.Card.Business;

                // Compare Card and Contact schema values and update if different in Exchange.
                CompareWithBusinessSchema(Business, Contact);
            }
            else if (TaskCard is Ralsalio.Card.Personal)
            {
                Ralsalio.Card.Personal Personal = TaskCard as Ralsalio.Card.Personal;

                // Compare Card and Contact schema values and update if different in Exchange.
                CompareWithPersonalSchema(Personal, Contact);
            }
        }

        /// <summary>
        /// Compares an Exchange contact item and updates it if there are inconsistencies using the listing schema data.
        /// </summary>
        /// <param name="Listing">The listing schema card values.</param>
        /// <param name="Contact">The exchange contact item from the web service.</param>
        private void CompareWithListingSchema(Ralsalio.Card.Listing Listing, Contact Contact)
        {
            // Changed gathers a comma-prefixed list of field names, for example ",Subject,City".
            // The contact is only saved when this list is not empty.
            string Changed = "";

            // Process the listing data schema for differences to card
            if (Listing.NameDisplay != Contact.Subject)
            {
                Contact.Subject = Listing.NameDisplay;
                Changed += ",Subject";
            }

            if (Listing.CompanyName != Contact.CompanyName)
            {
                Contact.CompanyName = Listing.CompanyName;
                Changed += ",CompanyName";
            }

            // FileAs is compared with the company name, not with the display name, so a contact
            // filed under any other text is refiled under its company every pass.
            if (Listing.CompanyName != Contact.FileAs)
            {
                Contact.FileAs = Listing.CompanyName;
                Changed += ",FileAs";
            }

            // The check reads CompleteName.FullName, but the value is written to DisplayName. If
            // those two stay different after the save, this field is written again on every pass.
            if (Listing.CompanyName != Contact.CompleteName.FullName)
            {
                Contact.DisplayName = Listing.CompanyName;
                Changed += ",FullName";
            }

            if (Listing.Alias != Contact.NickName)
            {
                Contact.NickName = Listing.Alias;
                Changed += ",NickName";
            }

            AddBusinessAddressIfMissing(Contact);

            // When a second address line exists, Street is stored as both lines joined by one
            // space. For example, "12 High St" and "Unit 4" become "12 High St Unit 4".
            if (!string.IsNullOrEmpty(Listing.Address.Address2))
            {
                if (Contact.PhysicalAddresses[PhysicalAddressKey.Business].Street != Listing.Address.Address1 + " " + Listing.Address.Address2)
                {
                    Contact.PhysicalAddresses[PhysicalAddressKey.Business].Street = Listing.Address.Address1 + " " + Listing.Address.Address2;
                    Changed += ",Street";
                }
            }
            else
            {
                // The IsNullOrEmpty test repeats the branch condition and is always true here.
                // Street then holds only the first address line.
                if (string.IsNullOrEmpty(Listing.Address.Address2) && Contact.PhysicalAddresses[PhysicalAddressKey.Business].Street != Listing.Address.Address1)
                {
                    Contact.PhysicalAddresses[PhysicalAddressKey.Business].Street = Listing.Address.Address1;
                    Changed += ",Street";
                }
            }

            if (Listing.Address.City != Contact.PhysicalAddresses[PhysicalAddressKey.Business].City)
            {
                Contact.PhysicalAddresses[PhysicalAddressKey.Business].City = Listing.Address.City;
                Changed += ",City";
            }

            if (Listing.Address.State != Contact.PhysicalAddresses[PhysicalAddressKey.Business].State)
            {
                Contact.PhysicalAddresses[PhysicalAddressKey.Business].State = Listing.Address.State;
                Changed += ",State";
            }

            if (Listing.Address.Zip != Contact.PhysicalAddresses[PhysicalAddressKey.Business].PostalCode)
            {
                Contact.PhysicalAddresses[PhysicalAddressKey.Business].PostalCode = Listing.Address.Zip;
                Changed += ",PostalCode";
            }

            if (Listing.Address.Country != Contact.PhysicalAddresses[PhysicalAddressKey.Business].CountryOrRegion)
            {
                Contact.PhysicalAddresses[PhysicalAddressKey.Business].CountryOrRegion = Listing.Address.Country;
                Changed += ",CountryOrRegion";
            }

            if (Listing.Phone1.Number != PhoneOrNull(Contact, PhoneNumberKey.BusinessPhone))
            {
                Contact.PhoneNumbers[PhoneNumberKey.BusinessPhone] = Listing.Phone1.Number;
                Changed += ",BusinessPhone";
            }

            if (Listing.Phone2.Number != PhoneOrNull(Contact, PhoneNumberKey.BusinessPhone2))
            {
                Contact.PhoneNumbers[PhoneNumberKey.BusinessPhone2] = Listing.Phone2.Number;
                Changed += ",BusinessPhone2";
            }

            if (Listing.Fax.Number != PhoneOrNull(Contact, PhoneNumberKey.BusinessFax))
            {
                Contact.PhoneNumbers[PhoneNumberKey.BusinessFax] = Listing.Fax.Number;
                Changed += ",BusinessFax";
            }

            // Each e-mail slot has its own try block, so an error reading one slot only skips that
            // slot and does not stop the compare of the other slots or the save.
            try
            {
                if (Listing.Email1 != Contact.EmailAddresses[EmailAddressKey.EmailAddress1].Address)
                {
                    Contact.EmailAddresses[EmailAddressKey.EmailAddress1].Address = Listing.Email1;
                    Changed += ",EmailAddress1";
                }
            }
            catch
            { }

            try
            {
                if (Listing.Email2 != Contact.EmailAddresses[EmailAddressKey.EmailAddress2].Address)
                {
                    Contact.EmailAddresses[EmailAddressKey.EmailAddress2].Address = Listing.Email2;
                    Changed += ",EmailAddress2";
                }
            }
            catch
            { }

            try
            {
                if (Listing.Email3 != Contact.EmailAddresses[EmailAddressKey.EmailAddress3].Address)
                {
                    Contact.EmailAddresses[EmailAddressKey.EmailAddress3].Address = Listing.Email3;
                    Changed += ",EmailAddress3";
                }
            }
            catch
            { }

            // Every synced contact is forced to Private, so a contact whose sensitivity was
            // changed on the server is set back to Private on the next pass.
            if (Contact.Sensitivity != Microsoft.Exchange.WebServices.Data.Sensitivity.Private)
            {
                Contact.Sensitivity = Microsoft.Exchange.WebServices.Data.Sensitivity.Private;
                Changed += ",Sensitivity";
            }

            // Finally, save the changes to the contact in Exchange.
            if (!string.IsNullOrEmpty(Changed))
            {
                // AlwaysOverwrite writes the card values over any server change made since the
                // contact was bound. The card index is always the source that wins.
                Contact.Update(ConflictResolutionMode.AlwaysOverwrite);
            }
        }

        /// <summary>
        /// Compares an Exchange contact item and updates it if there are inconsistencies using the business schema data.
        /// </summary>
        /// <param name="Business">The business schema card values.</param>
        /// <param name="Contact">The exchange contact item from the web service.</param>
        private void CompareWithBusinessSchema(Ralsalio.Card.Business Business, Contact Contact)
        {
            string Changed = "";

            // Process the business data schema for differences to card
            if (Business.NameDisplay != Contact.Subject)
            {
                Contact.Subject = Business.NameDisplay;
                Changed += ",Subject";
            }

            if (Business.CompanyName != Contact.CompanyName)
            {
                Contact.CompanyName = Business.CompanyName;
                Changed += ",CompanyName";
            }

            if (Business.CompanyName != Contact.FileAs)
            {
                Contact.FileAs = Business.CompanyName;
                Changed += ",FileAs";
            }

            // As in the listing schema, the check reads CompleteName.FullName but writes
            // DisplayName, so this field can be marked changed on every pass.
            if (Business.CompanyName != Contact.CompleteName.FullName)
            {
                Contact.DisplayName = Business.CompanyName;
                Changed += ",FullName";
            }

            if (Business.Alias != Contact.NickName)
            {
                Contact.NickName = Business.Alias;
                Changed += ",NickName";
            }

            if (Business.ContactTitle != Contact.JobTitle)
            {
                Contact.JobTitle = Business.ContactTitle;
                Changed += ",ContactTitle";
            }

            // Name parts are read from CompleteName but written to the matching settable
            // properties. The suffix is written to Generation.
            if (Business.ContactFirstName != Contact.CompleteName.GivenName)
            {
                Contact.GivenName = Business.ContactFirstName;
                Changed += ",GivenName";
            }

            if (Business.ContactMiddleName != Contact.CompleteName.MiddleName)
            {
                Contact.MiddleName = Business.ContactMiddleName;
                Changed += ",MiddleName";
            }

            if (Business.ContactLastName != Contact.CompleteName.Surname)
            {
                Contact.Surname = Business.ContactLastName;
                Changed += ",Surname";
            }

            if (Business.ContactSuffix != Contact.CompleteName.Suffix)
            {
                Contact.Generation = Business.ContactSuffix;
                Changed += ",Suffix";
            }

            // The business schema does not compare the street, so only city, state, postcode and
            // country are kept in line for these cards.
            AddBusinessAddressIfMissing(Contact);

            if (Business.Address.City != Contact.PhysicalAddresses[PhysicalAddressKey.Business].City)
            {
                Contact.PhysicalAddresses[PhysicalAddressKey.Business].City = Business.Address.City;
                Changed += ",City";
            }

            if (Business.Address.State != Contact.PhysicalAddresses[PhysicalAddressKey.Business].State)
            {
                Contact.PhysicalAddresses[PhysicalAddressKey.Business].State = Business.Address.State;
                Changed += ",State";
            }

            if (Business.Address.Zip != Contact.PhysicalAddresses[PhysicalAddressKey.Business].PostalCode)
            {
                Contact.PhysicalAddresses[PhysicalAddressKey.Business].PostalCode = Business.Address.Zip;
                Changed += ",PostalCode";
            }

            if (Business.Address.Country != Contact.PhysicalAddresses[PhysicalAddressKey.Business].CountryOrRegion)
            {
                Contact.PhysicalAddresses[PhysicalAddressKey.Business].CountryOrRegion = Business.Address.Country;
                Changed += ",CountryOrRegion";
            }

            if (Business.Phone1.Number != PhoneOrNull(Contact, PhoneNumberKey.BusinessPhone))
            {
                Contact.PhoneNumbers[PhoneNumberKey.BusinessPhone] = Business.Phone1.Number;
                Changed += ",BusinessPhone";
            }

            if (Business.Phone2.Number != PhoneOrNull(Contact, PhoneNumberKey.BusinessPhone2))
            {
                Contact.PhoneNumbers[PhoneNumberKey.BusinessPhone2] = Business.Phone2.Number;
                Changed += ",BusinessPhone2";
            }

            if (Business.BusinessFax.Number != PhoneOrNull(Contact, PhoneNumberKey.BusinessFax))
            {
                Contact.PhoneNumbers[PhoneNumberKey.BusinessFax] = Business.BusinessFax.Number;
                Changed += ",BusinessFax";
            }

            if (Business.Mobile1.Number != PhoneOrNull(Contact, PhoneNumberKey.MobilePhone))
            {
                Contact.PhoneNumbers[PhoneNumberKey.MobilePhone] = Business.Mobile1.Number;
                Changed += ",MobilePhone";
            }

            if (Business.HomeFax.Number != PhoneOrNull(Contact, PhoneNumberKey.HomeFax))
            {
                Contact.PhoneNumbers[PhoneNumberKey.HomeFax] = Business.HomeFax.Number;
                Changed += ",HomeFax";
            }

            if (Business.OtherFax.Number != PhoneOrNull(Contact, PhoneNumberKey.OtherFax))
            {
                Contact.PhoneNumbers[PhoneNumberKey.OtherFax] = Business.OtherFax.Number;
                Changed += ",OtherFax";
            }

            if (Business.Callback.Number != PhoneOrNull(Contact, PhoneNumberKey.Callback))
            {
                Contact.PhoneNumbers[PhoneNumberKey.Callback] = Business.Callback.Number;
                Changed += ",Callback";
            }

            if (Business.Car.Number != PhoneOrNull(Contact, PhoneNumberKey.CarPhone))
            {
                Contact.PhoneNumbers[PhoneNumberKey.CarPhone] = Business.Car.Number;
                Changed += ",CarPhone";
            }

            if (Business.Home1.Number != PhoneOrNull(Contact, PhoneNumberKey.HomePhone))
            {
                Contact.PhoneNumbers[PhoneNumberKey.HomePhone] = Business.Home1.Number;
                Changed += ",HomePhone";
            }

            if (Business.Home2.Number != PhoneOrNull(Contact, PhoneNumberKey.HomePhone2))
            {
                Contact.PhoneNumbers[PhoneNumberKey.HomePhone2] = Business.Home2.Number;
                Changed += ",HomePhone2";
            }

            if (Business.Isdn.Number != PhoneOrNull(Contact, PhoneNumberKey.Isdn))
            {
                Contact.PhoneNumbers[PhoneNumberKey.Isdn] = Business.Isdn.Number;
                Changed += ",Isdn";
            }

            if (Business.OtherPhone.Number != PhoneOrNull(Contact, PhoneNumberKey.OtherTelephone))
            {
                Contact.PhoneNumbers[PhoneNumberKey.OtherTelephone] = Business.OtherPhone.Number;
                Changed += ",OtherTelephone";
            }

            if (Business.Pager.Number != PhoneOrNull(Contact, PhoneNumberKey.Pager))
            {
                Contact.PhoneNumbers[PhoneNumberKey.Pager] = Business.Pager.Number;
                Changed += ",Pager";
            }

            if (Business.Primary.Number != PhoneOrNull(Contact, PhoneNumberKey.PrimaryPhone))
            {
                Contact.PhoneNumbers[PhoneNumberKey.PrimaryPhone] = Business.Primary.Number;
                Changed += ",PrimaryPhone";
            }

            if (Business.RadioBand.Number != PhoneOrNull(Contact, PhoneNumberKey.RadioPhone))
            {
                Contact.PhoneNumbers[PhoneNumberKey.RadioPhone] = Business.RadioBand.Number;
                Changed += ",RadioPhone";
            }

            if (Business.Telex.Number != PhoneOrNull(Contact, PhoneNumberKey.Telex))
            {
                Contact.PhoneNumbers[PhoneNumberKey.Telex] = Business.Telex.Number;
                Changed += ",Telex";
            }

            if (Business.Tty.Number != PhoneOrNull(Contact, PhoneNumberKey.TtyTddPhone))
            {
                Contact.PhoneNumbers[PhoneNumberKey.TtyTddPhone] = Business.Tty.Number;
                Changed += ",TtyTddPhone";
            }

            try
            {
                if (Business.Email1 != Contact.EmailAddresses[EmailAddressKey.EmailAddress1].Address)
                {
                    Contact.EmailAddresses[EmailAddressKey.EmailAddress1].Address = Business.Email1;
                    Changed += ",EmailAddress1";
                }
            }
            catch
            { }

            try
            {
                if (Business.Email2 != Contact.EmailAddresses[EmailAddressKey.EmailAddress2].Address)
                {
                    Contact.EmailAddresses[EmailAddressKey.EmailAddress2].Address = Business.Email2;
                    Changed += ",EmailAddress2";
                }
            }
            catch
            { }

            try
            {
                if (Business.Email3 != Contact.EmailAddresses[EmailAddressKey.EmailAddress3].Address)
                {
                    Contact.EmailAddresses[EmailAddressKey.EmailAddress3].Address = Business.Email3;
                    Changed += ",EmailAddress3";
                }
            }
            catch
            { }

            if (Contact.Sensitivity != Microsoft.Exchange.WebServices.Data.Sensitivity.Private)
            {
                Contact.Sensitivity = Microsoft.Exchange.WebServices.Data.Sensitivity.Private;
                Changed += ",Sensitivity";
            }

            // Finally, save the changes to the contact in Exchange.
            if (!string.IsNullOrEmpty(Changed))
            {
                Contact.Update(ConflictResolutionMode.AlwaysOverwrite);
            }
        }

        /// <summary>
        /// Compares an Exchange contact item with the Personal schema data.
        /// </summary>
        /// <param name="Personal">The Personal schema card values.</param>
        /// <param name="Contact">The exchange contact item from the web service.</param>
        private void CompareWithPersonalSchema(Ralsalio.Card.Personal Personal, Contact Contact)
        {

        }

        private static void AddBusinessAddressIfMissing(Contact contact)
        {
            PhysicalAddressEntry address;
            if (!contact.PhysicalAddresses.TryGetValue(PhysicalAddressKey.Business, out address))
            {
                contact.PhysicalAddresses[PhysicalAddressKey.Business] = new PhysicalAddressEntry();
            }
        }

        private static string PhoneOrNull(Contact contact, PhoneNumberKey key)
        {
            string number;
            return contact.PhoneNumbers.TryGetValue(key, out number) ? number : null;
        }

        /// <summary>
        /// Performs synchronisation using SyncState to track changes since the last synchronisation.
        /// </summary>
        /// <param name="FolderId">The ID of the folder to synchronise.</param>
        /// <remarks>
        /// Loops until all available changes are processed. Current logic simply shows a message for each updated item.
        /// </remarks>
        private void SyncProcessing(FolderId FolderId)
        {
            // The name is inverted: this flag turns true once the server reports there are no more
            // changes, and that ends the loop.
            bool moreChangesAvailable = false;
            // A null sync state asks the server for every item from the beginning. Later calls
            // pass the state returned by the call before.
            string syncState = null;

            do
            {
                // Call SyncFolderItems to synchronise changes since our last time with the server.
                ChangeCollection<ItemChange> icc;

                // Each call fetches at most 5 changes, so a folder with 12 changes needs three
                // calls, returning 5, then 5, then 2.
                icc = service.SyncFolderItems(FolderId, PropertySet.FirstClassProperties, null, 5, SyncFolderItemsScope.NormalItems, syncState);

                if (icc.Count != 0)
                {
                    // Read the changes and process accordingly.
                    foreach (ItemChange ic in icc)
                    {
                        using (System.Collections.Generic.IEnumerator<ExtendedProperty> propEnum = ic.Item.ExtendedProperties.GetEnumerator())
                        {
                            while (propEnum.MoveNext())
                            {
                                var prop = propEnum.Current;
                            }
                        }

                        var itemId = ic.ItemId.UniqueId;
                        var contact = Contact.Bind(service, new ItemId(itemId));

                        if (contact.ExtendedProperties.Count > 0)
                        {
                            using (System.Collections.Generic.IEnumerator<ExtendedProperty> propEnum = contact.ExtendedProperties.GetEnumerator())
                            {
                                while (propEnum.MoveNext())
                                {
                                    var prop = propEnum.Current;
                                }
                            }
                        }
                        // Only updated items show a message. Created and deleted items are read,
                        // but nothing else is done with them.
                        if (ic.ChangeType == ChangeType.Update)
                        {
                            MessageBox.Show("Update", Product.OutlookAddInR);
                        }
                        Item item = ic.Item;
                    }
                }
                // Keep the updated SyncState for the next call.
                syncState = icc.SyncState;

                if (!icc.MoreChangesAvailable)
                {
                    moreChangesAvailable = true;
                }
            } while (!moreChangesAvailable);
        }

        /// <summary>
        /// Configures the Exchange web service defaults for a specific email address.
        /// </summary>
        /// <param name="email">Email address to configure the service for</param>
        /// <returns>Configured Exchange service</returns>
        private ExchangeService ExchangeDefaultSetting(string email)
        {
            ExchangeService exchangeService = new ExchangeService();

            // Use the credentials of the current user.
            exchangeService.UseDefaultCredentials = true;

            // Perform the autodiscovery to get mailbox url.
            exchangeService.AutodiscoverUrl(email);

            // AutodiscoverUrl fills in the service URL from the e-mail address, so the service
            // returned here is ready to use.
            return exchangeService;
        }
    }
}

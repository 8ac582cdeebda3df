/*
 * Compares the latest cards in the cards index with the card contacts of the root folder and turns
 * the differences into UpdateItem rows: Add, Update or Delete. The manual path shows the rows in
 * the Synchronise window. The scheduled path applies them at once, by reopening the index to fetch
 * each card. Both add and update go through the Base overload of CheckDifferenceThenChangeIt,
 * which writes only fields that differ and saves only when something changed.
 * GlobalClass.SyncWindowOpened is shared between the two paths so the scheduled sync stays idle
 * while the window is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Ralsalio.Card;

namespace Ralsalio.Outlook
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Synchronises the cards of the cards index with the card contacts of the "&lt;Ralsalio&gt; Contacts" folder: a
    /// latest card that can be a contact and has none is added, a contact whose card has a newer version is updated
    /// from it, and a contact whose card is no longer in the index is deleted.
    /// </summary>
    public class UpdateCard
    {
        /// <summary>
        /// Written to only by GetOutlookInfo and by the save branch of CheckDifferenceThenChangeIt.
        /// </summary>
        private Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>Message class of a card contact, by card type.</summary>
        private static string MessageClass(CardType CardType)
        {
            // A null result makes Compare drop the card, so cards of any other type never become
            // contacts and never reach Folder.Items.Add.
            switch (CardType)
            {
                case CardType.Listing: return "IPM.Contact.Ralsalio.ListCard";
                case CardType.Business: return "IPM.Contact.Ralsalio.BusinessCard";
                case CardType.Personal: return "IPM.Contact.Ralsalio.PersonalCard";
                default: return null;
            }
        }

        /// <summary>
        /// The sync from the ribbon: shows the changes in the Synchronise window to choose and apply. Manual tells
        /// the user when there is nothing to do.
        /// </summary>
        public void Synchronisation(bool Manual)
        {
            Outlook.Folder Root = new Functions().GetRalsalioRootFolder();
            List<UpdateItem> Items = Compare(Root);

            // Compare found nothing to add, update or delete; only a manual run reports this, so a
            // silent ribbon click still gets feedback.
            if (Items.Count == 0)
            {
                if (Manual)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("Your {0} contacts are up to date.", Product.Ralsalio), Product.OutlookAddInR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
                return;
            }

            // The flag is set before the modal window opens, and the finally resets it even if the
            // window throws. While it is set, AutoSynchronisation returns at once instead of
            // applying changes the user is still choosing.
            GlobalClass.SyncWindowOpened = true;
            try
            {
                ShowSynchronise(Items);
            }
            finally
            {
                GlobalClass.SyncWindowOpened = false;
            }
        }

        private static void ShowSynchronise(List<UpdateItem> Items)
        {
            WPF.Synchronise Window = new WPF.Synchronise();
            Window.DataContext = Items;
            Window.ShowDialog();
        }

        /// <summary>
        /// The scheduled sync (SynchroniseCards): applies every change without asking.
        /// </summary>
        public void AutoSynchronisation()
        {
            // Skips the whole run rather than queueing it; the next scheduled call compares
            // afresh.
            if (GlobalClass.SyncWindowOpened)
            {
                return;
            }

            Outlook.Folder Root = new Functions().GetRalsalioRootFolder();
            List<UpdateItem> Items = Compare(Root);
            if (Items.Count == 0)
            {
                return;
            }

            // Compare closed its index, so a second one is opened to load each card by the id
            // stored in the item.
            using (CardsIndex Index = new CardsIndex())
            {
                Index.Open(Env.CardsIndexFolder);
                foreach (UpdateItem Item in Items)
                {
                    // Prefixes are tested Delete first, then Update, with anything else treated as
                    // Add. This works because the type word always comes before the contact name,
                    // as Compare builds it.
                    if (Item.UpdateType.StartsWith("Delete"))
                    {
                        Item.ContactItem.Delete();
                    }
                    else
                    {
                        // For an Update item, CardNumber is the id of the newer card, not the
                        // contact's stored one.
                        Base Card = Index.Card(Item.CardNumber);
                        if (Item.UpdateType.StartsWith("Update"))
                        {
                            CheckDifferenceThenChangeIt(Item.ContactItem, Card, "Auto");
                        }
                        else
                        {
                            AddCardItemToOutlook(Card, Root);
                        }
                    }
                }
                Index.Close();
            }

            // Runs only when at least one item was applied, because an empty list returned
            // earlier.
            new Functions().ChangeViewFieldForTableView();
        }

        /// <summary>
        /// After SynchroniseSettings reloaded the settings: mirrors them into GlobalClass and lets the ribbon show them
        /// when they changed.
        /// </summary>
        public void CheckChangesForSettings()
        {
            bool Automatically = Properties.Settings.Default.Sync_Automatically;
            int Interval = Properties.Settings.Default.Sync_Interval;

            // Nothing is mirrored or refreshed unless the enabled flag or the interval actually
            // differs.
            if (GlobalClass.Sync_Automatically != Automatically || GlobalClass.Sync_Interval != Interval)
            {
                GlobalClass.Sync_Automatically = Automatically;
                GlobalClass.Sync_Interval = Interval;
                // Globals.ThisAddIn is guarded, so a null add-in only skips the ribbon refresh;
                // the values are still mirrored.
                if (Globals.ThisAddIn != null)
                {
                    Globals.ThisAddIn.RefreshCombobox();
                }
            }
        }

        /// <summary>
        /// The changes between the cards index and the card contacts of Root. UpdateType is "Add", "Update" or
        /// "Delete" and the contact's name; CardNumber is the card to apply (for Delete, the contact's own).
        /// </summary>
        private List<UpdateItem> Compare(Outlook.Folder Root)
        {
            List<UpdateItem> Items = new List<UpdateItem>();
            List<Base> Cards;

            using (CardsIndex Index = new CardsIndex())
            {
                Index.Open(Env.CardsIndexFolder);
                // Only latest versions that may become contacts and whose type has a message class
                // take part; every other card is invisible to the comparison.
                Cards = Index.AllCards().Where(c => c.Audit.IsLatest == true && c.Audit.CanBeContact == true && MessageClass(c.CardType) != null).ToList();
                Index.Close();
            }

            HashSet<string> Contacted = new HashSet<string>();
            foreach (object Item in Root.Items)
            {
                Outlook.ContactItem Contact = Item as Outlook.ContactItem;
                // Items of other classes in the folder, and contacts without the card
                // message-class prefix, are neither updated nor deleted.
                if (Contact == null || !Contact.MessageClass.StartsWith(Constants.MessageClassRalsalio))
                {
                    continue;
                }

                // A contact without this property gets null. It matches no card unless a card's
                // ShortCode is null, so it is listed for deletion.
                string ShortCode = UserProperty(Contact, "ShortCode");
                string CardNum = UserProperty(Contact, "Card Num");
                // Matching is by ShortCode, not card id, so a card keeps its contact across
                // versions. If two cards shared a ShortCode, the first one would win.
                Base Card = Cards.FirstOrDefault(c => c.ShortCode == ShortCode);
                if (Card == null)
                {
                    // The Delete row carries the contact's own "Card Num", which may be null if
                    // the property is missing.
                    Items.Add(new UpdateItem("Delete " + Contact.FullName, CardNum, Contact));
                    continue;
                }

                // This is recorded even when no update is needed, so the card is not offered again
                // as an Add.
                Contacted.Add(ShortCode);
                // A new version is detected only by a different id. For example, a contact storing
                // card id A1 whose ShortCode now belongs to the latest card A2 gets an Update row
                // carrying A2.
                if (Card.CardId != CardNum)
                {
                    Items.Add(new UpdateItem("Update " + Contact.FullName, Card.CardId, Contact));
                }
            }

            // Cards with no matching contact are added after all deletes and updates, in index
            // order, with no contact attached.
            foreach (Base Card in Cards.Where(c => !Contacted.Contains(c.ShortCode)))
            {
                Items.Add(new UpdateItem("Add " + Card.NameDisplay, Card.CardId, null));
            }

            return Items;
        }

        private static string UserProperty(Outlook.ContactItem Contact, string Name)
        {
            Outlook.UserProperty Property = Contact.UserProperties.Find(Name);
            // Both a missing property and a null value give null, which never equals a non-null
            // card value, so the caller rewrites the property.
            return Property == null || Property.Value == null ? null : Property.Value.ToString();
        }

        private static void SetUserProperty(Outlook.ContactItem Contact, string Name, string Value)
        {
            Outlook.UserProperty Property = Contact.UserProperties.Find(Name);
            if (Property == null)
            {
                // A missing property is created as text, so every card property is stored and
                // compared as a string.
                Property = Contact.UserProperties.Add(Name, Outlook.OlUserPropertyType.olText);
            }
            Property.Value = Value;
        }

        /// <summary>
        /// Fills GlobalClass.CardListForImage with the card contacts (by EntryID) for the signature editor's image list.
        /// </summary>
        public void GetOutlookInfo(string Mode)
        {
            if (GlobalClass.CardListForImage == null)
            {
                // The dictionary is created lazily and then cleared, so each call rebuilds it from
                // the folder instead of adding to an earlier list.
                GlobalClass.CardListForImage = new Dictionary<string, Outlook.ContactItem>();
            }
            GlobalClass.CardListForImage.Clear();

            Outlook.Folder Root = new Functions().GetRalsalioRootFolder();
            foreach (object Item in Root.Items)
            {
                Outlook.ContactItem Contact = Item as Outlook.ContactItem;
                if (Contact != null && Contact.MessageClass.StartsWith(Constants.MessageClassRalsalio))
                {
                    // Keyed by EntryID, so the indexer replaces any entry with the same key
                    // instead of throwing. Mode appears only in the debug log.
                    GlobalClass.CardListForImage[Contact.EntryID] = Contact;
                }
            }
            Log.Debug(string.Format("{0}: {1} card contacts", Mode, GlobalClass.CardListForImage.Count));
        }

        #region Card to contact
        /// <summary>
        /// The typed entry points funnel into the single Base implementation below.
        /// </summary>
        public void AddListCardItemToOutlook(Listing Card, Outlook.Folder Folder) { AddCardItemToOutlook(Card, Folder); }
        public void AddBusinessCardItemToOutlook(Business Card, Outlook.Folder Folder) { AddCardItemToOutlook(Card, Folder); }
        public void AddPersonalCardItemToOutlook(Personal Card, Outlook.Folder Folder) { AddCardItemToOutlook(Card, Folder); }

        private void AddCardItemToOutlook(Base Card, Outlook.Folder Folder)
        {
            // The contact is created with the message class of the card's type, and stays unsaved
            // until CheckDifferenceThenChangeIt finds a difference.
            Outlook.ContactItem Contact = Folder.Items.Add(MessageClass(Card.CardType)) as Outlook.ContactItem;
            CheckDifferenceThenChangeIt(Contact, Card, "Add");
        }

        /// <summary>
        /// The (Base) cast is required: without it, overload resolution would pick this same
        /// Listing overload again and recurse forever.
        /// </summary>
        public void CheckDifferenceThenChangeIt(Outlook.ContactItem Contact, Listing Card, string Mode) { CheckDifferenceThenChangeIt(Contact, (Base)Card, Mode); }
        public void CheckDifferenceThenChangeIt(Outlook.ContactItem Contact, Business Card, string Mode) { CheckDifferenceThenChangeIt(Contact, (Base)Card, Mode); }
        public void CheckDifferenceThenChangeIt(Outlook.ContactItem Contact, Personal Card, string Mode) { CheckDifferenceThenChangeIt(Contact, (Base)Card, Mode); }

        /// <summary>
        /// Writes the card's fields and card properties into the contact, saving it only when something differs.
        /// Mode ("Add", "Auto") is only logged.
        /// </summary>
        private void CheckDifferenceThenChangeIt(Outlook.ContactItem Contact, Base Card, string Mode)
        {
            // Collects a comma-prefixed list of written fields. It doubles as the dirty flag that
            // decides the Save and as the log text.
            string Changed = "";

            // Set writes only when Differs returned non-null, so unchanged fields are never
            // assigned and never marked dirty.
            Action<string, string, Action<string>> Set = (Field, Value, Assign) =>
            {
                if (Value != null)
                {
                    Assign(Value);
                    Changed += "," + Field;
                }
            };
            // Null and empty are treated as equal. A real difference returns the card value with
            // null turned into "", so a card field that is now empty clears the contact. For
            // example, FileAs "Acme" with NameDisplay null gives "", which blanks FileAs.
            Func<string, string, string> Differs = (Current, Value) => (Value ?? "") == (Current ?? "") ? null : (Value ?? "");

            Set("FileAs", Differs(Contact.FileAs, Card.NameDisplay), v => Contact.FileAs = v);
            // Sensitivity is forced to private on every pass, so a contact changed to another
            // sensitivity in Outlook is reset and saved.
            if (Contact.Sensitivity != Outlook.OlSensitivity.olPrivate)
            {
                Contact.Sensitivity = Outlook.OlSensitivity.olPrivate;
                Changed += ",Sensitivity";
            }

            if (Card is Listing)
            {
                Listing Listing = (Listing)Card;
                // A listing has no person name, so FullName and CompanyName both take the company
                // name.
                Set("FullName", Differs(Contact.FullName, Listing.CompanyName), v => Contact.FullName = v);
                Set("CompanyName", Differs(Contact.CompanyName, Listing.CompanyName), v => Contact.CompanyName = v);
                Set("NickName", Differs(Contact.NickName, Listing.Alias), v => Contact.NickName = v);
                Set("Email1Address", Differs(Contact.Email1Address, Listing.Email1), v => Contact.Email1Address = v);
                Set("Email2Address", Differs(Contact.Email2Address, Listing.Email2), v => Contact.Email2Address = v);
                Set("Email3Address", Differs(Contact.Email3Address, Listing.Email3), v => Contact.Email3Address = v);
                // A listing without a fax object passes null, which clears any fax number stored
                // on the contact.
                Set("BusinessFaxNumber", Differs(Contact.BusinessFaxNumber, Listing.Fax == null ? null : Listing.Fax.Number), v => Contact.BusinessFaxNumber = v);
            }
            else if (Card is Business)
            {
                Business Business = (Business)Card;
                Set("FirstName", Differs(Contact.FirstName, Business.ContactFirstName), v => Contact.FirstName = v);
                Set("MiddleName", Differs(Contact.MiddleName, Business.ContactMiddleName), v => Contact.MiddleName = v);
                Set("LastName", Differs(Contact.LastName, Business.ContactLastName), v => Contact.LastName = v);
                Set("Suffix", Differs(Contact.Suffix, Business.ContactSuffix), v => Contact.Suffix = v);
                Set("JobTitle", Differs(Contact.JobTitle, Business.ContactTitle), v => Contact.JobTitle = v);
                Set("CompanyName", Differs(Contact.CompanyName, Business.CompanyName), v => Contact.CompanyName = v);
                Set("NickName", Differs(Contact.NickName, Business.Alias), v => Contact.NickName = v);
                Set("Email1Address", Differs(Contact.Email1Address, Business.Email1), v => Contact.Email1Address = v);
                Set("Email2Address", Differs(Contact.Email2Address, Business.Email2), v => Contact.Email2Address = v);
                Set("Email3Address", Differs(Contact.Email3Address, Business.Email3), v => Contact.Email3Address = v);
                Set("MobileTelephoneNumber", Differs(Contact.MobileTelephoneNumber, Business.Mobile1 == null ? null : Business.Mobile1.Number), v => Contact.MobileTelephoneNumber = v);
                Set("BusinessFaxNumber", Differs(Contact.BusinessFaxNumber, Business.BusinessFax == null ? null : Business.BusinessFax.Number), v => Contact.BusinessFaxNumber = v);
            }
            else if (Card is Personal)
            {
                Personal Personal = (Personal)Card;
                Set("FirstName", Differs(Contact.FirstName, Personal.ContactFirstName), v => Contact.FirstName = v);
                Set("MiddleName", Differs(Contact.MiddleName, Personal.ContactMiddleName), v => Contact.MiddleName = v);
                Set("LastName", Differs(Contact.LastName, Personal.ContactLastName), v => Contact.LastName = v);
                Set("Suffix", Differs(Contact.Suffix, Personal.ContactSuffix), v => Contact.Suffix = v);
                Set("CompanyName", Differs(Contact.CompanyName, Personal.CompanyName), v => Contact.CompanyName = v);
                Set("NickName", Differs(Contact.NickName, Personal.Alias), v => Contact.NickName = v);
                Set("MobileTelephoneNumber", Differs(Contact.MobileTelephoneNumber, Personal.Mobile1 == null ? null : Personal.Mobile1.Number), v => Contact.MobileTelephoneNumber = v);
            }

            // Listing and business cards carry a business address and phones, a personal card a home address and phone.
            bool Home = Card is Personal;
            // A null address object leaves every address field of the contact untouched, unlike a
            // null fax or mobile, which clears its field.
            if (Card.Address != null)
            {
                // Address2 is appended after a space only when it is non-empty. For example, "1
                // Main St" and "Suite 4" give "1 Main St Suite 4", and an empty Address2 gives
                // just "1 Main St".
                Set("Street", Differs(Home ? Contact.HomeAddressStreet : Contact.BusinessAddressStreet, string.IsNullOrEmpty(Card.Address.Address2) ? Card.Address.Address1 : Card.Address.Address1 + " " + Card.Address.Address2), v => { if (Home) Contact.HomeAddressStreet = v; else Contact.BusinessAddressStreet = v; });
                Set("City", Differs(Home ? Contact.HomeAddressCity : Contact.BusinessAddressCity, Card.Address.City), v => { if (Home) Contact.HomeAddressCity = v; else Contact.BusinessAddressCity = v; });
                Set("State", Differs(Home ? Contact.HomeAddressState : Contact.BusinessAddressState, Card.Address.State), v => { if (Home) Contact.HomeAddressState = v; else Contact.BusinessAddressState = v; });
                Set("PostalCode", Differs(Home ? Contact.HomeAddressPostalCode : Contact.BusinessAddressPostalCode, Card.Address.Zip), v => { if (Home) Contact.HomeAddressPostalCode = v; else Contact.BusinessAddressPostalCode = v; });
                Set("Country", Differs(Home ? Contact.HomeAddressCountry : Contact.BusinessAddressCountry, Card.Address.Country), v => { if (Home) Contact.HomeAddressCountry = v; else Contact.BusinessAddressCountry = v; });
            }
            // As with the address, a missing phone object leaves the contact's number as it is.
            if (Card.Phone1 != null)
            {
                Set("Phone1", Differs(Home ? Contact.HomeTelephoneNumber : Contact.BusinessTelephoneNumber, Card.Phone1.Number), v => { if (Home) Contact.HomeTelephoneNumber = v; else Contact.BusinessTelephoneNumber = v; });
            }
            if (Card.Phone2 != null)
            {
                Set("Phone2", Differs(Home ? Contact.Home2TelephoneNumber : Contact.Business2TelephoneNumber, Card.Phone2.Number), v => { if (Home) Contact.Home2TelephoneNumber = v; else Contact.Business2TelephoneNumber = v; });
            }

            // The card properties other code reads: "Card Num" (the card id), "ShortCode", "Card Type" ("1" listing,
            // "2" business, "3" personal), "Card Version" and "Image Uri" (the cover image file).
            string ImageUri = Card.CoverImage1 == null ? "" : Card.CoverImage1.ImageFile(Env.ImagesFolder);
            string[,] Properties = {
                { "Card Num", Card.CardId },
                { "ShortCode", Card.ShortCode },
                { "Card Type", ((int)Card.CardType).ToString() },
                { "Card Version", Card.CardVersion.ToString() },
                { "Image Uri", ImageUri }
            };
            // Each property is compared as a string and written only when it differs. An absent
            // cover image becomes "", so a missing property is still created with an empty value.
            for (int i = 0; i < Properties.GetLength(0); i++)
            {
                if (UserProperty(Contact, Properties[i, 0]) != Properties[i, 1])
                {
                    SetUserProperty(Contact, Properties[i, 0], Properties[i, 1]);
                    Changed += "," + Properties[i, 0];
                }
            }

            // Nothing is saved when every field and property already matched. The log then shows
            // the fields written, for example "Auto: contact 'X' changed,Sensitivity,Card
            // Version".
            if (!string.IsNullOrEmpty(Changed))
            {
                Contact.Save();
                Log.Debug(string.Format("{0}: contact '{1}' changed{2}", Mode, Card.ShortCode, Changed));
            }
        }
        #endregion

        /// <summary>
        /// The WPF colour ("#AARRGGBB") of an Outlook category colour; no colour is transparent.
        /// </summary>
        public string ConvertColorCode(Outlook.OlCategoryColor Color)
        {
            // By the colour's number: none, red, orange, peach, yellow, green, teal, olive, blue, purple, maroon,
            // steel, dark steel, gray, dark gray, black, then the dark shades of red to maroon.
            string[] Colors = {
                "#00FFFFFF", "#FFE7A1A2", "#FFF9BA89", "#FFF7DD8F", "#FFFCFA90", "#FF78D168", "#FF9FDCC9", "#FFC6D2B0",
                "#FF9DB7E8", "#FFB5A1E2", "#FFDAAEC2", "#FFDAD9DC", "#FF6B7994", "#FFBFBFBF", "#FF6F6F6F", "#FF4F4F4F",
                "#FFC11A25", "#FFE2620D", "#FFC79930", "#FFB9B300", "#FF368F2B", "#FF329B7A", "#FF778B45", "#FF2858A5",
                "#FF5C3FA3", "#FF93446B"
            };
            // Any number outside the 26 entries, including a negative one, falls back to the
            // first, transparent entry.
            int Index = (int)Color;
            return Index >= 0 && Index < Colors.Length ? Colors[Index] : Colors[0];
        }
    }
}

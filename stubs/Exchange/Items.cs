// Stand-in for the folder and item types of the EWS Managed API (Microsoft.Exchange.WebServices.Data):
// Folder, Item, Contact (names, addresses, phone numbers, e-mail addresses), extended properties and
// the small value types. An item object is a copy of the mailbox's item; Save and Update write it
// back and log the change for SyncFolderItems.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Stubs.Exchange;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Folder
    {
        internal Folder(ExchangeService service, StoredFolder stored)
        {
            Service = service;
            Id = new FolderId(stored.UniqueId);
            ParentFolderId = stored.ParentId == null ? null : new FolderId(stored.ParentId);
            DisplayName = stored.DisplayName;
            FolderClass = stored.FolderClass;
        }

        public ExchangeService Service { get; private set; }
        public FolderId Id { get; private set; }
        public FolderId ParentFolderId { get; private set; }
        public string DisplayName { get; private set; }
        public string FolderClass { get; private set; }

        public FindItemsResults<Item> FindItems(ItemView view) { return Service.FindItems(Id, view); }

        internal object GetValue(PropertyDefinitionBase property)
        {
            if (property == FolderSchema.FolderClass) return FolderClass;
            if (property == FolderSchema.DisplayName) return DisplayName;
            return null;
        }
    }

    public class ExtendedProperty
    {
        internal ExtendedProperty(ExtendedPropertyDefinition definition, object value)
        {
            PropertyDefinition = definition;
            Value = value;
        }

        public ExtendedPropertyDefinition PropertyDefinition { get; private set; }
        public object Value { get; set; }
    }

    public class ExtendedPropertyCollection : IEnumerable<ExtendedProperty>
    {
        internal readonly List<ExtendedProperty> List = new List<ExtendedProperty>();

        public int Count { get { return List.Count; } }
        public ExtendedProperty this[int index] { get { return List[index]; } }
        public IEnumerator<ExtendedProperty> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal void Set(ExtendedPropertyDefinition definition, object value)
        {
            var existing = List.FirstOrDefault(p => p.PropertyDefinition.Equals(definition));
            if (existing != null) existing.Value = value;
            else List.Add(new ExtendedProperty(definition, value));
        }
    }

    public class Item
    {
        internal Dictionary<string, object> Values = new Dictionary<string, object>();

        /// <summary>A new item, stored by Save.</summary>
        public Item(ExchangeService service)
        {
            Service = service;
            ExtendedProperties = new ExtendedPropertyCollection();
            ItemClass = "IPM.Note";
        }

        public ExchangeService Service { get; private set; }
        public ItemId Id { get; private set; }
        public FolderId ParentFolderId { get; private set; }
        public ExtendedPropertyCollection ExtendedProperties { get; private set; }
        public string ItemClass { get { return Get<string>("ItemClass"); } set { Values["ItemClass"] = value; } }
        public string Subject { get { return Get<string>("Subject"); } set { Values["Subject"] = value; } }
        public Sensitivity Sensitivity { get { return Get<Sensitivity>("Sensitivity"); } set { Values["Sensitivity"] = value; } }

        /// <summary>
        /// Reading a value that was neither loaded nor set gives null or the type's default here,
        /// so an unset Sensitivity reads as Normal. EWS instead throws
        /// ServiceObjectPropertyException for a property that was not loaded. A stored value of
        /// another type also reads as the default.
        /// </summary>
        internal T Get<T>(string name)
        {
            object value;
            return Values.TryGetValue(name, out value) && value is T ? (T)value : default(T);
        }

        /// <summary>The stored item as the property set loads it: first-class values and the extended properties it names.</summary>
        internal static Item Load(ExchangeService service, StoredItem stored, PropertySet propertySet)
        {
            var mailbox = service.Mailbox;
            lock (mailbox.SyncRoot)
            {
                Item item = stored.ItemClass != null && stored.ItemClass.StartsWith("IPM.Contact", StringComparison.OrdinalIgnoreCase) ? new Contact(service) : new Item(service);
                item.Id = new ItemId(stored.UniqueId);
                item.ParentFolderId = new FolderId(stored.FolderId);
                if (propertySet == null || propertySet.BasePropertySet == BasePropertySet.FirstClassProperties)
                {
                    item.Values = stored.Values.ToDictionary(v => v.Key, v => Copy(v.Value));
                }
                else
                {
                    item.Values["ItemClass"] = stored.ItemClass;
                }
                foreach (var definition in (propertySet ?? new PropertySet()).OfType<ExtendedPropertyDefinition>())
                {
                    object value;
                    if (stored.Extended.TryGetValue(definition, out value)) item.ExtendedProperties.Set(definition, value);
                }
                item.Loaded();
                return item;
            }
        }

        internal virtual void Loaded() { }

        static object Copy(object value)
        {
            var cloneable = value as ICloneable;
            return cloneable == null || value is string ? value : cloneable.Clone();
        }

        public static Item Bind(ExchangeService service, ItemId id) { return Bind(service, id, PropertySet.FirstClassProperties); }

        /// <summary>The mailbox's item with that id (ServiceResponseException when there is none).</summary>
        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            var mailbox = service.Mailbox;
            StoredItem stored;
            lock (mailbox.SyncRoot)
            {
                if (!mailbox.Items.TryGetValue(id.UniqueId, out stored)) throw new ServiceResponseException("The specified object was not found in the store.");
            }
            return Load(service, stored, propertySet);
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            ExtendedProperties.Set(extendedPropertyDefinition, value);
        }

        public void Save(WellKnownFolderName parentFolderName) { Save(new FolderId(parentFolderName)); }

        /// <summary>Stores the new item in the folder.</summary>
        public void Save(FolderId parentFolderId)
        {
            if (Id != null) throw new ServiceLocalException("This operation can't be performed because this service object already has an ID. To update this service object, use the Update() method instead.");
            var mailbox = Service.Mailbox;
            var folderId = parentFolderId.Resolve(mailbox);
            var stored = new StoredItem { UniqueId = ExchangeMailbox.NewId(), FolderId = folderId, ItemClass = ItemClass };
            Write(stored);
            lock (mailbox.SyncRoot) mailbox.Items[stored.UniqueId] = stored;
            Id = new ItemId(stored.UniqueId);
            ParentFolderId = new FolderId(folderId);
            mailbox.Log(stored.UniqueId, folderId, ChangeType.Create);
        }

        /// <summary>Writes the item's values back to the mailbox.</summary>
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            // The conflict mode is ignored in this stub, and Update always overwrites the stored
            // item with this object's values and extended properties. In EWS, NeverOverwrite makes
            // the update fail when the item has changed on the server since it was bound.
            if (Id == null) throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            var mailbox = Service.Mailbox;
            StoredItem stored;
            lock (mailbox.SyncRoot)
            {
                if (!mailbox.Items.TryGetValue(Id.UniqueId, out stored)) throw new ServiceResponseException("The specified object was not found in the store.");
            }
            Write(stored);
            mailbox.Log(stored.UniqueId, stored.FolderId, ChangeType.Update);
        }

        void Write(StoredItem stored)
        {
            var mailbox = Service.Mailbox;
            lock (mailbox.SyncRoot)
            {
                foreach (var value in Values) stored.Values[value.Key] = Copy(value.Value);
                stored.ItemClass = ItemClass ?? stored.ItemClass;
                foreach (var property in ExtendedProperties) stored.Extended[property.PropertyDefinition] = property.Value;
            }
        }
    }

    public class CompleteName
    {
        internal CompleteName(string givenName, string middleName, string surname, string suffix, string nickName)
        {
            GivenName = givenName;
            MiddleName = middleName;
            Surname = surname;
            Suffix = suffix;
            NickName = nickName;
            // FullName is composed locally from the given name, middle name, surname and
            // generation passed in, skipping empty parts. For example, "Ann", null, "Lee", "Jr"
            // gives "Ann Lee Jr". Because Contact.CompleteName builds a new object on each read,
            // unsaved edits show here, whereas EWS returns the name the server composed for the
            // loaded contact.
            FullName = string.Join(" ", new[] { givenName, middleName, surname, suffix }.Where(n => !string.IsNullOrEmpty(n)));
        }

        public string FullName { get; private set; }
        public string GivenName { get; private set; }
        public string MiddleName { get; private set; }
        public string Surname { get; private set; }
        public string Suffix { get; private set; }
        public string NickName { get; private set; }
    }

    public class PhysicalAddressEntry : ICloneable
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string CountryOrRegion { get; set; }
        public object Clone() { return MemberwiseClone(); }
    }

    public class EmailAddress : ICloneable
    {
        public EmailAddress() { }
        public EmailAddress(string smtpAddress) { Address = smtpAddress; }
        public string Name { get; set; }
        public string Address { get; set; }
        public object Clone() { return MemberwiseClone(); }
    }

    /// <summary>A contact's addresses; reading a missing key throws KeyNotFoundException.</summary>
    public class PhysicalAddressDictionary : ICloneable
    {
        internal Dictionary<PhysicalAddressKey, PhysicalAddressEntry> Entries = new Dictionary<PhysicalAddressKey, PhysicalAddressEntry>();

        public PhysicalAddressEntry this[PhysicalAddressKey key]
        {
            get { return Entries[key]; }
            set { Entries[key] = value; }
        }

        public bool TryGetValue(PhysicalAddressKey key, out PhysicalAddressEntry entry) { return Entries.TryGetValue(key, out entry); }

        public object Clone()
        {
            return new PhysicalAddressDictionary { Entries = Entries.ToDictionary(e => e.Key, e => (PhysicalAddressEntry)e.Value.Clone()) };
        }
    }

    /// <summary>A contact's phone numbers; reading a missing key throws KeyNotFoundException.</summary>
    public class PhoneNumberDictionary : ICloneable
    {
        internal Dictionary<PhoneNumberKey, string> Entries = new Dictionary<PhoneNumberKey, string>();

        public string this[PhoneNumberKey key]
        {
            get { return Entries[key]; }
            set { Entries[key] = value; }
        }

        public bool TryGetValue(PhoneNumberKey key, out string number) { return Entries.TryGetValue(key, out number); }

        public object Clone() { return new PhoneNumberDictionary { Entries = new Dictionary<PhoneNumberKey, string>(Entries) }; }
    }

    /// <summary>A contact's e-mail addresses; reading a missing key throws KeyNotFoundException.</summary>
    public class EmailAddressDictionary : ICloneable
    {
        internal Dictionary<EmailAddressKey, EmailAddress> Entries = new Dictionary<EmailAddressKey, EmailAddress>();

        public EmailAddress this[EmailAddressKey key]
        {
            get { return Entries[key]; }
            set { Entries[key] = value; }
        }

        /// <summary>
        /// Unlike the EWS EmailAddressDictionary and the two dictionaries above, this one has no
        /// TryGetValue. Outside this assembly, a missing key can be detected only by catching
        /// KeyNotFoundException.
        /// </summary>
        public object Clone()
        {
            return new EmailAddressDictionary { Entries = Entries.ToDictionary(e => e.Key, e => (EmailAddress)e.Value.Clone()) };
        }
    }

    public class Contact : Item
    {
        /// <summary>A new contact, stored by Save.</summary>
        public Contact(ExchangeService service) : base(service)
        {
            ItemClass = "IPM.Contact";
            Loaded();
        }

        public static new Contact Bind(ExchangeService service, ItemId id) { return Bind(service, id, PropertySet.FirstClassProperties); }

        /// <summary>The mailbox's contact with that id (ServiceLocalException when the item is not a contact).</summary>
        public static new Contact Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            var item = Item.Bind(service, id, propertySet);
            var contact = item as Contact;
            if (contact == null)
            {
                throw new ServiceLocalException(string.Format("The item type returned by the service ({0}) isn't compatible with the requested item type (Contact).", item.ItemClass));
            }
            return contact;
        }

        internal override void Loaded()
        {
            if (!(Values.ContainsKey("PhysicalAddresses"))) Values["PhysicalAddresses"] = new PhysicalAddressDictionary();
            if (!(Values.ContainsKey("PhoneNumbers"))) Values["PhoneNumbers"] = new PhoneNumberDictionary();
            if (!(Values.ContainsKey("EmailAddresses"))) Values["EmailAddresses"] = new EmailAddressDictionary();
        }

        public string GivenName { get { return Get<string>("GivenName"); } set { Values["GivenName"] = value; } }
        public string MiddleName { get { return Get<string>("MiddleName"); } set { Values["MiddleName"] = value; } }
        public string Surname { get { return Get<string>("Surname"); } set { Values["Surname"] = value; } }
        public string Generation { get { return Get<string>("Generation"); } set { Values["Generation"] = value; } }
        public string NickName { get { return Get<string>("NickName"); } set { Values["NickName"] = value; } }
        public string DisplayName { get { return Get<string>("DisplayName"); } set { Values["DisplayName"] = value; } }
        public string FileAs { get { return Get<string>("FileAs"); } set { Values["FileAs"] = value; } }
        public string CompanyName { get { return Get<string>("CompanyName"); } set { Values["CompanyName"] = value; } }
        public string JobTitle { get { return Get<string>("JobTitle"); } set { Values["JobTitle"] = value; } }
        public string Department { get { return Get<string>("Department"); } set { Values["Department"] = value; } }

        /// <summary>The name as the server composes it from the name parts.</summary>
        public CompleteName CompleteName { get { return new CompleteName(GivenName, MiddleName, Surname, Generation, NickName); } }

        public PhysicalAddressDictionary PhysicalAddresses { get { return Get<PhysicalAddressDictionary>("PhysicalAddresses"); } }
        public PhoneNumberDictionary PhoneNumbers { get { return Get<PhoneNumberDictionary>("PhoneNumbers"); } }
        public EmailAddressDictionary EmailAddresses { get { return Get<EmailAddressDictionary>("EmailAddresses"); } }
    }
}

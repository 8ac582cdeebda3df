// Stand-in for the parts of an Outlook item in the interop assembly
// (Microsoft.Office.Interop.Outlook): UserProperties/UserProperty (an item's own fields),
// PropertyAccessor (schema-named properties), Attachments/Attachment (file contents kept in memory;
// SaveAsFile writes them out) and Recipients/Recipient.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Stubs.Office;

namespace Microsoft.Office.Interop.Outlook
{
    public class UserProperty
    {
        readonly UserProperties owner;
        object value;

        internal UserProperty(UserProperties owner, string name, OlUserPropertyType type, object value)
        {
            this.owner = owner;
            Name = name;
            Type = type;
            this.value = value;
        }

        internal UserProperty(UserProperties owner, string name, OlUserPropertyType type) : this(owner, name, type, DefaultValue(type)) { }

        static object DefaultValue(OlUserPropertyType type)
        {
            switch (type)
            {
                case OlUserPropertyType.olNumber:
                case OlUserPropertyType.olCurrency:
                case OlUserPropertyType.olPercent: return 0d;
                case OlUserPropertyType.olInteger:
                case OlUserPropertyType.olDuration: return 0;
                case OlUserPropertyType.olYesNo: return false;
                case OlUserPropertyType.olDateTime: return OutlookHost.NoDate;
                default: return "";
            }
        }

        public string Name { get; private set; }
        public OlUserPropertyType Type { get; private set; }
        public object Parent { get { return owner.Parent; } }

        /// <summary>The value, held in the property's type (text properties keep text).</summary>
        public object Value
        {
            get { lock (owner.Owner.Host.SyncRoot) return value; }
            set
            {
                object v = value;
                if (v != null && (Type == OlUserPropertyType.olText || Type == OlUserPropertyType.olKeywords)) v = v.ToString();
                lock (owner.Owner.Host.SyncRoot) this.value = v;
                owner.Owner.UserPropertyChanged(Name);
            }
        }

        public void Delete() { owner.Remove(this); }
    }

    public class UserProperties : IEnumerable
    {
        internal readonly ItemBase Owner;
        internal readonly List<UserProperty> List = new List<UserProperty>();

        internal UserProperties(ItemBase item) { Owner = item; }

        List<UserProperty> Snapshot() { lock (Owner.Host.SyncRoot) return List.ToList(); }
        public object Parent { get { return Owner; } }
        public int Count { get { return Snapshot().Count; } }
        public UserProperty this[object Index] { get { return OutlookHost.Pick(Snapshot(), Index, p => p.Name); } }
        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }

        /// <summary>
        /// Adds the property to the item (an existing one of that name is returned); with
        /// AddToFolderFields true it is also defined on the item's folder.
        /// </summary>
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            UserProperty property;
            lock (Owner.Host.SyncRoot)
            {
                property = List.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                {
                    property = new UserProperty(this, Name, Type);
                    List.Add(property);
                }
            }
            // AddToFolderFields left out counts as false here, so the property stays on the item
            // only. In Outlook the argument defaults to true and also adds the field to the
            // folder.
            if (AddToFolderFields is bool && (bool)AddToFolderFields && Owner.Folder != null)
            {
                Owner.Folder.UserDefinedProperties.Add(Name, Type, DisplayFormat);
            }
            Owner.Changed();
            return property;
        }

        /// <summary>The property of that name (case-insensitive), or null when the item has none.</summary>
        public UserProperty Find(string Name, object Custom = null)
        {
            // The Custom argument is ignored, and only the item's user properties are searched. In
            // Outlook, Custom false also searches the item's built-in properties.
            lock (Owner.Host.SyncRoot) return List.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        public void Remove(int Index)
        {
            var property = this[Index];
            if (property != null) Remove(property);
        }

        internal void Remove(UserProperty property)
        {
            lock (Owner.Host.SyncRoot) List.Remove(property);
            Owner.Changed();
        }
    }

    /// <summary>Reads and writes properties by schema name (DASL names such as "urn:schemas:httpmail:messageflag").</summary>
    public class PropertyAccessor
    {
        readonly IPropertyStore store;
        internal PropertyAccessor(IPropertyStore store) { this.store = store; }

        public object Parent { get { return store; } }

        /// <summary>The value; COMException when the object has no such property.</summary>
        public object GetProperty(string SchemaName)
        {
            object value;
            if (!store.TryGetSchemaProperty(SchemaName, out value))
            {
                throw new COMException(string.Format("The property \"{0}\" is unknown or cannot be found.", SchemaName), unchecked((int)0x8004010F));
            }
            return value;
        }

        public void SetProperty(string SchemaName, object Value) { store.SetSchemaProperty(SchemaName, Value); }

        public void DeleteProperty(string SchemaName) { store.SetSchemaProperty(SchemaName, null); }
    }

    public class Attachment : IPropertyStore
    {
        readonly Attachments owner;
        readonly Dictionary<string, object> schemaProperties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal readonly byte[] Data;

        internal Attachment(Attachments owner, string fileName, byte[] data, OlAttachmentType type, int position, string displayName)
        {
            this.owner = owner;
            FileName = fileName;
            Data = data;
            Type = type;
            Position = position;
            DisplayName = displayName ?? fileName;
        }

        public object Parent { get { return owner.Owner; } }
        public OlObjectClass Class { get { return OlObjectClass.olAttachment; } }
        public string FileName { get; private set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// PathName is always empty in this stub, even for attachments added with olByReference.
        /// Outlook gives the path of a linked attachment.
        /// </summary>
        public string PathName { get { return ""; } }
        public OlAttachmentType Type { get; private set; }
        public int Position { get; private set; }
        public int Size { get { return Data.Length; } }
        /// <summary>1-based place among the item's attachments.</summary>
        public int Index { get { return owner.IndexOf(this); } }
        public PropertyAccessor PropertyAccessor { get { return new PropertyAccessor(this); } }

        /// <summary>Writes the attachment's content to the file.</summary>
        public void SaveAsFile(string Path) { File.WriteAllBytes(Path, Data); }

        public void Delete() { owner.Remove(this); }

        bool IPropertyStore.TryGetSchemaProperty(string name, out object value)
        {
            lock (owner.Owner.Host.SyncRoot) return schemaProperties.TryGetValue(name, out value);
        }

        void IPropertyStore.SetSchemaProperty(string name, object value)
        {
            lock (owner.Owner.Host.SyncRoot)
            {
                if (value == null) schemaProperties.Remove(name); else schemaProperties[name] = value;
            }
            owner.Owner.Changed();
        }
    }

    public class Attachments : IEnumerable
    {
        internal readonly ItemBase Owner;
        internal readonly List<Attachment> List = new List<Attachment>();

        internal Attachments(ItemBase item) { Owner = item; }

        List<Attachment> Snapshot() { lock (Owner.Host.SyncRoot) return List.ToList(); }
        public object Parent { get { return Owner; } }
        public int Count { get { return Snapshot().Count; } }
        public Attachment this[object Index] { get { return OutlookHost.Pick(Snapshot(), Index, a => a.FileName); } }
        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }

        /// <summary>Attaches a copy of the file at the path Source (read now; the file may go away afterwards).</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            var path = Source as string;
            // Only a file path is accepted as Source. Outlook also accepts an Outlook item, which
            // it attaches as an embedded item.
            if (path == null)
            {
                throw new COMException("Only files can be attached in this stand-in.", unchecked((int)0x80070057));
            }
            if (!File.Exists(path))
            {
                throw new COMException(string.Format("Cannot find this file. Verify the path and file name are correct: {0}", path), unchecked((int)0x80070002));
            }
            return AddData(OutlookHost.FileNameOf(path), File.ReadAllBytes(path),
                Type is OlAttachmentType ? (OlAttachmentType)Type : OlAttachmentType.olByValue,
                Position is int ? (int)Position : 0,
                DisplayName as string);
        }

        internal Attachment AddData(string fileName, byte[] data, OlAttachmentType type, int position, string displayName)
        {
            var attachment = new Attachment(this, fileName, data, type, position, displayName);
            lock (Owner.Host.SyncRoot) List.Add(attachment);
            Owner.Changed();
            return attachment;
        }

        public void Remove(int Index)
        {
            var attachment = this[Index];
            if (attachment != null) Remove(attachment);
        }

        internal void Remove(Attachment attachment)
        {
            lock (Owner.Host.SyncRoot) List.Remove(attachment);
            Owner.Changed();
        }

        internal int IndexOf(Attachment attachment) { lock (Owner.Host.SyncRoot) return List.IndexOf(attachment) + 1; }
    }

    public class Recipient
    {
        internal Recipient(Recipients owner, string name, int type)
        {
            Parent = owner.Owner;
            Name = name;
            // The address is the given name unchanged. Outlook fills it from the address-book
            // entry the name resolves to.
            Address = name;
            Type = type;
        }

        public object Parent { get; private set; }
        public string Name { get; private set; }
        public string Address { get; private set; }
        /// <summary>An OlMailRecipientType value (1 = To).</summary>
        public int Type { get; set; }
        /// <summary>
        /// Resolved only checks for an "@" in the address, and Resolve does no lookup. Outlook
        /// resolves a name against the address book, so a bare display name can resolve there but
        /// never does here.
        /// </summary>
        public bool Resolved { get { return Address.Contains("@"); } }
        public bool Resolve() { return Resolved; }
    }

    public class Recipients : IEnumerable
    {
        internal readonly ItemBase Owner;
        internal readonly List<Recipient> List = new List<Recipient>();

        internal Recipients(ItemBase item) { Owner = item; }

        List<Recipient> Snapshot() { lock (Owner.Host.SyncRoot) return List.ToList(); }
        public int Count { get { return Snapshot().Count; } }
        public Recipient this[object Index] { get { return OutlookHost.Pick(Snapshot(), Index, r => r.Name); } }
        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }

        /// <summary>Adds a To recipient.</summary>
        public Recipient Add(string Name)
        {
            var recipient = new Recipient(this, Name, (int)OlMailRecipientType.olTo);
            lock (Owner.Host.SyncRoot) List.Add(recipient);
            Owner.Changed();
            return recipient;
        }

        public void Remove(int Index)
        {
            var recipient = this[Index];
            if (recipient != null)
            {
                lock (Owner.Host.SyncRoot) List.Remove(recipient);
                Owner.Changed();
            }
        }

        public bool ResolveAll() { return Snapshot().All(r => r.Resolve()); }

        /// <summary>Names of the recipients of one type, "; "-separated.</summary>
        internal string Names(OlMailRecipientType type)
        {
            return string.Join("; ", Snapshot().Where(r => r.Type == (int)type).Select(r => r.Name));
        }

        /// <summary>Replaces the recipients of one type by the ";"-separated names.</summary>
        internal void SetNames(OlMailRecipientType type, string names)
        {
            lock (Owner.Host.SyncRoot)
            {
                List.RemoveAll(r => r.Type == (int)type);
                foreach (var name in (names ?? "").Split(';').Select(n => n.Trim()).Where(n => n.Length > 0))
                {
                    List.Add(new Recipient(this, name, (int)type));
                }
            }
            Owner.Changed();
        }
    }
}

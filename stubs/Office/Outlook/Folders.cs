// Stand-in for the Outlook interop folder types (Microsoft.Office.Interop.Outlook): MAPIFolder and
// Folder (one object is both), Folders, Items (1-based, with Restrict on DASL "@SQL=" and
// [Property] filters), UserDefinedProperties (the folder's own fields) and the category list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Stubs.Office;

namespace Microsoft.Office.Interop.Outlook
{
    public interface MAPIFolder
    {
        Application Application { get; }
        NameSpace Session { get; }
        /// <summary>The parent folder, or the NameSpace for a store's root folder.</summary>
        object Parent { get; }
        OlObjectClass Class { get; }
        string Name { get; set; }
        string Description { get; set; }
        /// <summary>"\\Store\Parent\Name".</summary>
        string FolderPath { get; }
        string EntryID { get; }
        string StoreID { get; }
        Store Store { get; }
        OlItemType DefaultItemType { get; }
        /// <summary>IPM.Note, IPM.Contact, ... after the folder's item type.</summary>
        string DefaultMessageClass { get; }
        Folders Folders { get; }
        Items Items { get; }
        UserDefinedProperties UserDefinedProperties { get; }
        /// <summary>The folder's views; the first one is shown.</summary>
        Views Views { get; }
        View CurrentView { get; }
        /// <summary>Removes the folder, its subfolders and their items.</summary>
        void Delete();
    }

    public interface Folder : MAPIFolder
    {
    }

    public class Folders : IEnumerable
    {
        readonly OutlookHost host;
        readonly HostFolder parent;

        /// <summary>The subfolders of parent, or the stores' root folders when parent is null.</summary>
        internal Folders(OutlookHost host, HostFolder parent)
        {
            this.host = host;
            this.parent = parent;
        }

        List<HostFolder> Snapshot()
        {
            lock (host.SyncRoot) return parent == null ? host.StoreList.Select(s => s.Root).ToList() : parent.Children.ToList();
        }

        public object Parent { get { return (object)parent ?? host.Session; } }
        public int Count { get { return Snapshot().Count; } }

        /// <summary>1-based index or folder name (case-insensitive); null when there is no such folder.</summary>
        public MAPIFolder this[object Index] { get { return OutlookHost.Pick(Snapshot(), Index, f => f.Name); } }

        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }

        /// <summary>A new subfolder; Type is an OlDefaultFolders kind (default: the parent's item type).</summary>
        public MAPIFolder Add(string Name, object Type = null)
        {
            if (parent == null) throw new System.Runtime.InteropServices.COMException("Cannot create a folder here.", unchecked((int)0x80004005));
            OlItemType itemType = parent.DefaultItemType;
            if (Type is OlDefaultFolders) itemType = OutlookHost.ItemTypeOf((OlDefaultFolders)Type);
            else if (Type is int) itemType = OutlookHost.ItemTypeOf((OlDefaultFolders)(int)Type);
            return host.AddFolder(parent, Name, itemType, null);
        }

        public void Remove(int Index)
        {
            var folder = OutlookHost.Pick(Snapshot(), Index, null);
            if (folder != null) folder.Delete();
        }
    }

    public class Items : IEnumerable
    {
        readonly OutlookHost host;
        readonly HostFolder folder;
        readonly ItemFilter filter;

        internal Items(OutlookHost host, HostFolder folder, ItemFilter filter)
        {
            this.host = host;
            this.folder = folder;
            this.filter = filter;
        }

        internal List<ItemBase> Snapshot()
        {
            List<ItemBase> list;
            lock (host.SyncRoot) list = folder.ItemList.ToList();
            if (filter != null) list = list.Where(filter.Matches).ToList();
            return list;
        }

        public object Parent { get { return folder; } }
        public int Count { get { return Snapshot().Count; } }

        /// <summary>1-based index, or the subject of an item.</summary>
        public object this[object Index] { get { return OutlookHost.Pick(Snapshot(), Index, i => i.Subject); } }

        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }

        /// <summary>A new, unsaved item of the folder's type, or of the OlItemType or message class given; Save puts it here.</summary>
        public object Add(object Type = null)
        {
            OlItemType itemType = folder.DefaultItemType;
            string messageClass = null;
            if (Type is OlItemType) itemType = (OlItemType)Type;
            else if (Type is string)
            {
                messageClass = (string)Type;
                // Any message class that does not start with IPM.Contact gives a mail item here,
                // unlike Outlook, which creates the kind of item the class is based on, so that
                // IPM.Appointment gives an appointment.
                itemType = messageClass.StartsWith("IPM.Contact", StringComparison.OrdinalIgnoreCase) ? OlItemType.olContactItem : OlItemType.olMailItem;
            }
            var item = host.CreateItem(itemType, folder);
            if (messageClass != null) ((_ItemCommon)item).MessageClass = messageClass;
            return item;
        }

        /// <summary>The items that match the filter ("@SQL=" DASL, or [Property] comparisons).</summary>
        public Items Restrict(string Filter)
        {
            return new Items(host, folder, ItemFilter.And(filter, ItemFilter.Parse(Filter)));
        }
    }

    /// <summary>A field defined on a folder.</summary>
    public class UserDefinedProperty
    {
        readonly UserDefinedProperties owner;
        internal UserDefinedProperty(UserDefinedProperties owner, string name, OlUserPropertyType type, object displayFormat, object formula)
        {
            this.owner = owner;
            Name = name;
            Type = type;
            DisplayFormat = displayFormat is int ? (int)displayFormat : 0;
            Formula = formula as string ?? "";
        }

        public string Name { get; private set; }
        public OlUserPropertyType Type { get; private set; }
        public int DisplayFormat { get; private set; }
        public string Formula { get; private set; }
        public object Parent { get { return owner.Parent; } }
        public void Delete() { owner.Remove(this); }
    }

    public class UserDefinedProperties : IEnumerable
    {
        readonly OutlookHost host;
        readonly HostFolder folder;
        internal readonly List<UserDefinedProperty> List = new List<UserDefinedProperty>();

        internal UserDefinedProperties(OutlookHost host, HostFolder folder)
        {
            this.host = host;
            this.folder = folder;
        }

        List<UserDefinedProperty> Snapshot() { lock (host.SyncRoot) return List.ToList(); }
        public object Parent { get { return folder; } }
        public int Count { get { return Snapshot().Count; } }
        public UserDefinedProperty this[object Index] { get { return OutlookHost.Pick(Snapshot(), Index, p => p.Name); } }
        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }

        /// <summary>Adds the field (an existing one of that name is returned).</summary>
        public UserDefinedProperty Add(string Name, OlUserPropertyType Type, object DisplayFormat = null, object Formula = null)
        {
            lock (host.SyncRoot)
            {
                var property = List.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
                if (property == null)
                {
                    property = new UserDefinedProperty(this, Name, Type, DisplayFormat, Formula);
                    List.Add(property);
                }
                return property;
            }
        }

        /// <summary>The field of that name (case-insensitive), or null.</summary>
        public UserDefinedProperty Find(string Name)
        {
            lock (host.SyncRoot) return List.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
        }

        public void Remove(int Index)
        {
            var property = this[Index];
            if (property != null) Remove(property);
        }

        internal void Remove(UserDefinedProperty property) { lock (host.SyncRoot) List.Remove(property); }
    }

    public class Category
    {
        readonly OutlookHost host;
        string name;
        OlCategoryColor color;

        internal Category(OutlookHost host, string name, OlCategoryColor color, OlCategoryShortcutKey shortcutKey)
        {
            this.host = host;
            this.name = name;
            this.color = color;
            ShortcutKey = shortcutKey;
            CategoryID = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
        }

        public string CategoryID { get; private set; }
        public string Name { get { lock (host.SyncRoot) return name; } set { lock (host.SyncRoot) name = value; } }
        public OlCategoryColor Color { get { lock (host.SyncRoot) return color; } set { lock (host.SyncRoot) color = value; } }
        public OlCategoryShortcutKey ShortcutKey { get; set; }
    }

    /// <summary>The master category list of the profile.</summary>
    public class Categories : IEnumerable
    {
        readonly OutlookHost host;
        internal readonly List<Category> List = new List<Category>();

        internal Categories(OutlookHost host) { this.host = host; }

        List<Category> Snapshot() { lock (host.SyncRoot) return List.ToList(); }
        public int Count { get { return Snapshot().Count; } }

        /// <summary>1-based index, name or CategoryID; null when there is no such category.</summary>
        public Category this[object Index]
        {
            get
            {
                var list = Snapshot();
                var s = Index as string;
                if (s != null)
                {
                    var byId = list.FirstOrDefault(c => c.CategoryID == s);
                    if (byId != null) return byId;
                }
                return OutlookHost.Pick(list, Index, c => c.Name);
            }
        }

        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }

        public Category Add(string Name, object Color = null, object ShortcutKey = null)
        {
            lock (host.SyncRoot)
            {
                if (List.Any(c => string.Equals(c.Name, Name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new System.Runtime.InteropServices.COMException("A category with this name already exists.", unchecked((int)0x80070057));
                }
                var category = new Category(host, Name,
                    Color is OlCategoryColor ? (OlCategoryColor)Color : OlCategoryColor.olCategoryColorNone,
                    ShortcutKey is OlCategoryShortcutKey ? (OlCategoryShortcutKey)ShortcutKey : OlCategoryShortcutKey.olCategoryShortcutKeyNone);
                List.Add(category);
                return category;
            }
        }
    }
}

// Stand-in for the service side of the EWS Managed API (Microsoft.Exchange.WebServices.Data):
// ExchangeService (autodiscover, folder search, item sync), folder and item ids, property sets,
// views, search filters, result collections and the exceptions, working on the in-memory
// Stubs.Exchange.ExchangeMailbox the service's Url points at.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Stubs.Exchange;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Answers EWS calls from an in-memory mailbox: ExchangeService gets its Url from
    /// AutodiscoverUrl or the caller, finds the matching ExchangeMailbox again on each call, and
    /// reads that mailbox's folders, items and change log under its SyncRoot lock. Folder ids
    /// resolve to stored folder keys, find results are paged by Offset and PageSize, and a sync
    /// state is a position in the change log.
    /// </summary>
    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message) { }
    }

    public class AutodiscoverLocalException : ServiceLocalException
    {
        public AutodiscoverLocalException(string message) : base(message) { }
    }

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message) : base(message) { }
    }

    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(string message) : base(message) { }
    }

    public class ExchangeService
    {
        public ExchangeService() : this(ExchangeVersion.Exchange2013_SP1) { }
        public ExchangeService(ExchangeVersion requestedServerVersion) { RequestedServerVersion = requestedServerVersion; }

        public ExchangeVersion RequestedServerVersion { get; private set; }
        public bool UseDefaultCredentials { get; set; }
        /// <summary>The mailbox's EWS address (set by AutodiscoverUrl).</summary>
        public Uri Url { get; set; }

        /// <summary>Finds the mailbox of the address and sets Url to it.</summary>
        public void AutodiscoverUrl(string emailAddress)
        {
            // Only mailboxes created in this process are found, and no network lookup is made,
            // unlike EWS Autodiscover, which queries the server.
            var mailbox = ExchangeMailbox.ForAddress(emailAddress);
            if (mailbox == null) throw new AutodiscoverLocalException("The Autodiscover service couldn't be located.");
            Url = mailbox.Url;
        }

        internal ExchangeMailbox Mailbox
        {
            get
            {
                if (Url == null) throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
                var mailbox = ExchangeMailbox.ForUrl(Url);
                if (mailbox == null) throw new ServiceRequestException("The request failed. Unable to connect to the remote server");
                return mailbox;
            }
        }

        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, SearchFilter searchFilter, FolderView view)
        {
            return FindFolders(new FolderId(parentFolderName), searchFilter, view);
        }

        /// <summary>The folders under the parent (all levels with Deep traversal) that match the filter.</summary>
        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            var mailbox = Mailbox;
            var folders = mailbox.FoldersUnder(parentFolderId.Resolve(mailbox), view.Traversal == FolderTraversal.Deep)
                .Select(f => new Folder(this, f))
                .Where(f => searchFilter == null || searchFilter.Matches(f.GetValue))
                .ToList();
            return new FindFoldersResults(folders.Skip(view.Offset).Take(view.PageSize).ToList(), folders.Count, view.Offset + view.PageSize < folders.Count);
        }

        /// <summary>The items of the folder, each with the extended properties the view's property set names.</summary>
        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            var mailbox = Mailbox;
            var folderId = parentFolderId.Resolve(mailbox);
            List<StoredItem> stored;
            // view.Traversal is never read, so Associated traversal lists the same items as
            // Shallow, unlike EWS, which then returns the folder's associated items.
            lock (mailbox.SyncRoot) stored = mailbox.Items.Values.Where(i => i.FolderId == folderId).ToList();
            var items = stored.Select(s => Item.Load(this, s, view.PropertySet)).ToList();
            return new FindItemsResults<Item>(items.Skip(view.Offset).Take(view.PageSize).ToList(), items.Count, view.Offset + view.PageSize < items.Count);
        }

        /// <summary>
        /// The item changes of the folder logged after syncState (null: from the start), at most
        /// maxChangesReturned of them; the returned SyncState continues from there.
        /// </summary>
        public ChangeCollection<ItemChange> SyncFolderItems(FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, SyncFolderItemsScope syncScope, string syncState)
        {
            var mailbox = Mailbox;
            var folderId = syncFolderId.Resolve(mailbox);
            var ignored = new HashSet<string>((ignoredItemIds ?? Enumerable.Empty<ItemId>()).Select(i => i.UniqueId));
            // The sync state here is a decimal position in the change log, so a state string from
            // a real server makes int.Parse throw FormatException; syncScope is never read either.
            int position = string.IsNullOrEmpty(syncState) ? 0 : int.Parse(syncState);
            var changes = new List<ItemChange>();
            bool more = false;
            lock (mailbox.SyncRoot)
            {
                for (; position < mailbox.Changes.Count; position++)
                {
                    var change = mailbox.Changes[position];
                    if (change.FolderId != folderId || ignored.Contains(change.ItemId)) continue;
                    if (changes.Count == maxChangesReturned) { more = true; break; }
                    StoredItem stored;
                    var item = change.Type != ChangeType.Delete && mailbox.Items.TryGetValue(change.ItemId, out stored) ? Item.Load(this, stored, propertySet) : null;
                    changes.Add(new ItemChange(change.Type, new ItemId(change.ItemId), item));
                }
            }
            return new ChangeCollection<ItemChange>(changes, position.ToString(), more);
        }
    }

    public class FolderId
    {
        public FolderId(string uniqueId) { UniqueId = uniqueId; }
        public FolderId(WellKnownFolderName folderName) { FolderName = folderName; }

        public string UniqueId { get; private set; }
        public WellKnownFolderName? FolderName { get; private set; }

        public static implicit operator FolderId(WellKnownFolderName folderName) { return new FolderId(folderName); }

        internal string Resolve(ExchangeMailbox mailbox)
        {
            if (UniqueId != null)
            {
                lock (mailbox.SyncRoot)
                {
                    if (!mailbox.Folders.ContainsKey(UniqueId)) throw new ServiceResponseException("The specified folder could not be found in the store.");
                }
                return UniqueId;
            }
            // In EWS, Root is the mailbox root above the message folder root; in this stub both
            // names give the message folder root, so FindFolders from Root returns the same
            // folders as from MsgFolderRoot.
            var name = FolderName.Value == WellKnownFolderName.Root ? WellKnownFolderName.MsgFolderRoot : FolderName.Value;
            // A well-known name the mailbox was not built with, such as Journal or Notes, throws
            // KeyNotFoundException in this stub, while a real mailbox has those folders.
            return mailbox.WellKnown[name];
        }

        public override string ToString() { return UniqueId ?? FolderName.ToString(); }
    }

    public class ItemId
    {
        public ItemId(string uniqueId) { UniqueId = uniqueId; }
        public string UniqueId { get; private set; }
        public override string ToString() { return UniqueId; }
    }

    public abstract class PropertyDefinitionBase
    {
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition FolderClass = new PropertyDefinition("FolderClass");
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
    }

    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, string name, MapiPropertyType mapiType)
        {
            PropertySet = propertySet;
            Name = name;
            MapiType = mapiType;
        }

        public DefaultExtendedPropertySet PropertySet { get; private set; }
        public string Name { get; private set; }
        public MapiPropertyType MapiType { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as ExtendedPropertyDefinition;
            return other != null && other.PropertySet == PropertySet && other.Name == Name;
        }

        public override int GetHashCode() { return PropertySet.GetHashCode() ^ (Name ?? "").GetHashCode(); }
    }

    public class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        readonly List<PropertyDefinitionBase> additional = new List<PropertyDefinitionBase>();

        public static readonly PropertySet IdOnly = new PropertySet(BasePropertySet.IdOnly);
        public static readonly PropertySet FirstClassProperties = new PropertySet(BasePropertySet.FirstClassProperties);

        public PropertySet() : this(BasePropertySet.IdOnly) { }
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties) : this(basePropertySet, (IEnumerable<PropertyDefinitionBase>)additionalProperties) { }

        public PropertySet(BasePropertySet basePropertySet, IEnumerable<PropertyDefinitionBase> additionalProperties)
        {
            BasePropertySet = basePropertySet;
            if (additionalProperties != null) additional.AddRange(additionalProperties);
        }

        public BasePropertySet BasePropertySet { get; set; }
        public int Count { get { return additional.Count; } }
        public void Add(PropertyDefinitionBase property) { additional.Add(property); }
        public IEnumerator<PropertyDefinitionBase> GetEnumerator() { return additional.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class FolderView
    {
        public FolderView(int pageSize) { PageSize = pageSize; PropertySet = new PropertySet(BasePropertySet.FirstClassProperties); }
        public int PageSize { get; set; }
        public int Offset { get; set; }
        public PropertySet PropertySet { get; set; }
        public FolderTraversal Traversal { get; set; }
    }

    public class ItemView
    {
        public ItemView(int pageSize) { PageSize = pageSize; PropertySet = new PropertySet(BasePropertySet.FirstClassProperties); }
        public int PageSize { get; set; }
        public int Offset { get; set; }
        public PropertySet PropertySet { get; set; }
        public ItemTraversal Traversal { get; set; }
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(Func<PropertyDefinitionBase, object> valueOf);

        public sealed class IsEqualTo : SearchFilter
        {
            readonly PropertyDefinitionBase property;
            readonly object value;

            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
                property = propertyDefinition;
                this.value = value;
            }

            internal override bool Matches(Func<PropertyDefinitionBase, object> valueOf)
            {
                return string.Equals(Convert.ToString(valueOf(property)), Convert.ToString(value), StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    public class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults(IList<Folder> folders, int totalCount, bool moreAvailable)
        {
            Folders = new Collection<Folder>(folders);
            TotalCount = totalCount;
            MoreAvailable = moreAvailable;
        }

        public Collection<Folder> Folders { get; private set; }
        public int TotalCount { get; private set; }
        public bool MoreAvailable { get; private set; }
        public IEnumerator<Folder> GetEnumerator() { return Folders.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        internal FindItemsResults(IList<TItem> items, int totalCount, bool moreAvailable)
        {
            Items = new Collection<TItem>(items);
            TotalCount = totalCount;
            MoreAvailable = moreAvailable;
        }

        public Collection<TItem> Items { get; private set; }
        public int TotalCount { get; private set; }
        public bool MoreAvailable { get; private set; }
        public IEnumerator<TItem> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ItemChange
    {
        internal ItemChange(ChangeType changeType, ItemId itemId, Item item)
        {
            ChangeType = changeType;
            ItemId = itemId;
            Item = item;
        }

        public ChangeType ChangeType { get; private set; }
        public ItemId ItemId { get; private set; }
        /// <summary>The item as it is now (null for a deletion).</summary>
        public Item Item { get; private set; }
    }

    public class ChangeCollection<TChange> : IEnumerable<TChange>
    {
        readonly List<TChange> changes;

        internal ChangeCollection(List<TChange> changes, string syncState, bool moreChangesAvailable)
        {
            this.changes = changes;
            SyncState = syncState;
            MoreChangesAvailable = moreChangesAvailable;
        }

        public int Count { get { return changes.Count; } }
        public TChange this[int index] { get { return changes[index]; } }
        public string SyncState { get; private set; }
        public bool MoreChangesAvailable { get; private set; }
        public IEnumerator<TChange> GetEnumerator() { return changes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

// Stand-in for an Exchange server's mailbox behind the EWS Managed API
// (Microsoft.Exchange.WebServices.Data): an in-memory mailbox (Stubs.Exchange.ExchangeMailbox) with
// a folder tree under the message folder root, items with first-class and extended properties, and a
// change log that SyncFolderItems reads. ExchangeService finds a mailbox by its e-mail address
// (AutodiscoverUrl) or its Url. Calls may come from any thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace Stubs.Exchange
{
    public class ExchangeMailbox
    {
        static readonly List<ExchangeMailbox> mailboxes = new List<ExchangeMailbox>();

        internal readonly object SyncRoot = new object();
        internal readonly Dictionary<string, StoredFolder> Folders = new Dictionary<string, StoredFolder>();
        internal readonly Dictionary<string, StoredItem> Items = new Dictionary<string, StoredItem>();
        internal readonly List<StoredChange> Changes = new List<StoredChange>();
        internal readonly Dictionary<WellKnownFolderName, string> WellKnown = new Dictionary<WellKnownFolderName, string>();

        /// <summary>
        /// A mailbox for the address, reachable through AutodiscoverUrl(smtpAddress) or its Url; its
        /// message folder root holds Inbox, Drafts, Sent Items, Deleted Items, Contacts (IPF.Contact),
        /// Calendar and Tasks.
        /// </summary>
        public ExchangeMailbox(string smtpAddress)
        {
            SmtpAddress = smtpAddress;
            Url = new Uri("https://localhost/EWS/Exchange.asmx/" + Uri.EscapeDataString(smtpAddress));
            var root = AddStoredFolder("Top of Information Store", "IPF.Note", null);
            WellKnown[WellKnownFolderName.MsgFolderRoot] = root.UniqueId;
            WellKnown[WellKnownFolderName.Inbox] = AddStoredFolder("Inbox", "IPF.Note", root).UniqueId;
            WellKnown[WellKnownFolderName.Drafts] = AddStoredFolder("Drafts", "IPF.Note", root).UniqueId;
            WellKnown[WellKnownFolderName.SentItems] = AddStoredFolder("Sent Items", "IPF.Note", root).UniqueId;
            WellKnown[WellKnownFolderName.DeletedItems] = AddStoredFolder("Deleted Items", "IPF.Note", root).UniqueId;
            WellKnown[WellKnownFolderName.Contacts] = AddStoredFolder("Contacts", "IPF.Contact", root).UniqueId;
            WellKnown[WellKnownFolderName.Calendar] = AddStoredFolder("Calendar", "IPF.Appointment", root).UniqueId;
            WellKnown[WellKnownFolderName.Tasks] = AddStoredFolder("Tasks", "IPF.Task", root).UniqueId;
            lock (mailboxes)
            {
                mailboxes.RemoveAll(m => string.Equals(m.SmtpAddress, smtpAddress, StringComparison.OrdinalIgnoreCase));
                mailboxes.Add(this);
            }
        }

        public string SmtpAddress { get; private set; }
        public Uri Url { get; private set; }

        /// <summary>A new folder (folderClass e.g. "IPF.Contact") under parent (default: the message folder root).</summary>
        public FolderId AddFolder(string displayName, string folderClass, FolderId parent = null)
        {
            StoredFolder parentFolder;
            lock (SyncRoot) parentFolder = Folders[(parent ?? new FolderId(WellKnownFolderName.MsgFolderRoot)).Resolve(this)];
            return new FolderId(AddStoredFolder(displayName, folderClass, parentFolder).UniqueId);
        }

        StoredFolder AddStoredFolder(string displayName, string folderClass, StoredFolder parent)
        {
            var folder = new StoredFolder
            {
                UniqueId = NewId(),
                DisplayName = displayName,
                FolderClass = folderClass,
                ParentId = parent == null ? null : parent.UniqueId
            };
            lock (SyncRoot) Folders[folder.UniqueId] = folder;
            return folder;
        }

        /// <summary>Closes the mailbox: AutodiscoverUrl no longer finds it.</summary>
        public void Remove()
        {
            lock (mailboxes) mailboxes.Remove(this);
        }

        internal static ExchangeMailbox ForAddress(string smtpAddress)
        {
            lock (mailboxes) return mailboxes.LastOrDefault(m => string.Equals(m.SmtpAddress, smtpAddress, StringComparison.OrdinalIgnoreCase));
        }

        internal static ExchangeMailbox ForUrl(Uri url)
        {
            lock (mailboxes) return mailboxes.LastOrDefault(m => m.Url == url);
        }

        internal static string NewId() { return Convert.ToBase64String(Guid.NewGuid().ToByteArray()); }

        /// <summary>The folders under the folder (all levels when deep).</summary>
        internal List<StoredFolder> FoldersUnder(string folderId, bool deep)
        {
            lock (SyncRoot)
            {
                var result = new List<StoredFolder>();
                var children = Folders.Values.Where(f => f.ParentId == folderId).ToList();
                foreach (var child in children)
                {
                    result.Add(child);
                    if (deep) result.AddRange(FoldersUnder(child.UniqueId, true));
                }
                return result;
            }
        }

        internal void Log(string itemId, string folderId, ChangeType type)
        {
            lock (SyncRoot) Changes.Add(new StoredChange { ItemId = itemId, FolderId = folderId, Type = type });
        }
    }

    internal class StoredFolder
    {
        public string UniqueId;
        public string ParentId;
        public string DisplayName;
        public string FolderClass;
    }

    internal class StoredItem
    {
        public string UniqueId;
        public string FolderId;
        public string ItemClass;
        public Dictionary<string, object> Values = new Dictionary<string, object>();
        public Dictionary<ExtendedPropertyDefinition, object> Extended = new Dictionary<ExtendedPropertyDefinition, object>();
    }

    internal class StoredChange
    {
        public string ItemId;
        public string FolderId;
        public ChangeType Type;
    }
}

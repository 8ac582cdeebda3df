// Stand-in for the Outlook program itself: a plain in-memory Outlook that a test or a small host
// program creates, fills with stores, folders, contacts and mails, and into which it loads an add-in
// as Outlook does (Stubs.Office.OutlookHost). The interop objects (Application, NameSpace, folders,
// items, explorers, inspectors) are views on it. Add-in event handlers run on the caller's thread;
// an exception they throw is kept in AddInErrors, as Outlook keeps running after a failing add-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Outlook;
using Exception = System.Exception;

namespace Stubs.Office
{
    public class OutlookHost : IDisposable
    {
        /// <summary>Outlook's "no date" value.</summary>
        public static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        static OutlookHost current;

        /// <summary>The Outlook running now (the one `new Application()` attaches to), or null.</summary>
        public static OutlookHost Current { get { return System.Threading.Volatile.Read(ref current); } }

        /// <summary>Guards every change of this Outlook's data; calls may come from any thread.</summary>
        public object SyncRoot { get; } = new object();

        internal readonly string Version = "16.0.0.0";
        internal readonly string ProfileName;
        internal readonly List<Store> StoreList = new List<Store>();
        internal readonly List<Account> AccountList = new List<Account>();
        internal readonly List<Explorer> ExplorerList = new List<Explorer>();
        internal readonly List<Inspector> InspectorList = new List<Inspector>();
        readonly Dictionary<string, ItemBase> itemsById = new Dictionary<string, ItemBase>();
        readonly List<Exception> errors = new List<Exception>();
        readonly List<FactoryRegistration> formRegionFactories = new List<FactoryRegistration>();
        Explorer activeExplorer;
        Inspector activeInspector;
        bool running = true;

        internal InspectorsEvents_NewInspectorEventHandler NewInspectorHandlers;

        class FactoryRegistration
        {
            public IFormRegionFactory Factory;
            public string[] MessageClasses;
            public FormRegionManifest Manifest;
        }

        class HostFactory : Factory
        {
            public FormRegionManifest CreateFormRegionManifest() { return new FormRegionManifest(); }
        }

        /// <summary>
        /// A running Outlook with one data-file store named storeName: its root folder holds Inbox,
        /// Drafts, Sent Items, Deleted Items, Outbox, Contacts, Calendar, Tasks and Notes, one explorer
        /// shows the Inbox, and the master category list has Outlook's six colour categories.
        /// </summary>
        public OutlookHost(string storeName = "Outlook Data File", string profileName = "Outlook")
        {
            ProfileName = profileName;
            Application = new Application(this);
            Session = new NameSpace(this);
            Categories = new Categories(this);
            Inspectors = new Inspectors(this);
            Explorers = new Explorers(this);
            Factory = new HostFactory();
            Ribbon = new OutlookRibbon(this);
            AddStore(storeName, storeName + ".pst", OlExchangeStoreType.olNotExchange);
            foreach (var name in new[] { "Red", "Orange", "Yellow", "Green", "Blue", "Purple" })
            {
                Categories.Add(name + " Category", (OlCategoryColor)Enum.Parse(typeof(OlCategoryColor), "olCategoryColor" + name));
            }
            var explorer = new Explorer(this, Inbox);
            ExplorerList.Add(explorer);
            activeExplorer = explorer;
            System.Threading.Volatile.Write(ref current, this);
        }

        public Application Application { get; private set; }
        public NameSpace Session { get; private set; }
        public Categories Categories { get; private set; }
        public Inspectors Inspectors { get; private set; }
        public Explorers Explorers { get; private set; }
        /// <summary>The factory handed to add-ins (it makes form-region manifests).</summary>
        public Factory Factory { get; private set; }
        /// <summary>The loaded add-in's ribbon: its customUI and callbacks.</summary>
        public OutlookRibbon Ribbon { get; private set; }
        /// <summary>The add-in started in this Outlook.</summary>
        public AddInBase AddIn { get; private set; }

        public Store DefaultStore { get { lock (SyncRoot) return StoreList[0]; } }
        public Folder RootFolder { get { return (Folder)DefaultStore.GetRootFolder(); } }
        public Folder Inbox { get { return Default(OlDefaultFolders.olFolderInbox); } }
        public Folder Drafts { get { return Default(OlDefaultFolders.olFolderDrafts); } }
        public Folder SentItems { get { return Default(OlDefaultFolders.olFolderSentMail); } }
        public Folder DeletedItems { get { return Default(OlDefaultFolders.olFolderDeletedItems); } }
        public Folder Outbox { get { return Default(OlDefaultFolders.olFolderOutbox); } }
        public Folder Contacts { get { return Default(OlDefaultFolders.olFolderContacts); } }
        Folder Default(OlDefaultFolders kind) { return (Folder)DefaultStore.GetDefaultFolder(kind); }

        /// <summary>The explorer window opened with Outlook (or the active one).</summary>
        public Explorer Explorer { get { return ActiveExplorer ?? Explorers[1]; } }
        internal Explorer ActiveExplorer { get { lock (SyncRoot) return activeExplorer; } }
        internal Inspector ActiveInspector { get { lock (SyncRoot) return activeInspector; } }

        /// <summary>Exceptions thrown by the add-in's event handlers and form regions, oldest first.</summary>
        public IList<Exception> AddInErrors { get { lock (errors) return errors.ToList(); } }

        internal void RecordError(Exception ex)
        {
            if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            lock (errors) errors.Add(ex);
        }

        /// <summary>Calls each handler in turn; an exception is kept in AddInErrors and the next handler still runs.</summary>
        internal void Raise<T>(T handlers, Action<T> invoke) where T : class
        {
            var list = handlers as Delegate;
            if (list == null) return;
            foreach (var handler in list.GetInvocationList())
            {
                try { invoke((T)(object)handler); }
                catch (Exception ex) { RecordError(ex); }
            }
        }

        #region Data: stores, accounts, folders, items

        /// <summary>Adds a store with the default folders under its root folder "\\displayName".</summary>
        public Store AddStore(string displayName, string filePath, OlExchangeStoreType type)
        {
            var store = new Store(this, displayName, filePath, type);
            lock (SyncRoot)
            {
                store.Root = new HostFolder(this, store, null, displayName, OlItemType.olMailItem, null);
                StoreList.Add(store);
            }
            AddFolder(store.Root, "Inbox", OlItemType.olMailItem, OlDefaultFolders.olFolderInbox);
            AddFolder(store.Root, "Drafts", OlItemType.olMailItem, OlDefaultFolders.olFolderDrafts);
            AddFolder(store.Root, "Sent Items", OlItemType.olMailItem, OlDefaultFolders.olFolderSentMail);
            AddFolder(store.Root, "Deleted Items", OlItemType.olMailItem, OlDefaultFolders.olFolderDeletedItems);
            AddFolder(store.Root, "Outbox", OlItemType.olMailItem, OlDefaultFolders.olFolderOutbox);
            AddFolder(store.Root, "Contacts", OlItemType.olContactItem, OlDefaultFolders.olFolderContacts);
            AddFolder(store.Root, "Calendar", OlItemType.olAppointmentItem, OlDefaultFolders.olFolderCalendar);
            AddFolder(store.Root, "Tasks", OlItemType.olTaskItem, OlDefaultFolders.olFolderTasks);
            AddFolder(store.Root, "Notes", OlItemType.olNoteItem, OlDefaultFolders.olFolderNotes);
            return store;
        }

        /// <summary>Adds a mail account (an Exchange account makes the profile an Exchange one).</summary>
        public Account AddAccount(string displayName, string smtpAddress, OlAccountType type)
        {
            var account = new Account(Session, displayName, smtpAddress, type, DefaultStore);
            lock (SyncRoot) AccountList.Add(account);
            return account;
        }

        /// <summary>A new subfolder of parent (default: the root folder) holding items of that type.</summary>
        public Folder AddFolder(string name, OlItemType type, MAPIFolder parent = null)
        {
            return (Folder)AddFolder((HostFolder)(parent ?? RootFolder), name, type, null);
        }

        internal MAPIFolder AddFolder(HostFolder parent, string name, OlItemType type, OlDefaultFolders? kind)
        {
            lock (SyncRoot)
            {
                if (parent.Children.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new COMException(string.Format("Cannot create the folder. A folder named \"{0}\" already exists.", name), unchecked((int)0x80040107));
                }
                var folder = new HostFolder(this, parent.OwnerStore, parent, name, type, kind);
                parent.Children.Add(folder);
                return folder;
            }
        }

        /// <summary>A saved contact in folder (default: Contacts) with that full name, first e-mail address and message class.</summary>
        public ContactItem AddContact(string fullName, string email1Address = null, string messageClass = "IPM.Contact", MAPIFolder folder = null)
        {
            var contact = (ContactItem)CreateItem(OlItemType.olContactItem, null);
            contact.FullName = fullName;
            contact.FileAs = contact.FileAs;
            contact.MessageClass = messageClass ?? "IPM.Contact";
            if (email1Address != null)
            {
                contact.Email1Address = email1Address;
                contact.Email1DisplayName = string.Format("{0} ({1})", fullName, email1Address);
            }
            StoreItem((ItemBase)contact, (HostFolder)(folder ?? Contacts));
            return contact;
        }

        /// <summary>A received mail in folder (default: Inbox) with a copy of each file attached.</summary>
        public MailItem AddMail(string subject, string senderEmailAddress, MAPIFolder folder = null, params string[] attachmentFiles)
        {
            var mail = (HostMail)CreateItem(OlItemType.olMailItem, null);
            mail.Subject = subject;
            mail.SenderEmailAddress = senderEmailAddress;
            mail.SenderName = senderEmailAddress;
            mail.Recipients.Add(ProfileName);
            foreach (var file in attachmentFiles) mail.Attachments.Add(file);
            var now = DateTime.Now;
            mail.Sent = true;
            mail.SentOn = now;
            mail.ReceivedTime = now;
            mail.UnRead = true;
            StoreItem(mail, (HostFolder)(folder ?? Inbox));
            return mail;
        }

        internal object CreateItem(OlItemType type, HostFolder folder)
        {
            ItemBase item;
            switch (type)
            {
                case OlItemType.olContactItem: item = new HostContact(this); break;
                case OlItemType.olMailItem: item = new HostMail(this); break;
                default: throw new COMException("This stand-in Outlook keeps contacts and mails only.", unchecked((int)0x80070057));
            }
            item.Folder = folder;
            item.Changed();
            return item;
        }

        /// <summary>Stores the item in folder (its own folder, else the default one of its kind), giving it an EntryID.</summary>
        internal void StoreItem(ItemBase item, HostFolder folder)
        {
            lock (SyncRoot)
            {
                var from = item.Id == null ? null : item.Folder;
                var to = folder ?? item.Folder ?? (HostFolder)DefaultStore.GetDefaultFolder(item is HostContact ? OlDefaultFolders.olFolderContacts : OlDefaultFolders.olFolderDrafts);
                if (item.Id == null)
                {
                    item.Id = "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                    itemsById[item.Id] = item;
                }
                if (from != null && from != to) from.ItemList.Remove(item);
                if (!to.ItemList.Contains(item)) to.ItemList.Add(item);
                item.Folder = to;
            }
            item.Stored(DateTime.Now);
        }

        /// <summary>Moves the item to Deleted Items; an item already there (or in no folder) is removed for good.</summary>
        internal void DeleteItem(ItemBase item)
        {
            HostFolder folder, deleted;
            lock (SyncRoot)
            {
                folder = item.Folder;
                deleted = folder == null ? null : folder.OwnerStore.Root.AllFolders().FirstOrDefault(f => f.DefaultFolderKind == OlDefaultFolders.olFolderDeletedItems);
                if (folder == null || deleted == null || folder.AllFolders().Contains(deleted) || deleted.AllFolders().Contains(folder))
                {
                    if (folder != null) folder.ItemList.Remove(item);
                    if (item.Id != null) itemsById.Remove(item.Id);
                    item.Folder = null;
                    deleted = null;
                }
            }
            if (deleted != null) StoreItem(item, deleted);
        }

        internal void SendMail(HostMail mail)
        {
            var now = DateTime.Now;
            mail.Sent = true;
            mail.SentOn = now;
            StoreItem(mail, (HostFolder)DefaultStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
            var inspector = InspectorFor(mail, false);
            if (inspector != null) CloseInspector(inspector, OlInspectorClose.olDiscard);
        }

        internal ItemBase FindItem(string entryId)
        {
            lock (SyncRoot)
            {
                ItemBase item;
                return entryId != null && itemsById.TryGetValue(entryId, out item) ? item : null;
            }
        }

        internal void DeleteFolder(HostFolder folder)
        {
            lock (SyncRoot)
            {
                if (folder.ParentFolder == null || folder.DefaultFolderKind != null)
                {
                    throw new COMException(string.Format("Cannot delete this folder: \"{0}\" is a special folder.", folder.Name), unchecked((int)0x80004005));
                }
                foreach (var f in folder.AllFolders().ToList())
                {
                    foreach (var item in f.ItemList)
                    {
                        itemsById.Remove(item.Id);
                        item.Folder = null;
                    }
                }
                folder.ParentFolder.Children.Remove(folder);
            }
        }

        #endregion

        #region Windows: explorers, inspectors, form regions

        /// <summary>Shows folder in the explorer and selects the items (in the order given).</summary>
        public void Select(MAPIFolder folder, params object[] items)
        {
            var explorer = Explorer;
            explorer.CurrentFolder = folder;
            foreach (var item in items) explorer.AddToSelection(item);
        }

        /// <summary>Opens the item in an inspector (as a double-click does) and returns it.</summary>
        public Inspector OpenInspector(object item)
        {
            var inspector = InspectorFor((ItemBase)item, true);
            inspector.Display();
            return inspector;
        }

        /// <summary>The form regions the add-in shows in the inspector.</summary>
        public IList<IFormRegion> FormRegionsOf(Inspector inspector)
        {
            lock (SyncRoot) return inspector.FormRegions.ToList();
        }

        internal void ActivateExplorer(Explorer explorer)
        {
            lock (SyncRoot) activeExplorer = explorer;
        }

        internal void RemoveExplorer(Explorer explorer)
        {
            lock (SyncRoot)
            {
                ExplorerList.Remove(explorer);
                if (activeExplorer == explorer) activeExplorer = ExplorerList.LastOrDefault();
            }
        }

        /// <summary>The open inspector of the item, else (create) a new one not yet shown.</summary>
        internal Inspector InspectorFor(ItemBase item, bool create)
        {
            lock (SyncRoot)
            {
                var inspector = InspectorList.FirstOrDefault(i => i.CurrentItem == item);
                if (inspector == null && create) inspector = new Inspector(this, item);
                return inspector;
            }
        }

        /// <summary>
        /// Opens the inspector: the item's Open (cancelable), NewInspector, the inspector's ribbon,
        /// BeforeRead/Read, the add-in's form regions for the item's message class, then Activate.
        /// </summary>
        internal void ShowInspector(Inspector inspector)
        {
            bool open;
            lock (SyncRoot) open = inspector.IsOpen;
            if (open)
            {
                inspector.Activate();
                return;
            }
            var item = inspector.CurrentItem as ItemBase;
            if (item != null && !item.RaiseOpen()) return;
            lock (SyncRoot)
            {
                InspectorList.Add(inspector);
                inspector.IsOpen = true;
            }
            Raise(NewInspectorHandlers, h => h(inspector));
            try { Ribbon.LoadFor(inspector); }
            catch (Exception ex) { RecordError(ex); }
            if (item != null)
            {
                item.RaiseBeforeRead();
                item.RaiseRead();
            }
            CreateFormRegions(inspector, item);
            inspector.Activate();
        }

        internal void ActivateInspector(Inspector inspector)
        {
            Inspector previous;
            lock (SyncRoot)
            {
                previous = activeInspector;
                activeInspector = inspector;
            }
            if (previous != null && previous != inspector) previous.RaiseDeactivate();
        }

        /// <summary>
        /// Closes the inspector: the item's Close (cancelable), save (olSave, olPromptForSave) or
        /// discard, FormRegionClosed and disposal of its regions, the inspector's Close.
        /// </summary>
        internal void CloseInspector(Inspector inspector, OlInspectorClose mode)
        {
            lock (SyncRoot)
            {
                if (!inspector.IsOpen) return;
            }
            var item = inspector.CurrentItem as ItemBase;
            if (item != null && !item.RaiseClose()) return;
            if (item != null && mode != OlInspectorClose.olDiscard && !item.Saved) item.Save();
            foreach (var region in FormRegionsOf(inspector))
            {
                try
                {
                    var form = region as FormRegionBase;
                    if (form != null)
                    {
                        form.HostClose();
                        form.Dispose();
                    }
                }
                catch (Exception ex) { RecordError(ex); }
            }
            inspector.RaiseClose();
            lock (SyncRoot)
            {
                inspector.FormRegions.Clear();
                inspector.IsOpen = false;
                InspectorList.Remove(inspector);
                if (activeInspector == inspector) activeInspector = InspectorList.LastOrDefault();
            }
        }

        void CreateFormRegions(Inspector inspector, ItemBase item)
        {
            if (item == null) return;
            List<FactoryRegistration> registrations;
            lock (SyncRoot) registrations = formRegionFactories.ToList();
            foreach (var registration in registrations)
            {
                if (string.IsNullOrEmpty(registration.Manifest.FormRegionName)) continue;
                if (!registration.MessageClasses.Any(c => string.Equals(c, item.MessageClass, StringComparison.OrdinalIgnoreCase))) continue;
                try
                {
                    var region = registration.Factory.CreateFormRegion(new Microsoft.Office.Interop.Outlook.FormRegion(inspector, item, registration.Manifest.FormRegionName));
                    if (region == null) continue;
                    lock (SyncRoot) inspector.FormRegions.Add(region);
                    var form = region as FormRegionBase;
                    if (form != null) form.HostShow();
                }
                catch (Exception ex) { RecordError(ex); }
            }
        }

        #endregion

        #region Add-in

        /// <summary>
        /// Loads the add-in as Outlook does: gives it Application, calls Initialize and
        /// FinishInitialization (Startup), asks for its ribbon (the Explorer ribbon is loaded and its
        /// onLoad called) and registers the form-region factories of its assembly.
        /// </summary>
        public void StartAddIn(AddInBase addIn)
        {
            AddIn = addIn;
            var outlookAddIn = addIn as OutlookAddInBase;
            if (outlookAddIn != null)
            {
                outlookAddIn.Host = this;
                outlookAddIn.Application = Application;
            }
            addIn.HostInitialize();
            addIn.HostFinishInitialization();
            RegisterFormRegionFactories(addIn.GetType().Assembly);
            Ribbon.Attach(addIn.HostCreateRibbon());
            if (ActiveExplorer != null) Ribbon.Load(OutlookRibbon.ExplorerRibbonId);
        }

        /// <summary>Creates the add-in of that type (constructor (Factory, IServiceProvider) or none) and starts it.</summary>
        public AddInBase StartAddIn(Type addInType)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var withFactory = addInType.GetConstructor(flags, null, new[] { typeof(Factory), typeof(IServiceProvider) }, null);
            var addIn = (AddInBase)(withFactory != null
                ? withFactory.Invoke(new object[] { Factory, null })
                : Activator.CreateInstance(addInType, true));
            StartAddIn(addIn);
            return addIn;
        }

        /// <summary>Finds the add-in class (derived from AddInBase) in the assembly and starts it.</summary>
        public AddInBase StartAddIn(Assembly assembly)
        {
            var type = LoadableTypes(assembly).Single(t => IsClassOf<AddInBase>(t));
            return StartAddIn(type);
        }

        /// <summary>The assembly's types that load (under Mono the WPF ones do not).</summary>
        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary>Whether t is a concrete class of T (false for a type that does not load).</summary>
        static bool IsClassOf<T>(Type t)
        {
            try
            {
                return typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface;
            }
            catch (Exception)
            {
                return false;
            }
        }

        void RegisterFormRegionFactories(Assembly assembly)
        {
            foreach (var type in LoadableTypes(assembly).Where(t => IsClassOf<IFormRegionFactory>(t)).ToList())
            {
                try
                {
                    var factory = (IFormRegionFactory)Activator.CreateInstance(type, true);
                    var registration = new FactoryRegistration
                    {
                        Factory = factory,
                        Manifest = factory.Manifest ?? new FormRegionManifest(),
                        MessageClasses = type.GetCustomAttributes(typeof(FormRegionMessageClassAttribute), false)
                            .Cast<FormRegionMessageClassAttribute>().Select(a => a.MessageClass).ToArray()
                    };
                    lock (SyncRoot) formRegionFactories.Add(registration);
                }
                catch (Exception ex) { RecordError(ex); }
            }
        }

        /// <summary>
        /// Closes Outlook: the inspectors close (saving), the explorers close, the add-in gets
        /// Shutdown; `new Application()` no longer attaches to this host.
        /// </summary>
        public void Quit()
        {
            lock (SyncRoot)
            {
                if (!running) return;
                running = false;
            }
            foreach (var inspector in Inspectors.Cast<Inspector>().ToList()) CloseInspector(inspector, OlInspectorClose.olSave);
            foreach (var explorer in Explorers.Cast<Explorer>().ToList()) explorer.Close();
            if (AddIn != null)
            {
                try { AddIn.HostShutdown(); }
                catch (Exception ex) { RecordError(ex); }
            }
            System.Threading.Interlocked.CompareExchange(ref current, null, this);
        }

        public void Dispose() { Quit(); }

        #endregion

        #region Helpers

        /// <summary>Picks from a list by a 1-based number, or by name (case-insensitive); null when there is none.</summary>
        internal static T Pick<T>(IList<T> list, object index, Func<T, string> name) where T : class
        {
            if (index is int || index is short || index is long || index is double)
            {
                int i = Convert.ToInt32(index);
                if (i < 1 || i > list.Count)
                {
                    throw new COMException("Array index out of bounds.", unchecked((int)0x8002000B));
                }
                return list[i - 1];
            }
            var key = index as string;
            if (key != null && name != null) return list.FirstOrDefault(x => string.Equals(name(x), key, StringComparison.OrdinalIgnoreCase));
            return null;
        }

        /// <summary>The file name of a path written with \ or /.</summary>
        internal static string FileNameOf(string path)
        {
            int cut = Math.Max(path.LastIndexOf('\\'), path.LastIndexOf('/'));
            return cut < 0 ? path : path.Substring(cut + 1);
        }

        internal static OlItemType ItemTypeOf(OlDefaultFolders kind)
        {
            switch (kind)
            {
                case OlDefaultFolders.olFolderContacts: return OlItemType.olContactItem;
                case OlDefaultFolders.olFolderCalendar: return OlItemType.olAppointmentItem;
                case OlDefaultFolders.olFolderTasks: return OlItemType.olTaskItem;
                case OlDefaultFolders.olFolderNotes: return OlItemType.olNoteItem;
                case OlDefaultFolders.olFolderJournal: return OlItemType.olJournalItem;
                default: return OlItemType.olMailItem;
            }
        }

        internal static string MessageClassOf(OlItemType type)
        {
            switch (type)
            {
                case OlItemType.olContactItem: return "IPM.Contact";
                case OlItemType.olAppointmentItem: return "IPM.Appointment";
                case OlItemType.olTaskItem: return "IPM.Task";
                case OlItemType.olNoteItem: return "IPM.StickyNote";
                case OlItemType.olJournalItem: return "IPM.Activity";
                case OlItemType.olPostItem: return "IPM.Post";
                case OlItemType.olDistributionListItem: return "IPM.DistList";
                default: return "IPM.Note";
            }
        }

        #endregion
    }
}

// Stand-in for the Outlook interop application objects (Microsoft.Office.Interop.Outlook):
// Application, NameSpace, Store(s), Account(s), Explorer(s), Inspector(s) and Selection. They are
// views on one in-memory Outlook, Stubs.Office.OutlookHost; `new Application()` attaches to the
// host that is running, as a COM client attaches to the running Outlook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Stubs.Office;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        internal readonly OutlookHost Host;

        /// <summary>Connects to the running stand-in Outlook (COMException when none runs).</summary>
        public Application()
        {
            // This stub takes the host that is already running and throws when there is none,
            // unlike Outlook, where creating an Application through COM starts Outlook if it is
            // not running.
            Host = OutlookHost.Current;
            if (Host == null)
            {
                throw new COMException("Outlook is not running (no stand-in Outlook host has been created).", unchecked((int)0x80080005));
            }
        }

        internal Application(OutlookHost host) { Host = host; }

        public OlObjectClass Class { get { return OlObjectClass.olApplication; } }
        public string Name { get { return "Outlook"; } }
        public string Version { get { return Host.Version; } }
        public NameSpace Session { get { return Host.Session; } }
        public Inspectors Inspectors { get { return Host.Inspectors; } }
        public Explorers Explorers { get { return Host.Explorers; } }

        public NameSpace GetNamespace(string Type)
        {
            if (!string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase))
            {
                throw new COMException("Could not complete the operation. One or more parameter values are not valid.", unchecked((int)0x80070057));
            }
            return Host.Session;
        }

        /// <summary>The explorer last activated, or null when no explorer is open.</summary>
        public Explorer ActiveExplorer() { return Host.ActiveExplorer; }

        /// <summary>The inspector last activated, or null when no inspector is open.</summary>
        public Inspector ActiveInspector() { return Host.ActiveInspector; }

        /// <summary>A new, unsaved item (contacts and mails are the kinds this stand-in keeps).</summary>
        public object CreateItem(OlItemType ItemType) { return Host.CreateItem(ItemType, null); }

        /// <summary>Closes the inspectors and explorers and shuts the add-in down.</summary>
        public void Quit() { Host.Quit(); }
    }

    public class NameSpace
    {
        readonly OutlookHost host;
        internal NameSpace(OutlookHost host) { this.host = host; }

        public Application Application { get { return host.Application; } }
        public OlObjectClass Class { get { return OlObjectClass.olNamespace; } }
        public string Type { get { return "MAPI"; } }
        public string CurrentProfileName { get { return host.ProfileName; } }
        public Store DefaultStore { get { return host.DefaultStore; } }
        public Accounts Accounts { get { return new Accounts(host); } }
        public Categories Categories { get { return host.Categories; } }

        /// <summary>The root folders of the stores.</summary>
        public Folders Folders { get { return new Folders(host, null); } }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) { return host.DefaultStore.GetDefaultFolder(FolderType); }

        /// <summary>The item with that id in any store; COMException 0x80040115 when there is none.</summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            // EntryIDStore is ignored and the id is looked up in every store, unlike Outlook,
            // which uses the store id to open the item in that store.
            var item = host.FindItem(EntryIDItem);
            if (item == null)
            {
                throw new COMException("The operation failed. An object could not be found.", unchecked((int)0x80040115));
            }
            return item;
        }
    }

    public class Store
    {
        internal readonly OutlookHost Host;
        internal HostFolder Root;

        internal Store(OutlookHost host, string displayName, string filePath, OlExchangeStoreType type)
        {
            Host = host;
            DisplayName = displayName;
            FilePath = filePath;
            ExchangeStoreType = type;
            // A new random id is made each time a Store is built, so it differs from run to run,
            // unlike Outlook, where a store keeps the same StoreID across sessions.
            StoreID = Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        public OlObjectClass Class { get { return OlObjectClass.olStore; } }
        public string DisplayName { get; private set; }
        public string FilePath { get; private set; }
        public string StoreID { get; private set; }
        public OlExchangeStoreType ExchangeStoreType { get; private set; }
        public NameSpace Session { get { return Host.Session; } }

        public MAPIFolder GetRootFolder() { return Root; }

        /// <summary>The store's folder for that kind (Inbox, Contacts, Deleted Items, ...).</summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            lock (Host.SyncRoot)
            {
                var folder = Root.AllFolders().FirstOrDefault(f => f.DefaultFolderKind == FolderType);
                if (folder == null)
                {
                    throw new COMException("The attempted operation failed. An object could not be found.", unchecked((int)0x8004010F));
                }
                return folder;
            }
        }
    }

    public class Account
    {
        internal Account(NameSpace session, string displayName, string smtpAddress, OlAccountType type, Store store)
        {
            Session = session;
            DisplayName = displayName;
            SmtpAddress = smtpAddress;
            // UserName is a copy of the display name in this stub, unlike Outlook, where it is the
            // account's own user name.
            UserName = displayName;
            AccountType = type;
            DeliveryStore = store;
        }

        public NameSpace Session { get; private set; }
        public string DisplayName { get; private set; }
        public string SmtpAddress { get; private set; }
        public string UserName { get; private set; }
        public OlAccountType AccountType { get; private set; }
        public Store DeliveryStore { get; private set; }
    }

    public class Accounts : IEnumerable
    {
        readonly OutlookHost host;
        internal Accounts(OutlookHost host) { this.host = host; }

        List<Account> Snapshot() { lock (host.SyncRoot) return host.AccountList.ToList(); }
        public int Count { get { return Snapshot().Count; } }
        public Account this[object Index] { get { return OutlookHost.Pick(Snapshot(), Index, a => a.DisplayName); } }
        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }
    }

    /// <summary>The items selected in an explorer (1-based).</summary>
    public class Selection : IEnumerable
    {
        readonly List<object> items;
        internal Selection(List<object> items) { this.items = items; }

        public int Count { get { return items.Count; } }
        public object this[object Index] { get { return OutlookHost.Pick(items, Index, null); } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class Explorer : ExplorerEvents_10_Event
    {
        readonly OutlookHost host;
        MAPIFolder currentFolder;
        readonly List<object> selection = new List<object>();
        ExplorerEvents_10_CloseEventHandler closeHandlers;
        ExplorerEvents_10_ActivateEventHandler activateHandlers;

        internal Explorer(OutlookHost host, MAPIFolder folder)
        {
            this.host = host;
            currentFolder = folder;
        }

        public Application Application { get { return host.Application; } }
        public NameSpace Session { get { return host.Session; } }
        public OlObjectClass Class { get { return OlObjectClass.olExplorer; } }
        public string Caption { get { var f = CurrentFolder; return f == null ? "Outlook" : f.Name + " - Outlook"; } }

        /// <summary>The folder shown; switching clears the selection and raises FolderSwitch.</summary>
        public MAPIFolder CurrentFolder
        {
            get { lock (host.SyncRoot) return currentFolder; }
            set
            {
                lock (host.SyncRoot)
                {
                    currentFolder = value;
                    selection.Clear();
                }
                // Only FolderSwitch and SelectionChange are raised here, with nothing before the
                // switch that could cancel it, unlike Outlook, whose explorer first raises
                // BeforeFolderSwitch and lets a handler keep the old folder.
                host.Raise(FolderSwitch, h => h());
                host.Raise(SelectionChange, h => h());
            }
        }

        /// <summary>A copy of the items selected now.</summary>
        public Selection Selection { get { lock (host.SyncRoot) return new Selection(selection.ToList()); } }

        public void ClearSelection()
        {
            lock (host.SyncRoot) selection.Clear();
            host.Raise(SelectionChange, h => h());
        }

        public void AddToSelection(object Item)
        {
            lock (host.SyncRoot)
            {
                if (!selection.Contains(Item)) selection.Add(Item);
            }
            host.Raise(SelectionChange, h => h());
        }

        public void Activate()
        {
            host.ActivateExplorer(this);
            host.Raise(activateHandlers, h => h());
        }

        /// <summary>Closes the window; Outlook keeps running without it.</summary>
        public void Close()
        {
            host.Raise(closeHandlers, h => h());
            host.RemoveExplorer(this);
        }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;

        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close
        {
            add { lock (host.SyncRoot) closeHandlers += value; }
            remove { lock (host.SyncRoot) closeHandlers -= value; }
        }

        event ExplorerEvents_10_ActivateEventHandler ExplorerEvents_10_Event.Activate
        {
            add { lock (host.SyncRoot) activateHandlers += value; }
            remove { lock (host.SyncRoot) activateHandlers -= value; }
        }
    }

    public class Explorers : IEnumerable
    {
        readonly OutlookHost host;
        internal Explorers(OutlookHost host) { this.host = host; }

        List<Explorer> Snapshot() { lock (host.SyncRoot) return host.ExplorerList.ToList(); }
        public int Count { get { return Snapshot().Count; } }
        public Explorer this[object Index] { get { return OutlookHost.Pick(Snapshot(), Index, null); } }
        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }
    }

    public class Inspector : InspectorEvents_10_Event
    {
        readonly OutlookHost host;
        OlWindowState windowState = OlWindowState.olNormalWindow;
        InspectorEvents_10_CloseEventHandler closeHandlers;
        InspectorEvents_10_ActivateEventHandler activateHandlers;
        internal bool IsOpen;
        internal readonly List<Microsoft.Office.Tools.Outlook.IFormRegion> FormRegions = new List<Microsoft.Office.Tools.Outlook.IFormRegion>();

        internal Inspector(OutlookHost host, object item)
        {
            this.host = host;
            CurrentItem = item;
        }

        public Application Application { get { return host.Application; } }
        public NameSpace Session { get { return host.Session; } }
        public OlObjectClass Class { get { return OlObjectClass.olInspector; } }
        public object CurrentItem { get; private set; }
        public string Caption { get { var item = CurrentItem as _ItemCommon; return (item == null ? "" : item.Subject) + " - Outlook"; } }

        /// <summary>Maximising or minimising raises BeforeMaximize/BeforeMinimize, which may cancel it.</summary>
        public OlWindowState WindowState
        {
            get { lock (host.SyncRoot) return windowState; }
            set
            {
                bool cancel = false;
                if (value == OlWindowState.olMaximized) host.Raise(BeforeMaximize, h => h(ref cancel));
                if (value == OlWindowState.olMinimized) host.Raise(BeforeMinimize, h => h(ref cancel));
                if (!cancel)
                {
                    lock (host.SyncRoot) windowState = value;
                }
            }
        }

        /// <summary>Shows the inspector (opens it when it is not open yet).</summary>
        public void Display(object Modal = null) { host.ShowInspector(this); }

        public void Activate()
        {
            host.ActivateInspector(this);
            host.Raise(activateHandlers, h => h());
        }

        /// <summary>Closes the window: the item's Close event (cancelable), save or discard, FormRegionClosed, Close.</summary>
        public void Close(OlInspectorClose SaveMode) { host.CloseInspector(this, SaveMode); }

        /// <summary>Shows another page of the form (raises PageChange).</summary>
        public void SetCurrentFormPage(string PageName)
        {
            string page = PageName;
            host.Raise(PageChange, h => h(ref page));
        }

        internal void RaiseDeactivate() { host.Raise(Deactivate, h => h()); }
        internal void RaiseClose() { host.Raise(closeHandlers, h => h()); }

        public event InspectorEvents_10_DeactivateEventHandler Deactivate;
        public event InspectorEvents_10_BeforeMaximizeEventHandler BeforeMaximize;
        public event InspectorEvents_10_BeforeMinimizeEventHandler BeforeMinimize;
        /// <summary>
        /// BeforeMove and BeforeSize are never raised, because nothing in this class moves or
        /// resizes the window, unlike Outlook, which raises them when the inspector is moved or
        /// resized.
        /// </summary>
        public event InspectorEvents_10_BeforeMoveEventHandler BeforeMove;
        public event InspectorEvents_10_BeforeSizeEventHandler BeforeSize;
        public event InspectorEvents_10_PageChangeEventHandler PageChange;

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { lock (host.SyncRoot) closeHandlers += value; }
            remove { lock (host.SyncRoot) closeHandlers -= value; }
        }

        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate
        {
            add { lock (host.SyncRoot) activateHandlers += value; }
            remove { lock (host.SyncRoot) activateHandlers -= value; }
        }
    }

    public class Inspectors : IEnumerable
    {
        readonly OutlookHost host;
        internal Inspectors(OutlookHost host) { this.host = host; }

        List<Inspector> Snapshot() { lock (host.SyncRoot) return host.InspectorList.ToList(); }
        public int Count { get { return Snapshot().Count; } }
        public Inspector this[object Index] { get { return OutlookHost.Pick(Snapshot(), Index, null); } }
        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }

        public event InspectorsEvents_NewInspectorEventHandler NewInspector
        {
            add { lock (host.SyncRoot) host.NewInspectorHandlers += value; }
            remove { lock (host.SyncRoot) host.NewInspectorHandlers -= value; }
        }
    }

    /// <summary>The form region Outlook hands to a form-region factory: its inspector and item.</summary>
    public class FormRegion
    {
        internal FormRegion(Inspector inspector, object item, string internalName)
        {
            Inspector = inspector;
            Item = item;
            InternalName = internalName;
        }

        public Inspector Inspector { get; private set; }
        public object Item { get; private set; }
        public object Parent { get { return Inspector; } }
        public string InternalName { get; private set; }
    }

    /// <summary>Describes a form (its name and message class).</summary>
    public class FormDescription
    {
        public string Name { get; set; }
        public string MessageClass { get; set; }
    }
}

// Stand-in for the Outlook interop view types (Microsoft.Office.Interop.Outlook): a folder's views
// (View, TableView with its columns ViewFields/ViewField) and OlViewType. Each stand-in folder has
// one table view, "List", showing the columns its item type shows by default.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Stubs.Office;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlViewType
    {
        olTableView = 0,
        olCardView = 1,
        olCalendarView = 2,
        olIconView = 3,
        olTimelineView = 4,
        olBusinessCardView = 5,
        olDailyTaskListView = 6,
        olPeopleView = 7
    }

    public class View
    {
        internal readonly OutlookHost Host;
        int savedCount;

        internal View(OutlookHost host, object parent, string name, OlViewType viewType)
        {
            Host = host;
            Parent = parent;
            Name = name;
            ViewType = viewType;
        }

        public object Parent { get; private set; }
        public string Name { get; set; }
        public OlViewType ViewType { get; private set; }
        /// <summary>How many times the view was saved (the stand-in keeps views in memory only).</summary>
        internal int SavedCount { get { lock (Host.SyncRoot) return savedCount; } }

        /// <summary>
        /// Save only counts the call, and nothing is persisted. Outlook stores the view with its
        /// folder.
        /// </summary>
        public void Save() { lock (Host.SyncRoot) savedCount++; }
        /// <summary>
        /// Apply does nothing here. In Outlook it shows the view in the current explorer.
        /// </summary>
        public void Apply() { }
    }

    public class TableView : View
    {
        internal TableView(OutlookHost host, object parent, string name, IEnumerable<string> columns) : base(host, parent, name, OlViewType.olTableView)
        {
            ViewFields = new ViewFields(host);
            foreach (var column in columns) ViewFields.Add(column);
        }

        public ViewFields ViewFields { get; private set; }
    }

    public class ViewField
    {
        internal ViewField(string name) { ViewXMLSchemaName = name; }
        /// <summary>The column's property name as given to ViewFields.Add.</summary>
        public string ViewXMLSchemaName { get; private set; }
    }

    public class ViewFields : IEnumerable
    {
        readonly OutlookHost host;
        readonly List<ViewField> list = new List<ViewField>();

        internal ViewFields(OutlookHost host) { this.host = host; }

        List<ViewField> Snapshot() { lock (host.SyncRoot) return list.ToList(); }
        public int Count { get { return Snapshot().Count; } }
        public ViewField this[object Index] { get { return OutlookHost.Pick(Snapshot(), Index, f => f.ViewXMLSchemaName); } }
        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }

        /// <summary>Adds the column (an existing one of that name is returned).</summary>
        public ViewField Add(string PropertyName)
        {
            lock (host.SyncRoot)
            {
                var field = list.FirstOrDefault(f => string.Equals(f.ViewXMLSchemaName, PropertyName, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                {
                    field = new ViewField(PropertyName);
                    list.Add(field);
                }
                return field;
            }
        }

        public void Remove(object Index)
        {
            var field = this[Index];
            if (field != null)
            {
                lock (host.SyncRoot) list.Remove(field);
            }
        }
    }

    public class Views : IEnumerable
    {
        readonly OutlookHost host;
        internal readonly List<View> List = new List<View>();

        internal Views(OutlookHost host) { this.host = host; }

        List<View> Snapshot() { lock (host.SyncRoot) return List.ToList(); }
        public int Count { get { return Snapshot().Count; } }
        public View this[object Index] { get { return OutlookHost.Pick(Snapshot(), Index, v => v.Name); } }
        public IEnumerator GetEnumerator() { return Snapshot().GetEnumerator(); }
    }
}

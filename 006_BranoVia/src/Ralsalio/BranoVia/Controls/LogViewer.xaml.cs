using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;

using System.Web;
using System.Security.Principal;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NLog;

using Ralsalio.Web;
using Ralsalio.Sql;

using Ralsalio.Controls;

namespace Ralsalio.BranoVia.Controls
{
    /// <summary>
    /// This user control watches a log file for changes and displays new entries to allow
    /// developers to see what's going on (via a great filterable GUI)
    /// </summary>
    public partial class LogViewer : UserControl
    {
        /// <summary>
        /// Holds the rows shown in the grid, keyed by RowId so Merge can update existing rows in
        /// place.
        /// </summary>
        private DataTable Log = new DataTable();

        /// <summary>
        /// Use to enable or disable the timer
        /// </summary>
        public bool IsTimerEnabled { get { return LogViewerTimer.IsEnabled; } set { LogViewerTimer.IsEnabled = value; } }

        /// <summary>
        /// Whether or not to filter based on application
        /// </summary>
        public string Application { get; set; }

        /// <summary>
        /// Whether or not to filter based on logger prefix (i.e. Ralsalio.BranoVia.)
        /// </summary>
        public string LoggerPrefix { get; set; }

        /// <summary>
        /// Whether or not to filter based on user action prefix (i.e. Request)
        /// </summary>
        public string UserActionPrefix { get; set; }

        /// <summary>
        /// Log level to show
        /// </summary>
        public int LogLevel { get; set; }

        /// <summary>
        /// Shows advanced column(s)
        /// </summary>
        public bool Advanced { get; set; }

        // Data grid timer for logging updates
        private DispatcherTimer LogViewerTimer = new DispatcherTimer();

        public LogViewer()
        {
            InitializeComponent();
            if (!WpfUtil.IsInDesignMode)
            {
                // Initialise viewer timer
                LogViewerTimer.Tick += LogViewerTimer_Tick;
                // The grid is refreshed every 2 seconds once the timer is enabled, which starts
                // disabled.
                LogViewerTimer.Interval = new TimeSpan(0, 0, 2);
                LogViewerTimer.IsEnabled = false;

                // Initialise database
                InitialiseDatabase();

                // Set grid
                SetTableSchema(Log);
                Output.ItemsSource = Log.DefaultView;
                // The sort uses the name "timestamp" while the column is "Timestamp"; rows are
                // also already ordered newest first by Update.
                Output.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("timestamp", System.ComponentModel.ListSortDirection.Descending));
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Defaults only when no host has set the filters yet: the Log window sets them before
            // this control is loaded (on showing), and they must stay for its later refreshes.
            if (!WpfUtil.IsInDesignMode && Application == null)
            {
                Application = "";
                LoggerPrefix = "Ralsalio.BranoVia.";
                Advanced = false;
                // Shows levels 1 to 3, which are ERROR, WARN and INFO according to IntLogLevel.
                LogLevel = 3;
            }
        }

        private void Lockdown()
        {
            if (Advanced)
            {
                loggerColumn.Visibility = Visibility.Visible;
                methodColumn.Visibility = Visibility.Visible;
            }
            else
            {
                loggerColumn.Visibility = Visibility.Collapsed;
                methodColumn.Visibility = Visibility.Collapsed;
            }
        }

        private void InitialiseDatabase()
        {
            // Clear log table
            Log.Clear();
        }

        public void CheckLogTarget()
        {
        }

        private void SetTableSchema(DataTable Table)
        {
            DataColumn RowId = new DataColumn("RowId", typeof(string));
            DataColumn Timestamp = new DataColumn("Timestamp", typeof(DateTime));
            DataColumn Application = new DataColumn("Application", typeof(string));
            DataColumn LogLevel = new DataColumn("LogLevel", typeof(string));
            DataColumn Logger = new DataColumn("Logger", typeof(string));
            DataColumn Source = new DataColumn("Source", typeof(string));
            DataColumn Method = new DataColumn("Method", typeof(string));
            DataColumn UserAction = new DataColumn("UserAction", typeof(string));
            DataColumn Message = new DataColumn("Message", typeof(string));
            DataColumn Exception = new DataColumn("Exception", typeof(string));
            Table.Columns.Add(RowId);
            Table.Columns.Add(Timestamp);
            Table.Columns.Add(Application);
            Table.Columns.Add(LogLevel);
            Table.Columns.Add(Logger);
            Table.Columns.Add(Source);
            Table.Columns.Add(Method);
            Table.Columns.Add(UserAction);
            Table.Columns.Add(Message);
            Table.Columns.Add(Exception);
            Table.TableName = "Log";
            // RowId is the primary key, which Merge relies on to match incoming rows with existing
            // ones.
            Table.PrimaryKey = new DataColumn[] { RowId };
        }

        /// <summary>
        /// Lower numbers are more severe; any unknown level maps to 5, so it is shown only when
        /// LogLevel is 5 or more.
        /// </summary>
        private int IntLogLevel(string LogLevel)
        {
            if (LogLevel == "ERROR") { return 1; }
            if (LogLevel == "WARN") { return 2; }
            if (LogLevel == "INFO") { return 3; }
            if (LogLevel == "DEBUG") { return 4; }
            return 5;
        }

        public void Update()
        {
            // Lock down
            Lockdown();

            // Load JSON and update log table
            string Json = File.ReadAllText(Env.MasterLogPath);
            if (Json == "") 
            { 
                return; 
            }

            // The log file holds comma-separated JSON objects with no enclosing brackets, so they
            // are wrapped to parse as one array.
            JArray Lines = JArray.Parse(string.Format("[{0}]", Json));

            // Get latest 200 lines added
            var Latest = from Line in Lines.Children()
                         where (Application == "" || Line["Application"].Value<string>() == Application) &&
                               (string.IsNullOrEmpty(UserActionPrefix) || Line["UserAction"].Value<string>().StartsWith(UserActionPrefix) || 
                                                          Line["LogLevel"].Value<string>() == "ERROR") && 
                               IntLogLevel(Line["LogLevel"].Value<string>()) <= LogLevel
                         orderby Line["Timestamp"].Value<DateTime>() descending
                         select new
                         {
                             Guid = Line["Guid"].Value<string>(), 
                             Timestamp = Line["Timestamp"].Value<DateTime>(),
                             Application = Line["Application"].Value<string>(),
                             LogLevel = Line["LogLevel"].Value<string>(),
                             Logger = Line["Logger"].Value<string>(),
                             Source = Line["Source"].Value<string>(),
                             Method = Line["Method"].Value<string>(),
                             UserAction = Line["UserAction"].Value<string>(),
                             Message = Line["Message"].Value<string>(),
                             Exception = Line["Exception"].Value<string>()
                         };
            // Only the 200 newest matching entries are kept; older ones drop out of the grid.
            var Results = Latest.Take(200);

            // New table
            DataTable Incoming = new DataTable();
            SetTableSchema(Incoming);
            foreach (var Row in Results)
            {
                var NewRow = Incoming.NewRow();
                NewRow["RowID"] = Row.Guid;
                NewRow["Timestamp"] = Row.Timestamp;
                NewRow["Application"] = Row.Application;
                NewRow["LogLevel"] = Row.LogLevel;
                NewRow["Logger"] = Row.Logger;
                NewRow["Source"] = Row.Source;
                NewRow["Method"] = Row.Method;
                NewRow["UserAction"] = Row.UserAction;
                NewRow["Message"] = Row.Message;
                NewRow["Exception"] = Row.Exception;
                Incoming.Rows.Add(NewRow);
            }

            // Remove any old and add any new
            bool Changed = false;
            DataRow[] Select;
            foreach (DataRow NewRow in Incoming.Rows)
            {
                // Stops at the first incoming row that is missing from the table, which is enough
                // to know a merge is needed.
                Select = Log.Select(string.Format("RowId = '{0}'", NewRow["RowId"].ToString()));
                if (Select.Length == 0)
                {
                    Changed = true;
                    break;
                }
            }

            // Remove any gone (most recent - so will often scroll off screen)
            System.Collections.Generic.List<string> List = new System.Collections.Generic.List<string>();
            foreach (DataRow OldRow in Log.Rows)
            {
                // Rows no longer among the newest 200 are gathered as filter clauses for deletion.
                Select = Incoming.Select(string.Format("RowId = '{0}'", OldRow["RowId"].ToString()));
                if (Select.Length == 0)
                {
                    List.Add(string.Format("RowId = '{0}'", OldRow["RowId"].ToString()));
                }
            }

            // Check for any changes before we forcibly update
            DataRow[] Deletes;
            if (Changed || List.Count > 0)
            { 
                // Nothing is touched unless a row was added or dropped, which avoids refreshing
                // the grid on every tick.
                Log.Merge(Incoming);
                if (List.Count > 0)
                {
                    // The clauses are joined with OR, so a single Select finds every row to
                    // remove.
                    Deletes = Log.Select(string.Join(" OR ", List));
                    foreach (DataRow Row in Deletes)
                    {
                        Row.Delete();
                    }
                    Log.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Code to run when log timer ticks
        /// </summary>
        void LogViewerTimer_Tick(object sender, EventArgs e)
        {
            // Update with latest log
            Update();
        }
    }
}

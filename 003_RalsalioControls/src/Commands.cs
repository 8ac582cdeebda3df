using System.Windows.Input;

namespace Ralsalio.Controls
{
    /// <summary>
    /// The routed commands that the controls raise and the windows of Plus, the Outlook add-in and the
    /// Agent handle. The parameter each one carries is noted beside it.
    /// </summary>
    public static class Commands
    {
        #region Card viewer

        /// <summary>Parameter: the BindingMeta of the address to show on the map.</summary>
        public static readonly RoutedUICommand ShowMap = new RoutedUICommand("Show Map", "ShowMap", typeof(Commands));

        /// <summary>Parameter: the element to scroll into view in the details pane.</summary>
        public static readonly RoutedUICommand Scroll = new RoutedUICommand("Scroll", "Scroll", typeof(Commands));

        /// <summary>Parameter: the CardImage whose link is followed.</summary>
        public static readonly RoutedUICommand Go = new RoutedUICommand("Go", "Go", typeof(Commands));

        /// <summary>Parameter: true shows the notes editor in the dynamic pane, false closes it.</summary>
        public static readonly RoutedUICommand ShowNotes = new RoutedUICommand("Notes", "ShowNotes", typeof(Commands));

        /// <summary>Parameter: true shows the tags editor in the dynamic pane, false closes it.</summary>
        public static readonly RoutedUICommand ShowTags = new RoutedUICommand("Tags", "ShowTags", typeof(Commands));

        /// <summary>Parameter: true shows the task editor in the dynamic pane, false closes it.</summary>
        public static readonly RoutedUICommand ShowTask = new RoutedUICommand("Task", "ShowTask", typeof(Commands));

        /// <summary>Parameter: whether the notes editor is showing (sets the notes toggles).</summary>
        public static readonly RoutedUICommand NotesShowing = new RoutedUICommand("Notes Showing", "NotesShowing", typeof(Commands));

        /// <summary>Parameter: the TaskAction that ended the notes edit.</summary>
        public static readonly RoutedUICommand NotesComplete = new RoutedUICommand("Notes Complete", "NotesComplete", typeof(Commands));

        /// <summary>Parameter: the TaskAction that ended the tags edit.</summary>
        public static readonly RoutedUICommand TagsComplete = new RoutedUICommand("Tags Complete", "TagsComplete", typeof(Commands));

        /// <summary>Parameter: the TaskAction that ended the task edit (Save, SaveAndClose, Delete, Cancel).</summary>
        public static readonly RoutedUICommand TaskComplete = new RoutedUICommand("Task Complete", "TaskComplete", typeof(Commands));

        /// <summary>Opens the report view of the card code panel.</summary>
        public static readonly RoutedUICommand ReportCard = new RoutedUICommand("Report Card", "ReportCard", typeof(Commands));

        /// <summary>Closes the report view of the card code panel.</summary>
        public static readonly RoutedUICommand ReportCardClosed = new RoutedUICommand("Close Report", "ReportCardClosed", typeof(Commands));

        /// <summary>Sends the card report.</summary>
        public static readonly RoutedUICommand Send = new RoutedUICommand("Send", "Send", typeof(Commands));

        #endregion

        #region Tasks

        /// <summary>Raised from inside a row of the tasks list; opens that row's task editor.</summary>
        public static readonly RoutedUICommand EditTask = new RoutedUICommand("Edit Task", "EditTask", typeof(Commands));

        /// <summary>Parameter: the Tasks control, which flips the preview, or none, which reapplies it.</summary>
        public static readonly RoutedUICommand TogglePreview = new RoutedUICommand("Preview", "TogglePreview", typeof(Commands));

        public static readonly RoutedUICommand ResetDimensions = new RoutedUICommand("Reset", "ResetDimensions", typeof(Commands));

        #endregion

        #region Windows (handled by the hosts)

        /// <summary>Parameter: the Meta that was saved.</summary>
        public static readonly RoutedUICommand HaveMeta = new RoutedUICommand("Have Meta", "HaveMeta", typeof(Commands));

        /// <summary>Parameter: the CardEx that was loaded.</summary>
        public static readonly RoutedUICommand HaveCardEx = new RoutedUICommand("Have CardEx", "HaveCardEx", typeof(Commands));

        /// <summary>Parameter: a List&lt;string&gt; of the short codes whose meta changed.</summary>
        public static readonly RoutedUICommand CardsUpdated = new RoutedUICommand("Cards Updated", "CardsUpdated", typeof(Commands));

        /// <summary>Parameter: the card to open (its short code in Plus's card window, the Base in the lists).</summary>
        public static readonly RoutedUICommand OpenCard = new RoutedUICommand("Open Card", "OpenCard", typeof(Commands));

        /// <summary>Parameter: the message to show in the host's info bar.</summary>
        public static readonly RoutedUICommand Toast = new RoutedUICommand("Toast", "Toast", typeof(Commands));

        /// <summary>Clears the host's info bar.</summary>
        public static readonly RoutedUICommand Clear = new RoutedUICommand("Clear", "Clear", typeof(Commands));

        /// <summary>
        /// Closes the host dialog. It is the application Close command, so hosts binding either name
        /// receive it.
        /// </summary>
        public static readonly RoutedUICommand Close = ApplicationCommands.Close;

        public static readonly RoutedUICommand LogIn = new RoutedUICommand("Log In", "LogIn", typeof(Commands));

        public static readonly RoutedUICommand LogOut = new RoutedUICommand("Log Out", "LogOut", typeof(Commands));

        public static readonly RoutedUICommand SignUp = new RoutedUICommand("Sign Up", "SignUp", typeof(Commands));

        public static readonly RoutedUICommand AgentCheck = new RoutedUICommand("Start Agent", "AgentCheck", typeof(Commands));

        /// <summary>Parameter: the action text of the info bar's button, e.g. "Log In" or "Start Agent".</summary>
        public static readonly RoutedUICommand InfoBarAction = new RoutedUICommand("Info Bar Action", "InfoBarAction", typeof(Commands));

        public static readonly RoutedUICommand Search = new RoutedUICommand("Search", "Search", typeof(Commands));

        /// <summary>Parameter: the help context, or none.</summary>
        public static readonly RoutedUICommand Help = new RoutedUICommand("Help", "Help", typeof(Commands));

        /// <summary>Parameter: the card to select in the gallery, or none.</summary>
        public static readonly RoutedUICommand Home = new RoutedUICommand("Home", "Home", typeof(Commands));

        public static readonly RoutedUICommand GoToPage = new RoutedUICommand("Go To Page", "GoToPage", typeof(Commands));

        /// <summary>Parameter: the search text for the directory, or none.</summary>
        public static readonly RoutedUICommand OpenDirectory = new RoutedUICommand("Directory", "OpenDirectory", typeof(Commands));

        public static readonly RoutedUICommand OpenDownloads = new RoutedUICommand("Downloads", "OpenDownloads", typeof(Commands));

        public static readonly RoutedUICommand OpenTasks = new RoutedUICommand("Tasks", "OpenTasks", typeof(Commands));

        #endregion
    }
}

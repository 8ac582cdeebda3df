using NLog;

namespace Ralsalio
{
    /// <summary>
    /// Logging helpers shared by all applications.
    /// </summary>
    public static class LogUtil
    {
        /// <summary>
        /// Logs Message through Log, tagged with the event property "UserAction" (e.g.
        /// "User.Card.Add.File") that the master log writes and the agent's log viewer filters on.
        /// </summary>
        public static void LogUserAction(Logger Log, LogLevel Level, string UserAction, string Message)
        {
            LogEventInfo Event = new LogEventInfo(Level, Log.Name, Message);
            Event.Properties["UserAction"] = UserAction;
            // The wrapper type keeps the caller (not this method) as the logged call site.
            Log.Log(typeof(LogUtil), Event);
        }
    }
}

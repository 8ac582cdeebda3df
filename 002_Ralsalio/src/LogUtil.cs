using System.Collections.Generic;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;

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

        /// <summary>
        /// Every log event goes to Env.MasterLogPath as one JSON object followed by a comma (the Log viewer reads
        /// the file as "[" + text + "]"), with the fields the viewer shows and filters on.
        /// </summary>
        public static void ConfigureLogging(string Application)
        {
            var Json = new JsonLayout();
            var Fields = new Dictionary<string, string>
            {
                { "Guid", "${guid}" },
                { "Timestamp", "${date:format=o}" },
                { "Application", Application },
                { "LogLevel", "${level:uppercase=true}" },
                { "Logger", "${logger}" },
                { "Source", "${callsite:methodName=false}" },
                { "Method", "${callsite:className=false}" },
                { "UserAction", "${event-properties:item=UserAction}" },
                { "Message", "${message}" },
                { "Exception", "${exception:format=tostring}" }
            };
            foreach (var Field in Fields) { Json.Attributes.Add(new JsonAttribute(Field.Key, Field.Value) { IncludeEmptyValue = true }); }

            var Entry = new CompoundLayout();
            Entry.Layouts.Add(Json);
            Entry.Layouts.Add(new SimpleLayout(","));

            var Config = new LoggingConfiguration();
            var Master = new FileTarget("Master") { FileName = Env.MasterLogPath, Layout = Entry };
            Config.AddTarget(Master);
            Config.AddRule(LogLevel.Debug, LogLevel.Fatal, Master);
            LogManager.Configuration = Config;
        }
    }
}

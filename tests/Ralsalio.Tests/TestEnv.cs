using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Quartz;
using Quartz.Impl;

namespace Ralsalio.Tests
{
    /// <summary>
    /// Points the profile folders (Env.ProfileFolder and everything under it) at a new temporary folder before any test
    /// touches them: under Mono, LocalApplicationData follows XDG_DATA_HOME.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string Root;

        static TestEnv()
        {
            Root = Path.Combine(Path.GetTempPath(), "ralsalio-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
            Env.CheckFolders();
        }

        public static void Init() { }

        /// <summary>Closes the shared database and removes its file, so the next use starts a new one.</summary>
        public static void NewSharedDatabase()
        {
            SqlUtil.DisposeSharedDatabase();
            foreach (var Suffix in new[] { "", "-wal", "-shm" })
            {
                File.Delete(Env.RalsalioDatabasePath.Replace('\\', '/') + Suffix);
            }
        }

        /// <summary>A new empty folder below the test root.</summary>
        public static string NewFolder(string Name)
        {
            var folder = Path.Combine(Root, Name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The scheduler a QuartzScheduler made under this name (the factory hands back the named one).</summary>
        public static IScheduler Scheduler(string Name)
        {
            return new StdSchedulerFactory(new NameValueCollection { { "quartz.scheduler.instanceName", Name } }).GetScheduler();
        }

        /// <summary>Polls Condition until it holds or Milliseconds have passed; says whether it held.</summary>
        public static bool WaitFor(Func<bool> Condition, int Milliseconds = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (!Condition())
            {
                if (watch.ElapsedMilliseconds > Milliseconds) { return false; }
                Thread.Sleep(25);
            }
            return true;
        }
    }
}

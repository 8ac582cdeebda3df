using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Shell;
using NLog;
using Ralsalio.BranoVia.Windows;
using Ralsalio.Settings;
using Ralsalio.Web;
using TaskStatus = Ralsalio.Card.TaskStatus;

namespace Ralsalio.BranoVia
{
    /// <summary>
    /// The Agent: a single-instance tray program. The hidden Tasks window is its main window and holds the tray
    /// icon; it ends only through Shutdown (Tasks.Quit, AgentService.Exit). It signs in with the stored
    /// credentials, runs the scheduled jobs of Env.AgentJobFilePath and serves Plus on the named pipe of
    /// IAgentService.
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Argument that opens the Tasks window (sent by Plus).
        /// </summary>
        private const string TasksArgument = "Tasks";

        /// <summary>
        /// The Agent's scheduler; null until InitialiseScheduler.
        /// </summary>
        public static QuartzScheduler Scheduler { get; private set; }

        private ServiceHost AgentHost;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Env.CheckFolders();
            LogUtil.ConfigureLogging(Env.RalsalioAgentPath);
            About.Current = new About { AssemblyTitle = Product.AgentR, AssemblyCompany = Product.CompanyName, AssemblyVersion = typeof(App).Assembly.GetName().Version.ToString() };
            Log.Info(string.Format("{0} started", Product.AgentR));

            PlaceJobFile();

            // The first window becomes MainWindow; it stays hidden and holds the tray icon
            Tasks.CreateDefault();
            Tasks.Default.BalloonTip_AgentStarted();

            OpenHost();

            if (e.Args.Contains(TasksArgument)) { Tasks.ShowDefault(TaskStatus.Any); }

            // With stored credentials: run the jobs, then sign in (as AgentService.LogIn does when Plus signs in)
            Task.Factory.StartNew(() =>
            {
                UserSettings.Load(SqlUtil.SharedDatabase);
                if (UserSettings.CredentialsSet)
                {
                    InitialiseScheduler();
                    StartScheduler();
                    try { NetUtil.LogIn(SqlUtil.SharedDatabase, false); }
                    catch (Exception Ex) { Log.ErrorException(Ex.Message, Ex); }
                }
                Dispatcher.Invoke(new Action(() => { if (Tasks.Default != null) { Tasks.Default.LoggedIn(Service.LoggedIn); } }));
            });
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (Scheduler != null && Scheduler.Status != QuartzSchedulerStatus.Shutdown) { StopScheduler(false); }

            if (AgentHost != null)
            {
                try { AgentHost.Close(); }
                catch (Exception Ex) { Log.WarnException(Ex.Message, Ex); AgentHost.Abort(); }
            }

            SqlUtil.DisposeSharedDatabase();
            Log.Info(string.Format("{0} stopped", Product.AgentR));
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The tray program keeps running; the error goes to the log
            Log.ErrorException(e.Exception.Message, e.Exception);
            e.Handled = true;
        }

        /// <summary>
        /// A later launch: "Tasks" opens the Tasks window.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (args.Skip(1).Contains(TasksArgument)) { Tasks.ShowDefault(TaskStatus.Any); }
            return true;
        }

        /// <summary>
        /// A new scheduler holding the jobs of Env.AgentJobFilePath (a shut-down one cannot start again).
        /// </summary>
        public void InitialiseScheduler()
        {
            Scheduler = new QuartzScheduler(Env.RalsalioAgentPath, Env.AgentJobFilePath);
        }

        public void StartScheduler()
        {
            Scheduler.Start();
        }

        public void StopScheduler(bool WaitForJobs)
        {
            Scheduler.Stop(WaitForJobs);
        }

        /// <summary>
        /// The job file shipped beside the Agent goes to Env.AgentJobFilePath when none is there.
        /// </summary>
        private static void PlaceJobFile()
        {
            string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Agent Jobs.xml");
            if (!File.Exists(Env.AgentJobFilePath) && File.Exists(Shipped))
            {
                File.Copy(Shipped, Env.AgentJobFilePath);
            }
        }

        /// <summary>
        /// The IAgentService host on the named pipe that Plus dials. Opened on this (UI) thread, so calls run on it.
        /// </summary>
        private void OpenHost()
        {
            try
            {
                var IpcSettings = new Ralsalio.Ipc.Settings(BranoVia.Properties.Settings.Default.Agent_ServiceName, Process.GetCurrentProcess().SessionId);
                AgentHost = new ServiceHost(typeof(Ipc.AgentService));
                AgentHost.AddServiceEndpoint(typeof(Ralsalio.Ipc.IAgentService), new NetNamedPipeBinding(), IpcSettings.NamedPipe);
                AgentHost.Open();
            }
            catch (Exception Ex)
            {
                Log.ErrorException(string.Format("Cannot open the {0} service: {1}", Env.RalsalioAgentPath, Ex.Message), Ex);
            }
        }
    }
}

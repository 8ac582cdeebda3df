using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Shell;
using NLog;
using Ralsalio.Card;

namespace Ralsalio.Plus
{
    /// <summary>
    /// Interaction logic for App.xaml: opens the window the arguments ask for (at start and for
    /// later launches), joins Plus to the Agent and serves the Agent's notices over IPC.
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Named-pipe host of PlusService, which the Agent's PlusClient dials.
        /// </summary>
        private ServiceHost PlusHost;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Ralsalio.Plus.Properties.Settings Settings = Ralsalio.Plus.Properties.Settings.Default;
            int SessionId = Process.GetCurrentProcess().SessionId;

            Env.CheckFolders();
            LogUtil.ConfigureLogging(Env.RalsalioPlusPath);

            // The stored credentials decide the log-in state the windows show and whether Agent
            // may be started.
            Ralsalio.Settings.UserSettings.Load(SqlUtil.SharedDatabase);

            About.Current = new About { AssemblyTitle = Product.PlusR, AssemblyCompany = Product.CompanyName, AssemblyVersion = typeof(App).Assembly.GetName().Version.ToString() };

            AppUtil.Agent = new AppUtil(new Ralsalio.Ipc.Settings(Settings.Agent_ServiceName, SessionId) { ProcessName = Env.RalsalioAgentPath });

            try
            {
                PlusHost = new ServiceHost(typeof(Ipc.PlusService));
                // PlusService queues its work to the dispatcher itself, so calls are not held for
                // the UI thread (which may be waiting on the Agent).
                PlusHost.Description.Behaviors.Find<ServiceBehaviorAttribute>().UseSynchronizationContext = false;
                PlusHost.AddServiceEndpoint(typeof(Ralsalio.Ipc.IPlusService), new NetNamedPipeBinding(), new Ralsalio.Ipc.Settings(Settings.Plus_ServiceName, SessionId).NamedPipe);
                PlusHost.Open();
            }
            catch (CommunicationException Bummer)
            {
                Log.WarnException("Could not open the Plus service for Agent", Bummer);
            }

            Open(e.Args);

            // Nothing to show (e.g. the directory opens in the browser): Plus ends.
            if (Windows.Count == 0)
                Shutdown();
        }

        /// <summary>
        /// A later launch of Plus handed over its command line (its own path first).
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            Open(args.Skip(1).ToList());

            return true;
        }

        private void Open(IList<string> Args)
        {
            switch (StartArguments.Window(Args))
            {
                case StartWindow.Search:
                    Ralsalio.Plus.Windows.Search.ShowDefault();
                    break;
                case StartWindow.Directory:
                    Ralsalio.Plus.Windows.Directory.ShowDefault(null);
                    break;
                case StartWindow.CardFile:
                    Ralsalio.Plus.Windows.Card.OpenFile(Args[0]);
                    break;
                case StartWindow.Card:
                    Ralsalio.Plus.Windows.Card.Open(Args[0]);
                    break;
                default:
                    Ralsalio.Plus.Windows.Gallery.ShowDefault(null);
                    break;
            }
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.ErrorException("Unhandled exception", e.Exception);
            MessageBox.Show(e.Exception.Message, Product.PlusR, MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;

            if (Windows.Count == 0)
                Shutdown();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (PlusHost != null)
            {
                try
                {
                    PlusHost.Close();
                }
                catch (CommunicationException)
                {
                    PlusHost.Abort();
                }
            }

            SqlUtil.DisposeSharedDatabase();
        }

        /// <summary>
        /// Called as each main window closes: when it is the last one and Agent runs, the user is
        /// asked whether to shut Agent down as well.
        /// </summary>
        public static void ShutdownAgent(CancelEventArgs e)
        {
            if (e.Cancel || AppUtil.Agent == null)
                return;

            // The closing window is still in the list.
            int MainWindows = Current.Windows.OfType<Window>().Count(Window => Window is Ralsalio.Plus.Windows.Gallery || Window is Ralsalio.Plus.Windows.Search || Window is Ralsalio.Plus.Windows.Card || Window is Ralsalio.Plus.Windows.Directory || Window is Ralsalio.Plus.Windows.Downloads);
            if (MainWindows > 1)
                return;

            AppUtil.Agent.CheckForInstances();
            if (AppUtil.Agent.IsRunning)
                AppUtil.Agent.ShutdownWithPrompt<Ralsalio.Plus.Windows.ShutdownAgent>();
        }

        /// <summary>
        /// Starts Agent: silently (it checks credentials and the database key itself), or through
        /// the Start Agent prompt when it is not running.
        /// </summary>
        public static void StartAgent(bool Silent)
        {
            if (AppUtil.Agent == null)
                return;

            if (Silent)
                AppUtil.Agent.Start();
            else
                AppUtil.Agent.StartWithPrompt<Ralsalio.Plus.Windows.StartAgent>();
        }

        public static void AgentLogIn(bool UsernameChanged)
        {
            if (AppUtil.Agent != null)
                AppUtil.Agent.LogIn(UsernameChanged);
        }

        public static void AgentLogOut(bool WaitForJobs)
        {
            if (AppUtil.Agent != null)
                AppUtil.Agent.LogOut(WaitForJobs);
        }

        /// <summary>
        /// A card window changed a card's Meta: the gallery and search results take it.
        /// </summary>
        public static void HaveMeta(Meta Meta)
        {
            if (Ralsalio.Plus.Windows.Gallery.Default != null)
                Ralsalio.Controls.Commands.HaveMeta.Execute(Meta, Ralsalio.Plus.Windows.Gallery.Default);

            if (Ralsalio.Plus.Windows.Search.Default != null)
                Ralsalio.Controls.Commands.HaveMeta.Execute(Meta, Ralsalio.Plus.Windows.Search.Default);
        }

        /// <summary>
        /// A card window has a card's CardEx: the gallery results take it.
        /// </summary>
        public static void HaveCardEx(CardEx CardEx)
        {
            if (Ralsalio.Plus.Windows.Gallery.Default != null)
                Ralsalio.Controls.Commands.HaveCardEx.Execute(CardEx, Ralsalio.Plus.Windows.Gallery.Default);
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(Ralsalio.Bootstrapper.CustomApplication))]

namespace Ralsalio.Bootstrapper
{
    /// <summary>
    /// The class the Burn engine starts (BootstrapperCore.config names this assembly). Run builds
    /// the model over the bundle's application data, shows the window in full UI, starts
    /// detection and runs the dispatcher until the window closes or, without the full UI, the
    /// model shuts it down; then it tells the engine the exit code.
    /// </summary>
    public class CustomApplication : BootstrapperApplication
    {
        private const string BootstrapperApplicationData = "BootstrapperApplicationData.xml";

        /// <summary>Windows Installer exit codes the engine hands on.</summary>
        public const int Success = 0, Cancelled = 1602, Failed = 1603, RestartRequired = 3010;

        /// <summary>
        /// The dispatcher of the thread that runs the window and the model; the engine's callbacks
        /// come on another thread and are invoked onto it.
        /// </summary>
        public static Dispatcher BootstrapperDispatcher { get; private set; }

        protected override void Run()
        {
            BootstrapperDispatcher = Dispatcher.CurrentDispatcher;

            XDocument BootstrapperDocument = XDocument.Load(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BootstrapperApplicationData));
            ApplicationModel Model = new ApplicationModel(this, BootstrapperDocument);

            // Only the full UI gets the window: its PlanComplete handler applies, which the model
            // does itself in the other display modes.
            if (Command.Display == Display.Full)
            {
                Windows.Main Main = new Windows.Main() { DataContext = Model, Title = Product.InstallerR };
                Main.Closed += (sender, e) => BootstrapperDispatcher.InvokeShutdown();
                Main.Show();
            }

            Model.Detect();
            Dispatcher.Run();

            Engine.Quit(ExitCode(Model));
        }

        /// <summary>
        /// A cancel (or a window closed before the run finished) gives 1602, an error 1603, a
        /// finished run that needs a restart 3010, else 0.
        /// </summary>
        public static int ExitCode(ApplicationModel Model)
        {
            if (Model.Cancelled)
            {
                return Cancelled;
            }
            if (Model.Error)
            {
                return Failed;
            }
            if (!Model.Finished)
            {
                return Cancelled;
            }
            return Model.RestartRequired ? RestartRequired : Success;
        }
    }
}

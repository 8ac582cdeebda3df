/*
 * Runs the WPF application only when this process registers first under PlusAppId; a later launch
 * leaves Main without creating an App. It shows the splash screen, builds and runs App, and
 * releases the single-instance registration once Run returns.
 */
using System;
using System.Windows;

namespace Ralsalio.Plus
{
    class Startup
    {
        private const string PlusAppId = "Ralsalio Plus - {FDE59CC7-0DD8-4492-B647-2C6257154E9C}";
            
        /// <summary>
        /// Startup
        /// :http://blogs.msdn.com/b/dotnetinterop/archive/2008/05/16/single-instance-apps-using-wpf-and-remoting.aspx
        /// </summary>
        [STAThread]
        public static void Main()
        {
            if (Microsoft.Shell.SingleInstance<App>.InitializeAsFirstInstance(PlusAppId))
            {
                var s = new SplashScreen("Resources\\splashscreen.png");

                // Passing true lets the splash close itself once the application has loaded.
                s.Show(true);
                
                // Call InitializeComponent to run StartupUri.
                var app = new App();

                // Must precede Run so StartupUri opens the first window.
                app.InitializeComponent();

                app.Run();

                // Allow single instance code to perform cleanup operations.
                Microsoft.Shell.SingleInstance<App>.Cleanup();
            }
        }
    }
}

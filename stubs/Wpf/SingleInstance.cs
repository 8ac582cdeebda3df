// Stand-in for the third-party WPF single-instance helper (Microsoft.Shell.SingleInstance<TApplication>
// and ISingleInstanceApp) that the Plus (001) and Agent (006) programs start through. Written from
// their calls in this tree: InitializeAsFirstInstance(uniqueName) in Startup.Main, Cleanup() after
// Application.Run. Compiled into 002 (Ralsalio) by its csproj.
// The first instance holds a named mutex and listens on a named pipe; a later instance sends its
// command line there and ends, and the first instance hands it to the application on its
// dispatcher through ISingleInstanceApp.SignalExternalCommandLineArgs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Implemented by the application class of a single-instance program.
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// A second launch happened with these arguments (its own executable path first).
        /// </summary>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// Keeps one instance of TApplication per user.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;
        private static Thread listenerThread;
        private static volatile bool listening;
        private static bool ownsMutex;

        /// <summary>
        /// True in the first instance (which then receives later launches); false when another
        /// instance of the same user already runs, after its arguments were handed over to it.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string applicationIdentifier = uniqueName + Environment.UserName;
            string channelName = applicationIdentifier.Replace("\\", "_").Replace("/", "_");

            bool firstInstance;
            singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
            ownsMutex = firstInstance;

            if (firstInstance)
            {
                listening = true;
                listenerThread = new Thread(() => Listen(channelName)) { IsBackground = true, Name = "SingleInstance" };
                listenerThread.Start();
            }
            else
            {
                SignalFirstInstance(channelName, Environment.GetCommandLineArgs());
            }

            return firstInstance;
        }

        /// <summary>
        /// Stops listening and releases the instance mutex.
        /// </summary>
        public static void Cleanup()
        {
            listening = false;

            if (singleInstanceMutex != null)
            {
                if (ownsMutex)
                {
                    singleInstanceMutex.ReleaseMutex();
                    ownsMutex = false;
                }
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static void Listen(string channelName)
        {
            while (listening)
            {
                List<string> args = new List<string>();
                using (NamedPipeServerStream server = new NamedPipeServerStream(channelName, PipeDirection.In))
                {
                    server.WaitForConnection();
                    using (StreamReader reader = new StreamReader(server))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            args.Add(line);
                        }
                    }
                }

                if (listening && Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        TApplication application = Application.Current as TApplication;
                        if (application != null)
                        {
                            application.SignalExternalCommandLineArgs(args);
                        }
                    }));
                }
            }
        }

        private static void SignalFirstInstance(string channelName, IList<string> args)
        {
            try
            {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", channelName, PipeDirection.Out))
                {
                    client.Connect(5000);
                    using (StreamWriter writer = new StreamWriter(client))
                    {
                        foreach (string arg in args)
                        {
                            writer.WriteLine(arg);
                        }
                    }
                }
            }
            catch (TimeoutException)
            {
                // The first instance is not listening (yet); this launch simply ends.
            }
            catch (IOException)
            {
            }
        }
    }
}

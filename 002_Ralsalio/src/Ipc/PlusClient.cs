/*
 * Sends notifications to another process over a WCF named pipe. The constructor stores the service
 * name, session id and a process-name fragment in a Settings object, which also supplies the pipe
 * address. Each notification first counts matching processes and opens a channel only when at
 * least one exists. Endpoint and communication failures are logged as warnings and are not
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using NLog;

namespace Ralsalio.Ipc
{
    public class PlusClient
    {
        private Settings IpcSettings;

        Logger Log = LogManager.GetCurrentClassLogger();

        private const string HostExtension = ".vshost";

        public PlusClient(string Path, string ServiceName, int SessionId)
        {
            IpcSettings = new Settings(ServiceName, SessionId);
            IpcSettings.ProcessName = Path;
        }

        /// <summary>
        /// Counts processes in the same session whose name contains the stored fragment and whose
        /// .vshost status matches the caller's. Example: a caller named "App.vshost", with
        /// candidates "App" and "App.vshost" in its session, gives 1.
        /// </summary>
        public int InstanceCount()
        {
            Process[] Processes = Process.GetProcesses();
            bool CurrentIsHost = Process.GetCurrentProcess().ProcessName.Contains(HostExtension);
            var List = new List<Process>();

            foreach (Process Process in Processes)
            {
                // Make sure they're not us!
                if (Process.ProcessName.Contains(IpcSettings.ProcessName) && Process.SessionId == IpcSettings.SessionId)
                {
                    if ((CurrentIsHost && Process.ProcessName.Contains(HostExtension)) || (!CurrentIsHost && !Process.ProcessName.Contains(HostExtension)))
                    {
                        List.Add(Process);
                    }
                }
            }

            return List.Count;
        }

        /// <summary>
        /// Opens a channel factory, sends the call once if the factory reached the Opened state,
        /// then closes it. Exceptions other than EndpointNotFoundException and
        /// CommunicationException propagate to the caller.
        /// </summary>
        public void LoggedIn(bool IsLoggedIn, bool UsernameChanged)
        {
            try
            {
                // Only if running
                if (InstanceCount() > 0)
                {
                    ChannelFactory<IPlusService> Factory = new ChannelFactory<IPlusService>(new NetNamedPipeBinding(), new EndpointAddress(IpcSettings.NamedPipe));

                    Factory.Open();

                    if (Factory.State == CommunicationState.Opened)
                    {
                        IPlusService Client = Factory.CreateChannel();

                        Client.LoggedIn(IsLoggedIn, UsernameChanged);
                    }

                    Factory.Close();
                }
            }
            catch (EndpointNotFoundException Exception)
            {
                Log.Warn(string.Format("Could not communicate with Plus: {0}", Exception.Message), Exception);
            }
            catch (CommunicationException Exception)
            {
                Log.Warn(string.Format("Could not communicate with Plus: {0}", Exception.Message), Exception);
            }
        }

        /// <summary>
        /// Takes the same steps as LoggedIn but sends the list of short codes, passed on exactly as
        /// given.
        /// </summary>
        public void CardsUpdated(List<string> ShortCodes)
        {
            try
            {
                // Only if running
                if (InstanceCount() > 0)
                {
                    ChannelFactory<IPlusService> Factory = new ChannelFactory<IPlusService>(new NetNamedPipeBinding(), new EndpointAddress(IpcSettings.NamedPipe));

                    Factory.Open();

                    if (Factory.State == CommunicationState.Opened)
                    {
                        IPlusService Client = Factory.CreateChannel();

                        Client.CardsUpdated(ShortCodes);
                    }

                    Factory.Close();
                }
            }
            catch (EndpointNotFoundException Exception)
            {
                Log.Warn(string.Format("Could not communicate with Plus: {0}", Exception.Message), Exception);
            }
            catch (CommunicationException Exception)
            {
                Log.Warn(string.Format("Could not communicate with Plus: {0}", Exception.Message), Exception);
            }
        }
    }
}

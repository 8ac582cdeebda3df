/*
 * Tracks whether a companion agent process is running in the current session and drives it, either
 * by launching its executable or by sending commands over a WCF named pipe. Every public operation
 * except ShutdownWithPrompt begins with CheckForInstances, which refreshes IsRunning. Each command
 * then runs only if an instance was found. The prompt variants show a caller-supplied modal WPF
 * window and go on only when the user accepts it. IsRunning and CheckCount raise PropertyChanged
 * so a UI can bind to them.
 */
namespace Ralsalio {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.Windows;
    using Ralsalio.Ipc;
    using NLog;

    /// <summary>
    /// Utilities/methods used by all applications
    /// </summary>
    public class AppUtil : INotifyPropertyChanged {
        /// <summary>
        /// Shared instance; nothing here assigns it, so callers must set it before using it.
        /// </summary>
        public static AppUtil Agent { get; set; }

        private Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Counts how many times CheckForInstances has run; it is never reset, and each increment
        /// raises a change notification.
        /// </summary>
        private int mCheckCount = 0;
        private const string HostExtension = ".vshost";

        private Ipc.Settings IpcSettings { get; set; }

        private bool mIsRunning = true;
        /// <summary>
        /// Starts as true before any check; the setter is private, so only CheckForInstances, Start
        /// and Shutdown change it.
        /// </summary>
        public bool IsRunning { get { return mIsRunning; } private set { if (mIsRunning != value) { mIsRunning = value; OnPropertyChanged("IsRunning"); } } }
        public int CheckCount { get { return mCheckCount; } private set { if (mCheckCount != value) { mCheckCount = value; OnPropertyChanged("CheckCount"); } } }

        public AppUtil(Ipc.Settings IpcSettings) {
            this.IpcSettings = IpcSettings;
        }

        /// <summary>
        /// Takes a snapshot of every process on the machine and filters it, so the result is stale
        /// as soon as a process starts or exits. The collected list is used only for its count.
        /// </summary>
        public void CheckForInstances() {
            Process[] ProcessList = Process.GetProcesses();
            System.Collections.Generic.List<Process> InstanceList = new System.Collections.Generic.List<Process>();

            foreach (Process p in ProcessList) {
                // The match is a substring match on the process name and also requires the same
                // session as the one configured. For example, if ProcessName is "Agent", both
                // "Agent" and "MyAgentHelper" count, while an "Agent" process in another user's
                // session does not.
                if (p.ProcessName.Contains(IpcSettings.ProcessName) && p.SessionId == IpcSettings.SessionId) {
                    InstanceList.Add(p);
                }
            }

            IsRunning = (InstanceList.Count > 0);
            CheckCount++;
        }

        /// <summary>
        /// Starts the Agent silently
        /// </summary>
        public void Start() {
            CheckForInstances();

            // The launch proceeds only when no instance was found and both the stored username and
            // password are non-empty. The next line also requires the shared database to be
            // encrypted and its key to be set. If any condition fails, Start returns silently and
            // IsRunning keeps the value from the check.
            bool HasCredentials = !IsRunning && !Ralsalio.Settings.UserSettings.EmptyUsername && !Ralsalio.Settings.UserSettings.EmptyPassword;       // launch only if it's not currently running, and we have credentials
            HasCredentials = HasCredentials && SqlUtil.SharedDatabase.Encrypted && Web.Service.DatabaseKeySet;     // launch only if we have a database password

            if (HasCredentials) {
                // A missing executable is logged only at Debug level and Start returns, so the
                // caller gets no error and IsRunning stays false.
                if (!File.Exists(Env.AgentPath)) {
                    Log.Debug(string.Format("Can't find RALSALIO Agent ('{0}'). Is Agent installed?", Env.AgentPath));
                    return;
                }

                Process.Start(Env.AgentPath);
                // IsRunning is set to true right after the launch call, without waiting or
                // checking again, so it can briefly claim a process that exits at once.
                IsRunning = true;
            }
        }

        /// <summary>
        /// Starts the Agent with a prompt
        /// </summary>
        /// <typeparam name="TStartAgent">Prompt shown to user before initiating start</typeparam>
        public void StartWithPrompt<TStartAgent>() where TStartAgent : Window, new() {
            CheckForInstances();

            // With no current WPF Application, no dialog can be shown, so the method returns after
            // the check without prompting.
            if (Application.Current == null)
                return;

            if (!IsRunning) {
                TStartAgent Dialog = new TStartAgent();
                Dialog.ShowDialog();

                // DialogResult is a nullable bool: only true, meaning the user accepted, starts
                // the agent. A result of false or null does nothing. Start repeats the instance
                // check and applies its own credential conditions.
                if (Dialog.DialogResult.GetValueOrDefault() && Dialog.DialogResult.HasValue)
                    Start();
            }
        }
        
        /// <summary>
        /// Shuts down the Agent silently
        /// </summary>
        public void Shutdown() {
            CheckForInstances();

            if (IsRunning) {
                // Tells the Agent service on the named pipe to kill the primary process
                try {
                    // A new channel factory is built on the configured pipe address for each call
                    // and closed afterward, so no connection is kept between commands. Only
                    // EndpointNotFoundException and CommunicationException are caught and logged.
                    // Any other exception reaches the caller and skips the assignment below.
                    ChannelFactory<IAgentService> AgentPipe = new ChannelFactory<IAgentService>(new NetNamedPipeBinding(), new EndpointAddress(IpcSettings.NamedPipe));
                    AgentPipe.Open();

                    if (AgentPipe.State == CommunicationState.Opened) {
                        IAgentService Pipe = AgentPipe.CreateChannel();
                        
                        if (Pipe != null)
                            Pipe.Exit();
                    }

                    AgentPipe.Close();

                } catch (EndpointNotFoundException e) {
                    Log.Warn(string.Format("Could not communicate with Agent: {0}", e.Message), e);
                } catch (CommunicationException e) {
                    Log.Warn(string.Format("Could not communicate with Agent: {0}", e.Message), e);
                }
            }

            // After a normal return or a caught pipe error, IsRunning is cleared without checking
            // that the process actually exited. The next CheckForInstances will correct it.
            IsRunning = false;
        }

        /// <summary>
        /// Shuts down the Agent with a prompt
        /// </summary>
        /// <typeparam name="TShutdownAgent">Prompt shown to user before initiating exit</typeparam>
        public bool? ShutdownWithPrompt<TShutdownAgent>() where TShutdownAgent : Window, new() {
            // The dialog is shown even when no agent is running. Its raw result is returned, so
            // the caller can tell accepted (true), declined (false) and closed without a result
            // (null).
            TShutdownAgent Dialog = new TShutdownAgent();
            Dialog.ShowDialog();

            if (Dialog.DialogResult.GetValueOrDefault() && Dialog.DialogResult.HasValue)
                Shutdown();

            return Dialog.DialogResult;
        }

        /// <summary>
        /// Signals Agent to log in with its current credentials
        /// </summary>
        /// <param name="UsernameChanged">User credentials changed</param>
        public void LogIn(bool UsernameChanged) {
            CheckForInstances();

            if (IsRunning) {
                try {
                    ChannelFactory<IAgentService> AgentPipe = new ChannelFactory<IAgentService>(new NetNamedPipeBinding(), new EndpointAddress(IpcSettings.NamedPipe));
                    AgentPipe.Open();

                    if (AgentPipe.State == CommunicationState.Opened) {
                        IAgentService Pipe = AgentPipe.CreateChannel();
                        // When the username changed, LogOut(true) is sent first, on the same
                        // channel and before LogIn, so the agent ends the old session before it
                        // logs in again.
                        if (UsernameChanged)
                            Pipe.LogOut(true);
                        Pipe.LogIn();
                    }

                    AgentPipe.Close();

                } catch (EndpointNotFoundException e) {
                    Log.Warn(string.Format("Could not communicate with Agent: {0}", e.Message), e);
                } catch (CommunicationException e) {
                    Log.Warn(string.Format("Could not communicate with Agent: {0}", e.Message), e);
                }
            }
        }

        /// <summary>
        /// Signals Agent to log in with new credentials without updating them in the database or local settings
        /// </summary>
        public void SoftLogIn(SecureString Username, SecureString Password) {
            CheckForInstances();

            // The credentials are sent to the agent only; if no instance is found they are dropped
            // without any error or log entry.
            if (IsRunning) {
                try {
                    ChannelFactory<IAgentService> AgentPipe = new ChannelFactory<IAgentService>(new NetNamedPipeBinding(), new EndpointAddress(IpcSettings.NamedPipe));
                    AgentPipe.Open();

                    if (AgentPipe.State == CommunicationState.Opened) {
                        IAgentService Pipe = AgentPipe.CreateChannel();
                        Pipe.SoftLogIn(Username, Password);
                    }

                    AgentPipe.Close();

                } catch (EndpointNotFoundException e) {
                    Log.Warn(string.Format("Could not communicate with Agent: {0}", e.Message), e);
                } catch (CommunicationException e) {
                    Log.Warn(string.Format("Could not communicate with Agent: {0}", e.Message), e);
                }
            }
        }

        /// <summary>
        /// Signals Agent to log out and optionally wait for all active jobs to finish
        /// </summary>
        /// <param name="WaitForJobs">Wait for all active jobs to finish</param>
        public void LogOut(bool WaitForJobs) {
            CheckForInstances();

            if (IsRunning) {
                try {
                    ChannelFactory<IAgentService> AgentPipe = new ChannelFactory<IAgentService>(new NetNamedPipeBinding(), new EndpointAddress(IpcSettings.NamedPipe));
                    AgentPipe.Open();

                    if (AgentPipe.State == CommunicationState.Opened) {
                        IAgentService Pipe = AgentPipe.CreateChannel();
                        // If no agent instance is found, the request is skipped without notice;
                        // nothing is started in order to log it out.
                        Pipe.LogOut(WaitForJobs);
                    }

                    AgentPipe.Close();

                } catch (EndpointNotFoundException e) {
                    Log.Warn(string.Format("Could not communicate with Agent: {0}", e.Message), e);
                } catch (CommunicationException e) {
                    Log.Warn(string.Format("Could not communicate with Agent: {0}", e.Message), e);
                }
            }
        }
        
        /// <summary>
        /// Handle for INotifyProperyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Fires PropertyChanged events
        /// </summary>
        /// <param name="Name">Name of property which changed</param>
        protected void OnPropertyChanged(string Name) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(Name));
            }
        }
    }
}

/*
 * Setup window code-behind that takes its ApplicationModel from the data context and turns command
 * executions into model calls. Install and Uninstall mark the model busy and ask it to plan. Once
 * the bootstrapper reports a successful plan, the handler hooked up when the data context changed
 * applies it on the bootstrapper's dispatcher. Closing while busy is refused, and during an
 * install the Cancel command runs instead. Cancel asks for confirmation and marks the running rows
 * as waiting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;


namespace Ralsalio.Bootstrapper.Windows
{
    public partial class Main : Window
    {
        #region private const members

        private const string
            ConfirmRestartMessage = "Are you sure you would like to restart Windows?\n\nClick No to cancel.",
            CancelInstallationMessage = "This will cancel the current action and rollback previous actions.\n\nCancel Installation?",
            CancellationInProgressMessage = "User cancellation in progress. Please wait...";

        #endregion

        
        #region public ApplicationModel ApplicationModel

        public ApplicationModel ApplicationModel { get; set; }
        
        #endregion


        #region constructor

        public Main()
        {
            InitializeComponent();
        }

        #endregion


        #region event handlers

        void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is ApplicationModel)
            {
                ApplicationModel = DataContext as ApplicationModel;
                // The PlanComplete handler runs on the bootstrapper's thread, so it is marshalled
                // through the bootstrapper dispatcher before touching the model or passing this
                // window to Apply.
                ApplicationModel.Bootstrapper.PlanComplete += (PlanComplete_sender, PlanComplete_e) =>
                                                              CustomApplication.BootstrapperDispatcher
                                                                               .Invoke(() =>
                                                                                       {
                                                                                           // Status is an HRESULT where negative values mean
                                                                                           // failure, so a failed plan is never applied.
                                                                                           if (PlanComplete_e.Status >= 0)
                                                                                               ApplicationModel.Apply
                                                                                                   (this);
                                                                                       });
            }
        }

        /// <summary>
        /// When idle, closing is cancelled only if a restart is required and wanted and the user
        /// answers No to the restart prompt; Yes lets the window close.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without a model, nothing has started, so the window closes freely.
            if (ApplicationModel == null) return;
            // While busy, closing is always refused; during an install, the Cancel command is
            // executed instead, so the user gets the rollback prompt rather than a closed window.
            if (ApplicationModel.IsThinking)
            {
                //  If we're cancellable...
                if (ApplicationModel.Install)
                {
                    Commands.Cancel.Execute(null, this);
                }
                e.Cancel = true;
            }
            else
                e.Cancel = ApplicationModel.RestartRequired &&
                           ApplicationModel.DoRestart && MessageBox.Show(ConfirmRestartMessage, 
                                                                         Product.InstallerR, 
                                                                         MessageBoxButton.YesNo, 
                                                                         MessageBoxImage.Question)
                                           == MessageBoxResult.No;
        }

        void Install_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ApplicationModel == null) return;
            // IsThinking is set before Plan so that Window_Closing treats the window as busy from
            // the moment planning starts.
            if (ApplicationModel.Install)
            {
                ApplicationModel.IsThinking = true;
                ApplicationModel.Plan(LaunchAction.Install);
            }
        }

        void Uninstall_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ApplicationModel == null) return;
            // Mirrors Install_Executed and acts only when the model is not in install mode.
            if (!ApplicationModel.Install)
            {
                ApplicationModel.IsThinking = true;
                ApplicationModel.Plan(LaunchAction.Uninstall);
            }
        }

        void Cancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (ApplicationModel == null) return;
            // Cancelled guards against a second prompt; once it is set, repeated Cancel commands
            // do nothing.
            if (!ApplicationModel.Cancelled &&
                MessageBox.Show(CancelInstallationMessage, Product.InstallerR, MessageBoxButton.YesNo) ==
                MessageBoxResult.Yes)
            {
                ApplicationModel.Cancelled = true;
                /// Set "Please wait..." for the message of all currently running actions
                IEnumerable<Action> inProgressActions = ApplicationModel.Actions.Where(Action => Action.ActionState == ActionState.InProgress);
                // Only rows already InProgress get the waiting text; stand-by rows keep their
                // messages. Because Action.Message substitutes [tense] on read, the new text
                // simply passes through unchanged.
                foreach (Action action in inProgressActions)
                    action.Message = CancellationInProgressMessage;
            }
        }

        void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        void SetLaunch_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Launch is set before closing so that code reading the model after the window closes
            // sees the request.
            ApplicationModel.Launch = true;
            Close();
        }
        
        #endregion


        #region CollectionViewSource_Filter

        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            // Action items are accepted explicitly; any other item keeps whatever Accepted value
            // the event arrived with.
            if (e.Item is Action)
                e.Accepted = true;
        }

        #endregion
    }
}

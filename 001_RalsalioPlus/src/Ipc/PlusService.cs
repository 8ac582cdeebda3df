/*
 * Implements the Plus side of an IPC service interface, handing each call's work to the WPF
 * application dispatcher. LoggedIn starts a background task that queues a fixed sequence on the UI
 * thread. First, when the username changed, it signs out and clears the password. Then it reloads
 * user settings from the shared database, drops the web token if no credentials remain, and stores
 * the login state. CardsUpdated synchronously passes the changed short codes to whichever Gallery
 * and Search windows are open.
 */
using System;
using System.Collections.Generic;

namespace Ralsalio.Plus.Ipc
{
    public class PlusService : Ralsalio.Ipc.IPlusService
    {
        private NLog.Logger Log = NLog.LogManager.GetLogger(typeof(PlusService).FullName);

        /// <summary>
        /// IsLoggedIn is nullable and is passed through unchanged to Web.Service.LoggedIn, so a
        /// null state stays null.
        /// </summary>
        public void LoggedIn(bool? IsLoggedIn, bool UsernameChanged)
        {
            System.Action Task = () =>
            {
                try
                {
                    // Dispatch as WPF synchronization context not initialized properly.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke
                    (
                        (System.Action)(() =>
                        {
                            {
                                // Sign-out and password clearing come before Load, so the reload
                                // reads settings after the password was cleared.
                                if (UsernameChanged)
                                {
                                    Ralsalio.Web.Service.SignOut();
                                    Ralsalio.Settings.UserSettings.ClearPassword();
                                }

                                Ralsalio.Settings.UserSettings.Load(SqlUtil.SharedDatabase);

                                if (!Ralsalio.Settings.UserSettings.CredentialsSet)
                                {
                                    Ralsalio.Web.Service.ClearToken(); // Work offline.
                                }

                                Ralsalio.Web.Service.LoggedIn = IsLoggedIn;
                            }
                        })
                    );
                }
                catch (Exception Bummer)
                {
                    // Rethrowing through Invoke moves the failure onto the UI thread instead of
                    // leaving it inside the background task.
                    System.Windows.Application.Current.Dispatcher.Invoke
                    (
                        (System.Action)(() => { throw Bummer; })
                    );
                }
            };

            System.Threading.Tasks.Task.Factory.StartNew(Task);
        }

        public void CardsUpdated(List<string> ShortCodes)
        {
            // Invoke blocks the IPC call until both windows have updated; each is null-checked
            // because Default is only set while that window exists.
            System.Windows.Application.Current.Dispatcher.Invoke
            (
                (System.Action)(() =>
                {
                    if (Windows.Gallery.Default != null)
                    {
                        Windows.Gallery.Default.Update(ShortCodes);
                    }

                    if (Windows.Search.Default != null)
                    {
                        Windows.Search.Default.Update(ShortCodes);
                    }
                })
            );
        }
    }
}

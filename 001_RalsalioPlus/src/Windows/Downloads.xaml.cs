/*
 * Window listing download history rows from the shared database, each paired with a card and a
 * flag saying whether that exact card version is available. Window_Loaded runs the first Update on
 * the UI thread from a background task, then starts a timer that repeats Update every
 * Downloads_UpdateInterval seconds. Each Update builds a fresh collection; the first becomes the
 * DataContext, and later ones merge into it by HistoryId. Closing saves size and state, disposes
 * the timer, clears Default and calls App.ShutdownAgent. OpenCard launches the Plus executable
 * with the card's short code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Ralsalio.Card;
using Ralsalio.Controls;
using Ralsalio.Plus.Properties;
using Ralsalio.Web;

namespace Ralsalio.Plus.Windows
{
    /// <summary>
    /// Interaction logic for Downloads.xaml
    /// </summary>
    public partial class Downloads : Window
    {
        /// <summary>
        /// Captured after InitializeComponent but before LoadSettings, so these hold the
        /// XAML-declared size, not the saved one.
        /// </summary>
        private Double OriginalHeight;
        private Double OriginalWidth;

        /// <summary>
        /// The one live instance reused by ShowDefault and cleared in Window_Closing.
        /// </summary>
        public static Downloads Default;
        /// <summary>
        /// Created by the Window_Loaded task and disposed on closing; still null if the window
        /// closes before that task creates it.
        /// </summary>
        private Timer UpdateTimer;

        public Downloads()
        {
            InitializeComponent();

            OriginalHeight = Height;
            OriginalWidth = Width;

            LoadSettings();
        }

        /// <summary>
        /// Reuses the open instance or creates one, then activates it and restores it from
        /// minimised.
        /// </summary>
        public static void ShowDefault()
        {
            if (Default != null)
            {
                Default.Focus();
                Default.BringIntoView();
            }
            else
            {
                Default = new Downloads();
                Default.Show();
            }

            Default.Activate();

            if (Default.WindowState == WindowState.Minimized)
            {
                Default.WindowState = WindowState.Normal;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var Settings = global::Ralsalio.Plus.Properties.Settings.Default;

            Lockdown();

            // Runs on the thread pool; Dispatcher.Invoke blocks it until the first Update and
            // column sizing finish, so the timer starts only after the initial load.
            Action Task = () =>
            {
                try
                {
                    Dispatcher.Invoke
                    (
                        (System.Action)(() =>
                        {
                            Update();
                            DownloadsControl.AutoSizeColumns();
                        })
                    );

                    // Due time and period are both the setting: with 30, the first tick comes 30
                    // seconds after the initial load and then every 30 seconds. The AutoResetEvent
                    // travels as the callback state.
                    UpdateTimer = new Timer(Update_Tick, new AutoResetEvent(true), TimeSpan.FromSeconds(Settings.Downloads_UpdateInterval), TimeSpan.FromSeconds(Settings.Downloads_UpdateInterval));
                }
                catch (Exception Bummer)
                {
                    Dispatcher.Invoke
                    (
                        (System.Action)(() => { throw Bummer; })
                    );
                }
            };

            System.Threading.Tasks.Task.Factory.StartNew(Task);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SaveSettings();

            // Null when the close happens before the load task reached timer creation.
            if (UpdateTimer != null)
            {
                UpdateTimer.Dispose();
            }

            if (Default == this)
            {
                Default = null;
            }

            App.ShutdownAgent(e);
        }

        private void LoadSettings()
        {
            var Settings = global::Ralsalio.Plus.Properties.Settings.Default;

            // -1 marks no saved value, keeping the XAML size.
            if (Settings.Downloads_Width != -1)
            {
                Width = Settings.Downloads_Width;
            }

            if (Settings.Downloads_Height != -1)
            {
                Height = Settings.Downloads_Height;
            }

            WindowState = Settings.Downloads_WindowState;
        }

        private void SaveSettings()
        {
            var Settings = global::Ralsalio.Plus.Properties.Settings.Default;

            Settings.Downloads_Width = Width;
            Settings.Downloads_Height = Height;
            Settings.Downloads_WindowState = WindowState;
            Settings.Save();
        }

        public void Lockdown()
        {
        }

        public void Update()
        {
            // Without a shared database the list is left as it is.
            if (SqlUtil.SharedDatabase == null)
            {
                return;
            }

            var History = new ObservableCollection<HistoricalItem>();

            using (var HistoryAdapter = SqlUtil.SharedDatabase.History())
            {
                // A query with no rows publishes nothing, so the displayed list keeps its earlier
                // items.
                if (HistoryAdapter.Reader.HasRows)
                {
                    using (var Index = new CardsIndex())
                    {
                        // With an open Gallery showing a card collection, cards are resolved from
                        // its results; otherwise from the card index on disk.
                        if (Gallery.Default != null && Gallery.Default.GalleryControl.SearchResults.DataContext is ObservableCollection<Base>)
                        {
                            var RemoteCards = Gallery.Default.GalleryControl.SearchResults.DataContext as ObservableCollection<Base>;

                            while (HistoryAdapter.Reader.Read())
                            {
                                // LocalCard needs the row's exact short code and version;
                                // CurrentCardRemote is the highest version for that short code.
                                // Example: the gallery holds AB v1 and v3 and the row is AB v2, so
                                // Card is v3 and IsAccessible is false.
                                var LocalCard = RemoteCards.Where(GalleryCard => GalleryCard.ShortCode == SqlUtil.FieldString(HistoryAdapter.Reader["ShortCode"]) && GalleryCard.CardVersion == SqlUtil.FieldInt(HistoryAdapter.Reader["CardVersion"], 0).Value).FirstOrDefault();
                                var CurrentCardRemote = RemoteCards.Where(GalleryCard => GalleryCard.ShortCode == SqlUtil.FieldString(HistoryAdapter.Reader["ShortCode"])).OrderByDescending(GalleryCard => GalleryCard.CardVersion).FirstOrDefault();

                                var Item = new HistoricalItem()
                                {
                                    History = new Ralsalio.Card.History(HistoryAdapter),
                                    Card = CurrentCardRemote,
                                    IsAccessible = (LocalCard != null),
                                };

                                History.Add(Item);
                            }
                        }
                        else
                        {
                            Index.Open(Env.CardsIndexFolder);

                            while (HistoryAdapter.Reader.Read())
                            {
                                // RecentCard supplies the displayed card, and IsAccessible is true
                                // only when the index holds the row's exact version.
                                var Item = new HistoricalItem()
                                {
                                    History = new Ralsalio.Card.History(HistoryAdapter),
                                    Card = Index.RecentCard(SqlUtil.FieldString(HistoryAdapter.Reader["ShortCode"])),
                                    IsAccessible = (Index.CardVersion(SqlUtil.FieldString(HistoryAdapter.Reader["ShortCode"]), SqlUtil.FieldInt(HistoryAdapter.Reader["CardVersion"], 0).Value, new string[] { "ShortCode" }) != null),
                                };

                                History.Add(Item);
                            }

                            Index.Close();
                        }

                        // The first result becomes the DataContext; later results are merged into
                        // it so the existing collection object is kept.
                        Action Task = () =>
                        {
                            if (DataContext != null)
                            {
                                Merge(History);
                            }
                            else
                            {
                                DataContext = History;
                            }
                        };

                        // Card may not be updated straight away.
                        Dispatcher.BeginInvoke
                        (
                            (System.Action)(() => { Task(); })
                        );
                    }
                }

                HistoryAdapter.Close();
            }
        }

        /// <summary>
        /// Matches items by HistoryId. Matched items are updated in place through Copy, unmatched
        /// ones are appended, and items absent from History stay in the list. Example: the list
        /// holds ids 1 and 2 and History holds 2 and 3, so item 2 is copied, 3 is added, and 1
        /// remains. Each incoming item scans the whole list.
        /// </summary>
        public void Merge(System.Collections.Generic.IList<HistoricalItem> History)
        {
            if (!(DataContext is ObservableCollection<HistoricalItem>))
            {
                return;
            }

            var Collection = DataContext as ObservableCollection<HistoricalItem>;

            foreach (var Each in History)
            {
                var Index = -1;

                for (Int32 Each2 = 0; Each2 < Collection.Count; Each2++)
                {
                    if (Collection[Each2].History.HistoryId == Each.History.HistoryId)
                    {
                        Collection[Each2].Copy(Each);
                        Index = Each2;
                        break;
                    }
                }

                if (Index == -1)
                {
                    Collection.Add(Each);
                }
            }

            // Runs once after all copies and additions so the control redisplays the changed
            // items.
            DownloadsControl.Refresh();
        }

        private void Update_Tick(Object State)
        {
            // The event created in Window_Loaded, signalled after each tick's Update.
            var AutoReset = State as AutoResetEvent;

            Action Task = () =>
            {
                Update();
            };

            // Invoke holds the timer thread until Update completes, and only then is the event
            // set.
            Dispatcher.Invoke
            (
                (System.Action)(() => { Task(); })
            );

            AutoReset.Set();
        }

        private void OpenCard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Parameters that aren't a card are ignored.
            if (!(e.Parameter is Base))
            {
                return;
            }

            var Card = e.Parameter as Base;

            // Checking first turns a missing executable into a message box instead of a failed
            // process start.
            if (!File.Exists(Env.PlusPath))
            {
                MessageBox.Show(String.Format("Can't find Ralsalio Plus ('{0}'). Is Plus installed?", Env.PlusPath), global::Ralsalio.Product.PlusR, MessageBoxButton.OK, MessageBoxImage.Error);

                return;
            }

            // The short code is the only command-line argument given to the Plus executable.
            Process.Start(Env.PlusPath, Card.ShortCode);
        }
    }
}

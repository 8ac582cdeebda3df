/*
 * Tests view-model logic by building the view models through reflection and passing them a
 * Dispatcher that is also fetched by reflection. The search results summary is checked against a
 * cards index written fresh in the profile folder. The search, gallery and subscription credential
 * checks are driven by the shared Web.Service.LoggedIn flag and by UserSettings. The remaining
 * tests cover the directory search's missing-input flags and the showcase pager. Every test that
 * changes LoggedIn or SubscriptionSettings saves the old value first and restores it in a finally
 * block, so the next test starts from what it expects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MvvmFoundation.Wpf;
using Ralsalio.Card;
using Ralsalio.Controls;
using Ralsalio.Settings;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// The 003 view-model logic that runs under Mono, called as GalleryControl, SearchControl and the
    /// paged showcase call it. Under Mono, CardViewModel cannot load (its RelayCommand&lt;DynamicPane&gt; field
    /// names PresentationFramework), and AsyncDelegateCommand and RelayCommand's CanExecuteChanged need
    /// PresentationCore's CommandManager, so nothing here makes a CardViewModel or runs an AsyncDelegateCommand
    /// (once CardViewModel has failed to load, Mono also refuses the view models with a CardViewModel field).
    /// The test project references no WPF assembly, so the Dispatcher the hosts pass comes by reflection from
    /// the WindowsBase Mono ships.
    /// </summary>
    public class ViewModelTests
    {
        /// <summary>
        /// Calling the empty TestEnv.Init runs TestEnv's static constructor first, so Env's folders
        /// point at the temporary root before any view model reads them.
        /// </summary>
        public ViewModelTests() { TestEnv.Init(); }

        /// <summary>
        /// Gets the current thread's Dispatcher from WindowsBase by its full assembly name and
        /// returns it as object, since the test code cannot name the type. Because throwOnError is
        /// true, a missing assembly fails with a load error, not a null reference.
        /// </summary>
        private static object CurrentDispatcher
        {
            get
            {
                // GetValue(null) reads the static CurrentDispatcher property, which gives this
                // thread's Dispatcher.
                return Type.GetType("System.Windows.Threading.Dispatcher, WindowsBase, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true)
                    .GetProperty("CurrentDispatcher").GetValue(null);
            }
        }

        /// <summary>
        /// The types and order of Args must match one public constructor of T at run time, or
        /// CreateInstance throws. This keeps the Dispatcher-typed constructors out of the compiled
        /// test code.
        /// </summary>
        private static T New<T>(params object[] Args)
        {
            // The cast is needed because CreateInstance returns object.
            return (T)Activator.CreateInstance(typeof(T), Args);
        }

        /// <summary>
        /// Returns the same card it was given, so the call can sit inside an array initializer.
        /// </summary>
        private static Base NewCard(Base Card, string ShortCode, CardOwnership Ownership)
        {
            Card.ShortCode = ShortCode;
            // Derives CardId from the short code, so "lst1" becomes "lst1-1".
            Card.CardId = ShortCode + "-1";
            Card.Audit.CardOwnership = Ownership;
            return Card;
        }

        [Fact]
        public void SearchResults_FilterSummary_ReportsTheOwnershipsAndCardTypesInTheCardsIndex()
        {
            // DeleteAll, run inside the transaction, clears cards that other tests left in the
            // shared index folder. The flags asserted below then reflect only the two cards added
            // here.
            using (var Index = new CardsIndex())
            {
                Index.Open(Env.CardsIndexFolder);
                Index.BeginTransaction();
                Index.DeleteAll();
                // One Listing owned as Collected and one Business owned as My, so each ownership
                // flag and each card-type flag has exactly one card behind it.
                foreach (var Card in new[] {
                    NewCard(new Listing { CompanyName = "Acme Widgets" }, "lst1", CardOwnership.Collected),
                    NewCard(new Business { ContactFirstName = "Jo" }, "bus1", CardOwnership.My) })
                    Index.Add(Card.ToJson(), null, null, Card.Audit);
                // Commit, then Close (Dispose follows at the end of the using block), so the rows
                // are stored before the view model reads the same folder.
                Index.CommitTransaction();
                Index.Close();
            }
            // As 001's Gallery window makes it.
            var Results = New<SearchResultsViewModel>("*", GalleryViewModel.DefaultCardType, "Loading", CurrentDispatcher);
            // Records every property name raised, so the test can check that FilterSummary
            // notifies bindings and does not only set the values.
            var Raised = new List<string>();
            Results.PropertyChanged += (s, e) => Raised.Add(e.PropertyName);

            Results.FilterSummary();

            // CollectedCardsExist and MyCardsExist come from the two ownerships, and CardsExist
            // holds because at least one card exists.
            Assert.True(Results.CollectedCardsExist && Results.MyCardsExist && Results.CardsExist);
            Assert.True(Results.ListingExists && Results.BusinessExists && Results.CardTypesExist);
            // No card of these types was added, so their flags must stay false.
            Assert.False(Results.InfoExists || Results.DepartmentExists || Results.DivisionExists);
            // No results yet: nothing is shown, and neither "*" nor the no-type default counts as a filter.
            Assert.False(Results.HasMyCards || Results.HasCardType);
            // Filtered stays false because the query "*" and the default card type both mean "no
            // filter".
            Assert.False(Results.Filtered);
            Assert.Contains("CardsExist", Raised);
            Assert.Contains("Filtered", Raised);
        }

        [Fact]
        public void Search_CheckCredentials_NeedsAStoredPasswordAndAnUnrefusedLogIn()
        {
            var Before = Web.Service.LoggedIn;
            try
            {
                // The results view model is given a null query here, unlike the gallery's "*".
                var Search = new SearchViewModel(New<SearchResultsViewModel>(null, SearchViewModel.DefaultCardType, "Searching", CurrentDispatcher), new Messenger());
                // Stores a user name and a password in protected form, the way the log-in windows
                // save them.
                UserSettings.Set(Util.Protect(Util.ToSecureString("jo")), Util.Protect(Util.ToSecureString("secret")));

                // LoggedIn null means the service has not answered yet. A stored password then
                // counts as logged in and signed up.
                Web.Service.LoggedIn = null;           // not yet answered
                Search.CheckCredentials();
                Assert.True(Search.IsLoggedIn && Search.IsSignedUp);
                Assert.Equal("jo", Search.UserName);

                // An explicit refusal clears IsLoggedIn, since nothing in this setup offers a
                // trial.
                Web.Service.LoggedIn = false;          // refused, and no trial offered
                Search.CheckCredentials();
                Assert.False(Search.IsLoggedIn);

                // Even with LoggedIn true, clearing the password clears both flags, so the stored
                // password is checked before the service's answer.
                Web.Service.LoggedIn = true;
                UserSettings.ClearPassword();
                Search.CheckCredentials();
                Assert.False(Search.IsLoggedIn || Search.IsSignedUp);
            }
            finally
            {
                // LoggedIn is process-wide, so it is restored for the tests that follow.
                Web.Service.LoggedIn = Before;
            }
        }

        [Fact]
        public void Gallery_CheckCredentials_ShowsTheUpgradeBarOnceWhenTheOnlineVersionIsNewer()
        {
            var Messenger = new Messenger();
            // The gallery gets its own results view model, a showcase at the default page size,
            // and the same Messenger that the showcase uses.
            var Gallery = New<GalleryViewModel>(
                New<SearchResultsViewModel>("*", GalleryViewModel.DefaultCardType, "Loading", CurrentDispatcher),
                new ShowcaseResultsViewModel(ShowcaseResultsViewModel.DefaultPageSize, Messenger), false, 300, CurrentDispatcher, Messenger);
            var Saved = UserSettings.SubscriptionSettings;
            try
            {
                // The versions are compared part by part as numbers, not as text, so "1.4" is
                // older than "1.10.2".
                Gallery.CurrentVersion = "1.10.2";
                UserSettings.SubscriptionSettings = new SubscriptionSettings { PlusVersion = "1.4" };
                Gallery.CheckCredentials();
                Assert.False(Gallery.IsOld || Gallery.ShowUpgradeInfoBar);   // 4 < 10, part by part

                // Trace: 1.11.0 against 1.10.2. The first parts match, 11 beats 10, so the
                // installed version is old and the display shows "1.11".
                UserSettings.SubscriptionSettings.PlusVersion = "1.11.0";
                Gallery.CheckCredentials();
                Assert.True(Gallery.IsOld && Gallery.ShowUpgradeInfoBar);
                Assert.Equal("1.11", Gallery.OnlineVersionDisplay);

                // Dismissed, the bar stays hidden while the version stays old.
                Gallery.ClearUpgradeInfoBarCommand.Execute(null);
                // The dismissal is kept across checks; IsOld is still recomputed.
                Gallery.CheckCredentials();
                Assert.True(Gallery.IsOld);
                Assert.False(Gallery.ShowUpgradeInfoBar);
            }
            finally
            {
                // Puts the saved subscription back, since UserSettings is shared by every test.
                UserSettings.SubscriptionSettings = Saved;
            }
        }

        [Fact]
        public void Subscription_CheckCredentials_ARefusedLogInCountsOnlyWithATrialOrTrialEligibility()
        {
            var Before = Web.Service.LoggedIn;
            var Saved = UserSettings.SubscriptionSettings;
            try
            {
                // The subscription view model's only constructor argument is the Dispatcher.
                var Subscription = New<SubscriptionViewModel>(CurrentDispatcher);
                UserSettings.Set(Util.Protect(Util.ToSecureString("jo")), Util.Protect(Util.ToSecureString("secret")));
                Web.Service.LoggedIn = false;

                // With no stored subscription there is nothing to show, and a refused log-in
                // counts as logged out.
                UserSettings.ClearSubscription();
                Subscription.CheckCredentials();
                Assert.Null(Subscription.Settings);
                Assert.False(Subscription.IsLoggedIn);

                // An active trial, with an expiry ten days ahead, makes the refused log-in count.
                // Settings is the very instance held in UserSettings.
                UserSettings.SubscriptionSettings = new SubscriptionSettings { PlusTrial = true, PlusExpiry = DateTime.Now.Date.AddDays(10) };
                Subscription.CheckCredentials();
                Assert.Same(UserSettings.SubscriptionSettings, Subscription.Settings);
                Assert.True(Subscription.IsLoggedIn);

                // Being eligible for a trial is also enough.
                UserSettings.SubscriptionSettings = new SubscriptionSettings { EligibleForTrial = true };
                Subscription.CheckCredentials();
                Assert.True(Subscription.IsLoggedIn);

                // A paid expiry without a trial is not enough when the log-in was refused.
                UserSettings.SubscriptionSettings = new SubscriptionSettings { PlusExpiry = DateTime.Now.Date.AddDays(10) };
                Subscription.CheckCredentials();
                Assert.False(Subscription.IsLoggedIn);

                // Without a stored password even an unanswered log-in with a trial fails, so the
                // password is checked first.
                UserSettings.ClearPassword();
                Web.Service.LoggedIn = null;
                UserSettings.SubscriptionSettings = new SubscriptionSettings { PlusTrial = true };
                Subscription.CheckCredentials();
                Assert.False(Subscription.IsLoggedIn);
            }
            finally
            {
                Web.Service.LoggedIn = Before;
                UserSettings.SubscriptionSettings = Saved;
            }
        }

        [Fact]
        public void DirectoryResults_Search_WithoutWhatOrWhere_ClearsTheResultsWithoutTheService()
        {
            // The DirectoryViewModel is created only for what its constructor does to Results; the
            // instance itself is not kept.
            var Results = new DirectoryResultsViewModel();
            new DirectoryViewModel(Results, new Messenger());
            Results.What = "plumber";
            // The missing-input flags are set only by Search, not by editing the fields.
            Assert.False(Results.IsMissingWhere);     // not flagged before a search

            // Where is empty, so Search finishes at once. It flags the missing location and resets
            // the results rather than calling the service.
            Results.Search();
            Assert.True(Results.IsSearchComplete && Results.IsMissingWhere);
            Assert.False(Results.IsMissingWhat);
            // The cleared state is null Cards, zero hits and an empty suggestion list.
            Assert.Null(Results.Cards);
            Assert.Equal(0, Results.Hits);
            Assert.Empty(Results.Suggestions);

            // Now the reverse case: only the location is given, so only IsMissingWhat is set, and
            // IsWhereError stays clear.
            Results.What = "";
            Results.Where = "Sydney";
            Results.Search();
            Assert.True(Results.IsMissingWhat);
            Assert.False(Results.IsMissingWhere || Results.IsWhereError);
        }

        /// <summary>The showcase's pager, given the page of results as ShowcaseResultsViewModel.Search gives it.</summary>
        private class PagedResults : PagerViewModel
        {
            /// <summary>
            /// The items are the numbers 0 to Items-1, so each page's contents equal their
            /// positions and are easy to assert.
            /// </summary>
            public PagedResults(int PageSize, int Items) : base(PageSize)
            {
                var Source = new ObservableCollection<object>();
                for (int I = 0; I < Items; I++) Source.Add(I);
                Setup(Source);
            }
        }

        [Fact]
        public void ShowcasePager_SplitsResultsIntoPagesAndStopsAtTheEnds()
        {
            // Trace with 13 items: the assertions below imply six items a page, so the pages hold
            // 0–5, 6–11 and 12, which gives three pages.
            var Pager = new PagedResults(ShowcaseResultsViewModel.DefaultPageSize, 13);
            Assert.Equal(3, Pager.PageCount);
            Assert.Equal("Page 1 of 3", Pager.NavigationSummary);
            // On page 1 there is no previous page, so the command reports it cannot run.
            Assert.False(Pager.PreviousPageCommand.CanExecute(null));

            Pager.NextPageCommand.Execute(null);
            Pager.NextPageCommand.Execute(null);
            // Two Next steps reach the last page, which holds only item 12.
            Assert.Equal(new object[] { 12 }, Pager.CurrentPage);
            Assert.False(Pager.NextPageCommand.CanExecute(null));
            // Next on the last page leaves the pager on page 3.
            Pager.NextPageCommand.Execute(null);
            Assert.Equal("Page 3 of 3", Pager.NavigationSummary);

            Pager.PreviousPageCommand.Execute(null);
            Assert.Equal(new object[] { 6, 7, 8, 9, 10, 11 }, Pager.CurrentPage);
            // With no items the summary is "No Results", not "Page 1 of 0".
            Assert.Equal("No Results", new PagedResults(ShowcaseResultsViewModel.DefaultPageSize, 0).NavigationSummary);
        }
    }
}

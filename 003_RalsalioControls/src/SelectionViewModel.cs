/*
 * Prepares a card selection view: sets a loading mode on the search results, then a background
 * task queues a search and an optional card selection onto the dispatcher, rethrowing any failure
 * there.
 */
using System;
using System.Threading.Tasks;

using Ralsalio.Card;
using MvvmFoundation.Wpf;

using Ralsalio;
using Ralsalio.Controls;
using NLog;

namespace Ralsalio.Controls
{
    public class SelectionViewModel : SearchViewModel
    {
        #region Public Constructors

        public SelectionViewModel(SearchResultsViewModel SearchResults,Messenger Messenger)
            : base(SearchResults, Messenger)
        {

        }

        #endregion

        #region public Startup

        public void Startup(Ralsalio.Card.Base Selection)
        {
            // Set before the task starts, so the mode is in place before the search is queued.
            SearchResults.Mode = DefaultMode;
            Action ThreadedStart = () =>
            {
                try
                {
                    Action Start = () =>
                    {
                        SearchResults.SearchCommand.Execute(null);
                        if (Selection != null)
                        {
                            SearchResults.SelectCard(Selection);
                        }
                    };
                    // The search command runs first on the dispatcher, then the card is selected
                    // only if one was passed.
                    DispatcherUtil.BeginInvoke(Start);
                }
                catch (Exception Bummer)
                {
                    Action ThrowException = () =>
                    {
                        throw Bummer;
                    };
                    // Rethrowing through Invoke raises the exception on the dispatcher thread
                    // rather than inside the task.
                    DispatcherUtil.Invoke(ThrowException);
                }
            };
            System.Threading.Tasks.Task.Factory.StartNew(ThreadedStart);
        }

        #endregion

        #region public Constants

        public const String DefaultQueryString = "*";
        public const String DefaultMode = "Loading";

        #endregion

        /// <summary>
        /// Unlike the constants above, this can be reassigned at run time.
        /// </summary>
        public static Ralsalio.Card.CardType DefaultCardType = Ralsalio.Card.CardType.DECK;
    }
}

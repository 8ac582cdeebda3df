/*
 * Drives a card search results view: it runs a full-text query against the on-disk card index,
 * turns the hits into CardViewModel items and keeps that list in step with later queries. Commands
 * call Search with a parameter whose runtime type decides which query setting it changes. Search
 * queries the index on the calling thread and then uses the Dispatcher for everything else. That
 * later work builds or merges Cards, recomputes the filter flags, layers Meta and CardEx rows from
 * the shared SQL database onto the cards and raises SearchComplete. QueryString, CardType,
 * CardOwnership and TaskStatus share state but do not notify on their own; FilterSummary raises
 * their change notifications in one batch at the end.
 */
#region Using
using Ralsalio.Card;
using Ralsalio.Sql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
#endregion

namespace Ralsalio.Controls
{
    /// <summary>
    /// Every CardViewModel this class creates, in Search and Merge, receives the same Messenger.
    /// </summary>
    public class SearchResultsViewModel : BaseViewModel
    {
        #region Constructors
        /// <summary>
        /// Only stores the defaults; no query runs until a command executes. SearchCommand reuses
        /// DefaultMode, and ResetCommand restores all three defaults.
        /// </summary>
        public SearchResultsViewModel(String DefaultQueryString,
            CardType DefaultCardType, string DefaultMode, Dispatcher Dispatcher)
        {
            this.DefaultQueryString = DefaultQueryString;
            this.DefaultCardType = DefaultCardType;
            this.DefaultMode = DefaultMode;
            this.Dispatcher = Dispatcher;
        }
        #endregion

        #region Privates and Publics
        #region Search Completed Event
        /// <summary>
        /// Raised only at the end of a search with a non-empty QueryString, after Cards, the filter
        /// flags, Meta and CardEx are all in place. A search that clears the results does not raise
        /// it.
        /// </summary>
        public event EventHandler SearchComplete;
        protected void RaiseSearchComplete()
        {
            if (SearchComplete != null)
            {
                var Event = new EventArgs();
                SearchComplete(this, Event);
            }
        }
        #endregion
        /// <summary>
        /// Search hands all collection changes, the exception rethrow and the Mode reset to this
        /// Dispatcher.
        /// </summary>
        public Dispatcher Dispatcher { get; private set; }
        private String DefaultQueryString;
        /// <summary>
        /// The constructor always overwrites this initializer with its DefaultCardType argument.
        /// </summary>
        private CardType DefaultCardType = (CardType)(-1);
        private String DefaultMode;
        private ObservableCollection<CardViewModel> mCards;
        /// <summary>
        /// The setter notifies only when the collection reference itself is replaced: on the first
        /// search, or when it is cleared to null. Merge edits the existing collection in place, so
        /// views see those changes through ObservableCollection's own events.
        /// </summary>
        public ObservableCollection<CardViewModel> Cards
        {
            get
            {
                return mCards;
            }
            set
            {
                if (mCards != value)
                {
                    mCards = value;
                    RaisePropertyChanged("Cards");
                }
            }
        }
        private CardViewModel mSelectedCard;
        public CardViewModel SelectedCard
        {
            get
            {
                return mSelectedCard;
            }
            set
            {
                if (mSelectedCard != value)
                {
                    mSelectedCard = value;
                    RaisePropertyChanged("SelectedCard");
                }
            }
        }
        private IList<CardViewModel> mSelectedCards;
        /// <summary>
        /// Replacing the list also raises SelectedShortCodes, which is derived from it. Adding to
        /// or removing from the same list instance raises neither notification.
        /// </summary>
        public IList<CardViewModel> SelectedCards
        {
            get
            {
                return mSelectedCards;
            }
            set
            {
                if (mSelectedCards != value)
                {
                    mSelectedCards = value;
                    RaisePropertyChanged("SelectedCards");
                    RaisePropertyChanged("SelectedShortCodes");
                }
            }
        }
        /// <summary>
        /// Skips view models whose Card is null. For example, two selected items, one with a card
        /// whose ShortCode is "X" and one with no card, give the list ["X"]. A null SelectedCards
        /// gives null, not an empty list.
        /// </summary>
        public IList<String> SelectedShortCodes
        {
            get
            {
                if (SelectedCards == null)
                    return null;

                return SelectedCards.Where(
                    SelectedCard => SelectedCard.Card != null).Select(
                        SelectedCard => SelectedCard.Card.ShortCode).ToList();
            }
        }
        /// <summary>
        /// "*" is the starting query. FilterTerm treats it as no filter, while null or empty makes
        /// Search clear the results instead of querying.
        /// </summary>
        private string mQueryString = "*";
        /// <summary>
        /// Like CardType, CardOwnership and TaskStatus, this setter stores the value without
        /// raising PropertyChanged. FilterSummary raises all four once a search has run.
        /// </summary>
        public string QueryString
        {
            get
            {
                return mQueryString;
            }
            set
            {
                if (mQueryString != value)
                {
                    mQueryString = value;
                }
            }
        }
        /// <summary>
        /// Starts as (CardType)(-1). FilteredBy returns null for it as for any value outside its
        /// five cases, and Search passes it to Index.FullText unchanged.
        /// </summary>
        private CardType mCardType = (CardType)(-1);
        public CardType CardType
        {
            get
            {
                return mCardType;
            }
            set
            {
                if (mCardType != value)
                {
                    mCardType = value;
                }
            }
        }
        private CardOwnership mCardOwnership = CardOwnership.Any;
        public CardOwnership CardOwnership
        {
            get
            {
                return mCardOwnership;
            }
            set
            {
                if (mCardOwnership != value)
                {
                    mCardOwnership = value;
                }
            }
        }

        private TaskStatus mTaskStatus;
        public TaskStatus TaskStatus
        {
            get
            {
                return mTaskStatus;
            }
            set
            {
                if (mTaskStatus != value)
                {
                    mTaskStatus = value;
                }
            }
        }
        private string mMode;
        /// <summary>
        /// Holds the mode a search was started with and is set back to null when that search ends.
        /// UpdateCommand passes null, so Mode never becomes non-null for an update.
        /// </summary>
        public string Mode
        {
            get
            {
                return mMode;
            }
            set
            {
                if (mMode != value)
                {
                    mMode = value;
                    RaisePropertyChanged("Mode");
                }
            }
        }
        #region Filter Summaries
        /// <summary>
        /// The *Exists flags describe everything in the card index, whatever the current query; the
        /// Has* flags further down describe only the loaded Cards. FilterSummary sets both groups.
        /// </summary>
        private bool mCollectedCardsExist;
        public bool CollectedCardsExist
        {
            get { return mCollectedCardsExist; }
            private set
            {
                if (mCollectedCardsExist != value)
                {
                    mCollectedCardsExist = value;
                    RaisePropertyChanged("CollectedCardsExist");
                    RaisePropertyChanged("CardsExist");
                }
            }
        }
        private bool mMyCardsExist;
        public bool MyCardsExist
        {
            get { return mMyCardsExist; }
            private set
            {
                if (mMyCardsExist != value)
                {
                    mMyCardsExist = value;
                    RaisePropertyChanged("MyCardsExist");
                    RaisePropertyChanged("CardsExist");
                }
            }
        }
        /// <summary>
        /// Has no backing field; the CollectedCardsExist and MyCardsExist setters raise its
        /// notification whenever either one changes.
        /// </summary>
        public bool CardsExist
        {
            get { return CollectedCardsExist || MyCardsExist; }
        }
        private bool mListingExists;
        public bool ListingExists
        {
            get { return mListingExists; }
            private set
            {
                if (mListingExists != value)
                {
                    mListingExists = value;
                    RaisePropertyChanged("ListingExists");
                }
            }
        }
        private bool mDepartmentExists;
        public bool DepartmentExists
        {
            get { return mDepartmentExists; }
            private set
            {
                if (mDepartmentExists != value)
                {
                    mDepartmentExists = value;
                    RaisePropertyChanged("DepartmentExists");
                }
            }
        }
        private bool mDivisionExists;
        public bool DivisionExists
        {
            get { return mDivisionExists; }
            private set
            {
                if (mDivisionExists != value)
                {
                    mDivisionExists = value;
                    RaisePropertyChanged("DivisionExists");
                }
            }
        }
        private bool mBusinessExists;
        public bool BusinessExists
        {
            get { return mBusinessExists; }
            private set
            {
                if (mBusinessExists != value)
                {
                    mBusinessExists = value;
                    RaisePropertyChanged("BusinessExists");
                }
            }
        }
        private bool mInfoExists;
        public bool InfoExists
        {
            get { return mInfoExists; }
            private set
            {
                if (mInfoExists != value)
                {
                    mInfoExists = value;
                    RaisePropertyChanged("InfoExists");
                }
            }
        }
        /// <summary>
        /// Nothing raises a notification for this from the flag setters; FilterSummary raises
        /// CardTypesExist explicitly after updating all five flags.
        /// </summary>
        public bool CardTypesExist
        {
            get
            {
                return ListingExists || DivisionExists || DepartmentExists
                    || BusinessExists || InfoExists;
            }
        }
        /// <summary>
        /// Set from the CardOwnership and CardType values of the currently loaded Cards, so each
        /// one can be false while the matching *Exists flag is true.
        /// </summary>
        private bool mHasCollectedCards;
        public bool HasCollectedCards
        {
            get { return mHasCollectedCards; }
            private set
            {
                if (mHasCollectedCards != value)
                {
                    mHasCollectedCards = value;
                    RaisePropertyChanged("HasCollectedCards");
                }
            }
        }
        private bool mHasMyCards;
        public bool HasMyCards
        {
            get { return mHasMyCards; }
            private set
            {
                if (mHasMyCards != value)
                {
                    mHasMyCards = value;
                    RaisePropertyChanged("HasMyCards");
                }
            }
        }
        private bool mHasListing;
        public bool HasListing
        {
            get { return mHasListing; }
            private set
            {
                if (mHasListing != value)
                {
                    mHasListing = value;
                    RaisePropertyChanged("HasListing");
                }
            }
        }
        private bool mHasDepartment;
        public bool HasDepartment
        {
            get { return mHasDepartment; }
            private set
            {
                if (mHasDepartment != value)
                {
                    mHasDepartment = value;
                    RaisePropertyChanged("HasDepartment");
                }
            }
        }
        private bool mHasDivision;
        public bool HasDivision
        {
            get { return mHasDivision; }
            private set
            {
                if (mHasDivision != value)
                {
                    mHasDivision = value;
                    RaisePropertyChanged("HasDivision");
                }
            }
        }
        private bool mHasBusiness;
        public bool HasBusiness
        {
            get { return mHasBusiness; }
            private set
            {
                if (mHasBusiness != value)
                {
                    mHasBusiness = value;
                    RaisePropertyChanged("HasBusiness");
                }
            }
        }
        private bool mHasInfo;
        public bool HasInfo
        {
            get { return mHasInfo; }
            private set
            {
                if (mHasInfo != value)
                {
                    mHasInfo = value;
                    RaisePropertyChanged("HasInfo");
                }
            }
        }
        /// <summary>
        /// Like CardTypesExist, this is notified only by FilterSummary's explicit raise.
        /// </summary>
        public bool HasCardType
        {
            get
            {
                return HasListing || HasDivision || HasDepartment
                    || HasBusiness || HasInfo;
            }
        }
        /// <summary>
        /// Example: a QueryString of "abc" gives "abc", while "*", "" or null give null.
        /// </summary>
        public String FilterTerm
        {
            get
            {
                if (!String.IsNullOrEmpty(QueryString)
                        && (QueryString != "*"))
                    return QueryString;
                else
                    return null;
            }
        }
        /// <summary>
        /// Only the five named card types produce a label; any other value gives null, so it does
        /// not count toward Filtered.
        /// </summary>
        public string FilteredBy
        {
            get
            {
                switch (CardType)
                {
                    case CardType.Listing:
                        return "Showing Listing Cards only";
                    case CardType.Department:
                        return "Showing Department Cards only";
                    case CardType.Division:
                        return "Showing Division Cards only";
                    case CardType.Business:
                        return "Showing Business Cards only";
                    case CardType.Info:
                        return "Showing Info Cards only";
                    default:
                        return null;
                }
            }
        }
        /// <summary>
        /// Example: QueryString "*" with CardType Listing gives FilterTerm null and FilteredBy
        /// "Showing Listing Cards only", so Filtered is true. QueryString "*" with CardType
        /// (CardType)(-1) gives false.
        /// </summary>
        public bool Filtered
        {
            get
            {
                return (FilterTerm != null || FilteredBy != null);
            }
        }
        #endregion
        #endregion

        #region Commands
        /// <summary>
        /// The command is created on first read and the same instance is returned afterwards. The
        /// command parameter goes straight to Search, which decides what it changes by its type.
        /// </summary>
        private AsyncDelegateCommand<object> mSearchCommand;
        public ICommand SearchCommand
        {
            get
            {
                if (mSearchCommand == null)
                    mSearchCommand = new AsyncDelegateCommand<object>((object p) =>
                    {
                        Search(p, DefaultMode);
                    });
                return mSearchCommand;
            }
        }
        /// <summary>
        /// Runs the same search as SearchCommand but with a null mode.
        /// </summary>
        private AsyncDelegateCommand<object> mUpdateCommand;
        public ICommand UpdateCommand
        {
            get
            {
                if (mUpdateCommand == null)
                    mUpdateCommand = new AsyncDelegateCommand<object>((object p) =>
                    {
                        Search(p, null);
                    });
                return mUpdateCommand;
            }
        }
        /// <summary>
        /// Restores the constructor's query string and card type and searches again. CardOwnership
        /// and TaskStatus keep their current values.
        /// </summary>
        private AsyncDelegateCommand<object> mResetCommand;
        public ICommand ResetCommand
        {
            get
            {
                if (mResetCommand == null)
                    mResetCommand = new AsyncDelegateCommand<object>(
                        (object p) => Reset(p, DefaultQueryString,
                            DefaultCardType, DefaultMode));
                return mResetCommand;
            }
        }
        /// <summary>
        /// Parameter is ignored. Search is called with null, so it changes nothing further. If the
        /// default query string is null or empty, this clears Cards instead of querying.
        /// </summary>
        private void Reset(Object Parameter, String QueryString,
            CardType CardType, string Mode)
        {
            this.QueryString = QueryString;
            this.CardType = CardType;
            Search(null, Mode);
        }
        #endregion
        /// <summary>
        /// Selects the card matching the given card
        /// </summary>
        public void SelectCard(Base Selection)
        {
            // With no results loaded, the call does nothing. A card counts as a match only if both
            // CardId and ShortCode are equal; the first match wins. With no match, SelectedCard
            // keeps its previous value.
            if (Cards != null)
            {
                var Selected = Cards.Where(x => x.Card != null
                    && x.Card.CardId.Equals(Selection.CardId)
                    && x.Card.ShortCode.Equals(Selection.ShortCode)).ToList();
                if (Selected != null && Selected.Count > 0)
                    SelectedCard = Selected[0];
            }
        }
        /// <summary>
        /// Search your cards. Automatically resets the Cards with the Index.
        /// </summary>
        /// <param name="Parameter">A query string, card type, ownership or task status.
        /// If the query string is empty, clears the search and cards.
        /// </param>
        private void Search(Object Parameter, string Mode)
        {
            // These two are raised again by FilterSummary once the search finishes, with whatever
            // values the parameter sets below.
            RaisePropertyChanged("CardType");
            RaisePropertyChanged("CardOwnership");
            // Only the branch matching the parameter's runtime type applies. For example, the
            // string "abc" replaces QueryString and leaves CardType alone, while a CardOwnership
            // value changes only CardOwnership. A null parameter, or one of any other type,
            // changes no setting and just re-runs the current query.
            if (Parameter is String)
                QueryString = (String)Parameter;
            if (Parameter is CardType)
                CardType = (CardType)Parameter;
            if (Parameter is CardOwnership)
                CardOwnership = (CardOwnership)Parameter;
            if (Parameter is TaskStatus)
                TaskStatus = (TaskStatus)Parameter;
            // Mode stays set while the query runs; the finally block, or the empty-query branch,
            // returns it to null.
            this.Mode = Mode;
            // An empty or null query clears the results instead of searching. FilterSummary then
            // resets all Has* flags. SearchComplete is not raised on this path.
            if (String.IsNullOrEmpty(QueryString))
            {
                Cards = null;
                FilterSummary();
                this.Mode = null;
            }
            else
            {
                try
                {

                    IList<Base> IndexCards = null;
                    // The index query runs on the thread that called Search, outside the
                    // Dispatcher. The using block disposes the index even if FullText throws.
                    using (var Index = new CardsIndex())
                    {
                        Index.Open(Env.CardsIndexFolder);
                        IList<String> Fields = IndexFields.ForSearch;
                        IndexCards = Index.FullText(QueryString, CardType,
                            CardOwnership, TaskStatus, true, Fields.ToArray());
                        Index.Close();
                    }

                    // The first search wraps every hit in a new collection. Later searches merge
                    // into the existing collection, so view models and their positions survive a
                    // refresh.
                    Action Search = () =>
                    {
                        if (Cards == null)
                        {
                            Cards = new ObservableCollection<CardViewModel>(
                                from IndexCard in IndexCards
                                select new CardViewModel(Messenger)
                                    { Card = IndexCard });
                        }
                        else
                        {
                            Merge(IndexCards);
                        }
                        // Meta and CardEx are layered on after the merge because Merge may swap in
                        // Card objects taken straight from IndexCards. SearchComplete comes last,
                        // so handlers see the finished list and flags.
                        FilterSummary();
                        SuperimposeMeta();
                        SuperimposeCardEx();
                        RaiseSearchComplete();
                    };
                    // Dispatcher.Invoke runs the delegate synchronously on the dispatcher's
                    // thread, so Search does not return until the UI-side work is done.
                    Dispatcher.Invoke(Search);
                }
                catch (Exception Bummer)
                {
                    // Rethrows the caught exception from inside a delegate run on the dispatcher's
                    // thread, so the failure is thrown there and not only on the searching thread.
                    Action ThrowBummer = () => { throw Bummer; };
                    Dispatcher.Invoke(ThrowBummer);
                }
                finally
                {
                    // Runs whether the search succeeded or failed, so Mode ends up null in both
                    // cases.
                    Action Reset = () => this.Mode = null;
                    Dispatcher.Invoke(Reset);
                }
            }
        }
        /// <summary>
        /// Merges baseline results with detailed results to allow index
        /// searching while showing fields not indexed.
        /// </summary>
        private void Merge(IList<Base> IndexCards)
        {
            // Merge works only on an already built collection; Search's first pass builds a new
            // collection instead of calling it.
            if (Cards == null)
                throw new InvalidOperationException("Cards is null");
            // Step one replaces a card in place when the index holds the same ShortCode and CardId
            // with a later Audit.Built. Example: an existing A built at 10:00 and an index A built
            // at 11:00 means the 11:00 copy replaces it.
            for (int i=0; i<Cards.Count; i++)
            {
                var UpdateCard = IndexCards.Where(
                        (IndexCard) => (IndexCard.ShortCode == Cards[i].Card.ShortCode)
                        && (IndexCard.CardId == Cards[i].Card.CardId)
                        && (IndexCard.Audit.Built != null)
                        && (IndexCard.Audit.Built > Cards[i].Card.Audit.Built))
                        .FirstOrDefault();
                if (UpdateCard != null)
                {
                    Cards[i].Card = UpdateCard;
                }
            }
            // Step two appends every index card whose ShortCode and CardId pair is not already
            // present. New cards go to the end, so existing items keep their order.
            foreach (var IndexCard in IndexCards)
            {
                var ExistingCardViewModel = from ExistingCard in Cards
                           where (ExistingCard.Card.ShortCode == IndexCard.ShortCode)
                           && (ExistingCard.Card.CardId == IndexCard.CardId)
                        select ExistingCard;
                if (ExistingCardViewModel.Select(
                            x => x.Card).Count() == 0)
                {
                    var AddCardViewModel = new CardViewModel(Messenger);
                    AddCardViewModel.Card = IndexCard;
                    Cards.Add(AddCardViewModel);
                }
            }
            // Step three collects the cards to remove first and removes them afterwards, because
            // removing items from an ObservableCollection while enumerating it throws. Example:
            // existing {A, B} and index {B, C} end as {B, C}.
            List<CardViewModel> RemoveCardViewModels = new List<CardViewModel>();
            foreach(var ExistingCard in Cards)
            {
                var IndexCardRemove = from IndexCard in IndexCards
                           where (IndexCard.ShortCode == ExistingCard.Card.ShortCode)
                           && (IndexCard.CardId == ExistingCard.Card.CardId)
                        select IndexCard;
                if (IndexCardRemove.Count() == 0)
                {
                    RemoveCardViewModels.Add(ExistingCard);
                }
            }
            foreach(var RemoveCardViewModel in RemoveCardViewModels)
            {
                Cards.Remove(RemoveCardViewModel);
            }
            // Clears the selection if its item was removed; an item that was kept stays selected
            // even if its Card was replaced.
            if (!Cards.Contains(SelectedCard))
                SelectedCard = null;
        }
        /// <summary>
        /// Provides categorical breakouts of all results.
        /// </summary>
        public void FilterSummary()
        {
            // Recomputes both flag groups and then raises notifications for the derived and
            // otherwise silent properties. Search calls it on the Dispatcher thread after every
            // change to Cards.
            IList<CardOwnership> AllOwnership = new List<CardOwnership>();
            IList<CardType> AllCardType = new List<CardType>();
            // Only a null QueryString skips the index lookup. An empty string still opens the
            // index, so the *Exists flags stay accurate after Search clears the results.
            if (QueryString == null)
            {
                CollectedCardsExist = false;
                MyCardsExist = false;
                ListingExists = false;
                DepartmentExists = false;
                DivisionExists = false;
                BusinessExists = false;
                InfoExists = false;
            }
            else
            {
                // These lists cover the whole index and do not depend on the current query, card
                // type or ownership filters.
                using (var Index = new CardsIndex())
                {
                    Index.Open(Env.CardsIndexFolder);
                    AllOwnership = Index.AllCardOwnership();
                    AllCardType = Index.AllCardTypes();
                    Index.Close();
                }
                CollectedCardsExist = AllOwnership.Contains(CardOwnership.Collected);
                MyCardsExist = AllOwnership.Contains(CardOwnership.My);
                ListingExists = AllCardType.Contains(CardType.Listing);
                DepartmentExists = AllCardType.Contains(CardType.Department);
                DivisionExists = AllCardType.Contains(CardType.Division);
                BusinessExists = AllCardType.Contains(CardType.Business);
                InfoExists = AllCardType.Contains(CardType.Info);
            }
            if (Cards == null)
            {
                HasCollectedCards = false;
                HasMyCards = false;
                HasListing = false;
                HasDepartment = false;
                HasDivision = false;
                HasBusiness = false;
                HasInfo = false;
            }
            else
            {
                // Reads Card and Card.Audit from every loaded view model, so it expects each item
                // in Cards to have a Card. Distinct keeps the lists short before the Contains
                // checks.
                AllCardType = Cards.Select(CardViewModel => CardViewModel.Card.CardType).Distinct().ToList();
                AllOwnership = Cards.Select(CardViewModel => CardViewModel.Card.Audit.CardOwnership).Distinct().ToList();
                HasCollectedCards = AllOwnership.Contains(CardOwnership.Collected);
                HasMyCards = AllOwnership.Contains(CardOwnership.My);
                HasListing = AllCardType.Contains(CardType.Listing);
                HasDepartment = AllCardType.Contains(CardType.Department);
                HasDivision = AllCardType.Contains(CardType.Division);
                HasBusiness = AllCardType.Contains(CardType.Business);
                HasInfo = AllCardType.Contains(CardType.Info);
            }
            // Gives a single refresh point for values whose setters or getters raise nothing on
            // their own: the two composite flags, the four query settings and the three filter
            // descriptions.
            RaisePropertyChanged("CardTypesExist");
            RaisePropertyChanged("HasCardType");
            RaisePropertyChanged("QueryString");
            RaisePropertyChanged("CardType");
            RaisePropertyChanged("CardOwnership");
            RaisePropertyChanged("TaskStatus");
            RaisePropertyChanged("FilterTerm");
            RaisePropertyChanged("FilteredBy");
            RaisePropertyChanged("Filtered");
        }
        /// <summary>
        /// Loads the Meta when you
        /// have index results loaded to the Cards property
        /// </summary>
        private void SuperimposeMeta()
        {
            // Layers Meta rows from the shared database onto the loaded cards; with no results it
            // returns before touching the database.
            if (Cards == null)
                return;
            using (var Sql = SqlUtil.SharedDatabase.Meta())
            {
                if (Sql.Reader != null)
                {
                    while (Sql.Reader.Read())
                    {
                        // Each row's Json column is parsed into a JObject and wrapped in a Meta.
                        // Each row updates at most one card: the first that passes the test below.
                        var Json = Sql.Reader["Json"].ToString();
                        var JsonObject = JsonConvert.DeserializeObject(
                            Json) as JObject;
                        var Meta = new Meta(JsonObject);
                        // Example: a card holds MetaId 5 created at 09:00. A row with MetaId 7
                        // created at 10:00 replaces it; MetaId 7 created at 08:00 does not; MetaId
                        // 5 is never reapplied, whatever its Created value.
                        var Card = Cards.Where(CardViewModel =>
                            /* First, they must the be same card */
                            CardViewModel.Card.ShortCode == Meta.ShortCode
                            /* FallBack: If they don't have Meta yet, Load it */
                            && ((CardViewModel.Card.Meta == null)
                            /* Overwrite: if they have different MetaIds 
                             * the db query is most accurate. */
                            || ((CardViewModel.Card.Meta != null)
                            && (CardViewModel.Card.Meta.MetaId != Meta.MetaId)
                            /* Overwrite only if the Local Card is not newer
                             * than the db query. */
                            && (CardViewModel.Card.Meta.Created <= Meta.Created))))
                        .Select(CardViewModel => CardViewModel.Card).FirstOrDefault();
                        if (Card != null)
                            Card.Meta = Meta;
                    }
                }
            }
        }
        /// <summary>
        /// Loads the CardEx when you
        /// have index results loaded to the Cards property
        /// </summary>
        private void SuperimposeCardEx()
        {
            // Works like SuperimposeMeta, but for CardEx rows, and the match also requires an
            // equal CardVersion.
            if (Cards == null)
                return;
            using (var Sql = SqlUtil.SharedDatabase.CardEx())
            {
                if (Sql.Reader != null)
                {
                    while (Sql.Reader.Read())
                    {
                        var Json = Sql.Reader["Json"].ToString();
                        var JsonObject = JsonConvert.DeserializeObject(
                            Json) as JObject;
                        var CardEx = new CardEx(JsonObject);
                        // The matching also checks CardVersion, so an extension row applies only
                        // to the card version it was written for. Example: a row for version 2
                        // skips a loaded card at version 3 with the same ShortCode.
                        var Card = Cards.Where(CardViewModel =>
                            /* First, they must the be same card */
                            CardViewModel.Card.ShortCode == CardEx.ShortCode
                            && CardViewModel.Card.CardVersion == CardEx.CardVersion
                            /* FallBack: If they don't have CardEx yet, Load it */
                            && ((CardViewModel.Card.CardEx == null)
                            /* Overwrite: if they have different ExIds 
                             * the db query is most accurate. */
                            || ((CardViewModel.Card.CardEx != null)
                            && (CardViewModel.Card.CardEx.ExId != CardEx.ExId)
                            /* Overwrite only if the Local Card is not newer
                             * than the db query. */
                            && (CardViewModel.Card.CardEx.Created <= CardEx.Created))))
                        .Select(CardViewModel => CardViewModel.Card).FirstOrDefault();
                        if (Card != null)
                            Card.CardEx = CardEx;
                    }
                }
            }
        }
        /// <summary>
        /// Selects the Latest Meta Information from your cards (good after save).
        /// </summary>
        public void MergeMeta(Meta Meta)
        {
            // Matches only on ShortCode and applies to the first matching card. Unlike
            // SuperimposeMeta, it ignores MetaId and Created, so the given Meta always wins. Cards
            // must be non-null when this is called.
            var Card = Cards.Where(CardViewModel => CardViewModel.Card.ShortCode == Meta.ShortCode)
                .Select(CardViewModel => CardViewModel.Card).FirstOrDefault();
            if (Card != null)
            {
                if (Card.Meta == null)
                {
                    Card.Meta = Meta;
                }
                else
                {
                    // An existing Meta is updated through Copy, keeping the same Meta instance on
                    // the card instead of assigning a new one.
                    Card.Meta.Copy(Meta);
                }
            }
        }
        /// <summary>
        /// Counterpart of MergeMeta for CardEx. It matches on both ShortCode and CardVersion,
        /// always applies the given CardEx to the first match, and also expects Cards to be
        /// non-null.
        /// </summary>
        public void MergeCardEx(CardEx CardEx)
        {
            var Card = Cards.Where(CardViewModel =>
                CardViewModel.Card.ShortCode == CardEx.ShortCode
                && CardViewModel.Card.CardVersion == CardEx.CardVersion)
                .Select(CardViewModel => CardViewModel.Card).FirstOrDefault();
            if (Card != null)
            {
                if (Card.CardEx == null)
                {
                    Card.CardEx = CardEx;
                }
                else
                {
                    // An existing CardEx is updated in place through Copy, so the card keeps the
                    // same CardEx instance.
                    Card.CardEx.Copy(CardEx);
                }
            }
        }
    }
}

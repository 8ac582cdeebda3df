/*
 * Holds the state of a directory search (what, where, geocode, page) and turns service results
 * into card view models for binding. SearchCommand clears the exception message, fills Where
 * through Locate when it is empty, then calls Search, which queries Web.Service.Search and builds
 * cards through Translate. Failures are caught and sent through Messenger as warning messages,
 * after which the command clears SearchMode and raises SearchComplete through DispatcherUtil.
 * LocateCommand runs Locate alone on a background task. IsMissingWhat and IsMissingWhere depend on
 * IsSearchComplete, so Search raises their change notices itself when it finishes.
 */
namespace Ralsalio.Controls
{
    #region Imports

    using System;
	using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Linq;
	using System.Net;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

	using Ralsalio.Card;
    using Ralsalio.Card.Items;
	using Ralsalio.Web.Items;
	using Ralsalio.Settings;
    using MvvmFoundation.Wpf;
	
	#endregion

	#region Class : DirectoryResultsViewModel
	public class DirectoryResultsViewModel : BaseViewModel
    {
        #region Bindable Properties

        #region Property : LocateMode

        private String mLocateMode;

	    public string LocateMode
	    {
	        get { return mLocateMode; }
	        set
            {
	            if (mLocateMode != value)
                {
	                mLocateMode = value;
	                RaisePropertyChanged("LocateMode");
	            }
	        }
	    }

		#endregion

		#region Property : SearchMode

		private String mSearchMode;

		public string SearchMode
		{
			get { return mSearchMode; }
			set
			{
				if (mSearchMode != value)
				{
					mSearchMode = value;
					RaisePropertyChanged("SearchMode");
				}
			}
		}

		#endregion

		#region Property : Cards

		private ObservableCollection<CardViewModel> mCards;

		public ObservableCollection<CardViewModel> Cards
		{
			get { return mCards; }
			set
			{
				// Replacing the collection with another instance raises the change; adding or
				// removing items in the same instance raises nothing here.
				if (!ReferenceEquals(mCards, value))
				{
					mCards = value;
					RaisePropertyChanged("Cards");
				}
			}
		}

		#endregion

        #region Property : SelectedCard

        private CardViewModel mSelectedCard;
	    
        public CardViewModel SelectedCard 
        {
	        get { return mSelectedCard; }
	        set
            {
	            if (!ReferenceEquals(mSelectedCard, value))
                {
	                mSelectedCard = value;
	                RaisePropertyChanged("SelectedCard");
	            }
	        }
	    }

	    #endregion

        #region Property : SelectedCards

        private List<CardViewModel> mSelectedCards;

	    public List<CardViewModel> SelectedCards 
        {
	        get { return mSelectedCards; }
	        set
            {
	            if (!ReferenceEquals(mSelectedCards, value))
                {
	                mSelectedCards = value;
	                RaisePropertyChanged("SelectedCards");
                    // SelectedShortCodes is computed from SelectedCards, so its binding is
                    // refreshed here too. Changing items inside the same list raises neither
                    // notice.
                    RaisePropertyChanged("SelectedShortCodes");
                }
	        }
	    }

	    #endregion

        #region Property : SelectedShortCodes
        /// <summary>
        /// Returns a read-only collection of ShortCodes corresponding to the SelectedCards 
        /// </summary>
	    public IList<String> SelectedShortCodes 
        {
            get 
            {
                // A new list is built on every read, so changes to the returned list do not reach
                // SelectedCards. Null SelectedCards gives null, and entries whose Card is null are
                // skipped: three selected cards with one null Card give two short codes.
                return ((SelectedCards == null) ? null : SelectedCards.Where(SelectedCard => (SelectedCard.Card != null)).Select(SelectedCard => SelectedCard.Card.ShortCode).ToList());
            }
	    }
	    #endregion

        #region Property : IsSearchComplete
        
	    private bool mIsSearchComplete;
	    
        public bool IsSearchComplete 
        {
	        get { return mIsSearchComplete; }
	        set
            {
	            if (mIsSearchComplete != value)
                {
	                mIsSearchComplete = value;
	                RaisePropertyChanged("IsSearchComplete");
	            }
	        }
	    }

        #endregion

        #region Property : EmptyMessage

        private String mEmptyMessage = "No results returned";

        public string EmptyMessage
        {
            get { return mEmptyMessage; }
            set
            {
                if (mEmptyMessage != value)
                {
                    mEmptyMessage = value;
                    RaisePropertyChanged("EmptyMessage");
                }
            }
        }

        #endregion

        #region Property : Hits

        private int mHits;
	    
        public int Hits 
        {
	        get { return mHits; }
	        set
            {
	            if (mHits != value)
                {
	                mHits = value;
	                RaisePropertyChanged("Hits");
	            }
	        }
	    }
        #endregion

        #region Property : Suggestions

        private IList<string> mSuggestions;

	    public IList<string> Suggestions 
        {
	        get { return mSuggestions; }
	        set
            {
	            if (!ReferenceEquals(mSuggestions, value))
                {
	                mSuggestions = value;
	                RaisePropertyChanged("Suggestions");
	            }
	        }
	    }

        #endregion

        #region Property : What

        private String mWhat;

	    public string What 
        {
	        get { return mWhat; }
	        set
            {
	            if (mWhat != value)
                {
	                mWhat = value;
	                RaisePropertyChanged("What");
                    // IsMissingWhat is derived from What, so its binding must be refreshed
                    // whenever What changes.
                    RaisePropertyChanged("IsMissingWhat");
	            }
	        }
	    }

	    /// <summary>
	    /// Returns true if the "What" text property is empty or null.
	    /// </summary>
	    public bool IsMissingWhat
	    {
			// Stays false until a search has completed, so an empty field is not flagged before
			// the user has searched. The IsSearchComplete setter does not raise this notice, so
			// Search raises it in its finally block.
			get { return (IsSearchComplete && string.IsNullOrEmpty(What)); }
	    }
	    #endregion

        #region Property : Where

        private String mWhere;
	    
        public string Where 
        {
	        get { return mWhere; }
	        set
            {
	            if (mWhere != value)
                {
	                mWhere = value;
	                RaisePropertyChanged("Where");
                    RaisePropertyChanged("IsMissingWhere");
	                // Any edit to Where clears the error flag that Search set for a location the
	                // service could not resolve.
	                IsWhereError = false;
	            }
	        }
	    }

	    /// <summary>
        /// Returns true if the "Where" text property is empty or null.
	    /// </summary>
	    public bool IsMissingWhere
        {
            get { return (IsSearchComplete && string.IsNullOrEmpty(Where)); }
		}

        #endregion

        #region Property : IsWhereError

        private Boolean mIsWhereError;

	    public bool IsWhereError
	    {
	        get { return mIsWhereError; }
	        // The setter is private: only the Where setter and Search change this flag.
	        private set
            {
	            if (mIsWhereError != value)
                {
	                mIsWhereError = value;
	                RaisePropertyChanged("IsWhereError");
	            }
	        }
	    }

	    #endregion

        #region Property : GeoCode

        private GeoCode mGeoCode;

	    public GeoCode GeoCode 
        {
	        get { return mGeoCode; }
	        set
            {
	            if (!ReferenceEquals(mGeoCode, value))
                {
	                mGeoCode = value;
	                RaisePropertyChanged("GeoCode");
	            }
	        }
	    }

	    #endregion

        #region Property : PageRange

        /// <summary>
        /// Starts at "1" and is passed unchanged to Web.Service.Search as the page range.
        /// </summary>
        private String mPageRange = "1";
	    
        public string PageRange 
        {
	        get { return mPageRange; }
	        set
            {
	            if (mPageRange != value)
                {
	                mPageRange = value;
	                RaisePropertyChanged("PageRange");
	            }
	        }
	    }
        #endregion

        #endregion

        #region ICommands

		#region Property : LocateCommand
		
		private RelayCommand<string> mLocateCommand;

		public ICommand LocateCommand
		{
			get
			{
				// Created once on first read; the string parameter is ignored. The work runs on a
				// task from Task.Factory.StartNew so the calling thread is not held while the
				// location lookup runs.
				return mLocateCommand ?? (mLocateCommand = new RelayCommand<String>(p =>
					{
					    System.Action job = () =>
					        {
					            try
					            {
					                LocateMode = "Locating";
					                Locate();
					            }
					            catch (Exception e)
					            {
					                // The caught exception is thrown again inside an action handed
					                // to DispatcherUtil.Invoke, so it is raised there rather than
					                // staying inside a task that nothing waits on.
					                System.Action wrapBummer = () =>
					                    {
					                        throw e;
					                    };
					                DispatcherUtil.Invoke(wrapBummer);
					            }
					            finally
					            {
					                // Runs after the dispatcher call returns, so LocateMode is
					                // cleared on success and on failure alike.
					                LocateMode = null;
					            }
					        };
					    System.Threading.Tasks.Task.Factory.StartNew(job);
					}));
			}
		}

		#endregion
 
        #region Property : GetSearchCommand

        private AsyncDelegateCommand mSearchCommand;

        public ICommand SearchCommand 
        {
            get 
            {
				if (mSearchCommand == null)
				{
					mSearchCommand = new AsyncDelegateCommand(() =>
					{
						// Sending null under ExceptionMessage clears any warning left by the
						// previous search before this one starts.
						Messenger.NotifyColleagues(ExceptionMessage, null);
						try
						{
							//If the Where text property is null or empty then perform any local look-up operation first.
							if (String.IsNullOrEmpty(Where))
							{
								// With no Where, a location lookup runs first so Search has a city
								// and GeoCode to work with. If Locate finds no location, Where
								// stays empty and Search returns with no cards.
								SearchMode = "Locating";
								try
								{
									LocateMode = "Locating";
									// An exception here skips Search and falls through to the
									// catch blocks below, so it is reported the same way as a
									// failed search.
									Locate();
								}
								finally
								{
									LocateMode = null;
								}
							}
							//Then perform a normal search.
							SearchMode = "Searching";
							Search();
						}
						catch (Web.InternetConnectionException InternetConnectionException)
						{
							Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Unable to connect to the Internet. Please check your Internet connection", InternetConnectionException).HideStackTrace());
						}
						catch (WebException WebException)
						{
							// Each known status is mapped to its own user-facing text with the
							// stack trace hidden; for example Timeout shows the "did not receive
							// response" text. ProtocolError adds WebException.Message to its text,
							// and the default branch keeps the stack trace.
							switch (WebException.Status)
							{
								case WebExceptionStatus.ConnectFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Cannot perform search - unable to connect to server. Please try again.", WebException).HideStackTrace());
									break;
								case WebExceptionStatus.ConnectionClosed:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search request did not complete - can no longer communicate with server. Please try again.", WebException).HideStackTrace());
									break;
								case WebExceptionStatus.KeepAliveFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search request did not complete - can no longer communicate with server. Please try again.", WebException).HideStackTrace());
									break;
								case WebExceptionStatus.MessageLengthLimitExceeded:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search request did not complete - message size is too large. Please try again.", WebException).HideStackTrace());
									break;
								case WebExceptionStatus.NameResolutionFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Cannot perform search - cannot resolve address of server. Please try again.", WebException).HideStackTrace());
									break;
								case WebExceptionStatus.ProtocolError:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn(String.Format("Search request did not complete - {0}. Please try again.", WebException.Message), WebException).HideStackTrace());
									break;
								case WebExceptionStatus.ProxyNameResolutionFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Cannot perform search - cannot resolve address of proxy server. Please try again.", WebException).HideStackTrace());
									break;
								case WebExceptionStatus.ReceiveFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search failed - request was not successfully received from the server. Please try again.", WebException).HideStackTrace());
									break;
								case WebExceptionStatus.RequestProhibitedByCachePolicy:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Cannot perform search - nature of request prevents caching and caching is required. Please try again.", WebException).HideStackTrace());
									break;
								case WebExceptionStatus.RequestProhibitedByProxy:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Cannot perform search - request is not authorised by proxy server. Please try again.", WebException).HideStackTrace());
									break;
								case WebExceptionStatus.SendFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search failed - request was not successfully sent to the server. Please try again.", WebException).HideStackTrace());
									break;
								case WebExceptionStatus.ServerProtocolViolation:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search failed - received unexpected response from the server. Please try again.", WebException).HideStackTrace());
									break;
								case WebExceptionStatus.Timeout:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Did not receive response from server in a timely manner. Please try again.", WebException).HideStackTrace());
									break;
								case WebExceptionStatus.TrustFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Will not perform search - server certificate could not be validated.", WebException).HideStackTrace());
									break;
								default:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Unable to return search results", WebException));
									break;
							}
						}
						catch (Exception Exception)
						{
							// Any other failure is shown with the exception's own message and its
							// stack trace.
							Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn(Exception.Message, Exception));
						}
						finally
						{
							// Runs whether the search succeeded or failed, so the busy mode is
							// always cleared and listeners always hear that the search ended.
							SearchMode = null;
							if (SearchComplete != null)
							{
								// Raised through DispatcherUtil with null event arguments, while
								// RaiseSearchComplete passes a new EventArgs and raises the event
								// on the caller's thread.
								System.Action act = () => SearchComplete(this, null);
								DispatcherUtil.Invoke(act);
							}
						}
					});
				}
				return mSearchCommand;
            }
        }
        #endregion

        #region Watch these ICommands

        public event EventHandler SearchComplete;

        /// <summary>
        /// Lets derived classes raise SearchComplete themselves; handlers run on the thread that
        /// calls this method.
        /// </summary>
        protected void RaiseSearchComplete()
        {
            if (SearchComplete != null)
                SearchComplete(this, new EventArgs());
        }

        #endregion

        #region Property : OpenCardCommand

        private RelayCommand<String> mOpenCardCommand;

        public ICommand OpenCardCommand
        {
            get
            {
                // Forwards the command parameter as an "OpenCard" message; nothing happens when
                // Messenger is null.
                return mOpenCardCommand ?? (mOpenCardCommand = new RelayCommand<String>(p =>
                {
                    if (Messenger != null)
                        Messenger.NotifyColleagues("OpenCard", p);
                }));
            }
        }
        #endregion

        #endregion

        #region Methods

        #region Private Methods

        #region Method : RalsalioId
        /// <summary>
        /// Returns the first part of the "Ralsalio" string.
        /// </summary>
        /// <param name="Ralsalio">"Ralsalio" string, with parts separated by '*'</param>
        /// <returns>The first part or null</returns>
		private String RalsalioId(String Ralsalio)
		{
			// Null or empty input gives null. Otherwise the value is split on '*' and the first
			// part is returned: "A*B*C" gives "A", and a value with no '*' is returned whole.
			if (String.IsNullOrEmpty(Ralsalio))
				return null;
			char[] Separator = {'*'};
			String[] Parts = Ralsalio.Split(Separator);
			if (Parts.Length > 0)
				return Parts[0];
			return null;
		}
		#endregion

        #region Method : StarId
        /// <summary>
        /// Returns the second part of the "Ralsalio" string.
        /// </summary>
        /// <param name="Ralsalio">"Ralsalio" string, with parts separated by '*'</param>
        /// <returns>The second part or null</returns>
		private String StarId(String Ralsalio)
		{
			// Returns the part after the first '*': "A*B*C" gives "B", while "A" gives null
			// because splitting it yields only one part.
			if (String.IsNullOrEmpty(Ralsalio))
				return null;
			char[] Separator = {'*'};
			String[] Parts = Ralsalio.Split(Separator);
			if (Parts.Length > 1)
				return Parts[1];
			return null;
		}
		#endregion

        #region Method : GroupCode
        /// <summary>
        /// Keeps the text before the first '*' of the group value: "G1*x" gives "G1". Null or empty
        /// input gives null.
        /// </summary>
        private String GroupCode(String Group)
        {
            if (String.IsNullOrEmpty(Group))
                return null;
            char[] Separator = { '*' };
            String[] Parts = Group.Split(Separator);
            if (Parts.Length > 0)
                return Parts[0];
            return null;
        }
        #endregion

        #region Method : Translate
        /// <summary>
        /// Builds one preview card per hit in result order. The card's class is chosen from the
        /// numeric CardType, the fields common to every card type are filled in, and each card
        /// carries this view model, the raw hit and a map URL in Aux.
        /// </summary>
        private ObservableCollection<Ralsalio.Card.Base> Translate(Search DirectorySearch)
        {
            var Cards = new ObservableCollection<Ralsalio.Card.Base>();

            Ralsalio.Card.Base Card;
            foreach (var Hit in DirectorySearch.Results)
            {
                Card = null;
				// The hit's title goes to a different field per type: CompanyName for Listing,
				// ContactFirstName for Business and Title for Info. Unknown types get a bare Base
				// with no title or phone.
				switch (Hit.CardType)
				{
					case (Int16)Ralsalio.Card.CardType.Listing:
						Card = new Ralsalio.Card.Listing { CompanyName = Hit.Title, Slogan = Hit.Slogan, Phone1 = new Ralsalio.Card.Items.Phone("Phone_1") { Number = Hit.Phone, Formatted = Hit.PhoneFormatted } };
						break;
					case (Int16)Ralsalio.Card.CardType.Business:
						Card = new Ralsalio.Card.Business { ContactFirstName = Hit.Title, Slogan = Hit.Slogan, Phone1 = new Ralsalio.Card.Items.Phone("Business_Phone_1") { Number = Hit.Phone, Formatted = Hit.PhoneFormatted } };
						break;
					case (Int16)Ralsalio.Card.CardType.Info:
						Card = new Ralsalio.Card.Info { Title = Hit.Title, Phone1 = new Ralsalio.Card.Items.Phone("Phone_1") { Number = Hit.Phone, Formatted = Hit.PhoneFormatted } };
						break;
					default:
						Card = new Ralsalio.Card.Base();
						break;
				}
                // Common properties
                Card.ShortCode = Hit.ShortCode;
                Card.CardId = Hit.CardId;
                // Every translated card is flagged as a preview stub built from a search hit, not
                // as a fully loaded card.
                Card.Audit.IsPreview = true;
                Card.Audit.IsStub = true;
				// The Int16 value is cast straight to the enum, so an unknown number is kept as it
				// is even though the default branch built a plain Base card.
				Card.CardType = (Ralsalio.Card.CardType)Hit.CardType;
				Card.Star = new Ralsalio.Card.Items.Star { Id = RalsalioId(Hit.Ralsalio), StarId = StarId(Hit.Ralsalio), FriendlyName = Hit.RalsalioDisplay };
                Card.CardGroup = GroupCode(Hit.Group);
                Card.Address = new Address("Address") { Address1 = Hit.Address1, City = Hit.City, State = Hit.State, Country = Hit.Country };
                Card.Url = Hit.Url;
				// Images (for cover images)

				for (int Index = 0; Index < Hit.Images.Count; Index++)
				{
					String AccessCode = null;
					if (Index < Hit.AccessCodes.Count)
						AccessCode = Hit.AccessCodes[Index];

					String Image = null;
					if ((Index < Hit.Images.Count) && (!String.IsNullOrEmpty(Hit.Images[Index])))
						Image = String.Format("{0}_{1}", Hit.Images[Index], Index.ToString());
					if ((String.IsNullOrEmpty(Image)) && (Index < Hit.Related.Count) && (!String.IsNullOrEmpty(Hit.Related[Index])))
						Image = String.Format("{0}_0", Hit.Related[Index]);
						
					// A URL is built only when both an image name and an access code exist,
					// otherwise the image gets null. Example: access code "X" and image name "abc"
					// at position 1 give "http:X/webview_resized/webview_resized_abc_1.jpg".
					Card.Images.Add(new CardImage((String.IsNullOrEmpty(Image) || String.IsNullOrEmpty(AccessCode) ? null : String.Format("http:{0}/webview_resized/webview_resized_{1}.jpg", AccessCode, Image))));
				}

				// Both cover indexes are set even when the hit has fewer than two images.
				Card.CoverImage1Index = 0;
				Card.CoverImage2Index = 1;

				// The map URL uses the view model's GeoCode from the whole search, not the hit's
				// own GeoLocation. GeoCode must therefore be set and non-null before Translate
				// runs.
				Card.Aux = new { ViewModel = this, Hit, Map = String.Format("http://{0}/mapping/mapping.php?directions=0&shortcode={1}&precise={2},{3}", Env.RalsalioDomain, Card.ShortCode, GeoCode.Latitude, GeoCode.Longitude) };

				Card.GeoCode = Hit.GeoLocation;
                Card.DescriptionLong = Hit.Description;
                // Tags are split on single spaces, so two spaces in a row give an empty tag.
                Card.Tags = Hit.Tags.Split(' ');

                Card.BingMaps = Hit.BingMaps;

                Card.CardVersion = Hit.CurrentVersion;

                // Add card to cards collection
                Cards.Add(Card);
            }

            return Cards;
        }
        #endregion

		#endregion

		#region Public Methods
		
		#region Method : Locate
		public void Locate()
		{
			// When no location is found, Where and GeoCode keep their values. Setting Where also
			// clears IsWhereError and raises IsMissingWhere.
			Location Location = Web.Service.FindMyLocation(null);
			if (Location != null)
			{
				Where = Location.City;
				GeoCode = Location.GeoCode;
			}
		}
		#endregion

        #region Method : Search
		public void Search()
		{
			try
			{
				// Reset these flags now - so it is correct if there is no WHAT or WHERE
				// If WHERE is invalid it will be reset to TRUE later
				IsWhereError = false;
				// An empty What or Where clears the results and returns before IsSearchComplete is
				// set to false. The finally block still marks the search complete, so the matching
				// IsMissing flag turns true.
				if (String.IsNullOrEmpty(What))
				{
					Cards = null;
					Hits = 0;
					Suggestions = new List<String>();
					return;
				}

				if (String.IsNullOrEmpty(Where))
				{
					Cards = null;
					Hits = 0;
					Suggestions = new List<String>();
					return;
				}

				Search search;

				// Set to false while the service call runs, so both IsMissing flags read false
				// during a search.
				IsSearchComplete = false;

				search = Web.Service.Search(What, Where, GeoCode, PageRange);
				// A null result leaves the earlier Cards, Hits and Suggestions in place; the
				// finally block still marks the search complete.
				if (search == null)
					return;
				Hits = search.Hits;
				Suggestions = search.Suggestions.Select(Suggestion => Suggestion.Text).ToArray();
				// When the service returns no location, the typed Where is kept and flagged as an
				// error. Otherwise Where is replaced with the service's location.
				if (String.IsNullOrEmpty(search.Location))
					IsWhereError = true;
				else
					Where = search.Location;
				// Must be assigned before Translate, because the map URLs built there read
				// GeoCode.
				GeoCode = search.GeoCode;

				ObservableCollection<Ralsalio.Card.Base> DirectoryCards = Translate(search);
				// Each card is wrapped in a CardViewModel that shares this view model's Messenger.
				// Cards is replaced once, so bindings see a single change.
				Cards = new ObservableCollection<CardViewModel>(DirectoryCards.Select(DirectoryCard => new CardViewModel(this.Messenger) { Card = DirectoryCard }));
			}
			finally
			{
				// Always runs, including after an early return or an exception, so the
				// missing-field flags are re-evaluated against the final What and Where.
				IsSearchComplete = true;
				RaisePropertyChanged("IsMissingWhat");
				RaisePropertyChanged("IsMissingWhere");
			}
		}
		#endregion

		#endregion

		#endregion
	}
	#endregion
}

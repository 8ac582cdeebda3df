/*
 * Extends the search view model with a showcase result set, message display, version checks and an
 * optional timed refresh. The constructor wires Messenger handlers that set Exception and Info,
 * re-marks indexed showcase cards after each showcase search, and, when AutoUpdate is on, starts a
 * timer whose ticks post SearchResults.UpdateCommand to the dispatcher. Startup runs the
 * welcome-card check, the showcase search and the main search on a background task and sends
 * failures back to the dispatcher. CheckCredentials compares the subscription's version with
 * CurrentVersion through PlusIsOld and shows the upgrade bar when the build first becomes old.
 */
namespace Ralsalio.Controls
{
    #region Imports

    using System;
	using System.Collections.Generic;
    using System.Linq;
    using System.Security.Principal;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using NLog;

	using Ralsalio.Card;
    using Ralsalio.Card.Items;
	using Ralsalio.Settings;

	using MvvmFoundation.Wpf;
	
	#endregion

	#region Class : GalleryViewModel
    public class GalleryViewModel : SearchViewModel
	{

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
		public GalleryViewModel(SearchResultsViewModel SearchResults, ShowcaseResultsViewModel ShowcaseResults, Boolean AutoUpdate, Int32 AutoUpdateInterval, Dispatcher Dispatcher, Messenger Messenger)
			:base(SearchResults, Messenger)
        {
            #region Constructor Body
            if (ShowcaseResults == null)
			    throw new ArgumentNullException("ShowcaseResults");
            if (Dispatcher == null)
				throw new ArgumentNullException("Dispatcher");
            if (Messenger == null)
				throw new ArgumentNullException("Messenger");

			// A ClearExceptionMessage notice runs ClearExceptionCommand, which sets Exception to
			// null.
			Messenger.Register(ClearExceptionMessage, () => ClearExceptionCommand.Execute(null));

			// Messages posted under ExceptionMessage or InfoMessage replace Exception or Info; a
			// null payload clears the display.
			Messenger.Register<MessageViewModel>(ExceptionMessage, p => Exception = p);
			Messenger.Register<MessageViewModel>(InfoMessage, p => Info = p);

			// Showcase
			this.ShowcaseResults = ShowcaseResults;
            // After every completed showcase search, the showcase cards that are already in the
            // local index lose their preview flag.
            this.ShowcaseResults.SearchComplete += (ShowcaseResultsSender, ShowcaseResultsArgs) => MarkIndexedCards();
            
            this.Messenger = Messenger;
			this.Dispatcher = Dispatcher;
			if (AutoUpdate)
				AutoUpdateTimer = new System.Threading.Timer(AutoUpdate_Tick, new System.Threading.AutoResetEvent(true), TimeSpan.FromSeconds(AutoUpdateInterval), TimeSpan.FromSeconds(AutoUpdateInterval));
            #endregion
        }
        #endregion

        #region Bindable Properties

        #region Property : AutoUpdateTimer
        /// <summary>
		/// The timer that periodically updates the cards from the online directory
		/// </summary>
		private System.Threading.Timer AutoUpdateTimer;
		#endregion

		#region Property : ShowcaseResults

		public ShowcaseResultsViewModel ShowcaseResults { get; private set; }

        #endregion

        #region Property : ShowShowcase

		/// <summary>
		/// On by default, so Startup runs the showcase search unless this has been switched off
		/// first.
		/// </summary>
		private bool mShowShowcase = true;

		public bool ShowShowcase
		{
            get { return mShowShowcase; }
		    set
            {
                if (mShowShowcase != value)
                {
                    mShowShowcase = value;
                    if (mShowShowcase)
                    {
                        // Turning the showcase on starts its search once, if it has not started
                        // yet. Turning it off does not stop a search that is already running.
                        if (!ShowcaseResults.IsSearchStarted)
                            ShowcaseResults.SearchCommand.Execute(null);
                    }
                    RaisePropertyChanged("ShowShowcase");
                }
            }
		}
        #endregion

        #region Property : Exception

		private MessageViewModel mException;

		public MessageViewModel Exception
	    {
		    get { return mException; }
		    set
            {
		        if (mException != value)
                {
					mException = value;
                    // The change notice uses the ExceptionMessage constant as the property name.
                    RaisePropertyChanged(ExceptionMessage);
                }
		    }
	    }

	    #endregion

		#region Property : Info

		private MessageViewModel mInfo;

		public MessageViewModel Info
		{
			get { return mInfo; }
			set
			{
				if (mInfo != value)
				{
					mInfo = value;
					RaisePropertyChanged(InfoMessage);
				}
			}
		}
		#endregion

        #region Property : CurrentVersion

        private String mCurrentVersion;

	    public string CurrentVersion
	    {
	        get { return mCurrentVersion; }
	        set
            {
	            if (mCurrentVersion != value)
                {
	                mCurrentVersion = value;
	                RaisePropertyChanged("CurrentVersion");
                    RaisePropertyChanged("CurrentVersionDisplay");
	            }
	        }
	    }

        public string CurrentVersionDisplay 
        {
            get { return MajorMinor(CurrentVersion); }
        }

        #endregion

        #region Property : OnlineVersion

        private String mOnlineVersion;

	    public string OnlineVersion
	    {
	        get { return mOnlineVersion; }
	        set
            {
	            if (mOnlineVersion != value)
                {
	                mOnlineVersion = value;
	                RaisePropertyChanged("OnlineVersion");
                    RaisePropertyChanged("OnlineVersionDisplay");
	            }
	        }
	    }

        public string OnlineVersionDisplay
        {
            get { return MajorMinor(OnlineVersion); }
        }

        #endregion

        #region Property : IsOld

        private Boolean mIsOld;

	    public bool IsOld
	    {
	        get { return mIsOld; }
	        set
            {
	            if (mIsOld != value)
                {
	                mIsOld = value;
	                RaisePropertyChanged("IsOld");
	            }
	        }
	    }
	    #endregion

        #region Property : ShowUpgradeInfoBar

        private Boolean mShowUpgradeInfoBar;

	    public bool ShowUpgradeInfoBar
	    {
	        get { return mShowUpgradeInfoBar; }
	        set
            {
	            if (mShowUpgradeInfoBar != value)
                {
	                mShowUpgradeInfoBar = value;
	                RaisePropertyChanged("ShowUpgradeInfoBar");
	            }
	        }
	    }
	    #endregion

        #endregion

        #region ICommands

        #region Property : ClearException

        private RelayCommand mClearExceptionCommand;

		public ICommand ClearExceptionCommand
		{
			get
			{
				return mClearExceptionCommand ?? (mClearExceptionCommand = new RelayCommand(() =>
				{
					Exception = null;
				}));
			}
		}
        #endregion
        
        #region Property : ClearUpgradeInfoBarCommand

        private RelayCommand mClearUpgradeInfoBarCommand;

        public ICommand ClearUpgradeInfoBarCommand
        {
            get
            {
                return mClearUpgradeInfoBarCommand ?? (mClearUpgradeInfoBarCommand = new RelayCommand(() =>
                {
                    ShowUpgradeInfoBar = false;
                }));
            }
        }
        #endregion
        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Forces the UI form into "startup" mode and starts the showcase and card searches in the background.
        /// </summary>
        /// <param name="Selection">If not null, then the card to select once the search has run</param>
        public void Startup(Ralsalio.Card.Base Selection)
        {
            // The mode is set on the calling thread before the background job starts, so the UI
            // shows "Initialising" at once.
            SearchResults.Mode = InitialiseMode;
            Action job = () =>
                {
                    try
                    {
                        // The steps run in a fixed order: welcome-card check, then the showcase
                        // search (if shown and not yet started), then the main search, then
                        // selection. Selection happens once SearchCommand.Execute returns.
                        CardUtil.CheckWelcomeCard();
                        if (ShowShowcase)
                        {
                            if (!ShowcaseResults.IsSearchStarted)
                                ShowcaseResults.SearchCommand.Execute(null);
                        }
                        SearchResults.SearchCommand.Execute(null);
                        if (Selection != null)
                            SearchResults.SelectCard(Selection);
                    }
                    catch (Exception Bummer)
                    {
                        // The exception is thrown again inside Dispatcher.Invoke so that it
                        // surfaces on the dispatcher's thread instead of being left in the
                        // background task.
                        Action wrapBummer = () =>
                            {
                                throw Bummer;
                            };
                        Dispatcher.Invoke(wrapBummer);
                    }            
                };
            System.Threading.Tasks.Task.Factory.StartNew(job);
        }
		#endregion

		#region Private Methods

        #region Method : MajorMinor

        /// <summary>
        /// Null or empty input gives null. "7" gives "7" and "2.5.1" gives "2.5"; ".5" gives "5"
        /// because no dot is added after an empty first part.
        /// </summary>
        private String MajorMinor(String Version)
        {
            if (String.IsNullOrEmpty(Version))
                return null;

            StringBuilder buffer = new StringBuilder();
            String[] parts = Version.Split('.');
            if (parts.Length > 0)
                buffer.Append(parts[0]);
            if (parts.Length > 1)
            {
                if (buffer.Length > 0)
                    buffer.Append(".");
                buffer.Append(parts[1]);
            }
            return buffer.ToString();
        }
        #endregion
        
        #region Method : PlusVersion

        /// <summary>
        /// Also stores the online version for display. Parts are compared as integers, but only at
        /// positions present in both versions, and the first differing part decides. Example:
        /// current "1.4.2" against online "1.10" gives true, since 4 &lt; 10; current "1.4" against
        /// "1.4.1" gives false.
        /// </summary>
        private Boolean PlusIsOld(String OnlineVersion)
        {
			#region Declarations

		    this.OnlineVersion = OnlineVersion;

		    Boolean newer = false;
		    
            if (String.IsNullOrEmpty(OnlineVersion))
                return newer;

			#endregion

			// A missing current version, or any part that does not parse as an integer, counts as
			// old.
			if (CurrentVersion == null)
			    newer = true;
			else
			{
				String[] currentParts = CurrentVersion.Split('.');

			    String[] onlineParts = OnlineVersion.Split('.');

			    for (int indx = 0; indx < onlineParts.Length; indx++)
			    {
			        if (indx < currentParts.Length)
			        {
			            int currentValue;
			            if (!Int32.TryParse(currentParts[indx], out currentValue))
			            {
			                newer = true;
			                break;
			            }
			            int onlineValue;
			            if (!Int32.TryParse(onlineParts[indx], out onlineValue))
			            {
			                newer = true;
			                break;
			            }
			            if (currentValue != onlineValue)
			            {
			                newer = currentValue < onlineValue;
			                break;
			            }
					}
			    }
			}
			return newer;
        }
        #endregion

        #region Method : CheckCredentials

        /// <summary>
        /// The upgrade bar appears only when IsOld changes from false to true, and the code never
        /// hides it when IsOld returns to false. Nothing is checked when SubscriptionSettings is
        /// null. The base check always runs afterwards.
        /// </summary>
        public override void CheckCredentials()
        {
            if (UserSettings.SubscriptionSettings != null)
            {
                Boolean isOld = IsOld;
                IsOld = PlusIsOld(UserSettings.SubscriptionSettings.PlusVersion);
                if ((IsOld != isOld) && IsOld) // NOT this.IsOld
                    ShowUpgradeInfoBar = true;
            }
            base.CheckCredentials();
        }
        #endregion
        #region Method : MarkIndexedCards

        private void MarkIndexedCards()
        {
            if (ShowcaseResults.Cards == null) 
                return;
                
            IList<String> ShortCodes = new List<String>();
            // The index is opened and read inside a using block, so it is disposed before the
            // showcase cards are changed.
            using (CardsIndex Index = new CardsIndex())
            {
                Index.Open(Env.CardsIndexFolder);
                ShortCodes = Index.DistinctShortCodes();
            }

            // Showcase cards with a null Card are skipped. Each remaining card is checked against
            // the full short-code list.
            IEnumerable<CardViewModel> results = ShowcaseResults.Cards.Where(CardViewModel => CardViewModel.Card != null && ShortCodes.Contains(CardViewModel.Card.ShortCode));
			foreach (var CardView in results)
				CardView.Card.Audit.IsPreview = false;

		}
		#endregion

        #region Method : Auto_Tick

        /// <summary>
        /// Runs on a timer thread. The update is posted with BeginInvoke, so the event is set
        /// before the update has run on the dispatcher.
        /// </summary>
        private void AutoUpdate_Tick(object State)
		{
			System.Threading.AutoResetEvent signal = State as System.Threading.AutoResetEvent;

			Action act = () =>
				{
					SearchResults.UpdateCommand.Execute(null);
				};

            Dispatcher.BeginInvoke(act, new object[] {});

            // Signal that we have finished
            signal.Set();
        }
        #endregion
        #endregion
        #endregion

        #region Fields

        /// <summary>
        /// <see cref="Logger"/>
        /// </summary>
        private static Logger Log = LogManager.GetCurrentClassLogger();

        #region Field : DefaultCardType

        /// <summary>
        /// Holds -1 cast to CardType.
        /// </summary>
        public static Ralsalio.Card.CardType DefaultCardType = (Ralsalio.Card.CardType)(-1);

        #endregion

        #region Field : DefaultQueryString

	    public const string DefaultQueryString = "*"; 
        #endregion

	    #region Field : DefaultMode

	    public const string DefaultMode = "Loading";
        #endregion

        #region Field : InitialiseMode

	    /// <summary>
	    /// The mode that Startup gives SearchResults before its searches begin.
	    /// </summary>
	    public const string InitialiseMode = "Initialising";
        #endregion

        #region Field : Dispatcher

        /// <summary>
        /// Captured in the constructor and used to raise Startup failures and to post timer
        /// updates.
        /// </summary>
        private Dispatcher Dispatcher;

        #endregion

        #endregion
    }
    #endregion
}

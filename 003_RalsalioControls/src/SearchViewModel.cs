/*
 * Holds the state a search screen binds to: sign-in, sign-up and database flags, the displayed
 * user name, preview and directory toggles, and commands that open or email cards. The constructor
 * requires a results view model and a messenger, and it hands that messenger to the results so
 * both use one channel. The open commands do no work themselves; they post messages for colleagues
 * registered on the messenger. CheckCredentials re-reads stored settings and service state into
 * the flags, which otherwise keep their initial values.
 */
using System;
using System.Collections.Generic;

using Ralsalio;
using Ralsalio.Card;
using Ralsalio.Settings;
using Ralsalio.Sql;
using Ralsalio.Web;

using MvvmFoundation.Wpf;

namespace Ralsalio.Controls
{
	public class SearchViewModel : BaseViewModel
		{
		#region Constants
		
		/// <summary>
		/// Message name for a list of card codes to open; receivers must register under this same
		/// string.
		/// </summary>
		public const String OpenCardsMessage = "OpenCards";
		public const String DefaultQueryString = null;
		public const String DefaultMode = "Searching";
		public static CardType DefaultCardType = (CardType) (-1);
		
		#endregion Constants
		
		#region Fields

		private Boolean mIsLoggedIn;
		private Boolean mIsSignedUp;
		private String mUserName = "username";
		/// <summary>
		/// Computed when the object is constructed, so the shared database must already be a Sqlite
		/// instance at that point; CheckCredentials recomputes it.
		/// </summary>
		private Boolean mIsDatabaseReady = ((Sqlite) SqlUtil.SharedDatabase).Encrypted && Service.DatabaseKeySet;
		private Boolean mShowPreview = true;
		private Boolean mShowDirectory;

		private RelayCommand<String> mOpenCardCommand;
		private RelayCommand<IList<String>> mOpenCardsCommand;
		private RelayCommand<IList<String>> mEmailCardsCommand;
		
		#endregion Fields
		
		#region Properties
		
		public SearchResultsViewModel SearchResults
			{
			get;
			private set;
			}
			
		public Boolean IsLoggedIn
			{
			get
				{
				return mIsLoggedIn;
				}
			set
				{
				if (value != mIsLoggedIn)
					{
					mIsLoggedIn = value;
					RaisePropertyChanged("IsLoggedIn");
					}
				}
			}

		public Boolean IsSignedUp
			{
			get
				{
				return mIsSignedUp;
				}
			set
				{
				if (value != mIsSignedUp)
					{
					mIsSignedUp = value;
					RaisePropertyChanged("IsSignedUp");
					}
				}
			}
			
		public String UserName
			{
			get
				{
				return mUserName;
				}
			set
				{
				if (value != mUserName)
					{
					mUserName = value;
					RaisePropertyChanged("UserName");
					}
				}
			}
			
		public Boolean IsDatabaseReady
			{
			get
				{
				return mIsDatabaseReady;
				}
			set
				{
				if (mIsDatabaseReady != value)
					{
					mIsDatabaseReady = value;
					RaisePropertyChanged("IsDatabaseReady");
					}
				}
			}

		public Boolean ShowPreview
			{
			get
				{
				return mShowPreview;
				}
			set
				{
				if (mShowPreview != value)
					{
					mShowPreview = value;
					RaisePropertyChanged("ShowPreview");
					}
				}
			}

		public Boolean ShowDirectory
			{
			get
				{
				return mShowDirectory;
				}
			set
				{
				if (mShowDirectory != value)
					{
					mShowDirectory = value;
					RaisePropertyChanged("ShowDirectory");
					}
				}
			}

		public System.Windows.Input.ICommand OpenCardCommand
			{
			get
				{
				if (mOpenCardCommand == null)
					{
					// Posts the single card code under the "OpenCard" message name; no can-execute
					// test is supplied.
					mOpenCardCommand = new RelayCommand<String>((p) =>
						{
						if (Messenger != null)
							{
							Messenger.NotifyColleagues("OpenCard", (string)p);
							}
						});
					}
					
				return mOpenCardCommand;
				}
			}

		public System.Windows.Input.ICommand OpenCardsCommand
			{
			get
				{
				if (mOpenCardsCommand == null)
					{
					mOpenCardsCommand = new RelayCommand<IList<String>>((p) =>
						{
						if (Messenger != null)
							{
							Messenger.NotifyColleagues(OpenCardsMessage, (IList<String>) p);
							}
						},
						(p) =>
							{
							// Disabled for a null or empty selection.
							return p != null && p.Count > 0;
							});
					}
					
				return mOpenCardsCommand;
				}
			}

		public System.Windows.Input.ICommand EmailCardsCommand
			{
			get
				{
				if (mEmailCardsCommand == null)
					{
					// Passes the selected codes and the temporary folder to CardUtil; enabled only
					// for a non-empty list.
					mEmailCardsCommand = new RelayCommand<IList<String>>((p) => CardUtil.EmailStubs((IList<String>)p, Env.TemporaryFolder),
						(p) =>
							{
							return p != null && p.Count > 0;
							});
					}
					
				return mEmailCardsCommand;
				}
			}
			
		#endregion Properties
		
		#region Construction
		
		public SearchViewModel (SearchResultsViewModel SearchResults, Messenger Messenger)
			{
			// Both dependencies are checked before anything is assigned, so a failed call leaves
			// no half-built state.
			if (SearchResults == null)
				throw new ArgumentNullException("SearchResults");
				
			if (Messenger == null)
				throw new ArgumentNullException("Messenger");

			this.Messenger = Messenger;
			this.SearchResults = SearchResults;

			this.Messenger = Messenger;
			// Sharing the messenger lets messages posted by the results reach the same colleagues
			// as this view model's.
			this.SearchResults.Messenger = Messenger;
			}
			
		#endregion Construction
		
		#region Operations
		
		public virtual void CheckCredentials ()
			{
			// A missing stored name becomes empty; otherwise the protected value is unprotected
			// before display.
			UserName = (UserSettings.Username == null ? "" : Util.Unprotect(UserSettings.Username).ToUnsecureString());
			
			// Login needs a saved password plus a service state that is unknown (null), true, or
			// trial-eligible; for example, LoggedIn false with no trial gives false.
			IsLoggedIn = ((!UserSettings.EmptyPassword)
				&& (Service.LoggedIn == null || Service.LoggedIn == true || Service.EligibleForTrial));
			// Sign-up reflects only whether credentials are stored, independent of the login
			// state.
			IsSignedUp = UserSettings.CredentialsSet;
			IsDatabaseReady = ((Sqlite) SqlUtil.SharedDatabase).Encrypted && Service.DatabaseKeySet;
			}
			
		#endregion Operations
		}
	}

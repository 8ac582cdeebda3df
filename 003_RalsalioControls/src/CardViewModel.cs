/*
 * Holds the state a card viewer binds to: the loaded Card, the selected image among its
 * VisibleImages, busy, offline and login flags, and the current exception or info message. Load
 * turns a short code into a card by trying the local cards index, then stored previews when
 * offline, then an online preview download. It then prepares and verifies the card on the UI
 * dispatcher. GrabCard downloads the full card through an add workflow and replaces Card with the
 * indexed result. The constructor's Messenger registrations feed Exception and Info, so the
 * commands report outcomes by notifying colleagues.
 */
using Ralsalio.Actions;
using Ralsalio.Card;
using Ralsalio.Card.Items;
using Ralsalio.Feedback;
using Ralsalio.Settings;
using Ralsalio.Sql;
using Ralsalio.Web;
using MvvmFoundation.Wpf;
using System;
using System.Windows;
using System.Windows.Input;

namespace Ralsalio.Controls
{
	public class CardViewModel: BaseViewModel
	{
		/// <summary>
		/// -1 means nothing is selected yet, so the first SelectedIndex assignment of 0 counts as a
		/// change and raises notifications.
		/// </summary>
		private int mSelectedIndex = -1;
		/// <summary>
		/// Evaluated once, when the view model is built, from the shared database's encryption flag
		/// and whether the web service holds the database key. CheckCredentials reads it to decide
		/// whether to skip the login notice.
		/// </summary>
		private bool mIsDatabaseReady = SqlUtil.SharedDatabase.Encrypted && Web.Service.DatabaseKeySet;
		
		public CardViewModel (Messenger Messenger) 
		{
			this.Messenger = Messenger;
			
			// A broadcast with a null payload clears the message, which Load and GrabCard use to
			// wipe old messages before they start.
			Messenger.Register<MessageViewModel>(ExceptionMessage, v => Exception = v);
			Messenger.Register<MessageViewModel>(InfoMessage, v => Info = v);
			
			// The view starts in the working "Loading" state, and Load's finally block is what
			// leaves it.
			IsWorking = true;
			Mode = "Loading";
		}
		
		public string WindowTitle
		{
			// Computed on every read with no notification of its own, so Load and GrabCard raise
			// "WindowTitle" after changing Card. For a card with Star.Id 4 and StarId 7 it reads
			// NameDisplay, then ", 4*7 - ", then Product.Plus.
			get {
				if (Card != null) {
					return string.Format ("{0}, {1}*{2} - {3}", Card.NameDisplay, Card.Star.Id, Card.Star.StarId, Product.Plus);
				}
				return Product.Plus;
			} 
		}
		
		/// <summary>
		/// Sent by OpenCardCommand with a short code as payload.
		/// </summary>
		public const string OpenCardMessage = "OpenCard";
		
		/// <summary>
		/// Sent with a null payload when grabbing fails with an AuthenticationException.
		/// </summary>
		public const string LoginRequiredMessage = "LoginRequired";

		private string mRequestedShortCode;
		public string RequestedShortCode {
			get {
				return mRequestedShortCode;
			}
			set {
				if (value != mRequestedShortCode) {
					mRequestedShortCode = value;
					RaisePropertyChanged("RequestedShortCode");
				}
			}
		}
		
		private Base mCard;
		public Base Card {
			get {
				return mCard;
			}
			// The comparison is by reference, so assigning the same instance raises nothing.
			set {
				if (value != mCard) {
					// workaround for Meta following through from various databases
					if (value != null && mCard != null) {
						value.Meta = mCard.Meta;
					}
					mCard = value;
					RaisePropertyChanged("Card");
				}
			}
		}
		
		private object mSelectedItem;
		public object SelectedItem {
			get {
				return mSelectedItem;
			}
			// Card must be non-null here, because the index search reads Card.VisibleImages.
			set {
				if (value != mSelectedItem) {
					mSelectedItem = value;
					// Goes through the notifying DynamicItem setter, so the dynamic pane follows
					// the new selection.
					DynamicItem = value;

					// Searches by reference and writes the index silently, bypassing
					// SelectedIndex's clamping and re-selection. If the item is not among the
					// visible images, the old index is kept.
					for (int i = 0; i < Card.VisibleImages.Count; i++) {
						if (Card.VisibleImages[i] == SelectedItem) {
							SelectedIndexSetting = i;
							break;
						}
					}
					RaisePropertyChanged ("SelectedItem");
					RaisePropertyChanged ("SelectedIndex");
				}
			}
		}
		
		/// <summary>
		/// Writes the backing field without notifications. SelectedIndex uses it and raises all its
		/// notifications together, which avoids re-entering the SelectedItem setter's index search.
		/// </summary>
		public object SelectedItemSetting {
			get {
				return mSelectedItem;
			}
			set {
				if (value != mSelectedItem) {
					mSelectedItem = value;
				}
			}
		}
		
		public int SelectedIndex {
			get {
				return mSelectedIndex;
			}
			// Clamps into 0..Count-1. With 5 images, 7 becomes 4 and -1 becomes 0. The commands
			// and Select only reach this setter when VisibleImages is non-empty.
			set {
				int i = value;
				if (i < 0) {
					i = 0;
				}
				if (i >= Card.VisibleImages.Count) {
					i = Card.VisibleImages.Count - 1;
				}
				if (i != mSelectedIndex) {
					mSelectedIndex = i;
					SelectedItemSetting = Card.VisibleImages[i];
					DynamicItemSetting = Card.VisibleImages[i];
					RaisePropertyChanged("SelectedIndex");
					RaisePropertyChanged ("SelectedItem");
					RaisePropertyChanged ("DynamicItem");
				}
			}
		}
		
		/// <summary>
		/// Silent, private counterpart used only by the SelectedItem setter to keep the index in
		/// step.
		/// </summary>
		public int SelectedIndexSetting
		{
			get {
				return mSelectedIndex;
			} 
			private set {
				if (value != mSelectedIndex) {
					mSelectedIndex = value;
				}
			}
		}
		
		private object mDynamicItem;
		public object DynamicItem {
			get {
				return mDynamicItem;
			}
			set {
				if (value != mDynamicItem) {
					mDynamicItem = value;
					RaisePropertyChanged("DynamicItem");
				}
			}
		}

		/// <summary>
		/// Silent write used by SelectedIndex, which raises "DynamicItem" itself afterwards.
		/// </summary>
		public object DynamicItemSetting {
			get {
				return mDynamicItem;
			}
			set {
				if (value != mDynamicItem) {
					mDynamicItem = value;
				}
			}
		}
		
		private string mMode;
		/// <summary>
		/// Status text shown while working: "Loading", "Accessing Online Preview", "Preparing" or
		/// "Downloading Card".
		/// </summary>
		public string Mode
		{
			get {
				return mMode;
			}
			set {
				if (value != mMode) {
					mMode = value;
					RaisePropertyChanged("Mode");
				}
			}
		}
		
		private bool mIsWorking;
		public bool IsWorking
		{ 
			get {
				return mIsWorking;
			} 
			set {
				if (mIsWorking != value) {
					mIsWorking = value;
					RaisePropertyChanged("IsWorking");
				}
			} 
		}
		
		private bool mIsOffline;
		public bool IsOffline
		{
			get {
				return mIsOffline;
			} 
			set {
				if (mIsOffline != value) {
					mIsOffline = value;
					RaisePropertyChanged("IsOffline");
				}
			} 
		}
		
		private string mUserName;
		public string UserName
		{
			get {
				return mUserName;
			} 
			set {
				if (value != mUserName) {
					mUserName = value;
					RaisePropertyChanged("UserName");
				}
			}
		}
		
		private bool mIsLoggedIn;
		public bool IsLoggedIn
		{
			get {
				return mIsLoggedIn;
			} 
			set {
				if (mIsLoggedIn != value) {
					mIsLoggedIn = value;
					RaisePropertyChanged("IsLoggedIn");
				}
			}
		}
		
		private bool mIsEligibleForTrial;
		public bool IsEligibleForTrial
		{
			get {
				return mIsEligibleForTrial;
			} 
			set {
				if (mIsEligibleForTrial != value) {
					mIsEligibleForTrial = value;
					RaisePropertyChanged("IsEligibleForTrial");
				}
			}
		}

		public bool IsDatabaseReady
		{
			get {
				return mIsDatabaseReady;
			} 
			set {
				if (mIsDatabaseReady != value) {
					mIsDatabaseReady = value;
					RaisePropertyChanged("IsDatabaseReady");
				}
			}
		}
		
		// retain the exception for display on Page
		private MessageViewModel mException;
		public MessageViewModel Exception
		{
			get {
				return mException;
			} 
			set {
				if (mException != value) {
					mException = value;
					// The notification uses the ExceptionMessage token as its property name, so
					// bindings to Exception update only if that token matches the property name.
					RaisePropertyChanged(ExceptionMessage);
				}
			} 
		}

		private MessageViewModel mInfo;
		public MessageViewModel Info
		{
			get {
				return mInfo;
			} 
			set {
				if (mInfo != value) {
					mInfo = value;
					RaisePropertyChanged(InfoMessage);
				}
			} 
		}

		#region Commands

		private RelayCommand<DynamicPane> mPreviousCommand;
		public ICommand PreviousCommand {
			get {
				if (mPreviousCommand == null) {
					// Does nothing unless the DynamicPane passed as parameter reports
					// Ready(false).
					mPreviousCommand = new RelayCommand<DynamicPane> (p => { 
						if (!p.Ready(false)) {
							return;
						}
						// Enabled only for a card with images and an index above 0, so with 5
						// images it works from index 1 to 4.
						SelectedIndex = SelectedIndex - 1;
					}, p => Card != null && Card.VisibleImages.Count > 0 && SelectedIndex > 0);
				}
				return mPreviousCommand;
			}
		}
		
		private RelayCommand<DynamicPane> mNextCommand;
		public ICommand NextCommand {
			get {
				if (mNextCommand == null) {
					// With 5 images Next is enabled for indexes 0 to 3, so SelectedIndex + 1 never
					// needs clamping.
					mNextCommand = new RelayCommand<DynamicPane> (p => {
						if (!p.Ready(false)) {
							return;
						}
						SelectedIndex = SelectedIndex + 1;
					}, p => Card != null && Card.VisibleImages.Count > 0 && SelectedIndex < (Card.VisibleImages.Count - 1));
				}
				return mNextCommand;
			}
		}
		
		private RelayCommand mClearExceptionCommand;
		public ICommand ClearExceptionCommand {
			get {
				if (mClearExceptionCommand == null) {
					mClearExceptionCommand = new RelayCommand (() => Exception = null);
				}
				return mClearExceptionCommand;
			}
		}
		
		private RelayCommand<int> mSelectedIndexCommand;
		public ICommand SelectedIndexCommand {
			get {
				if (mSelectedIndexCommand == null) {
					// Runs Select synchronously on the UI thread. Select ignores indexes at or
					// past Count, while negative ones pass its check and are clamped to 0 by
					// SelectedIndex.
					mSelectedIndexCommand = new RelayCommand<int> (p => Application.Current.Dispatcher.Invoke ((Action)(() => Select(p)), new object[] {}));
				}
				return mSelectedIndexCommand;
			}
		}
		
		private AsyncDelegateCommand<string> mLoadCommand;

		public ICommand LoadCommand {
			get {
				if (mLoadCommand == null)
				{
					// The first delegate does the work. The third selects the first image, and the
					// fourth turns a failure into a warning message.
					mLoadCommand = new AsyncDelegateCommand<string>(
						
						p => Load(p, null),
						
						null,
					
						p => {
							if (Card != null) {
								// ContextIdle priority queues the selection behind pending binding
								// and layout work on the dispatcher.
								Application.Current.Dispatcher.Invoke((Action)(() => Select(0)), System.Windows.Threading.DispatcherPriority.ContextIdle);
							}
						},
						
						Bummer => {
							if (Messenger != null) {
							Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Unable to load Card", Bummer));
							}
						}
					);
				}
			
				return mLoadCommand;
			}
		}
		
		private AsyncDelegateCommand<string> mGrabCardCommand;
		
		public ICommand GrabCardCommand {
			get {
				if (mGrabCardCommand == null)
				{
					// The string parameter is ignored; false keeps images that are already on
					// disk.
					mGrabCardCommand = new AsyncDelegateCommand<string>(
					
						p => GrabCard(false),
					
						null,
					
					p => {
							if (Card != null) {
								Application.Current.Dispatcher.Invoke((Action)(() => Select(0)), System.Windows.Threading.DispatcherPriority.ContextIdle);
							}
						},
					
						Bummer => {
							if (Messenger != null) {
								// An authentication failure asks colleagues for a login instead of
								// showing an error.
								if (Bummer is System.Security.Authentication.AuthenticationException) {
									Messenger.NotifyColleagues(LoginRequiredMessage, null);
								}
								else if (Bummer.Message.ToLower() == "card not available to grab") {
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn(string.Format("This Card may have expired or has been disabled by the Owner"), Bummer).HideStackTrace());
								}
								else {
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Unable to Grab Card", Bummer));
								}
							}
						}
					);
				}
			
				return mGrabCardCommand;
			}
		}

		private AsyncDelegateCommand<string> mResetCardCommand;
		public ICommand ResetCardCommand {
			get {
				if (mResetCardCommand == null)
				{
					mResetCardCommand = new AsyncDelegateCommand<string>(
						
						p => 
						{
							// The confirmation is shown from inside the work delegate, and only
							// Yes re-grabs the card with true, so existing images are overwritten.
							if (System.Windows.MessageBox.Show("This card will be re-downloaded. Tags, Task, Notes and Rating will not be affected.\n\nDo you wish to continue?", Product.PlusR, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes) {
								GrabCard(true);
							}
						},
						
						null,
					
						p => {
							if (Card != null) {
								Application.Current.Dispatcher.Invoke((Action)(() => Select(0)), System.Windows.Threading.DispatcherPriority.ContextIdle);
							}
						},
						
						Bummer => {
							if (Messenger != null) {
								Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Unable to Reset Card", Bummer));
							}
						}
					);
				}
				return mResetCardCommand;
			}
		}
		
		private RelayCommand<string> mEmailCommand;
		public ICommand EmailCommand {
			get {
				if (mEmailCommand == null) {
					// Disabled when the parameter is null; stubs are written through the temporary
					// folder.
					mEmailCommand = new RelayCommand<string>(p => CardUtil.EmailStubs(p, Env.TemporaryFolder), p => p != null);
				}
				return mEmailCommand;
			}
		}
		
		private RelayCommand<CardImage> mGoCommand;
		public ICommand GoCommand {
			get {
				if (mGoCommand == null) {
					// Checked in order: a related card opens directly, an ad records its click and
					// opens the ad's card, and otherwise a non-empty product link is redirected.
					mGoCommand = new RelayCommand<CardImage>(p => {
						
						if (p.IsRelated) {
							OpenCardCommand.Execute(p.Related);
						}
						else if (p.IsAd) {
							// The click is recorded on a separate task, so opening the ad's card
							// does not wait for it.
							System.Threading.Tasks.Task.Factory.StartNew(() => {
								var ad = new AdClickAction(SqlUtil.SharedDatabase);
								ad.Go(Card.ShortCode, p.Ad);
							});
							OpenCardCommand.Execute(p.Ad);
						}
						else if (!string.IsNullOrEmpty(p.ProductLink)) {
							NetUtil.RedirectUrl(Card, p.ProductLink, false);
						}
					}, p => Card != null);
				}
				return mGoCommand;
			}
		}
		
		private RelayCommand<Base> mHomeCommand;
		public ICommand HomeCommand {
			get {
				if (mHomeCommand == null) {
					// Only raises HomeEvent with the parameter card; any navigation is left to
					// subscribers.
					mHomeCommand = new RelayCommand<Base> (p => RaiseHome (p));
				}
				return mHomeCommand;
			}
		}
		
		public delegate void HomeEventHandler (object sender, CardEventArgs e);
		
		public event HomeEventHandler HomeEvent;
		
		protected void RaiseHome (Base Base) {
			if (HomeEvent != null) {
				HomeEvent (this, new CardEventArgs(Base));
			}
		}
		
		private RelayCommand<string> mOpenCardCommand;
		public ICommand OpenCardCommand {
			get {
				if (mOpenCardCommand == null) {
					// Does not load anything itself; it broadcasts the short code to colleagues
					// registered for OpenCardMessage.
					mOpenCardCommand = new RelayCommand<string>(p => {
						if (Messenger != null)
						{
							Messenger.NotifyColleagues (OpenCardMessage, p);
						}
					});
				}
				return mOpenCardCommand;
			}
		}

		public delegate void HaveCardExEventHandler (object sender, CardExEventArgs e);
		
		public event HaveCardExEventHandler HaveCardExEvent;
			
		/// <summary>
		/// Raised from Load once the card's extra data is saved, and again after verification sets
		/// a rating.
		/// </summary>
		protected void RaiseHaveCardEx (CardEx CardEx) {
			if (HaveCardExEvent != null) {
				HaveCardExEvent (this, new CardExEventArgs(CardEx));
			}
		}
			
		#endregion
		
		public void CheckCredentials()
		{
			if (WpfUtil.IsInDesignMode) {
				return;
			}
			
			// A stored password counts as logged in, including when the service has not reported a
			// state. It falls back to PlusTrial only when the service reports logged out and trial
			// eligibility is false. Example: password stored, LoggedIn false, not eligible,
			// PlusTrial false gives false.
			IsLoggedIn = !UserSettings.EmptyPassword && (Web.Service.LoggedIn.HasValue && !Web.Service.LoggedIn.Value && !Web.Service.EligibleForTrial ? Web.Service.PlusTrial : true);
			// The stored username is protected, so it is unprotected and converted back to a plain
			// string; a missing one becomes "".
			UserName = UserSettings.Username == null ? "" : Util.ToUnsecureString(Util.Unprotect(UserSettings.Username));
			
			// Skips the notice when an agent exists but is not running and the database is ready.
			if (AppUtil.Agent != null && !AppUtil.Agent.IsRunning && IsDatabaseReady) {
				return;
			}
			
			// BeginInvoke queues the notice instead of blocking, so callers on worker threads such
			// as Load return at once.
			Application.Current.Dispatcher.BeginInvoke(new Action(() => {
				
				if (!IsLoggedIn) {
					Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Custom(string.Format("You're currently not logged in. Logging in allows {0} to sync with your cloud Account and download Card updates and any new Cards you have Grabbed from {1}.", Product.Plus, Product.BusinessDirectory), InfoBarStatus.Info, "Log In").HideStackTrace());
				}
				else {
					// Clears only the login prompt, recognised by its "Log In" action, and leaves
					// other errors visible.
					if (Exception != null && Exception.Action == "Log In") {
						Messenger.NotifyColleagues(ExceptionMessage, null);
					
					}
				}
				
			}));
		}

		private void Select(int Index)
		{
			// Assigning DynamicItem afterwards restores it to the selected image even when the
			// index was already selected. In that case SelectedIndex returns early and changes
			// nothing.
			if (Card.VisibleImages.Count > Index) {
				SelectedIndex = Index;
				DynamicItem = SelectedItem;
			}
		}
		
		public void Load(string RequestedShortCode, object Aux)
		{
			// Old messages are cleared before loading, so any message shown afterwards belongs to
			// this load.
			Messenger.NotifyColleagues(ExceptionMessage, null);
			Messenger.NotifyColleagues(InfoMessage, null);

			Base TempCard = null;
			
			this.RequestedShortCode = RequestedShortCode;
				
			IsWorking = true;
			Mode = "Loading";

			try {
				
				if (!string.IsNullOrEmpty(RequestedShortCode)) {
					
					Base Preview = null;
					
					// get best Card locally
			    	using (CardsIndex index = new CardsIndex()) {
						index.Open(Env.CardsIndexFolder);
						Preview = index.RecentCard(RequestedShortCode);
						index.Close();
			    	}
			    	// A stub in the local index does not count as a card, so the code moves on to
			    	// the preview paths.
			    	if (Preview != null && !Preview.Audit.IsStub) {
						TempCard = Preview;
			    	}

					// can we access a preview online?
					if (TempCard == null) {
						
						Mode = "Accessing Online Preview";
				   		// Offline, the only source left is a preview already saved in the shared
				   		// database. Without one the method returns, the finally block sets Card to
				   		// null, and CheckCredentials is skipped.
				   		if (!NetUtil.IsConnectedToInternet) {
							IsOffline = true;
							Preview = CardUtil.LoadPreview(RequestedShortCode, SqlUtil.SharedDatabase);
							if (Preview != null) {
								TempCard = Preview;
							}
							if (TempCard == null) {
								Messenger.NotifyColleagues(InfoMessage, new MessageViewModel().Info("No Internet Connection"));
								return;
							}
				   		}				
	
				   		if (TempCard == null) {
							// Order matters: the card is downloaded at display quality, then its
							// images, then the preview is saved. A result that is still a stub is
							// rejected.
							AddPreviewWorkflow workflow = new AddPreviewWorkflow();
							workflow.DownloadCard(RequestedShortCode, ImageQuality.Display);
							workflow.DownloadImages();
							workflow.SavePreview(SqlUtil.SharedDatabase);
							if (workflow.Card != null && !workflow.Card.Audit.IsStub) {
								TempCard = workflow.Card;
							}
				   		}
					}
				   			
			    	if (TempCard == null) {
						Messenger.NotifyColleagues(InfoMessage, new MessageViewModel().Warn("Unable to load Card"));
						return;
			    	}

					if (TempCard != null) {
						
						// attach Aux data, if present
			    		Mode = "Preparing";
						TempCard.Aux = Aux;
						
						// Runs synchronously on the UI dispatcher, so the card's data is prepared
						// before the finally block publishes Card.
						Action action = () => {
							
							TempCard.PrepareMetaForEdit(SqlUtil.SharedDatabase);

							TempCard.LoadCardEx(SqlUtil.SharedDatabase);
							
							// store for future ref
							TempCard.CardEx.Accessed = DateTime.Now;
							TempCard.SaveCardEx(SqlUtil.SharedDatabase);
							
							// Listeners receive CardEx before its stored exception state is reset
							// below.
							RaiseHaveCardEx(TempCard.CardEx);
							TempCard.CardEx.Exception = null;
							TempCard.CardEx.ExceptionState = ExceptionState.None;
							
							RalsalioZendesk zen = new RalsalioZendesk(UserSettings.ZendeskSettings);
							VerificationWorkflow verificationWorkflow = new VerificationWorkflow (TempCard, SqlUtil.SharedDatabase, zen);
							
							verificationWorkflow.Verify ();

							// NOTE moved setting of rating to VerificationWorkflow since it loads CardEx too
							
							if (verificationWorkflow.Exception is MissingPublicKeyException && verificationWorkflow.FirstTimeException) {
								verificationWorkflow.GetMissingPublicKey();
							}
							
							// A rating is set only during an active web session, and listeners are
							// notified again only when it was applied.
							if (Web.Service.SessionActive && verificationWorkflow.SetRating ()) {
								RaiseHaveCardEx(TempCard.CardEx);
							}
						};
						Application.Current.Dispatcher.Invoke(action);
					}
				}
				
				// Also runs for an empty short code, in which case Card ends up null.
				CheckCredentials();
			} finally {
				
				// Assigned even when loading failed or returned early, so any failure leaves Card
				// null. Exceptions still propagate to the command's error handler.
				Card = TempCard;
				RaisePropertyChanged("WindowTitle");
				IsWorking = false;
			}
		}

		/// <summary>
		/// Card must be loaded, since its ShortCode and CardId seed the workflow. The workflow is
		/// built before the try block so Disarm in finally always has one, even on the offline
		/// return before Arm.
		/// </summary>
		public void GrabCard(bool OverwriteImages)
		{
			Messenger.NotifyColleagues(ExceptionMessage, null);
			Messenger.NotifyColleagues(InfoMessage, null);
			
			AddCardWorkflow workflow = new AddCardWorkflow(Card.ShortCode, Card.CardId);

			Mode = "Downloading Card";
			IsWorking = true;
			
			try {
				
		   		if (!NetUtil.IsConnectedToInternet) {
					IsOffline = true;
					Messenger.NotifyColleagues(InfoMessage, new MessageViewModel().Info("No Internet Connection"));
					return;
		   		}
		   		
				// create or (if exists) re-grab Card into separate arm folder
				workflow.Arm();
				
				// Steps run in order: arm the folder, sign in, then download. A failed download is
				// a warning, not an exception.
				workflow.SignIn();
				
				if (!workflow.Download(OverwriteImages)) {
					Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Download unsuccessful - please try again"));
					return;
				}
				
				// unpack the received Card
				Mode = "Preparing";
				
				// Scan, DeletePreviewImages, Catalogue and Index run in that order, and Index
				// returns the card that replaces Card.
				workflow.Scan();
				workflow.DeletePreviewImages();
				workflow.Catalogue();
				
				Ralsalio.Card.Base index = workflow.Index();
				
				if (index != null && SqlUtil.SharedDatabase != null) {
					index.Verify(SqlUtil.SharedDatabase);
				}
				
				// The Card setter carries the old card's Meta onto the freshly indexed card.
				Card = index;
				// Success goes through the exception channel with a Success status and reads
				// "reset" only when the last download action was StockReset.
				Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Custom(string.Format("Card successfully {0}", Card.Audit.LastDownloadAction == HistoryAction.StockReset ? "reset" : "added"), InfoBarStatus.Success, null).HideStackTrace());
			} 
			finally 
			{
				RaisePropertyChanged("WindowTitle");
				IsWorking = false;
				workflow.Disarm();
			}
		}
		
	}
}

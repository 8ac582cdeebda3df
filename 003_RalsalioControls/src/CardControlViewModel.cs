using System;
using System.Windows;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using Ralsalio.Settings;
using Ralsalio.Web;

namespace Ralsalio.Controls
{
	/// <summary>
	/// View model of the card window and the Outlook card regions: a CardViewModel plus what the dynamic
	/// pane shows (picture, summary, notes, tags, task, phone or map), the layout of the card control and
	/// the account actions of the card ribbon.
	/// </summary>
	public class CardControlViewModel : CardViewModel
	{
		public const string DynamicViewSummary = "Summary";
		public const string DynamicViewNotes = "Notes";
		public const string DynamicViewTags = "Tags";
		public const string DynamicViewTask = "Task";
		public const string DynamicViewPhone = "Phone";
		public const string DynamicViewMap = "Map";

		public CardControlViewModel(Messenger Messenger)
			: base(Messenger)
		{
		}

		#region Dynamic pane

		private string mDynamicView;
		/// <summary>
		/// What the dynamic pane shows instead of the selected picture; null shows the picture.
		/// </summary>
		public string DynamicView
		{
			get { return mDynamicView; }
			set
			{
				if (mDynamicView != value)
				{
					mDynamicView = value;
					RaisePropertyChanged("DynamicView");
					RaisePropertyChanged("ShowSummary");
					RaisePropertyChanged("ShowNotes");
					RaisePropertyChanged("ShowTags");
					RaisePropertyChanged("ShowTask");
				}
			}
		}

		private void SetDynamicView(string View, bool Show)
		{
			if (Show)
				DynamicView = View;
			else if (DynamicView == View)
				DynamicView = null;
		}

		public bool ShowSummary
		{
			get { return DynamicView == DynamicViewSummary; }
			set { SetDynamicView(DynamicViewSummary, value); }
		}

		public bool ShowNotes
		{
			get { return DynamicView == DynamicViewNotes; }
			set { SetDynamicView(DynamicViewNotes, value); }
		}

		public bool ShowTags
		{
			get { return DynamicView == DynamicViewTags; }
			set { SetDynamicView(DynamicViewTags, value); }
		}

		public bool ShowTask
		{
			get { return DynamicView == DynamicViewTask; }
			set { SetDynamicView(DynamicViewTask, value); }
		}

		private BindingMeta mShowPhone;
		/// <summary>
		/// The phone number shown in the dynamic pane (its Value is the Phone).
		/// </summary>
		public BindingMeta ShowPhone
		{
			get { return mShowPhone; }
			set
			{
				if (mShowPhone != value)
				{
					mShowPhone = value;
					RaisePropertyChanged("ShowPhone");
				}
				SetDynamicView(DynamicViewPhone, value != null);
			}
		}

		private BindingMeta mShowMap;
		/// <summary>
		/// The address shown on the map in the dynamic pane.
		/// </summary>
		public BindingMeta ShowMap
		{
			get { return mShowMap; }
			set
			{
				if (mShowMap != value)
				{
					mShowMap = value;
					RaisePropertyChanged("ShowMap");
				}
				SetDynamicView(DynamicViewMap, value != null);
			}
		}

		private bool mSummary_ShowQrCode;
		/// <summary>
		/// Whether the summaries show the QR code in place of the cover image.
		/// </summary>
		public bool Summary_ShowQrCode
		{
			get { return mSummary_ShowQrCode; }
			set
			{
				if (mSummary_ShowQrCode != value)
				{
					mSummary_ShowQrCode = value;
					RaisePropertyChanged("Summary_ShowQrCode");
				}
			}
		}

		private bool mShowImageDescription = true;
		/// <summary>
		/// Whether the description of the shown picture is displayed over it.
		/// </summary>
		public bool ShowImageDescription
		{
			get { return mShowImageDescription; }
			set
			{
				if (mShowImageDescription != value)
				{
					mShowImageDescription = value;
					RaisePropertyChanged("ShowImageDescription");
				}
			}
		}

		private bool mIsDynamicPaneMaximised;
		/// <summary>
		/// Whether the dynamic pane fills the whole card control.
		/// </summary>
		public bool IsDynamicPaneMaximised
		{
			get { return mIsDynamicPaneMaximised; }
			set
			{
				if (mIsDynamicPaneMaximised != value)
				{
					mIsDynamicPaneMaximised = value;
					RaisePropertyChanged("IsDynamicPaneMaximised");
				}
			}
		}

		private RelayCommand mShowNoneCommand;
		/// <summary>
		/// Closes summary, editors, phone and map, so the dynamic pane shows the selected picture again.
		/// </summary>
		public ICommand ShowNoneCommand
		{
			get
			{
				if (mShowNoneCommand == null)
				{
					mShowNoneCommand = new RelayCommand(() =>
					{
						mShowPhone = null;
						mShowMap = null;
						RaisePropertyChanged("ShowPhone");
						RaisePropertyChanged("ShowMap");
						DynamicView = null;
					});
				}
				return mShowNoneCommand;
			}
		}

		private RelayCommand mToggleSummaryCommand;
		public ICommand ToggleSummaryCommand
		{
			get
			{
				if (mToggleSummaryCommand == null)
				{
					mToggleSummaryCommand = new RelayCommand(() => ShowSummary = !ShowSummary, () => Card != null);
				}
				return mToggleSummaryCommand;
			}
		}

		private RelayCommand mToggleMaximiseDynamicPaneCommand;
		public ICommand ToggleMaximiseDynamicPaneCommand
		{
			get
			{
				if (mToggleMaximiseDynamicPaneCommand == null)
				{
					mToggleMaximiseDynamicPaneCommand = new RelayCommand(() => IsDynamicPaneMaximised = !IsDynamicPaneMaximised);
				}
				return mToggleMaximiseDynamicPaneCommand;
			}
		}

		#endregion

		#region Layout

		private double mPictureStripToolbarWidth;
		public double PictureStripToolbarWidth
		{
			get { return mPictureStripToolbarWidth; }
			set { if (mPictureStripToolbarWidth != value) { mPictureStripToolbarWidth = value; RaisePropertyChanged("PictureStripToolbarWidth"); RaisePropertyChanged("MinimumWidth"); } }
		}

		private double mDynamicPaneToolbarWidth;
		public double DynamicPaneToolbarWidth
		{
			get { return mDynamicPaneToolbarWidth; }
			set { if (mDynamicPaneToolbarWidth != value) { mDynamicPaneToolbarWidth = value; RaisePropertyChanged("DynamicPaneToolbarWidth"); RaisePropertyChanged("MinimumWidth"); } }
		}

		private double mRalsalioLogoWidth;
		public double RalsalioLogoWidth
		{
			get { return mRalsalioLogoWidth; }
			set { if (mRalsalioLogoWidth != value) { mRalsalioLogoWidth = value; RaisePropertyChanged("RalsalioLogoWidth"); RaisePropertyChanged("MinimumWidth"); } }
		}

		/// <summary>
		/// The narrowest the card control can be and still show both toolbars and the logo.
		/// </summary>
		public double MinimumWidth
		{
			get { return PictureStripToolbarWidth + DynamicPaneToolbarWidth + RalsalioLogoWidth; }
		}

		private double mDetailsPaneMaxWidth = double.PositiveInfinity;
		public double DetailsPaneMaxWidth
		{
			get { return mDetailsPaneMaxWidth; }
			set { if (mDetailsPaneMaxWidth != value) { mDetailsPaneMaxWidth = value; RaisePropertyChanged("DetailsPaneMaxWidth"); } }
		}

		private bool mIsLoaded;
		/// <summary>
		/// Set by the card control once the widths above have been measured.
		/// </summary>
		public bool IsLoaded
		{
			get { return mIsLoaded; }
			set { if (mIsLoaded != value) { mIsLoaded = value; RaisePropertyChanged("IsLoaded"); } }
		}

		private GridLength mPictureStripHeightSetting = new GridLength(120);
		public GridLength PictureStripHeightSetting
		{
			get { return mPictureStripHeightSetting; }
			set { if (mPictureStripHeightSetting != value) { mPictureStripHeightSetting = value; RaisePropertyChanged("PictureStripHeightSetting"); } }
		}

		private GridLength mDetailsPaneWidthSetting = new GridLength(300);
		public GridLength DetailsPaneWidthSetting
		{
			get { return mDetailsPaneWidthSetting; }
			set { if (mDetailsPaneWidthSetting != value) { mDetailsPaneWidthSetting = value; RaisePropertyChanged("DetailsPaneWidthSetting"); } }
		}

		private bool mIsRibbonMinimised;
		public bool IsRibbonMinimised
		{
			get { return mIsRibbonMinimised; }
			set { if (mIsRibbonMinimised != value) { mIsRibbonMinimised = value; RaisePropertyChanged("IsRibbonMinimised"); } }
		}

		/// <summary>
		/// Fits the layout to the measured widths: a stored details pane wider than its maximum is
		/// narrowed to it. Does nothing before the card control has loaded.
		/// </summary>
		public void Lockdown()
		{
			if (!IsLoaded)
				return;

			if (DetailsPaneMaxWidth > 0 && DetailsPaneWidthSetting.IsAbsolute && DetailsPaneWidthSetting.Value > DetailsPaneMaxWidth)
				DetailsPaneWidthSetting = new GridLength(DetailsPaneMaxWidth);
		}

		#endregion

		#region Account

		public event EventHandler LoginEvent;

		public event EventHandler LogOutEvent;

		public event EventHandler CheckAgentEvent;

		private RelayCommand mLoginCommand;
		/// <summary>
		/// Asks the host to show its log-in dialog.
		/// </summary>
		public ICommand LoginCommand
		{
			get
			{
				if (mLoginCommand == null)
				{
					mLoginCommand = new RelayCommand(() => LoginEvent?.Invoke(this, EventArgs.Empty));
				}
				return mLoginCommand;
			}
		}

		private RelayCommand mLogOutCommand;
		/// <summary>
		/// Asks the host to log out.
		/// </summary>
		public ICommand LogOutCommand
		{
			get
			{
				if (mLogOutCommand == null)
				{
					mLogOutCommand = new RelayCommand(() => LogOutEvent?.Invoke(this, EventArgs.Empty));
				}
				return mLogOutCommand;
			}
		}

		private RelayCommand mCheckAgentCommand;
		/// <summary>
		/// Asks the host to start the Agent.
		/// </summary>
		public ICommand CheckAgentCommand
		{
			get
			{
				if (mCheckAgentCommand == null)
				{
					mCheckAgentCommand = new RelayCommand(() => CheckAgentEvent?.Invoke(this, EventArgs.Empty));
				}
				return mCheckAgentCommand;
			}
		}

		/// <summary>
		/// Finishes a log-in the host's dialog ran: on success the host's follow-up runs, the log-in
		/// prompt goes and the credentials are checked again; otherwise the dialog's message is shown.
		/// </summary>
		public void LogIn(Action PostTry, bool? DialogResult, string Message)
		{
			if (DialogResult == true)
			{
				if (PostTry != null)
					PostTry();

				ClearExceptionCommand.Execute(null);
				CheckCredentials();
				return;
			}

			if (!string.IsNullOrEmpty(Message) && Messenger != null)
				Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Error(Message));
		}

		/// <summary>
		/// Forgets the stored password and subscription, ends the web session, runs PostTry (an Action)
		/// when given and checks the credentials again.
		/// </summary>
		public void LogOut(object PostTry)
		{
			UserSettings.Load(SqlUtil.SharedDatabase);
			UserSettings.ClearPassword();
			UserSettings.ClearSubscription();
			UserSettings.Save(SqlUtil.SharedDatabase);

			Service.SignOut();

			if (PostTry is Action)
				(PostTry as Action)();

			CheckCredentials();
		}

		/// <summary>
		/// Opens the sign-up page.
		/// </summary>
		public void SignUp()
		{
			NetUtil.NavigateUrl(Env.UrlSignUp);
		}

		/// <summary>
		/// Shows the "Start Agent" prompt while the Agent is not running and takes it away once it runs.
		/// </summary>
		public void CheckAgent()
		{
			if (AppUtil.Agent == null || Messenger == null)
				return;

			Action action = () =>
			{
				if (!AppUtil.Agent.IsRunning)
				{
					Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Custom(string.Format(OldInfoBar.AgentNotRunningMessage, Product.Agent), InfoBarStatus.Warning, OldInfoBar.AgentNotRunningAction).HideStackTrace());
				}
				else
				{
					if (Exception != null && Exception.Action == OldInfoBar.AgentNotRunningAction)
						Messenger.NotifyColleagues(ExceptionMessage, null);
					CheckCredentials();
				}
			};

			if (Application.Current != null)
				Application.Current.Dispatcher.BeginInvoke(action);
			else
				action();
		}

		#endregion
	}
}

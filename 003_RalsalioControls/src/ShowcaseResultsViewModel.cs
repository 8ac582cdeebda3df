/*
 * Fetches showcase listings from the online service, turns the JSON reply into card view models
 * and pages them through the base pager. SearchCommand runs Search asynchronously: it clears
 * earlier messages, turns each failure into a user-facing warning sent over the messenger, and
 * raises SearchComplete on the dispatcher at the end. The constructor registers for the exception
 * and info message names on that same messenger, so warnings posted by the command return as the
 * Exception and Info properties a view binds to. Search reports progress through IsSearchStarted,
 * IsWorking and SearchMode, and resets the working state in a finally block on every exit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Ralsalio.Card;
using Ralsalio.Settings;
using Ralsalio.Web;

using MvvmFoundation.Wpf;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralsalio.Controls
{
	public class ShowcaseResultsViewModel : PagerViewModel
		{
		#region Constants
		
		public const Int32 DefaultPageSize = 6;
		
		#endregion Constants
		
		#region Fields
		
		private String mLocateMode;
		private String mSearchMode;
		/// <summary>
		/// Every card from the last search, before paging; Search copies these into the pager
		/// through Setup.
		/// </summary>
		private ObservableCollection<CardViewModel> mCards;
		private CardViewModel mSelectedCard;
		private List<CardViewModel> mSelectedCards;
		private Boolean mIsSearchStarted;
		private Boolean mIsWorking;
		private MessageViewModel mException;
		private MessageViewModel mInfo;
		
		private AsyncDelegateCommand mSearchCommand;
		
		#endregion Fields
		
		#region Properties
		
		public String LocateMode
			{
			get
				{
				return mLocateMode;
				}
			set
				{
				if (mLocateMode != value)
					{
					mLocateMode = value;
					RaisePropertyChanged("LocateMode");
					}
				}
			}
			
		public String SearchMode
			{
			get
				{
				return mSearchMode;
				}
			set
				{
				if (mSearchMode != value)
					{
					mSearchMode = value;
					RaisePropertyChanged("SearchMode");
					}
				}
			}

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
			
		/// <summary>
		/// Replacing the list also raises SelectedShortCodes because that value is derived from it;
		/// changes to items inside the same list raise nothing.
		/// </summary>
		public List<CardViewModel> SelectedCards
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
		/// Skips view models that have no card and returns a new list of the short codes; for
		/// example, three selected entries where one lacks a card give two codes. Returns null when
		/// there is no selection list.
		/// </summary>
		public IList<String> SelectedShortCodes
			{
			get
				{
				if (SelectedCards == null)
					return null;
				
				return SelectedCards.Where((SelectedCard) => SelectedCard.Card != null).Select(
					(SelectedCard) => SelectedCard.Card.ShortCode).ToList();
				}
			}
			
		public Boolean IsSearchStarted
			{
			get
				{
				return mIsSearchStarted;
				}
			set
				{
				if (mIsSearchStarted != value)
					{
					mIsSearchStarted = value;
					RaisePropertyChanged("IsSearchStarted");
					}
				}
			}
			
		public Boolean IsWorking
			{
			get
				{
				return mIsWorking;
				}
			set
				{
				if (mIsWorking != value)
					{
					mIsWorking = value;
					RaisePropertyChanged("IsWorking");
					}
				}
			}
			
		private String mEmptyMessage = "No results returned";
		public String EmptyMessage
			{
			get
				{
				return mEmptyMessage;
				}
			set
				{
				if (mEmptyMessage != value)
					{
					mEmptyMessage = value;
					RaisePropertyChanged("EmptyMessage");
					}
				}
			}
			
		public MessageViewModel Exception
			{
			get
				{
				return mException;
				}
			// Set both by the messenger registration in the constructor and by
			// ClearExceptionCommand.
			set
				{
				if (mException != value)
					{
					mException = value;
					RaisePropertyChanged(ExceptionMessage);
					}
				}
			}
			
		public MessageViewModel Info
			{
			get
				{
				return mInfo;
				}
			set
				{
				if (mInfo != value)
					{
					mInfo = value;
					RaisePropertyChanged(InfoMessage);
					}
				}
			}
		
		/// <summary>
		/// Built once on first read. The last constructor argument is a handler that posts a
		/// connection warning with the error it receives.
		/// </summary>
		public System.Windows.Input.ICommand SearchCommand
			{
			get
				{
				if (mSearchCommand == null)
					{
					mSearchCommand = new AsyncDelegateCommand(() => {
						try
							{
							// Clearing both messages first means a new search never shows a
							// warning left from the previous one.
							Messenger.NotifyColleagues(ExceptionMessage, null);
							Messenger.NotifyColleagues(InfoMessage, null);

							Search();
							}
						catch (InternetConnectionException XInternetConnection)
							{
							// A missing connection is posted as info rather than as an exception,
							// without a stack trace.
							Messenger.NotifyColleagues(InfoMessage, new MessageViewModel().Warn("No Internet connection", XInternetConnection).HideStackTrace());
							}
						catch (System.Net.WebException XWeb)
							{
							// Each listed network status gets its own wording with the stack trace
							// hidden; any other status falls to the default, which keeps the stack
							// trace.
							switch (XWeb.Status)
								{
								case System.Net.WebExceptionStatus.ConnectFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Cannot perform search - unable to connect to server. Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.ConnectionClosed:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search request did not complete - can no longer communicate with server. Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.KeepAliveFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search request did not complete - can no longer communicate with server. Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.MessageLengthLimitExceeded:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search request did not complete - message size is too large. Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.NameResolutionFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Cannot perform search - cannot resolve address of server. Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.ProtocolError:
									// Includes the exception's own message, so the status the
									// server reported reaches the user.
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search request did not complete - " + XWeb.Message + ". Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.ProxyNameResolutionFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Cannot perform search - cannot resolve address of proxy server. Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.ReceiveFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search failed - request was not successfully received from the server. Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.RequestProhibitedByCachePolicy:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Cannot perform search - nature of request prevents caching and caching is required. Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.RequestProhibitedByProxy:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Cannot perform search - request is not authorised by proxy server. Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.SendFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search failed - request was not successfully sent to the server. Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.ServerProtocolViolation:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Search failed - received unexpected response from the server. Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.Timeout:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Did not receive response from server in a timely manner. Please try again.", XWeb).HideStackTrace());
									break;
								case System.Net.WebExceptionStatus.TrustFailure:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Will not perform search - server certificate could not be validated.", XWeb).HideStackTrace());
									break;
								default:
									Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Unable to return search results", XWeb));
									break;
								}
							}
						catch (Exception X)
							{
							// Any other failure posts its raw message and keeps the stack trace.
							Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn(X.Message, X));
							}
						finally
							{
							// Invoked through DispatcherUtil, with null event arguments, so
							// handlers run on the dispatcher after every outcome.
							if (SearchComplete != null)
								{
								DispatcherUtil.Invoke(() => SearchComplete(this, null));
								}
							}
						},
						null,
						null,
						(Bummer) => Messenger.NotifyColleagues(ExceptionMessage, new MessageViewModel().Warn("Cannot perform search - unable to connect to server. Please try again.", Bummer)));
					}
				
				return mSearchCommand;
				}
			}
			
		public event EventHandler SearchComplete;
		
		/// <summary>
		/// Raises the event directly on the calling thread, with fresh empty arguments.
		/// </summary>
		protected void RaiseSearchComplete ()
			{
			if (SearchComplete != null)
				{
				SearchComplete(this, new EventArgs());
				}
			}
		
		private RelayCommand mClearExceptionCommand;
		public System.Windows.Input.ICommand ClearExceptionCommand
			{
			get
				{
				if (mClearExceptionCommand == null)
					{
					// Sets Exception to null, which removes the bound warning.
					mClearExceptionCommand = new RelayCommand(() => Exception = null);
					}
				
				return mClearExceptionCommand;
				}
			}

		private RelayCommand<string> mOpenCardCommand;
		public System.Windows.Input.ICommand OpenCardCommand
			{
			get
				{
				if (mOpenCardCommand == null)
					{
					// Posts one card code under the "OpenCard" message name, the same name the
					// search screen's command uses.
					mOpenCardCommand = new RelayCommand<string>((p) =>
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
		
		#endregion Properties
		
		#region Construction
		
		/// <summary>
		/// The messenger must be non-null because Register is called on it directly. The two
		/// registrations route posted warnings into Exception and Info.
		/// </summary>
		public ShowcaseResultsViewModel (Int32 PageSize, Messenger Messenger) : base (PageSize)
			{
			this.Messenger = Messenger;

			Messenger.Register<MessageViewModel>(ExceptionMessage, (p) => Exception = p);
			Messenger.Register<MessageViewModel>(InfoMessage, (p) => Info = p);
			}
			
		#endregion Construction
		
		#region Operations
		
		/// <summary>
		/// Reads the "businessshowcase" array of the reply and builds one preview listing per
		/// element. A missing key or a non-array value yields an empty collection. Each field is
		/// read through JsonUtil.JsonEmptyString.
		/// </summary>
		private ObservableCollection<Listing> Translate (String Json)
			{
			ObservableCollection<Listing> Cards = new ObservableCollection<Listing>();

			JObject Result = JsonConvert.DeserializeObject<JObject>(Json);
			JToken Search = Result.SelectToken("businessshowcase");

			if (Search != null && Search.Type == JTokenType.Array)
				{
				foreach (JToken Card in Search.Children())
					{
					Listing ShowcaseCard = new Listing();
					ShowcaseCard.ShortCode = JsonUtil.JsonEmptyString(Card, "shortcode");
					ShowcaseCard.CompanyName = JsonUtil.JsonEmptyString(Card, "title");
					// The image entry carries only its source string; every other argument is
					// null, with unspecified orientation.
					ShowcaseCard.Images.Add(new Ralsalio.Card.Items.CardImage(JsonUtil.JsonEmptyString(Card, "image"), null, null, null, null, null, Ralsalio.Card.Items.Orientation.Unspecified, null));
					ShowcaseCard.CoverImage1Index = 0;
					ShowcaseCard.CoverImage2Index = 1;
					ShowcaseCard.DescriptionLong = JsonUtil.JsonEmptyString(Card, "description");
					// The whole address text is stored in the City field.
					ShowcaseCard.Address.City = JsonUtil.JsonEmptyString(Card, "address");
					ShowcaseCard.Slogan = JsonUtil.JsonEmptyString(Card, "slogan");
					// Aux holds an anonymous object pointing back at this view model, so code
					// holding the listing can reach it.
					ShowcaseCard.Aux = new { ViewModel = this };
					// Both audit flags mark the listing as a preview stub.
					ShowcaseCard.Audit.IsPreview = true;
					ShowcaseCard.Audit.IsStub = true;
					
					Cards.Add(ShowcaseCard);
					}
				}
			
			return Cards;
			}
			
		/// <summary>
		/// Runs synchronously on the calling thread and lets errors propagate; SearchCommand is the
		/// asynchronous entry that catches them.
		/// </summary>
		public void Search ()
			{
			try
				{
				// Only ever set true here, so it records that at least one search has begun.
				IsSearchStarted = true;
				IsWorking = true;
				
				SearchMode = "Searching Online";
				
				Ralsalio.Actions.ShowcaseAction Action = new Ralsalio.Actions.ShowcaseAction(SqlUtil.SharedDatabase);
				String Results = Action.Search("Test");
				
				// A null or empty reply returns early, leaving the previous Cards and pages in
				// place; the finally block still resets the progress state.
				if (String.IsNullOrEmpty(Results))
					return;
				
				SearchMode = "Rendering";
				
				ObservableCollection<Listing> Found = Translate (Results);

				// Each listing is wrapped in a CardViewModel that shares this messenger.
				Cards = new ObservableCollection<CardViewModel>(Found.Select(
					(ShowcaseCard) => new CardViewModel(Messenger) {Card = ShowcaseCard}));
				
				// Copies the cards into an untyped collection because the pager works on objects;
				// Setup then splits them into pages of PageSize, starting at the first page.
				Setup(new ObservableCollection<Object>(Cards));
				}
			finally
				{
				// Runs on every exit, including the early return and any thrown error, so the
				// working state is always cleared.
				SearchMode = null;
				IsWorking = false;
				}
			}
			
		#endregion Operations
		}
	}

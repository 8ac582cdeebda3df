using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Ralsalio.Card.Items;
using Ralsalio.Settings;

namespace Ralsalio.Web {
	/*************************************************************************/
	/// <summary>
	/// Client of the product's web service. Every operation is one HTTP POST of a JSON object
	/// to ServiceSettings.Url followed by the operation name (e.g. ".../webservices-v1.4/GrabCard");
	/// the body always carries apikey, schemaversion and token besides the arguments, and the
	/// answer is JSON (stubs/server/PROTOCOL.md). Card decks, the help-desk settings, the search
	/// and the showcase answers are handed on as the text the server sent. Failures come back as
	/// the Web exceptions: no name resolution gives InternetConnectionException, no answer, a 404
	/// or a 5xx gives ServerOfflineException, and the error codes "keycode", "rating",
	/// "subscription" and "session" give KeyCodeException, RatingException, SubscriptionException
	/// and SecurityException.
	/// The session (token, user id, subscription) lives in this process only; the database key
	/// the server issues is kept DPAPI-protected in a file beside Service.json so that the
	/// database can be opened on the next start before any sign-in.
	/// </summary>
	public static class Service {
		private static Logger Log = LogManager.GetCurrentClassLogger();
		private static readonly object KeyLock = new object();

		public static event PropertyChangedEventHandler PropertyChanged;

		static Service() {
			// Applied before the first connection, so parallel image downloads are not held to
			// the framework's two connections per host.
			ServicePointManager.DefaultConnectionLimit = Env.DefaultConnectionLimit;
		}

		private static void OnPropertyChanged(string PropertyName) {
			PropertyChangedEventHandler Handler = PropertyChanged;
			if (Handler != null) {
				Handler(null, new PropertyChangedEventArgs(PropertyName));
			}
		}

		/*************************************************************************/
		#region Session state
		private static bool? mLoggedIn = null;
		/// <summary>
		/// Null until a sign-in was answered (or a caller sets it); true when signed in, false
		/// when refused or signed out. A change raises PropertyChanged("LoggedIn").
		/// </summary>
		public static bool? LoggedIn {
			get { return mLoggedIn; }
			set {
				if (mLoggedIn != value) {
					mLoggedIn = value;
					OnPropertyChanged("LoggedIn");
				}
			}
		}

		public static SecureString UserId { get; private set; }
		public static SecureString Token { get; private set; }

		/// <summary>
		/// True while a session token from the last sign-in is held.
		/// </summary>
		public static bool SessionActive {
			get { return Token != null && Token.Length > 0; }
		}

		public static bool EligibleForTrial { get; private set; }
		public static bool PlusTrial { get; private set; }
		public static DateTime? PlusExpiry { get; private set; }
		public static string PlusVersion { get; private set; }
		public static bool OutlookTrial { get; private set; }
		public static DateTime? OutlookExpiry { get; private set; }

		private static bool mPlusExpired = true;
		/// <summary>
		/// The server's "plus_expired" of the last sign-in (expired until a sign-in said
		/// otherwise), or a Plus expiry date from that answer that has passed since.
		/// </summary>
		public static bool PlusExpired {
			get { return mPlusExpired || (PlusExpiry.HasValue && PlusExpiry.Value < DateTime.Now); }
		}

		/// <summary>
		/// True when the last key the server issued has to be written into the database
		/// (re-key); false when the database already uses it.
		/// </summary>
		public static bool EncryptDatabase { get; private set; }

		private static string DatabaseKeyPath {
			get { return string.Format(@"{0}\Database.key", Env.ProfileFolder); }
		}

		private static SecureString mDatabaseKey = null;
		/// <summary>
		/// The database password in its DPAPI-protected form (Sqlite unprotects it), read from
		/// the key file on first use; null while the server has issued none.
		/// </summary>
		public static SecureString DatabaseKey {
			get {
				lock (KeyLock) {
					if (mDatabaseKey == null && File.Exists(DatabaseKeyPath)) {
						string Stored = File.ReadAllText(DatabaseKeyPath).Trim();
						if (Stored.Length > 0) {
							mDatabaseKey = Util.ToSecureString(Stored);
						}
					}
					return mDatabaseKey;
				}
			}
			private set {
				lock (KeyLock) {
					Directory.CreateDirectory(Env.ProfileFolder);
					File.WriteAllText(DatabaseKeyPath, value == null ? "" : Util.ToUnsecureString(value));
					mDatabaseKey = value;
				}
				OnPropertyChanged("DatabaseKey");
			}
		}

		public static bool DatabaseKeySet {
			get {
				SecureString Key = DatabaseKey;
				return Key != null && Key.Length > 0;
			}
		}
		#endregion

		/*************************************************************************/
		#region Sign in / out
		/// <summary>
		/// Username and Password arrive DPAPI-protected (as UserSettings keeps them). DeviceId is
		/// sent while no database key is set, so that the server issues one. The subscription
		/// fields are taken from the answer whether or not the sign-in succeeded.
		/// </summary>
		public static bool SignIn(SecureString Username, SecureString Password, string DeviceId) {
			JObject Answer = Call("SignIn", new JObject {
				{ "username", Username == null ? "" : Util.ToUnsecureString(Util.Unprotect(Username)) },
				{ "password", Password == null ? "" : Util.ToUnsecureString(Util.Unprotect(Password)) },
				{ "deviceid", DeviceId }
			});

			bool SignedIn = JsonUtil.JsonBoolean(Answer, "signedin", false).Value;
			string NewToken = JsonUtil.JsonEmptyString(Answer, "token");
			string NewUserId = JsonUtil.JsonEmptyString(Answer, "userid");
			Token = SignedIn && NewToken != null ? Util.ToSecureString(NewToken) : null;
			UserId = SignedIn && NewUserId != null ? Util.ToSecureString(NewUserId) : null;

			EligibleForTrial = JsonUtil.JsonBoolean(Answer, "eligible_for_trial", false).Value;
			PlusTrial = JsonUtil.JsonBoolean(Answer, "plus_trial", false).Value;
			PlusExpiry = JsonUtil.JsonDateTime(Answer, "plus_expiry", null);
			PlusVersion = JsonUtil.JsonEmptyString(Answer, "plus_version");
			OutlookTrial = JsonUtil.JsonBoolean(Answer, "outlook_trial", false).Value;
			OutlookExpiry = JsonUtil.JsonDateTime(Answer, "outlook_expiry", null);
			mPlusExpired = JsonUtil.JsonBoolean(Answer, "plus_expired", true).Value;

			string NewKey = JsonUtil.JsonEmptyString(Answer, "databasekey");
			if (NewKey != null) {
				EncryptDatabase = JsonUtil.JsonBoolean(Answer, "encryptdatabase", true).Value;
				DatabaseKey = Util.Protect(Util.ToSecureString(NewKey));
			}

			LoggedIn = SignedIn;
			Log.Debug("Sign in {0}", SignedIn ? "succeeded" : "refused");
			return SignedIn;
		}

		/// <summary>
		/// Ends the session on the server (an unreachable server is only logged) and here.
		/// </summary>
		public static void SignOut() {
			if (SessionActive) {
				try {
					Call("SignOut", new JObject());
				}
				catch (WebException e) {
					Log.Debug(string.Format("Sign out not sent: {0}", e.Message), e);
				}
			}
			ClearToken();
			LoggedIn = false;
		}

		/// <summary>
		/// Local only: forgets the session, e.g. to work offline.
		/// </summary>
		public static void ClearToken() {
			Token = null;
			UserId = null;
		}
		#endregion

		/*************************************************************************/
		#region Cards
		/// <summary>
		/// Full signed deck of a card in the account; KeyCodeException for an unknown code.
		/// </summary>
		public static string GrabCard(string ShortCode, ImageQuality Quality) {
			return Deck("GrabCard", ShortCode, Quality);
		}

		public static string GetPreview(string ShortCode, ImageQuality Quality) {
			return Deck("GetPreview", ShortCode, Quality);
		}

		public static string GetStub(string ShortCode, ImageQuality Quality) {
			return Deck("GetStub", ShortCode, Quality);
		}

		/// <summary>
		/// The deck text of one short code at an image quality (GrabCard, GetPreview, GetStub).
		/// </summary>
		private static string Deck(string Operation, string ShortCode, ImageQuality Quality) {
			return Post(Operation, new JObject {
				{ "shortcode", ShortCode },
				{ "quality", Quality.ToString().ToLower() }
			});
		}

		/// <summary>
		/// Short codes among References whose card on the server is newer than the version given.
		/// </summary>
		public static IList<string> CheckRelated(IList<Items.Reference> References) {
			JArray Cards = new JArray();
			foreach (Items.Reference Reference in References) {
				Cards.Add(new JObject {
					{ "shortcode", Reference.ShortCode },
					{ "cardversion", Reference.CardVersion }
				});
			}
			JObject Answer = Call("CheckRelated", new JObject { { "references", Cards } });

			List<string> ShortCodes = new List<string>();
			JsonUtil.JsonList(Answer, ShortCodes, "shortcodes");
			return ShortCodes;
		}

		/// <summary>
		/// Deck whose first entry's previews are the ads to show; both filters may be null.
		/// </summary>
		public static string GetAds(string ShortCode, GeoCode GeoCode, ImageQuality Quality) {
			return Post("GetAds", new JObject {
				{ "shortcode", ShortCode },
				{ "geocode", GeoCodeText(GeoCode) },
				{ "quality", Quality.ToString().ToLower() }
			});
		}

		public static void RemoveCard(string ShortCode) {
			Call("RemoveCard", new JObject { { "shortcode", ShortCode } });
		}

		/// <summary>
		/// Cards of the account changed since the date.
		/// </summary>
		public static IList<Items.Reference> UpdatedList(DateTime Since) {
			JObject Answer = Call("UpdatedList", new JObject {
				{ "since", Since.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) }
			});

			List<Items.Reference> References = new List<Items.Reference>();
			JToken Cards = Answer.SelectToken("cards");
			if (Cards != null) {
				foreach (JToken Card in Cards.Children()) {
					References.Add(new Items.Reference(
						JsonUtil.JsonEmptyString(Card, "shortcode"),
						JsonUtil.JsonInt(Card, "cardversion", -1).Value,
						JsonUtil.JsonDateTime(Card, "card_expiry", null),
						JsonUtil.JsonBoolean(Card, "archive", false).Value,
						JsonUtil.JsonDateTime(Card, "server_updated", DateTime.Now).Value));
				}
			}
			return References;
		}

		/// <summary>
		/// Community rating of a card as the CardEx verification flags; RatingException when the
		/// server has none.
		/// </summary>
		public static Ralsalio.Card.CardEx CheckRating(string ShortCode) {
			JObject Answer = Call("CheckRating", new JObject { { "shortcode", ShortCode } });
			return new Ralsalio.Card.CardEx {
				ShortCode = JsonUtil.JsonEmptyString(Answer, "shortcode", ShortCode),
				VerifiedThirtyDays = JsonUtil.JsonBoolean(Answer, "verified_thirty_days", null),
				VerifiedPayment = JsonUtil.JsonBoolean(Answer, "verified_payment", null),
				VerifiedSms = JsonUtil.JsonBoolean(Answer, "verified_sms", null),
				VerifiedLetterHead = JsonUtil.JsonBoolean(Answer, "verified_letterhead", null),
				VerifiedTaxId = JsonUtil.JsonBoolean(Answer, "verified_taxid", null)
			};
		}

		/// <summary>
		/// Public keys the server signs cards with, one per schema version.
		/// </summary>
		public static IList<PublicKey> GetCert() {
			JObject Answer = Call("GetCert", new JObject());

			List<PublicKey> Keys = new List<PublicKey>();
			JToken KeyList = Answer.SelectToken("publickeys");
			if (KeyList != null) {
				foreach (JToken Item in KeyList.Children()) {
					Keys.Add(new PublicKey(Item as JObject));
				}
			}
			return Keys;
		}
		#endregion

		/*************************************************************************/
		#region Ads, showcase, directory
		/// <summary>
		/// Auth code for signing AdClick and Showcase calls; UserId is the device id and Token null
		/// without a session. Empty when none is issued.
		/// </summary>
		public static string GetSecKey(string UserId, string Token) {
			JObject Answer = Call("GetSecKey", new JObject {
				{ "userid", UserId },
				{ "token", Token }
			});
			return JsonUtil.JsonString(Answer, "authcode", "");
		}

		/// <summary>
		/// Records the click; returns the next auth code, empty when the signature was refused.
		/// </summary>
		public static string AdClick(string UserId, string CardFrom, string CardTo, string Hash, string Cnonce, string User) {
			JObject Answer = Call("AdClick", new JObject {
				{ "userid", UserId },
				{ "cardfrom", CardFrom },
				{ "cardto", CardTo },
				{ "hash", Hash },
				{ "cnonce", Cnonce },
				{ "user", User }
			});
			return JsonUtil.JsonString(Answer, "authcode", "");
		}

		/// <summary>
		/// Returns the answer text ("businessshowcase" list); AuthCode is the next auth code, empty
		/// when the signature was refused.
		/// </summary>
		public static string Showcase(string Category, string Hash, string Cnonce, string User, out string AuthCode) {
			string Text = Post("Showcase", new JObject {
				{ "category", Category },
				{ "hash", Hash },
				{ "cnonce", Cnonce },
				{ "user", User }
			});
			AuthCode = JsonUtil.JsonString(ParseAnswer(Text), "authcode", "");
			return Text;
		}

		/// <summary>
		/// Directory search; null when the server sent nothing.
		/// </summary>
		public static Items.Search Search(string What, string Where, GeoCode GeoCode, string PageRange) {
			string Text = Post("Search", new JObject {
				{ "what", What },
				{ "where", Where },
				{ "geocode", GeoCodeText(GeoCode) },
				{ "pagerange", PageRange }
			});
			if (string.IsNullOrWhiteSpace(Text)) {
				return null;
			}
			return new Items.Search(ParseAnswer(Text));
		}

		/// <summary>
		/// Where the caller (or IpAddress, when given) is; null when the server does not know.
		/// </summary>
		public static Items.Location FindMyLocation(string IpAddress) {
			JObject Answer = Call("FindMyLocation", new JObject { { "ipaddress", IpAddress } });
			string City = JsonUtil.JsonEmptyString(Answer, "city");
			string Coordinates = JsonUtil.JsonEmptyString(Answer, "geocode");
			if (City == null && Coordinates == null) {
				return null;
			}
			return new Items.Location(new GeoCode(Coordinates), City,
				JsonUtil.JsonEmptyString(Answer, "region"),
				JsonUtil.JsonEmptyString(Answer, "country"));
		}

		/// <summary>
		/// Help-desk settings as the text {"zendesk":{...}} that ZendeskSettings reads.
		/// </summary>
		public static string Zendesk() {
			return Post("Zendesk", new JObject());
		}
		#endregion

		/*************************************************************************/
		#region Images
		/// <summary>
		/// Plain GET of an image URL; the bytes as base64.
		/// </summary>
		public static string GetJpeg(string Url) {
			using (WebClient Client = new WebClient()) {
				return Convert.ToBase64String(Client.DownloadData(Url));
			}
		}

		/// <summary>
		/// Plain GET of an image URL; failures surface through the task.
		/// </summary>
		public static Task<WebResponse> GetAsync(string Url, object AsyncState) {
			WebRequest Request = WebRequest.Create(Url);
			return Task<WebResponse>.Factory.FromAsync(Request.BeginGetResponse, Request.EndGetResponse, AsyncState);
		}
		#endregion

		/*************************************************************************/
		#region Transport
		private static string GeoCodeText(GeoCode GeoCode) {
			if (GeoCode == null || GeoCode.IsEmpty) {
				return null;
			}
			return string.Format("{0},{1}", GeoCode.Latitude, GeoCode.Longitude);
		}

		/// <summary>
		/// Dates stay strings, so JsonUtil reads them as the server wrote them.
		/// </summary>
		private static JObject ParseAnswer(string Text) {
			if (string.IsNullOrWhiteSpace(Text)) {
				return new JObject();
			}
			using (JsonTextReader Reader = new JsonTextReader(new StringReader(Text)) { DateParseHandling = DateParseHandling.None }) {
				return JObject.Load(Reader);
			}
		}

		private static JObject Call(string Operation, JObject Arguments) {
			string Text = Post(Operation, Arguments);
			try {
				return ParseAnswer(Text);
			}
			catch (JsonReaderException e) {
				throw new WebException(string.Format("Invalid answer to {0}: {1}", Operation, e.Message), e);
			}
		}

		/// <summary>
		/// One POST of the operation; returns the answer text. The session token is added unless
		/// the arguments carry their own.
		/// </summary>
		private static string Post(string Operation, JObject Arguments) {
			ServiceSettings Settings = new ServiceSettings(Env.ServiceSettingsPath);
			string Url = Settings.Url + Operation;

			Arguments["apikey"] = Util.ToUnsecureString(Settings.ApiKey);
			Arguments["schemaversion"] = Settings.SchemaVersion;
			if (Arguments.Property("token") == null) {
				SecureString SessionToken = Token;
				Arguments["token"] = SessionToken == null ? null : Util.ToUnsecureString(SessionToken);
			}
			byte[] Body = Encoding.UTF8.GetBytes(Arguments.ToString(Formatting.None));

			try {
				HttpWebRequest Request = (HttpWebRequest)WebRequest.Create(Url);
				Request.Method = "POST";
				Request.ContentType = "application/json; charset=utf-8";
				Request.Accept = "application/json";
				Request.ContentLength = Body.Length;
				using (Stream RequestStream = Request.GetRequestStream()) {
					RequestStream.Write(Body, 0, Body.Length);
				}
				using (HttpWebResponse Response = (HttpWebResponse)Request.GetResponse()) {
					return ReadText(Response);
				}
			}
			catch (WebException e) {
				throw ServiceException(Url, e);
			}
		}

		private static string ReadText(WebResponse Response) {
			using (StreamReader Reader = new StreamReader(Response.GetResponseStream(), Encoding.UTF8)) {
				return Reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Maps a failed request onto the exceptions the callers catch.
		/// </summary>
		private static Exception ServiceException(string Url, WebException e) {
			HttpWebResponse Response = e.Response as HttpWebResponse;
			if (Response == null) {
				if (e.Status == WebExceptionStatus.NameResolutionFailure) {
					return new InternetConnectionException(e.Message, e);
				}
				return new ServerOfflineException(Url, string.Format("Cannot access url '{0}'", Url), e);
			}

			string Code = null;
			string Message = null;
			using (Response) {
				try {
					JObject Error = ParseAnswer(ReadText(Response));
					Code = JsonUtil.JsonEmptyString(Error, "error.code");
					Message = JsonUtil.JsonEmptyString(Error, "error.message");
				}
				catch (JsonException) {
				}
				catch (IOException) {
				}
			}
			if (Message == null) {
				Message = string.Format("{0} ({1})", e.Message, Url);
			}

			switch (Code) {
			case "keycode":
				return new KeyCodeException(Message, e);
			case "rating":
				return new RatingException(Message, e);
			case "subscription":
				return new SubscriptionException(Message, e);
			case "session":
				return new SecurityException(Message, e);
			}

			if ((int)Response.StatusCode >= 500 || Response.StatusCode == HttpStatusCode.NotFound) {
				return new ServerOfflineException(Url, Message, e);
			}
			return new WebException(Message, e, WebExceptionStatus.ProtocolError, null);
		}
		#endregion
	}
}

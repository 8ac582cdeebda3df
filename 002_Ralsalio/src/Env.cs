/*
 * Static helpers that hold the program's fixed names, web addresses built from one domain,
 * item-count limits, and the per-user folder tree under local application data. They also read
 * install paths and a stored user id from the registry, create folders, and load native libraries,
 * picking the 32-bit or 64-bit file by process size. NetUtil checks connectivity, probes a URL,
 * signs in and refreshes the stored subscription details, and opens mail or web links only when
 * they pass scheme and host checks. DeviceId, CurrentUser and LogIn write back to stored settings
 * or the registry as a side effect.
 */
using Ralsalio.Sql;
using Ralsalio.Settings;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Ralsalio {
	/*****************************************************************************/
	public class Env {
		public static int DefaultConnectionLimit = 50;

		/// <summary>
		/// Registry value names read from the machine-wide root by the path properties further
		/// down; each property returns an empty string when its value is absent.
		/// </summary>
		private const string AgentPathKey      = "Agent";
		private const string PlusPathKey       = "Plus";
		private const string LicensePathKey    = "License";
		private const string LicenseOtherPathKey = "License Other";
		private const string FontLicensePathKey = "Font License";
		private const string ShellFolderKey    = "Shell";

		/*************************************************************************/
		public static string RalsalioPath      { get { return "Ralsalio";       } }
		public static string RalsalioAgentPath { get { return "Ralsalio Agent"; } }
		public static string RalsalioPlusPath  { get { return "Ralsalio Plus";  } }
		public static string OutlookPath        { get { return "Outlook";        } }
		public static string RalsalioShellPath { get { return "Ralsalio Shell"; } }
		public static string QuartzPath         { get { return "Quartz";         } }

		/*************************************************************************/
		public static Guid DeviceId {
			// Lazily creates the device id: Guid.Empty means none is stored yet, so the first read
			// makes a new GUID and saves it, and every later read returns that same saved value.
			get {
				Guid Id = BindingSettings.Default.DeviceId;
				if (Id == Guid.Empty) {
					Id = Guid.NewGuid();
					BindingSettings.Default.DeviceId = Id;
					BindingSettings.Default.Save();
				}
				return Id;
			}
		}

		/*************************************************************************/
		public static bool OutlookAddinInstalled {
			// Only the presence of the "Outlook Add-in" value matters, not its content; it is
			// looked for under both the current-user and local-machine hives, and either one is
			// enough. This lookup builds its own SOFTWARE path, so the debug root chosen by
			// RalsalioRegistryRoot is not applied here.
			get {
				object UserValue = null;
				RegistryKey UserKey = Registry.CurrentUser.OpenSubKey(string.Format("SOFTWARE\\{0}\\{1}", Product.CompanyName, RalsalioPath), false);
				if (UserKey != null) {
					UserValue = UserKey.GetValue("Outlook Add-in");
				}

				object MachineValue = null;
				RegistryKey MachineKey = Registry.LocalMachine.OpenSubKey(string.Format("SOFTWARE\\{0}\\{1}", Product.CompanyName, RalsalioPath), false);
				if (MachineKey != null) {
					MachineValue = MachineKey.GetValue("Outlook Add-in");
				}

				return (UserValue != null || MachineValue != null);
			}
		}

		/*************************************************************************/
		public static string FileExtension            { get { return "astr";           } }
		public static int CardTypeIconOffset          { get { return 1;                } }
		public static string DownloadsSource          { get { return "Downloads";      } }
		public static string FilesSource              { get { return "File System";    } }
		public static string AttachmentsSource        { get { return "Attachments";    } }
		public static string ContactsSource           { get { return "Contacts";       } }

		/// <summary>
		/// Every Url property below is formatted from this domain, so changing it moves them all;
		/// the account, settings, sign-up and recover links use https and the rest use http.
		/// </summary>
		public static string RalsalioDomain           { get { return "www.ralsalio.example";                             } }
		public static string UrlMyAccount              { get { return string.Format("https://{0}/r/account", RalsalioDomain);   } }
		public static string UrlMySettings             { get { return string.Format("https://{0}/r/settings", RalsalioDomain);  } }
		public static string UrlSignUp                 { get { return string.Format("https://{0}/r/register", RalsalioDomain);  } }
		public static string UrlRecoverPassword        { get { return string.Format("https://{0}/r/recover", RalsalioDomain);   } }
		public static string UrlTermsAndConditions     { get { return string.Format("http://{0}/r/terms", RalsalioDomain);       } }
		public static string UrlPrivacyPolicy          { get { return string.Format("http://{0}/r/privacy", RalsalioDomain);     } }
		public static string UrlSupport                { get { return string.Format("http://{0}/r/support", RalsalioDomain);     } }
		public static string UrlPlusForum              { get { return string.Format("http://{0}/r/plusforum", RalsalioDomain);   } }
		public static string UrlFeedback               { get { return string.Format("http://{0}/r/feedback", RalsalioDomain);    } }
		public static string UrlTutorials              { get { return string.Format("http://{0}/r/tutorials", RalsalioDomain);   } }
		public static string UrlBusinessDirectory      { get { return string.Format("http://{0}/r/bd", RalsalioDomain);          } }
		public static string UrlCard                   { get { return string.Format("http://{0}/r/view/", RalsalioDomain);       } }
		public static string UrlSubscribe              { get { return string.Format("http://{0}/payments/buynow.php", RalsalioDomain); } }
		public static string UrlSubscribeFaq           { get { return string.Format("http://{0}/r/subscribefaq", RalsalioDomain);} }
		public static string UrlSoftwareUpdate         { get { return string.Format("http://{0}/r/plusupdate/", RalsalioDomain); } }
		public static string UrlCreateCard             { get { return string.Format("http://{0}/r/createcard/", RalsalioDomain); } }
		public static string UrlGooglePlay             { get { return string.Format("http://{0}/r/googleplay/", RalsalioDomain); } }
		public static string UrlAppStore               { get { return string.Format("http://{0}/r/appstore/", RalsalioDomain);   } }

		/// <summary>
		/// Fixed host that does not follow RalsalioDomain; RedirectUrl prefixes it to card links.
		/// </summary>
		public static string UrlRedirect               { get { return @"http://redirect.ralsalio.example";                       } }

		public static int DownloadsCountThreshold	  { get { return 1000;	} }
		public static int OutlookCountThreshold		  { get { return 1000;	} }
		public static int FileSystemCountThreshold	  { get { return 1000;	} }
		public static int CatalogueCountThreshold	  { get { return 1000;	} }
		public static int IndexCountThreshold		  { get { return 1000;	} }
		public static int VerifyCountThreshold		  { get { return 50;	} }
		public static int CheckRatingCountThreshold   { get { return 1000;	} }
		public static int MaxFileNameCount			  { get { return 5;		} }

		public static int SubscriptionDaysThreshold   { get { return 30;	} }

		/*************************************************************************/
		public static string CompanyFolder      { get { return string.Format(@"{0}\{1}",          Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Product.CompanyName); } }
		/// <summary>
		/// Folders nest by string formatting alone, e.g. TemporaryFolder resolves to &lt;local app
		/// data&gt;\&lt;company&gt;\Ralsalio\Data\Temp; nothing is created until MakeFolderExist
		/// runs.
		/// </summary>
		public static string ProfileFolder      { get { return string.Format(@"{0}\{1}",          CompanyFolder,     RalsalioPath);                                                            } }
		public static string SignaturesFolder   { get { return string.Format(@"{0}\Data",         ProfileFolder);                                                                               } }
		public static string DataFolder         { get { return string.Format(@"{0}\Data",         ProfileFolder);                                                                               } }
		public static string TemporaryFolder    { get { return string.Format(@"{0}\Temp",         DataFolder);                                                                                  } }
		public static string ImagesFolder       { get { return string.Format(@"{0}\Images",       DataFolder);                                                                                  } }
		public static string ScanFolder         { get { return string.Format(@"{0}\Scan",         DataFolder);                                                                                  } }
		public static string DownloadsIndexFolder { get { return string.Format(@"{0}\Downloads",     ScanFolder);                                                                                  } }
		public static string ContactsIndexFolder { get { return string.Format(@"{0}\Contacts",       ScanFolder);                                                                                  } }
		public static string AttachmentsIndexFolder { get { return string.Format(@"{0}\Attachments", ScanFolder);                                                                                   } }
		public static string CardsIndexFolder    { get { return string.Format(@"{0}\Cards",          DataFolder);                                                                                  } }

		/// <summary>
		/// The database file sits inside the Data folder, while the service settings, log and job
		/// files sit directly in the profile folder.
		/// </summary>
		public static string RalsalioDatabasePath  { get { return string.Format(@"{0}\Ralsalio.db",     DataFolder);                                                                                  } }
		public static string ServiceSettingsPath { get { return string.Format(@"{0}\Service.json",    ProfileFolder);                                                                               } }
		public static string MasterLogPath       { get { return string.Format(@"{0}\Log.json",        ProfileFolder);                                                                               } }
		public static string AgentJobFilePath    { get { return string.Format(@"{0}\Agent Jobs.xml",   ProfileFolder);                                                                               } }
		public static string OutlookJobFilePath  { get { return string.Format(@"{0}\Outlook Jobs.xml", ProfileFolder);                                                                               } }

		/*************************************************************************/
		public static string RalsalioRegistryRoot {
			// Outside a debugger this is always SOFTWARE\<company>. Under a debugger it switches
			// to "SOFTWARE\<company> NO DEBUG" only if that key already exists under local
			// machine, and the result is then used for both the local-machine and current-user
			// lookups below.
			get {
				string Root = string.Format(@"SOFTWARE\{0}", Product.CompanyName);
				if (Debugger.IsAttached) {
					const string ExtendedRoot = "NO DEBUG";
					string DebugRoot = string.Format(@"{0} {1}", Root, ExtendedRoot);
					RegistryKey DebugKey = Registry.LocalMachine.OpenSubKey(DebugRoot, false);
					if (DebugKey != null) {
						return DebugRoot;
					}
				}
				return Root;
			}
		}

		/// <summary>
		/// Name of the registry value that holds the current user's id under RalsalioRegistryRoot.
		/// </summary>
		public static string RalsalioRegistryCurrentUserKey { get { return "id"; } }

		public static System.Security.SecureString CurrentUser {
			// Returns null when either the key or the value is missing; otherwise the stored text
			// is wrapped into a SecureString.
			get {
				RegistryKey Key = Registry.CurrentUser.OpenSubKey(RalsalioRegistryRoot, false);
				if (Key == null) {
					return null;
				}
				else if (Key.GetValue(RalsalioRegistryCurrentUserKey) == null) {
					return null;
				}
				else {
					return Util.ToSecureString(Key.GetValue(RalsalioRegistryCurrentUserKey).ToString());
				}
			}
			// Opens the key for writing and creates it when it is missing, giving up silently if
			// creation also yields null; the SecureString is turned back into plain text before it
			// is stored.
			set {
				RegistryKey Key = Registry.CurrentUser.OpenSubKey(RalsalioRegistryRoot, true);
				if (Key == null) {
					Key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RalsalioRegistryRoot);
					if (Key == null) {
						return;
					}
				}

				Key.SetValue(RalsalioRegistryCurrentUserKey, Util.ToUnsecureString(value));
			}
		}

		public static string AgentPath {
			// Same pattern as the following path properties: read from the local-machine root,
			// with an empty string rather than null when the key or value is absent, so callers
			// test for "".
			get {
				RegistryKey Key = Registry.LocalMachine.OpenSubKey(RalsalioRegistryRoot, false);
				if (Key == null) {
					return "";
				}
				else if (Key.GetValue(AgentPathKey) == null) {
					return "";
				}
				else {
					return Key.GetValue(AgentPathKey).ToString();
				}
			}
		}

		public static string PlusPath {
			get {
				RegistryKey Key = Registry.LocalMachine.OpenSubKey(RalsalioRegistryRoot, false);
				if (Key == null) {
					return "";
				}
				else if (Key.GetValue(PlusPathKey) == null) {
					return "";
				}
				else {
					return Key.GetValue(PlusPathKey).ToString();
				}
			}
		}

		public static string LicensePath {
			get {
				RegistryKey Key = Registry.LocalMachine.OpenSubKey(RalsalioRegistryRoot, false);
				if (Key == null) {
					return "";
				}
				else if (Key.GetValue(LicensePathKey) == null) {
					return "";
				}
				else {
					return Key.GetValue(LicensePathKey).ToString();
				}
			}
		}

		public static string LicenseOtherPath {
			get {
				RegistryKey Key = Registry.LocalMachine.OpenSubKey(RalsalioRegistryRoot, false);
				if (Key == null) {
					return "";
				}
				else if (Key.GetValue(LicenseOtherPathKey) == null) {
					return "";
				}
				else {
					return Key.GetValue(LicenseOtherPathKey).ToString();
				}
			}
		}

		public static string FontLicensePath {
			get {
				RegistryKey Key = Registry.LocalMachine.OpenSubKey(RalsalioRegistryRoot, false);
				if (Key == null) {
					return "";
				}
				else if (Key.GetValue(FontLicensePathKey) == null) {
					return "";
				}
				else {
					return Key.GetValue(FontLicensePathKey).ToString();
				}
			}
		}

		public static string ShellFolder {
			get {
				RegistryKey Key = Registry.LocalMachine.OpenSubKey(RalsalioRegistryRoot, false);
				if (Key == null) {
					return "";
				}
				else if (Key.GetValue(ShellFolderKey) == null) {
					return "";
				}
				else {
					return Key.GetValue(ShellFolderKey).ToString();
				}
			}
		}

		/*************************************************************************/
		public static void MakeFolderExist(string Path) {
			// DirectoryInfo resolves a relative argument against the current directory, so Parts
			// always starts from a drive or root.
			DirectoryInfo Info = new DirectoryInfo(Path);
			// Builds the path one segment at a time from the drive (or the root), creating each
			// missing folder in turn; either separator may appear in the full name.
			string[] Parts = Info.FullName.Split(new char[] { '\\', '/' });
			// e.g. C:\A\B splits into "C:", "A", "B"; the loop then checks and creates C:\A and
			// then C:\A\B.
			string Current = Parts[0];
			for (int Index = 1; Index < Parts.Length; Index++) {
				Current = string.Format(@"{0}{1}{2}", Current, System.IO.Path.DirectorySeparatorChar, Parts[Index]);
				if (!Directory.Exists(Current)) {
					Directory.CreateDirectory(Current);
				}
			}
		}

		/*************************************************************************/
		public static void CheckFolders() {
			// Creates Data before its Temp, Images and Scan subfolders; the Downloads, Contacts,
			// Attachments and Cards index folders are not created here.
			MakeFolderExist(Env.DataFolder);
			MakeFolderExist(Env.TemporaryFolder);
			MakeFolderExist(Env.ImagesFolder);
			MakeFolderExist(Env.ScanFolder);
		}

		/*************************************************************************/
		[Flags]
		private enum LoadLibraryFlags : uint
		{
			/// <summary>
			/// Bit flags for LoadLibraryEx; the LoadInterop overloads in this class pass 0, so none
			/// of them is used here.
			/// </summary>
			DONT_RESOLVE_DLL_REFERENCES = 0x00000001,
			LOAD_IGNORE_CODE_AUTHZ_LEVEL = 0x00000010,
			LOAD_LIBRARY_AS_DATAFILE = 0x00000002,
			LOAD_LIBRARY_AS_DATAFILE_EXCLUSIVE = 0x00000040,
			LOAD_LIBRARY_AS_IMAGE_RESOURCE = 0x00000020,
			LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008
		}

		/// <summary>
		/// LoadLibraryEx returns a null handle on failure rather than throwing, so callers must
		/// check the returned handle.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, LoadLibraryFlags dwFlags);

		/*************************************************************************/
		public static IntPtr LoadInterop(string InteropPath) {
			// A missing file throws before any native call; a file that exists but fails to load
			// still comes back as IntPtr.Zero.
			if (File.Exists(InteropPath) == false) {
				throw new FileNotFoundException();
			}

			return LoadLibraryEx(InteropPath, IntPtr.Zero, 0);
		}

		/*************************************************************************/
		public static IntPtr LoadInterop(string x86, string x64) {
			// The application base usually ends in a separator; trimming it avoids a doubled
			// backslash in the joined path.
			string AppFolder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
			if (AppFolder.EndsWith(@"\")) {
				AppFolder = AppFolder.TrimEnd(new char[] { '\\' });
			}

			// IntPtr.Size is 8 only in a 64-bit process, e.g. base C:\App with x64 "x64\lib.dll"
			// gives C:\App\x64\lib.dll.
			return LoadInterop(string.Format(@"{0}\{1}", AppFolder, (IntPtr.Size == 8) ? x64 : x86));
		}

		/*************************************************************************/
		public static IntPtr LoadInterop(string BasePath, string x86, string x64) {
			// Unlike the two-argument overload, BasePath is used as given, so a trailing backslash
			// produces a doubled separator.
			return LoadInterop(string.Format(@"{0}\{1}", BasePath, (IntPtr.Size == 8) ? x64 : x86));
		}
	}

	/*****************************************************************************/
	public static class NetUtil {
		/// <summary>
		/// The connection description flags are read into a local and then discarded; only the
		/// boolean result is used.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("wininet.dll")]
		private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

		/*************************************************************************/
		public static bool IsConnectedToInternet {
			get {
				int Description;
				try {
					return InternetGetConnectedState(out Description, 0);
				}
				catch (DllNotFoundException) {
					// No wininet (Mono on Linux): ask the network stack instead.
					return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
				}
			}
		}

		/// <summary>
		/// Sends a HEAD request with the given timeout and returns true only when the reply's
		/// content type begins with "text", e.g. "text/html". A malformed URL, or any WebException,
		/// including timeouts and error status codes from GetResponse, gives false.
		/// </summary>
		public static bool ValidUrl(string Url, int TimeoutMilliseconds) {
			try {
				System.Net.HttpWebRequest Request = System.Net.WebRequest.Create(Url) as System.Net.HttpWebRequest;
				Request.Method = "HEAD";
				Request.Timeout = TimeoutMilliseconds;

				System.Net.HttpWebResponse Response = Request.GetResponse() as System.Net.HttpWebResponse;

				return Response.ContentType.StartsWith("text");
			}
			catch (UriFormatException) {
				return false;
			}
			catch (System.Net.WebException) {
				return false;
			}
		}

		/*************************************************************************/
		public static bool LogIn(RalsalioDatabase Database, bool Force) {
			// Does nothing and reports success while a session is active, unless Force is set.
			if (!Web.Service.SessionActive || Force) {
				UserSettings.Load(Database);

				string DeviceId = null;
				// The device id is sent only while the service has no database key set; otherwise
				// null is passed.
				if (!Web.Service.DatabaseKeySet) {
					DeviceId = Env.DeviceId.ToString();
				}

				bool Result = Web.Service.SignIn(UserSettings.Username, UserSettings.Password, DeviceId);
				// Subscription fields are copied from the service whatever the sign-in result was.
				UserSettings.SubscriptionSettings = new SubscriptionSettings() {
					EligibleForTrial = Web.Service.EligibleForTrial,
					PlusTrial        = Web.Service.PlusTrial,
					PlusExpiry       = Web.Service.PlusExpiry,
					PlusVersion      = Web.Service.PlusVersion,
					OutlookTrial     = Web.Service.OutlookTrial,
					OutlookExpiry    = Web.Service.OutlookExpiry
				};

				// They are saved only when forced or when days remain on the Plus subscription,
				// e.g. a null or zero count without Force leaves the stored settings unchanged.
				if (Force || (UserSettings.SubscriptionSettings.PlusDaysRemaining != null && UserSettings.SubscriptionSettings.PlusDaysRemaining > 0)) {
					UserSettings.Save(Database);
				}
				return Result;
			}
			else {
				return true;
			}
		}

		/*************************************************************************/
		public static void Email(string MailAddress) {
			// Only mailto: links pass; Process.Start then hands the link to the system's default
			// mail handler.
			if (!MailAddress.StartsWith("mailto:")) {
				throw new System.ServiceModel.ProtocolException("Only mailto: is supported");
			}
			else {
				Process.Start(MailAddress);
			}
		}

		/*************************************************************************/
		private static bool StartsWithHost(string Url, string Prefix) {
			if (!Url.StartsWith(Prefix)) {
				return false;
			}
			if (Prefix.EndsWith("/") || Url.Length == Prefix.Length) {
				return true;
			}
			// Only called when Url is strictly longer than Prefix, so this index is in range.
			return "/?#".IndexOf(Url[Prefix.Length]) >= 0;
		}

		/*************************************************************************/
		public static void NavigateUrl(string Url) {
			if (!Url.StartsWith("http:") && !Url.StartsWith("https://")) {
				throw new System.ServiceModel.ProtocolException("Only http: or https: is supported");
			}
			else if (!StartsWithHost(Url, string.Format("http://{0}", Env.RalsalioDomain)) && !StartsWithHost(Url, string.Format("https://{0}", Env.RalsalioDomain)) && !StartsWithHost(Url, ZendeskSettings.ZendeskDomain)) {
				// The settings domain is passed as a full prefix, so for a match it must include
				// its scheme, unlike RalsalioDomain, which is tried with both http and https.
				throw new System.UriFormatException(string.Format("Allowed prefixes for direct navigation are '{0}' and '{1}'", Env.RalsalioDomain, ZendeskSettings.ZendeskDomain));
			}
			else {
				Process.Start(Url);
			}
		}

		/// <summary>
		/// The card must be non-null because its short code and version form part of the redirect
		/// path.
		/// </summary>
		public static void RedirectUrl(Card.Base Card, string Url, bool AutoRedirect) {
			if (Card == null) {
				throw new ArgumentNullException("Card");
			}
			if (!Url.StartsWith("http:") && !Url.StartsWith("https://")) {
				throw new System.ServiceModel.ProtocolException("Only http: or https: is supported");
			}
			else {
				// Path layout is <redirect root>/<short code>/<card version>/<1 or 0>/<url>, e.g.
				// code abc, version 3, auto-redirect on gives .../abc/3/1/<url>; the target URL is
				// appended without encoding.
				Process.Start(string.Format("{0}/{1}/{2}/{3}/{4}", Env.UrlRedirect, Card.ShortCode, Card.CardVersion.ToString(), AutoRedirect ? "1" : "0", Url));
			}
		}
	}
}

/*
 * Checks settings persistence and the shared helpers. SettingsTests round-trips the device id
 * through the settings file and the user settings row through a fresh database file, checks the
 * subscription's day arithmetic, and checks that the profile folders are created. UtilTests checks
 * DPAPI protection, Unicode escaping and epoch/UTC conversions. It runs the help-desk client
 * against a local HttpListener that answers two requests, and mails a card stub into an outbox
 * folder. Static state such as Env, UserSettings and RalsalioSettingsProvider.ReadOnly is shared
 * across tests, so a flag changed in a test is restored in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Ralsalio.Feedback;
using Ralsalio.Settings;
using Ralsalio.Sql;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// Settings persistence: the device id in Settings.json, the user settings row with its protected subscription and
    /// help-desk JSON, the subscription's trial/expiry rules and the profile folders.
    /// </summary>
    public class SettingsTests
    {
        public SettingsTests() { TestEnv.Init(); }

        [Fact]
        public void DeviceId_IsKeptInSettingsFileBetweenLoads_NotWrittenWhenReadOnly()
        {
            // The first read yields a non-empty id, and that id is found in the settings file.
            var id = Env.DeviceId;
            Assert.NotEqual(Guid.Empty, id);
            Assert.Equal(id, Env.DeviceId);
            Assert.Contains(id.ToString(), File.ReadAllText(new RalsalioSettingsProvider().Path));
            Assert.Equal(id, new BindingSettings().DeviceId);          // a fresh load reads the file

            var other = new BindingSettings();
            other.DeviceId = Guid.NewGuid();
            // With ReadOnly set, Save writes nothing, so a later load still finds the original id;
            // the finally block clears the flag for other tests.
            RalsalioSettingsProvider.ReadOnly = true;
            try { other.Save(); }
            finally { RalsalioSettingsProvider.ReadOnly = false; }
            Assert.Equal(id, new BindingSettings().DeviceId);
        }

        [Fact]
        public void UserSettings_SaveAndLoad_KeepCredentialsSubscriptionHelpDeskSettingsAndKeys()
        {
            // A new database in its own folder; ValidateSchema must succeed before user settings
            // can be saved to it.
            var db = new RalsalioDatabase(Path.Combine(TestEnv.NewFolder("usersettings"), "Ralsalio.db"), null);
            Assert.True(db.ValidateSchema());
            // Yesterday's date, so the Plus subscription is already expired when it is saved.
            var expiry = DateTime.Now.Date.AddDays(-1);
            var zendesk = new ZendeskSettings(JObject.Parse(@"{""zendesk"":{""site"":""http://127.0.0.1:1"",""apiuser"":""agent@example.test"",""apikey"":""k3y"",
                ""anonymous_name"":""Anon"",""anonymous_email"":""anon@example.test"",""fields"":[{""id"":7,""title"":""RALSALIO Product"",""options"":[{""name"":""Plus"",""value"":""plus""}]}],
                ""groups"":[{""id"":9,""name"":""PC Support""}]}}"));

            UserSettings.Set(Util.Protect(Util.ToSecureString("user")), Util.Protect(Util.ToSecureString("pass")));
            UserSettings.SubscriptionSettings = new SubscriptionSettings { PlusTrial = true, PlusExpiry = expiry, PlusVersion = "1.2", OutlookExpiry = expiry.AddDays(40) };
            UserSettings.ZendeskSettings = zendesk;
            UserSettings.RegisterPublicKey(new PublicKey("1.4", Util.ToSecureString("KEY-1-4")));
            Assert.Equal(SettingsErrorCode.Success, UserSettings.Save(db));
            // Clearing every in-memory value first ensures that Load, not stale state, supplies
            // what is checked below.
            UserSettings.Set(new System.Security.SecureString(), new System.Security.SecureString());
            UserSettings.ClearSubscription();
            UserSettings.ZendeskSettings = null;
            Assert.Equal(SettingsErrorCode.Success, UserSettings.Load(db));

            var subscription = UserSettings.SubscriptionSettings;
            Assert.True(subscription.PlusTrial);
            // A subscription that has already had a trial is not eligible for another.
            Assert.False(subscription.EligibleForTrial);
            // The loaded expiry is converted with ToLocalTime before it is compared with the local
            // date that was saved.
            Assert.Equal(expiry, subscription.PlusExpiry.Value.ToLocalTime());
            Assert.Equal("1.2", subscription.PlusVersion);
            // The expiry was one day ago, so the count is -1, as in the theory row (-1, -1).
            Assert.Equal(-1, subscription.PlusDaysRemaining);         // expired stays expired after a reload
            // The Outlook expiry is 40 days after yesterday, 39 days away, and beyond 30 days no
            // count is shown (the theory's 31 → null).
            Assert.Null(subscription.OutlookDaysRemaining);
            // Activated was never set, so it loads as null.
            Assert.Null(subscription.Activated);
            Assert.Equal("user", Util.ToUnsecureString(Util.Unprotect(UserSettings.Username)));
            Assert.Equal("pass", Util.ToUnsecureString(Util.Unprotect(UserSettings.Password)));
            Assert.Equal("KEY-1-4", Util.ToUnsecureString(UserSettings.PublicKey("1.4").Key));
            Assert.Null(UserSettings.PublicKey("9.9"));
            using (var row = db.UserSettings())
            {
                Assert.True(row.Reader.Read());
                // The stored Password column does not hold the plain text.
                Assert.NotEqual("pass", SqlUtil.FieldString(row.Reader["Password"]));
            }

            var help = UserSettings.ZendeskSettings;
            Assert.True(help.CredentialsSet);
            Assert.Equal("k3y", Util.ToUnsecureString(Util.Unprotect(help.ApiKey)));
            Assert.Equal("anon@example.test", help.AnonymousEmail);
            // OptionMatching maps a product name to the option value of the field whose title is
            // given.
            Assert.Equal("plus", help.Fields["RALSALIO Product"].OptionMatching("plus"));
            Assert.Equal(9, help.GroupIds["PC Support"]);

            // help-desk settings without credentials, fields or groups (F13) also save
            var bare = new ZendeskSettings(JObject.Parse(@"{""zendesk"":{""site"":""http://127.0.0.1:1""}}"));
            // ToProtectedJson output, once unprotected, parses back into equal settings even
            // without credentials.
            var back = new ZendeskSettings(JObject.Parse(Util.ToUnsecureString(Util.Unprotect(bare.ToProtectedJson()))));
            Assert.False(back.CredentialsSet);
            Assert.Equal("http://127.0.0.1:1", back.Site);
        }

        [Theory]
        [InlineData(-30, -30)]
        [InlineData(-1, -1)]
        [InlineData(0, 0)]
        [InlineData(30, 30)]
        [InlineData(31, null)]
        public void SubscriptionDaysRemaining_ShowExpiredAndNearExpiry(int ExpiryInDays, int? Expected)
        {
            // Expiry at 23:00 of day N from today; the rows show that the count follows the date,
            // so day 30 gives 30 and day 31 gives null.
            var expiry = DateTime.Now.Date.AddDays(ExpiryInDays).AddHours(23);
            var settings = new SubscriptionSettings { PlusExpiry = expiry, OutlookExpiry = expiry };
            Assert.Equal(Expected, settings.PlusDaysRemaining);
            Assert.Equal(Expected, settings.OutlookDaysRemaining);
        }

        [Fact]
        public void SubscriptionWithoutExpiry_HasNoDaysRemaining_JustActivatedUntilAcknowledged()
        {
            Assert.Null(new SubscriptionSettings().PlusDaysRemaining);
            // DateTime.MinValue counts as no expiry, like a missing value.
            Assert.Null(new SubscriptionSettings { PlusExpiry = DateTime.MinValue }.PlusDaysRemaining);
            var settings = new SubscriptionSettings { Activated = DateTime.Now };
            // JustActivated holds while an activation date is set and is not yet acknowledged.
            Assert.True(settings.JustActivated);
            settings.ActivationAcknowledged = true;
            Assert.False(settings.JustActivated);
        }

        [Fact]
        public void CheckFolders_MakesTheProfileFolders()
        {
            // Deleting the temporary folder first ensures that CheckFolders must recreate it.
            if (Directory.Exists(Env.TemporaryFolder)) { Directory.Delete(Env.TemporaryFolder, true); }
            Env.CheckFolders();
            Assert.True(Directory.Exists(Env.DataFolder));
            Assert.True(Directory.Exists(Env.TemporaryFolder));
            Assert.True(Directory.Exists(Env.ImagesFolder));
            Assert.True(Directory.Exists(Env.ScanFolder));
        }
    }

    /// <summary>
    /// Helpers the jobs rest on: DPAPI protection, JSON escaping for signatures, epoch/UTC conversions, the help-desk client
    /// and mailing cards.
    /// </summary>
    public class UtilTests
    {
        public UtilTests() { TestEnv.Init(); }

        [Fact]
        public void ProtectUnprotect_RoundTrip_UnreadableGivesEmpty()
        {
            // The text includes accented letters and a character outside the BMP, so multi-byte
            // characters survive the round trip.
            var text = "päss wörd 😀";
            var protectedText = Util.Protect(text);
            Assert.NotEqual(text, protectedText);
            Assert.Equal(text, Util.ToUnsecureString(Util.Unprotect(protectedText)));
            Assert.Equal(text, Util.ToUnsecureString(Util.Unprotect(Util.Protect(Util.ToSecureString(text)))));
            Assert.Equal("", Util.ToUnsecureString(Util.Unprotect("")));
            // Bytes that DPAPI did not protect give an empty string rather than an exception.
            Assert.Equal("", Util.ToUnsecureString(Util.Unprotect(Convert.ToBase64String(Encoding.UTF8.GetBytes("not protected by DPAPI")))));
            // Only null throws; an empty string gives an empty result.
            Assert.Throws<ArgumentNullException>(() => Util.Unprotect((string)null));
        }

        [Theory]
        [InlineData("plain ascii", "plain ascii")]
        [InlineData("Café née", "Caf\\u00e9 n\\u00e9e")]
        [InlineData("日本", "\\u65e5\\u672c")]
        [InlineData("a😀", "a\\ud83d\\ude00")]
        public void UnicodeEscape_EscapesNonAscii(string Source, string Expected)
        {
            Assert.Equal(Expected, Util.UnicodeEscape(Source));
        }

        [Fact]
        public void DateTimeUtil_EpochAndUtcConversions()
        {
            var utc = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // The count of seconds since the Unix epoch for this UTC instant.
            Assert.Equal(1577934245, utc.ToEpoch());
            Assert.Equal(1577934245, ((DateTime?)utc).ToEpoch());
            Assert.Null(((DateTime?)null).ToEpoch());
            // The result has the UTC clock fields; DateTime equality ignores Kind, so it equals a
            // value with the same fields.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), 1577934245.EpochToDateTime());
            Assert.Null(((int?)null).EpochToDateTime());
            // A string without an offset is read as UTC and converted to local time.
            Assert.Equal(utc.ToLocalTime(), "2020-01-02T03:04:05".UtcStringToDateTime());
            // 05:04:05 at +02:00 minus two hours is 03:04:05 UTC, the same instant as above.
            Assert.Equal(utc.ToLocalTime(), "2020-01-02T05:04:05+02:00".UtcStringToDateTime());
            Assert.Equal(utc.ToLocalTime(), new DateTime(2020, 1, 2, 3, 4, 5).UtcToDateTime());
            // A string that cannot be parsed throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => "no date".UtcStringToDateTime());
            var local = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Local);
            // ToIsoString includes the offset, so parsing with RoundtripKind gives back the same
            // local value.
            Assert.Equal(local, DateTime.Parse(local.ToIsoString(), null, System.Globalization.DateTimeStyles.RoundtripKind));
        }

        [Fact]
        public void HelpDesk_ReadsFieldsAndGroupsWithBasicAuth()
        {
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var requests = new List<string>();
            // The server answers exactly two requests and then ends, so serve.Wait below shows
            // that both were made.
            var serve = Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    var context = listener.GetContext();
                    requests.Add(context.Request.Url.AbsolutePath + " " + context.Request.Headers["Authorization"]);
                    // The body is chosen by path: the field list for ticket_fields.json, the group
                    // list for any other path.
                    var body = context.Request.Url.AbsolutePath.EndsWith("ticket_fields.json")
                        ? @"{""ticket_fields"":[{""id"":11,""title"":""RALSALIO Product"",""custom_field_options"":[{""name"":""Outlook"",""value"":""outlook""},{""name"":""Plus"",""value"":""plus""}]},{""id"":12,""title"":""RALSALIO PLUS Version"",""custom_field_options"":[{""name"":""0.1.0"",""value"":""v_0_1_0""}]}]}"
                        : @"{""groups"":[{""id"":21,""name"":""PC Support""}]}";
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            try
            {
                var settings = new ZendeskSettings(JObject.Parse($@"{{""zendesk"":{{""site"":""http://127.0.0.1:{port}"",""apiuser"":""agent"",""apikey"":""secret"",""anonymous_name"":""A"",""anonymous_email"":""a@example.test""}}}}"));
                var zendesk = new RalsalioZendesk(null);
                zendesk.Reset(settings);

                // The product and version options come from the fields endpoint, which is the
                // first request.
                Assert.Equal("plus", zendesk.RalsalioProductMatching("plus"));
                Assert.Equal("v_0_1_0", zendesk.RalsalioPlusVersionMatching("0_1_0"));
                Assert.Equal(12, zendesk.RalsalioPlusVersionId);
                // Group ids are not loaded with the fields; SupportGroupId stays null until
                // GetGroupIds runs.
                Assert.Null(zendesk.SupportGroupId);
                zendesk.GetGroupIds();
                Assert.Equal(21, zendesk.SupportGroupId);
                Assert.True(serve.Wait(5000));
                // Basic auth is Base64 of "apiuser:apikey" from the settings, here agent:secret.
                var auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("agent:secret"));
                // Both paths must be requested in this order, each with the same Basic header.
                Assert.Equal(new[] { "/api/v2/ticket_fields.json " + auth, "/api/v2/groups/assignable.json " + auth }, requests);
            }
            finally { listener.Close(); }
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free port; the probe is stopped so HttpListener can bind
            // it.
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void EmailStubs_MailsCardStubAndRemovesTheFile()
        {
            var outbox = TestEnv.NewFolder("outbox");
            var root = TestEnv.NewFolder("stubs");
            // The environment variable makes mailing write each message into the outbox folder,
            // one subfolder per message.
            Environment.SetEnvironmentVariable("RALSALIO_MAPI_OUTBOX", outbox);
            var card = CardUtil.FirstCardFromString(WpfUtil.ReadResource("Resources/Welcome to Ralsalio.astr"));

            Assert.True(CardUtil.EmailStubs(new List<Card.Base> { card }, root));

            // Single: exactly one message is written for one card.
            var message = Directory.GetDirectories(outbox).Single();
            var text = File.ReadAllText(Path.Combine(message, "message.txt"));
            Assert.StartsWith($"Subject: Fw: {Product.Ralsalio} Card - {card.Filename}", text);
            Assert.Contains("\t" + card.RalsalioUrl, text);
            var stub = File.ReadAllText(Directory.GetFiles(message).Single(f => !f.EndsWith("message.txt")));
            Assert.Contains(card.RalsalioUrl, stub);
            Assert.Equal("WELCOME", CardUtil.FirstCardFromString(stub.Substring(stub.IndexOf("*/") + 2)).ShortCode);
            // The stub file written under root is removed once it has been mailed.
            Assert.Empty(Directory.GetFiles(root));
        }
    }
}

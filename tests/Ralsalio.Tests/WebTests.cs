/*
 * Runs the web client, the card actions, the Agent's scheduled jobs and the help-desk calls end to
 * end against the server that StartServer launches on a free loopback port. The profile's service
 * settings file is written to point at that server. The class belongs to the "SharedDatabase"
 * xUnit collection because many tests replace the shared database file and rely on the
 * process-wide Service session and UserSettings. Tests that need isolation get a private database
 * from NewDatabase. Agent tests start a QuartzScheduler on the Agent job file, then poll with
 * TestEnv.WaitFor until the job's effect shows in the shared database, the job data map or the
 * log.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading;
using Quartz;
using Quartz.Impl;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.Collections.Generic;
using System.Security;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Ralsalio.Actions;
using Ralsalio.Card;
using Ralsalio.Feedback;
using Ralsalio.Settings;
using Ralsalio.Sql;
using Ralsalio.Stubs.Server;
using Ralsalio.Web;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// The web and help-desk jobs end to end against the stand-in server (stubs/server), started here on a free loopback
    /// port; Service.json in the test profile points the client at it. Image decoding (CardImage.Save) and Base.Verify
    /// need WPF: the cards grabbed here carry no images, and the signature check of Base.Verify is made by hand.
    /// </summary>
    [Collection("SharedDatabase")]
    public class WebTests
    {
        /// <summary>
        /// The one account the server is told to subscribe; other addresses sign in without a
        /// subscription.
        /// </summary>
        private const string Username = "test@ralsalio.example";
        private const string Password = "test-password";
        /// <summary>
        /// Read once per process, so the LogIn test can compare the stored expiry with it exactly.
        /// </summary>
        private static readonly DateTime SubscribedUntil = DateTime.Today.AddYears(1);
        /// <summary>
        /// The static initializer runs before the first read of Server, which each test's
        /// constructor makes. So the server is started and signed in to before any test body runs.
        /// </summary>
        private static readonly StandInServer Server = StartServer();

        private static StandInServer StartServer()
        {
            // The profile folders must point at the temporary root before Env's paths below are
            // used.
            TestEnv.Init();
            // Binding to port 0 lets the operating system choose a free port. The port is read and
            // released, then handed to the server.
            var Probe = new TcpListener(IPAddress.Loopback, 0);
            Probe.Start();
            int Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
            Probe.Stop();
            var Started = new StandInServer(Port, StandInServer.DefaultDataFolder);
            Started.Start();
            // Registers a subscription lasting until SubscribedUntil for Username.
            Started.Subscribe(Username, SubscribedUntil);
            File.WriteAllText(Env.ServiceSettingsPath.Replace('\\', '/'),
                new JObject { { "Service", new JObject { { "Host", "127.0.0.1" }, { "Port", Port }, { "Protocol", "Http" } } } }.ToString());
            // The first database key re-keys the open shared database and then reinstalls the welcome card, decoding its
            // images with WPF: with the card installed beforehand, that step finds it, and later sign-ins send no device id.
            if (!Service.DatabaseKeySet)
            {
                // The key is issued on a sign-in that sends a device id. The guard skips this when
                // an earlier sign-in in the process already set it.
                NewSharedDatabase(Username);
                WelcomeCard(SqlUtil.SharedDatabase);
                Assert.True(Service.SignIn(UserSettings.Username, UserSettings.Password, Env.DeviceId.ToString()));
            }
            return Started;
        }

        private static void WelcomeCard(RalsalioDatabase Database)
        {
            // Loads the welcome deck resource into the database's downloads, replacing any copy
            // already there.
            new GrabAction(Database).ReplaceDownload(WpfUtil.ReadResource(CardTests.WelcomeDeckResource));
        }

        public WebTests()
        {
            TestEnv.Init();
            // Touching Server forces StartServer to run before the test.
            Assert.NotNull(Server);
        }

        /// <summary>A new database holding the given credentials, as the log-in windows store them.</summary>
        private static RalsalioDatabase NewDatabase(string User = Username, string Secret = Password)
        {
            // Each database gets its own folder under the test root and the fixed key "test-key",
            // so tests never see each other's cards.
            var Database = new RalsalioDatabase(Path.Combine(TestEnv.NewFolder("web"), "Ralsalio.db"), Util.Protect(Util.ToSecureString("test-key")));
            // ValidateSchema must succeed, so the new file has a usable schema.
            Assert.True(Database.ValidateSchema());
            // UserSettings is process-wide. Loading, setting and then saving leave both the static
            // settings and this database with these credentials.
            UserSettings.Load(Database);
            UserSettings.Set(Util.Protect(Util.ToSecureString(User)), Util.Protect(Util.ToSecureString(Secret)));
            UserSettings.Save(Database);
            return Database;
        }

        /// <summary>A new shared database holding the credentials, for the workflows that open it themselves.</summary>
        private static void NewSharedDatabase(string User)
        {
            // Deleting the file and its -wal/-shm companions means the next SqlUtil.SharedDatabase
            // access opens a new, empty database.
            TestEnv.NewSharedDatabase();
            UserSettings.Set(Util.Protect(Util.ToSecureString(User)), Util.Protect(Util.ToSecureString(Password)));
            UserSettings.Save(SqlUtil.SharedDatabase);
        }

        private static RalsalioDatabase SignedIn()
        {
            var Database = NewDatabase();
            // The true argument is the same one every LogIn call here passes.
            Assert.True(NetUtil.LogIn(Database, true));
            return Database;
        }

        /*************************************************************************/
        [Fact]
        public void LogIn_SignsIn_AndCopiesTheSubscription()
        {
            var Database = NewDatabase();

            // Signs in with the credentials stored in the database.
            Assert.True(NetUtil.LogIn(Database, true));

            Assert.True(Service.LoggedIn);
            Assert.True(Service.SessionActive);
            Assert.False(Service.PlusExpired);
            // Reloads from the database to read what LogIn stored there, not what is in memory.
            UserSettings.Load(Database);
            Assert.Equal(SubscribedUntil, UserSettings.SubscriptionSettings.PlusExpiry);
        }

        [Fact]
        public void SignIn_WrongPassword_IsRefused_AndDropsTheSession()
        {
            // The first log-in succeeds, so the later refusal has an active session to drop.
            Assert.True(NetUtil.LogIn(NewDatabase(), true));

            // Same user, wrong password: LogIn fails, and the session flags all flip.
            Assert.False(NetUtil.LogIn(NewDatabase(Username, "wrong"), true));

            Assert.False(Service.LoggedIn);
            Assert.False(Service.SessionActive);
            Assert.True(Service.PlusExpired);
        }

        [Fact]
        public void ExpiredSubscription_StopsAddingAndGrabbingCards()
        {
            // This address is never subscribed on the server, so signing in succeeds but the
            // subscription check fails.
            NewSharedDatabase("expired@ralsalio.example");
            // Released so the workflow can open the shared database itself.
            SqlUtil.DisposeSharedDatabase();
            var Add = new AddCardWorkflow("BIZ1", null);

            // Arm and Disarm are paired in try/finally so the workflow is disarmed even when
            // SignIn throws.
            Add.Arm();
            try { Assert.Throws<SubscriptionException>(() => Add.SignIn()); }
            finally { Add.Disarm(); }

            // The session stays active: the refusal comes from the subscription, not from the
            // credentials.
            Assert.True(Service.SessionActive);
            // Grabbing directly through Service is refused in the same way.
            Assert.Throws<SubscriptionException>(() => Service.GrabCard("BIZ1", ImageQuality.XL));
        }

        [Fact]
        public void SignIn_WithDeviceId_GivesTheDatabaseKey_AndReKeysTheSharedDatabase()
        {
            NewSharedDatabase(Username);
            WelcomeCard(SqlUtil.SharedDatabase);
            // A new device id, so this sign-in is treated as a new device even when StartServer
            // already used Env.DeviceId.
            string Device = Guid.NewGuid().ToString();
            var Changes = new System.Collections.Generic.List<string>();
            System.ComponentModel.PropertyChangedEventHandler Handler = (s, e) => Changes.Add(e.PropertyName);
            Service.PropertyChanged += Handler;
            try
            {
                // The first sign-in from this device issues the key and asks for encryption, and
                // it raises DatabaseKey for bindings.
                Assert.True(Service.SignIn(UserSettings.Username, UserSettings.Password, Device));
                SecureString Issued = Service.DatabaseKey;
                Assert.True(Service.EncryptDatabase);
                Assert.True(Service.DatabaseKeySet);
                Assert.Contains("DatabaseKey", Changes);

                // Signing in again from the same device hands back the same key without asking to
                // encrypt again.
                Assert.True(Service.SignIn(UserSettings.Username, UserSettings.Password, Device));
                Assert.False(Service.EncryptDatabase);
                // SecureString instances cannot be compared directly, so both keys are compared as
                // plain text.
                Assert.Equal(Util.ToUnsecureString(Util.Unprotect(Issued)), Util.ToUnsecureString(Util.Unprotect(Service.DatabaseKey)));
            }
            finally
            {
                Service.PropertyChanged -= Handler;
                // Closes the shared database so the file can be reopened below with an explicit
                // key.
                SqlUtil.DisposeSharedDatabase();
            }
            // The shared database now opens with the issued key only, the welcome card still in it.
            var ReKeyed = new RalsalioDatabase(Env.RalsalioDatabasePath, Service.DatabaseKey);
            // The welcome card survived the re-keying.
            using (Adapter Row = ReKeyed.Downloads("WELCOME")) { Assert.True(Row.Reader.Read()); }
            ReKeyed.Dispose();
            // The old fixed key no longer opens the file, so ValidateSchema (or opening itself)
            // throws.
            Assert.ThrowsAny<Exception>(() => new RalsalioDatabase(Env.RalsalioDatabasePath, Util.Protect(Util.ToSecureString("test-key"))).ValidateSchema());
        }

        /*************************************************************************/
        [Fact]
        public void GrabAction_GrabsACardOfTheAccount_AndAnUnknownCodeGivesNothing()
        {
            var Database = SignedIn();
            var Grab = new GrabAction(Database);

            // Grabbing the same code twice records Inserted the first time and Updated the second.
            Base First = Grab.GrabCard("PER1", true);
            Base Again = Grab.GrabCard("PER1", true);

            Assert.Equal("PER1", First.ShortCode);
            Assert.Equal(HistoryAction.Inserted, First.Audit.LastDownloadAction);
            Assert.Equal(HistoryAction.Updated, Again.Audit.LastDownloadAction);
            // The card is stored in the database's downloads.
            using (Adapter Row = Database.Downloads("PER1")) { Assert.True(Row.Reader.Read()); }
            // An unknown short code gives null, not an exception.
            Assert.Null(Grab.GrabCard("NOSUCH", true));
        }

        [Fact]
        public void AddPreviewWorkflow_DownloadsThePreview_AndCachesItWithItsLinks()
        {
            var Database = NewDatabase();
            var Preview = new AddPreviewWorkflow();

            // The preview is downloaded at display quality and kept in Preview.Card until
            // SavePreview stores it.
            Preview.DownloadCard("BIZ1", ImageQuality.Display);
            Preview.SavePreview(Database);

            Assert.True(Preview.Card.Audit.IsPreview);
            Assert.Equal(new[] { "REL1" }, Preview.Card.CardEx.Links.Select(Link => Link.ShortCode));
            using (Adapter Row = Database.Previews("BIZ1")) { Assert.True(Row.Reader.Read()); }
            // For previews, an unknown code throws KeyCodeException instead of returning null.
            Assert.Throws<KeyCodeException>(() => Preview.DownloadCard("NOSUCH", ImageQuality.Display));
        }

        [Fact]
        public void CheckRelatedAction_FetchesStubsOfNewerRelatedCards()
        {
            var Database = NewDatabase();
            var Preview = new AddPreviewWorkflow();
            Preview.DownloadCard("BIZ1", ImageQuality.Display);
            Preview.SavePreview(Database);
            var Action = new CheckRelatedAction(Database);

            // The references are built from the links stored with the saved preview, here only
            // REL1.
            var References = Action.BuildReferences();
            // A reference to version 1 stands for a stored link older than the server's version,
            // so it must yield an updated stub.
            var Older = new[] { new Web.Items.Reference("REL1", 1, null, false, DateTime.Now) };

            Assert.Equal(new[] { "REL1" }, References.Select(Reference => Reference.ShortCode));
            // References that match the server's current versions yield no stubs.
            Assert.Empty(Action.GetUpdatedStubs(References));
            var Stubs = Action.GetUpdatedStubs(Older);
            Assert.Equal("REL1", Stubs.Single().ShortCode);
            Assert.True(Stubs.Single().Audit.IsStub);
            // Every linked card already has a stored entry, so no stubs are missing.
            Assert.Empty(Action.GetMissingStubs());

            Action.UpdateCardEx(Stubs);
            Base Card = Preview.Card;
            // Clearing CardEx and reloading reads what UpdateCardEx saved, not the in-memory copy.
            Card.CardEx = null;
            Card.LoadCardEx(Database);
            Assert.NotNull(Card.CardEx.RelatedUpdated);
            Assert.Equal(new[] { "REL1" }, Card.CardEx.Links.Select(Link => Link.ShortCode));
        }

        [Fact]
        public void GetAdsAction_PutsTheServersAdsIntoDueCards()
        {
            var Database = NewDatabase();
            var Preview = new AddPreviewWorkflow();
            Preview.DownloadCard("BIZ1", ImageQuality.Display);
            Preview.SavePreview(Database);
            // Setting AdsUpdated two hours back makes the card's ads due.
            Preview.Card.CardEx.AdsUpdated = DateTime.UtcNow.AddHours(-2);
            Preview.Card.CardEx.Save(Database, true);

            // After the run the card holds the server's ads in order, and each ad also appears
            // among its links.
            new GetAdsAction(Database).Execute();

            Base Card = Preview.Card;
            Card.CardEx = null;
            Card.LoadCardEx(Database);
            Assert.Equal(new[] { "AD1", "AD2" }, Card.CardEx.Ads);
            Assert.Contains(Card.CardEx.Links, Link => Link.ShortCode == "AD2");
        }

        [Fact]
        public void AdClickAndShowcase_AreSignedWithTheAuthCode_AndABadSignatureIsRefused()
        {
            // The server and its click list are shared by all tests, so only clicks after this
            // count are checked.
            int Clicks = Server.Clicks.Count;

            new AdClickAction(null).Go("BIZ1", "AD1");
            string Showcase = new ShowcaseAction(null).Search("Test");

            Assert.Equal("BIZ1>AD1", Server.Clicks.Skip(Clicks).Single());
            Assert.Equal("BIZ1", (string)JObject.Parse(Showcase)["businessshowcase"][0]["shortcode"]);
            // A call with made-up signature values returns an empty answer and records no click.
            // The count below grows by one, from the first Go only.
            Assert.Equal("", Service.AdClick("0", "BIZ1", "AD2", "00", "11", "nobody"));
            Assert.Equal(Clicks + 1, Server.Clicks.Count);

            // A code the server no longer knows: the action fetches a new one and signs the retry with it.
            StaleAuthCode.Set("forgotten");
            new AdClickAction(null).Go("BIZ1", "AD2");
            StaleAuthCode.Set("forgotten");
            Assert.NotEmpty(JObject.Parse(new ShowcaseAction(null).Search("Test"))["businessshowcase"]);
            Assert.Equal("BIZ1>AD2", Server.Clicks.Last());
        }

        /// <summary>
        /// Derives from CnonceAction only to overwrite its static AuthCode.
        /// </summary>
        private class StaleAuthCode : CnonceAction
        {
            public static void Set(string Code) { AuthCode = Util.ToSecureString(Code); }
        }

        /*************************************************************************/
        [Fact]
        public void GetCertificatesAction_RegistersTheKeyThatVerifiesTheServedCards()
        {
            var Database = SignedIn();
            Base Card = new GrabAction(Database).GrabCard("PER1", true);
            // No public key is registered for the card's schema version before GetCertificates
            // runs.
            Assert.Null(UserSettings.PublicKey(Card.Audit.SchemaVersion));

            new GetCertificatesAction(Database).GetCertificates();
            // Reloads the settings to read the key that GetCertificates stored in the database.
            UserSettings.Load(Database);

            // Base.Verify's checks (it needs WPF for its UI refresh): SHA1withRSA over VerifiableJson(false, true) and
            // over the base64 of each image's bytes.
            var Key = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(Util.ToUnsecureString(UserSettings.PublicKey(Card.Audit.SchemaVersion).Key)));
            // Checks a base64 SHA1withRSA signature over the UTF-8 bytes of Text with the
            // registered key.
            Func<string, string, bool> Verified = (Text, Checksum) =>
            {
                var Signer = SignerUtilities.GetSigner("SHA1WithRSAEncryption");
                Signer.Init(false, Key);
                byte[] Bytes = Encoding.UTF8.GetBytes(Text);
                Signer.BlockUpdate(Bytes, 0, Bytes.Length);
                return Signer.VerifySignature(Convert.FromBase64String(Checksum));
            };
            Base Shown = CardUtil.FirstCardFromString(Service.GetPreview("BIZ1", ImageQuality.M));
            Assert.True(Verified(Card.VerifiableJson(false, true), Card.Checksum));
            Assert.True(Verified(Shown.VerifiableJson(false, true), Shown.Checksum));
            // Images are signed over the base64 text GetJpeg returns, not over decoded bytes.
            Assert.True(Verified(Service.GetJpeg(Shown.Images[0].Source), Shown.Images[0].Checksum));
            // Changing the version changes VerifiableJson, so the stored checksum no longer
            // matches.
            Card.CardVersion++;
            Assert.False(Verified(Card.VerifiableJson(false, true), Card.Checksum));
        }

        [Fact]
        public void VerificationWorkflow_SetRating_SavesTheServersRating()
        {
            var Database = SignedIn();
            Base Card = new GrabAction(Database).GrabCard("PER1", true);
            Base Rated = CardUtil.FirstCardFromString(Service.GetPreview("BIZ1", ImageQuality.M));
            // Marked as a non-preview so the rating check treats it as a stored card.
            Rated.Audit.IsPreview = false;

            // The grabbed card gets no rating. The preview's first call saves one, and a second
            // call finds nothing new.
            Assert.False(new VerificationWorkflow(Card, Database, null).SetRating());
            Assert.True(new VerificationWorkflow(Rated, Database, null).SetRating());
            Assert.False(new VerificationWorkflow(Rated, Database, null).SetRating());

            Rated.CardEx = null;
            Rated.LoadCardEx(Database);
            // The saved rating marks payment as verified and SMS as not verified.
            Assert.True(Rated.CardEx.VerifiedPayment);
            Assert.False(Rated.CardEx.VerifiedSms);
        }

        /*************************************************************************/
        // The Agent's web jobs, run by the Agent's scheduler: QuartzScheduler on the shipped Agent Jobs.xml, whose start
        // fires the scheduled jobs at once; the others are queued as the Agent's code queues them.
        private static string AgentJobFile { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Agent Jobs.xml"); } }

        /// <summary>The Agent's scheduler started on its job file, which runs its scheduled jobs at once.</summary>
        private static QuartzScheduler StartAgent(out string Name)
        {
            // A unique name per start lets TestEnv.Scheduler(Name) reach this instance and not one
            // left by another test.
            Name = "Agent-" + Guid.NewGuid().ToString("N");
            var Agent = new QuartzScheduler(Name, AgentJobFile);
            Agent.Start();
            return Agent;
        }

        /// <summary>A target holding the messages the named logger writes from now on.</summary>
        private static MemoryTarget Logged(string Logger)
        {
            // The layout is the bare message, so log lines can be matched exactly.
            var Target = new MemoryTarget { Layout = "${message}" };
            var Config = new LoggingConfiguration();
            Config.AddRule(LogLevel.Info, LogLevel.Fatal, Target, Logger);
            // Replaces NLog's global configuration; callers save the old one and restore it
            // afterwards.
            LogManager.Configuration = Config;
            return Target;
        }

        private static Base SavedPreview(string ShortCode)
        {
            var Preview = new AddPreviewWorkflow();
            Preview.DownloadCard(ShortCode, ImageQuality.Display);
            Preview.SavePreview(SqlUtil.SharedDatabase);
            return Preview.Card;
        }

        private static CardEx StoredCardEx(Base Card)
        {
            // Clears CardEx and reloads it from the shared database, so a poll sees what a job
            // saved.
            Card.CardEx = null;
            Card.LoadCardEx(SqlUtil.SharedDatabase);
            return Card.CardEx;
        }

        // Job: Grab as UpdateList queues it ("Grab-{ShortCode}-Trigger", data ShortCode and Action DownloadPending)
        // downloads the card into the profile's database. Its next step, GrabAction.AddHistory, decodes the thumbnail
        // with WPF and fails under Mono, as does UpdateList itself: its Arm signs in through Web.Base.LogIn, whose body
        // names the WPF Tasks window.
        [Fact]
        public void AgentGrab_QueuedAsUpdateListQueuesIt_DownloadsThePendingCard()
        {
            NewSharedDatabase(Username);
            // The Agent's jobs use the shared database, so that is where the session is opened.
            Assert.True(NetUtil.LogIn(SqlUtil.SharedDatabase, true));
            var Agent = StartAgent(out string Name);
            try
            {
                // The job name, trigger name and data match the ones the description above says
                // UpdateList uses.
                Agent.QueueJob("Grab", "Internet", "Grab-PER1-Trigger", "Internet",
                    new Dictionary<string, object> { { "ShortCode", "PER1" }, { "Action", Web.Items.Action.DownloadPending } });

                // The Errors entry that the job writes into its data map is the sign that it ran.
                // The download itself is checked after the scheduler stops.
                Assert.True(TestEnv.WaitFor(() => TestEnv.Scheduler(Name).GetJobDetail("Grab", "Internet").JobDataMap.Get("Errors") != null), "Grab did not run");
            }
            finally { Agent.Stop(true); }
            using (Adapter Row = SqlUtil.SharedDatabase.Downloads("PER1")) { Assert.True(Row.Reader.Read()); }
        }

        // Job: CheckRelated, scheduled at the Agent's start, gets through an empty CardEx table (a fresh profile),
        // and a later run (queued here rather than an hour on) fetches the newer version of a related card whose stored
        // link is older.
        [Fact]
        public void AgentCheckRelated_PassesAnEmptyTable_AndUpdatesAnOlderRelatedLink()
        {
            NewSharedDatabase(Username);
            // The configuration is saved here and restored in the finally block, since Logged
            // replaces it.
            var Before = LogManager.Configuration;
            var Log = Logged(typeof(BranoVia.Scheduler.Jobs.Web.CheckRelated).FullName);
            var Agent = StartAgent(out string Name);
            try
            {
                // The first run, fired at the Agent's start, meets a CardEx table with no rows and
                // must log this message rather than fail.
                Assert.True(TestEnv.WaitFor(() => Log.Logs.Contains("No Related Card updates available")), "CheckRelated failed on an empty table");

                Base Card = SavedPreview("BIZ1");
                // Lowering the stored REL1 link by one version makes the server's copy newer.
                int Current = Card.CardEx.Links.Single(Link => Link.ShortCode == "REL1").CardVersion;
                Card.CardEx.Links.Single(Link => Link.ShortCode == "REL1").CardVersion = Current - 1;
                Card.CardEx.Save(SqlUtil.SharedDatabase, true);
                Agent.QueueJob("CheckRelated", "Internet", "Manual", "Internet", new Dictionary<string, object>());

                // The job records RelatedUpdated when it updates a link, and the REL1 version goes
                // back to the server's value.
                Assert.True(TestEnv.WaitFor(() => StoredCardEx(Card).RelatedUpdated != null), "CheckRelated did not update the related card");
                Assert.Equal(Current, StoredCardEx(Card).Links.Single(Link => Link.ShortCode == "REL1").CardVersion);
            }
            finally { Agent.Stop(true); LogManager.Configuration = Before; }
        }

        // Job: GetAds, scheduled at the Agent's start, puts the server's ads into a card whose ads are due.
        [Fact]
        public void AgentGetAds_PutsTheAdsIntoADueCard()
        {
            NewSharedDatabase(Username);
            Base Card = SavedPreview("BIZ1");
            // Two hours back makes the ads due, so GetAds at the Agent's start fills them.
            Card.CardEx.AdsUpdated = DateTime.UtcNow.AddHours(-2);
            Card.CardEx.Save(SqlUtil.SharedDatabase, true);

            var Agent = StartAgent(out string Name);
            try { Assert.True(TestEnv.WaitFor(() => StoredCardEx(Card).Ads.Count > 0), "GetAds did not run"); }
            finally { Agent.Stop(true); }
            Assert.Equal(new[] { "AD1", "AD2" }, StoredCardEx(Card).Ads);
        }

        // Job: PreparePlus, scheduled at the Agent's start, registers the server's key and prepares the help desk in
        // the profile's database.
        [Fact]
        public void AgentPreparePlus_StoresTheCertificateAndTheHelpDeskSettings()
        {
            NewSharedDatabase(Username);
            // Clears the job's static timestamp, so this run starts from no stored value.
            BranoVia.Scheduler.Jobs.Web.PreparePlus.ZendeskTimestamp = null;
            // Holds only once the certificate row exists and the user settings row has a non-null
            // help-desk field. The adapters are disposed on every poll.
            Func<bool> Prepared = () =>
            {
                using (Adapter Keys = SqlUtil.SharedDatabase.PublicKeys())
                using (Adapter Row = SqlUtil.SharedDatabase.UserSettings())
                { return Keys.Reader.Read() && Row.Reader.Read() && SqlUtil.FieldString(Row.Reader["Zendesk"], null) != null; }
            };

            var Agent = StartAgent(out string Name);
            try { Assert.True(TestEnv.WaitFor(Prepared), "PreparePlus did not run"); }
            finally { Agent.Stop(true); }
            UserSettings.Load(SqlUtil.SharedDatabase);
            Assert.Equal(Server.Site, UserSettings.ZendeskSettings.Site);
            // The key registered covers the schema version of the cards the server serves.
            Assert.NotNull(UserSettings.PublicKey(CardUtil.FirstCardFromString(Service.GetPreview("BIZ1", ImageQuality.M)).Audit.SchemaVersion));
        }

        /*************************************************************************/
        [Fact]
        public void ZendeskWorkflow_PreparesTheHelpDesk_TicketsAreFiled_AndRequestersFoundAndRemoved()
        {
            var Database = NewDatabase();
            var Zendesk = new RalsalioZendesk(null);

            // PrepareZendesk stores the help-desk site in the database's settings.
            Assert.True(new ZendeskWorkflow(Database, Zendesk).PrepareZendesk());
            UserSettings.Load(Database);
            Assert.Equal(Server.Site, UserSettings.ZendeskSettings.Site);

            // The category, product and version values come from the help desk's own lists,
            // through the Matching lookups.
            var Request = new Request { Anonymous = false, Name = "Ann", Email = "ann@example.com", Subject = "Card problem", Description = "Wrong phone", ApiCategory = Zendesk.ApiCategoryMatching("card"),
                RalsalioProduct = Zendesk.RalsalioProductMatching("plus"), RalsalioVersion = Zendesk.RalsalioPlusVersionMatching("0.1.0") };
            Base Card = CardUtil.FirstCardFromString(Service.GetPreview("BIZ1", ImageQuality.M));
            int? Report = Zendesk.ReportCard(Card, Request, AppSource.Plus);
            int? Crash = Zendesk.SendAnonymousReport(Request, new InvalidOperationException("boom"), AppSource.OutlookAddin);

            // The lookup maps "card" to the value "card_problem".
            Assert.Equal("card_problem", Request.ApiCategory);
            Assert.NotNull(Report);
            Assert.NotNull(Crash);
            Assert.Equal(201, (int)Server.HelpDeskTickets[Report.Value]["group_id"]);
            // A crash sent from the Outlook add-in is tagged with its source.
            Assert.Contains("api_source_outlook", Server.HelpDeskTickets[Crash.Value]["tags"].Select(Tag => (string)Tag));

            // a requester whose address holds a plus sign is found by that address
            Request.Email = "ann+cards@example.com";
            Assert.NotNull(Zendesk.ReportCard(Card, Request, AppSource.Plus));
            // The lookup finds the requester by the exact address, plus sign included.
            Assert.NotNull(Zendesk.User("ann+cards@example.com"));

            // the requester is found by address and removed; an unknown address gives null
            Assert.NotNull(Zendesk.User("ann@example.com"));
            // DeleteUser returns true when it removes the requester and null for an unknown
            // address.
            Assert.True(Zendesk.DeleteUser("ann@example.com"));
            Assert.Null(Zendesk.User("ann@example.com"));
            Assert.Null(Zendesk.DeleteUser("nobody@example.com"));
        }

        [Fact]
        public void RemoveCardWorkflow_RemovesTheCardFromTheAccount()
        {
            NewSharedDatabase(Username);
            // The workflow opens the shared database itself, so it is released after the new
            // credentials are saved.
            SqlUtil.DisposeSharedDatabase();
            var Database = SignedIn();
            var Remove = new RemoveCardWorkflow("EST1");
            // Listing changes since 1970 returns every card of the account, so EST1 must be there
            // before removal.
            Assert.Contains(Service.UpdatedList(new DateTime(1970, 1, 1)), Reference => Reference.ShortCode == "EST1");

            // Arm and Disarm bracket RemoveFromCloud, so the workflow is disarmed even if it
            // throws.
            Remove.Arm();
            try { Remove.RemoveFromCloud(); }
            finally { Remove.Disarm(); }

            Assert.DoesNotContain(Service.UpdatedList(new DateTime(1970, 1, 1)), Reference => Reference.ShortCode == "EST1");
            // After removal the card is gone from the list and can no longer be grabbed.
            Assert.Null(new GrabAction(Database).GrabCard("EST1", true));
        }

        [Fact]
        public void Directory_SearchesByWhatAndWhere_AndFindsTheCallersLocation()
        {
            var Found = Service.Search("plumber", "Testville", null, "1-10");
            var Nowhere = Service.Search("plumber", "Atlantis", null, "1-10");
            var Here = Service.FindMyLocation(null);

            Assert.Equal("BIZ1", Found.Results.Single().ShortCode);
            Assert.Equal("Testville", Found.Location);
            // An unknown place may give a null or an empty location; both count as empty here.
            Assert.Equal("", Nowhere.Location ?? "");
            Assert.Empty(Nowhere.Results);
            Assert.Equal("Testville", Here.City);
            // Finding the caller's location also gives a geocode.
            Assert.False(Here.GeoCode.IsEmpty);
        }
    }
}

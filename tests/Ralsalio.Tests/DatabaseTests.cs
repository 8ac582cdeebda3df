/*
 * Tests the application's SQLite database layer: an encrypted database opened through a protected
 * key, its schema upgrades, and the storing and reading back of downloads, previews, catalogued
 * scans, CardEx, Meta and history rows. Most tests get a private database from NewDatabase, in a
 * fresh folder with its schema already validated. Two tests work instead on the shared database
 * from TestEnv.NewSharedDatabase and dispose it in a finally block so the next test starts without
 * it. The xUnit collection attribute keeps these tests from running in parallel with others in the
 * "SharedDatabase" collection. The cards come from the welcome deck resource or
 * CardTests.RealEstateDeck, whose short codes WELCOME and HOUSE1 are the keys the assertions
 * query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using Ralsalio.Card;
using Ralsalio.Settings;
using Ralsalio.Sql;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// The encrypted SQLite database and what is kept in it: CardEx, Meta, history rows and the
    /// upgrade actions of the shared database.
    /// </summary>
    [Collection("SharedDatabase")]
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            // xUnit builds a new instance for each test, so TestEnv.Init runs before every test.
            TestEnv.Init();
        }

        /// <summary>The database key as the web service keeps it: DPAPI-protected text.</summary>
        private static SecureString ProtectedKey(string Key)
        {
            return Util.Protect(Util.ToSecureString(Key));
        }

        /// <summary>
        /// Each call gets its own new folder, so tests never share a file even though they share
        /// the default key. Asserting ValidateSchema here makes a broken schema setup fail the
        /// calling test at once rather than in a later query.
        /// </summary>
        private static RalsalioDatabase NewDatabase(string Key = "test-key")
        {
            var Database = new RalsalioDatabase(Path.Combine(TestEnv.NewFolder("db"), "Ralsalio.db"), ProtectedKey(Key));
            Assert.True(Database.ValidateSchema());
            return Database;
        }

        private static Base WelcomeCard()
        {
            // Only the first card of the welcome deck is parsed, and each call yields a fresh
            // object, which tests use to load what another instance saved.
            return CardUtil.FirstCardFromString(WpfUtil.ReadResource(CardTests.WelcomeDeckResource));
        }

        [Fact]
        public void EncryptedDatabase_ValidatesToVersion3_AndOpensOnlyWithItsKey_UserSettingsReportAWrongKey()
        {
            string File = Path.Combine(TestEnv.NewFolder("db"), "Ralsalio.db");
            var Database = new RalsalioDatabase(File, ProtectedKey("right-key"));
            var Versions = new List<int>();
            // Subscribing before the first validation records each upgrade step, so a new file is
            // seen climbing 1, 2, 3 one version at a time.
            Database.VersionChanged += (s, e) => Versions.Add(e.CurrentVersion);

            Assert.True(Database.ValidateSchema());

            Assert.Equal(new[] { 1, 2, 3 }, Versions);
            Assert.Equal(3, Database.UserVersion());
            Assert.True(Database.Encrypted);
            // Validating again on a database already at version 3 must still succeed.
            Assert.True(Database.ValidateSchema());
            Assert.True(new FileInfo(File).Length > 0);
            // The first 16 bytes of a plain SQLite file are the text "SQLite format 3" followed by
            // a NUL, so an encrypted file must not begin with that header.
            byte[] Header = new byte[16];
            // FileShare.ReadWrite lets the test read the file while a database object may still
            // hold it open.
            using (var Stream = new FileStream(File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { Stream.Read(Header, 0, 16); }
            Assert.NotEqual("SQLite format 3\0", Encoding.ASCII.GetString(Header));
            // Both the construction and the first query sit inside the lambda, so a failure in
            // either one counts as the expected exception.
            Assert.ThrowsAny<Exception>(() => new RalsalioDatabase(File, null).UserVersion());
            Assert.ThrowsAny<Exception>(() => new RalsalioDatabase(File, ProtectedKey("wrong-key")).UserVersion());
            // UserSettings.Load reports the wrong key through its return code instead of throwing.
            Assert.Equal(SettingsErrorCode.DatabaseError, UserSettings.Load(new RalsalioDatabase(File, ProtectedKey("wrong-key"))));
            // The right key still opens the file afterwards, so the failed attempts left it
            // usable.
            Assert.Equal(3, new RalsalioDatabase(File, ProtectedKey("right-key")).UserVersion());
        }

        // Job: when the server issues a new key (Service.SignIn with "encryptdatabase"), SqlUtil re-keys the open
        // shared database with it; the installed welcome card stays.
        [Fact]
        public void SharedDatabase_IsReKeyedWhenTheServiceIssuesANewKey()
        {
            TestEnv.NewSharedDatabase();
            var Welcome = WelcomeCard();
            // The welcome card is stored before the key changes, so the test can check that the
            // data survives re-keying.
            SqlUtil.SharedDatabase.DownloadsReplace(Welcome, Welcome.ToJsonDeck());
            try
            {
                string Key = "issued-" + Guid.NewGuid().ToString("N");
                // Both properties are set through reflection, EncryptDatabase before DatabaseKey;
                // after these setters the open shared database is expected to be encrypted under
                // the new key.
                typeof(Web.Service).GetProperty("EncryptDatabase").SetValue(null, true);
                typeof(Web.Service).GetProperty("DatabaseKey").SetValue(null, ProtectedKey(Key));

                Assert.True(SqlUtil.SharedDatabase.Encrypted);
                Assert.Equal(1, SqlUtil.SharedDatabase.DownloadsCount("WELCOME"));
                // A separate connection opened with the new key reads the same row, showing that
                // the file itself now carries that key.
                Assert.Equal(1, new RalsalioDatabase(Env.RalsalioDatabasePath, ProtectedKey(Key)).DownloadsCount("WELCOME"));
                Assert.ThrowsAny<Exception>(() => new RalsalioDatabase(Env.RalsalioDatabasePath, null).UserVersion());
            }
            finally
            {
                // Disposing in finally keeps a failed assertion from leaving the shared database
                // open for the next test.
                SqlUtil.DisposeSharedDatabase();
            }
        }

        // Job: a previewed card is cached as AddPreviewWorkflow caches it (its linked cards that are not downloaded
        // become previews too) and read back as a preview by LoadPreview and JsonFromDatabase.
        [Fact]
        public void Preview_CachedWithItsLinks_IsLoadedAsAPreview()
        {
            var Database = NewDatabase();
            var Card = CardUtil.FirstCardFromString(CardTests.RealEstateDeck);
            // LoadCardEx gives the card its CardEx, which the next lines add a link to.
            Card.LoadCardEx(Database);
            Card.CardEx.Links.Add(WelcomeCard());
            // The linked welcome card is not downloaded in this fresh database, so it is marked as
            // a preview; this is what lets LoadPreview find WELCOME below.
            Card.CardEx.MarkAndExtractPreviews(Database);
            // The JSON is taken after marking, so the stored preview contains the marked links,
            // and this same string is compared against JsonFromDatabase below.
            string Json = Card.ToJsonDeck();
            Database.PreviewsReplace(new Scanned(Card), Json);

            var Preview = Assert.IsType<RealEstate>(CardUtil.LoadPreview("HOUSE1", Database));
            Assert.True(Preview.Audit.IsPreview);
            Assert.Equal(Json, CardUtil.JsonFromDatabase(Preview, Database));
            Assert.Equal("Ralsalio", Assert.IsType<Business>(CardUtil.LoadPreview("WELCOME", Database)).CompanyName);
            // An unknown short code gives null rather than throwing.
            Assert.Null(CardUtil.LoadPreview("OTHER", Database));
        }

        // Job: the log database is created from its schema script and validates again.
        [Fact]
        public void LogDatabase_IsCreatedAtVersion1()
        {
            // The log database takes only a path, with no key.
            var Log = new LogDatabase(Path.Combine(TestEnv.NewFolder("log"), "Log.db"));

            Assert.True(Log.ValidateSchema());

            Assert.Equal(1, Log.UserVersion());
            Assert.True(Log.ValidateSchema());
        }

        [Fact]
        public void Download_StoredAndReadBack_GivesTheSameCard()
        {
            var Database = NewDatabase();
            var Card = WelcomeCard();
            string Deck = Card.ToJsonDeck();

            // Storing the same card twice replaces the row rather than adding one, as the count of
            // 1 below shows.
            Database.DownloadsReplace(Card, Deck);
            Database.DownloadsReplace(Card, Deck);

            Assert.Equal(1, Database.DownloadsCount("WELCOME"));
            // The using block disposes the adapter and its reader, and the single Read reaches the
            // one stored row.
            using (Adapter Row = Database.Downloads("WELCOME"))
            {
                Assert.True(Row.Reader.Read());
                Assert.Equal(1, SqlUtil.FieldInt(Row.Reader["CardVersion"]));
                Assert.Equal(CardType.Business, (CardType)SqlUtil.FieldEnum(Row.Reader["CardType"], typeof(CardType), CardType.Unknown));
                Assert.Equal(false, SqlUtil.FieldBoolean(Row.Reader["IsStub"]));
                var Read = CardUtil.FirstCardFromString(SqlUtil.FieldString(Row.Reader["Json"]));
                Assert.Equal(Deck, Read.ToJsonDeck());
            }
            Assert.Equal(Deck, CardUtil.JsonFromDatabase(Card, Database));
        }

        [Fact]
        public void CardsBuild_CataloguesScannedCards_FoundByShortCode()
        {
            var Database = NewDatabase();
            var Card = WelcomeCard();
            string Json = Card.ToJson();
            // Two scans of the same card from different sources are merged by CardsBuild into one
            // catalogue row, with FromFileSystem and FromAttachment both set.
            Database.ScannedInsert(new Scanned(Card) { Source = "File System", Reference = "cards/welcome.astr" }, Json);
            Database.ScannedInsert(new Scanned(Card) { Source = "Attachments", Reference = "mail-1" }, Json);

            Assert.True(Database.CardsBuild());

            using (Adapter Rows = Database.Cards("WELCOME"))
            {
                Assert.True(Rows.Reader.Read());
                Assert.Equal("WELCOME-1", SqlUtil.FieldString(Rows.Reader["CardId"]));
                Assert.Equal(true, SqlUtil.FieldBoolean(Rows.Reader["FromFileSystem"]));
                Assert.Equal(true, SqlUtil.FieldBoolean(Rows.Reader["FromAttachment"]));
                Assert.Equal(false, SqlUtil.FieldBoolean(Rows.Reader["FromDownload"]));
                Assert.Equal(true, SqlUtil.FieldBoolean(Rows.Reader["IsLatest"]));
                // A second Read fails, so the merge left exactly one row for the card.
                Assert.False(Rows.Reader.Read());
            }
            using (Adapter Rows = Database.Cards("OTHER"))
            {
                Assert.False(Rows.Reader.Read());
            }
            // no download row: the JSON comes from the catalogue
            Assert.Equal(Json, CardUtil.JsonFromDatabase(Card, Database));
        }

        [Fact]
        public void CardEx_SavedAndLoaded_ThroughTheCard()
        {
            var Database = NewDatabase();
            var Card = WelcomeCard();
            Card.LoadCardEx(Database);
            Card.CardEx.Related = new List<string> { "REL1", "REL2" };
            Card.CardEx.Ads.Add("AD1");
            Card.CardEx.VerifiedChecksum = true;
            Card.CardEx.VerifiedSms = false;
            Card.CardEx.ExceptionState = ExceptionState.ReportSent;

            Card.SaveCardEx(Database);

            // SaveCardEx clears the Dirty flag once the data is written.
            Assert.False(Card.CardEx.Dirty);
            var Other = WelcomeCard();
            Other.LoadCardEx(Database);
            Assert.Equal(new[] { "REL1", "REL2" }, Other.CardEx.Related);
            Assert.Equal(new[] { "AD1" }, Other.CardEx.Ads);
            Assert.Equal(true, Other.CardEx.VerifiedChecksum);
            Assert.Equal(false, Other.CardEx.VerifiedSms);
            // VerifiedPayment was never set and comes back null, so an unset check stays distinct
            // from false.
            Assert.Null(Other.CardEx.VerifiedPayment);
            Assert.Equal(ExceptionState.ReportSent, Other.CardEx.ExceptionState);
            // ExId is kept across the save and load, so the second instance reads the same row.
            Assert.Equal(Card.CardEx.ExId, Other.CardEx.ExId);
            Assert.Equal(1, Other.CardEx.CardVersion);
            Assert.Equal(CardType.Business, Other.CardEx.CardType);
            Assert.True(Other.CardEx.RatingEquals(Card.CardEx));
            Assert.False(Other.CardEx.Dirty);

            // stored extension data may list more ads than the card has images
            Card.CardEx.Ads = Enumerable.Range(0, Card.Images.Count + 1).Select(n => "AD" + n).ToList();
            Card.SaveCardEx(Database);
            Other = WelcomeCard();
            Other.LoadCardEx(Database);
            Assert.Equal(Card.Images.Count + 1, Other.CardEx.Ads.Count);
        }

        [Fact]
        public void Meta_SavedAndLoaded_KeepsTagsAndTask()
        {
            var Database = NewDatabase();
            var Card = WelcomeCard();
            Card.Star.FriendlyName = null;
            Card.PrepareMetaForEdit(Database);
            Card.Meta.Tags.Add("customer");
            Card.Meta.Tags.Add("new york");
            Card.Meta.Notes = "Met at the fair";
            Card.Meta.TaskAction = "Call back";
            Card.Meta.TaskPriority = 1;
            DateTime Due = new DateTime(2030, 5, 6, 7, 8, 9);
            // A time with seconds checks that the due date round-trips exactly, not just to the
            // day.
            Card.Meta.TaskDueDate = Due;

            Card.SaveMeta(Database);

            var Other = WelcomeCard();
            Other.LoadMeta(Database);
            Assert.NotNull(Other.Meta);
            Assert.Equal(new[] { "customer", "new york" }, Other.Meta.Tags);
            Assert.Equal("Met at the fair", Other.Meta.Notes);
            Assert.Equal("Call back", Other.Meta.TaskAction);
            Assert.Equal(1, Other.Meta.TaskPriority);
            Assert.Equal(Due, Other.Meta.TaskDueDate);
            Assert.Equal(CardType.Business, Other.Meta.CardType);
            Assert.Equal(Card.Meta.MetaId, Other.Meta.MetaId);
            Assert.False(Other.Meta.IsTaskEmpty);
            // Loading from the database leaves the card not dirty.
            Assert.False(Other.Dirty);

            // Completing the task and saving must store TaskCompleted, which the third instance
            // then reads back.
            Other.Meta.TaskComplete();
            Other.SaveMeta(Database);
            var Third = WelcomeCard();
            Third.LoadMeta(Database);
            Assert.NotNull(Third.Meta.TaskCompleted);
            Assert.False(Third.Meta.IsTaskOverdue);
        }

        [Fact]
        public void History_RowReadBack_KeepsActionByNameAndNumbers()
        {
            var Database = NewDatabase();
            var Card = CardUtil.FirstCardFromString(CardTests.RealEstateDeck);

            // The history row is written from the card with a null third argument.
            Database.HistoryInsert("Downloads", Card, null, HistoryAction.StockReset);

            using (Adapter Rows = Database.History())
            {
                Assert.True(Rows.Reader.Read());
                // The Action column holds the enum name as text, which the History constructor
                // parses back to HistoryAction.
                Assert.Equal("StockReset", SqlUtil.FieldString(Rows.Reader["Action"]));
                var Row = new History(Rows);
                Assert.Equal(HistoryAction.StockReset, Row.Action);
                Assert.Equal(CardType.RealEstate, Row.CardType);
                // CardVersion 3 and the short code HOUSE1 come from the real estate deck itself.
                Assert.Equal(3, Row.CardVersion);
                Assert.Equal("HOUSE1", Row.ShortCode);
                Assert.NotNull(Row.Downloaded);
            }
        }

        [Fact]
        public void SharedDatabase_RunsQueuedUpgradeActions_Once()
        {
            TestEnv.NewSharedDatabase();
            var Card = CardUtil.FirstCardFromString(CardTests.RealEstateDeck);
            // This separate connection uses the service's key and puts the download in place
            // before SqlUtil runs the queued upgrade actions, so those actions have a card to work
            // on.
            var Setup = new RalsalioDatabase(Env.RalsalioDatabasePath, Web.Service.DatabaseKey);
            Assert.True(Setup.ValidateSchema());
            Setup.DownloadsReplace(Card, Card.ToJsonDeck());
            try
            {
                // ProcessActions runs the queued actions; afterwards none may remain incomplete.
                Assert.True(SqlUtil.ProcessActions());

                using (Adapter Rows = SqlUtil.SharedDatabase.ActionsIncomplete())
                {
                    Assert.False(Rows.Reader.HasRows);
                }
                using (Adapter Rows = SqlUtil.SharedDatabase.Actions())
                {
                    int Count = 0;
                    while (Rows.Reader.Read())
                    {
                        Count++;
                        Assert.Equal(1, SqlUtil.FieldInt(Rows.Reader["Attempts"]));
                        Assert.NotNull(SqlUtil.FieldDateTime(Rows.Reader["Commenced"]));
                    }
                    // Six actions, each started and each with exactly one attempt, show that none
                    // ran twice.
                    Assert.Equal(6, Count);
                }
                // Version2_UpdateCardEx copied the related codes of the download into its CardEx,
                // Version3_UpdateCardEx stored it again as not a preview
                using (Adapter Rows = SqlUtil.SharedDatabase.CardEx("HOUSE1", 3))
                {
                    Assert.True(Rows.Reader.Read());
                    Assert.Equal(new[] { "AGENCY1", "AGENT1" }, new CardEx(Rows).Related);
                    Assert.Equal(false, SqlUtil.FieldBoolean(Rows.Reader["IsPreview"]));
                }
            }
            finally
            {
                SqlUtil.DisposeSharedDatabase();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Ralsalio.Card;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// The cards index (Env.CardsIndexFolder in the programs): cards go in through CardsIndex.Add as IndexAction
    /// hands them over (card JSON, CardEx JSON, Meta JSON and the Audit built from the Cards row) and come out
    /// through the searches the programs run.
    /// </summary>
    public class IndexTests : IDisposable
    {
        private readonly CardsIndex Index = new CardsIndex();

        public IndexTests()
        {
            TestEnv.Init();
            Index.Open(TestEnv.NewFolder("cards-index"));
        }

        public void Dispose()
        {
            Index.Dispose();
        }

        internal static string CardJson(string ShortCode, int Version, int Type, string Company, bool Own = false, string Created = "2024-01-01T00:00:00")
        {
            return @"{""ralsaliocard"":{""schemaversion"":""1.4"",""creation_time"":""" + Created + @""",
                ""cardversion"":""" + Version + @""",""type"":" + Type + @",""shortcode"":""" + ShortCode + @""",
                ""cardid"":""" + ShortCode + "-" + Version + @""",""groupname"":""Test""," + (Own ? @"""owncard"":true," : "") + @"
                ""star"":{""id"":""" + ShortCode + @""",""star_id"":""1"",""friendly_name"":""" + Company + @"""},
                ""name"":{""company_name"":""" + Company + @"""}}}";
        }

        private static string MetaJson(string ShortCode, string Reminder, string Completed, string Tags)
        {
            return @"{""ralsaliometa"":{""shortcode"":""" + ShortCode + @""",""metaid"":""m-" + ShortCode + @""",
                ""created"":""2024-02-01T00:00:00"",""tags"":""" + Tags + @""",""task"":{""title"":""Call back""" +
                (Reminder == null ? "" : @",""reminder"":""" + Reminder + @"""") +
                (Completed == null ? "" : @",""completed"":""" + Completed + @"""") + "}}}";
        }

        private static Audit AuditFor(bool Latest, CardOwnership Ownership)
        {
            return new Audit { IsLatest = Latest, CardOwnership = Ownership, FromDownload = true };
        }

        private void AddAll(params Action[] Adds)
        {
            Index.BeginTransaction();
            foreach (var Add in Adds)
            {
                Add();
            }
            Index.CommitTransaction();
        }

        private static string[] Codes(IEnumerable<Base> Cards)
        {
            return Cards.Select(Card => Card.ShortCode).OrderBy(Code => Code).ToArray();
        }

        // A small library: own Listing, Division, Business (two versions), own Business with a completed task,
        // Business cards with reminders at the AsAt minute and later, an Info card and a stub.
        private void Seed()
        {
            AddAll(
                () => Index.Add(CardJson("LI01", 1, 1, "Lister Books", true), null, null, AuditFor(true, CardOwnership.Owned)),
                () => Index.Add(CardJson("DV01", 1, 11, "Divvy Sales"), null, null, AuditFor(true, CardOwnership.Collected)),
                () => Index.Add(CardJson("BU01", 1, 2, "Acme Widgets"), null, MetaJson("BU01", "2024-03-10T12:00:00", null, "vip"), AuditFor(false, CardOwnership.Collected)),
                () => Index.Add(CardJson("BU01", 2, 2, "Acme Widgets"), null, MetaJson("BU01", "2024-03-10T12:00:00", null, "vip"), AuditFor(true, CardOwnership.Collected)),
                () => Index.Add(CardJson("BU02", 1, 2, "Acme Gadgets", true), null, MetaJson("BU02", "2024-03-01T09:00:00", "2024-03-02T10:00:00", ""), AuditFor(true, CardOwnership.Owned)),
                () => Index.Add(CardJson("BU03", 1, 2, "Zeta Works"), null, MetaJson("BU03", "2024-03-10T12:30:45", null, "vip"), AuditFor(true, CardOwnership.Collected)),
                () => Index.Add(CardJson("BU04", 1, 2, "Yolo Parts"), null, MetaJson("BU04", "2024-03-10T12:31:00", null, ""), AuditFor(true, CardOwnership.Collected)),
                () => Index.Add(CardJson("IN01", 1, 4, "Info Desk"), null, null, AuditFor(true, CardOwnership.Collected)),
                () => Index.Add(CardJson("ST01", 1, 2, "Acme Stub"), null, null, new Audit { IsLatest = true, IsStub = true, CardOwnership = CardOwnership.Collected }));
        }

        // Rule: each filter of the search adds its own clause (type by CardTypeSequence, ownership, task flags,
        // latest only), and stubs never show.
        [Theory]
        [InlineData(CardType.Listing, CardOwnership.Any, TaskStatus.Any, true, "LI01")]
        [InlineData(CardType.Division, CardOwnership.Any, TaskStatus.Any, true, "DV01")]
        [InlineData(CardType.Business, CardOwnership.Any, TaskStatus.Any, true, "BU01 BU02 BU03 BU04")]
        [InlineData(CardType.Business, CardOwnership.Any, TaskStatus.Any, false, "BU01 BU01 BU02 BU03 BU04")]
        [InlineData(CardType.Info, CardOwnership.Any, TaskStatus.Any, true, "IN01")]
        [InlineData((CardType)(-1), CardOwnership.Owned, TaskStatus.Any, true, "BU02 LI01")]
        [InlineData((CardType)(-1), CardOwnership.Collected, TaskStatus.Any, true, "BU01 BU03 BU04 DV01 IN01")]
        [InlineData((CardType)(-1), CardOwnership.Any, TaskStatus.Active, true, "BU01 BU02 BU03 BU04")]
        [InlineData((CardType)(-1), CardOwnership.Any, TaskStatus.Complete, true, "BU02")]
        [InlineData((CardType)(-1), CardOwnership.Any, TaskStatus.Incomplete, true, "BU01 BU03 BU04")]
        [InlineData(CardType.Business, CardOwnership.Owned, TaskStatus.Complete, true, "BU02")]
        public void FullTextFiltersSelectTheirCards(CardType Type, CardOwnership Ownership, TaskStatus Status, bool LatestOnly, string Expected)
        {
            Seed();

            var Found = Index.FullText("*", Type, Ownership, Status, LatestOnly);

            Assert.Equal(Expected, string.Join(" ", Codes(Found)));
        }

        // Rule: a single plain word becomes a required prefix search; text with query syntax passes through to
        // the parser unchanged (no "*" added to its words), and a bare "*" means no text restriction.
        [Theory]
        [InlineData("acm", "BU01 BU02")]
        [InlineData("Acme", "BU01 BU02")]
        [InlineData("+widg", "")]
        [InlineData("+acme +widgets", "BU01")]
        [InlineData("+Name.CompanyName:zeta", "BU03")]
        [InlineData("*", "BU01 BU02 BU03 BU04 DV01 IN01 LI01")]
        public void FullTextQueryText(string Query, string Expected)
        {
            Seed();

            var Found = Index.FullText(Query, (CardType)(-1), CardOwnership.Any, TaskStatus.Any, true);

            Assert.Equal(Expected, string.Join(" ", Codes(Found)));
        }

        // Rule: task lists look at the latest version only; Reminders takes incomplete tasks whose reminder is
        // at or before the AsAt minute (seconds within that minute included).
        [Fact]
        public void TaskListsAndReminders()
        {
            Seed();

            Assert.Equal(new[] { "BU01", "BU03" }, Codes(Index.Reminders(new DateTime(2024, 3, 10, 12, 30, 0))));
            Assert.Equal(new[] { "BU01" }, Codes(Index.Reminders(new DateTime(2024, 3, 10, 12, 29, 59))));
            Assert.Equal(new[] { "BU01", "BU03", "BU04" }, Codes(Index.Incompleted()));
            Assert.Equal(new[] { "BU02" }, Codes(Index.Completed()));
        }

        // Rule: look-ups by short code pick the highest CardVersion; OwnCards finds cards by ownership; the distinct
        // lists give one primary key per document (Verify's list) and the tags in use.
        [Fact]
        public void VersionOwnershipAndDistinctLookups()
        {
            Seed();
            Assert.Equal(new[] { "BU01 BU01-1", "BU01 BU01-2", "LI01 LI01-1" }, Index.DistinctCards().Where(Key => Key.ShortCode == "BU01" || Key.ShortCode == "LI01").Select(Key => Key.ShortCode + " " + Key.CardId).OrderBy(Key => Key).ToArray());
            Assert.Equal(9, Index.DistinctCards().Count);
            Assert.Equal(new[] { "vip" }, Index.DistinctMetaTags());

            Assert.Equal(2, Index.RecentCard("BU01").CardVersion);
            Assert.Null(Index.RecentCard("XX99"));
            Assert.Equal(new[] { "BU01-2", "LI01-1" }, Index.RecentCards(new[] { "BU01", "LI01" }).Select(Card => Card.CardId).OrderBy(Id => Id).ToArray());
            Assert.Equal("BU01-1", Index.CardVersion("BU01", 1).CardId);
            Assert.Equal(1, Index.Card("BU01", "BU01-1").CardVersion);
            Assert.Equal(new[] { "BU02", "LI01" }, Codes(Index.OwnCards()));
            Assert.Equal(new[] { CardType.Business, CardType.Division, CardType.Info, CardType.Listing }, Index.AllCardTypes().OrderBy(Type => Type.ToString()).ToArray());
        }

        // Rule: deletions by key and by short code (as IndexAction and RemoveFromCardsIndexAction make them) leave
        // the other documents, and readers see them inside the transaction and after the commit.
        [Fact]
        public void AllCardsAfterDeletions()
        {
            Seed();

            Index.BeginTransaction();
            Index.Delete("BU01", "BU01-2");
            Index.DeleteCards("BU02");
            Index.Replace("DV01", "DV01-1", CardJson("DV01", 2, 11, "Divvy Sales"), null, null, AuditFor(true, CardOwnership.Collected));
            Assert.DoesNotContain(Index.AllCards(), Card => Card.CardId == "BU01-2" || Card.ShortCode == "BU02");
            Index.CommitTransaction();

            var All = Index.AllCards();
            Assert.Equal(new[] { "BU01-1", "BU03-1", "BU04-1", "DV01-2", "IN01-1", "LI01-1", "ST01-1" }, All.Select(Card => Card.CardId).OrderBy(Id => Id).ToArray());
            Assert.True(All.Single(Card => Card.ShortCode == "ST01").Audit.IsStub);
            Assert.Equal(1, Index.RecentCard("BU01").CardVersion);
            Assert.Equal(new[] { "BU01", "BU03", "BU04", "DV01", "IN01", "LI01", "ST01" }, Index.DistinctShortCodes().OrderBy(Code => Code).ToArray());
        }

        // Rule: a rolled-back transaction (the Agent's Index job on errors) leaves the index as the last commit,
        // which was optimised first.
        [Fact]
        public void RolledBackTransactionLeavesTheLastCommit()
        {
            Index.BeginTransaction();
            Index.Add(CardJson("RB01", 1, 2, "Kept Card"), null, null, AuditFor(true, CardOwnership.Collected));
            Index.Optimise(true);
            Index.CommitTransaction();

            Index.BeginTransaction();
            Index.DeleteCards("RB01");
            Index.Add(CardJson("RB02", 1, 2, "Dropped Card"), null, null, AuditFor(true, CardOwnership.Collected));
            Index.RollbackTransaction();

            Assert.Equal("RB01-1", Assert.Single(Index.AllCards()).CardId);
            Assert.False(Index.InTransaction);
        }

        // Rule: each card type goes into a document and comes back with its own fields (the documents are what
        // every search hands back).
        [Theory]
        [InlineData(CardTests.WelcomeDeckResource)]
        [InlineData("RealEstate")]
        [InlineData(@"""type"":3,""name"":{""contact_name"":{""firstname"":""Jo"",""lastname"":""Bloggs""}},""phone"":{""home"":""5550101"",""home_country_code"":""61""},""personals"":{""gender"":""f"",""interests"":[""golf""]}")]
        [InlineData(@"""type"":4,""name"":{""name"":""Bike"",""title"":""For sale""},""price"":""100"",""pricetype"":""amount""")]
        [InlineData(@"""type"":1,""name"":{""company_name"":""Shop""},""slogan"":""Open late"",""address"":{""address"":{""address_1"":""1 High St"",""city"":""Perth""}}")]
        public void EachCardTypeComesBackFromItsDocument(string Source)
        {
            string Deck = Source == "RealEstate" ? CardTests.RealEstateDeck
                : Source.StartsWith("Resources") ? WpfUtil.ReadResource(Source)
                : @"{""ralsalio"":[{""ralsaliocard"":{""schemaversion"":""1.4"",""cardversion"":""2"",""shortcode"":""DOC1"",""cardid"":""DOC1-2"",""star"":{""id"":""DOC1"",""star_id"":""1""}," + Source + "}}]}";
            var Card = CardUtil.FirstCardFromString(Deck);
            AddAll(() => Index.Add(Card.ToJson(), null, null, Card.Audit));

            var Read = Index.Card(Card.ShortCode, Card.CardId);

            Assert.IsType(Card.GetType(), Read);
            CardTests.AssertContains(Newtonsoft.Json.Linq.JObject.Parse(Card.ToJsonDeck()), Newtonsoft.Json.Linq.JObject.Parse(Read.ToJsonDeck()));
        }

        // Job: a card the Agent indexes is found by the search box (one word → prefix search, Any filters,
        // latest only) and read back from the document with its card, CardEx and Meta parts.
        [Fact]
        public void IndexedCardIsFoundByFullTextAndReadBackFromTheDocument()
        {
            const string Ex = @"{""ralsaliocardex"":{""shortcode"":""AB12"",""exid"":""x1"",""created"":""2024-02-01T00:00:00"",""verified"":{""sms"":true}}}";
            AddAll(() => Index.Add(CardJson("AB12", 3, 2, "Acme Widgets"), Ex, MetaJson("AB12", null, null, "vip"), AuditFor(true, CardOwnership.Collected)));

            var Found = Index.FullText("acm", (CardType)(-1), CardOwnership.Any, TaskStatus.Any, true);

            var Card = Assert.Single(Found);
            Assert.IsType<Business>(Card);
            Assert.Equal("AB12", Card.ShortCode);
            Assert.Equal("AB12-3", Card.CardId);
            Assert.Equal(3, Card.CardVersion);
            Assert.Equal("Acme Widgets", ((Business)Card).CompanyName);
            Assert.Equal("x1", Card.CardEx.ExId);
            Assert.True(Card.CardEx.VerifiedSms);
            Assert.Equal(new[] { "vip" }, Card.Meta.Tags.ToArray());
            Assert.Equal("Call back", Card.Meta.TaskAction);
            Assert.Equal(CardOwnership.Collected, Card.Audit.CardOwnership);
            Assert.True(Card.Audit.IsLatest);
            Assert.False(Card.Audit.IsStub);
        }
    }
}

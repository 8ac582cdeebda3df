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

        internal static string CardJson(string ShortCode, int Version, int Type, string Company, bool Own = false)
        {
            return @"{""ralsaliocard"":{""schemaversion"":""1.4"",""creation_time"":""2024-01-01T00:00:00.0000000+00:00"",
                ""cardversion"":""" + Version + @""",""type"":" + Type + @",""shortcode"":""" + ShortCode + @""",
                ""cardid"":""" + ShortCode + "-" + Version + @""",""groupname"":""Test""," + (Own ? @"""owncard"":true," : "") + @"
                ""star"":{""id"":""" + ShortCode + @""",""star_id"":""1"",""friendly_name"":""" + Company + @"""},
                ""name"":{""company_name"":""" + Company + @""",""contact_name"":{""firstname"":""Ann"",""lastname"":""Lee""}}}}";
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

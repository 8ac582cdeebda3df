using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralsalio.Actions;
using Ralsalio.Card;
using Ralsalio.Sql;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// The local pipeline the Agent's jobs chain (ScanDownloads → Catalogue → Index), each step opening the
    /// database and the index folders it is given, as the jobs do from their job data.
    /// </summary>
    public class ScanPipelineTests : IDisposable
    {
        private readonly string Folder;
        private readonly RalsalioDatabase Database;

        public ScanPipelineTests()
        {
            TestEnv.Init();
            Folder = TestEnv.NewFolder("pipeline");
            Database = new RalsalioDatabase(Path.Combine(Folder, "Ralsalio.db"), null);
            Assert.True(Database.ValidateSchema());
        }

        public void Dispose()
        {
            Database.Dispose();
        }

        private static string Deck(string ShortCode, int Version, string Company)
        {
            return "{\"ralsalio\":[" + IndexTests.CardJson(ShortCode, Version, 2, Company) + "]}";
        }

        // ScanDownloads job: Downloads table → Downloads scan index.
        private void ScanDownloads()
        {
            using (var DownloadsIndex = new ScanIndex(Env.DownloadsSource))
            {
                DownloadsIndex.Open(Path.Combine(Folder, "Downloads"));
                var Action = new ScanDownloadsAction(Database, DownloadsIndex, null);
                DownloadsIndex.BeginTransaction();
                Action.Index(Path.Combine(Folder, "Images"), new[] { "Source", "Reference", "ShortCode", "CardId" });
                DownloadsIndex.CommitTransaction();
                DownloadsIndex.Close();
            }
        }

        // Catalogue job: scan indexes → Scanned table → Cards table.
        private void Catalogue()
        {
            using (var DownloadsIndex = new ScanIndex(Env.DownloadsSource))
            {
                DownloadsIndex.Open(Path.Combine(Folder, "Downloads"));
                var Action = new CatalogueAction(Database, new List<ScanIndex> { DownloadsIndex }, null, null);
                Action.Catalogue();
                Action.Build();
                DownloadsIndex.Close();
            }
        }

        // Index job: Cards table → cards index.
        private void IndexCards()
        {
            using (var Cards = new CardsIndex())
            {
                Cards.Open(Path.Combine(Folder, "Cards"));
                Cards.BeginTransaction();
                new IndexAction(Database, Cards, null).Index(new[] { "ShortCode", "CardId" }, null, null);
                Cards.CommitTransaction();
                Cards.Close();
            }
        }

        private IList<Base> Search(string Text)
        {
            using (var Cards = new CardsIndex())
            {
                Cards.Open(Path.Combine(Folder, "Cards"));
                return Cards.FullText(Text, (CardType)(-1), CardOwnership.Any, TaskStatus.Any, true);
            }
        }

        private void RunAgent()
        {
            ScanDownloads();
            Catalogue();
            IndexCards();
        }

        // Job: a downloaded card (stored as AddCardWorkflow.GenerateDownload stores it) reaches the cards index
        // through the Agent's jobs and is found by the search box.
        [Fact]
        public void DownloadedCardIsFoundAfterScanCatalogueAndIndex()
        {
            Assert.NotNull(new GrabAction(Database).ReplaceDownload(Deck("PL01", 1, "Pipeline Traders")));

            RunAgent();

            var Card = Assert.Single(Search("pipel"));
            Assert.Equal("PL01", Card.ShortCode);
            Assert.Equal("PL01-1", Card.CardId);
            Assert.True(Card.Audit.FromDownload);
            Assert.True(Card.Audit.IsLatest);
        }
    }
}

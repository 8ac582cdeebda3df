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

        private static string Deck(string ShortCode, int Version, string Company, string Created = "2024-01-01T00:00:00")
        {
            return "{\"ralsalio\":[" + IndexTests.CardJson(ShortCode, Version, 2, Company, false, Created) + "]}";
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

        private IList<Base> AllCards()
        {
            using (var Cards = new CardsIndex())
            {
                Cards.Open(Path.Combine(Folder, "Cards"));
                return Cards.AllCards();
            }
        }

        // Rule: later changes to the Downloads table reach the cards index through each action's Update, Add and
        // Delete branches: a re-issued version (same card id, new JSON) replaces the old document, a new version
        // becomes the latest one, and a removed download leaves the index.
        [Fact]
        public void LaterDownloadsFlowThroughUpdateAddAndDelete()
        {
            var Grab = new GrabAction(Database);
            Grab.ReplaceDownload(Deck("PL02", 1, "Pipeline Traders"));
            RunAgent();

            Grab.ReplaceDownload(Deck("PL02", 1, "Renamed Traders", "2024-02-01T00:00:00"));
            RunAgent();
            Assert.Equal("PL02-1", Assert.Single(Search("renamed")).CardId);
            Assert.Empty(Search("pipeline"));

            Grab.ReplaceDownload(Deck("PL02", 2, "Renamed Traders", "2024-03-01T00:00:00"));
            RunAgent();
            Assert.Equal("PL02-2", Assert.Single(Search("renamed")).CardId);
            Assert.Equal(new[] { "PL02-1", "PL02-2" }, AllCards().Select(Card => Card.CardId).OrderBy(Id => Id).ToArray());

            Database.DownloadsDelete("PL02");
            RunAgent();
            Assert.Empty(AllCards());
        }

        // Rule: the catalogue reads each scan index by its Source keyword ("File System" has a space), keeps a
        // Scanned row per source, and the Cards table merges them: a card in two sources is indexed once with
        // both origins; a card only on disk is indexed as a file-system card. (ScanFilesAction/ScanFileAction
        // call Base.Verify, which names WPF types, so the card files go in through ScanIndex.AddDeck as they do.)
        [Fact]
        public void CatalogueMergesDownloadsAndFileSystemSources()
        {
            new GrabAction(Database).ReplaceDownload(Deck("MS01", 1, "Merged Stores"));
            ScanDownloads();
            string CardFile = Path.Combine(Folder, "Cards", "Sub", "Merged.astr");

            using (var DownloadsIndex = new ScanIndex(Env.DownloadsSource))
            using (var FilesIndex = new ScanIndex(Env.FilesSource))
            {
                DownloadsIndex.Open(Path.Combine(Folder, "Downloads"));
                FilesIndex.Open(Path.Combine(Folder, "Files"));
                FilesIndex.BeginTransaction();
                FilesIndex.AddDeck(Env.FilesSource, CardFile, Deck("MS01", 1, "Merged Stores"), DateTime.Now, DateTime.Now, null);
                FilesIndex.AddDeck(Env.FilesSource, CardFile + "2", Deck("FS01", 1, "Filed Cards"), DateTime.Now, DateTime.Now, null);
                FilesIndex.CommitTransaction();
                Assert.Equal(2, FilesIndex.Cards("Source", "File\\ System").Count);

                var Action = new CatalogueAction(Database, new List<ScanIndex> { DownloadsIndex, FilesIndex }, null, null);
                Action.Catalogue();
                Action.Build();
            }
            using (var Scanned = Database.Scanned(Env.FilesSource))
            {
                Assert.True(Scanned.Reader.Read());
            }
            IndexCards();

            var Merged = Assert.Single(Search("merged"));
            Assert.True(Merged.Audit.FromDownload);
            Assert.True(Merged.Audit.FromFileSystem);
            var Filed = Assert.Single(Search("filed"));
            Assert.False(Filed.Audit.FromDownload);
            Assert.True(Filed.Audit.FromFileSystem);
            Assert.Equal(2, AllCards().Count);
        }
    }
}

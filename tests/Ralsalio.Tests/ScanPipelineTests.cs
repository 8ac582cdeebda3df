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
        private RalsalioDatabase Database;
        private string DownloadsFolder, CardsFolder, ImagesFolder;

        public ScanPipelineTests()
        {
            TestEnv.Init();
            Folder = TestEnv.NewFolder("pipeline");
            Database = new RalsalioDatabase(Path.Combine(Folder, "Ralsalio.db"), null);
            Assert.True(Database.ValidateSchema());
            DownloadsFolder = Path.Combine(Folder, "Downloads");
            CardsFolder = Path.Combine(Folder, "Cards");
            ImagesFolder = Path.Combine(Folder, "Images");
        }

        // The jobs' defaults when their job data names no paths: the shared database (validated by the program at
        // start) and the profile's index folders. RemoveCardWorkflow knows only these.
        private void UseProfileDefaults()
        {
            Database.Dispose();
            TestEnv.NewSharedDatabase();
            Assert.NotNull(SqlUtil.SharedDatabase);
            Database = new RalsalioDatabase(Env.RalsalioDatabasePath, Ralsalio.Web.Service.DatabaseKey);
            DownloadsFolder = Env.DownloadsIndexFolder;
            CardsFolder = Env.CardsIndexFolder;
            ImagesFolder = Env.ImagesFolder;
        }

        public void Dispose()
        {
            Database.Dispose();
        }

        private static string Deck(string ShortCode, int Version, string Company, string Created = "2024-01-01T00:00:00")
        {
            return "{\"ralsalio\":[" + IndexTests.CardJson(ShortCode, Version, 2, Company, false, Created) + "]}";
        }

        // ScanDownloads job: Downloads table → Downloads scan index; its Added and Deleted lists are the data of the
        // DeleteImages job it queues.
        private ScanDownloadsAction ScanDownloads(string ShortCode = null)
        {
            using (var DownloadsIndex = new ScanIndex(Env.DownloadsSource))
            {
                DownloadsIndex.Open(DownloadsFolder);
                var Action = new ScanDownloadsAction(Database, DownloadsIndex, null);
                DownloadsIndex.BeginTransaction();
                Action.Index(ImagesFolder, new[] { "Source", "Reference", "ShortCode", "CardId" }, ShortCode, null);
                DownloadsIndex.CommitTransaction();
                DownloadsIndex.Close();
                return Action;
            }
        }

        private static string Downloads(IList<Ralsalio.Actions.Items.Download> List)
        {
            return string.Join(" ", List.Select(Download => Download.ShortCode + "-" + Download.CardVersion));
        }

        // Catalogue job: scan indexes → Scanned table → Cards table.
        private void Catalogue()
        {
            using (var DownloadsIndex = new ScanIndex(Env.DownloadsSource))
            {
                DownloadsIndex.Open(DownloadsFolder);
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
                Cards.Open(CardsFolder);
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
                Cards.Open(CardsFolder);
                return Cards.FullText(Text, (CardType)(-1), CardOwnership.Any, TaskStatus.Any, true);
            }
        }

        private ScanDownloadsAction RunAgent()
        {
            var Scan = ScanDownloads();
            Catalogue();
            IndexCards();
            return Scan;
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
                Cards.Open(CardsFolder);
                return Cards.AllCards();
            }
        }

        // Rule: later changes to the Downloads table reach the cards index through each action's Update, Add and
        // Delete branches: a re-issued version (same card id, new JSON) replaces the old document, a new version
        // becomes the latest one, and a removed download leaves the index. ScanDownloads hands the added and
        // deleted downloads on to the DeleteImages job.
        [Fact]
        public void LaterDownloadsFlowThroughUpdateAddAndDelete()
        {
            var Grab = new GrabAction(Database);
            Grab.ReplaceDownload(Deck("PL02", 1, "Pipeline Traders"));
            Assert.Equal("PL02-1", Downloads(RunAgent().Added));
            // an empty short code compares every download with the whole index, as no short code does
            Assert.Equal("", Downloads(ScanDownloads("").Added));

            Grab.ReplaceDownload(Deck("PL02", 1, "Renamed Traders", "2024-02-01T00:00:00"));
            RunAgent();
            Assert.Equal("PL02-1", Assert.Single(Search("renamed")).CardId);
            Assert.Empty(Search("pipeline"));

            Grab.ReplaceDownload(Deck("PL02", 2, "Renamed Traders", "2024-03-01T00:00:00"));
            Assert.Equal("PL02-2", Downloads(RunAgent().Added));
            Assert.Equal("PL02-2", Assert.Single(Search("renamed")).CardId);
            Assert.Equal(new[] { "PL02-1", "PL02-2" }, AllCards().Select(Card => Card.CardId).OrderBy(Id => Id).ToArray());

            Database.DownloadsDelete("PL02");
            var Scan = RunAgent();
            Assert.Empty(AllCards());
            Assert.Equal("", Downloads(Scan.Added));
            Assert.Equal("PL02-1 PL02-2", string.Join(" ", Scan.Deleted.Select(Download => Download.ShortCode + "-" + Download.CardVersion).OrderBy(Key => Key)));
        }

        // Job: edited Meta (tags and a task with a reminder) is saved by SaveMetaWorkflow as the Agent's task window
        // does (Save, Build, Index by short code); the card is found by its tag and its reminder falls due in range.
        [Fact]
        public void SavedMetaIsReindexedAndItsReminderFound()
        {
            new GrabAction(Database).ReplaceDownload(Deck("SM01", 1, "Meta Savers"));
            RunAgent();
            var Card = Assert.Single(Search("meta"));
            Card.PrepareMetaForEdit(Database);
            Card.Meta.Tags.Add("golfer");
            Card.Meta.TaskAction = "Book a round";
            Card.Meta.TaskReminder = new DateTime(2030, 6, 1, 9, 30, 0);

            using (var Cards = new CardsIndex())
            {
                Cards.Open(CardsFolder);
                var Workflow = new SaveMetaWorkflow(Database, Cards);
                Assert.True(Workflow.Save(Card.Meta));
                Workflow.Build();
                Assert.Equal("SM01", Assert.Single(Workflow.Index("SM01")).ShortCode);

                Assert.Equal("SM01", Assert.Single(Cards.FullText("+Meta.Tags:golfer", (CardType)(-1), CardOwnership.Any, TaskStatus.Any, true)).ShortCode);
                Assert.Empty(Cards.Reminders(new DateTime(2030, 6, 1, 9, 29, 0)));
                Assert.Equal("Book a round", Assert.Single(Cards.Reminders(new DateTime(2030, 6, 1, 9, 30, 0))).Meta.TaskAction);
            }
            Assert.False(new SaveMetaWorkflow(Database, null).Save(Card.Meta));
        }

        // Job and rule: the file-system scan (ScanFilesAction) reads the .astr files of a folder and its subfolders
        // into the Files scan index; the catalogue reads each scan index by its Source keyword ("File System" has a
        // space), keeps a Scanned row per source, and the Cards table merges them: a card in two sources is indexed
        // once with both origins; a card only on disk is indexed as a file-system card. (Base.Verify, which the scan
        // runs on each card after adding it, names WPF's Application and fails under Mono: the scan's own result
        // list stays empty here, so the cards are read from the index.)
        [Fact]
        public void CatalogueMergesDownloadsAndFileSystemSources()
        {
            new GrabAction(Database).ReplaceDownload(Deck("MS01", 1, "Merged Stores"));
            ScanDownloads();
            string Scan = Path.Combine(Folder, "Scan");
            Directory.CreateDirectory(Path.Combine(Scan, "Sub"));
            File.WriteAllText(Path.Combine(Scan, "Merged.astr"), Deck("MS01", 1, "Merged Stores"));
            File.WriteAllText(Path.Combine(Scan, "Sub", "Filed.astr"), Deck("FS01", 1, "Filed Cards"));
            File.WriteAllText(Path.Combine(Scan, "Sub", "Notes.txt"), "not a card");

            using (var DownloadsIndex = new ScanIndex(Env.DownloadsSource))
            using (var FilesIndex = new ScanIndex(Env.FilesSource))
            {
                DownloadsIndex.Open(DownloadsFolder);
                FilesIndex.Open(Path.Combine(Folder, "Files"));
                FilesIndex.BeginTransaction();
                var Files = new ScanFilesAction(FilesIndex, Database, null, null);
                Files.Index(ImagesFolder, new[] { "ShortCode" }, Scan);
                FilesIndex.CommitTransaction();
                Assert.Null(Files.Folders);
                Assert.Equal(new[] { "FS01", "MS01" }, FilesIndex.Cards("Source", "File\\ System").Select(Card => Card.ShortCode).OrderBy(Code => Code).ToArray());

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
    
        // Job: removing a card (RemoveCardWorkflow's local steps, then DeleteDownloadAction.Delete as its
        // RemoveDownload step starts) takes it out of the cards index, the catalogue, the Downloads scan index,
        // CardEx and the Downloads table; other cards stay, and the next Agent run does not bring it back.
        // (RemoveDownload's history thumbnail needs WPF and RemoveFromCloud the web service: not run here.)
        [Fact]
        public void RemovedCardLeavesEveryLocalStore()
        {
            UseProfileDefaults();
            var Grab = new GrabAction(Database);
            Grab.ReplaceDownload(Deck("RM01", 1, "Removable Goods"));
            Grab.ReplaceDownload(Deck("RM02", 1, "Remaining Goods"));
            RunAgent();
            Assert.Single(Search("removable"));

            var Images = Directory.CreateDirectory(Card.Items.CardImage.ImageFolder(ImagesFolder, "RM01_" + Search("removable")[0].Audit.Serial, false).Replace('\\', '/'));
            var Remove = new RemoveCardWorkflow("RM01");
            Remove.Arm();
            Remove.RemoveFromIndex();
            Remove.RemoveFromCatalogue();
            Remove.RemoveFromScan();
            Remove.RemoveCardEx();
            Remove.Disarm();
            using (var DownloadsIndex = new ScanIndex(Env.DownloadsSource))
            {
                DownloadsIndex.Open(DownloadsFolder);
                Assert.Equal("RM01", new DeleteDownloadAction(Database, DownloadsIndex).Delete("RM01").ShortCode);
                Assert.Empty(DownloadsIndex.References(Env.DownloadsSource, "RM01"));
                Assert.Single(DownloadsIndex.References(Env.DownloadsSource, "RM02"));
            }

            Assert.Empty(Search("removable"));
            Assert.False(Directory.Exists(Images.FullName));
            Assert.Equal(0, Database.DownloadsCount("RM01"));
            using (var CardEx = Database.CardEx("RM01", 1))
            {
                Assert.False(CardEx.Reader.Read());
            }
            using (var Scanned = Database.Scanned(Env.DownloadsSource))
            {
                Assert.True(Scanned.Reader.Read());
                Assert.Equal("RM02", Scanned.Reader["ShortCode"].FieldString());
                Assert.False(Scanned.Reader.Read());
            }
            RunAgent();
            Assert.Empty(Search("removable"));
            Assert.Single(Search("remaining"));
        }
    }
}

namespace Ralsalio.Tests
{
    using Ralsalio.Manage;

    /// <summary>
    /// Managed tags (the tag editor's Ralsalio.Manage.Tags) kept in the ManagedTags table.
    /// </summary>
    public class ManagedTagsTests : IDisposable
    {
        private readonly RalsalioDatabase Database;

        public ManagedTagsTests()
        {
            TestEnv.Init();
            Database = new RalsalioDatabase(Path.Combine(TestEnv.NewFolder("tags"), "Ralsalio.db"), null);
            Assert.True(Database.ValidateSchema());
        }

        public void Dispose()
        {
            Database.Dispose();
        }

        private Tags Loaded()
        {
            var Tags = new Tags();
            Tags.Load(Database);
            return Tags;
        }

        // Job: tags with a colour or shortcut are stored (names with spaces and underscores round-trip), edited,
        // dropped when they lose both, and deleted; plain tags are never stored.
        [Fact]
        public void ManagedTagsAreSavedEditedAndDropped()
        {
            Assert.False(new Tags().Load(Database));
            var Tags = new Tags();
            Tags.Current.Add(new Tag("Key client", "Red", "K", false));
            Tags.Current.Add(new Tag("a_b", null, "B", false));
            Tags.Current.Add(new Tag("Gone", "Green", null, false));
            Tags.Current.Add(new Tag("plain", null, null, false));
            Tags.Save(Database);

            var Stored = Loaded();
            Assert.Equal(new[] { "Key client", "a_b", "Gone" }, Stored.Current.Select(Tag => Tag.Name).ToArray());
            Assert.Equal("Red", Stored.Current[0].Colour);
            Assert.False(Stored.Dirty);

            Stored.Current[0].Colour = "Blue";
            Stored.Current[1].Shortcut = null;
            Stored.Current.RemoveAt(2);
            Stored.Current.Add(new Tag("New one", "Pink", null, false));
            Assert.True(Stored.Dirty);
            Stored.Save(Database);

            var Again = Loaded();
            Assert.Equal(new[] { "Key client", "New one" }, Again.Current.Select(Tag => Tag.Name).ToArray());
            Assert.Equal("Blue", Again.Current[0].Colour);
            Assert.Equal("K", Again.Current[0].Shortcut);
            using (var Row = Database.ManagedTag("New one"))
            {
                Assert.True(Row.Reader.Read());
                Assert.Equal("Pink", Row.Reader["Colour"].FieldString());
            }
        }

        // Rule: the card tag editor assigns managed tags to a card's Meta and takes unassigned ones off; Meta
        // stores them escaped (space → "_") and reads them back.
        [Fact]
        public void TagsAreAssignedToCardMeta()
        {
            var Meta = new Meta();
            Meta.Tags.Add("vip");
            var Tags = new Tags();
            Tags.Current.Add(new Tag("Key client", "Red", null, false));
            Tags.ReadMetaTags(Meta);
            Assert.True(Tags.Current.Single(Tag => Tag.Name == "vip").Assigned);

            Tags.Current.Single(Tag => Tag.Name == "Key client").Assigned = true;
            Tags.Current.Single(Tag => Tag.Name == "vip").Assigned = false;
            Tags.WriteMetaTags(Meta);

            Assert.Equal(new[] { "Key client" }, Meta.Tags.ToArray());
            Assert.Equal("Key_client", Meta.SerialiseTags(Meta.Tags));
            Assert.Equal(new[] { "Key client", "a_b" }, Meta.DeserialiseTags("Key_client a&#x5F;b").ToArray());
        }
    }
}

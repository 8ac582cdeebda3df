/*
 * ScanFileAction re-indexes a single card file. It reads the file's JSON and deletes that file's
 * existing entries from the files index. It then adds the file's deck, checks each resulting card
 * against the database, and returns the stored fields for those cards, looked up by their keys.
 */
using Ralsalio;
using Ralsalio.Actions;
using Ralsalio.Card;
using Quartz;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralsalio.Actions
{
    /// <summary>
    /// Adds a Card File to the Scan index, first removing that file for its entry if it's already in the index
    /// </summary>
    class ScanFileAction
    {
        private ScanIndex FilesIndex { get; set; }
        private Ralsalio.Sql.RalsalioDatabase Database { get; set; }
        NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both dependencies are checked here, so the other methods use them without null checks.
        /// </summary>
        public ScanFileAction(ScanIndex FilesIndex, Ralsalio.Sql.RalsalioDatabase Database)
        {
            if (FilesIndex == null)
                throw new ArgumentNullException("FilesIndex");

            if (Database == null)
                throw new ArgumentNullException("Database");

            this.FilesIndex = FilesIndex;
            this.Database = Database;
        }

        /// <summary>
        /// Returns null when no file exists at the path, and Index treats that as an error.
        /// Exceptions thrown while reading propagate to the caller.
        /// </summary>
        private string GetFileJson(string Path)
        {
            string contents = null;

            if (System.IO.File.Exists(Path))
            {
                contents = System.IO.File.ReadAllText(Path);
            }

            return contents;
        }

        public IList<Ralsalio.Card.Scanned> Index(string ImagesFolder, string[] Fields, string File)
        {
            List<ScanIndex.PrimaryKey> keys = new List<ScanIndex.PrimaryKey>();

            string json = GetFileJson(File);

            if (json == null)
            {
                Log.Warn(String.Format("Error retrieving file contents '{0}'", File));
                throw new JobExecutionException(String.Format("Error retrieving file contents '{0}'", File));
            }

            // Both timestamps are local times taken from the file system and are passed to AddDeck
            // with the JSON.
            DateTime created = System.IO.File.GetCreationTime(File);
            DateTime updated = System.IO.File.GetLastWriteTime(File);

            Log.Trace(String.Format("Deleting File '{0}'", File));

            // The file's old entries are removed first, so re-adding the same file replaces them.
            FilesIndex.Delete(Env.FilesSource, File);

            IList<Ralsalio.Card.Scanned> cards = FilesIndex.AddDeck(Env.FilesSource, File, json, created, updated, ImagesFolder);

            // When AddDeck returns null, the earlier delete still stands, so the file ends up with
            // no entries in the index, and an empty list is returned.
            if (cards == null)
            {
                LogUtil.LogUserAction(Log, NLog.LogLevel.Warn, "User.Card.Add.File", String.Format("Skipping file '{0}'", File));
                return new List<Ralsalio.Card.Scanned>();
            }

            foreach (Ralsalio.Card.Scanned card in cards)
            {
                card.Verify(Database);
                keys.Add(new ScanIndex.PrimaryKey() { Source = card.Source, Reference = card.Reference, ShortCode = card.ShortCode, CardId = card.CardId });
            }

            LogUtil.LogUserAction(Log, NLog.LogLevel.Info, "User.Card.Add.File", String.Format("Added file '{0}'", File));

            // The keys come from the cards just added, so the lookup returns only this file's
            // cards, restricted to the requested fields.
            return FilesIndex.Cards(keys, Fields);
        }
    }
}

using Ralsalio;
using System;

namespace Ralsalio.Actions
{
    /// <summary>
    /// Deletes the linked CardEx for a given ShortCode
    /// </summary>
    public class DeleteCardExAction
    {
        Ralsalio.Sql.RalsalioDatabase Database { get; set; }
        NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public DeleteCardExAction(Ralsalio.Sql.RalsalioDatabase Database)
        {
            this.Database = Database;
        }

        /// <summary>
        /// Removes the CardEx rows linked to this ShortCode in the database.
        /// </summary>
        public void Delete(string ShortCode)
        {
            Database.CardExDelete(ShortCode);
        }
    }

    /// <summary>
    /// Delete all Cards from the File Index for a given ShortCode
    /// </summary>
    public class RemoveFilesIndexAction
    {
        ScanIndex FilesIndex { get; set; }
        NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public RemoveFilesIndexAction(ScanIndex FilesIndex)
        {
            this.FilesIndex = FilesIndex;
        }

        /// <summary>
        /// Clears every document under the files source for this ShortCode, leaving other sources
        /// in the shared index untouched.
        /// </summary>
        public void Remove(string ShortCode)
        {
            FilesIndex.DeleteCards(Env.FilesSource, ShortCode); 
            Log.Trace(String.Format("Deleted Documents from File System Index for Card '{0}'", ShortCode));
        }
    }

    /// <summary>
    /// Delete all Cards from the Download Index for a given ShortCode
    /// </summary>
    public class RemoveDownloadsIndexAction
    {
        ScanIndex DownloadsIndex { get; set; }
        NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public RemoveDownloadsIndexAction(ScanIndex DownloadsIndex)
        {
            this.DownloadsIndex = DownloadsIndex;
        }
        
        /// <summary>
        /// Same as the files removal, scoped to the downloads source.
        /// </summary>
        public void Remove(string ShortCode)
        {
            DownloadsIndex.DeleteCards(Env.DownloadsSource, ShortCode); 
            Log.Trace(String.Format("Deleted Documents from Downloads Index for Card '{0}'", ShortCode));
        }
    }
}

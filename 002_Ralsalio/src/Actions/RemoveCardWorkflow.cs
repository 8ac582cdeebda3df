/*
 * Removes one card, identified by its short code, from every place it is held: the cards index and
 * its grabbed images, the Scanned table, the downloads scan index, the card-ex store, the
 * downloads table and the online account. Arm must be called first, because it opens the database
 * and both indexes that every removal step uses, and Disarm closes them afterwards. Each step
 * builds its own action object over these shared resources.
 */
using System.Collections.Generic;
using Ralsalio.Actions;
using Ralsalio.Card;
using Ralsalio.Sql;
using Ralsalio.Web;

namespace Ralsalio.Actions
{
    public class RemoveCardWorkflow
    {
        private string ShortCode { get; set; }
        private Ralsalio.Sql.RalsalioDatabase Database { get; set; }
        private ScanIndex DownloadsIndex { get; set; }
        private CardsIndex CardsIndex { get; set; }

        public RemoveCardWorkflow(string ShortCode)
        {
            this.ShortCode = ShortCode;
        }

        public void Arm()
        {
            // The database is opened with the service's key, the same key used for the cloud login
            // below.
            Database = new RalsalioDatabase(Env.RalsalioDatabasePath, Service.DatabaseKey);

            DownloadsIndex = new ScanIndex(Env.DownloadsSource);
            DownloadsIndex.Open(Env.DownloadsIndexFolder);

            CardsIndex = new CardsIndex();
            CardsIndex.Open(Env.CardsIndexFolder);
        }

        /// <summary>
        /// Each resource is checked for null, so Disarm also works after an Arm that failed part
        /// way; the indexes are closed before the database is disposed.
        /// </summary>
        public void Disarm()
        {
            if (CardsIndex != null)
            {
                CardsIndex.Close();
                CardsIndex.Dispose();
            }
            if (DownloadsIndex != null)
            {
                DownloadsIndex.Close();
                DownloadsIndex.Dispose();
            }
            if (Database != null)
            {
                Database.Dispose();
            }
        }

        public void RemoveFromIndex()
        {
            CardsIndex.BeginTransaction();
            var Remove = new RemoveFromCardsIndexAction(CardsIndex);
            // The images path must be read before Remove, since it is looked up from the indexed
            // cards that Remove deletes.
            string ImagesPath = Remove.ImagesPath(ShortCode);
            Remove.Remove(ShortCode);
            Remove.RemoveImages(ImagesPath);
            CardsIndex.CommitTransaction();
        }

        public void RemoveFromCatalogue()
        {
            // Only the downloads index's source is cleared from the Scanned table, and the Cards
            // table is then rebuilt.
            var Remove = new RemoveFromCatalogueAction(Database, new List<ScanIndex>{ DownloadsIndex });
            Remove.Remove(ShortCode);
            Remove.Consolidate();
        }

        public void RemoveFromScan()
        {
            var Remove = new RemoveDownloadsIndexAction(DownloadsIndex);
            DownloadsIndex.BeginTransaction();
            Remove.Remove(ShortCode);
            DownloadsIndex.CommitTransaction();
        }

        public void RemoveCardEx()
        {
            var Delete = new DeleteCardExAction(Database);
            Delete.Delete(ShortCode);
        }

        public void RemoveDownload()
        {
            var Delete = new DeleteDownloadAction(Database, DownloadsIndex);
            Ralsalio.Card.Base Card = Delete.Delete(ShortCode);
            // A history entry is written only when a downloaded card was found and parsed.
            if (Card != null)
            {
                Delete.AddHistory(Card, Ralsalio.Card.HistoryAction.Deleted);
            }
        }

        public void RemoveFromCloud()
        {
            // Connectivity and login are checked first, so the service call is made only when both
            // succeed; otherwise an exception is thrown.
            if (!NetUtil.IsConnectedToInternet)
            {
                throw new Ralsalio.Web.InternetConnectionException();
            }
            if (!NetUtil.LogIn(Database, true))
            {
                throw new System.Net.WebException(string.Format("Cannot remove Card '{0}' to Account. Log in failed", ShortCode));
            }
            Service.RemoveCard(ShortCode);
        }
    }
}

/*
 * Deletes one short code's rows from the Scanned table for each given index's source, then
 * rebuilds the Cards table from what remains.
 */
using System.Collections.Generic;
using Ralsalio.Card;
using Ralsalio.Sql;
using NLog;

namespace Ralsalio.Actions
{
    public class RemoveFromCatalogueAction
    {
        public RemoveFromCatalogueAction(RalsalioDatabase Database, IList<ScanIndex> Indexes)
        {
            this.Database = Database;
            this.Indexes = Indexes;
        }

        private RalsalioDatabase Database { get; set; }
        private IList<ScanIndex> Indexes { get; set; }
        #region Logging
        private Logger Log = LogManager.GetCurrentClassLogger();
        #endregion

        public void Remove(string ShortCode)
        {
            foreach (ScanIndex Index in Indexes)
            {
                //  Delete from Scanned table
                Log.Trace("Deleting Scanned records from Sqlite database for {0} index!", Index.Source);
                // Both values are quoted because they are placed directly in the SQL text.
                Database.ExecuteNonQuery(string.Format("DELETE FROM Scanned WHERE Source = '{0}' AND ShortCode = '{1}';", SqlQuote(Index.Source), SqlQuote(ShortCode)), false);
            }
        }

        public void Consolidate()
        {
            Log.Trace("Consolidating information in Cards table!");
            Database.CardsBuild();
        }

        private static string SqlQuote(string Value)
        {
            // Null becomes an empty string and each single quote is doubled, so O'Brien becomes
            // O''Brien and stays inside the SQL literal.
            return (Value ?? string.Empty).Replace("'", "''");
        }
    }
}

/*
 * Wraps three card operations for a caller. Save writes a Meta only when it is dirty and reports
 * whether it did. Build runs a catalogue rebuild with no scan indexes. Index re-indexes the cards
 * for one short code inside a CardsIndex transaction. The three are independent, and no call order
 * is required.
 */
namespace Ralsalio.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Security.Policy;

    using NLog;
    using Lucene.Net.Search;
    using Newtonsoft.Json.Linq;
    using Quartz;

    using Ralsalio.Card;

    using Ralsalio.Sql;
    using Ralsalio.Web;

    using System.Windows.Forms;

    using Util = Ralsalio.Util;

    public class SaveMetaWorkflow
    {
        private RalsalioDatabase Database { get; set; }
        private CardsIndex CardsIndex { get; set; }

        public SaveMetaWorkflow(
            RalsalioDatabase Database,
            CardsIndex CardsIndex)
        {
            this.Database = Database;
            this.CardsIndex = CardsIndex;
        }

        /// <summary>
        /// Throws on null. Returns true only when Meta was dirty and has been saved; a clean Meta
        /// is left alone and false is returned.
        /// </summary>
        public bool Save(Meta Meta)
        {
            // If we have edited the Card, it will be dirty
            // and we save the entire Meta
            //
            if (Meta == null)
            {
                throw new InvalidOperationException("Meta is null");
            }

            if (Meta.Dirty)
            {
                Meta.Save(Database);
                return true;
            }

            return false;
        }

        public void Build()
        {
            // Passes an empty list of scan indexes and nulls for the other two arguments.
            CatalogueAction Catalogue = new CatalogueAction(Database, new List<ScanIndex>(), null, null);
            Catalogue.Build();
        }

        public IList<Base> Index(
            string ShortCode)
        {
            // Null and empty get separate messages; the second branch is reached only for "".
            if (ShortCode == null)
            {
                throw new InvalidOperationException("ShortCode is null");
            }
            else if (string.IsNullOrEmpty(ShortCode))
            {
                throw new InvalidOperationException("ShortCode is empty");
            }

            // The transaction begins inside try, so the finally block still commits if
            // IndexAction.Index throws, provided CardsIndex still reports InTransaction.
            try
            {
                CardsIndex.BeginTransaction();
                IndexAction IndexAction = new IndexAction(Database, CardsIndex, null);
                // Matches the given value against the "ShortCode" field only and returns the cards
                // that IndexAction yields.
                IList<Base> Cards = IndexAction.Index(new string[] { "ShortCode" }, ShortCode, null);
                return Cards;
            }
            finally
            {
                if (CardsIndex.InTransaction)
                    CardsIndex.CommitTransaction();
            }
        }
    }
}

/*
 * Reconciles the Scanned database table with scan indexes, one source at a time: for each source
 * it reads key fields from the index and from the table, marks cards as Update, Add or Delete,
 * then writes those changes to the table. Catalogue drives the loop over Sources, GetItems builds
 * and classifies the Cards list, and UpdateCards, AddCards and DeleteCards consume that list,
 * removing each card once it is written. Cards and the Processed counter are shared by all these
 * methods and carry over between sources. When Processed reaches Env.CatalogueCountThreshold the
 * run stops with unwritten cards still in Cards, and a later Catalogue call on the same instance
 * resumes them without reclassifying. Build then rebuilds the Cards table through the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Ralsalio.Actions.Items;
using Ralsalio.Card;
using Ralsalio.Sql;
using Lucene.Net.Documents;
using NLog;

namespace Ralsalio.Actions
{
    public class CatalogueAction
    {
        /// <summary>
        /// Checked before each item in the three write passes; when true the pass returns at once
        /// and the remaining cards stay in Cards.
        /// </summary>
        private bool Interrupted;
        /// <summary>
        /// Counts rows written by this instance over all sources and is only ever incremented here,
        /// so the threshold caps a whole Catalogue run, not each source.
        /// </summary>
        private int Processed;
        private Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sources may be null, in which case Catalogue uses every index's source. Items may
        /// already hold classified cards, and Catalogue then writes those instead of calling
        /// GetItems.
        /// </summary>
        public CatalogueAction(RalsalioDatabase Database, IList<ScanIndex> Indexes, IList<string> Sources, IList<ScannedCard> Items)
        {
            this.Sources = Sources;
            this.Cards = Items;
            this.Database = Database;
            this.Indexes = Indexes;
        }
        
        private RalsalioDatabase Database { get; set; }
        private IList<ScanIndex> Indexes { get; set; }
        /// <summary>
        /// Used as a work queue: Catalogue always takes the first entry and removes it once that
        /// source is finished, skipped or failed.
        /// </summary>
        public IList<string> Sources { get; set; }
        /// <summary>
        /// Set by Catalogue before GetItems runs, because GetItems filters both the index and the
        /// table by it.
        /// </summary>
        public string CurrentSource { get; set; }
        public IList<ScannedCard> Cards { get; set; }

        private void GetSources()
        {
            Sources = Indexes
                .Select(Index => Index.Source)
                .ToList();
        }
        
        /// <summary>
        /// Replaces Cards with the index's view of the current source, then compares it with the
        /// table rows and keeps only the cards that need an action, plus table rows to delete.
        /// </summary>
        private void GetItems(ScanIndex SourceIndex)
        {
            Cards = new List<ScannedCard>();

            // With no index, Cards stays empty and nothing is classified.
            if (SourceIndex == null)
                return;
            
            //  Select Basic Data from Source Index
            
            IList<Document> SourceDataRows = SourceIndex.Documents("Source", CurrentSource.Replace(" ", @"\ "), new [] { "Source", "Reference", "ShortCode", "CardId", "Audit.JsonCreated", "Audit.UserVersion" });
            // Empty index fields become null, just as empty table fields do below, so key
            // comparisons treat a missing field the same on both sides. A missing user version
            // falls back to the current one.
            IEnumerable<ScannedCard> SourceData = SourceDataRows
                .Select(DocumentRow => new ScannedCard(string.IsNullOrEmpty(DocumentRow.Get("Source")) ? null : DocumentRow.Get("Source")
                    , string.IsNullOrEmpty(DocumentRow.Get("Reference")) ? null : DocumentRow.Get("Reference")
                    , string.IsNullOrEmpty(DocumentRow.Get("ShortCode")) ? null : DocumentRow.Get("ShortCode")
                    , string.IsNullOrEmpty(DocumentRow.Get("CardId")) ? null : DocumentRow.Get("CardId")
                    , LuceneUtil.FieldDateTime(DocumentRow.Get("Audit.JsonCreated")).ToEpoch()
                    , (LuceneUtil.FieldInt(DocumentRow.Get("Audit.UserVersion")) ?? Card.Audit.CurrentUserVersion)));
            foreach (ScannedCard Datum in SourceData)
            {
                Cards.Add(Datum);
            }
            // Table rows are always given the current user version, since no version column is
            // read from the table.
            var CatalogueRows = new List<ScannedCard>();
            {
                //  Select Basic Data from Scanned Table
                using (Adapter Scanned = Database.Scanned(CurrentSource))
                {
                    // A null reader yields no table rows, so every index card is later marked Add.
                    if (Scanned.Reader != null)
                    {
                        while (Scanned.Reader.Read())
                        {
                            CatalogueRows.Add(new ScannedCard(string.IsNullOrEmpty(Scanned.Reader["Source"].FieldString()) ? null : Scanned.Reader["Source"].FieldString()
                                , string.IsNullOrEmpty(Scanned.Reader["Reference"].FieldString()) ? null : Scanned.Reader["Reference"].FieldString()
                                , string.IsNullOrEmpty(Scanned.Reader["ShortCode"].FieldString()) ? null : Scanned.Reader["ShortCode"].FieldString()
                                , string.IsNullOrEmpty(Scanned.Reader["CardId"].FieldString()) ? null : Scanned.Reader["CardId"].FieldString()
                                , Scanned.Reader["JsonCreated"].FieldDateTime().ToEpoch()
                                , Card.Audit.CurrentUserVersion));
                        }
                    }
                    Scanned.Close();
                }

                //  Identify Cards to be Updated
                IdentifyCardsToUpdate(CatalogueRows);

                //  Identify Cards to be Removed
                IdentifyItemsToDelete(CatalogueRows);

                //  Identify Cards to be Added
                IdentifyItemsToAdd(CatalogueRows);

                //  Remove Untouched Cards
                IEnumerable<ScannedCard> UntouchedCards = Cards.Where(Item => Item.Action == null);
                // Untouched cards are copied to a list before removal because Cards cannot be
                // changed while the Where query over it is still being enumerated. A card is
                // untouched when its key and its compared fields match a table row.
                var UntouchedCardsList = new List<ScannedCard>();
                {
                    foreach (ScannedCard Item in UntouchedCards)
                    {
                        UntouchedCardsList.Add(Item);
                    }
                    foreach (ScannedCard Item in UntouchedCardsList)
                    {
                        Cards.Remove(Item);
                    }
                }
            }
        }

        /// <summary>
        /// Joins index cards to table rows on all four key fields. A card is marked Update when a
        /// row with the same key exists but no row in the list is equal to it under
        /// CompareWithoutAction. Cards that already have an action are skipped.
        /// </summary>
        private void IdentifyCardsToUpdate(IList<ScannedCard> ScannedCards)
        {
            var CompareWithoutAction = new ScannedCard.CompareWithoutAction();
            IEnumerable<ScannedCard> CardsToUpdate = Cards
                .Join(ScannedCards
                    , (Card => new { Card.Source, Card.Reference, Card.ShortCode, Card.CardId })
                    , (ScannedCard => new { ScannedCard.Source, ScannedCard.Reference, ScannedCard.ShortCode, ScannedCard.CardId })
                    , ((Card, ScannedCard) => new { Card = Card, ScannedCard = ScannedCard }))
                .Where(a => a.Card.Action == null && !ScannedCards.Contains(a.Card, CompareWithoutAction))
                .Select(a => a.Card);
            foreach (ScannedCard Card in CardsToUpdate)
            {
                Card.Action = "Update";
            }
        }

        /// <summary>
        /// Runs after the Update and Delete passes. Its filter skips any card that already has an
        /// action, so only index cards with no table row of the same primary key become Add.
        /// </summary>
        private void IdentifyItemsToAdd(IList<ScannedCard> ScannedCards)
        {
            var CompareOnPrimaryKey = new ScannedCard.CompareOnPrimaryKey();
            IEnumerable<ScannedCard> CardsToAdd = Cards
                .Where(Card => Card.Action == null && !ScannedCards.Contains(Card, CompareOnPrimaryKey));
            foreach (ScannedCard Card in CardsToAdd)
            {
                Card.Action = "Add";
            }
        }

        /// <summary>
        /// Table rows whose primary key matches no card are marked Delete and appended to Cards.
        /// The Contains check runs lazily as each row is reached, so once a row is appended, a
        /// later row with the same primary key finds it and is not added again.
        /// </summary>
        private void IdentifyItemsToDelete(IList<ScannedCard> ScannedCards)
        {
            var CompareOnPrimaryKey = new ScannedCard.CompareOnPrimaryKey();
            IEnumerable<ScannedCard> CardsToDelete = ScannedCards
                .Where(ScannedCard => !Cards.Contains(ScannedCard, CompareOnPrimaryKey));
            foreach (ScannedCard Card in CardsToDelete)
            {
                Card.Action = "Delete";
                Cards.Add(Card);
            }
        }

        /// <summary>
        /// For example, with a threshold of 100, 60 updates and 70 adds: all 60 updates and 40 adds
        /// are written, Processed reaches 100 and the loop breaks. The other 30 adds and all
        /// deletes stay in Cards, and the source stays first in Sources for the next call.
        /// </summary>
        public void Catalogue()
        {
            // Sources is only built from the indexes when none were given, so a partly consumed
            // list from an earlier call is kept.
            if (Sources == null)
            {
                GetSources();
            }

            while (Sources != null && Sources.Count > 0)
            {
                CurrentSource = Sources[0];

                //  Warn if Index doesn't exist
                if (string.IsNullOrEmpty(CurrentSource))
                {
                    Log.Debug("Can't determine CurrentSource, collation of scan index terminated!");
                    break;
                }
                ScanIndex Index = null;
                foreach (ScanIndex Index1 in Indexes)
                {
                    if (Index1.Source == CurrentSource)
                    {
                        Index = Index1;
                        break;
                    }
                }
                if (Index == null)
                {
                    Log.Debug("Skipping source index '{0}' - does not exist!", CurrentSource);
                    Sources.Remove(CurrentSource);
                    continue;
                }

                try
                {
                    // A non-empty Cards means a previous batch or the caller already classified
                    // this source, so it is written without being reread.
                    if (Cards == null || Cards.Count == 0)
                    {
                        //  Find all Cards for CurrentSource & Determine CatalogueAction
                        GetItems(Index);
                    }

                    //  Perform Actions
                    UpdateCards(Index);
                    AddCards(Index);
                    DeleteCards();

                    //  Remove Source from Collection, unless the threshold stopped this batch;
                    //  cards left only because their row already exists go with it
                    if (Processed >= Env.CatalogueCountThreshold)
                        break;
                    Cards.Clear();
                    Sources.Remove(CurrentSource);
                }
                catch (Exception Xception)
                {
                    // A failure drops this source's remaining cards; the finally block then
                    // removes the source, so the loop moves on to the next one.
                    Cards.Clear();
                    Log.DebugException($"Unable to complete catalogue for source index '{CurrentSource}'. The following error occurred: {Xception.Message}", Xception);
                }
                finally
                {
                    // Also runs after the threshold break, so a source is kept only while it still
                    // has cards waiting.
                    if (Cards.Count == 0)
                    {
                        Sources.Remove(CurrentSource);
                    }
                }
            }
        }
        
        public void Build()
        {
            Log.Trace("Consolidating information in Cards table!");
            // Rebuilds the Cards table from the Scanned rows written above.
            Database.CardsBuild();
        }

        private void UpdateCards(ScanIndex SourceIndex)
        {
            if (SourceIndex == null)
                return;

            //  Get Items, where Action = "Update"
            IEnumerable<ScannedCard> Cards = this.Cards.Where(Item => Item.Action == "Update");
            if (Cards.Count() == 0)
                return;

            // The matching cards are copied first so that this.Cards can be changed inside the
            // loop.
            var Temporary = new List<ScannedCard>();
            foreach (ScannedCard Item in Cards)
            {
                Temporary.Add(Item);
            }

            //  Process Actions
            foreach (ScannedCard Item in Temporary)
            {
                if (Interrupted)
                {
                    return;
                }
                if (Processed >= Env.CatalogueCountThreshold)
                {
                    return;
                }
                try
                {
                    // The stored row is replaced with the card currently in the index, not with
                    // the key-only card held in Cards.
                    Scanned Latest = SourceIndex.Card(Item.Source, Item.Reference, Item.ShortCode, Item.CardId);
                    Database.ScannedReplace(Latest, Latest.Json);
                    Log.Debug("Updated indexed document '{0}/{1}, {2} | {3}' in Scanned table", Item.Source, Item.Reference, Item.ShortCode, Item.CardId);
                    this.Cards.Remove(Item);
                    Processed++;
                }
                catch (Exception Xception)
                {
                    string ShortCode = "";
                    string Id = "";
                    if (Item != null && Item.ShortCode != null)
                        ShortCode = Item.ShortCode;
                    if (Item != null && Item.CardId != null)
                        Id = Item.CardId;
                    Log.ErrorException($"{Xception.Message} - {ShortCode} | {Id}", Xception);
                    // Rethrown so that Catalogue abandons this source; cards already written stay
                    // removed and counted.
                    throw;
                }
            }
        }

        private void AddCards(ScanIndex SourceIndex)
        {
            if (SourceIndex == null)
                return;

            //  Get Items, where Action = "Add"
            IEnumerable<ScannedCard> Cards = this.Cards.Where(Item => Item.Action == "Add");
            if (Cards.Count() == 0)
                return;

            var Temporary = new List<ScannedCard>();
            foreach (ScannedCard Item in Cards)
            {
                Temporary.Add(Item);
            }

            //  Process Actions
            foreach (ScannedCard Item in Temporary)
            {
                if (Interrupted)
                {
                    return;
                }
                if (Processed >= Env.CatalogueCountThreshold)
                {
                    return;
                }
                try
                {
                    Scanned Latest = SourceIndex.Card(Item.Source, Item.Reference, Item.ShortCode, Item.CardId);
                    // The latest card is read before the existence check, so a failing read throws
                    // even for rows that would have been skipped.
                    int AlreadyExists = Database.ScannedExists(Item.Source, Item.Reference, Item.ShortCode, Item.CardId);
                    // A row that already exists is left in this.Cards and not counted; Catalogue
                    // drops it when this source's batch ends.
                    if (AlreadyExists > 0)
                    {
                        Log.Warn(string.Format("Card '{2} | {3}' already exists in database for Source/Reference: {0}/{1}", Item.Source, Item.Reference, Item.ShortCode, Item.CardId));
                        continue;
                    }
                    // Only newly inserted rows count toward the threshold.
                    Database.ScannedInsert(Latest, Latest.Json);
                    Log.Debug("Added indexed document '{0}/{1}, {2} | {3}' to Scanned table", Item.Source, Item.Reference, Item.ShortCode, Item.CardId);
                    this.Cards.Remove(Item);
                    Processed++;
                }
                catch (Exception Xception)
                {
                    string ShortCode = "";
                    string Id = "";
                    if (Item != null && Item.ShortCode != null)
                        ShortCode = Item.ShortCode;
                    if (Item != null && Item.CardId != null)
                        Id = Item.CardId;
                    Log.ErrorException($"{Xception.Message} - {ShortCode} | {Id}", Xception);
                    throw;
                }
            }
        }

        private void DeleteCards()
        {
            //  Select the Card rows where Action = "Delete"
            IEnumerable<ScannedCard> Cards = this.Cards.Where(Item => Item.Action == "Delete");
            if (Cards.Count() == 0)
                return;

            var Temporary = new List<ScannedCard>();
            foreach (ScannedCard Item in Cards)
            {
                Temporary.Add(Item);
            }

            //  Process Actions
            foreach (ScannedCard Item in Temporary)
            {
                // Unlike updates and adds, a delete needs no index lookup, because the card came
                // from the table.
                if (Interrupted)
                {
                    return;
                }
                // The keys are captured before the try block so the error log can use them.
                string ShortCode = Item.ShortCode;
                string Id = Item.CardId;
                try
                {
                    if (Processed >= Env.CatalogueCountThreshold)
                    {
                        return;
                    }
                    Log.Debug("Deleted indexed document '{0}/{1}, {2} | {3}' from Scanned table", Item.Source, Item.Reference, Item.ShortCode, Item.CardId);
                    // The delete call receives only the Source and Reference of the card.
                    Database.ScannedDelete(Item.Source, Item.Reference);
                    this.Cards.Remove(Item);
                    Processed++;
                }
                catch (Exception Xception)
                {
                    Log.ErrorException($"{Xception.Message} - {ShortCode} | {Id}", Xception);
                    throw;
                }
            }
        }
    }
}

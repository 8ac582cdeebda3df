/*
 * Stores scanned cards in a Lucene index and reads them back as Scanned objects. Every read path
 * opens a reader first: from the open writer when there is one, otherwise from the directory, but
 * only if an index exists there. It then loads each hit with an optional field selector and marks
 * cards loaded with a field list as stubs. Writes build a Scanned from JSON, set its key fields
 * and pass its document to the inherited Add. Deletes and lookups build boolean queries of exact
 * terms over Source, Reference, ShortCode and CardId, and AddDeck turns each element of a JSON
 * deck into one card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Ralsalio.Card;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralsalio
{
    /// <summary>
    /// Uses the inherited Writer, Directory, Analyzer, Add, Delete and Documents. The read methods
    /// below open and close their own reader on each call, so no reader is kept between calls.
    /// </summary>
    public class ScanIndex : LuceneIndex
    {
        public string Source { get; set; }

        public ScanIndex() : base()
        {
            // This analyser is what QueryParser uses in Cards(string, string), so free-text
            // queries are tokenised by it before matching.
            Analyzer = new Ralsalio.Analyser.ScanIndexAnalyser();
        }
        /// <summary>
        /// Chains to the parameterless constructor first, so the analyser is always set before
        /// Source is stored.
        /// </summary>
        public ScanIndex(string Source)
            : this()
        {
            this.Source = Source;
        }

        /// <summary>
        /// With no field list, every stored field is loaded and no card is forced to be a stub.
        /// </summary>
        public IList<Scanned> AllCards() { return AllCards(null as string[]); }

        public IList<Scanned> AllCards(string[] Fields)
        {
            FieldSelector FS = null;
            // A MapFieldSelector loads only the named stored fields; a null selector makes the
            // reader load every field.
            if (Fields != null) { FS = new MapFieldSelector(Fields); }

            List<Scanned> Output = new List<Scanned>();
            IndexReader IR = null;
            try
            {
                // A reader taken from the open writer also sees documents added through that
                // writer but not yet committed.
                if (Writer != null)                                                 // writer is open,
                { IR = Writer.GetReader(); }                                        // grab reader
                else
                {                                                                   // writer not open..
                    // A missing index gives an empty list rather than an exception.
                    if (!IndexReader.IndexExists(Directory)) { return Output; }     // no index, return no records
                    IR = IndexReader.Open(Directory, true);                         // otherwise, grab the reader
                }

                // Ids run from 0 to MaxDoc-1, deleted documents included, so those are skipped.
                int MaxDoc = IR.MaxDoc();                                           // grab total count
                Document iDoc = null;
                Scanned iScanned = null;
                // Ids run from 0 to MaxDoc-1, so an index of 10 documents with 2 deleted yields 8
                // cards.
                for (int i = 0; i < MaxDoc; i++)
                {
                    if (IR.IsDeleted(i)) { continue; }                              // skip deleted documents
                    iDoc = IR.Document(i, FS);                                      // fetch document with field selection
                    iScanned = new Scanned(iDoc);                                   // create Scanned object
                    // A card its own document already marks as a stub stays one; otherwise it is a
                    // stub only when a field list was given, e.g. Fields = {"Source"} gives IsStub
                    // = true.
                    if (!iScanned.Audit.IsStub) { iScanned.Audit.IsStub = (Fields != null); }   // is a stub if fields parameter was present
                    Output.Add(iScanned);                                           // add to output
                }
            }
            finally
            {
                // Runs on every exit, including the early return and any exception from Document
                // or the Scanned constructor; IR is still null if the index was missing.
                if (IR != null)                                                     // reader was taken,
                { IR.Flush(); IR.Close(); IR.Dispose(); }                           // close/dispose reader
            }

            return Output;
        }

        /// <summary>
        /// Loads full documents for every hit of a parsed query string.
        /// </summary>
        public IList<Scanned> Cards(string SearchField, string QueryString) { return Cards(SearchField, QueryString, null as string[]); }
        public IList<Scanned> Cards(string SearchField, string QueryString, string[] Fields)
        {
            // Only a null SearchField is rejected here; an empty one is passed on to the parser as
            // the default field.
            if (SearchField == null) { throw new ArgumentException("SearchField parameter cannot be an empty string"); }
            if (QueryString == null) { throw new ArgumentNullException("QueryString"); }
            // An empty query string is refused before any reader is opened.
            if (QueryString == "") { throw new ArgumentException("QueryString parameter cannot be an empty string"); }

            FieldSelector FS = null;
            if (Fields != null) { FS = new MapFieldSelector(Fields); }

            List<Scanned> Cards = new List<Scanned>();

            IndexReader IR = null;
            IndexSearcher IS = null;
            try
            {
                if (Writer != null)                                         // writer is open,
                { IR = Writer.GetReader(); }                                // grab reader
                else
                {                                                           // writer not open..
                    if (!IndexReader.IndexExists(Directory)) { return Cards; }  // no index, return no results
                    IR = IndexReader.Open(Directory, true);                 // otherwise, grab the reader
                }

                // An index with no document ids at all returns an empty list before a searcher is
                // built.
                if (IR.MaxDoc() <= 0) { return Cards; }                     // if total number of docs <= 0, return no results

                IS = new IndexSearcher(IR);                                 // init Index Searcher

                // Terms in QueryString without a field prefix are searched in SearchField, e.g.
                // "red" with SearchField "Name" becomes Name:red after analysis.
                var QP = new QueryParser(Lucene.Net.Util.Version.LUCENE_29, SearchField, Analyzer); // init query parser
                Query Q = QP.Parse(QueryString);                            // parse the query string
                // Asking for up to MaxDoc hits means every match is returned, in score order, not
                // just a top page.
                TopDocs TD = IS.Search(Q, IR.MaxDoc());                        // execute search 

                Document Doc = null;
                Scanned Card = null;
                foreach (ScoreDoc SD in TD.ScoreDocs)                       // looping through position doc results,
                {
                    // SD.doc is the document id within IR, so it is fetched through the searcher
                    // over that same reader.
                    Doc = IS.Doc(SD.doc, FS);                                  // fetch document with field selection
                    Card = new Scanned(Doc);                                // create Scanned object
                    // The same stub rule as in AllCards: a field list makes every returned card a
                    // stub.
                    if (!Card.Audit.IsStub) { Card.Audit.IsStub = (Fields != null); }   // is a stub if fields parameter was present

                    Cards.Add(Card);                                        // add to output
                }
            }
            finally
            {
                // The searcher is closed first, since it wraps the reader. The reader is closed
                // too, also one taken from the open writer.
                if (IS != null) { IS.Close(); IS.Dispose(); }               // close/dispose searcher
                if (IR != null)                                             // reader was taken,
                { IR.Flush(); IR.Close(); IR.Dispose(); }                   // close/dispose reader
            }

            return Cards;
        }

        /// <summary>
        /// Runs an already built query and loads full documents for every hit.
        /// </summary>
        public IList<Scanned> Cards(Lucene.Net.Search.Query Query) { return Cards(Query, null as string[]); }
        public IList<Scanned> Cards(Lucene.Net.Search.Query Query, string[] Fields)
        {
            // Unlike the string overload, no parsing or analysis happens, so the query's terms
            // must match indexed terms exactly.
            if (Query == null) { throw new ArgumentNullException("Query"); }

            FieldSelector FS = null;
            if (Fields != null) { FS = new MapFieldSelector(Fields); }

            List<Scanned> Cards = new List<Scanned>();

            IndexReader IR = null;
            IndexSearcher IS = null;
            try
            {
                if (Writer != null)                                         // writer is open,
                { IR = Writer.GetReader(); }                                // grab reader
                else
                {                                                           // writer not open..
                    if (!IndexReader.IndexExists(Directory)) { return Cards; }  // no index, return no results
                    IR = IndexReader.Open(Directory, true);                 // otherwise, grab the reader
                }

                if (IR.MaxDoc() <= 0) { return Cards; }                     // if total number of docs <= 0, return no results

                IS = new IndexSearcher(IR);                                 // init Index Searcher
                // All hits are requested, as in the string overload.
                TopDocs TD = IS.Search(Query, IR.MaxDoc());                    // execute search 

                Document Doc = null;
                Scanned Card = null;
                foreach (ScoreDoc SD in TD.ScoreDocs)                       // looping through position doc results,
                {
                    Doc = IS.Doc(SD.doc, FS);                                  // fetch document with field selection
                    Card = new Scanned(Doc);                                // create Scanned object
                    if (!Card.Audit.IsStub) { Card.Audit.IsStub = (Fields != null); }   // is a stub if fields parameter was present

                    Cards.Add(Card);                                        // add to output
                }
            }
            finally
            {
                // The searcher is closed before the reader it was built on.
                if (IS != null) { IS.Close(); IS.Dispose(); }               // close/dispose searcher
                if (IR != null)                                             // reader was taken,
                { IR.Flush(); IR.Close(); IR.Dispose(); }                   // close/dispose reader
            }

            return Cards;
        }

        /// <summary>
        /// Returns null, not an exception, when the JSON is not a deck or any card fails; cards
        /// handled before the failure have already been passed to Add.
        /// </summary>
        public IList<Scanned> AddDeck(string Source, string Reference, string Json, DateTime? SourceInserted, DateTime? SourceUpdated, string ImagesFolder)
        {
            if (Source == null) { throw new ArgumentNullException("Source"); }
            if (Source == "") { throw new ArgumentException("Source parameter cannot be an empty string"); }
            if (Reference == null) { throw new ArgumentNullException("Reference"); }
            if (Reference == "") { throw new ArgumentException("Reference parameter cannot be an empty string"); }
            if (Json == null) { throw new ArgumentNullException("Json"); }
            if (Json == "") { throw new ArgumentException("Json parameter cannot be an empty string"); }

            List<Scanned> Output = new List<Scanned>();

            // A JSON array or scalar is not a JObject, so the cast yields null and the method
            // returns null below.
            var Deck = JsonConvert.DeserializeObject(Json) as JObject;              // parse JSON data into representative objects
            // Null means the JSON is not an object or has no "ralsalio" element; nothing has been
            // added to the index yet at this point.
            if (Deck == null || Deck["ralsalio"] == null) { return null; }         // bad JSON data

            // The Select is an identity projection; CardRows is simply the child tokens of the
            // "ralsalio" element, in document order.
            var CardRows = Deck["ralsalio"].Children().Select(CardRow => CardRow); // split data into card based array
            foreach (var CardRow in CardRows)                                       // loop though all the cards
            {
                // Each element of the "ralsalio" container is turned into one card. An element
                // that cannot be converted gives a null card and stops the whole import.
                var Card = Ralsalio.Card.Base.JsonToCard(CardRow as JObject);          // convert JSON into card object
                Scanned RalsalioCard = null;
                if (Card != null)
                {
                    // All cards of the deck share the same Source and Reference, so one
                    // Delete(Source, Reference) later removes the whole deck.
                    RalsalioCard = Add(Source, Reference,                          // add card to index
                        string.Join(" ", Card.Related.Select(ShortCode => ShortCode)),  // if related, we must add all short codes to new record
                        string.Join(" ", Card.Ads.Select(ShortCode => ShortCode)),      // if ads, we must add all short codes to new record
                        JsonConvert.SerializeObject(CardRow), SourceInserted, SourceUpdated, ImagesFolder);
                }
                // Also covers a card that JsonToCard could not build, since RalsalioCard stays
                // null then.
                if (RalsalioCard == null) { return null; }                         // failed to add, return null (caller will rollback)
                Output.Add(RalsalioCard);                                          // add index object to final output
            }
            return Output;                                                          // return the cards that were added
        }

        /// <summary>
        /// Same as the full overload with no images folder.
        /// </summary>
        public Scanned Add(string Source, string Reference, string Related, string Ads, string Json, DateTime? SourceInserted, DateTime? SourceUpdated) { return Add(Source, Reference, Related, Ads, Json, SourceInserted, SourceUpdated, null); }
        public Scanned Add(string Source, string Reference, string Related, string Ads, string Json, DateTime? SourceInserted, DateTime? SourceUpdated, string ImagesFolder)
        {
            if (Source == null) { throw new ArgumentNullException("Source"); }
            if (Source == "") { throw new ArgumentException("Source parameter cannot be an empty string"); }
            if (Reference == null) { throw new ArgumentNullException("Reference"); }
            if (Reference == "") { throw new ArgumentException("Reference parameter cannot be an empty string"); }
            if (Json == null) { throw new ArgumentNullException("Json"); }
            if (Json == "") { throw new ArgumentException("Json parameter cannot be an empty string"); }

            // The key fields are set after construction, so these arguments take the place of any
            // values the constructor may have set from the JSON.
            Scanned ScannedCard = new Scanned(Json);
            ScannedCard.Source = Source;
            ScannedCard.Reference = Reference;
            ScannedCard.Related = Related;
            ScannedCard.Ads = Ads;
            ScannedCard.SourceInserted = SourceInserted;
            ScannedCard.SourceUpdated = SourceUpdated;

            // ImagesFolder is not kept on the scanned card, so it does not reach the stored document.
            Add(ScannedCard.ToDocument());

            // The returned object is the one built here, not one read back from the index.
            return ScannedCard;
        }

        /// <summary>
        /// Removes every document with this exact Source and Reference, which for a deck means all
        /// of its cards.
        /// </summary>
        public bool Delete(string Source, string Reference)
        {
            if (Source == null) { throw new ArgumentNullException("Source"); }
            if (Source == "") { throw new ArgumentException("Source parameter cannot be an empty string"); }
            if (Reference == null) { throw new ArgumentNullException("Reference"); }
            if (Reference == "") { throw new ArgumentException("Reference parameter cannot be an empty string"); }

            var Q = new BooleanQuery();
            // TermQuery is not analysed, so Source must equal the indexed term exactly, including
            // case.
            Q.Add(new BooleanClause(new TermQuery(new Term("Source", Source)), BooleanClause.Occur.MUST));
            Q.Add(new BooleanClause(new TermQuery(new Term("Reference", Reference)), BooleanClause.Occur.MUST));
            Delete(Q);

            // The result is true whether or not any document matched.
            return true;
        }
        /// <summary>
        /// Removes every card with this ShortCode in the given Source, across all references.
        /// </summary>
        public bool DeleteCards(string Source, string ShortCode)
        {
            if (Source == null) { throw new ArgumentNullException("Source"); }
            if (Source == "") { throw new ArgumentException("Source parameter cannot be an empty string"); }
            if (ShortCode == null) { throw new ArgumentNullException("ShortCode"); }
            if (ShortCode == "") { throw new ArgumentException("ShortCode parameter cannot be an empty string"); }

            var Q = new BooleanQuery();
            Q.Add(new BooleanClause(new TermQuery(new Term("Source", Source)), BooleanClause.Occur.MUST));
            Q.Add(new BooleanClause(new TermQuery(new Term("ShortCode", ShortCode)), BooleanClause.Occur.MUST));
            Delete(Q);

            return true;
        }

        /// <summary>
        /// After the delete, only the single card added here remains for this Source and Reference,
        /// so a deck of many cards is replaced by one.
        /// </summary>
        public Scanned Replace(string Source, string Reference, string Related, string Ads, string Json, DateTime? SourceInserted, DateTime? SourceUpdated, string ImagesFolder)
        {
            if (!Delete(Source, Reference)) { return null; }
            return Add(Source, Reference, Related, Ads, Json, SourceInserted, SourceUpdated, ImagesFolder);
        }

        /// <summary>
        /// Returns the first hit in score order, or null when nothing matches.
        /// </summary>
        public Scanned FirstCard(string Source, string Reference)
        {
            if (Source == null) { throw new ArgumentNullException("Source"); }
            if (Source == "") { throw new ArgumentException("Source parameter cannot be an empty string"); }
            if (Reference == null) { throw new ArgumentNullException("Reference"); }
            if (Reference == "") { throw new ArgumentException("Reference parameter cannot be an empty string"); }

            var Q = new BooleanQuery();
            Q.Add(new BooleanClause(new TermQuery(new Term("Source", Source)), BooleanClause.Occur.MUST));
            Q.Add(new BooleanClause(new TermQuery(new Term("Reference", Reference)), BooleanClause.Occur.MUST));

            var Found = Cards(Q);
            if (Found.Count > 0) { return Found[0]; }
            return null;
        }

        /// <summary>
        /// Looks up one card by all four key fields; ShortCode is required but CardId may be null.
        /// </summary>
        public Scanned Card(string Source, string Reference, string ShortCode, string CardId)
        {
            if (Source == null) { throw new ArgumentNullException("Source"); }
            if (Source == "") { throw new ArgumentException("Source parameter cannot be an empty string"); }
            if (Reference == null) { throw new ArgumentNullException("Reference"); }
            if (Reference == "") { throw new ArgumentException("Reference parameter cannot be an empty string"); }
            if (ShortCode == null) { throw new ArgumentNullException("ShortCode"); }
            if (ShortCode == "") { throw new ArgumentException("ShortCode parameter cannot be an empty string"); }

            var Q = new BooleanQuery();
            Q.Add(new BooleanClause(new TermQuery(new Term("Source", Source)), BooleanClause.Occur.MUST));
            Q.Add(new BooleanClause(new TermQuery(new Term("Reference", Reference)), BooleanClause.Occur.MUST));
            Q.Add(new BooleanClause(new TermQuery(new Term("ShortCode", ShortCode)), BooleanClause.Occur.MUST));
            // A null CardId is searched as the empty term, so it only finds documents whose CardId
            // term is "".
            Q.Add(new BooleanClause(new TermQuery(new Term("CardId", CardId == null ? "" : CardId)), BooleanClause.Occur.MUST));

            var Found = Cards(Q);
            if (Found.Count > 0) { return Found[0]; }
            return null;
        }

        public IList<Scanned> Cards(IList<PrimaryKey> References) { return Cards(References, null as string[]); }
        /// <summary>
        /// Every key is checked before any query is built, so one bad key throws and nothing is
        /// searched.
        /// </summary>
        public IList<Scanned> Cards(IList<PrimaryKey> References, string[] Fields)
        {
            foreach (var Reference in References)
            {
                if (Reference.Source == null) { throw new ArgumentNullException("Reference.Source"); }
                if (Reference.Source == "") { throw new ArgumentException("Reference.Source parameter cannot be an empty string"); }
                if (Reference.Reference == null) { throw new ArgumentNullException("Reference.Reference"); }
                if (Reference.Reference == "") { throw new ArgumentException("Reference.Reference parameter cannot be an empty string"); }
                if (Reference.ShortCode == null) { throw new ArgumentNullException("Reference.ShortCode"); }
                if (Reference.ShortCode == "") { throw new ArgumentException("Reference.ShortCode parameter cannot be an empty string"); }
            }

            // For two keys the query is (Source1 AND Reference1 AND ShortCode1 AND CardId1) OR
            // (Source2 AND Reference2 AND ShortCode2 AND CardId2). Lucene's BooleanQuery allows
            // 1024 clauses by default, which bounds the number of keys.
            var Q = new BooleanQuery();
            foreach (var Reference in References)
            {
                var KeyQuery = new BooleanQuery();                          // all parts of one key must match,
                KeyQuery.Add(new BooleanClause(new TermQuery(new Term("Source", Reference.Source)), BooleanClause.Occur.MUST));
                KeyQuery.Add(new BooleanClause(new TermQuery(new Term("Reference", Reference.Reference)), BooleanClause.Occur.MUST));
                KeyQuery.Add(new BooleanClause(new TermQuery(new Term("ShortCode", Reference.ShortCode)), BooleanClause.Occur.MUST));
                // As in Card, a null CardId is matched against the empty term.
                KeyQuery.Add(new BooleanClause(new TermQuery(new Term("CardId", Reference.CardId == null ? "" : Reference.CardId)), BooleanClause.Occur.MUST));
                Q.Add(new BooleanClause(KeyQuery, BooleanClause.Occur.SHOULD)); // any of the keys may match
            }

            return Cards(Q, Fields);
        }

        /// <summary>
        /// Returns the key of each card with this ShortCode in the Source, without loading or
        /// parsing card JSON.
        /// </summary>
        public IList<PrimaryKey> References(string Source, string ShortCode)
        {
            if (Source == null) { throw new ArgumentNullException("Source"); }
            if (Source == "") { throw new ArgumentException("Source parameter cannot be an empty string"); }
            if (ShortCode == null) { throw new ArgumentNullException("ShortCode"); }
            if (ShortCode == "") { throw new ArgumentException("ShortCode parameter cannot be an empty string"); }

            var Q = new BooleanQuery();
            Q.Add(new BooleanClause(new TermQuery(new Term("Source", Source)), BooleanClause.Occur.MUST));
            Q.Add(new BooleanClause(new TermQuery(new Term("ShortCode", ShortCode)), BooleanClause.Occur.MUST));

            IList<PrimaryKey> ScannedPKs = new List<PrimaryKey>();
            // Only the four key fields are loaded for each matching document.
            var Docs = Documents(Q, new string[] { "Source", "Reference", "ShortCode", "CardId" });
            foreach (var Doc in Docs)
            {
                // A missing or empty stored value becomes null, so a card indexed with an empty
                // CardId comes back with CardId = null.
                ScannedPKs.Add(new PrimaryKey()
                {
                    Source = (string.IsNullOrEmpty(Doc.Get("Source")) ? null : Doc.Get("Source")),
                    Reference = (string.IsNullOrEmpty(Doc.Get("Reference")) ? null : Doc.Get("Reference")),
                    ShortCode = (string.IsNullOrEmpty(Doc.Get("ShortCode")) ? null : Doc.Get("ShortCode")),
                    CardId = (string.IsNullOrEmpty(Doc.Get("CardId")) ? null : Doc.Get("CardId"))
                });
            }

            return ScannedPKs;
        }



        // CLASS: primary key object for fetching particular cards, irrespective of the underlying JSON content
        public class PrimaryKey
        {
            /// <summary>
            /// Source, Reference and ShortCode must be non-empty when a key is passed to
            /// Cards(IList&lt;PrimaryKey&gt;).
            /// </summary>
            public string Source { get; set; }
            public string Reference { get; set; }
            public string ShortCode { get; set; }
            /// <summary>
            /// May be null; lookups search a null CardId as the empty term.
            /// </summary>
            public string CardId { get; set; }
        }

    }
}

namespace Ralsalio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using Lucene.Net.Store;
    using Lucene.Net.Index;
    using Lucene.Net.Search;
    using Lucene.Net.QueryParsers;
    using Lucene.Net.Documents;
    using Lucene.Net.Analysis;
    using Lucene.Net.Util;

    /// <summary>
    /// Wraps one Lucene directory; writes need BeginTransaction first, and reads go through the
    /// open writer while a transaction is active.
    /// </summary>
    public abstract class LuceneIndex : IDisposable
    {
        protected FSDirectory Directory = null;
        protected IndexWriter Writer = null;

        private string mPath = "";
        public string Path { get { return mPath; } set { mPath = value; } }
        public Analyzer Analyzer { get; set; }
        /// <summary>
        /// A transaction is active exactly while a writer exists; Commit and Rollback set it back
        /// to null.
        /// </summary>
        public bool InTransaction { get { return this.Writer != null; } }

        public LuceneIndex()
        {
            this.Analyzer = new Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.Version.LUCENE_29);
        }

        public void Dispose()
        {
            // Attempt to close the database 
            if (this.Writer != null)
            {
                // Disposing with an open writer discards uncommitted changes instead of committing
                // them.
                Writer.Rollback();
                Writer.Close();
                Writer.Dispose();
                Writer = null;
            }

            if (this.Directory != null)
            {
                Directory.Close();
                Directory.Dispose();
                Directory = null;
            }
        }

        /// <summary>
        /// Opens an existing index or creates a new one using default analyser (StandardAnalyser)
        /// </summary>
        public void Open(string Path)
        {
            this.mPath = Path;
            this.Directory = FSDirectory.Open(new DirectoryInfo(Path));
        }

        /// <summary>
        /// Opens an existing index or creates a new one using specific analyser
        /// </summary>
        public void Open(string Path, Analyzer Analyzer)
        {
            this.mPath = Path;
            this.Directory = FSDirectory.Open(new DirectoryInfo(Path));
            this.Analyzer = Analyzer;
        }

        /// <summary>
        /// Requires IndexWriter object is available for insert, update and delete
        /// </summary>
        public void BeginTransaction()
        {
            // A new index is created only when none exists yet, so opening an existing directory
            // never wipes it.
            bool create = IndexReader.IndexExists(Directory) ? false : true;
            // Documents are indexed with the limited field length, so very long fields are
            // truncated when analysed.
            this.Writer = new IndexWriter(Directory, Analyzer, create, IndexWriter.MaxFieldLength.LIMITED);
        }

        /// <summary>
        /// Add a document to the index
        /// </summary>
        public void Add(Document Document)
        {
            // Add, Delete and DeleteAll all need BeginTransaction first; without a writer they
            // throw NullReferenceException.
            Writer.AddDocument(Document);
        }

        /// <summary>
        /// Delete document(s) from the index based on a dictionary of fields and values
        /// </summary>
        public void Delete(Dictionary<string, string> Fields)
        {
            List<Term> terms = new List<Term>();
            
            foreach (KeyValuePair<string, string> kv in Fields)
            {
                terms.Add(new Term(kv.Key, kv.Value));
            }

            // A document matching any one of the terms is deleted, not only those matching all of
            // them.
            Writer.DeleteDocuments(terms.ToArray());
        }

        /// <summary>
        /// Delete document(s) from the index based on field and value
        /// </summary>
        public void Delete(Document Document, string [] Fields)
        {
            List<Term> terms = new List<Term>();

            foreach (string Field in Fields)
            {
                // A field missing from the document gives a term with a null value.
                terms.Add(new Term(Field, Document.Get(Field)));
            }

            Writer.DeleteDocuments(terms.ToArray());
        }

        /// <summary>
        /// Delete document(s) from index using a Query object based on a search query of their values
        /// </summary>
        public void Delete(Query Query)
        {
            Writer.DeleteDocuments(Query);
        }

        /// <summary>
        /// Empty the whole index.
        /// </summary>
        public void DeleteAll()
        {
            Writer.DeleteAll();
        }

        /// <summary>
        /// Optimise the index for search performance
        /// </summary>
        public void Optimise(bool Wait)
        {
            // Ensure writer is open
            if (this.Writer != null)
            {
                // Merges down to one segment; when Wait is false the call may return before
                // merging ends.
                this.Writer.Optimize(1, Wait);
            }
        }

        /// <summary>
        /// Commits all the writes to the index. If successful, changes are written, otherwise they are discarded. Requires IndexWriter object is available
        /// </summary>
        public void CommitTransaction()
        {
            // Writer is cleared only after Commit and Close succeed, so a failed commit leaves
            // InTransaction true.
            Writer.Commit();
            Writer.Close();
            Writer.Dispose();
            Writer = null;
        }

        /// <summary>
        /// Rolls back the index, reinstating its state before the transaction began
        /// </summary>
        public void RollbackTransaction()
        {
            Writer.Rollback();
            Writer.Close();
            Writer.Dispose();
            Writer = null;
        }

        /// <summary>
        /// Closes the index for queries. The object must not be used after this call.
        /// </summary>
        public void Close()
        {
            // Close the index/files for querying
            Directory.Close();
            // The directory is set to null, so later reads or BeginTransaction calls fail until
            // Open is called again.
            Directory.Dispose();
            Directory = null;
        }

        /// <summary>
        /// Return all the Documents from the index
        /// </summary>
        public IList<Document> AllDocuments()
        {
            return AllDocuments(null);
        }

        public IList<Document> AllDocuments(string[] Fields)
        {
            FieldSelector FS = null;

            if (Fields != null)
            {
                // Create a FieldSelector containing the passed fields
                FS = new Lucene.Net.Documents.MapFieldSelector(Fields);
            }

            List<Document> Documents = new List<Document>();

            IndexReader Reader = null;

            try
            {
                if (this.Writer != null)
                {
                    // Inside a transaction the near-real-time reader from the writer shows
                    // uncommitted changes.
                    Reader = this.Writer.GetReader();
                }
                else
                {
                    // A directory that was never written to yields an empty list rather than an
                    // exception.
                    if (!IndexReader.IndexExists(Directory))
                    {
                        return Documents;
                    }

                    Reader = IndexReader.Open(Directory, true);
                }

                // MaxDoc counts deleted slots too, hence the IsDeleted check in the loop.
                int DC = Reader.MaxDoc();

                for (int I = 0; I < DC; I++)
                {
                    if (Reader.IsDeleted(I))
                    {
                        continue;
                    }

                    Document Document = Reader.Document(I, FS);
                    Documents.Add(Document);
                }
            }
            finally
            {
                // Close the reader, including one taken from the writer
                if (Reader != null)
                {
                    Reader.Flush();
                    Reader.Close();
                    Reader.Dispose();
                }
            }

            return Documents;
        }

        /// <summary>
        /// Return search results as Document list containing all indexed fields and values
        /// </summary>
        public IList<Document> Documents(string SearchField, string QueryString)
        {
            return Documents(SearchField, QueryString, null);
        }

        /// <summary>
        /// Return search results as Document list containing indexed fields and values. The fields returned are specified in the Fields parameter array
        /// </summary>
        public IList<Document> Documents(string SearchField, string QueryString, string[] Fields)
        {
            if (SearchField == null)
            {
                // Only null is rejected here; an empty field name gets through.
                throw new ArgumentException("SearchField parameter cannot be an empty string");
            }

            if (QueryString == null)
            {
                throw new ArgumentNullException("QueryString");
            }

            if (QueryString == (string)"")
            {
                throw new ArgumentException("QueryString parameter cannot be an empty string");
            }

            FieldSelector FS = null;

            if (Fields != null)
            {
                // Create a FieldSelector containing the passed fields
                FS = new Lucene.Net.Documents.MapFieldSelector(Fields);
            }

            List<Document> Documents = new List<Document>();

            IndexReader Reader = null;
            IndexSearcher Searcher = null;

            try
            {
                if (this.Writer != null)
                {
                    Reader = Writer.GetReader();
                }
                else
                {
                    if (!IndexReader.IndexExists(Directory))
                    {
                        return Documents;
                    }

                    Reader = IndexReader.Open(Directory, true);
                }

                // An empty index returns at once, since searching with a hit count of zero is not
                // allowed.
                if (Reader.MaxDoc() <= 0)
                {
                    return Documents;
                }

                Searcher = new IndexSearcher(Reader);

                QueryParser Parser = new QueryParser(Lucene.Net.Util.Version.LUCENE_29, SearchField, this.Analyzer);
                // The query string is analysed with the same analyzer as the index, so terms match
                // their indexed form; bad syntax throws ParseException.
                Query Query = Parser.Parse(QueryString);
                // Asking for MaxDoc hits returns every match, ordered by score.
                TopDocs Results = Searcher.Search(Query, Reader.MaxDoc());

                foreach (ScoreDoc res in Results.ScoreDocs)
                {
                    Document D = Searcher.Doc(res.doc, FS);
                    Documents.Add(D);
                }

            }
            finally
            {
                // Search data and writer is still open
                if (Searcher != null)
                {
                    Searcher.Close();
                    Searcher.Dispose();
                }

                // Close the reader, including one taken from the writer
                if (Reader != null)
                {
                    Reader.Flush();
                    Reader.Close();
                    Reader.Dispose();
                }
            }

            return Documents;
        }

        /// <summary>
        /// Return search results as Document list using Query object provided
        /// </summary>
        public IList<Document> Documents(Query Query)
        {
            return Documents(Query, null);
        }

        /// <summary>
        /// Return search results as Document list using Query object provided
        /// </summary>
        public IList<Document> Documents(Query Query, string[] Fields)
        {
            if (Query == null)
            {
                throw new ArgumentNullException("Query");
            }

            FieldSelector FS = null;

            if (Fields != null)
            {
                // Create a FieldSelector containing the passed fields
                FS = new Lucene.Net.Documents.MapFieldSelector(Fields);
            }

            List<Document> Documents = new List<Document>();

            IndexReader Reader = null;
            IndexSearcher Searcher = null;

            try
            {
                if (this.Writer != null)
                {
                    Reader = Writer.GetReader();
                }
                else
                {
                    if (!IndexReader.IndexExists(Directory))
                    {
                        return Documents;
                    }

                    Reader = IndexReader.Open(Directory, true);
                }

                if (Reader.MaxDoc() <= 0)
                {
                    return Documents;
                }

                Searcher = new IndexSearcher(Reader);
                TopDocs Results = Searcher.Search(Query, Reader.MaxDoc());

                foreach (ScoreDoc res in Results.ScoreDocs)
                {
                    Document D = Searcher.Doc(res.doc, FS);
                    Documents.Add(D);
                }

            }
            finally
            {
                // Search data and writer is still open
	            if (Searcher != null)
	            {
	                Searcher.Close();
		            Searcher.Dispose();
	            }

                // Close the reader, including one taken from the writer
                if (Reader != null)
                {
                    Reader.Flush();
                    Reader.Close();
                    Reader.Dispose();
                }
            }

            return Documents;
        }

        /// <summary>
        /// Return search results as Document list containing all indexed fields based on a full-text style query across all indexed fields. Currently doesn't work with search terms object is indexed with full-text field without norms or term vectors
        /// </summary>
        public IList<Document> DocumentsFullText(string FullText)
        {
            return DocumentsFullText(FullText, null);
        }

        /// <summary>
        /// Return search results as Document list containing all indexed fields based on a full-text style query across all indexed fields. Currently doesn't work with search terms object is indexed with full-text field without norms or term vectors. Only the fields included in the FieldSelector Fields string parameter array are returned.
        /// </summary>
        public IList<Document> DocumentsFullText(string FullText, string[] Fields)
        {

            if (FullText == null)
            {
                throw new ArgumentNullException("FullText");
            }

            if (FullText == (string)"")
            {
                throw new ArgumentException("FullText parameter cannot be an empty string");
            }

            FieldSelector FS = null;

            if (Fields != null)
            {
                // Create a FieldSelector containing the passed fields
                FS = new Lucene.Net.Documents.MapFieldSelector(Fields);
            }

            List<Document> Documents = new List<Document>();

            IndexReader Reader = null;
            IndexSearcher Searcher = null;

            try
            {
                if (this.Writer != null)
                {
                    Reader = Writer.GetReader();
                }
                else
                {
                    if (!IndexReader.IndexExists(Directory))
                    {
                        return Documents;
                    }

                    Reader = IndexReader.Open(Directory, true);
                }

                if (Reader.MaxDoc() <= 0)
                {
                    return Documents;
                }

                Searcher = new IndexSearcher(Reader);
                // The query runs over every indexed field currently in the index, so fields added
                // later are included automatically.
                string[] Fields1 = Reader.GetFieldNames(IndexReader.FieldOption.INDEXED).ToArray();
                MultiFieldQueryParser Parser = new MultiFieldQueryParser(Lucene.Net.Util.Version.LUCENE_29, Fields1, this.Analyzer);

                Query Query = Parser.Parse(FullText);
                TopDocs Results = Searcher.Search(Query, Reader.MaxDoc());

                foreach (ScoreDoc res in Results.ScoreDocs)
                {
                    Document D = Searcher.Doc(res.doc, FS);
                    Documents.Add(D);
                }

            }
            finally
            {
                // Search data and writer is still open
                if (Searcher != null)
                {
                    Searcher.Close();
                    Searcher.Dispose();
                }

                // Close the reader, including one taken from the writer
                if (Reader != null)
                {
                    Reader.Flush();
                    Reader.Close();
                    Reader.Dispose();
                }
            }

            return Documents;
        }

        /// <summary>
        /// Returns list of all terms inverted index for a particular field (indexed with Field.Index.ANALYSED, something like TOKENIZED in Lucene 2.3)
        /// </summary>
        public IList<string> Terms(string FieldName)
        {
            if (FieldName == null)
            {
                throw new ArgumentNullException("FieldName");
            }

            if (FieldName == (string)"")
            {
                throw new ArgumentException("FieldName parameter cannot be an empty string");
            }

            List<string> Terms = new List<string>();

            IndexReader Reader = null;

            try
            {
                if (this.Writer != null)
                {
                    Reader = Writer.GetReader();
                }
                else
                {
                    if (!IndexReader.IndexExists(Directory))
                    {
                        return Terms;
                    }

                    Reader = IndexReader.Open(Directory, true);
                }

                // Walk this list
                Term Term = new Term(FieldName);
                // Terms positions the enumeration at the first term at or after this field, sorted
                // by field then text.
                TermEnum Enum = Reader.Terms(Term);

                do
                {
                    Term T = Enum.Term();

                    // The enumeration moves on to later fields, so the loop stops at the first
                    // term of another field or at the end.
                    if (T == null || T.Field() != FieldName)
                    {
                        break;
                    }

                    Terms.Add(T.Text());
                }
                while (Enum.Next());

            }
            finally
            {
                // Close the reader, including one taken from the writer
                if (Reader != null)
                {
                    Reader.Flush();
                    Reader.Close();
                    Reader.Dispose();
                }            
            }

            return Terms;
        }

        /// <summary>
        /// Returns list of indexed fields
        /// </summary>
        public IList<string> IndexedFields(IndexReader.FieldOption FieldOption)
        {
            IndexReader Reader = null;

            try
            {
                if (this.Writer != null)
                {
                    Reader = Writer.GetReader();
                }
                else
                {
                    if (!IndexReader.IndexExists(Directory))
                    {
                        // Returns null, not an empty list, when no index exists, unlike the other
                        // read methods.
                        return null;
                    }

                    Reader = IndexReader.Open(Directory, true);
                }

                return Reader.GetFieldNames(FieldOption).ToList();
            }
            finally
            {
                // Close the reader, including one taken from the writer
                if (Reader != null)
                {
                    Reader.Flush();
                    Reader.Close();
                    Reader.Dispose();
                }
            }
        }
    }
}

// Stand-in for Lucene.Net 2.9's Lucene.Net.Index.IndexWriter: adds and deletes documents through a Lucene.Net 4.8
// index writer. Nothing is visible to readers opened from the directory until Commit (or Close) writes a commit;
// Rollback drops everything since the last commit and closes the writer.
extern alias Lucene48;

using System;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using Lucene.Net.Store;
using I48 = Lucene48::Lucene.Net.Index;

namespace Lucene.Net.Index
{
    public class IndexWriter : IDisposable
    {
        /// <summary>
        /// How many tokens of a field are indexed; the rest of the field is dropped.
        /// </summary>
        public sealed class MaxFieldLength
        {
            public static readonly MaxFieldLength LIMITED = new MaxFieldLength(10000);

            internal readonly int Limit;

            private MaxFieldLength(int Limit)
            {
                this.Limit = Limit;
            }
        }

        private readonly I48.IndexWriter Inner;
        // Near-real-time readers handed out by GetReader; they are closed with the writer.
        private readonly List<IndexReader> Readers = new List<IndexReader>();

        /// <summary>
        /// With create true a new, empty index replaces whatever is in the directory; otherwise the existing
        /// index is opened (and must exist).
        /// </summary>
        public IndexWriter(FSDirectory d, Analyzer a, bool create, MaxFieldLength mfl)
        {
            var analyzer = new Lucene48::Lucene.Net.Analysis.Miscellaneous.LimitTokenCountAnalyzer(a.Lucene48, mfl.Limit);
            var config = new I48.IndexWriterConfig(Lucene48::Lucene.Net.Util.LuceneVersion.LUCENE_48, analyzer)
            {
                OpenMode = create ? I48.OpenMode.CREATE : I48.OpenMode.APPEND
            };
            Inner = new I48.IndexWriter(d.Inner, config);
        }

        public void AddDocument(Document doc)
        {
            Inner.AddDocument(doc.Inner);
        }

        /// <summary>
        /// Deletes every document that contains any of the terms.
        /// </summary>
        public void DeleteDocuments(Term[] terms)
        {
            Inner.DeleteDocuments(terms.Select(Term => Term.ToLucene48()).ToArray());
        }

        public void DeleteDocuments(Query query)
        {
            Inner.DeleteDocuments(query.Inner);
        }

        public void DeleteAll()
        {
            Inner.DeleteAll();
        }

        /// <summary>
        /// Merges the index down to at most maxNumSegments segments; with doWait false it returns while the
        /// merges run on.
        /// </summary>
        public void Optimize(int maxNumSegments, bool doWait)
        {
            Inner.ForceMerge(maxNumSegments, doWait);
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            CloseReaders();
            Inner.Rollback();
        }

        /// <summary>
        /// A reader that sees the documents added and deleted so far, committed or not.
        /// </summary>
        public IndexReader GetReader()
        {
            var reader = new IndexReader(I48.DirectoryReader.Open(Inner, true));
            Readers.Add(reader);
            return reader;
        }

        /// <summary>
        /// Commits what is pending and closes the writer; after Rollback it does nothing.
        /// </summary>
        public void Close()
        {
            CloseReaders();
            Inner.Dispose();
        }

        public void Dispose()
        {
            Close();
        }

        private void CloseReaders()
        {
            foreach (var reader in Readers)
            {
                reader.Dispose();
            }
            Readers.Clear();
        }
    }
}

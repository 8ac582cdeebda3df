// Stand-in for Lucene.Net 2.9's Lucene.Net.Search.IndexSearcher, TopDocs and ScoreDoc, searching with a
// Lucene.Net 4.8 index searcher.
extern alias Lucene48;

using System;
using System.Linq;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using S48 = Lucene48::Lucene.Net.Search;

namespace Lucene.Net.Search
{
    public class IndexSearcher : IDisposable
    {
        private readonly IndexReader Reader;
        private readonly S48.IndexSearcher Inner;

        public IndexSearcher(IndexReader r)
        {
            Reader = r;
            Inner = new S48.IndexSearcher(r.Inner);
        }

        /// <summary>
        /// The best n matches, highest score first.
        /// </summary>
        public TopDocs Search(Query query, int n)
        {
            return new TopDocs(Inner.Search(query.Inner, n));
        }

        public Document Doc(int i, FieldSelector fieldSelector)
        {
            return Reader.Document(i, fieldSelector);
        }

        /// <summary>
        /// A searcher made on a reader leaves the reader open; its owner closes it.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public class TopDocs
    {
        public ScoreDoc[] ScoreDocs { get; private set; }

        internal TopDocs(S48.TopDocs Inner)
        {
            ScoreDocs = Inner.ScoreDocs.Select(Hit => new ScoreDoc(Hit.Doc)).ToArray();
        }
    }

    public class ScoreDoc
    {
        /// <summary>
        /// The document number in the searched reader.
        /// </summary>
        public int doc;

        internal ScoreDoc(int doc)
        {
            this.doc = doc;
        }
    }
}

// Stand-in for Lucene.Net 2.9's Lucene.Net.QueryParsers.QueryParser and MultiFieldQueryParser, parsing with
// Lucene.Net 4.8's classic query parser (same syntax: +, -, field:term, term*, "phrases", [a TO b], \ escapes).
// Terms are analysed by the analyser for their field; prefix and wildcard terms are lower-cased, not analysed.
extern alias Lucene48;

using Lucene.Net.Analysis;
using Lucene.Net.Search;
using Lucene.Net.Util;
using C48 = Lucene48::Lucene.Net.QueryParsers.Classic;

namespace Lucene.Net.QueryParsers
{
    public class QueryParser
    {
        private readonly C48.QueryParser Inner;

        /// <summary>
        /// Terms without a field name go to field f.
        /// </summary>
        public QueryParser(Version matchVersion, string f, Analyzer a)
            : this(new C48.QueryParser(matchVersion.ToLucene48(), f, a.Lucene48))
        {
        }

        internal QueryParser(C48.QueryParser Inner)
        {
            this.Inner = Inner;
        }

        /// <summary>
        /// Throws Lucene.Net 4.8's ParseException on bad syntax.
        /// </summary>
        public Query Parse(string query)
        {
            return new ParsedQuery(Inner.Parse(query));
        }
    }

    /// <summary>
    /// Terms without a field name are looked for in each of the fields.
    /// </summary>
    public class MultiFieldQueryParser : QueryParser
    {
        public MultiFieldQueryParser(Version matchVersion, string[] fields, Analyzer analyzer)
            : base(new C48.MultiFieldQueryParser(matchVersion.ToLucene48(), fields, analyzer.Lucene48))
        {
        }
    }
}

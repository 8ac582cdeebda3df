// Stand-in for Lucene.Net 2.9's Lucene.Net.Analysis.Standard.StandardAnalyzer: the standard tokenizer, the standard
// filter, lower-casing and the English stop words, built from Lucene.Net 4.8's tokenizer and filters.
extern alias Lucene48;

using System.IO;
using Lucene.Net.Util;
using L48 = Lucene48::Lucene.Net.Analysis;

namespace Lucene.Net.Analysis.Standard
{
    public class StandardAnalyzer : Analyzer
    {
        private readonly Lucene48::Lucene.Net.Util.LuceneVersion MatchVersion;

        public StandardAnalyzer(Version matchVersion)
        {
            MatchVersion = matchVersion.ToLucene48();
        }

        public override TokenStream TokenStream(string fieldName, TextReader reader)
        {
            var source = new L48.Standard.StandardTokenizer(MatchVersion, reader);
            L48.TokenStream sink = new L48.Standard.StandardFilter(MatchVersion, source);
            sink = new L48.Core.LowerCaseFilter(MatchVersion, sink);
            sink = new L48.Core.StopFilter(MatchVersion, sink, L48.Standard.StandardAnalyzer.STOP_WORDS_SET);
            return new TokenStream(source, sink);
        }
    }
}

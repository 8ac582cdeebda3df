// Stand-in for Lucene.Net 2.9's Lucene.Net.Analysis.Analyzer, TokenStream and KeywordAnalyzer.
// An analyser names, per field, the token stream to use; the tokenizers and filters are Lucene.Net 4.8's,
// and a 4.8 analyser built from this one does the work for the index writer and the query parsers.
extern alias Lucene48;

using System.IO;
using L48 = Lucene48::Lucene.Net.Analysis;

namespace Lucene.Net.Analysis
{
    public abstract class Analyzer
    {
        private L48.Analyzer mLucene48;

        /// <summary>
        /// Returns the token stream that splits the text of the reader for the named field.
        /// </summary>
        public abstract TokenStream TokenStream(string fieldName, TextReader reader);

        /// <summary>
        /// The 4.8 analyser that asks this one for each field's token stream.
        /// </summary>
        internal L48.Analyzer Lucene48
        {
            get
            {
                if (mLucene48 == null)
                {
                    mLucene48 = new Bridge(this);
                }
                return mLucene48;
            }
        }

        private sealed class Bridge : L48.Analyzer
        {
            private readonly Analyzer Outer;

            public Bridge(Analyzer Outer) : base(PER_FIELD_REUSE_STRATEGY)
            {
                this.Outer = Outer;
            }

            protected override L48.TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
            {
                TokenStream stream = Outer.TokenStream(fieldName, reader);
                return new L48.TokenStreamComponents(stream.Source, stream.Sink);
            }
        }
    }

    /// <summary>
    /// A tokenizer and the filters after it, as Lucene.Net 4.8 objects.
    /// </summary>
    public sealed class TokenStream
    {
        internal readonly L48.Tokenizer Source;
        internal readonly L48.TokenStream Sink;

        internal TokenStream(L48.Tokenizer Source, L48.TokenStream Sink)
        {
            this.Source = Source;
            this.Sink = Sink;
        }
    }

    /// <summary>
    /// The whole text of a field is one token, unchanged (no split, no lower-casing).
    /// </summary>
    public class KeywordAnalyzer : Analyzer
    {
        public override TokenStream TokenStream(string fieldName, TextReader reader)
        {
            var source = new Lucene48::Lucene.Net.Analysis.Core.KeywordTokenizer(reader);
            return new TokenStream(source, source);
        }
    }
}

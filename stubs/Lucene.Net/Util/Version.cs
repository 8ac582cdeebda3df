// Stand-in for Lucene.Net 2.9's Lucene.Net.Util.Version (the match version passed to analysers and query parsers).
// Lucene.Net 4.8 has no 2.9 version; its 3.0 one keeps the same analysis grammar and parser defaults.
extern alias Lucene48;

namespace Lucene.Net.Util
{
    public enum Version
    {
        LUCENE_29
    }

    internal static class VersionExtensions
    {
        internal static Lucene48::Lucene.Net.Util.LuceneVersion ToLucene48(this Version Version)
        {
            return Lucene48::Lucene.Net.Util.LuceneVersion.LUCENE_30;
        }
    }
}

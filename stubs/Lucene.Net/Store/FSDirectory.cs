// Stand-in for Lucene.Net 2.9's Lucene.Net.Store.FSDirectory: an index folder on disk, opened by Lucene.Net 4.8.
extern alias Lucene48;

using System;
using System.IO;
using S48 = Lucene48::Lucene.Net.Store;

namespace Lucene.Net.Store
{
    public class FSDirectory : IDisposable
    {
        internal readonly S48.FSDirectory Inner;

        private FSDirectory(S48.FSDirectory Inner)
        {
            this.Inner = Inner;
        }

        /// <summary>
        /// Opens the folder; nothing is written to it until an index writer is made on it.
        /// </summary>
        public static FSDirectory Open(DirectoryInfo path)
        {
            return new FSDirectory(S48.FSDirectory.Open(path));
        }

        public void Close()
        {
            Inner.Dispose();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}

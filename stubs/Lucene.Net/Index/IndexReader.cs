// Stand-in for Lucene.Net 2.9's Lucene.Net.Index.IndexReader and TermEnum: a point-in-time view of an index,
// read through a Lucene.Net 4.8 directory reader.
extern alias Lucene48;

using System;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Documents;
using Lucene.Net.Store;
using I48 = Lucene48::Lucene.Net.Index;

namespace Lucene.Net.Index
{
    public class IndexReader : IDisposable
    {
        public enum FieldOption
        {
            INDEXED
        }

        internal readonly I48.IndexReader Inner;
        private Lucene48::Lucene.Net.Util.IBits mLiveDocs;
        private bool mLiveDocsRead;

        internal IndexReader(I48.IndexReader Inner)
        {
            this.Inner = Inner;
        }

        public static bool IndexExists(FSDirectory directory)
        {
            return I48.DirectoryReader.IndexExists(directory.Inner);
        }

        /// <summary>
        /// Opens the last commit of the index; 4.8 readers are always read-only.
        /// </summary>
        public static IndexReader Open(FSDirectory directory, bool readOnly)
        {
            return new IndexReader(I48.DirectoryReader.Open(directory.Inner));
        }

        /// <summary>
        /// One more than the largest document number, deleted documents included.
        /// </summary>
        public int MaxDoc()
        {
            return Inner.MaxDoc;
        }

        /// <summary>
        /// The number of documents that are not deleted.
        /// </summary>
        public int NumDocs()
        {
            return Inner.NumDocs;
        }

        public bool IsDeleted(int n)
        {
            if (!mLiveDocsRead)
            {
                mLiveDocs = I48.MultiFields.GetLiveDocs(Inner);
                mLiveDocsRead = true;
            }
            return mLiveDocs != null && !mLiveDocs.Get(n);
        }

        /// <summary>
        /// The stored fields of document n; with a selector only the fields it names.
        /// </summary>
        public Document Document(int n, FieldSelector fieldSelector)
        {
            if (fieldSelector == null)
            {
                return new Document(Inner.Document(n));
            }
            return new Document(Inner.Document(n, fieldSelector.Fields));
        }

        public ICollection<string> GetFieldNames(FieldOption fldOption)
        {
            return I48.MultiFields.GetMergedFieldInfos(Inner)
                .Where(Info => Info.IsIndexed)
                .Select(Info => Info.Name)
                .ToList();
        }

        /// <summary>
        /// The terms of the index in field then text order, starting at the first term at or after t.
        /// </summary>
        public TermEnum Terms(Term t)
        {
            return new TermEnum(Inner, t);
        }

        /// <summary>
        /// A read-only reader has no changes to write.
        /// </summary>
        public void Flush()
        {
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

    public class TermEnum
    {
        private readonly I48.Fields Fields;
        private readonly List<string> FieldNames;
        private int FieldIndex = -1;
        private I48.TermsEnum Enum;
        private Term mTerm;

        internal TermEnum(I48.IndexReader Reader, Term Start)
        {
            Fields = I48.MultiFields.GetFields(Reader);
            FieldNames = Fields == null ? new List<string>() : Fields
                .Where(Name => string.CompareOrdinal(Name, Start.Field()) >= 0)
                .OrderBy(Name => Name, StringComparer.Ordinal)
                .ToList();

            if (NextField() && FieldNames[FieldIndex] == Start.Field())
            {
                if (Enum.SeekCeil(new Lucene48::Lucene.Net.Util.BytesRef(Start.Text())) != I48.TermsEnum.SeekStatus.END)
                {
                    mTerm = new Term(FieldNames[FieldIndex], Enum.Term.Utf8ToString());
                    return;
                }
                NextField();
            }
            Next();
        }

        private bool NextField()
        {
            while (++FieldIndex < FieldNames.Count)
            {
                var terms = Fields.GetTerms(FieldNames[FieldIndex]);
                if (terms != null)
                {
                    Enum = terms.GetEnumerator();
                    return true;
                }
            }
            Enum = null;
            return false;
        }

        /// <summary>
        /// The current term, or null past the last one.
        /// </summary>
        public Term Term()
        {
            return mTerm;
        }

        public bool Next()
        {
            while (Enum != null)
            {
                if (Enum.MoveNext())
                {
                    mTerm = new Term(FieldNames[FieldIndex], Enum.Term.Utf8ToString());
                    return true;
                }
                NextField();
            }
            mTerm = null;
            return false;
        }
    }
}

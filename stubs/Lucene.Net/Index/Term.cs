// Stand-in for Lucene.Net 2.9's Lucene.Net.Index.Term: a field name and a term text.
extern alias Lucene48;

namespace Lucene.Net.Index
{
    public sealed class Term
    {
        private readonly string mField;
        private readonly string mText;

        public Term(string fld, string txt)
        {
            mField = fld;
            mText = txt;
        }

        /// <summary>
        /// The term with an empty text, the first of its field.
        /// </summary>
        public Term(string fld) : this(fld, "")
        {
        }

        public string Field()
        {
            return mField;
        }

        public string Text()
        {
            return mText;
        }

        internal Lucene48::Lucene.Net.Index.Term ToLucene48()
        {
            return new Lucene48::Lucene.Net.Index.Term(mField, mText);
        }
    }
}

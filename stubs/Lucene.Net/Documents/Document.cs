// Stand-in for Lucene.Net 2.9's Lucene.Net.Documents.Document, Field, FieldSelector and MapFieldSelector,
// holding Lucene.Net 4.8 documents and fields.
extern alias Lucene48;

using System.Collections.Generic;
using D48 = Lucene48::Lucene.Net.Documents;

namespace Lucene.Net.Documents
{
    public sealed class Document
    {
        internal readonly D48.Document Inner;

        public Document() : this(new D48.Document())
        {
        }

        internal Document(D48.Document Inner)
        {
            this.Inner = Inner;
        }

        public void Add(Field field)
        {
            Inner.Add(field.Inner);
        }

        /// <summary>
        /// The value of the first field of that name, or null when the document has none (or it was not
        /// loaded).
        /// </summary>
        public string Get(string name)
        {
            return Inner.Get(name);
        }
    }

    public sealed class Field
    {
        public enum Store
        {
            YES
        }

        /// <summary>
        /// NO: stored only; ANALYZED: split into terms by the analyser; NOT_ANALYZED: the whole value is one term.
        /// </summary>
        public enum Index
        {
            NO,
            ANALYZED,
            NOT_ANALYZED
        }

        internal readonly D48.Field Inner;

        public Field(string name, string value, Store store, Index index)
        {
            var type = new D48.FieldType
            {
                IsStored = store == Store.YES,
                IsIndexed = index != Index.NO,
                IsTokenized = index == Index.ANALYZED
            };
            type.Freeze();
            Inner = new D48.Field(name, value, type);
        }
    }

    public abstract class FieldSelector
    {
        internal abstract ISet<string> Fields { get; }

        internal FieldSelector()
        {
        }
    }

    /// <summary>
    /// Loads only the named stored fields of a document.
    /// </summary>
    public class MapFieldSelector : FieldSelector
    {
        private readonly ISet<string> mFields;

        internal override ISet<string> Fields { get { return mFields; } }

        public MapFieldSelector(string[] fields)
        {
            mFields = new HashSet<string>(fields);
        }
    }
}

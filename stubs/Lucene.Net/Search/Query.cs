// Stand-in for Lucene.Net 2.9's Lucene.Net.Search.Query, BooleanQuery, BooleanClause, TermQuery, PhraseQuery,
// PrefixQuery and TermRangeQuery, each holding the Lucene.Net 4.8 query it builds.
extern alias Lucene48;

using Lucene.Net.Index;
using S48 = Lucene48::Lucene.Net.Search;

namespace Lucene.Net.Search
{
    public abstract class Query
    {
        internal readonly S48.Query Inner;

        internal Query(S48.Query Inner)
        {
            this.Inner = Inner;
        }

        public override string ToString()
        {
            return Inner.ToString();
        }
    }

    /// <summary>
    /// A query made by a query parser.
    /// </summary>
    internal sealed class ParsedQuery : Query
    {
        internal ParsedQuery(S48.Query Inner) : base(Inner)
        {
        }
    }

    public class BooleanClause
    {
        public enum Occur
        {
            MUST,
            SHOULD
        }

        internal readonly Query Query;
        internal readonly Occur Occurs;

        public BooleanClause(Query query, Occur occur)
        {
            Query = query;
            Occurs = occur;
        }

        internal static S48.Occur ToLucene48(Occur Occur)
        {
            return Occur == Occur.MUST ? S48.Occur.MUST : S48.Occur.SHOULD;
        }
    }

    /// <summary>
    /// Matches documents that match every MUST clause and, when it has no MUST clause, at least one SHOULD
    /// clause.
    /// </summary>
    public class BooleanQuery : Query
    {
        public BooleanQuery() : base(new S48.BooleanQuery())
        {
        }

        public void Add(BooleanClause clause)
        {
            Add(clause.Query, clause.Occurs);
        }

        public void Add(Query query, BooleanClause.Occur occur)
        {
            ((S48.BooleanQuery)Inner).Add(query.Inner, BooleanClause.ToLucene48(occur));
        }
    }

    public class TermQuery : Query
    {
        public TermQuery(Term t) : base(new S48.TermQuery(t.ToLucene48()))
        {
        }
    }

    /// <summary>
    /// Matches the terms added, in that order at consecutive positions.
    /// </summary>
    public class PhraseQuery : Query
    {
        public PhraseQuery() : base(new S48.PhraseQuery())
        {
        }

        public void Add(Term term)
        {
            ((S48.PhraseQuery)Inner).Add(term.ToLucene48());
        }
    }

    public class PrefixQuery : Query
    {
        public PrefixQuery(Term prefix) : base(new S48.PrefixQuery(prefix.ToLucene48()))
        {
        }
    }

    /// <summary>
    /// Matches the terms of the field that sort between lowerTerm and upperTerm (as text).
    /// </summary>
    public class TermRangeQuery : Query
    {
        public TermRangeQuery(string field, string lowerTerm, string upperTerm, bool includeLower, bool includeUpper)
            : base(S48.TermRangeQuery.NewStringRange(field, lowerTerm, upperTerm, includeLower, includeUpper))
        {
        }
    }
}

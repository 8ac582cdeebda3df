/*
 * Reads, searches and maintains card records stored as documents in a Lucene index, turning each
 * matching document into a Card.Base. Every reading method opens its own reader: from the
 * inherited Writer when one is open, otherwise a read-only reader on the Directory, and it closes
 * that reader before returning. The many Cards, Card and task queries build Lucene Query objects
 * or query strings and funnel them into a few core methods. Those methods load either every stored
 * field or only the fields named in Fields, and they flag partially loaded cards as stubs. Writes
 * go through the inherited Add and Delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Util;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralsalio
{
	/// <summary>
	/// Inherits Writer, Directory, Analyzer, Add, Delete, Documents, AllDocuments and Terms from
	/// LuceneIndex. Setting Analyzer here means every parsed query string in this class is analysed
	/// by CardsIndexAnalyser.
	/// </summary>
	public class CardsIndex : LuceneIndex
	{
		public CardsIndex()
		{
			Analyzer = new Analyser.CardsIndexAnalyser();
		}
		#region Generation
		/// <summary>
		/// Converts documents one to one and in order, without changing the IsStub flag the way the
		/// reader-based methods do.
		/// </summary>
		protected IList<Card.Base> DocumentsToCards(IList<Document> Documents)
		{
			List<Card.Base> cards = new List<Card.Base>();
			for (int n = 0; n < Documents.Count; n++)
			{
				cards.Add(Ralsalio.Card.Base.DocumentToCard(Documents[n]));
			}

			return cards;
		}
		public IList<Card.Base> AllCards()
		{
			return AllCards(null);
		}
		/// <summary>
		/// Scans every live document rather than running a query, so a null Fields loads every
		/// stored field. A non-null Fields loads only the named fields through MapFieldSelector.
		/// </summary>
		public IList<Card.Base> AllCards(string[] Fields)
		{
			FieldSelector selector = null;
			if (Fields != null)
			{
				selector = new MapFieldSelector(Fields);
			}

			List<Card.Base> cards = new List<Card.Base>();

			IndexReader reader = null;
			try
			{
				// A reader taken from an open Writer is near-real-time and sees uncommitted
				// changes; the finally block closes it as it does a reader opened from the
				// Directory.
				if (Writer != null)
				{
					reader = Writer.GetReader();
				}
				else
				{
					// An index that has never been written returns an empty list instead of
					// failing to open.
					if (!IndexReader.IndexExists(Directory))
					{
						return cards;
					}
					reader = IndexReader.Open(Directory, true);
				}

				// Documents are read by position 0..MaxDoc-1; deleted slots are skipped.
				int N = reader.MaxDoc();
				Document document = null;
				Card.Base card = null;
				for (int n = 0; n < N; n++)
				{
					if (reader.IsDeleted(n))
					{
						continue;
					}
					document = reader.Document(n, selector);
					card = Ralsalio.Card.Base.DocumentToCard(document);
					// A card already marked as a stub stays one. Otherwise it becomes a stub only
					// when Fields limited the loaded fields, so a caller never mistakes a partial
					// card for a full one.
					if (!card.Audit.IsStub)
					{
						card.Audit.IsStub = (Fields != null);
					}
					cards.Add(card);
				}
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}

			return cards;
		}
		public IList<Card.Base> Cards(string SearchField, string QueryString)
		{
			return Cards(SearchField, QueryString, null);
		}
		/// <summary>
		/// Parses QueryString with the class Analyzer, with SearchField as the default field for
		/// terms that name no field. Results come back in Lucene score order, highest first.
		/// </summary>
		public IList<Card.Base> Cards(string SearchField, string QueryString, string[] Fields)
		{
			if (SearchField == null)
			{
				throw new ArgumentException("SearchField parameter cannot be an empty string");
			}
			if (QueryString == null)
			{
				throw new ArgumentNullException("QueryString");
			}
			if (QueryString == "")
			{
				throw new ArgumentException("QueryString parameter cannot be an empty string");
			}

			FieldSelector selector = null;
			if (Fields != null)
			{
				selector = new MapFieldSelector(Fields);
			}

			List<Card.Base> cards = new List<Card.Base>();
			IndexReader reader = null;
			IndexSearcher searcher = null;

			try
			{
				if (Writer != null)
				{
					reader = Writer.GetReader();
				}
				else
				{
					if (!IndexReader.IndexExists(Directory))
					{
						return cards;
					}
					reader = IndexReader.Open(Directory, true);
				}

				// An index that exists but holds no documents, deleted ones included, returns an
				// empty list before a searcher is built.
				if (reader.MaxDoc() <= 0)
				{
					return cards;
				}

				searcher = new IndexSearcher(reader);
				QueryParser queryParser = new QueryParser(Lucene.Net.Util.Version.LUCENE_29, SearchField, Analyzer);
				Query query = queryParser.Parse(QueryString);
				// Asking for MaxDoc hits means every match is returned, since no more documents
				// than MaxDoc can match.
				TopDocs hits = searcher.Search(query, reader.MaxDoc());

				Document document = null;
				Card.Base card;
				foreach (ScoreDoc match in hits.ScoreDocs)
				{
					document = searcher.Doc(match.doc, selector);
					card = Ralsalio.Card.Base.DocumentToCard(document);
					if (!card.Audit.IsStub)
					{
						card.Audit.IsStub = (Fields != null);
					}
					cards.Add(card);
				}
			}
			finally
			{
				if (searcher != null)
				{
					searcher.Close();
					searcher.Dispose();
				}
				if (reader != null)
				{
					reader.Flush();
					reader.Close();
					reader.Dispose();
				}
			}

			return cards;
		}
		public IList<Card.Base> Cards(Query Query)
		{
			return Cards(Query, null);
		}
		/// <summary>
		/// Core search used by most of the query methods below. It runs an already built Query,
		/// then applies the same field selection and stub marking as AllCards.
		/// </summary>
		public IList<Card.Base> Cards(Query Query, string[] Fields)
		{
			if (Query == null)
			{
				throw new ArgumentNullException("Query");
			}

			FieldSelector selector = null;
			if (Fields != null)
			{
				selector = new MapFieldSelector(Fields);
			}

			List<Card.Base> cards = new List<Card.Base>();
			IndexReader reader = null;
			IndexSearcher searcher = null;

			try
			{
				if (Writer != null)
				{
					reader = Writer.GetReader();
				}
				else
				{
					if (!IndexReader.IndexExists(Directory))
					{
						return cards;
					}
					reader = IndexReader.Open(Directory, true);
				}

				if (reader.MaxDoc() <= 0)
				{
					return cards;
				}

				searcher = new IndexSearcher(reader);
				TopDocs hits = searcher.Search(Query, reader.MaxDoc());

				Document document = null;
				Card.Base card = null;
				foreach (ScoreDoc match in hits.ScoreDocs)
				{
					document = searcher.Doc(match.doc, selector);
					card = Ralsalio.Card.Base.DocumentToCard(document);
					if (!card.Audit.IsStub)
					{
						card.Audit.IsStub = (Fields != null);
					}
					cards.Add(card);
				}
			}
			finally
			{
				if (searcher != null)
				{
					searcher.Close();
					searcher.Dispose();
				}
				if (reader != null)
				{
					reader.Flush();
					reader.Close();
					reader.Dispose();
				}
			}

			return cards;
		}
		public IList<Card.Base> CardsFullText(string FullText)
		{
			return CardsFullText(FullText, null);
		}
		/// <summary>
		/// Full-text search across every indexed field. This is where FullText sends the query
		/// string it builds.
		/// </summary>
		public IList<Card.Base> CardsFullText(string FullText, string[] Fields)
		{
			if (FullText == null)
			{
				throw new ArgumentNullException("FullText");
			}
			if (FullText == "")
			{
				throw new ArgumentException("FullText parameter cannot be an empty string");
			}

			FieldSelector selector = null;
			if (Fields != null)
			{
				selector = new MapFieldSelector(Fields);
			}

			List<Card.Base> cards = new List<Card.Base>();
			IndexReader reader = null;
			IndexSearcher searcher = null;

			try
			{
				if (Writer != null)
				{
					reader = Writer.GetReader();
				}
				else
				{
					if (!IndexReader.IndexExists(Directory))
					{
						return cards;
					}
					reader = IndexReader.Open(Directory, true);
				}

				if (reader.MaxDoc() <= 0)
				{
					return cards;
				}

				searcher = new IndexSearcher(reader);
				// The field list is read from the index on each call, so fields added by newly
				// written documents are searched without any code change.
				string[] fields = reader.GetFieldNames(IndexReader.FieldOption.INDEXED).ToArray();
				// A term with no field prefix is expanded across all indexed fields, while terms
				// written as Field:value stay on their own field.
				MultiFieldQueryParser queryParser = new MultiFieldQueryParser(Lucene.Net.Util.Version.LUCENE_29, fields, Analyzer);
				Query query = queryParser.Parse(FullText);
				TopDocs hits = searcher.Search(query, reader.MaxDoc());

				Document document = null;
				Card.Base card = null;
				foreach (ScoreDoc match in hits.ScoreDocs)
				{
					document = searcher.Doc(match.doc, selector);
					card = Ralsalio.Card.Base.DocumentToCard(document);
					document = null;

					if (!card.Audit.IsStub)
					{
						card.Audit.IsStub = (Fields != null);
					}
					cards.Add(card);
				}
			}
			finally
			{
				if (searcher != null)
				{
					searcher.Close();
					searcher.Dispose();
				}
				if (reader != null)
				{
					reader.Flush();
					reader.Close();
					reader.Dispose();
				}
			}

			return cards;
		}
		public IList<Card.Base> FullText(string QueryString, Card.CardType CardType, Card.CardOwnership CardOwnership, Card.TaskStatus TaskStatus, bool LatestOnly)
		{
			return FullText(QueryString, CardType, CardOwnership, TaskStatus, LatestOnly, null);
		}
		/// <summary>
		/// Builds a query string from the user text plus filter clauses and passes it to
		/// CardsFullText. For example, "smith" with Business, ownership Both, no task flags and
		/// LatestOnly set becomes "+smith* +CardTypeSequence:2* +Audit.IsLatest:True
		/// +Audit.IsStub:False".
		/// </summary>
		public IList<Card.Base> FullText(string QueryString, Card.CardType CardType, Card.CardOwnership CardOwnership, Card.TaskStatus TaskStatus, bool LatestOnly, string[] Fields)
		{
			if (QueryString == null)
			{
				throw new ArgumentNullException("QueryString");
			}

			StringBuilder builder = new StringBuilder();

			// The text counts as a single plain word only if it has no inner whitespace and none
			// of the query-parser operator or wildcard characters. Only such a word gets a
			// trailing "*" and is made required with "+". Any other text is passed through
			// untouched, so the user's own syntax applies.
			bool eligableForPrefixWildCard = (Enumerable.All(QueryString.Trim(), x => !char.IsWhiteSpace(x)) &&
			                                  !QueryString.Contains("+") &&
			                                  !QueryString.Contains("-") &&
			                                  !QueryString.Contains("&&") &&
			                                  !QueryString.Contains("||") &&
			                                  !QueryString.Contains("!") &&
			                                  !QueryString.Contains("(") && !QueryString.Contains(")") &&
			                                  !QueryString.Contains("{") && !QueryString.Contains("}") &&
			                                  !QueryString.Contains("[") && !QueryString.Contains("]") &&
			                                  !QueryString.Contains("^") &&
			                                  !QueryString.Contains("\"") &&
			                                  !QueryString.Contains("~") &&
			                                  !QueryString.Contains("*") && !QueryString.Contains("?") &&
			                                  !QueryString.Contains(":"));

			// An empty QueryString is eligible too and becomes "*", which the next check turns
			// into "no text clause", leaving only the filters.
			if (eligableForPrefixWildCard && !QueryString.EndsWith("*"))
			{
				QueryString = string.Format("{0}*", QueryString);
			}

			// Both "" and "*" land here. In that case no text clause is added and every card
			// passing the filters matches.
			bool allCards = QueryString.Trim() == "*";
			if (!allCards)
			{
				// Text that is not a plain word is added without "+", so its terms follow the
				// parser's default OR behaviour alongside the required filter clauses.
				builder.AppendFormat("{0}{1}", eligableForPrefixWildCard ? "+" : "", QueryString);
			}

			if (builder.Length > 0)
			{
				builder.Append(" ");
			}

			// Card types without a case here add no type clause at all, so those cards are not
			// filtered by type.
			switch (CardType)
			{
				// A leading "-" makes this a prohibited clause, excluding documents with that term
				// rather than requiring it.
				case Ralsalio.Card.CardType.Unknown:
					builder.Append("-CardTypeSequence:##");
					break;
				
				case Ralsalio.Card.CardType.Listing:
					builder.Append("+CardTypeSequence:1");
					break;
				case Ralsalio.Card.CardType.Division:
					builder.Append("+CardTypeSequence:11");
					break;
				case Ralsalio.Card.CardType.Department:
					builder.Append("+CardTypeSequence:12");
					break;

				// The trailing "*" makes this a prefix match on the sequence, whereas Listing,
				// Division and Department above match one exact term.
				case Ralsalio.Card.CardType.Business:
					builder.Append("+CardTypeSequence:2*");
					break;

				case Ralsalio.Card.CardType.Info:
					builder.Append("+CardTypeSequence:4*");
					break;

				case Ralsalio.Card.CardType.RealEstate:
					builder.Append("+CardTypeSequence:7*");
					break;
			}

			// The enum name from ToString is used as the term, and Both adds no ownership clause.
			if (CardOwnership != Ralsalio.Card.CardOwnership.Both)
			{
				if (builder.Length > 0)
				{
					builder.AppendFormat(" ");
				}
				builder.AppendFormat("+Audit.CardOwnership:{0}", CardOwnership.ToString());
			}

			// TaskStatus is tested as a set of flags. Each flag that is set adds its own required
			// clause, and the clauses are combined with AND.
			if ((TaskStatus & Ralsalio.Card.TaskStatus.Active) == Ralsalio.Card.TaskStatus.Active)
			{
				if (builder.Length > 0)
				{
					builder.Append(" ");
				}
				builder.Append("+Meta.Task.IsActive:True");
			}
			if ((TaskStatus & Ralsalio.Card.TaskStatus.Complete) == Ralsalio.Card.TaskStatus.Complete)
			{
				if (builder.Length > 0)
				{
					builder.Append(" ");
				}
				builder.Append("+Meta.Task.IsComplete:True");
			}
			if ((TaskStatus & Ralsalio.Card.TaskStatus.Incomplete) == Ralsalio.Card.TaskStatus.Incomplete)
			{
				if (builder.Length > 0)
				{
					builder.Append(" ");
				}
				builder.Append("+Meta.Task.IsComplete:False");
			}
			if (LatestOnly)
			{
				if (builder.Length > 0)
				{
					builder.Append(" ");
				}
				builder.Append("+Audit.IsLatest:True");
			}

			if (builder.Length > 0)
			{
				builder.Append(" ");
			}
			// Always added, so stub cards never appear in full-text results, and the query always
			// has at least one required clause.
			builder.Append("+Audit.IsStub:False");

			return CardsFullText(builder.ToString(), Fields);
		}
		#endregion

		#region Document Management
		/// <summary>
		/// Builds a card from Json, optionally attaches CardEx and Meta from their own JSON strings
		/// (null or empty strings are skipped), applies Audit, then indexes the result. The card is
		/// returned as built, not re-read from the index.
		/// </summary>
		public Card.Base Add(string Json, string ExJson, string MetaJson, Card.Audit Audit)
		{
			if (Json == null)
			{
				throw new ArgumentNullException("Json");
			}
			if (Json == "")
			{
				throw new ArgumentException("Json parameter cannot be an empty string");
			}
			if (Audit == null)
			{
				throw new ArgumentNullException("Audit");
			}

			Card.Base card = Ralsalio.Card.Base.JsonToCard(Json);

			if (!string.IsNullOrEmpty(ExJson))
			{
				JObject obj = JsonConvert.DeserializeObject(ExJson) as JObject;
				card.CardEx = new Card.CardEx(obj);
			}

			if (!string.IsNullOrEmpty(MetaJson))
			{
				JObject obj = JsonConvert.DeserializeObject(MetaJson) as JObject;
				card.Meta = new Card.Meta(obj);
			}

			card.Audit.Copy(Audit);

			Add(card.ToDocument());
			return card;
		}
		/// <summary>
		/// Deletes by ShortCode and CardId and then adds the new content. There is no single atomic
		/// step, so a failure in Add leaves the old card already deleted.
		/// </summary>
		public Card.Base Replace(string ShortCode, string CardId, string Json, string ExJson, string MetaJson, Card.Audit Audit)
		{
			if (!Delete(ShortCode, CardId))
			{
				return null;
			}
			return Add(Json, ExJson, MetaJson, Audit);
		}
		/// <summary>
		/// Removes every document matching both ShortCode and CardId, which takes in all stored
		/// versions of that card. The return value is true whenever no exception is thrown.
		/// </summary>
		public bool Delete(string ShortCode, string CardId)
		{
			if (ShortCode == null)
			{
				throw new ArgumentNullException("ShortCode");
			}
			if (ShortCode == "")
			{
				throw new ArgumentException("ShortCode parameter cannot be an empty string");
			}

			BooleanQuery booleanQuery = new BooleanQuery();
			booleanQuery.Add(new BooleanClause(new TermQuery(new Term("ShortCode", ShortCode)), BooleanClause.Occur.MUST));
			// A null CardId is searched as an empty term. Card(ShortCode, CardId) and
			// Cards(References) use the same rule, so all three address the same documents.
			booleanQuery.Add(new BooleanClause(new TermQuery(new Term("CardId", (CardId == null) ? "" : CardId)), BooleanClause.Occur.MUST));
			Delete(booleanQuery);

			return true;
		}
		/// <summary>
		/// Removes every document with this ShortCode, whatever its CardId or version.
		/// </summary>
		public bool DeleteCards(string ShortCode)
		{
			if (ShortCode == null)
			{
				throw new ArgumentNullException("ShortCode");
			}
			if (ShortCode == "")
			{
				throw new ArgumentException("ShortCode parameter cannot be an empty string");
			}

			BooleanQuery booleanQuery = new BooleanQuery();
			booleanQuery.Add(new BooleanClause(new TermQuery(new Term("ShortCode", ShortCode)), BooleanClause.Occur.MUST));
			Delete(booleanQuery);

			return true;
		}
		#endregion

		#region Query
		/// <summary>
		/// Returns the match with the largest CardVersion, or null when nothing matches. For
		/// versions 1, 3 and 2 it returns 3. On equal versions the first one found is kept, because
		/// the comparison is strict.
		/// </summary>
		public Card.Base RecentCard(string ShortCode)
		{
			if (ShortCode == null)
			{
				throw new ArgumentNullException("ShortCode");
			}
			if (ShortCode == "")
			{
				throw new ArgumentException("ShortCode parameter cannot be an empty string");
			}

			// A phrase query with one term matches the same documents as a TermQuery on that term.
			PhraseQuery query = new PhraseQuery();
			query.Add(new Term("ShortCode", ShortCode));

			IList<Card.Base> cards = Cards(query);
			Card.Base latest = null;
			foreach (Card.Base card in cards)
			{
				if (latest == null)
				{
					latest = card;
					continue;
				}

				if (card.CardVersion > latest.CardVersion)
				{
					latest = card;
				}
			}
			return latest;
		}
		/// <summary>
		/// Returns one card per ShortCode, the one with the highest CardVersion. The order of the
		/// returned list follows dictionary enumeration, not the order of ShortCodes.
		/// </summary>
		public IList<Card.Base> RecentCards(IList<string> ShortCodes)
		{
			foreach (string ShortCode in ShortCodes)
			{
				if (ShortCode == null)
				{
					throw new ArgumentNullException("ShortCode");
				}
				if (ShortCode == "")
				{
					throw new ArgumentException("ShortCode parameter cannot be an empty string");
				}
			}
			
			{
				// SHOULD clauses with no MUST clause mean a card matches any listed ShortCode. An
				// empty list gives a query with no clauses, which matches nothing.
				BooleanQuery query = new BooleanQuery();
				foreach (string ShortCode in ShortCodes)
				{
					query.Add(new BooleanClause(new TermQuery(new Term("ShortCode", ShortCode)), BooleanClause.Occur.SHOULD));
				}
				
				{
					// Cards whose ShortCode did not load are skipped when the dictionary is built.
					IList<Card.Base> cards = Cards(query);
					
					{ // generate a dict keyed on shortcode holding the card with the highest cardversion
						Dictionary<string, Card.Base> dict = new Dictionary<string, Card.Base>();
						foreach (Card.Base card in cards)
						{
							if (card.ShortCode != null)
							{
								if (!dict.Keys.Contains(card.ShortCode))
								{
									dict.Add(card.ShortCode, card);
								}
								else
								{
									if (card.CardVersion > dict[card.ShortCode].CardVersion)
									{
										dict[card.ShortCode] = card;
									}
								}
							}
						}
						
						{ // convert the dict to a list of cards
							List<Card.Base> ret = new List<Card.Base>();
							foreach (string key in dict.Keys)
							{
								ret.Add(dict[key]);
							}
							return ret;
						}
					}
				}
			}
		}
		/// <summary>
		/// Goes through the inherited Documents and DocumentsToCards instead of Cards, so IsStub is
		/// taken as stored and never set from field selection.
		/// </summary>
		public IList<Card.Base> CardsForShortCode(string ShortCode)
		{
			if (ShortCode == null)
			{
				throw new ArgumentNullException("ShortCode");
			}
			if (ShortCode == "")
			{
				throw new ArgumentException("ShortCode parameter cannot be an empty string");
			}

			BooleanQuery booleanQuery = new BooleanQuery();
			booleanQuery.Add(new BooleanClause(new TermQuery(new Term("ShortCode", ShortCode)), BooleanClause.Occur.MUST));
			IList<Document> docs = Documents(booleanQuery);
			return DocumentsToCards(docs);
		}
		/// <summary>
		/// Matches on CardId alone, across every ShortCode. If several documents match, the
		/// highest-scoring one is returned.
		/// </summary>
		public Card.Base Card(string CardId)
		{
			if (CardId == null)
			{
				throw new ArgumentNullException("CardId");
			}
			if (CardId == "")
			{
				throw new ArgumentException("CardId parameter cannot be an empty string");
			}

			BooleanQuery booleanQuery = new BooleanQuery();
			booleanQuery.Add(new BooleanClause(new TermQuery(new Term("CardId", CardId)), BooleanClause.Occur.MUST));

			IList<Card.Base> cards = Cards(booleanQuery);
			if (cards.Count > 0)
			{
				return cards[0];
			}

			return null;
		}
		public Card.Base Card(string ShortCode, string CardId)
		{
			return Card(ShortCode, CardId, null);
		}
		/// <summary>
		/// Matches ShortCode and CardId together. A non-null Fields gives a stub card holding only
		/// those fields.
		/// </summary>
		public Card.Base Card(string ShortCode, string CardId, string[] Fields)
		{
			if (ShortCode == null)
			{
				throw new ArgumentNullException("ShortCode");
			}
			if (ShortCode == "")
			{
				throw new ArgumentException("ShortCode parameter cannot be an empty string");
			}

			BooleanQuery booleanQuery = new BooleanQuery();
			booleanQuery.Add(new BooleanClause(new TermQuery(new Term("ShortCode", ShortCode)), BooleanClause.Occur.MUST));
			booleanQuery.Add(new BooleanClause(new TermQuery(new Term("CardId", (CardId == null) ? "" : CardId)), BooleanClause.Occur.MUST));

			IList<Card.Base> cards = Cards(booleanQuery, Fields);
			if (cards.Count > 0)
			{
				return cards[0];
			}

			return null;
		}
		public Card.Base CardVersion(string ShortCode, int Version)
		{
			return CardVersion(ShortCode, Version, null);
		}
		/// <summary>
		/// Finds a specific stored version of a card, or returns null when it is absent.
		/// </summary>
		public Card.Base CardVersion(string ShortCode, int Version, string[] Fields)
		{
			if (ShortCode == null)
			{
				throw new ArgumentNullException("ShortCode");
			}
			if (ShortCode == "")
			{
				throw new ArgumentException("ShortCode parameter cannot be an empty string");
			}

			BooleanQuery booleanQuery = new BooleanQuery();
			booleanQuery.Add(new BooleanClause(new TermQuery(new Term("ShortCode", ShortCode)), BooleanClause.Occur.MUST));
			// The version is matched as its decimal text, e.g. 3 becomes the term "3", so it must
			// equal the stored term exactly.
			booleanQuery.Add(new BooleanClause(new TermQuery(new Term("CardVersion", Version.ToString())), BooleanClause.Occur.MUST));

			IList<Card.Base> cards = Cards(booleanQuery, Fields);
			if (cards.Count > 0)
			{
				return cards[0];
			}

			return null;
		}
		/// <summary>
		/// Returns every document whose CardId equals any listed id, all versions included. Each id
		/// is checked before any query is built, so one bad id throws before anything is searched.
		/// </summary>
		public IList<Card.Base> Cards(IList<string> CardIds)
		{
			foreach (string CardId in CardIds)
			{
				if (CardId == null)
				{
					throw new ArgumentNullException("CardId");
				}
				if (CardId == "")
				{
					throw new ArgumentException("CardId parameter cannot be an empty string");
				}
			}
			
			{
				BooleanQuery query = new BooleanQuery();
				foreach (string CardId in CardIds)
				{
					query.Add(new BooleanClause(new TermQuery(new Term("CardId", CardId)), BooleanClause.Occur.SHOULD));
				}
				
				return Cards(query);
			}
		}
		public IList<Card.Base> Cards(IList<PrimaryKey> References)
		{
			return Cards(References, null);
		}
		/// <summary>
		/// Each PrimaryKey becomes a required ShortCode-and-CardId pair, and the pairs are OR'ed
		/// together, so a card matches when it equals any one reference.
		/// </summary>
		public IList<Card.Base> Cards(IList<PrimaryKey> References, string[] Fields)
		{
			foreach (PrimaryKey Reference in References)
			{
				if (Reference.ShortCode == null)
				{
					throw new ArgumentNullException("Reference.ShortCode");
				}
				if (Reference.ShortCode == "")
				{
					throw new ArgumentException("Reference.ShortCode parameter cannot be an empty string");
				}
			}
			
			{
				BooleanQuery query = new BooleanQuery();
				foreach (PrimaryKey Reference in References)
				{
					BooleanQuery keyQuery = new BooleanQuery();
					keyQuery.Add(new BooleanClause(new TermQuery(new Term("ShortCode", Reference.ShortCode)), BooleanClause.Occur.MUST));
					keyQuery.Add(new BooleanClause(new TermQuery(new Term("CardId", (Reference.CardId == null) ? "" : Reference.CardId)), BooleanClause.Occur.MUST));
					query.Add(new BooleanClause(keyQuery, BooleanClause.Occur.SHOULD));
				}
				
				return Cards(query, Fields);
			}
		}
		/// <summary>
		/// Matches the exact lower-case term "owned" in Audit.CardOwnership.
		/// </summary>
		public IList<Card.Base> OwnCards()
		{
			PhraseQuery query = new PhraseQuery();
			query.Add(new Term("Audit.CardOwnership", "owned"));

			return Cards(query);
		}
		#endregion
		#region Task
		/// <summary>
		/// A ShortCode and CardId pair. Cards(References) uses it as lookup input, and
		/// DistinctCards produces it as output.
		/// </summary>
		public class PrimaryKey
		{
			public string ShortCode { get; set; }
			public string CardId { get; set; }
		}
		public IList<Card.Base> Incompleted()
		{
			return Incompleted(null);
		}
		/// <summary>
		/// Latest versions whose task is not complete. The "True" and "False" terms are the same
		/// strings FullText puts in its query text.
		/// </summary>
		public IList<Card.Base> Incompleted(string[] Fields)
		{
			BooleanQuery query = new BooleanQuery();
			query.Add(new BooleanClause(new TermQuery(new Term("Audit.IsLatest", "True")), BooleanClause.Occur.MUST));
			query.Add(new BooleanClause(new TermQuery(new Term("Meta.Task.IsComplete", "False")), BooleanClause.Occur.MUST));
			return Cards(query, Fields);
		}
		public IList<Card.Base> Reminders(DateTime AsAt)
		{
			return Reminders(AsAt, null);
		}
		/// <summary>
		/// Latest, incomplete tasks whose reminder is due at or before the minute of AsAt.
		/// </summary>
		public IList<Card.Base> Reminders(DateTime AsAt, string[] Fields)
		{
			BooleanQuery query = new BooleanQuery();

			BooleanQuery subQueryReminder = new BooleanQuery();
			// Bounds use the fixed-width "yyyy-MM-ddTHH:mm" format, so sorting the text matches
			// sorting by time. Inside a range query "*" is a literal character. It sorts below the
			// digits and ':', so a stored term that starts with the AsAt minute and continues past
			// it lies above the upper bound and is not matched by this clause.
			subQueryReminder.Add(new BooleanClause(new TermRangeQuery("Meta.Task.Reminder", string.Format("{0}*", DateTime.MinValue.ToString("yyyy-MM-ddTHH:mm")), string.Format("{0}*", AsAt.ToString("yyyy-MM-ddTHH:mm")), true, true), BooleanClause.Occur.SHOULD));
			// Picks up the reminders in the AsAt minute that the range clause misses, by matching
			// every term that starts with that minute.
			subQueryReminder.Add(new BooleanClause(new PrefixQuery(new Term("Meta.Task.Reminder", AsAt.ToString("yyyy-MM-ddTHH:mm"))), BooleanClause.Occur.SHOULD));
			
			query.Add(subQueryReminder, BooleanClause.Occur.MUST);

			query.Add(new BooleanClause(new TermQuery(new Term("Audit.IsLatest", "True")), BooleanClause.Occur.MUST));
			query.Add(new BooleanClause(new TermQuery(new Term("Meta.Task.IsComplete", "False")), BooleanClause.Occur.MUST));
			return Cards(query, Fields);
		}
		public IList<Card.Base> Completed()
		{
			return Completed(null);
		}
		public IList<Card.Base> Completed(string[] Fields)
		{
			BooleanQuery query = new BooleanQuery();
			query.Add(new BooleanClause(new TermQuery(new Term("Audit.IsLatest", "True")), BooleanClause.Occur.MUST));
			query.Add(new BooleanClause(new TermQuery(new Term("Meta.Task.IsComplete", "True")), BooleanClause.Occur.MUST));
			return Cards(query, Fields);
		}
		#endregion

		#region Distinct
		public IList<string> DistinctMetaTags()
		{
			// Tag terms come straight from the index term list.
			return Terms("Meta.Tags").Select(Tag => Tag).Distinct().ToList();
		}
		public IList<string> DistinctCardIds()
		{
			IList<Document> Documents = AllDocuments(new string[]{"CardId"});
			return Documents.Where(Document => Document.Get("CardId") != null).Select(Document => Document.Get("CardId")).Distinct().ToList();
		}
		/// <summary>
		/// Adds one key per document returned by AllDocuments, without removing repeats. A card
		/// stored in several versions therefore appears several times, and a field that did not
		/// load is left null.
		/// </summary>
		public IList<PrimaryKey> DistinctCards()
		{
			IList<PrimaryKey> Keys = new List<PrimaryKey>();
			IList<Document> Documents = AllDocuments(new string[]{"ShortCode", "CardId"});
			foreach (Document Document in Documents)
			{
				Keys.Add(new PrimaryKey{ ShortCode = Document.Get("ShortCode"), CardId = Document.Get("CardId") });
			}
			return Keys;
		}
		public IList<string> DistinctShortCodes()
		{
			IList<Document> Documents = AllDocuments(new string[]{"ShortCode"});
			return Documents.Where(Document => Document.Get("ShortCode") != null).Select(Document => Document.Get("ShortCode")).Distinct().ToList();
		}
		public IList<Card.CardType> AllCardTypes()
		{
			IList<Document> Documents = AllDocuments(new string[]{"CardType"});
			// Documents without a CardType are dropped. A stored value is converted through
			// LuceneUtil.FieldEnumString with Unknown passed as the fallback, and repeated types
			// are then removed.
			return Documents.Where(Document => Document.Get("CardType") != null).Select(Document => (Card.CardType)LuceneUtil.FieldEnumString(Document.Get("CardType"), typeof(Card.CardType), Ralsalio.Card.CardType.Unknown)).Distinct().ToList();
		}
		public IList<Card.CardOwnership> AllCardOwnership()
		{
			IList<Document> Documents = AllDocuments(new string[]{"Audit.CardOwnership"});
			return Documents.Where(Document => Document.Get("Audit.CardOwnership") != null).Select(Document => (Card.CardOwnership)LuceneUtil.FieldEnumString(Document.Get("Audit.CardOwnership"), typeof(Card.CardOwnership), Ralsalio.Card.CardOwnership.None)).Distinct().ToList();
		}
		#endregion
	}
}

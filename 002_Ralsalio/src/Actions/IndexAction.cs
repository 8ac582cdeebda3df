/*
 * Brings the Lucene cards index in line with the cards database. GetCards reads cards from the
 * database and the matching documents from the index, for one card, one short code or everything.
 * It tags each card Update, Delete or Add and drops the cards that need no change. Index then runs
 * updates, deletes and adds in that order, and each pass changes the index and removes the handled
 * entries from the shared Cards list. The result is read back from the index for the keys that
 * were updated or added.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Ralsalio.Actions.Items;
using Ralsalio.Card;
using Ralsalio.Sql;
using Lucene.Net.Documents;
using NLog;
using Quartz;

namespace Ralsalio.Actions
{
	public class IndexAction
	{
		private Logger Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Stored fields read from each index document in GetCards to build the IndexedCard objects
		/// that are compared against database rows.
		/// </summary>
		private string[] Fields = new[]
		{
			"ShortCode", "CardId",
			"CardEx.ExId", "CardEx.Created",
			"Meta.MetaId", "Meta.Created",
			"Audit.FromFileSystem", "Audit.FromDownload", "Audit.FromAttachment",
			"Audit.IsContact", "Audit.IsLatest",
			"Audit.Built", "Audit.Downloaded", "Audit.JsonCreated", "Audit.UserVersion"
		};
		
		private bool Interrupted;
		/// <summary>
		/// Counts index changes across UpdateCards, DeleteCards and AddCards and is never reset, so
		/// Env.IndexCountThreshold caps their total. With a threshold of 100 and 60 updates,
		/// deletes stop after 40 more and no adds run.
		/// </summary>
		private int Processed;

		public IndexAction(RalsalioDatabase Database, CardsIndex CardsIndex, IList<IndexedCard> Cards)
		{
			this.Cards = Cards;
			this.Database = Database;
			this.CardsIndex = CardsIndex;
		}

		private RalsalioDatabase Database { get; set; }
		private CardsIndex CardsIndex { get; set; }
		/// <summary>
		/// When set before Index, the supplied list is used as the work list; when null, Index
		/// fills it through GetCards.
		/// </summary>
		public IList<IndexedCard> Cards { get; set; }
		
		private void GetCards(string ShortCode, string CardId)
		{
			// Both keys select one card, ShortCode alone selects all its cards, and no ShortCode
			// selects every card; a CardId without a ShortCode is ignored.
			using (var Cards = ShortCode is not null && CardId is not null ? Database.Card(ShortCode, CardId)
				: ShortCode is not null ? Database.Cards(ShortCode)
				: Database.Cards())
			{
				if (Cards is null || Cards.Reader is null)
				{
					Log.Warn("Error retrieving cards");
					throw new JobExecutionException("Error retrieving cards");
				}

				this.Cards = new List<IndexedCard>();
				if (Cards.Reader is not null)
					while (Cards.Reader.Read())
						this.Cards.Add(new IndexedCard(Cards));

				Cards.Close();

				IList<Document> IndexedCards = null;
				// The index query uses the same scope as the database query, so a card can only
				// look deleted when it falls inside the fetched range.
				if (ShortCode is not null && CardId is not null)
					IndexedCards = CardsIndex.Documents("", $"ShortCode:{ShortCode} CardId:{CardId}", Fields);
				else if (ShortCode is not null)
					IndexedCards = CardsIndex.Documents("", $"ShortCode:{ShortCode}", Fields);
				else
					IndexedCards = CardsIndex.AllDocuments(Fields);

				var MatchedCards = IndexedCards
				.Select(DocumentRow => new IndexedCard(DocumentRow))
				.ToList();

				// Order matters: Update and Add only tag cards whose Action is still null, so a
				// card marked Update is not also marked Add. The Delete entries appended to Cards
				// carry their own Action, so Add skips them.
				IdentifyCardsToUpdate(MatchedCards);
				IdentifyCardsToDelete(MatchedCards);
				IdentifyCardsToAdd(MatchedCards);

				// Cards still untagged need no change. They are copied to a list before removal,
				// because removing from Cards while the lazy Where enumerates it would throw.
				var RemoveCards = this.Cards.Where(Card => Card.Action is null);
				var RemoveCardsList = new List<IndexedCard>();
				foreach (var Card in RemoveCards)
					RemoveCardsList.Add(Card);
				foreach (var Card in RemoveCardsList)
					this.Cards.Remove(Card);
			}

		}

		private void IdentifyCardsToUpdate(IList<IndexedCard> IndexedCards)
		{
			var CompareKey = new IndexedCard.CompareWithoutAction();
			// A database card pairs with an index document when ShortCode, CardId and Action
			// agree. It is marked Update only if the CompareWithoutAction comparer judges it
			// unequal to every index document.
			var CardsToUpdate =
				from Card in Cards
				join IndexedCard in IndexedCards
				on new { Card.ShortCode, Card.CardId, Card.Action }
				equals new { IndexedCard.ShortCode, IndexedCard.CardId, IndexedCard.Action }
				select new { Card, IndexedCard } into a
				where a.Card.Action is null && !IndexedCards.Contains(a.Card, CompareKey)
				select a.Card;

			foreach (var Card in CardsToUpdate)
				Card.Action = "Update";
		}

		private void IdentifyCardsToAdd(IList<IndexedCard> IndexedCards)
		{
			var CompareKey = new IndexedCard.CompareOnPrimaryKey();
			var CardsToAdd = Cards.Where(Card => Card.Action is null && !IndexedCards.Contains(Card, CompareKey));

			foreach (var Card in CardsToAdd)
				Card.Action = "Add";
		}

		private void IdentifyCardsToDelete(IList<IndexedCard> IndexedCards)
		{
			var CompareKey = new IndexedCard.CompareOnPrimaryKey();
			// Index documents whose key is absent from the database cards are appended to Cards
			// with Action Delete, so the later passes find them in the same list.
			var CardsToDelete = IndexedCards.Where(IndexedCard => !Cards.Contains(IndexedCard, CompareKey));

			foreach (var Card in CardsToDelete)
			{
				Card.Action = "Delete";
				Cards.Add(Card);
			}
		}

		public IList<Base> Index(string[] Fields, string ShortCode, string CardId)
		{
			var References = new List<CardsIndex.PrimaryKey>();

			if (Cards is null)
				GetCards(ShortCode, CardId);

			// References collects the keys written by the update and add passes, so the final
			// lookup returns those cards and never the deleted ones.
			UpdateCards(References);
			DeleteCards();
			AddCards(References);

			// Fields here is the parameter, not the class field, and it selects what is returned
			// for each referenced card.
			return CardsIndex.Cards(References, Fields);
		}

		private void UpdateCards(IList<CardsIndex.PrimaryKey> References)
		{
			var UpdateCards = Cards.Where(Card => Card.Action == "Update");
			if (UpdateCards.Count() == 0)
				return;

			var UpdateCardsList = new List<IndexedCard>();
			foreach (var Card in UpdateCards)
				UpdateCardsList.Add(Card);

			if (UpdateCardsList.Count() == 0)
				return;

			// The whole card table is read, not the scoped query, and each row is matched by key
			// against the Update list.
			using (var Cards = Database.Cards())
			{
				if (Cards is null || Cards.Reader is null)
				{
					Log.Warn("Error retrieving cards");
					throw new JobExecutionException("Error retrieving cards");
				}

				if (!Cards.Reader.HasRows)
					return;

				while (Cards.Reader.Read())
				{
					// Either stop condition ends the pass early, and cards not yet reached keep
					// their tag in Cards.
					if (Interrupted)
						return;
					if (Processed >= Env.IndexCountThreshold)
						return;

					// Empty keys become null, so a blank column compares equal to a card whose key
					// is null.
					var ShortCode = 
						string.IsNullOrEmpty(SqlUtil.FieldString(Cards.Reader["ShortCode"])) ?
						null : SqlUtil.FieldString(Cards.Reader["ShortCode"]);
					var CardId =
						string.IsNullOrEmpty(SqlUtil.FieldString(Cards.Reader["CardId"])) ?
							null : SqlUtil.FieldString(Cards.Reader["CardId"]);

					var Audit = new Audit(Cards);

					var MatchedCards = UpdateCardsList.Where(MatchedCard => MatchedCard.ShortCode == ShortCode && MatchedCard.CardId == CardId);
					if (MatchedCards.Count() > 0)
					{
						string CardJson = null;
						string ExJson = null;
						string MetaJson = null;
						Base Card = null;
						try
						{
							CardJson = SqlUtil.FieldString(Cards.Reader["CardJson"]);
							ExJson = SqlUtil.FieldString(Cards.Reader["ExJson"]);
							MetaJson = SqlUtil.FieldString(Cards.Reader["MetaJson"]);

							Audit = new Audit(Cards);

							// The old document is deleted before the row is re-added, replacing
							// it. Any exception is logged with the key and rethrown, which ends
							// the whole Index call.
							CardsIndex.Delete(ShortCode, CardId);
							Card = CardsIndex.Add(CardJson, ExJson, MetaJson, Audit);
							References.Add(new CardsIndex.PrimaryKey { ShortCode = Card.ShortCode, CardId = Card.CardId });

							Log.Info("Updated '{0}, Version {1} - {2} | {3}' in Cards Index", Card.CardTitle, Card.CardVersion.ToString(), Card.ShortCode, Card.CardId);

							foreach (var MatchedCard in MatchedCards)
								this.Cards.Remove(MatchedCard);

							Processed++;
						}
						catch (Exception e)
						{
							Log.ErrorException($"{e.Message} - {ShortCode} | {CardId}", e);
							throw;
						}
					}
				}

				Cards.Close();
			}
		}
		private void AddCards(IList<CardsIndex.PrimaryKey> References)
		{
			var AddCards = Cards.Where(Card => Card.Action == "Add");
			if (AddCards.Count() == 0)
				return;

			// As in UpdateCards, every database row is scanned and matched against the Add list.
			using (var Cards = Database.Cards())
			{
				if (Cards is null || Cards.Reader is null)
				{
					Log.Warn("Error retrieving cards");
					throw new JobExecutionException("Error retrieving cards");
				}

				if (!Cards.Reader.HasRows)
					return;

				while (Cards.Reader.Read())
				{
					if (Interrupted)
						return;
					if (Processed >= Env.IndexCountThreshold)
						return;

					var ShortCode =
						string.IsNullOrEmpty(SqlUtil.FieldString(Cards.Reader["ShortCode"])) ?
							null : SqlUtil.FieldString(Cards.Reader["ShortCode"]);
					var CardId =
						string.IsNullOrEmpty(SqlUtil.FieldString(Cards.Reader["CardId"])) ?
							null : SqlUtil.FieldString(Cards.Reader["CardId"]);

					var Audit = new Audit(Cards);

					// IndexedCard's own equality decides whether the row is one of the Add
					// entries; the same object is then used to remove the matching entry from
					// Cards.
					var AddCard = new IndexedCard(Cards, "Add");

					if (AddCards.Contains(AddCard))
					{
						string CardJson = null;
						string ExJson = null;
						string MetaJson = null;
						Base Card = null;
						try
						{
							CardJson = SqlUtil.FieldString(Cards.Reader["CardJson"]);
							ExJson = SqlUtil.FieldString(Cards.Reader["ExJson"]);
							MetaJson = SqlUtil.FieldString(Cards.Reader["MetaJson"]);
							
							Card = CardsIndex.Add(CardJson, ExJson, MetaJson, Audit);
							References.Add(new CardsIndex.PrimaryKey { ShortCode = Card.ShortCode, CardId = Card.CardId });

							Log.Info("Added '{0}, Version {1} - {2} | {3}' to Cards Index", Card.CardTitle, Card.CardVersion.ToString(), Card.ShortCode, Card.CardId);

							this.Cards.Remove(AddCard);

							Processed++;
						}
						catch (Exception e)
						{
							Log.ErrorException($"{e.Message} - {ShortCode} | {CardId}", e);
							throw;
						}
					}
				}

				Cards.Close();
			}
		}
		private void DeleteCards()
		{
			var DeleteCards = Cards.Where(Card => Card.Action == "Delete");
			if (DeleteCards.Count() == 0)
				return;

			var DeleteCardsList = new List<IndexedCard>();
			// Copied first because the loop removes entries from Cards, which the lazy DeleteCards
			// query reads.
			foreach (var Card in DeleteCards)
				DeleteCardsList.Add(Card);

			foreach (var Card in DeleteCardsList)
			{
				if (Interrupted)
					return;

				var ShortCode = Card.ShortCode;
				var CardId = Card.CardId;
				try
				{
					// Deletion needs no database row; the key comes from the index document tagged
					// in IdentifyCardsToDelete.
					if (Processed >= Env.IndexCountThreshold)
						return;
					CardsIndex.Delete(Card.ShortCode, Card.CardId);
					Log.Info("Deleted '{0} | {1}' from Cards Index", Card.ShortCode, Card.CardId);
					Cards.Remove(Card);
					Processed++;
				}
				catch (Exception e)
				{
					Log.ErrorException($"{e.Message} - {ShortCode} | {CardId}", e);
					throw;
				}
			}
		}
	}
}

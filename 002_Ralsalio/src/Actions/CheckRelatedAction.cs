using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

using Ralsalio.Card;
using Ralsalio.Sql;
using Ralsalio.Web;
using Ralsalio.Web.Items;

namespace Ralsalio.Actions
{
	/// <summary>
	/// Refreshes the links stored in each CardEx row from stub cards fetched from the service.
	/// </summary>
	public class CheckRelatedAction
	{
		private RalsalioDatabase Database { get; set; }
		private NLog.Logger Log = LogManager.GetCurrentClassLogger();

		public CheckRelatedAction(RalsalioDatabase Database)
		{
			this.Database = Database;
		}

		/// <summary>
		/// Returns an empty list when the CardEx table has no rows.
		/// </summary>
		public IList<Reference> BuildReferences()
		{
			List<Reference> References = new List<Reference>();

			using (Sql.Adapter CardEx = Database.CardEx())
			{
				if (CardEx.Reader == null || !CardEx.Reader.HasRows)
				{
					return References;
				}

				while (CardEx.Reader.Read())
				{
					Card.CardEx CurrentCardEx = new Card.CardEx(CardEx);
					// Union with CompareOnPrimaryKey drops repeats, so a short code linked from
					// several cards is sent only once.
					References = References.Union(
						CurrentCardEx.Links
							// Only Links that are related, and only previews since those are the ones with short codes
							.Where(Link => CurrentCardEx.Related.Contains(Link.ShortCode) && Link.Audit.IsPreview)
							.Select(Link => new Web.Items.Reference(Link.ShortCode, Link.CardVersion, null, false, DateTime.Now)),
						new Reference.CompareOnPrimaryKey()
					).ToList();
				}
			}

			return References;
		}

		/// <summary>
		/// A WebException skips just that short code. A reply with no deck returns null for the
		/// whole call and drops the results collected so far.
		/// </summary>
		public IList<Card.Base> GetStubs(IList<String> ShortCodes)
		{
			List<Card.Base> Result = new List<Card.Base>();

			foreach (String ShortCode in ShortCodes)
			{
				try
				{
					String Json = Service.GetStub(ShortCode, ImageQuality.M);

					// If connection doesn't fail, but return value is empty, ignore it.
					if (String.IsNullOrEmpty(Json))
					{
						continue;
					}

					IList<JObject> Wrappers = JsonUtil.ToJsonDeck(Json);
					JObject PreviewDeck = null;
					if (Wrappers.Count() > 0)
					{
						// Only first
						PreviewDeck = Wrappers[0];
					}

					if (PreviewDeck == null)
					{
						return null;
					}

					IList<JObject> Decks = JsonUtil.ToPreviewDeck(PreviewDeck);
					foreach (JObject Deck in Decks)
					{
						// This parses the current deck once and adds the card only when it
						// could be parsed.
						Card.Base CardLink = Card.Base.JsonToCard(Deck);
						if (CardLink != null)
						{
							Result.Add(CardLink);
						}
					}

				}
				catch (System.Net.WebException e)
				{
					Log.Debug(String.Format("Unable to download Related Card: {0}", e.Message), e);
				}
			}

			return Result;
		}

		public IList<Card.Base> GetUpdatedStubs(IList<Reference> References)
		{
			IList<String> ShortCodesToDownload = new List<String>();
			// Skips the service call when there are no references, and GetStubs then gets an empty
			// list.
			if (References.Count > 0)
			{
				ShortCodesToDownload = Service.CheckRelated(References);
			}

			return GetStubs(ShortCodesToDownload);
		}

		/// <summary>
		/// Fetches related short codes that have no link yet. Like BuildReferences, it returns an
		/// empty list when the table is empty.
		/// </summary>
		public IList<Card.Base> GetMissingStubs()
		{
			List<String> ShortCodesToDownload = new List<String>();

			using (Sql.Adapter CardEx = Database.CardEx())
			{
				if (CardEx.Reader == null || !CardEx.Reader.HasRows)
				{
					return new List<Card.Base>();
				}

				while (CardEx.Reader.Read())
				{
					Card.CardEx CurrentCardEx = new Card.CardEx(CardEx);
					List<String> LinkedShortCodes = CurrentCardEx.Links
						.Select(Link => Link.ShortCode)
						.ToList();

					ShortCodesToDownload = ShortCodesToDownload.Union(
						CurrentCardEx.Related.Where(ShortCode => !LinkedShortCodes.Contains(ShortCode))
					).ToList();
				}
			}

			return GetStubs(ShortCodesToDownload);
		}

		/// <summary>
		/// Throws if Stubs is null. GetStubs and GetMissingStubs can return null.
		/// </summary>
		public void UpdateCardEx(IList<Card.Base> Stubs)
		{
			// Don't waste our time, this means we haven't changed anything last time.
			if (Stubs.Count == 0)
			{
				return;
			}

			using (Sql.Adapter CardEx = Database.CardEx())
			{
				if (CardEx.Reader == null || !CardEx.Reader.HasRows)
				{
					return;
				}

				while (CardEx.Reader.Read())
				{
					Card.CardEx CurrentCardEx = new Card.CardEx(CardEx);
					Boolean Updated = false;
					for (int i = 0; i < CurrentCardEx.Links.Count; i++)
					{
						// When several stubs share a short code, the first one wins.
						Card.Base FoundCardForLink = Stubs.Where(Stub => Stub.ShortCode == CurrentCardEx.Links[i].ShortCode).FirstOrDefault();
						if (FoundCardForLink != null)
						{
							CurrentCardEx.Links[i] = FoundCardForLink;
							Updated = true;
						}
					}

					// Check if Related Short Codes have been Downloaded that are not in Links
					IEnumerable<String> LinkedShortCodes = CurrentCardEx.Links.Select(Link => Link.ShortCode);
					// LinkedShortCodes is lazy and rereads Links, so the stubs added in the loop
					// below are seen by later checks of this same query.
					IEnumerable<Card.Base> NotLinkedButRelated = Stubs.Where(Stub => CurrentCardEx.Related.Contains(Stub.ShortCode) && !LinkedShortCodes.Contains(Stub.ShortCode));
					foreach (Card.Base Stub in NotLinkedButRelated)
					{
						CurrentCardEx.Links.Add(Stub);
						Updated = true;
					}

					if (Updated)
					{
						CurrentCardEx.RelatedUpdated = DateTime.Now;
						CurrentCardEx.MarkAndExtractPreviews(Database);
						// Saves with the row's existing IsPreview flag, read before the save; a
						// null value counts as false.
						CurrentCardEx.Save(Database, SqlUtil.FieldBoolean(CardEx.Reader["IsPreview"], false).Value);

						Log.Info(String.Format("Updated Related Cards for {0}", CurrentCardEx.ShortCode, CurrentCardEx.CardVersion));
					}
				}
			}
		}
	}
}

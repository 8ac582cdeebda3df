/*
 * Reconciles card downloads stored in the database with a Lucene scan index. GetDownloads loads
 * database rows and matching index documents as Download records, tags each with the Action
 * "Update", "Delete" or "Add" by comparing the two sides, and drops records that need nothing.
 * Index then applies the tags in the order update, delete, add: updates and adds re-read database
 * rows and write the first deck entry that has a card id under the reference "ShortCode|CardId",
 * while deletes remove that reference. A shared Processed counter stops every phase once
 * Env.DownloadsCountThreshold items are handled, and Added and Deleted record what each phase did.
 */
namespace Ralsalio.Actions {
	using Ralsalio.Card;
	using Ralsalio.Sql;
	using Ralsalio.Actions.Items;
	using Newtonsoft.Json.Linq;
	using NLog;
	using Quartz;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class ScanDownloadsAction {
		private Logger Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Stored index fields read back in GetDownloads to build index-side records. The Index
		/// method's own Fields parameter is separate and only chooses what Cards returns.
		/// </summary>
		private string[] Fields = new string[] { "ShortCode", "CardVersion", "CardId", "Star.Id", "Star.StarId", "Audit.JsonCreated", "Audit.UserVersion" };
		private RalsalioDatabase Database { get; set; }
		private ScanIndex DownloadsIndex { get; set; }
		/// <summary>
		/// Pending work, one Action per record. Handled records are removed, so after Index the
		/// list holds records that were skipped or left over when the threshold was reached.
		/// </summary>
		public IList<Download> Downloads { get; set; }
		public IList<Download> Deleted { get; set; }
		public IList<Download> Added { get; set; }
		/// <summary>
		/// Checked before each item in all three phases. Once true, the current phase returns, and
		/// each later phase returns at its own first check.
		/// </summary>
		private bool Interrupted;
		/// <summary>
		/// Only ever incremented, so a second Index call on the same instance starts with the count
		/// already used.
		/// </summary>
		private int Processed;

		/// <summary>
		/// A non-null Downloads list makes Index skip GetDownloads, so its records must already
		/// carry their Action tags. Pass null to have them computed.
		/// </summary>
		public ScanDownloadsAction(RalsalioDatabase Database, ScanIndex DownloadsIndex, IList<Download> Downloads) {
			this.Downloads = Downloads;
			this.Database = Database;
			this.DownloadsIndex = DownloadsIndex;

			Added = new List<Download>();
			Deleted = new List<Download>();
		}

		private void GetDownloads(string ShortCode, string CardId) {
			// With an empty ShortCode, every database row and index document is compared.
			// Otherwise only those for that ShortCode and CardId are compared.
			using (Adapter _Download = string.IsNullOrEmpty(ShortCode) ? Database.Downloads() : Database.Download(ShortCode, CardId)) {
				if (_Download == null || _Download.Reader == null) {
					Log.Warn("Error retrieving downloads");
					throw new JobExecutionException("Error retrieving downloads");
				}

				Downloads = new List<Download>();
				while (_Download.Reader.Read()) {
					// Database records are stamped with Audit.CurrentUserVersion, and empty
					// strings become null, so both sides use null for missing keys.
					Downloads.Add(
						new Download(
							string.IsNullOrEmpty(SqlUtil.FieldString(_Download.Reader["ShortCode"])) ? null : SqlUtil.FieldString(_Download.Reader["ShortCode"]),
							SqlUtil.FieldInt(_Download.Reader["CardVersion"], -1).Value,
							string.IsNullOrEmpty(SqlUtil.FieldString(_Download.Reader["CardId"])) ? null : SqlUtil.FieldString(_Download.Reader["CardId"]),
							SqlUtil.FieldDateTime(_Download.Reader["JsonCreated"]).ToEpoch(),
							Audit.CurrentUserVersion
						) {
							Id = string.IsNullOrEmpty(SqlUtil.FieldString(_Download.Reader["RalsalioId"])) ? null : SqlUtil.FieldString(_Download.Reader["RalsalioId"]),
							StarId = string.IsNullOrEmpty(SqlUtil.FieldString(_Download.Reader["RalsalioStarId"])) ? null : SqlUtil.FieldString(_Download.Reader["RalsalioStarId"])
						}
					);
				}

				_Download.Close();

				IList<Lucene.Net.Documents.Document> _Scanned = null;
				if (!string.IsNullOrEmpty(ShortCode)) {
					Lucene.Net.Search.BooleanQuery _Query = new Lucene.Net.Search.BooleanQuery();
					_Query.Add(
						new Lucene.Net.Search.BooleanClause(new Lucene.Net.Search.TermQuery(new Lucene.Net.Index.Term("ShortCode", ShortCode)), 
																								Lucene.Net.Search.BooleanClause.Occur.MUST)
					);
					// A null CardId is searched as the empty string.
					_Query.Add(
						new Lucene.Net.Search.BooleanClause(new Lucene.Net.Search.TermQuery(new Lucene.Net.Index.Term("CardId", CardId == null ? "" : CardId)), 
																								Lucene.Net.Search.BooleanClause.Occur.MUST)
					);
					_Scanned = DownloadsIndex.Documents(_Query, Fields);
				}
				else {
					_Scanned = DownloadsIndex.AllDocuments(Fields);
				}

				// Index documents become Download records of the same shape. A missing
				// Audit.UserVersion reads as 0 and a missing CardVersion as -1.
				List<Download> IndexedDownloads = _Scanned.Select(DocumentRow =>
					new Download(
						string.IsNullOrEmpty(DocumentRow.Get("ShortCode")) ? null : DocumentRow.Get("ShortCode"),
						LuceneUtil.FieldInt(DocumentRow.Get("CardVersion"), -1).Value,
						string.IsNullOrEmpty(DocumentRow.Get("CardId")) ? null : DocumentRow.Get("CardId"),
						LuceneUtil.FieldDateTime(DocumentRow.Get("Audit.JsonCreated")).ToEpoch(),
						LuceneUtil.FieldInt(DocumentRow.Get("Audit.UserVersion"), 0).Value
					) {
						Id = string.IsNullOrEmpty(DocumentRow.Get("Star.Id")) ? null : DocumentRow.Get("Star.Id"),
						StarId = string.IsNullOrEmpty(DocumentRow.Get("Star.StarId")) ? null : DocumentRow.Get("Star.StarId")
					}
				).ToList();

				// Order matters. Update tags key matches that differ, Delete appends index-only
				// records already tagged, and Add tags whatever is still untagged and absent from
				// the index. As a result, each record gets at most one tag.
				IdentifyDownloadsToUpdate(IndexedDownloads);
				IdentifyDownloadsToDelete(IndexedDownloads);
				IdentifyDownloadsToAdd(IndexedDownloads);

				// Untagged records already agree with the index. They are copied out before
				// removal because removing from Downloads while enumerating the lazy Where over it
				// would throw.
				IEnumerable<Download> _Downloads = Downloads.Where(Download => Download.Action == null);
				List<Download> Results = new List<Download>();
				foreach (Download Download in _Downloads){
					Results.Add(Download);
				}
				foreach (Download Download in Results) {
					Downloads.Remove(Download);
				}
			}
		}

		private void IdentifyDownloadsToUpdate(IList<Download> IndexedDownloads) {
			Download.CompareWithoutAction CompareWithoutAction = new Download.CompareWithoutAction();

			// The join pairs records sharing ShortCode and CardId, since anonymous types compare
			// by value. A paired, untagged record becomes Update when no index record equals it
			// under CompareWithoutAction.
			IEnumerable<Download> _Downloads = Downloads.Join(IndexedDownloads,
				Download => new {
					Download.ShortCode,
					Download.CardId
				},
				IndexedDownload => new {
					IndexedDownload.ShortCode,
					IndexedDownload.CardId
				},
				(Download, IndexedDownload) => new {
					Download = Download,
					IndexedDownload = IndexedDownload
				})
				.Where(a => a.Download.Action == null && !IndexedDownloads.Contains(a.Download, CompareWithoutAction))
				.Select(a => a.Download);

			foreach (Download Download in _Downloads) {
				Download.Action = "Update";
			}
		}

		private void IdentifyDownloadsToAdd(IList<Download> IndexedDownloads) {
			Download.CompareOnPrimaryKey CompareOnPrimaryKey = new Download.CompareOnPrimaryKey();
			// Runs last, so it sees only untagged database records. Any whose primary key is
			// absent from the index becomes Add.
			IEnumerable<Download> _Downloads = Downloads.Where(Download => Download.Action == null && !IndexedDownloads.Contains(Download, CompareOnPrimaryKey));

			foreach (Download Download in _Downloads) {
				Download.Action = "Add";
			}
		}

		private void IdentifyDownloadsToDelete(IList<Download> IndexedDownloads) {
			Download.CompareOnPrimaryKey CompareOnPrimaryKey = new Download.CompareOnPrimaryKey();
			// Index records with no database counterpart on the primary key are tagged Delete and
			// appended to Downloads, where DeleteDownloads finds them.
			IEnumerable<Download> _Downloads = IndexedDownloads.Where(IndexedDownload => !Downloads.Contains(IndexedDownload, CompareOnPrimaryKey));

			foreach (Download IndexedDownload in _Downloads) {
				IndexedDownload.Action = "Delete";
				Downloads.Add(IndexedDownload);
			}
		}

		public IList<Scanned> Index(string ImagesFolder, string[] Fields) {
			// No short code: every download is compared with the index.
			return Index(ImagesFolder, Fields, null, null);
		}

		/// <summary>
		/// Phases share Processed. References collects the keys of cards written by update and add,
		/// and Cards returns those with the requested Fields. Deleted cards are not in the result.
		/// </summary>
		public IList<Scanned> Index(string ImagesFolder, string[] Fields, string ShortCode, string CardId) {
			List<ScanIndex.PrimaryKey> References = new List<ScanIndex.PrimaryKey>();

			if (Downloads == null) {
				GetDownloads(ShortCode, CardId);
			}

			UpdateDownloads(References, ImagesFolder);
			DeleteDownloads();
			AddDownloads(References, ImagesFolder);

			return DownloadsIndex.Cards(References, Fields);
		}

		private void UpdateDownloads(IList<ScanIndex.PrimaryKey> References, string ImagesFolder) {
			// The query is lazy, so each Contains below re-reads Downloads and no longer sees
			// records already removed.
			IEnumerable<Download> _UpdatingDownloads = Downloads.Where(Download => Download.Action == "Update");
			if (_UpdatingDownloads.Count() == 0) {
				return;
			}

			// Every database row is read even when GetDownloads was limited to one ShortCode. Rows
			// are filtered by building a probe Download and checking it against the Update set.
			using (Adapter _Downloads = Database.Downloads()) {
				if (_Downloads == null || _Downloads.Reader == null) {
					Log.Warn("Error retrieving downloads");
					throw new JobExecutionException("Error retrieving downloads");
				}

				if (!_Downloads.Reader.HasRows) {
					return;
				}

				while (_Downloads.Reader.Read()) {
					if (Interrupted)
						return;

					// Example: with a threshold of 50 and 50 items already handled, the loop
					// returns before the next row, and the remaining Update records stay in
					// Downloads.
					if (Processed >= Env.DownloadsCountThreshold) {
						return;
					}

					string ShortCode = string.IsNullOrEmpty(SqlUtil.FieldString(_Downloads.Reader["ShortCode"])) ? null : SqlUtil.FieldString(_Downloads.Reader["ShortCode"]);
					string CardId = string.IsNullOrEmpty(SqlUtil.FieldString(_Downloads.Reader["CardId"])) ? null : SqlUtil.FieldString(_Downloads.Reader["CardId"]);
					int CardVersion = SqlUtil.FieldInt(_Downloads.Reader["CardVersion"], -1).Value;
					int? JsonCreated = SqlUtil.FieldDateTime(_Downloads.Reader["JsonCreated"]).ToEpoch();

					// Built from the same columns GetDownloads uses, so Contains and Remove, which
					// rely on Download's own equality, can find the pending record.
					Download MatchingSearchDownload = new Download(ShortCode, CardVersion, CardId, JsonCreated, Audit.CurrentUserVersion, "Update");

					if (!_UpdatingDownloads.Contains(MatchingSearchDownload))
						continue;

					string Json = null;
					JObject Value = null;

					string Related, Ads;
					DateTime? Inserted, Updated;
					Scanned Scanned = null;
					try {
						Json = SqlUtil.FieldString(_Downloads.Reader["Json"]);
						if (string.IsNullOrEmpty(Json))
							continue;

						// Only the first deck entry carrying ralsaliocard.cardid is indexed. Rows
						// without one are skipped and keep their Action.
						IList<JObject> _Deck = JsonUtil.ToJsonDeck(Json);
						foreach(JObject _Value in _Deck) {
							if (_Value.SelectToken("ralsaliocard.cardid") != null) {
								Value = _Value;
								break;
							}
						}

						if (Value == null)
							continue;

						if (Value.SelectToken("ralsaliocard.cardid") == null)
							continue;
						// From here CardId comes from the JSON rather than the database column,
						// and it forms the reference. For example, ShortCode AB with card id 7
						// gives AB|7.
						CardId = Value.SelectToken("ralsaliocard.cardid").ToString();

						Related = SqlUtil.FieldString(_Downloads.Reader["Related"]);
						Ads = SqlUtil.FieldString(_Downloads.Reader["Ads"]);
						Inserted = SqlUtil.FieldDateTime(_Downloads.Reader["Inserted"]);
						Updated = SqlUtil.FieldDateTime(_Downloads.Reader["Updated"]);

						// The existing entry is removed before adding so the reference is not
						// indexed twice.
						DownloadsIndex.Delete(Env.DownloadsSource, string.Format("{0}|{1}", ShortCode, CardId));
						Scanned = DownloadsIndex.Add(Env.DownloadsSource, string.Format("{0}|{1}", ShortCode, CardId), Related, Ads, 
													Newtonsoft.Json.JsonConvert.SerializeObject(Value), Inserted, Updated, ImagesFolder);
						
						References.Add(new ScanIndex.PrimaryKey() {
							Source = Scanned.Source,
							Reference = Scanned.Reference,
							ShortCode = Scanned.ShortCode,
							CardId = Scanned.CardId
						});

						Log.Debug("Updated download '{0} Version {1}' in Scan Index", Scanned.ShortCode, Scanned.CardVersion.ToString());

						// Removing the handled record keeps it out of later Contains checks on the
						// lazy Update set.
						Downloads.Remove(MatchingSearchDownload);
						Processed++;
					}
					catch (Exception Ex) {
						// Failures are logged with the row's key and rethrown, ending the whole
						// Index call before later phases run.
						Log.ErrorException(string.Format("{0} - {1} | {2}", Ex.Message, ShortCode, CardId), Ex);
						throw;
					}
				}

				_Downloads.Close();
			}
		}

		private void AddDownloads(IList<ScanIndex.PrimaryKey> References, string ImagesFolder) {
			// Mirrors UpdateDownloads, except nothing is deleted first because the key is absent
			// from the index, and handled probes go to Added.
			IEnumerable<Download> _AddingDownloads = Downloads.Where(Download => Download.Action == "Add");
			if (_AddingDownloads.Count() == 0) {
				return;
			}

			using (Adapter _Downloads = Database.Downloads()) {
				if (_Downloads == null || _Downloads.Reader == null) {
					Log.Warn("Error retrieving downloads");
					throw new JobExecutionException("Error retrieving downloads");
				}

				if (!_Downloads.Reader.HasRows) {
					return;
				}

				while (_Downloads.Reader.Read()) {
					if (Interrupted)
						return;

					if (Processed >= Env.DownloadsCountThreshold) {
						return;
					}

					string ShortCode = string.IsNullOrEmpty(SqlUtil.FieldString(_Downloads.Reader["ShortCode"])) ? null : SqlUtil.FieldString(_Downloads.Reader["ShortCode"]);
					string CardId = string.IsNullOrEmpty(SqlUtil.FieldString(_Downloads.Reader["CardId"])) ? null : SqlUtil.FieldString(_Downloads.Reader["CardId"]);
					int CardVersion = SqlUtil.FieldInt(_Downloads.Reader["CardVersion"], -1).Value;
					int? JsonCreated = SqlUtil.FieldDateTime(_Downloads.Reader["JsonCreated"]).ToEpoch();

					Download MatchingSearchDownload = new Download(ShortCode, CardVersion, CardId, JsonCreated, Audit.CurrentUserVersion, "Add");

					if (!_AddingDownloads.Contains(MatchingSearchDownload))
						continue;

					string Json = null;
					JObject Value = null;

					string Related, Ads;
					DateTime? Inserted, Updated;
					Scanned Scanned = null;
					try {
						Json = SqlUtil.FieldString(_Downloads.Reader["Json"]);
						if (string.IsNullOrEmpty(Json))
							continue;

						IList<JObject> _Deck = JsonUtil.ToJsonDeck(Json);
						foreach(JObject _Value in _Deck) {
							if (_Value.SelectToken("ralsaliocard.cardid") != null) {
								Value = _Value;
								break;
							}
						}

						if (Value == null)
							continue;

						if (Value.SelectToken("ralsaliocard.cardid") == null)
							continue;
						CardId = Value.SelectToken("ralsaliocard.cardid").ToString();

						Related = SqlUtil.FieldString(_Downloads.Reader["Related"]);
						Ads = SqlUtil.FieldString(_Downloads.Reader["Ads"]);
						Inserted = SqlUtil.FieldDateTime(_Downloads.Reader["Inserted"]);
						Updated = SqlUtil.FieldDateTime(_Downloads.Reader["Updated"]);

						Scanned = DownloadsIndex.Add(Env.DownloadsSource, string.Format("{0}|{1}", ShortCode, CardId), Related, Ads,
													Newtonsoft.Json.JsonConvert.SerializeObject(Value), Inserted, Updated, ImagesFolder);
						
						References.Add(new ScanIndex.PrimaryKey() {
							Source = Scanned.Source,
							Reference = Scanned.Reference,
							ShortCode = Scanned.ShortCode,
							CardId = Scanned.CardId
						});

						Log.Debug("Added download '{0} Version {1}' to Scan Index", Scanned.ShortCode, Scanned.CardVersion.ToString());

						// Added holds the probe record built from the row, not the instance
						// removed from Downloads.
						Added.Add(MatchingSearchDownload);
						Downloads.Remove(MatchingSearchDownload);
						Processed++;
					}
					catch (Exception Ex) {
						Log.ErrorException(string.Format("{0} - {1} | {2}", Ex.Message, ShortCode, CardId), Ex);
						throw;
					}
				}

				_Downloads.Close();
			}
		}

		private void DeleteDownloads() {
			// Works from the tagged records alone, without reading the database.
			IEnumerable<Download> _DeletingDownloads = Downloads.Where(Download => Download.Action == "Delete");
			if (_DeletingDownloads.Count() == 0) {
				return;
			}
			
			// Copied first because the loop removes from Downloads, which would break enumeration
			// of the lazy query.
			List<Download> _Downloads = new List<Download>();
			foreach (Download Download in _DeletingDownloads) {
				_Downloads.Add(Download);
			}

			string ShortCode, CardId;
			foreach (Download Download in _Downloads) {
				if (Interrupted) 
					return;

				ShortCode = Download.ShortCode;
				CardId = Download.CardId;
				try {
					// Deletes count toward the same limit as updates and adds. Any left when it is
					// reached stay tagged in Downloads.
					if (Processed >= Env.DownloadsCountThreshold) {
						return;
					}

					// Uses the record's stored CardId, in the same reference format that updates
					// and adds write.
					DownloadsIndex.Delete(Env.DownloadsSource, string.Format("{0}|{1}", Download.ShortCode, Download.CardId));
					Log.Debug("Deleted download '{0} | {1}' from Scan Index", ShortCode, CardId);

					Deleted.Add(Download);
					Downloads.Remove(Download);
					Processed++;
				}
				catch (Exception Ex) {
					Log.ErrorException(string.Format("{0} - {1} | {2}", Ex.Message, ShortCode, CardId), Ex);
					throw;
				}
			}
		}
	}
}

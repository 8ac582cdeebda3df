/*
 * Loads one preview card from JSON or from a service download, fetches its images and QR codes
 * into the local images folder, and caches the card in the database. FromJson or DownloadCard must
 * run first, because both fill Json and Card, which the download, inline and save methods read.
 * Candidate stands apart: it decides from cached preview rows whether an incoming card should
 * replace them. SavePreview builds the card's extended record and links from the same Json, saves
 * it as a preview, and stores the raw Json where the next Candidate call reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Windows;
using NLog;

using Ralsalio.Card;
using Ralsalio.Card.Items;
using Ralsalio.Sql;
using Ralsalio.Web;

namespace Ralsalio.Actions
{
	public class AddPreviewWorkflow
	{
		private Logger Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Parsed card, set only by InterpretJson; it stays null until FromJson or DownloadCard
		/// runs, which the download and save methods check.
		/// </summary>
		public Card.Base Card { get; private set; }
		/// <summary>
		/// Raw JSON the card was parsed from, kept so SavePreview can reread the deck links and
		/// cache the text unchanged.
		/// </summary>
		private String Json { get; set; }

		public AddPreviewWorkflow()
		{
		}

		/// <summary>
		/// Returns false as soon as any cached row for the short code has a version at least as
		/// high as Operand's, unless that row is a stub and Operand is not; otherwise it returns
		/// true, including when there are no rows. Example: cached v3 full with Operand v2 gives
		/// false; cached v3 stub with Operand v3 full skips that row and gives true if no other row
		/// blocks.
		/// </summary>
		public Boolean Candidate(Card.Base Operand, RalsalioDatabase Database)
		{
			using (Adapter Preview = Database.Previews(Operand.ShortCode))
			{
				if (Preview.Reader != null && Preview.Reader.HasRows)
				{
					// There is a preview cached!
					while (Preview.Reader.Read())
					{
						// A row with no version reads as -1, so it blocks only an Operand whose
						// version is -1 or lower.
						Int32 CachedVersion = SqlUtil.FieldInt(Preview.Reader["CardVersion"],-1).Value;
						Boolean IsStub = SqlUtil.FieldBoolean(Preview.Reader["IsStub"],false).Value;
						String CachedVersionJson = SqlUtil.FieldString(Preview.Reader["Json"]);

						// Only getting higher versions
						if (CachedVersion >= Operand.CardVersion)
						{
							// If it's a new version, and the cached one is stub and the new one isn't leave the cached
							// one there as we'll need both in order to include the other audit info on the Operand Card
							if (!IsStub || Operand.Audit.IsStub)
							{
								return false;
							}
						}
					}
				}
			}

			return true;
		}

		private void InterpretJson()
		{
			// Only the first card in the JSON is taken, and the IsPreview flag set here is the
			// value SavePreview later passes to CardEx.Save.
			Card = CardUtil.FirstCardFromString(Json);
			Card.Audit.IsPreview = true;
		}

		public void FromJson(String Json)
		{
			this.Json = Json;
			InterpretJson();

			Log.Debug("Preview '{0} v{1}'{2} | processed json", Card.ShortCode, Card.CardVersion.ToString(), (String.IsNullOrEmpty(Card.CardTitle) ? "" : String.Format(" ({0})", Card.CardTitle)));
		}

		public void DownloadCard(string ShortCode, ImageQuality ImageQuality)
		{
			// Asks the service for the preview at the given image quality, then parses it the same
			// way FromJson does.
			Json = Service.GetPreview(ShortCode, ImageQuality);
			InterpretJson();

			Log.Debug("Preview '{0} v{1}'{2} | downloaded json", Card.ShortCode, Card.CardVersion.ToString(), (String.IsNullOrEmpty(Card.CardTitle) ? "" : String.Format(" ({0})", Card.CardTitle)));

		}

		/// <summary>
		/// Downloads only the first image with file index 0, plus any normal, plain and mini QR
		/// codes not already on disk, then blocks until every download ends. Unlike the QR codes,
		/// the cover image is requested whenever it is valid, with no check for an existing file.
		/// </summary>
		public void DownloadCoverImage()
		{
			if (Card == null)
			{
				throw new InvalidOperationException("Card is null");
			}

			List<Task<System.Net.WebResponse>> DownloadTasks = new List<Task<System.Net.WebResponse>>();
			if (Card.Images.Count > 0)
			{
				CardImage CardImage = Card.Images[0];
				if (CardImage != null && !String.IsNullOrEmpty(CardImage.Source))
				{
					// The folder is created even when the image turns out invalid and is not
					// downloaded.
					Env.MakeFolderExist(CardImage.ImageFolder(Env.ImagesFolder));
					if (CardImage.IsValid)
					{
						// Just download the first image
						DownloadTasks.Add(CardImage.DownloadAsync(Env.ImagesFolder, true, true, 0).ContinueWith(Antecedant =>
						{
							// Reading Antecedant.Result passes the response through and rethrows a
							// failed download, so the continuation task faults as well.
							Log.Debug("Preview '{0} v{1}'{2} | downloaded image {3}", Card.ShortCode, Card.CardVersion.ToString(), (String.IsNullOrEmpty(Card.CardTitle) ? "" : String.Format(" ({0})", Card.CardTitle)), CardImage.FileId);
							return Antecedant.Result;
						}));
					}
				}
			}

			// Normal QR Code
			if (Card.QrCode.Normal != null && !String.IsNullOrEmpty(Card.QrCode.Normal.Source))
			{
				Env.MakeFolderExist(Card.QrCode.Normal.ImageFolder(Env.ImagesFolder));
				String Filename = Card.QrCode.Normal.ImageFile(Env.ImagesFolder);
				if (!File.Exists(Filename))
				{
					DownloadTasks.Add(Card.QrCode.Normal.DownloadAsync(Env.ImagesFolder, true, false, null).ContinueWith(Antecedant =>
					{
						Log.Debug("Preview '{0} v{1}'{2} | downloaded QR Code {3}", Card.ShortCode, Card.CardVersion.ToString(), (String.IsNullOrEmpty(Card.CardTitle) ? "" : String.Format(" ({0})", Card.CardTitle)), Card.QrCode.Normal.FileId);
						return Antecedant.Result;
					}));
				}
			}

			// Plain QR Code
			if (Card.QrCode.Plain != null && !String.IsNullOrEmpty(Card.QrCode.Plain.Source))
			{
				Env.MakeFolderExist(Card.QrCode.Plain.ImageFolder(Env.ImagesFolder));
				String Filename = Card.QrCode.Plain.ImageFile(Env.ImagesFolder);
				if (!File.Exists(Filename))
				{
					DownloadTasks.Add(Card.QrCode.Plain.DownloadAsync(Env.ImagesFolder, true, false, null).ContinueWith(Antecedant =>
					{
						Log.Debug("Preview '{0} v{1}'{2} | downloaded QR Code (plain) {3}", Card.ShortCode, Card.CardVersion.ToString(), (String.IsNullOrEmpty(Card.CardTitle) ? "" : String.Format(" ({0})", Card.CardTitle)), Card.QrCode.Plain.FileId);
						return Antecedant.Result;
					}));
				}
			}

			// Mini QR Code
			if (Card.QrCode.Mini != null && !String.IsNullOrEmpty(Card.QrCode.Mini.Source))
			{
				Env.MakeFolderExist(Card.QrCode.Mini.ImageFolder(Env.ImagesFolder));
				String Filename = Card.QrCode.Mini.ImageFile(Env.ImagesFolder);
				if (!File.Exists(Filename))
				{
					DownloadTasks.Add(Card.QrCode.Mini.DownloadAsync(Env.ImagesFolder, true, false, null).ContinueWith(Antecedant =>
					{
						Log.Debug("Preview '{0} v{1}'{2} | downloaded QR Code (mini) {3}", Card.ShortCode, Card.CardVersion.ToString(), (String.IsNullOrEmpty(Card.CardTitle) ? "" : String.Format(" ({0})", Card.CardTitle)), Card.QrCode.Mini.FileId);
						return Antecedant.Result;
					}));
				}
			}

			// Blocks the caller until every queued download finishes and throws an
			// AggregateException if any of them faulted; with an empty list it returns at once.
			Task.WaitAll(DownloadTasks.ToArray());
		}

		/// <summary>
		/// Replaces the first image's Source with what Service.GetJpeg returns for that Source and
		/// clears IsStripped; the card is left untouched when it has no images.
		/// </summary>
		public void InlineCoverImage()
		{
			if (Card == null)
			{
				throw new ArgumentNullException("Card");
			}

			// Only the first image
			if (Card.Images.Count > 0)
			{
				String b64 = Service.GetJpeg(Card.Images[0].Source);
				Card.Images[0].Source = b64;
				Card.Images[0].IsStripped = false;
				Log.Debug("Preview '{0} v{1}'{2} | processed inline cover image", Card.ShortCode, Card.CardVersion.ToString(), (String.IsNullOrEmpty(Card.CardTitle) ? "" : String.Format(" ({0})", Card.CardTitle)));
			}
		}

		/// <summary>
		/// Works like DownloadCoverImage but covers every image, passing each image's list position
		/// as its index, so image i is downloaded with index i.
		/// </summary>
		public void DownloadImages()
		{
			if (Card == null)
			{
				throw new InvalidOperationException("Card is null");
			}

			List<Task<System.Net.WebResponse>> DownloadTasks = new List<Task<System.Net.WebResponse>>();
			if (Card != null)
			{
				for (Int32 i = 0; i < Card.Images.Count; i++)
				{
					// CardImage is declared inside the loop body, so each continuation logs its
					// own image's FileId.
					CardImage CardImage = Card.Images[i];
					if (CardImage != null && !String.IsNullOrEmpty(CardImage.Source))
					{
						Env.MakeFolderExist(CardImage.ImageFolder(Env.ImagesFolder));
						if (CardImage.IsValid)
						{
							int Index = i;
							DownloadTasks.Add(CardImage.DownloadAsync(Env.ImagesFolder, true, true, Index).ContinueWith(Antecedant =>
							{
								Log.Debug("Preview '{0} v{1}'{2} | downloaded image {3}", Card.ShortCode, Card.CardVersion.ToString(), (String.IsNullOrEmpty(Card.CardTitle) ? "" : String.Format(" ({0})", Card.CardTitle)), CardImage.FileId);
								return Antecedant.Result;
							}));
						}
					}
				}
			}

			// Normal QR Code
			if (Card.QrCode.Normal != null && !String.IsNullOrEmpty(Card.QrCode.Normal.Source))
			{
				Env.MakeFolderExist(Card.QrCode.Normal.ImageFolder(Env.ImagesFolder));
				String Filename = Card.QrCode.Normal.ImageFile(Env.ImagesFolder);
				// QR files already on disk are never downloaded again, while card images are
				// requested again whenever they are valid.
				if (!File.Exists(Filename))
				{
					DownloadTasks.Add(Card.QrCode.Normal.DownloadAsync(Env.ImagesFolder, true, false, null).ContinueWith(Antecedant =>
					{
						Log.Debug("Preview '{0} v{1}'{2} | downloaded QR Code {3}", Card.ShortCode, Card.CardVersion.ToString(), (String.IsNullOrEmpty(Card.CardTitle) ? "" : String.Format(" ({0})", Card.CardTitle)), Card.QrCode.Normal.FileId);
						return Antecedant.Result;
					}));
				}
			}

			// Plain QR Code
			if (Card.QrCode.Plain != null && !String.IsNullOrEmpty(Card.QrCode.Plain.Source))
			{
				Env.MakeFolderExist(Card.QrCode.Plain.ImageFolder(Env.ImagesFolder));
				String Filename = Card.QrCode.Plain.ImageFile(Env.ImagesFolder);
				if (!File.Exists(Filename))
				{
					DownloadTasks.Add(Card.QrCode.Plain.DownloadAsync(Env.ImagesFolder, true, false, null).ContinueWith(Antecedant =>
					{
						Log.Debug("Preview '{0} v{1}'{2} | downloaded QR Code (plain) {3}", Card.ShortCode, Card.CardVersion.ToString(), (String.IsNullOrEmpty(Card.CardTitle) ? "" : String.Format(" ({0})", Card.CardTitle)), Card.QrCode.Plain.FileId);
						return Antecedant.Result;
					}));
				}
			}

			// Mini QR Code
			if (Card.QrCode.Mini != null && !String.IsNullOrEmpty(Card.QrCode.Mini.Source))
			{
				Env.MakeFolderExist(Card.QrCode.Mini.ImageFolder(Env.ImagesFolder));
				String Filename = Card.QrCode.Mini.ImageFile(Env.ImagesFolder);
				if (!File.Exists(Filename))
				{
					DownloadTasks.Add(Card.QrCode.Mini.DownloadAsync(Env.ImagesFolder, true, false, null).ContinueWith(Antecedant =>
					{
						Log.Debug("Preview '{0} v{1}'{2} | downloaded QR Code (mini) {3}", Card.ShortCode, Card.CardVersion.ToString(), (String.IsNullOrEmpty(Card.CardTitle) ? "" : String.Format(" ({0})", Card.CardTitle)), Card.QrCode.Mini.FileId);
						return Antecedant.Result;
					}));
				}
			}

			Task.WaitAll(DownloadTasks.ToArray());
		}

		/// <summary>
		/// Requires a loaded Card and Json. Only the first deck wrapper in Json is used, and when
		/// there is none the method returns without saving anything.
		/// </summary>
		public void SavePreview(RalsalioDatabase Database)
		{
			if (Database == null)
			{
				throw new ArgumentNullException("Database");
			}

			if (Card == null)
			{
				throw new InvalidOperationException("Card is null");
			}

			if (Json == null)
			{
				throw new InvalidOperationException("Json is null");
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
				return;
			}

			// A new CardEx replaces any the card already had, so its links come only from this
			// Json.
			Card.CardEx = Ralsalio.Card.CardEx.NewCardEx(Card);

			// Downloaded, now we can use it to build the links
			IList<JObject> Decks = JsonUtil.ToPreviewDeck(PreviewDeck);
			// Links must be filled before MarkAndExtractPreviews runs, because that call works on
			// them.
			foreach (JObject Deck in Decks)
			{
				Card.CardEx.Links.Add(Ralsalio.Card.Base.JsonToCard(Deck));
			}

			// Now we can extract extra previews
			Card.CardEx.MarkAndExtractPreviews(Database);

			// Now save it, since we're caching a Preview, IsPreview = true
			Card.CardEx.Save(Database, Card.Audit.IsPreview);

			// Now cache it for next time
			Scanned Scanned = new Ralsalio.Card.Scanned(Card);
			// Written last, so the cache row that Candidate reads is stored only if every step
			// above completed without throwing.
			Database.PreviewsReplace(Scanned, Json);

			Log.Info("Cached preview '{0} v{1}'{2}", Card.ShortCode, Card.CardVersion.ToString(), (String.IsNullOrEmpty(Card.CardTitle) ? "" : String.Format(" ({0})", Card.CardTitle)));
		}
	}
}

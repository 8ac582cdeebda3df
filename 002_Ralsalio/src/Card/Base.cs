/*
 * Models a card and converts it between a JObject rooted at "ralsaliocard", a Lucene Document and
 * a stub JSON file. It also verifies the card's RSA checksum. Both constructors run Initialise
 * first, then FromJson or FromDocument fills the fields. Those loaders call SetImageMeta last, so
 * folder and file ids are derived from the loaded ShortCode, version and Audit. Output goes
 * through ToJsonObject, then StripJson, then ReplaceNulls. Verify rebuilds a canonical JSON string
 * with VerifiableJson and records the outcome on the lazily loaded CardEx. The CardEx and Audit
 * setters re-derive image data when they change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;

using Ralsalio.Card.Items;
using Ralsalio.Settings;
using Ralsalio.Sql;
using Ralsalio.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System.Collections;

using Lucene.Net.Documents;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows;
using System.ComponentModel;

using NLog;

namespace Ralsalio.Card {


	#region Base

	/// <summary>
	/// Base card; the static factories pick a subclass such as Listing or Business from the card
	/// type and fall back to Base for anything else.
	/// </summary>
	public class Base : INotifyPropertyChanged {

		#region Fields

		#region Aux

		/// <summary>
		/// Backing store for Aux, which raises PropertyChanged only when a different reference is
		/// assigned.
		/// </summary>
		private object mAux = null;

		#endregion

		#region VisibleImages

		/// <summary>
		/// Cache behind VisibleImages, built on first read from Images and not rebuilt afterwards.
		/// </summary>
		private IList<CardImage> mVisibleImages = null;

		#endregion

		#region CardEx

		/// <summary>
		/// Backing store for CardEx; its setter merges the extra data into Images whenever a
		/// non-null value is assigned.
		/// </summary>
		private CardEx mCardEx = null;

		#endregion

		#region Meta

		/// <summary>
		/// Backing store for Meta; null until LoadMeta succeeds, PrepareMetaForEdit runs or
		/// FromDocument finds a Meta.Created field.
		/// </summary>
		private Meta mMeta = null;

		#endregion

		#region Audit

		/// <summary>
		/// Backing store for Audit; the setter hooks its PropertyChanged so a change of IsPreview
		/// recomputes image ids.
		/// </summary>
		private Audit mAudit = null;

		#endregion



		/// <summary>
		/// NLog logger; Verify uses it to log the exception that made a verification fail.
		/// </summary>
		private Logger Log = LogManager.GetCurrentClassLogger();

		#endregion




		#region Constructors

		/// <summary>
		/// Initialise runs before any loader, so every collection and sub-object exists even when
		/// the source lacks the matching data.
		/// </summary>
		public Base() {
			Initialise();
		}

		/// <summary>
		/// Builds a card from a JObject after defaults are set; a null-valued field in the JSON
		/// keeps the default only where FromJson does not overwrite it.
		/// </summary>
		public Base(JObject JsonObject)
			: this() {
			FromJson(JsonObject);
		}

		public Base(Document Document)
			: this() {
			FromDocument(Document);
		}

		#endregion




		#region Initialise

		/// <summary>
		/// Resets every property to its empty state. Lists and sub-objects are created here, so
		/// FromJson and FromDocument can fill lists in place and other code can read Star, Address,
		/// GeoCode or Images without null checks.
		/// </summary>
		protected virtual void Initialise() {
			Aux = null;
			CardVersion = -1;
			Checksum = null;
			CardType = CardType.Unknown;
			CardGroup = null;
			CardId = null;
			PreviewList = new List<string>();
			ShortCode = null;
			Star = new Star();
			Address = new Address("Address");
			Mailing = new Address("Mailing");
			Phone1 = new Phone("Phone_1");
			Phone2 = new Phone("Phone_2");
			ImageQuality = null;
			Url = null;
			GeoCode = new GeoCode();
			DescriptionShort = null;
			DescriptionLong = null;
			SocialLinks = new SocialLinks();
			OriginalImages = new List<CardImage>();
			Images = new List<CardImage>();
			QrCode = new QrCode();
			Thumbnail = null;
			CoverImage1Index = null;
			CoverImage2Index = null;
			BingMaps = new BingMaps();
			Tags = new List<string>();
			ListCategories = new List<string>();
			Related = new List<string>();
			Ads = new List<string>();
			CardEx = null;
			Meta = null;
			Audit = new Audit();
		}

		/// <summary>
		/// Raising PropertyChanged with a null name tells WPF bindings that every property may have
		/// changed, so all bound values are re-read.
		/// </summary>
		public void Validate() {
			OnPropertyChanged(null);
		}

		/// <summary>
		/// Collects the Related shortcodes of images flagged IsRelated, skipping empty ones; it
		/// reads Images, not OriginalImages.
		/// </summary>
		protected virtual IList<string> GetRelated() {
			return new List<string>(Images
				.Where(Image => Image.IsRelated && !String.IsNullOrEmpty(Image.Related))
				.Select(Image => Image.Related));
		}

		/// <summary>
		/// Collects the Ad shortcodes of images flagged IsAd, skipping empty ones, in image order.
		/// </summary>
		protected virtual IList<string> GetAds() {
			return new List<string>(Images
				.Where(Image => Image.IsAd && !String.IsNullOrEmpty(Image.Ad))
				.Select(Image => Image.Ad));
		}

		/// <summary>
		/// Overlays CardEx data onto Images, never onto OriginalImages, so the serialised card
		/// stays as loaded while the display list shows current ads and linked card images.
		/// </summary>
		private void MooshFromCardEx() {

			if (CardEx == null) {
				return;
			}

			// ads
			
			for (int i = 0; i < CardEx.Ads.Count; i++) {
				// Aligns CardEx.Ads with the tail of Images. With 5 images and 2 ads, ad 0 maps to
				// image 3 and ad 1 to image 4. With more ads than images, j goes negative and
				// those ads are skipped.
				int j = i + (Images.Count - CardEx.Ads.Count);
				if (j >= 0 && j < Images.Count) {
					CardImage Image = Images[j];
					// Only an image that already carries an ad shortcode is updated, so ordinary
					// images at the tail keep their content.
					if (!String.IsNullOrEmpty(Image.Ad) && Image.Ad != CardEx.Ads[i]) {
						Image.Ad = CardEx.Ads[i];
					}
				}
			}

			// links
			
			foreach (Base Link in CardEx.Links) {

				// Links without images are ignored; only the link's first image is copied.
				if (Link.Images.Count > 0) {

					CardImage Image;
					// The first image whose Related shortcode names the linked card takes over
					// that card's first image fields, including its ids and checksum.
					Image = Images.Where(Image1 => Image1.Related == Link.ShortCode).FirstOrDefault();
					if (Image != null) {
						Image.Source = Link.Images[0].Source;
						Image.Title = Link.Images[0].Title;
						Image.Description = Link.Images[0].Description;
						Image.Orientation = Link.Images[0].Orientation;
						Image.ProductLink = Link.Images[0].ProductLink;
						Image.FolderId = Link.Images[0].FolderId;
						Image.FileId = Link.Images[0].FileId;
						Image.Checksum = Link.Images[0].Checksum;
						Image.IsQuantised = Link.Images[0].IsQuantised;
						Image.IsStripped = Link.Images[0].IsStripped;
						Image.IsPreview = Link.Images[0].IsPreview;
					}

					// The same copy is done for the first image whose Ad shortcode names the
					// linked card, so one link can update both a related slot and an ad slot.
					Image = Images.Where(Image1 => Image1.Ad == Link.ShortCode).FirstOrDefault();
					if (Image != null) {
						Image.Source = Link.Images[0].Source;
						Image.Title = Link.Images[0].Title;
						Image.Description = Link.Images[0].Description;
						Image.Orientation = Link.Images[0].Orientation;
						Image.ProductLink = Link.Images[0].ProductLink;
						Image.FolderId = Link.Images[0].FolderId;
						Image.FileId = Link.Images[0].FileId;
						Image.Checksum = Link.Images[0].Checksum;
						Image.IsQuantised = Link.Images[0].IsQuantised;
						Image.IsStripped = Link.Images[0].IsStripped;
						Image.IsPreview = Link.Images[0].IsPreview;
					}
				}
			}

			// Only "Images" is announced; VisibleImages keeps its cached list.
			OnPropertyChanged("Images");
		}
		
		/// <summary>
		/// Assigns storage ids to the card's own images in the given list; ad and related images
		/// keep the ids they received from their source cards.
		/// </summary>
		private void SetImageMeta(IList<CardImage> Images) {

			// Add the preview folder a card serial

			if (String.IsNullOrEmpty(Audit.Serial)) {
				// A serial is generated from ShortCode only when Audit lacks one, so repeated
				// calls reuse the same folder.
				Audit.Serial = Card.Audit.GenerateSerial(ShortCode);
			}

			for (int i = 0; i < Images.Count; i++) {
				CardImage Image = Images[i];
				// Only the card's own images get card-based ids; ads and related images keep what
				// MooshFromCardEx or the JSON gave them.
				if (!Image.IsAd && !Image.IsRelated) {
					if (Image.Source != null) {
						// An image counts as stripped when its source is a plain http address; any
						// other scheme, https included, sets IsStripped to false.
						Image.IsStripped = Image.Source.StartsWith("http://");
					}
					Image.IsPreview = Audit.IsPreview;
					Image.FolderId = String.Format("{0}_{1}", ShortCode, Audit.Serial);
					// With ShortCode "ABC", serial "S" and version 3, image 2 gets folder "ABC_S"
					// and file "ABC_v3_2", or "ABC_2" when the card is a preview. The index i is
					// the position in the list passed in.
					Image.FileId = String.Format("{0}_{1}", Audit.IsPreview ? ShortCode : String.Format("{0}_v{1}", ShortCode, CardVersion), i.ToString());
					Image.IsQuantised = true;
				}
			}

			// The QR code images use the same folder and file prefix as the card images, so they
			// land beside them.
			QrCode.SetImageMeta(Audit.IsPreview, String.Format("{0}_{1}", ShortCode, Audit.Serial), Audit.IsPreview ? ShortCode : String.Format("{0}_v{1}", ShortCode, CardVersion));
		}
		
		#endregion
		
		
		
		
		#region Json
		
		/// <summary>
		/// Fills this card from a "ralsaliocard" JObject; subclasses override it and add their own
		/// fields.
		/// </summary>
		protected virtual void FromJson(JObject JsonObject) {

			#region Audit

			// Audit is read first because its SchemaVersion decides how image_quality is parsed
			// below; it must hold a parseable number or Double.Parse throws.
			Audit = new Audit(JsonObject);

			#endregion

			#region Card

			CardVersion = JsonUtil.JsonInt(JsonObject, JsonUtil.RalsalioCardPath("cardversion"), -1).Value;
			Checksum = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.checksum");
			CardType = (CardType)JsonUtil.JsonEnumInt(JsonObject, "ralsaliocard.type", typeof(CardType), CardType.Unknown);
			CardGroup = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.groupname");
			CardId = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.cardid");

			// preview

			JsonUtil.JsonList(JsonObject, PreviewList, "ralsaliocard.preview");

			ShortCode = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.shortcode");

			// star

			Star = new Ralsalio.Card.Items.Star(JsonObject, "ralsaliocard");

			// address

			Address = new Ralsalio.Card.Items.Address("Address", JsonObject);
			Mailing = new Ralsalio.Card.Items.Address("Mailing", JsonObject);

			// no_phone_1, no_phone_2, phones

			Phone1 = new Phone("Phone_1", JsonObject);
			Phone2 = new Phone("Phone_2", JsonObject);

			// image_quality

			double AuditVersion = Double.Parse(Audit.SchemaVersion, CultureInfo.InvariantCulture);
			// Schemas before 1.4 stored image_quality as an integer that ToImageQuality maps;
			// later ones store the enum name. ToJsonObject writes the same two forms.
			if (AuditVersion < 1.4) {
				int? InImageQuality = JsonUtil.JsonInt(JsonObject, "ralsaliocard.image_quality");
				if (InImageQuality.HasValue) {
					ImageQuality = InImageQuality.Value.ToImageQuality();
				}
			} else {
				ImageQuality = (Web.ImageQuality?)JsonUtil.JsonEnumString(JsonObject, "ralsaliocard.image_quality", typeof(Web.ImageQuality), null);
			}

			Url = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.url");

			// geodata

			GeoCode.Latitude = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.geodata.latitude");
			GeoCode.Longitude = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.geodata.longitude");

			DescriptionShort = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.description.short");
			DescriptionLong = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.description.long");

			SocialLinks = new SocialLinks(JsonObject);

			// Tags are a single comma-separated string; "a,b" becomes ["a", "b"] with no trimming
			// of spaces.
			String TagString = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.tags");
			if (TagString != null) {
				Tags = new List<string>(Regex.Split(TagString, ","));				
			}

			JsonUtil.JsonList(JsonObject, ListCategories, "ralsaliocard.listcategory");
			
			// images

			JsonUtil.JsonList(JsonObject, OriginalImages, "ralsaliocard.images");
			// The same JSON array fills two separate lists. OriginalImages stays as loaded and is
			// what gets serialised and indexed; Images is the working copy that CardEx can change.
			JsonUtil.JsonList(JsonObject, Images, "ralsaliocard.images");

			QrCode = new QrCode(JsonObject);

			// Related and Ads are derived from the loaded images, not read from their own JSON
			// keys.
			Related = GetRelated();
			Ads = GetAds();

			#endregion

			#region Thumbnail

			// Thumbnail stays null unless the key exists, which lets StripJson drop the key again
			// on output.
			if (JsonObject.SelectToken("ralsaliocard.thumbnail") != null) {
				Thumbnail = new CardImage(JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.thumbnail"), null, null, "Thumbnail");
			}

			#endregion

			#region Cover

			CoverImage1Index = JsonUtil.JsonInt(JsonObject, "ralsaliocard.cover_image");
			CoverImage2Index = JsonUtil.JsonInt(JsonObject, "ralsaliocard.cover_image_2");

			#endregion

			BingMaps = new BingMaps(JsonObject);

			// Image ids are set last, once ShortCode, CardVersion and Audit are all known.
			SetImageMeta(OriginalImages);
			SetImageMeta(Images);
		}

		/// <summary>
		/// Removes every property that ToJsonObject emitted for an unset value, so the output omits
		/// it instead of writing "" after ReplaceNulls. Each SelectToken here assumes the property
		/// exists, which holds for objects built by ToJsonObject.
		/// </summary>
		protected virtual void StripJson(JObject JsonObject) {

			// Each check tests the same sentinel that Initialise set: -1, null, Unknown or an
			// empty list.
			if (CardVersion == -1) {
				JsonObject.SelectToken("ralsaliocard.cardversion").Parent.Remove();
			}

			if (Checksum == null) {
				JsonObject.SelectToken("ralsaliocard.checksum").Parent.Remove();
			}

			if (CardType == CardType.Unknown) {
				JsonObject.SelectToken("ralsaliocard.type").Parent.Remove();
			}

			if (String.IsNullOrEmpty(CardGroup)) {
				JsonObject.SelectToken("ralsaliocard.groupname").Parent.Remove();
			}
			
      // cardnum and shortcode both carry ShortCode, so they are removed together.
      if (ShortCode == null) {
        JsonObject.SelectToken("ralsaliocard.shortcode").Parent.Remove();
        JsonObject.SelectToken("ralsaliocard.cardnum").Parent.Remove();
			}

			if (CardId == null) {
				JsonObject.SelectToken("ralsaliocard.cardid").Parent.Remove();
			}

			if (PreviewList.Count <= 0) {
				JsonObject.SelectToken("ralsaliocard.preview").Parent.Remove();
			}

			Star.StripJson(JsonObject, "ralsaliocard");

			Address.StripJson(JsonObject);
			Mailing.StripJson(JsonObject);

			Phone1.StripJson(JsonObject);
			Phone2.StripJson(JsonObject);

			if (!ImageQuality.HasValue) {
				JsonObject.SelectToken("ralsaliocard.image_quality").Parent.Remove();
			}

			if (Url == null) {
				JsonObject.SelectToken("ralsaliocard.url").Parent.Remove();
			}

			if (GeoCode.Longitude == null) {
				JsonObject.SelectToken("ralsaliocard.geodata.longitude").Parent.Remove();
			}

			if (GeoCode.Latitude == null) {
				JsonObject.SelectToken("ralsaliocard.geodata.latitude").Parent.Remove();
			}

			// Longitude and latitude are removed one by one first; the whole geodata object goes
			// only when GeoCode reports empty.
			if (GeoCode.IsEmpty) {
				JsonObject.SelectToken("ralsaliocard.geodata").Parent.Remove();
			}
			
			if (Tags.Count <= 0) {
				JsonObject.SelectToken("ralsaliocard.tags").Parent.Remove();
			}

			if (ListCategories == null) {
				JsonObject.SelectToken("ralsaliocard.listcategory").Parent.Remove();
			}

			if (DescriptionShort == null) {
				JsonObject.SelectToken("ralsaliocard.description.short").Parent.Remove();
			}

			if (DescriptionLong == null) {
				JsonObject.SelectToken("ralsaliocard.description.long").Parent.Remove();
			}

			// The description container goes once both of its children are gone.
			if (DescriptionShort == null && DescriptionLong == null) {
				JsonObject.SelectToken("ralsaliocard.description").Parent.Remove();	
			}

			SocialLinks.StripJson(JsonObject);

			// Per image, ad_shortcode is dropped when the image has no ad; the index i matches
			// because the JSON images array was built from OriginalImages in order.
			for (int i = 0; i < OriginalImages.Count; i++) {
				if (String.IsNullOrEmpty(OriginalImages[i].Ad) && JsonObject.SelectToken(String.Format("ralsaliocard.images[{0}].ad_shortcode", i.ToString())) != null) {
					JsonObject.SelectToken(String.Format("ralsaliocard.images[{0}].ad_shortcode", i.ToString())).Parent.Remove();
				}
			}

			if (OriginalImages.Count <= 0) {
				JsonObject.SelectToken("ralsaliocard.images").Parent.Remove();
			}

			QrCode.StripJson(JsonObject);

			if (Thumbnail == null) {
				JsonObject.SelectToken("ralsaliocard.thumbnail").Parent.Remove();
			}

			if (!CoverImage1Index.HasValue) {
				JsonObject.SelectToken("ralsaliocard.cover_image").Parent.Remove();
			}

			if (!CoverImage2Index.HasValue) {
				JsonObject.SelectToken("ralsaliocard.cover_image_2").Parent.Remove();
			}

			BingMaps.StripJson(JsonObject);


			// Removes listcategory when the list is empty; ToJsonObject always emits it as an
			// array.
			if (ListCategories.Count <= 0) {
				JsonObject.SelectToken("ralsaliocard.listcategory").Parent.Remove();
			}

			
			// Audit strips its own fields last, after the card-level keys.
			Audit.StripJson(JsonObject);
		}

		/// <summary>
		/// Walks the token tree depth first and gives every null JValue the replacement value.
		/// Containers are recursed into, so nested objects and arrays are covered. Non-null values
		/// are left untouched.
		/// </summary>
		protected void ReplaceNulls(JToken JsonToken, object Replacement) {
			if (JsonToken is JValue) {
				JValue Value = JsonToken as JValue;
				if (Value.Value == null) {
					Value.Value = Replacement;
				}
			}

			if (JsonToken is JContainer) {
				foreach (JToken Child in (JsonToken as JContainer).Children()) {
					ReplaceNulls(Child, Replacement);
				}
			}
		}

		/// <summary>
		/// Builds the full card JSON from an anonymous object; every key is present, with null for
		/// unset values, and StripJson decides which ones survive.
		/// </summary>
		protected virtual JObject ToJsonObject() {

			object ImageQualityMember = null;
			// SchemaVersion must parse as a number; it selects the image_quality encoding below.
			double AuditVersion = Double.Parse(Audit.SchemaVersion, CultureInfo.InvariantCulture);

			// Quality "High" is written as "high" from schema 1.4 on, and as its integer from
			// ToInt for older schemas.
			if (ImageQuality.HasValue) {
				ImageQualityMember = ImageQuality.Value.ToString().ToLower();
				if (AuditVersion < 1.4) {
					ImageQualityMember = ImageQuality.Value.ToInt();
				}
			}

			// The property names here are the JSON keys that FromJson, StripJson and
			// VerifiableJsonObject look up by path, so renaming one means changing those paths
			// too.
			var query = new {
				ralsaliocard = new {
					#region Audit

					schemaversion = Audit.SchemaVersion,
					creation_time = Audit.JsonCreated.HasValue ? DateTimeUtil.ToIsoString(Audit.JsonCreated.Value) : null,

					#endregion

					#region Card

					cardversion = CardVersion.ToString(),
					checksum = Checksum,
					type = CardType,
					cardnum = ShortCode,
					shortcode = ShortCode,
					cardid = CardId,
					groupname = CardGroup,
					preview = PreviewList.Select(Preview => Preview),

					star = new {
						id = Star.Id,
						star_id = Star.StarId,
						friendly_name = Star.FriendlyName
					},

					address = new {
						address = new {
							address_1 = Address.Address1,
							address_2 = Address.Address2,
							city = Address.City,
							state = Address.State,
							zip = Address.Zip,
							country = Address.Country
						},

						mailing = new {
							address_1 = Mailing.Address1,
							address_2 = Mailing.Address2,
							city = Mailing.City,
							state = Mailing.State,
							zip = Mailing.Zip,
							country = Mailing.Country
						}
					},

					phone = new {
						phone_1_country_code = Phone1.CountryCode,
						phone_1_country_name = Phone1.CountryName,
						phone_1 = Phone1.Number,
						phone_1_formatted = Phone1.Formatted,
						phone_1_ext = Phone1.Extension,

						phone_2_country_code = Phone2.CountryCode,
						phone_2_country_name = Phone2.CountryName,
						phone_2 = Phone2.Number,
						phone_2_formatted = Phone2.Formatted,
						phone_2_ext = Phone2.Extension
					},

					image_quality = ImageQualityMember,
					url = Url,

					geodata = new {
						latitude = GeoCode.Latitude,
						longitude = GeoCode.Longitude
					},

					tags = String.Join(",", Tags.ToArray()),
					listcategory = ListCategories.Select(Category => Category),

					description = new {
						@short = DescriptionShort,
						@long = DescriptionLong
					},

					#region Social Media

					social = SocialLinks.ToJsonObject(),

					#endregion

					card_expiry = Audit.Expiry.HasValue ? Audit.Expiry.Value.ToString("yyyy-MM-dd") : null,
					images = OriginalImages.Select(Image => new { image = Image.Source, shortcode = Image.Related, ad_shortcode = Image.Ad, title = String.IsNullOrEmpty(Image.Description) ? Image.Title : string.Format("{0}\n{1}", Image.Title, Image.Description), product_link = Image.ProductLink, type = Image.Orientation, checksum = Image.Checksum }),

					thumbnail = Thumbnail == null ? null : Thumbnail.Source,

					cover_image = CoverImage1Index,
					cover_image_2 = CoverImage2Index,

					displayad = Audit.DisplayAds ? 1 : 0,

					aqrcode = new System.Collections.Generic.Dictionary<string, string> { { "normal", QrCode.Normal == null ? null : QrCode.Normal.Source }, { "plain", QrCode.Plain == null ? null : QrCode.Plain.Source }, { "mini", QrCode.Mini == null ? null : QrCode.Mini.Source } },

					bingmaps = new System.Collections.Generic.Dictionary<string, string> { { "default", BingMaps.Default }, { "marker", BingMaps.Marker }, { "tick", BingMaps.Tick }, { "frontofcard", BingMaps.FrontOfCard }, { "logo", BingMaps.Logo } },

					#endregion

					#region Flags

					stubcard = Audit.IsStub ? "1" : "0",
					owncard = Audit.IsOwned ? "1" : "0",
					previewcard = Audit.IsPreview ? "1" : "0"

					#endregion
				}
			};

			// JObject.FromObject turns the anonymous object into a mutable tree that StripJson can
			// edit.
			return JObject.FromObject(query);

		}

		/// <summary>
		/// Converts to Json, replacing null with ""
		/// </summary>
		/// <returns></returns>
		public String ToJson() {

			// Order matters: nulls mark the fields StripJson removes, so replacing them with ""
			// first would keep every empty key.
			JObject JsonObject = ToJsonObject();
			// StripJson can be overridden, so subclasses can drop their own unset keys here.
			StripJson(JsonObject);
			ReplaceNulls(JsonObject, "");

			return JsonConvert.SerializeObject(JsonObject);
		}

		/// <summary>
		/// Json wrapped in { "ralsalio" = [ ] }
		/// </summary>
		/// <returns></returns>
		public String ToJsonDeck() {
			// With ToJson giving {"ralsaliocard":{...}}, the deck is
			// {"ralsalio":[{"ralsaliocard":{...}}]}.
			return String.Format(@"{{""ralsalio"":[{0}]}}", ToJson());
		}

		/// <summary>
		/// Converts to Ralsalio Stub Json Object, replacing null with ""
		/// </summary>
		/// <returns></returns>
		public JObject ToStubObject() {

			// A fresh Base holds only identifying fields, so every other key is stripped from the
			// stub.
			Base Stub = new Base();

			Stub.ShortCode = ShortCode;
			Stub.Star.Id = Star.Id;
			Stub.Star.StarId = Star.StarId;
			Stub.CardVersion = CardVersion;
			Stub.CardType = CardType;

			Stub.Audit.SchemaVersion = Audit.SchemaVersion;
			// Marks the stub and stamps it with the local current time rather than the card's
			// creation time.
			Stub.Audit.IsStub = true;
			Stub.Audit.JsonCreated = DateTime.Now;
			Stub.Audit.IsPreview = Audit.IsPreview;

			// The stub carries at most one image, a copy of the first original image.
			if (OriginalImages.Count > 0) {
				Stub.OriginalImages.Add(new CardImage(OriginalImages[0]));
			}

			// The stub is serialised through its own ToJsonObject, StripJson and ReplaceNulls, the
			// same chain ToJson uses.
			JObject JsonObject = Stub.ToJsonObject();
			Stub.StripJson(JsonObject);
			Stub.ReplaceNulls(JsonObject, "");

			return JsonObject;

		}

		/// <summary>
		/// Internal returns bare JSON; any other format returns a file with a block comment of
		/// instructions and the card URL, then the stub wrapped like ToJsonDeck.
		/// </summary>
		public String ToStub(StubFormat StubFormat) {

			JObject JsonObject = ToStubObject();

			// Internal output carries the stub object alone, without the "ralsalio" array wrapper.
			if (StubFormat == StubFormat.Internal) {
				return JsonConvert.SerializeObject(JsonObject);
			}

			// Braces are doubled in the format string to emit literal JSON braces around the
			// serialised stub.
			return String.Format("/*{0}{1}{2}{3}*/\n{{\"ralsalio\":[{4}]}}",
														"\n\t" + String.Format("{0} {1}", Product.RalsalioR, @"""Stub"" Card") + "\n\n",
														"\t" + @"Do not modify the contents of this file" + "\n\n",
														"\t" + String.Format("If you do not have the {0} software installed locally, please copy and paste the link below into your", Product.Ralsalio) + "\n\t" +
															String.Format("favorite web browser to view the online version of this {0} Card. Whilst there, it is recommended to download", Product.Ralsalio) + "\n\t" +
															String.Format("the FREE {0} software so you can get full benefits of using {0} Cards", Product.Ralsalio) + "\n\n",
														"\t" + RalsalioUrl + "\n",
														JsonConvert.SerializeObject(JsonObject));
		}

		#endregion

		#region DB

		protected virtual void FromDocument(Document Document) {

			#region Card

			CardVersion = LuceneUtil.FieldInt(Document.Get("CardVersion"), -1).Value;
			Checksum = Document.Get("Checksum");
			CardType = (CardType)LuceneUtil.FieldEnumString(Document.Get("CardType"), typeof(CardType), CardType.Unknown);
			CardGroup = Document.Get("CardGroup");
			ShortCode = Document.Get("ShortCode");
			CardId = Document.Get("CardId");

			Document.DocumentList(PreviewList, "PreviewList");

			Star = new Star(Document);
			
			Address = new Address("Address", Document);
			Mailing = new Address("Mailing", Document);

			Phone1 = new Phone("Phone_1", Document);
			Phone2 = new Phone("Phone_2", Document);

			// image_quality

			double AuditVersion = Double.Parse(Audit.SchemaVersion, CultureInfo.InvariantCulture);
			// This branch reads Audit.SchemaVersion from the Audit present at this point; the
			// Audit stored in the Document is only assigned further down.
			if (AuditVersion < 1.4) {
				int? InImageQuality = LuceneUtil.FieldInt(Document.Get("ImageQuality"), null);
				if (InImageQuality.HasValue) {
					ImageQuality = InImageQuality.Value.ToImageQuality();
				}
			} else {
				ImageQuality = (Web.ImageQuality?)LuceneUtil.FieldEnumString(Document.Get("ImageQuality"), typeof(Web.ImageQuality), null);
			}

			Url = Document.Get("Url");

			GeoCode.Latitude = Document.Get("GeoCode.Latitude");
			GeoCode.Longitude = Document.Get("GeoCode.Longitude");

			DescriptionShort = Document.Get("Description.Short");
			DescriptionLong = Document.Get("Description.Long");

			SocialLinks = new SocialLinks(Document);

			String TagString = Document.Get("Tags");
			if (TagString != null) {
				Tags = new List<string>(Regex.Split(TagString, ","));
			}
			
			Document.DocumentList(ListCategories, "ListCategory");
			
			// images

			Document.DocumentList(OriginalImages, "Images");
			Document.DocumentList(Images, "Images");

			QrCode = new QrCode(Document);

			Related = GetRelated();
			Ads = GetAds();

			#endregion

			#region Thumbnail

			// Unlike FromJson, a Thumbnail is always created here, with a null Source when the
			// field is missing.
			Thumbnail = new CardImage(Document.Get("Thumbnail"), null, null, "Thumbnail");

			#endregion

			#region Cover

			CoverImage1Index = LuceneUtil.FieldInt(Document.Get("CoverImage1Index"), null);
			CoverImage2Index = LuceneUtil.FieldInt(Document.Get("CoverImage2Index"), null);

			#endregion

			BingMaps = new BingMaps(Document);

			// CardEx and Meta are rebuilt only when the document carries their Created markers.
			if (Document.Get("CardEx.Created") != null) {
				CardEx = new CardEx(Document);
			}

			if (Document.Get("Meta.Created") != null) {
				Meta = new Meta(Document);
			}
			
			// Audit is assigned through its setter, which hooks IsPreview changes before
			// SetImageMeta runs below.
			Audit = new Audit(Document);

			// Image ids are derived from the stored serial and preview flag of the loaded Audit.
			SetImageMeta(OriginalImages);
			SetImageMeta(Images);
		}

		/// <summary>
		/// Writes the card as a stored Lucene Document; optional fields are left out when unset, so
		/// FromDocument sees null for them.
		/// </summary>
		public virtual Document ToDocument() {

			// Preview cards are never written to the index.
			if (Audit.IsPreview) {
				throw new InvalidOperationException("Audit.IsPreview is set; Card will not be indexed");
			}

			Document Document = new Document();

			#region Card

			// ShortCode and CardId are indexed untokenised for exact-match lookups; null is
			// written as "".
			Document.Add(new Field("ShortCode", ShortCode == null ? "" : ShortCode, Field.Store.YES, Field.Index.NOT_ANALYZED));
			Document.Add(new Field("CardId", CardId == null ? "" : CardId, Field.Store.YES, Field.Index.NOT_ANALYZED));
			Document.ListToFields(PreviewList, "PreviewList", Field.Store.YES, Field.Index.NO);
			// Only a real version is stored, so a missing field reads back as the -1 default.
			if (CardVersion != -1) {
				Document.Add(new Field("CardVersion", CardVersion.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
			}
			if (Checksum != null) {
				Document.Add(new Field("Checksum", Checksum, Field.Store.YES, Field.Index.NO));
			}
			if (CardType != CardType.Unknown) {
				Document.Add(new Field("CardType", CardType.ToString(), Field.Store.YES, Field.Index.ANALYZED));
			}

			// Always added; the two-character sequence keeps a card type sortable or searchable,
			// with "--" for Unknown.
			Document.Add(new Field("CardTypeSequence", CardTypeSequence, Field.Store.YES, Field.Index.ANALYZED));

			if (CardGroup != null) {
				Document.Add(new Field("CardGroup", CardGroup, Field.Store.YES, Field.Index.ANALYZED));
			}
			
			Star.ToDocument(Document);

			Address.ToDocument(Document);
			Mailing.ToDocument(Document);

			Phone1.ToDocument(Document);
			Phone2.ToDocument(Document);

			// image_quality

			if (ImageQuality.HasValue) {
				Document.Add(new Field("ImageQuality", ImageQuality.ToString(), Field.Store.YES, Field.Index.NO));
			}

			if (!String.IsNullOrEmpty(Url)) {
				Document.Add(new Field("Url", Url, Field.Store.YES, Field.Index.ANALYZED));
			}

			if (!String.IsNullOrEmpty(GeoCode.Latitude)) {
				Document.Add(new Field("GeoCode.Latitude", GeoCode.Latitude, Field.Store.YES, Field.Index.NO));
			}
			if (!String.IsNullOrEmpty(GeoCode.Longitude)) {
				Document.Add(new Field("GeoCode.Longitude", GeoCode.Longitude, Field.Store.YES, Field.Index.NO));
			}

			if (!String.IsNullOrEmpty(DescriptionShort)) {
				Document.Add(new Field("Description.Short", DescriptionShort, Field.Store.YES, Field.Index.ANALYZED));
			}
			if (!String.IsNullOrEmpty(DescriptionLong)) {
				Document.Add(new Field("Description.Long", DescriptionLong, Field.Store.YES, Field.Index.ANALYZED));
			}
			
			SocialLinks.ToDocument(Document);

			if (Tags.Count > 0) {
				Document.Add(new Field("Tags", string.Join(",", Tags.ToArray()), Field.Store.YES, Field.Index.ANALYZED));
			}

			Document.ListToFields(ListCategories, "ListCategory", Field.Store.YES, Field.Index.ANALYZED);

			// Only OriginalImages are stored; Images is rebuilt from them on load.
			Document.ListToFields(OriginalImages, "Images", Field.Store.YES, Field.Index.NO);

			QrCode.ToDocument(Document);

			#endregion

			#region Thumbnail

			if (Thumbnail != null && !String.IsNullOrEmpty(Thumbnail.Source)) {
				Document.Add(new Field("Thumbnail", Thumbnail.Source, Field.Store.YES, Field.Index.NO));
			}

			#endregion

			#region Cover

			if (CoverImage1Index.HasValue) {
				Document.Add(new Field("CoverImage1Index", CoverImage1Index.ToString(), Field.Store.YES, Field.Index.NO));
			}
			if (CoverImage2Index.HasValue) {
				Document.Add(new Field("CoverImage2Index", CoverImage2Index.ToString(), Field.Store.YES, Field.Index.NO));
			}

			#endregion

			BingMaps.ToDocument(Document);

			if (CardEx != null) {
				CardEx.ToDocument(Document);
			}
			if (Meta != null) {
				Meta.ToDocument(Document);
			}

			Audit.ToDocument(Document);

			return Document;
		}
		
		/// <summary>
		/// Chooses the subclass from the CardType field, stored as the enum name; a missing or
		/// unknown value gives a plain Base.
		/// </summary>
		public static Base DocumentToCard(Document Document) {
			CardType CardType = (CardType)LuceneUtil.FieldEnumString(Document.Get("CardType"), typeof(CardType), CardType.Unknown);

			// Listing, Division and Department all share the Listing class.
			switch (CardType) {
				case CardType.Listing:
				case CardType.Division:
				case CardType.Department:
					return new Listing(Document);

				case CardType.Business:
					return new Business(Document);

				case CardType.Info:
					return new Info(Document);

				case CardType.Personal:
					return new Personal(Document);

				case CardType.RealEstate:
					return new RealEstate(Document);

				default:
					return new Base(Document);
			}
		}
		
		#endregion

		/// <summary>
		/// Parses the string and dispatches on the parsed object; invalid JSON throws from
		/// JObject.Parse.
		/// </summary>
		public static Base JsonToCard(String Json) {
			JObject JsonObject = null;
			try {
				JsonObject = JObject.Parse(Json);
				return JsonToCard(JsonObject);
			} finally {
				JsonObject = null;
			}
		}

		/// <summary>
		/// Reads ralsaliocard.type as an integer and builds the matching subclass, whose
		/// constructor runs FromJson.
		/// </summary>
		public static Base JsonToCard(JObject JsonObject) {
			CardType CardType = (CardType)JsonUtil.JsonEnumInt(JsonObject, "ralsaliocard.type", typeof(CardType), CardType.Unknown);

			switch (CardType) {
				case CardType.Listing:
				case CardType.Division:
				case CardType.Department:
					return new Listing(JsonObject);

				case CardType.Business:
					return new Business(JsonObject);

				case CardType.Personal:
					return new Personal(JsonObject);

				case CardType.Info:
					return new Info(JsonObject);

				case CardType.RealEstate:
					return new RealEstate(JsonObject);

				default:
					return new Base(JsonObject);
			}
		}

		/// <summary>
		/// Creates a CardEx if none exists, loads it from the database and merges its ads and links
		/// into Images.
		/// </summary>
		public void LoadCardEx(RalsalioDatabase Database) {
			if (CardEx == null) {
				// Assigning through the setter already merges once; the merge after Load applies
				// the loaded data.
				CardEx = Card.CardEx.NewCardEx(this);
			}
			CardEx.Load(Database);

			// Runs after Load so the freshly loaded ads and links overwrite the image slots.
			MooshFromCardEx();

			OnPropertyChanged("CardEx");
		}

		/// <summary>
		/// Writes CardEx only when it exists and reports changes; the preview flag is passed along
		/// to Save.
		/// </summary>
		public void SaveCardEx(RalsalioDatabase Database) {
			if (CardEx == null) {
				return;
			}
			if (CardEx.Dirty) {
				CardEx.Save(Database, Audit.IsPreview);
			}
		}

		/// <summary>
		/// Keeps a Meta object whether or not Load finds stored data, so an editor always has one
		/// to fill.
		/// </summary>
		public void PrepareMetaForEdit(RalsalioDatabase Database) {
			if (Meta == null) {
				Meta = Card.Meta.NewMeta(this);
			}
			Meta.Load(Database);
		}

		/// <summary>
		/// Replaces Meta only when Load reports success; otherwise any existing Meta, or null,
		/// remains.
		/// </summary>
		public void LoadMeta(RalsalioDatabase Database) {
			Meta IncomingMeta = Card.Meta.NewMeta(this);
			if (IncomingMeta.Load(Database)) {
				Meta = IncomingMeta;
			}
		}

		public void SaveMeta(RalsalioDatabase Database) {
			if (Meta == null) {
				return;
			}
			if (Meta.Dirty) {
				Meta.Save(Database);
			}
		}



		#region Verification

		/// <summary>
		/// Rewrites the JSON into the shape it had under the card's schema version, because the
		/// stored checksum was computed on that shape.
		/// </summary>
		protected virtual void VerifiableJsonVersion(JObject JsonObject, double SchemaVersion) {

			if (JsonObject.SelectToken(JsonUtil.RalsalioCardPath("images")) != null) {
				int ImageCount = JsonObject.SelectToken(JsonUtil.RalsalioCardPath("images")).Count();
				for (int i = 0; i < ImageCount; i++) {
					JToken Image = JsonObject["ralsaliocard"]["images"][i];

					// Schemas before 1.2 had no per-image shortcode or ad_shortcode, so both are
					// removed for older cards.
					if (SchemaVersion < 1.2 && Image["shortcode"] != null) {
						Image["shortcode"].Parent.Remove();
					}

					if (SchemaVersion < 1.2 && Image["ad_shortcode"] != null) {
						Image["ad_shortcode"].Parent.Remove();
					}
				}
			}


			// remove phone formatting
			Phone1.VerifiableJsonVersion(JsonObject, SchemaVersion);
			Phone2.VerifiableJsonVersion(JsonObject, SchemaVersion);

			// social
			SocialLinks.VerifiableJsonVersion(JsonObject, SchemaVersion);

			// qrcode
			QrCode.VerifiableJsonVersion(JsonObject, SchemaVersion);

			// audit
			Audit.VerifiableJsonVersion(JsonObject, SchemaVersion);
		}

		/// <summary>
		/// Edits the given JObject in place into the canonical form that is signed, and returns the
		/// same object. When Trim is false, every image entry needs a "type" property, since the
		/// sequence is inserted before it.
		/// </summary>
		protected virtual JObject VerifiableJsonObject(JObject JsonObject, bool WithChecksum, bool Trim) {
			double CurrentSchemaVersion = Double.Parse(Ralsalio.Card.Audit.CurrentSchemaVersion, CultureInfo.InvariantCulture);

			double CardSchemaVersion;
			// A card without a schema version is treated as current, so no downgrade of the shape
			// takes place.
			if (!String.IsNullOrEmpty(Audit.SchemaVersion)) {
				CardSchemaVersion = Double.Parse(Audit.SchemaVersion, CultureInfo.InvariantCulture);
			} else {
				CardSchemaVersion = CurrentSchemaVersion;
			}

			// checksum is of previous schema version
			VerifiableJsonVersion(JsonObject, CardSchemaVersion);

			// remove unneeded properties
			if (JsonObject.SelectToken(JsonUtil.RalsalioCardPath("stubcard")) != null) {
				// Stub and preview flags never belong to the signed content.
				JsonObject.SelectToken(JsonUtil.RalsalioCardPath("stubcard")).Parent.Remove();
			}
			if (JsonObject.SelectToken(JsonUtil.RalsalioCardPath("previewcard")) != null) {
				JsonObject.SelectToken(JsonUtil.RalsalioCardPath("previewcard")).Parent.Remove();
			}


			// --- native json
			if (!WithChecksum && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("checksum")) != null) {
				// The checksum key is kept but blanked, so the signed text still has a checksum
				// property, just with an empty value.
				JsonObject["ralsaliocard"]["checksum"] = "";
			}
			#region

			// Trim drops values that can differ between copies of the same card: creation time,
			// ownership and map data.
			if (Trim) {
				if (JsonObject.SelectToken(JsonUtil.RalsalioCardPath("creation_time")) != null) {
					JsonObject.SelectToken(JsonUtil.RalsalioCardPath("creation_time")).Parent.Remove();
				}
				if (JsonObject.SelectToken(JsonUtil.RalsalioCardPath("owncard")) != null) {
					JsonObject.SelectToken(JsonUtil.RalsalioCardPath("owncard")).Parent.Remove();
				}
				if (JsonObject.SelectToken(JsonUtil.RalsalioCardPath("bingmaps")) != null) {
					JsonObject.SelectToken(JsonUtil.RalsalioCardPath("bingmaps")).Parent.Remove();
				}
			}

			if (JsonObject.SelectToken(JsonUtil.RalsalioCardPath("images")) != null) {
				int ImageCount = JsonObject.SelectToken(JsonUtil.RalsalioCardPath("images")).Count();
				for (int i = 0; i < ImageCount; i++) {
					JToken Image = JsonObject["ralsaliocard"]["images"][i];
					// Entries that are null or print as an empty string are skipped.
					if (Image != null && Image.ToString() != "") {

						// very old version
						if (Image["ad_shortcode"] != null) {
							Image["ad_shortcode"].Parent.Remove();
						}

						if (Trim) {
							if (Image["type"] != null) {
								Image["type"].Parent.Remove();
							}
							if (Image["sequence"] != null) {
								Image["sequence"].Parent.Remove();
							}
						} else {
							// add sequence before the type element
							JContainer Parent = Image["type"].Parent;
							// Inserts "sequence": i just before "type"; for the third image that
							// is "sequence": 2.
							Parent.AddBeforeSelf(new JProperty("sequence", new JValue(i)));
						}
					}
				}
			}
			#endregion

			// Nulls become "" so the serialised text matches what ToJson would emit for them.
			ReplaceNulls(JsonObject, "");

			return JsonObject;
		}

		/// <summary>
		/// Builds a card of the matching subclass from the JSON so its overrides apply, then
		/// canonicalises the caller's JObject in place. Types without a case here, Unknown
		/// included, go through Base.
		/// </summary>
		public static String VerifiableJson(JObject JsonObject, bool WithChecksum, bool Trim) {

			JObject ProcessedJsonObject = null;

			CardType CardType = (CardType)JsonUtil.JsonEnumInt(JsonObject, "ralsaliocard.type", typeof(CardType), CardType.Unknown);
			switch (CardType) {
				case CardType.Listing:
				case CardType.Division:
				case CardType.Department:
					ProcessedJsonObject = new Listing(JsonObject).VerifiableJsonObject(JsonObject, WithChecksum, Trim);
					break;

				case CardType.Business:
					ProcessedJsonObject = new Business(JsonObject).VerifiableJsonObject(JsonObject, WithChecksum, Trim);
					break;

				case CardType.Personal:
					ProcessedJsonObject = new Personal(JsonObject).VerifiableJsonObject(JsonObject, WithChecksum, Trim);
					break;

				case CardType.RealEstate:
					ProcessedJsonObject = new RealEstate(JsonObject).VerifiableJsonObject(JsonObject, WithChecksum, Trim);
					break;


				default:
					ProcessedJsonObject = new Base(JsonObject).VerifiableJsonObject(JsonObject, WithChecksum, Trim);
					break;
			}

			// UnicodeEscape is applied to the serialised text, the same step the instance overload
			// applies, so both produce the same bytes for the same card.
			return Util.UnicodeEscape(JsonConvert.SerializeObject(ProcessedJsonObject));
		}

		/// <summary>
		/// Converts Json to Verifiable JSON, removing child properties. 
		/// Used for calculating the checksum.
		/// </summary>
		/// <param name="WithChecksum">Include the Checksum</param>
		/// <param name="Trim">Remove specific non verifiable elements, e.g. creation time, bing maps</param>
		public String VerifiableJson(bool WithChecksum, bool Trim) {
			// Works on a fresh ToJsonObject without StripJson, so keys for unset values are
			// present with "" in the canonical text.
			JObject JsonObject = VerifiableJsonObject(ToJsonObject(), WithChecksum, Trim);
			return Util.UnicodeEscape(JsonConvert.SerializeObject(JsonObject));
		}


		/// <summary>
		/// Checks the card's RSA-SHA1 signature over its canonical JSON and over each image file
		/// that exists locally. The result is stored on CardEx and saved when it changed. It
		/// returns false when the check fails or throws.
		/// </summary>
		public bool Verify(RalsalioDatabase Database) {

			#region Preconditions

			if (Database == null) {
				throw new ArgumentNullException("Database");
			}

			if (Audit == null) {
				throw new InvalidOperationException("Missing Audit information");
			}

			if (String.IsNullOrEmpty(Audit.SchemaVersion)) {
				throw new InvalidOperationException("Missing card Schema Version");
			}

			#endregion

			#region Prepare state information

			// Captured so the finally block saves CardEx only when the verification result
			// changed.
			bool? PreviousVerified = Verified;

			// Clearing the stored result makes Verified read null while the check runs, which the
			// first UI refresh shows.
			if (CardEx != null) {
				CardEx.VerifiedChecksum = null;
			}

			// refresh ui
			Application UI = Application.Current;
			// Queued on the WPF dispatcher, not called directly, so bindings refresh on the UI
			// thread; with no Application, as in tests or services, no refresh is queued.
			Action ActionRefreshUI = delegate {
				OnPropertyChanged("CardEx");
				OnPropertyChanged("Verified");
			};
			if (UI != null) {
				UI.Dispatcher.BeginInvoke(ActionRefreshUI);

			}
			#endregion

			try {

				// Each schema version has its own public key; without one, the error tells apart
				// being offline and the key simply missing.
				if (UserSettings.PublicKey(Audit.SchemaVersion) == null) {
					if (!NetUtil.IsConnectedToInternet) {
						throw new InternetConnectionException(@"Internet connection required. Cannot verify data integrity of this card. Please check your Internet connection and try again.");
					}
					throw new MissingPublicKeyException(Audit.SchemaVersion, "Caution - Cannot verify data integrity of this card. Try resetting the Card (click on the menu button and then click Reset).");
				}

				// A null or empty checksum throws a ChecksumException, which Verified then reports
				// as null until resolved.
				if (Checksum == null) {
					throw new ChecksumException(String.Format("Cannot verify Card with null Checksum - {0} | {1}", ShortCode, CardId));
				}

				if (Checksum == "") {
					throw new ChecksumException(String.Format("Cannot verify Card with empty Checksum - {0} | {1}", ShortCode, CardId));
				}

				String PublicKeyXml = Util.ToUnsecureString(UserSettings.PublicKey(Audit.SchemaVersion).Key);

				if (PublicKeyXml.Trim() == "") {
					throw new ChecksumException("Missing public key");
				}

				// The stored key text is decoded from base64 and parsed by PublicKeyFactory as an
				// encoded public key, then used as an RSA key.
				RsaKeyParameters PublicKey = PublicKeyFactory.CreateKey(Convert.FromBase64String(PublicKeyXml)) as RsaKeyParameters;
				byte[] ChecksumBytes = Convert.FromBase64String(Checksum);
				// The signed text is the canonical JSON with the checksum blanked and trimmed,
				// encoded as UTF-8.
				byte[] BytesToVerify = Encoding.UTF8.GetBytes(VerifiableJson(false, true));

				// A signer is prepared for verification (Init with false) using SHA-1 with PKCS#1
				// RSA.
				ISigner Signer = SignerUtilities.GetSigner("SHA1WithRSAEncryption");
				Signer.Init(false, PublicKey);
				Signer.BlockUpdate(BytesToVerify, 0, BytesToVerify.Length);
				// This local shadows the Verified property inside the try block; the finally block
				// and the return below read the property, which reflects CardEx.
				bool Verified = false;

				// CardEx must exist before the result is written to it below.
				if (CardEx == null) {
					LoadCardEx(Database);
				}


				Verified = Signer.VerifySignature(ChecksumBytes);


				#region verify images

				if (Verified) {

					// Image signatures are checked only after the JSON signature passes; an image
					// whose file is not present locally is skipped and does not fail the card.
					foreach (CardImage Image in OriginalImages) {
						if (File.Exists(Image.ImageFile(Env.ImagesFolder))) {

							// Image.Checksum must be valid base64, or Convert throws and the catch
							// below records the exception.
							ChecksumBytes = Convert.FromBase64String(Image.Checksum);
							BytesToVerify = File.ReadAllBytes(Image.ImageFile(Env.ImagesFolder));
							String Base64 = Convert.ToBase64String(BytesToVerify);
							// The image signature covers the UTF-8 bytes of the file's base64
							// text, not the raw file bytes.
							BytesToVerify = Encoding.UTF8.GetBytes(Base64);

							Signer = SignerUtilities.GetSigner("SHA1WithRSAEncryption");
							Signer.Init(false, PublicKey);
							Signer.BlockUpdate(BytesToVerify, 0, BytesToVerify.Length);

							// A fresh signer is used per image; any single failure turns the
							// overall result false.
							Verified = Verified && Signer.VerifySignature(ChecksumBytes);
						}
					}
				}
				#endregion

				// Writing both values lets the Verified property report the new result.
				CardEx.VerifiedChecksum = Verified;
				CardEx.ExceptionState = ExceptionState.None;

			} catch (Exception e) {
				// Any failure, including a missing key or a bad checksum, is logged and stored on
				// CardEx instead of being rethrown.
				Log.WarnException(e.Message, e);
				if (CardEx == null) {
					LoadCardEx(Database);
				}
				CardEx.Exception = e;
			} finally {
				// Compares the state before the call with the state now, so an unchanged result is
				// not written back.
				if (PreviousVerified != Verified) {
					SaveCardEx(Database);
				}

				if (UI != null) {
					UI.Dispatcher.BeginInvoke(ActionRefreshUI);
				}
			}

			// A null result, such as after an unresolved ChecksumException, is reported as false.
			if (Verified.HasValue) {
				return Verified.Value;
			}
			return false;
		}

		#endregion

		/// <summary>
		/// Null means not yet known: either no CardEx exists or a ChecksumException was recorded
		/// and not resolved. Otherwise it returns the stored result.
		/// </summary>
		public bool? Verified {
			get {
				if (CardEx == null) {
					return null;
				}
				if (CardEx.Exception is ChecksumException && CardEx.ExceptionState != ExceptionState.Resolved) {
					return null;
				}

				return CardEx.VerifiedChecksum;
			}
		}

		/// <summary>
		/// A card counts as valid when it has a schema version, a ShortCode, a version above zero
		/// and a known type.
		/// </summary>
		public bool IsValid {

			get {
				return !String.IsNullOrEmpty(Audit.SchemaVersion) &&
				!String.IsNullOrEmpty(ShortCode) &&
				CardVersion > 0 &&
				!(CardType == Ralsalio.Card.CardType.Unknown);
			}
		}
		
		#region Lookup values


		/// <summary>
		/// Free slot for attaching any object to the card; it is not serialised or indexed.
		/// </summary>
		public object Aux {
			get {
				return mAux;
			}
			set {
				if (value != mAux) {
					mAux = value;
					OnPropertyChanged("Aux");
				}
			}
		}

		public int CardVersion { get; set; }

		public String Checksum { get; set; }

		public CardType CardType { get; set; }

		/// <summary>
		/// Pads the numeric type to two characters with '#': a value of 5 gives "5#", 12 gives "12"
		/// and Unknown gives "--".
		/// </summary>
		public String CardTypeSequence {
			get {
				if (CardType == CardType.Unknown) {
					return "--";
				}
				return ((short)CardType).ToString().PadRight(2).Replace(" ", "#");
			}
		}

		public virtual String CardTypeDisplay { 
			get {
				return "Unknown";
			}
		}

		public virtual String CardSubTypeDisplay {
			get {
				return "Unknown";
			}
		}

		public String CardGroup { get; set; }

		/// <summary>
		/// Appends the star id to a non-empty group: group "G" with StarId "7" gives "G*7";
		/// otherwise the group alone or "" is returned.
		/// </summary>
		public String CardGroupDisplay {
			get {
				String Group = CardGroup != null ? CardGroup : "";

				if (String.IsNullOrEmpty(Group) || Star == null || Star.StarId == null) {
					return Group;
				}

				return String.Format("{0}*{1}", Group, Star.StarId);
			}
		}

		public String ShortCode { get; set; }

		public String CardId { get; set; }

		public IList<String> PreviewList { get; set; }
		#endregion


		#region Star

		public Star Star { get; set; }

		#endregion

		#region Address

		public Address Address { get; set; }

		#endregion

		#region Mailing

		public Address Mailing { get; set; }

		#endregion

		#region Phone1

		public Phone Phone1 { get; set; }

		#endregion

		#region Phone2

		public Phone Phone2 { get; set; }

		#endregion

		#region ImageQuality

		public ImageQuality? ImageQuality { get; set; }

		#endregion
		
		#region Url

		public String Url { get; set; }

		public String UrlDisplay {
			get {
				if (String.IsNullOrEmpty(Url)) {
					return Url;
				}
				return Url.Replace("http://", "").Replace("https://", "");
			}
		}

		#endregion

		#region GeoCode

		public GeoCode GeoCode { get; set; }
		#endregion


		#region Tags

		public IList<String> Tags { get; set; }

		#endregion

		#region ListCategories

		public IList<String> ListCategories { get; set; }

		/// <summary>
		/// The three category accessors return "" for a missing or null entry so display code needs
		/// no checks.
		/// </summary>
		public String ListCategory1 {
			get {
				if (ListCategories.Count < 1 || ListCategories[0] == null) {
					return "";
				}
				return ListCategories[0];
			}
		}

		public String ListCategory2 {
			get {
				if (ListCategories.Count < 2 || ListCategories[1] == null) {
					return "";
				}
				return ListCategories[1];
			}
		}

		public String ListCategory3 {
			get {
				if (ListCategories.Count < 3 || ListCategories[2] == null) {
					return "";
				}
				return ListCategories[2];
			}
		}

		/// <summary>
		/// Joins the non-empty first three categories with newlines, such as "A\nC" when the second
		/// is empty, and returns null when none has text.
		/// </summary>
		public String ListCategoryDisplay {
			get {
				String Display = "";

				if (!String.IsNullOrEmpty(ListCategory1)) {
					Display = String.Format("{0}{1}{2}", Display, String.IsNullOrEmpty(Display) ? "" : "\n", ListCategory1);
				}
				if (!String.IsNullOrEmpty(ListCategory2)) {
					Display = String.Format("{0}{1}{2}", Display, String.IsNullOrEmpty(Display) ? "" : "\n", ListCategory2);
				}
				if (!String.IsNullOrEmpty(ListCategory3)) {
					Display = String.Format("{0}{1}{2}", Display, String.IsNullOrEmpty(Display) ? "" : "\n", ListCategory3);
				}

				if (!String.IsNullOrWhiteSpace(Display)) {
					return Display;
				}
				return null;
					
			}
		}
		
		#endregion
		
		#region Description

		public String DescriptionShort { get; set; }

		public String DescriptionLong { get; set; }

		/// <summary>
		/// Renders the short description as a level-two heading and the long one as body text: "##
		/// S\n\nL", or either part alone.
		/// </summary>
		public virtual String MarkdownDescriptionDisplay {
			get {
				StringBuilder sb = new StringBuilder();
				if (!String.IsNullOrEmpty(DescriptionShort)) {
					sb.Append(String.Format("## {0}", DescriptionShort));
				}
				if (!String.IsNullOrEmpty(DescriptionLong)) {
					if (sb.Length > 0) {
						sb.Append("\n\n");
					}
					sb.Append(DescriptionLong);
				}

				return sb.ToString();
				
			}
		}

		public Boolean HasDescription {
			get {
				return !String.IsNullOrWhiteSpace(DescriptionShort) || !String.IsNullOrWhiteSpace(DescriptionLong);
			}
		}
		#endregion

		#region NameDisplay

		public virtual string NameDisplay {
			get {
				return Star.FriendlyName;
			}
		}
		#endregion

		#region Social Media

		public SocialLinks SocialLinks { get; set; }

		#endregion

		#region Images / Thumbnail / faces

		public IList<CardImage> OriginalImages { get; set; }

		public IList<CardImage> Images { get; set; }

		/// <summary>
		/// Keeps only images whose IsValid is true; built once per card, so later changes to Images
		/// are not picked up.
		/// </summary>
		public IList<CardImage> VisibleImages {
			get {
				if (mVisibleImages == null) {
					mVisibleImages = new List<CardImage>();
					for (int i = 0; i < Images.Count; i++) {
						if (Images[i].IsValid) {
							mVisibleImages.Add(Images[i]);
						}
					}
				}
				return mVisibleImages;
			}
		}

		public CardImage Thumbnail { get; set; }

		public int? CoverImage1Index { get; set; }

		/// <summary>
		/// Null when no index is set or the index is past the end of Images.
		/// </summary>
		public CardImage CoverImage1 {
			get {
				if (CoverImage1Index == null) {
					return null;
				}
				if (CoverImage1Index >= Images.Count) {
					return null;
				}
				return Images[CoverImage1Index.Value];
			}
		}

		public int? CoverImage2Index { get; set; }

		public CardImage CoverImage2 {
			get {
				if (CoverImage2Index == null) {
					return null;
				}
				if (CoverImage2Index >= Images.Count) {
					return null;
				}
				return Images[CoverImage2Index.Value];
			}
		}

		/// <summary>
		/// Picks CoverImage1Index first, then CoverImage2Index, then image 0. When there are no
		/// images or the index is out of range, it falls back to Thumbnail.
		/// </summary>
		public CardImage CoverImageOrThumbnail {
			get {

				int? Index = null;

				if (CoverImage2Index != null) {
					Index = CoverImage2Index;
				}
				if (CoverImage1Index != null) {
					Index = CoverImage1Index;
				}

				// Image 0 is the default only when neither cover index is set; a set but
				// out-of-range index goes to Thumbnail instead.
				if (CoverImage1Index == null && CoverImage2Index == null && Images.Count > 0) {
					Index = 0;
				}

				if (Index == null) {
					return Thumbnail;
				}

				// With 3 images and CoverImage1Index 4, the Thumbnail is returned.
				if (Index >= Images.Count) {
					return Thumbnail;
				}

				return Images[Index.Value];
			}
		}
		
		public QrCode QrCode { get; set; }

		/// <summary>
		/// Prefers the plain QR code when it has a source; otherwise the cover image chosen as in
		/// CoverImageOrThumbnail, defaulting to image 0.
		/// </summary>
		public CardImage QrCodePlainOrCoverImage {
			get {
				if (QrCode.Plain != null && !String.IsNullOrEmpty(QrCode.Plain.Source)) {
					return QrCode.Plain;
				}

				int? Index = null;

				if (CoverImage2Index != null) {
					Index = CoverImage2Index;
				}
				if (CoverImage1Index != null) {
					Index = CoverImage1Index;
				}

				// Unlike CoverImageOrThumbnail, there is no Thumbnail fallback: an empty Images
				// list gives null.
				if (Index == null) {
					Index = 0;
				}

				if (Index >= Images.Count) {
					return null;
				}

				return Images[Index.Value];
			}
		}

		#endregion

		#region Bing Maps

		public BingMaps BingMaps { get; set; }

		#endregion


		#region Audit

		/// <summary>
		/// Assigning null would throw when the handler is attached; Initialise and the loaders
		/// always pass an instance.
		/// </summary>
		public Audit Audit {
			get {
				return mAudit;
			}
			set {
				if (mAudit != value) {
					mAudit = value;
					// Toggling IsPreview switches file ids between the preview form and the
					// versioned form for both image lists.
					mAudit.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e) {
						if (e.PropertyName == "IsPreview") {
							SetImageMeta(OriginalImages);
							SetImageMeta(Images);
						}
					};
					OnPropertyChanged("Audit");
				}
			}
		}
		
		#endregion

		#region Related


		public IList<String> Related { get; set; }

		#endregion

		#region Ads


		public IList<String> Ads { get; set; }

		/// <summary>
		/// Assigning a new non-null CardEx merges its ads and links into Images before
		/// PropertyChanged is raised.
		/// </summary>
		public CardEx CardEx {
			get {
				return mCardEx;
			}
			set {
				if (mCardEx != value) {
					mCardEx = value;
					// Clearing CardEx to null leaves Images as they are.
					if (mCardEx != null) {
						MooshFromCardEx();
					}
					OnPropertyChanged("CardEx");
				}
			}
		}

		public Meta Meta {
			get {
				return mMeta;
			}
			set {
				if (mMeta != value) {
					mMeta = value;
					OnPropertyChanged("Meta");
				}
			}
		}
		

		/// <summary>
		/// Only Meta's unsaved changes count; CardEx has its own Dirty flag used by SaveCardEx.
		/// </summary>
		public bool Dirty {
			get {
				if (Meta == null) {
					return false;
				}
				return Meta.Dirty;
			}
		}
		#endregion

		#region Next and Previous

		/// <summary>
		/// Card Title in format {Name} {ShortCode*StarId}
		/// </summary>
		public String CardTitle {
			// With name "Cafe", Star.Id "X" and StarId "9" the title is "Cafe X*9"; the starred
			// part is left out unless both ids are present.
			get {

				String Name = String.IsNullOrEmpty(NameDisplay) ? "" : NameDisplay;
				String ShortX = String.IsNullOrEmpty(Star.Id) ? "" : Star.Id;
				String StarId = String.IsNullOrEmpty(Star.StarId) ? "" : Star.StarId;

				StringBuilder Title = new StringBuilder();
				if (!String.IsNullOrEmpty(Name)) {
					Title.Append(Name);
				}
				if (!String.IsNullOrEmpty(ShortX) && !String.IsNullOrEmpty(StarId)) {
					if (Title.Length > 0) {
						Title.Append(" ");
					}
					Title.Append(String.Format("{0}*{1}", ShortX, StarId));
				}

				return Title.ToString();
			}
		}

		/// <summary>
		/// Star.Id and Star.StarId must be set, since ToString is called on them; the pattern is
		/// "{name} {Id}_{StarId}.{extension}".
		/// </summary>
		public String Filename {
			get {
				return String.Format("{0} {1}_{2}.{3}", NameDisplay, Star.Id.ToString(), Star.StarId.ToString(), Env.FileExtension);
			}
		}
		#endregion

		/// <summary>
		/// The online card address is the configured card URL with ShortCode appended.
		/// </summary>
		public String RalsalioUrl {
			get {
				return String.Format(@"{0}{1}", Env.UrlCard, ShortCode);
			}
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises the event for the named property; a null name, as used by Validate, means all
		/// properties.
		/// </summary>
		protected void OnPropertyChanged(String Name) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(Name));
			}
		}
		#endregion
	}

	#endregion
}

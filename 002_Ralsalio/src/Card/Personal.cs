using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Lucene.Net.Documents;

namespace Ralsalio.Card
{
	/// <summary>
	/// Personal card type built on Base. String fields use null for absent and lists start empty,
	/// and the JSON and document methods depend on both.
	/// </summary>
	public class Personal : Base
	{
		// Constructors

		public Personal() { }
		/// <summary>
		/// Passes the JSON object straight to the base constructor; this constructor adds no steps
		/// of its own.
		/// </summary>
		public Personal(JObject JsonObject) : base(JsonObject) { }
		/// <summary>
		/// Same as the JSON constructor, but takes a Lucene Document.
		/// </summary>
		public Personal(Document Document) : base(Document) { }

		protected override void Initialise()
		{
			// Runs the base defaults first, so the personal values set below are the ones that
			// remain.
			base.Initialise();

			// Set after base.Initialise, so this value, and not any value the base assigns, is the
			// one kept.
			CardType = CardType.Personal;

			CompanyName = null;
			Alias = null;

			ContactTitle = null;
			ContactFirstName = null;
			ContactMiddleName = null;
			ContactLastName = null;
			ContactSuffix = null;

			Phone1 = new Items.Phone("Home");
			Mobile1 = new Items.Phone("Mobile_1");
			Mobile2 = new Items.Phone("Mobile_2");
			Fax = new Items.Phone("Fax");

			Gender = null;
			Birthday = null;
			Barcode = null;
			// Lists start empty rather than null, because StripJson reads their Count,
			// ToJsonObject enumerates them and the loaders add to these same instances.
			Education = new List<Items.History>();
			School = new List<Items.History>();
			College = new List<Items.History>();
			Employers = new List<Items.History>();
			Interests = new List<string>();
			Activities = new List<string>();
			Sports = new List<string>();
			Teams = new List<string>();
			Athletes = new List<string>();
			Music = new List<string>();
			Books = new List<string>();
			Movies = new List<string>();
			Television = new List<string>();
			Games = new List<string>();
		}

		// JSON

		protected override void FromJson(JObject JsonObject)
		{
			// Base fields are read first; the personal values below then replace the defaults
			// Initialise set.
			base.FromJson(JsonObject);

			// The keys are dotted paths into the nested JSON that ToJsonObject writes. For
			// example, ralsaliocard.name.contact_name.firstname matches the firstname member
			// inside contact_name inside name.
			CompanyName = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.company_name");
			Alias = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.alias");

			ContactTitle = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.contact_name.title");
			ContactFirstName = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.contact_name.firstname");
			ContactMiddleName = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.contact_name.middlename");
			ContactLastName = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.contact_name.lastname");
			ContactSuffix = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.contact_name.suffix");

			// Replaces the Phone1 instance from Initialise with one read from the JSON under the
			// same "Home" prefix.
			Phone1 = new Items.Phone("Home", JsonObject);
			Mobile1 = new Items.Phone("Mobile_1", JsonObject);
			Mobile2 = new Items.Phone("Mobile_2", JsonObject);
			Fax = new Items.Phone("Fax", JsonObject);

			Gender = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.personals.gender");
			Birthday = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.personals.birthday");
			Barcode = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.personals.barcode");
			// The last argument is the key of the description inside each entry and matches the
			// JProperty name ToJsonObject writes. So an employers entry {"employer": ..., "from":
			// ..., "to": ...} reads back into Employers. The list is passed in to be filled, and
			// nothing is assigned back to the property.
			JsonUtil.JsonList(JsonObject, Education, "ralsaliocard.personals.education", "education");
			JsonUtil.JsonList(JsonObject, School, "ralsaliocard.personals.school", "school");
			JsonUtil.JsonList(JsonObject, College, "ralsaliocard.personals.college", "college");
			JsonUtil.JsonList(JsonObject, Employers, "ralsaliocard.personals.employers", "employer");
			// Plain string lists take no item key because ToJsonObject writes them as arrays of
			// strings.
			JsonUtil.JsonList(JsonObject, Interests, "ralsaliocard.personals.interests");
			JsonUtil.JsonList(JsonObject, Activities, "ralsaliocard.personals.activities");
			JsonUtil.JsonList(JsonObject, Sports, "ralsaliocard.personals.sports");
			JsonUtil.JsonList(JsonObject, Teams, "ralsaliocard.personals.teams");
			JsonUtil.JsonList(JsonObject, Athletes, "ralsaliocard.personals.athletes");
			JsonUtil.JsonList(JsonObject, Music, "ralsaliocard.personals.music");
			JsonUtil.JsonList(JsonObject, Books, "ralsaliocard.personals.books");
			JsonUtil.JsonList(JsonObject, Movies, "ralsaliocard.personals.movies");
			JsonUtil.JsonList(JsonObject, Television, "ralsaliocard.personals.television");
			JsonUtil.JsonList(JsonObject, Games, "ralsaliocard.personals.games");
		}
		/// <summary>
		/// Expects a JObject shaped like ToJsonObject's output: each removal finds a value by path
		/// and deletes its parent JProperty. SelectToken returns null for a missing path, so a null
		/// field whose key is absent throws NullReferenceException here.
		/// </summary>
		protected override void StripJson(JObject JsonObject)
		{
			base.StripJson(JsonObject);

			// Only a null field is stripped; an empty string stays in the JSON.
			if (CompanyName == null) { JsonObject.SelectToken("ralsaliocard.name.company_name").Parent.Remove(); }
			if (Alias == null) { JsonObject.SelectToken("ralsaliocard.name.alias").Parent.Remove(); }

			if (ContactTitle == null) { JsonObject.SelectToken("ralsaliocard.name.contact_name.title").Parent.Remove(); }
			if (ContactFirstName == null) { JsonObject.SelectToken("ralsaliocard.name.contact_name.firstname").Parent.Remove(); }
			if (ContactMiddleName == null) { JsonObject.SelectToken("ralsaliocard.name.contact_name.middlename").Parent.Remove(); }
			if (ContactLastName == null) { JsonObject.SelectToken("ralsaliocard.name.contact_name.lastname").Parent.Remove(); }
			if (ContactSuffix == null) { JsonObject.SelectToken("ralsaliocard.name.contact_name.suffix").Parent.Remove(); }
			// Parents are removed only after their children, and only when all children were null.
			// contact_name goes when all five name parts are null, and name goes too only when
			// company and alias are also null. For example, with only Alias set, the five parts
			// and contact_name are removed, but name and alias remain.
			if (ContactTitle == null && ContactFirstName == null && ContactMiddleName == null && ContactLastName == null && ContactSuffix == null)
			{
				JsonObject.SelectToken("ralsaliocard.name.contact_name").Parent.Remove();
				if (CompanyName == null && Alias == null) { JsonObject.SelectToken("ralsaliocard.name").Parent.Remove(); }
			}

			// Phone1 (the home phone) is stripped by the base class, the other three phones
			// here.
			Mobile1.StripJson(JsonObject);
			Mobile2.StripJson(JsonObject);
			Fax.StripJson(JsonObject);

			if (Gender == null) { JsonObject.SelectToken("ralsaliocard.personals.gender").Parent.Remove(); }
			if (Birthday == null) { JsonObject.SelectToken("ralsaliocard.personals.birthday").Parent.Remove(); }
			if (Barcode == null) { JsonObject.SelectToken("ralsaliocard.personals.barcode").Parent.Remove(); }
			// Lists serialise as arrays, never as null, so emptiness is judged by Count; without
			// this an empty list would stay in the output as [].
			if (Education.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.education").Parent.Remove(); }
			if (School.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.school").Parent.Remove(); }
			if (College.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.college").Parent.Remove(); }
			if (Employers.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.employers").Parent.Remove(); }
			if (Interests.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.interests").Parent.Remove(); }
			if (Activities.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.activities").Parent.Remove(); }
			if (Sports.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.sports").Parent.Remove(); }
			if (Teams.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.teams").Parent.Remove(); }
			if (Athletes.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.athletes").Parent.Remove(); }
			if (Music.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.music").Parent.Remove(); }
			if (Books.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.books").Parent.Remove(); }
			if (Movies.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.movies").Parent.Remove(); }
			if (Television.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.television").Parent.Remove(); }
			if (Games.Count <= 0) { JsonObject.SelectToken("ralsaliocard.personals.games").Parent.Remove(); }
		}
		protected override JObject ToJsonObject()
		{
			// The local holds either a lowercase enum name or an int, so it is typed object;
			// this.ImageQuality reaches the nullable property it shadows. When the property is
			// null, image_quality is written as null.
			object ImageQuality = null;
			// Audit.SchemaVersion must parse as a double, or this throws before any JSON is built.
			// double.Parse uses the invariant culture, so a value like "1.4" always reads with '.'
			// as its decimal separator.
			double SchemaVersion = double.Parse(Audit.SchemaVersion, CultureInfo.InvariantCulture);
			if (this.ImageQuality != null)
			{
				ImageQuality = this.ImageQuality.Value.ToString().ToLower();
				// Older schemas get the numeric form instead of the name. With SchemaVersion
				// "1.3", 1.3 < 1.4 gives the ToInt value; with "1.4" or later the lowercase name
				// stays.
				if (SchemaVersion < 1.4) { ImageQuality = this.ImageQuality.Value.ToInt(); } // legacy support
			}

			// JObject.FromObject turns the anonymous object into JSON, using each member name as
			// the key. Renaming a member therefore changes its key and breaks the paths that
			// FromJson and StripJson select. Null members become JSON null, which StripJson can
			// later remove. ShortCode is written to both shortcode and cardnum, and tags are
			// joined into one comma-separated string, so tags a and b give "a,b". displayad is
			// written as the number 1 or 0, while stubcard, owncard and previewcard are written as
			// the strings "1" or "0". card_expiry is formatted as year-month-day.
			return JObject.FromObject(new
			{
				ralsaliocard = new {
				schemaversion = Audit.SchemaVersion,
				creation_time = Audit.JsonCreated == null ? null : DateTimeUtil.ToIsoString(Audit.JsonCreated.Value),
				cardversion = CardVersion.ToString(),
				checksum = Checksum,
				type = CardType,
				shortcode = ShortCode,
				cardnum = ShortCode,
				cardid = CardId,
				groupname = CardGroup,
				preview = from Preview in PreviewList select Preview,
				image_quality = ImageQuality,
				star = new
				{
					id = Star.Id,
					star_id = Star.StarId,
					friendly_name = Star.FriendlyName,
				},
				name = new
				{
					company_name = CompanyName,
					alias = Alias,
					contact_name = new
					{
						title = ContactTitle,
						firstname = ContactFirstName,
						middlename = ContactMiddleName,
						lastname = ContactLastName,
						suffix = ContactSuffix,
					}
				},
				address = new
				{
					address = new
					{
						address_1 = Address.Address1,
						address_2 = Address.Address2,
						city = Address.City,
						state = Address.State,
						zip = Address.Zip,
						country = Address.Country,
					},
					mailing = new
					{
						address_1 = Mailing.Address1,
						address_2 = Mailing.Address2,
						city = Mailing.City,
						state = Mailing.State,
						zip = Mailing.Zip,
						country = Mailing.Country,
					},
				},
				phone = new
				{
					home = Phone1.Number,
					home_country_code = Phone1.CountryCode,
					home_country_name = Phone1.CountryName,
					home_formatted = Phone1.Formatted,
					home_ext = Phone1.Extension,
					phone_2 = Phone2.Number,
					phone_2_country_code = Phone2.CountryCode,
					phone_2_country_name = Phone2.CountryName,
					phone_2_formatted = Phone2.Formatted,
					phone_2_ext = Phone2.Extension,
					mobile_1 = Mobile1.Number,
					mobile_1_country_code = Mobile1.CountryCode,
					mobile_1_country_name = Mobile1.CountryName,
					mobile_1_formatted = Mobile1.Formatted,
					mobile_1_ext = Mobile1.Extension,
					mobile_2 = Mobile2.Number,
					mobile_2_country_code = Mobile2.CountryCode,
					mobile_2_country_name = Mobile2.CountryName,
					mobile_2_formatted = Mobile2.Formatted,
					mobile_2_ext = Mobile2.Extension,
					fax = Fax.Number,
					fax_country_code = Fax.CountryCode,
					fax_country_name = Fax.CountryName,
					fax_formatted = Fax.Formatted,
					fax_ext = Fax.Extension,
				},
				personals = new
				{
					gender = Gender,
					birthday = Birthday,
					barcode = Barcode,
					education = from Item in Education select new JObject(
						new JProperty("education", Item.Description),
						new JProperty("from", Item.From),
						new JProperty("to", Item.To)
					),
					school = from Item in School select new JObject(
						new JProperty("school", Item.Description),
						new JProperty("from", Item.From),
						new JProperty("to", Item.To)
					),
					college = from Item in College select new JObject(
						new JProperty("college", Item.Description),
						new JProperty("from", Item.From),
						new JProperty("to", Item.To)
					),
					employers = from Item in Employers select new JObject(
						new JProperty("employer", Item.Description),
						new JProperty("from", Item.From),
						new JProperty("to", Item.To)
					),
					interests = from Item in Interests select Item,
					activities = from Item in Activities select Item,
					sports = from Item in Sports select Item,
					teams = from Item in Teams select Item,
					athletes = from Item in Athletes select Item,
					music = from Item in Music select Item,
					books = from Item in Books select Item,
					movies = from Item in Movies select Item,
					television = from Item in Television select Item,
					games = from Item in Games select Item,
				},
				url = Url,
				geodata = new
				{
					latitude = GeoCode.Latitude,
					longitude = GeoCode.Longitude
				},
				tags = String.Join(",", Tags.ToArray()),
				listcategory = ListCategories,
				description = new JObject(new JProperty("short", DescriptionShort), new JProperty("long", DescriptionLong)),
				social = SocialLinks.ToJsonObject(),
				card_expiry = Audit.Expiry == null ? null : Audit.Expiry.Value.ToString("yyyy-MM-dd"),
				images = from Image in OriginalImages select new
				{
					// An image title carries its description on a second line when one exists.
					// Title "Front" with Description "Logo" gives "Front\nLogo", while an empty or
					// null Description leaves just "Front".
					shortcode = Image.Related,
					image = Image.Source,
					title = String.IsNullOrEmpty(Image.Description) ? Image.Title : String.Format("{0}\n{1}", Image.Title, Image.Description),
					product_link = Image.ProductLink,
					type = Image.Orientation,
					checksum = Image.Checksum,
					ad_shortcode = Image.Ad,
				},
				thumbnail = Thumbnail == null ? null : Thumbnail.Source,
				cover_image = CoverImage1Index,
				cover_image_2 = CoverImage2Index,
				displayad = Audit.DisplayAds ? 1 : 0,
				aqrcode = new Dictionary<string, string>() {
					{ "normal", QrCode.Normal == null ? null : QrCode.Normal.Source },
					{ "plain", QrCode.Plain == null ? null : QrCode.Plain.Source },
					{ "mini", QrCode.Mini == null ? null : QrCode.Mini.Source },
				},
				bingmaps = new Dictionary<string, string>() {
					{ "default", BingMaps.Default },
					{ "marker", BingMaps.Marker },
					{ "tick", BingMaps.Tick },
					{ "frontofcard", BingMaps.FrontOfCard },
					{ "logo", BingMaps.Logo },
				},
				stubcard = Audit.IsStub ? "1" : "0",
				owncard = Audit.IsOwned ? "1" : "0",
				previewcard = Audit.IsPreview ? "1" : "0",
				}
			});
		}

		// Document

		protected override void FromDocument(Document Document)
		{
			base.FromDocument(Document);

			CompanyName = Document.Get("Name.CompanyName");
			Alias = Document.Get("Name.Alias");

			ContactTitle = Document.Get("Name.Contact.Title");
			ContactFirstName = Document.Get("Name.Contact.FirstName");
			ContactMiddleName = Document.Get("Name.Contact.MiddleName");
			ContactLastName = Document.Get("Name.Contact.LastName");
			ContactSuffix = Document.Get("Name.Contact.Suffix");

			// The base rebuilt Phone1 under the "Phone_1" prefix; the personal home phone is
			// indexed under "Home".
			Phone1 = new Items.Phone("Home", Document);
			Mobile1 = new Items.Phone("Mobile_1", Document);
			Mobile2 = new Items.Phone("Mobile_2", Document);
			Fax = new Items.Phone("Fax", Document);

			Gender = Document.Get("Gender");
			Birthday = Document.Get("Birthday");
			Barcode = Document.Get("Barcode");
			LuceneUtil.DocumentList(Document, Education, "Education");
			LuceneUtil.DocumentList(Document, School, "School");
			LuceneUtil.DocumentList(Document, College, "College");
			LuceneUtil.DocumentList(Document, Employers, "Employers");
			LuceneUtil.DocumentList(Document, Interests, "Interests");
			LuceneUtil.DocumentList(Document, Activities, "Activities");
			LuceneUtil.DocumentList(Document, Sports, "Sports");
			LuceneUtil.DocumentList(Document, Teams, "Teams");
			LuceneUtil.DocumentList(Document, Athletes, "Athletes");
			LuceneUtil.DocumentList(Document, Music, "Music");
			LuceneUtil.DocumentList(Document, Books, "Books");
			LuceneUtil.DocumentList(Document, Movies, "Movies");
			LuceneUtil.DocumentList(Document, Television, "Television");
			LuceneUtil.DocumentList(Document, Games, "Games");
		}
		/// <summary>
		/// Adds personal fields to the base document. Each field is stored, so FromDocument can
		/// read it back with Get, and analysed, so its text is tokenised for search.
		/// </summary>
		public override Document ToDocument()
		{
			Document Document = base.ToDocument();

			// Null and empty strings are both skipped, so no empty field appears in the index.
			if (CompanyName != null && CompanyName != "") { Document.Add(new Field("Name.CompanyName", CompanyName, Field.Store.YES, Field.Index.ANALYZED)); }
			if (Alias != null && Alias != "") { Document.Add(new Field("Name.Alias", Alias, Field.Store.YES, Field.Index.ANALYZED)); }

			if (ContactTitle != null && ContactTitle != "") { Document.Add(new Field("Name.Contact.Title", ContactTitle, Field.Store.YES, Field.Index.ANALYZED)); }
			if (ContactFirstName != null && ContactFirstName != "") { Document.Add(new Field("Name.Contact.FirstName", ContactFirstName, Field.Store.YES, Field.Index.ANALYZED)); }
			if (ContactMiddleName != null && ContactMiddleName != "") { Document.Add(new Field("Name.Contact.MiddleName", ContactMiddleName, Field.Store.YES, Field.Index.ANALYZED)); }
			if (ContactLastName != null && ContactLastName != "") { Document.Add(new Field("Name.Contact.LastName", ContactLastName, Field.Store.YES, Field.Index.ANALYZED)); }
			if (ContactSuffix != null && ContactSuffix != "") { Document.Add(new Field("Name.Contact.Suffix", ContactSuffix, Field.Store.YES, Field.Index.ANALYZED)); }

			// Each of these phones adds its own fields under its prefix; Phone1 is not added here.
			Mobile1.ToDocument(Document);
			Mobile2.ToDocument(Document);
			Fax.ToDocument(Document);

			if (Gender != null && Gender != "") { Document.Add(new Field("Gender", Gender, Field.Store.YES, Field.Index.ANALYZED)); ; }
			if (Birthday != null && Birthday != "") { Document.Add(new Field("Birthday", Birthday, Field.Store.YES, Field.Index.ANALYZED)); ; }
			if (Barcode != null && Barcode != "") { Document.Add(new Field("Barcode", Barcode, Field.Store.YES, Field.Index.ANALYZED)); ; }
			// Each list is written under the same name FromDocument reads with DocumentList, so
			// the two calls must be changed together.
			LuceneUtil.ListToFields(Document, Education, "Education", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, School, "School", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, College, "College", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, Employers, "Employers", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, Interests, "Interests", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, Activities, "Activities", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, Sports, "Sports", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, Teams, "Teams", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, Athletes, "Athletes", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, Music, "Music", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, Books, "Books", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, Movies, "Movies", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, Television, "Television", Field.Store.YES, Field.Index.ANALYZED);
			LuceneUtil.ListToFields(Document, Games, "Games", Field.Store.YES, Field.Index.ANALYZED);

			return Document;
		}

		// Extra Card Specific Properties

		public override string CardTypeDisplay { get { return "Personal"; } }
		public override string CardSubTypeDisplay { get { return "Personal"; } }

		public string CompanyName { get; set; }
		public string Alias { get; set; }

		public string ContactTitle { get; set; }
		public string ContactFirstName { get; set; }
		public string ContactMiddleName { get; set; }
		public string ContactLastName { get; set; }
		public string ContactSuffix { get; set; }

		/// <summary>
		/// Joins title, first, middle and last name with single spaces. string.Format writes null
		/// as empty, so the gaps stay: a null title, "Ann", a null middle name and "Lee" give " Ann
		/// Lee". ContactSuffix and CompanyName are not included.
		/// </summary>
		public string FullName
		{
			get { return string.Format("{0} {1} {2} {3}", ContactTitle, ContactFirstName, ContactMiddleName, ContactLastName); }
		}

		/// <summary>
		/// Declared here, unlike Phone1 and Phone2, and serialised, stripped and indexed by this
		/// class.
		/// </summary>
		public Items.Phone Mobile1 { get; set; }
		public Items.Phone Mobile2 { get; set; }
		public Items.Phone Fax { get; set; }

		/// <summary>
		/// Free text. Birthday is a string rather than a date, so it keeps whatever format the JSON
		/// or document held.
		/// </summary>
		public string Gender { get; set; }
		public string Birthday { get; set; }
		public string Barcode { get; set; }
		/// <summary>
		/// Each History entry maps to an object holding its description, from and to values. The
		/// description key differs per list: education, school, college and employer.
		/// </summary>
		public IList<Items.History> Education { get; set; }
		public IList<Items.History> School { get; set; }
		public IList<Items.History> College { get; set; }
		public IList<Items.History> Employers { get; set; }
		/// <summary>
		/// Plain lists of strings, written as JSON string arrays and as document fields under their
		/// own names.
		/// </summary>
		public IList<string> Interests { get; set; }
		public IList<string> Activities { get; set; }
		public IList<string> Sports { get; set; }
		public IList<string> Teams { get; set; }
		public IList<string> Athletes { get; set; }
		public IList<string> Music { get; set; }
		public IList<string> Books { get; set; }
		public IList<string> Movies { get; set; }
		public IList<string> Television { get; set; }
		public IList<string> Games { get; set; }
	}
}

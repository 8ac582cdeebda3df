#region Using Directives

using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Ralsalio.Card.Items;

using Lucene.Net.Documents;

using Newtonsoft.Json.Linq;

using Ralsalio.Web;

using System.Diagnostics.CodeAnalysis;

#endregion

namespace Ralsalio.Card
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]

    public class Listing : Base
    {
        public override string CardTypeDisplay
        {
            get
            {
                // The card type label is fixed; only the subtype label below varies with CardType.
                return "Listing";
            }
        }

        /// <summary>
        /// A CardType of Division or Department gets its own label; every other value, Listing
        /// included, falls to the default and shows as "Listing".
        /// </summary>
        public override string CardSubTypeDisplay
        {
            get
            {
                switch (CardType)
                {
                    case CardType.Division:
                        return "Division";

                    case CardType.Department:
                        return "Department";

                    default:
                        return "Listing";
                }
            }
        }

        public string CompanyName { get; set; }

        public string Alias { get; set; }

        public string ContactName1 { get; set; }

        public string ContactName2 { get; set; }

        public Phone Phone3 { get; set; }

        public Phone Fax { get; set; }

        public Phone Mobile { get; set; }

        public Phone AfterHours { get; set; }

        public string TaxId { get; set; }

        public string Email1 { get; set; }

        public string Email2 { get; set; }

        public string Email3 { get; set; }

        public string Slogan { get; set; }

        public OperatingHours OperatingHours { get; set; }

        /// <summary>
        /// Mirrors CompanyName directly, so it is null whenever no company name has been set or
        /// loaded.
        /// </summary>
        public override string NameDisplay
        {
            get
            {
                return CompanyName;
            }
        }

        /// <summary>
        /// Each constructor only forwards to the matching base constructor; this class adds no
        /// steps of its own.
        /// </summary>
        public Listing() : base()
        {
        }

        public Listing(JObject JsonObject) : base(JsonObject)
        {
        }

        public Listing(Document Document) : base(Document)
        {
        }

        /// <summary>
        /// The base reset runs first, then CardType is forced to Listing, so a mock or subclass
        /// that wants another type must set it after calling this.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();

            CardType = CardType.Listing;

            // Text fields are reset to null rather than empty strings because StripJson removes a
            // JSON property only when its field is null.
            CompanyName = null;
            Alias = null;
            ContactName1 = null;
            ContactName2 = null;
            Phone3 = new Phone("Phone_3");
            Fax = new Phone("Fax");
            Mobile = new Phone("Mobile");
            AfterHours = new Phone("AfterHours");
            TaxId = null;
            Email1 = null;
            Email2 = null;
            Email3 = null;
            Slogan = null;
            OperatingHours = new OperatingHours();
        }

        /// <summary>
        /// Shared fields are loaded by the base first; each listing field is then read from its
        /// dotted path under "ralsaliocard", and the phones and hours build themselves from the
        /// same object.
        /// </summary>
        protected override void FromJson(JObject JsonObject)
        {
            base.FromJson(JsonObject);

            CompanyName = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.company_name");
            Alias = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.alias");
            ContactName1 = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.contact_name");
            ContactName2 = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.contact_name2");
            Phone3 = new Phone("Phone_3", JsonObject);
            Fax = new Phone("Fax", JsonObject);
            Mobile = new Phone("Mobile", JsonObject);
            AfterHours = new Phone("AfterHours", JsonObject);
            TaxId = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.tax_id");
            Email1 = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.email.email_1");
            Email2 = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.email.email_2");
            Email3 = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.email.email_3");
            Slogan = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.slogan");
            OperatingHours = new OperatingHours(JsonObject);
        }

        /// <summary>
        /// Each removal runs SelectToken on the dotted path and removes its Parent, the JProperty,
        /// so the key disappears instead of holding null. The path must exist or Parent
        /// dereferences null; JObject.FromObject keeps null-valued members, so the full shape built
        /// by ToJsonObject has every path.
        /// </summary>
        protected override void StripJson(JObject JsonObject)
        {
            base.StripJson(JsonObject);

            if (CompanyName == null)
                JsonObject.SelectToken("ralsaliocard.name.company_name").Parent.Remove();
            if (Alias == null)
                JsonObject.SelectToken("ralsaliocard.name.alias").Parent.Remove();
            if (ContactName1 == null)
                JsonObject.SelectToken("ralsaliocard.name.contact_name").Parent.Remove();
            if (ContactName2 == null)
                JsonObject.SelectToken("ralsaliocard.name.contact_name2").Parent.Remove();
            // Children are removed first, then the empty group itself; for example, with only
            // Alias set, "name" survives holding just "alias", but with all four null the whole
            // "name" property goes.
            if (CompanyName == null && Alias == null && ContactName1 == null && ContactName2 == null)
                JsonObject.SelectToken("ralsaliocard.name").Parent.Remove();
            // Each Phone strips its own keys by the name it was created with.
            Phone3.StripJson(JsonObject);
            Fax.StripJson(JsonObject);
            Mobile.StripJson(JsonObject);
            AfterHours.StripJson(JsonObject);
            if (TaxId == null) JsonObject.SelectToken("ralsaliocard.tax_id").Parent.Remove();
            if (Email1 == null)
                JsonObject.SelectToken("ralsaliocard.email.email_1").Parent.Remove();
            if (Email2 == null)
                JsonObject.SelectToken("ralsaliocard.email.email_2").Parent.Remove();
            if (Email3 == null)
                JsonObject.SelectToken("ralsaliocard.email.email_3").Parent.Remove();
            // Same rule as the name group: the "email" object is dropped only once all three
            // addresses are null.
            if (Email1 == null && Email2 == null && Email3 == null)
                JsonObject.SelectToken("ralsaliocard.email").Parent.Remove();
            if (Slogan == null) JsonObject.SelectToken("ralsaliocard.slogan").Parent.Remove();
            OperatingHours.StripJson(JsonObject);
        }

        /// <summary>
        /// The four extra phones adjust the object for the given schema version before the base
        /// override runs.
        /// </summary>
        protected override void VerifiableJsonVersion(JObject JsonObject, double SchemaVersion)
        {
            Phone3.VerifiableJsonVersion(JsonObject, SchemaVersion);
            Fax.VerifiableJsonVersion(JsonObject, SchemaVersion);
            Mobile.VerifiableJsonVersion(JsonObject, SchemaVersion);
            AfterHours.VerifiableJsonVersion(JsonObject, SchemaVersion);
            base.VerifiableJsonVersion(JsonObject, SchemaVersion);
        }

        protected override JObject ToJsonObject()
        {
            object _image_quality = null;
            // Invariant culture makes a version such as "1.4" parse with a dot on any machine
            // locale; a version string that is not a number makes double.Parse throw a
            // FormatException.
            double _schema_version = double.Parse(Audit.SchemaVersion, CultureInfo.InvariantCulture);
            // Without a quality value the property is serialized as null.
            if (ImageQuality.HasValue)
            {
                // The default form is the enum name in lower case; schemas below 1.4 take the
                // integer from ToInt instead. For example "1.3" gives 1.3 < 1.4 and the number,
                // while "1.4" keeps the lowercase name.
                _image_quality = ImageQuality.Value.ToString().ToLower();
                if (_schema_version < 1.4)
                {
                    _image_quality = ImageQuality.Value.ToInt();
                }
            }
            // Builds the whole card as anonymous objects and converts them in one
            // JObject.FromObject call; null members are kept, which the path lookups in StripJson
            // rely on. Shortcode and cardnum both carry ShortCode, tags become one comma-joined
            // string (["a","b"] gives "a,b", no tags give ""), @short and @long produce the keys
            // "short" and "long", and an image title is Title alone when Description is null or
            // empty, otherwise Title, a newline, then Description. Displayad is the integer 1 or
            // 0, while stubcard, owncard and previewcard are the strings "1" or "0".
            return JObject.FromObject(new
            {
                ralsaliocard = new
                {
                    schemaversion = Audit.SchemaVersion,
                    creation_time = (Audit.JsonCreated != null) ? DateTimeUtil.ToIsoString(Audit.JsonCreated.Value) : null,
                    cardversion = CardVersion.ToString(),
                    checksum = Checksum,
                    type = CardType,
                    shortcode = ShortCode,
                    cardnum = ShortCode,
                    cardid = CardId,
                    groupname = CardGroup,
                    preview = from Preview in PreviewList select Preview,
                    image_quality = _image_quality,
                    tax_id = TaxId,
                    url = Url,
                    star = new
                    {
                        id = Star.Id,
                        star_id = Star.StarId,
                        friendly_name = Star.FriendlyName
                    },
                    name = new
                    {
                        company_name = CompanyName,
                        alias = Alias,
                        contact_name = ContactName1,
                        contact_name2 = ContactName2,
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
                        phone_1 = Phone1.Number,
                        phone_1_formatted = Phone1.Formatted,
                        phone_1_country_code = Phone1.CountryCode,
                        phone_1_country_name = Phone1.CountryName,
                        phone_1_ext = Phone1.Extension,
                        phone_2 = Phone2.Number,
                        phone_2_formatted = Phone2.Formatted,
                        phone_2_country_code = Phone2.CountryCode,
                        phone_2_country_name = Phone2.CountryName,
                        phone_2_ext = Phone2.Extension,
                        phone_3 = Phone3.Number,
                        phone_3_formatted = Phone3.Formatted,
                        phone_3_country_code = Phone3.CountryCode,
                        phone_3_country_name = Phone3.CountryName,
                        phone_3_ext = Phone3.Extension,
                        fax = Fax.Number,
                        fax_formatted = Fax.Formatted,
                        fax_country_code = Fax.CountryCode,
                        fax_country_name = Fax.CountryName,
                        fax_ext = Fax.Extension,
                        mobile = Mobile.Number,
                        mobile_formatted = Mobile.Formatted,
                        mobile_country_code = Mobile.CountryCode,
                        mobile_country_name = Mobile.CountryName,
                        mobile_ext = Mobile.Extension,
                        afterhours = AfterHours.Number,
                        afterhours_formatted = AfterHours.Formatted,
                        afterhours_country_code = AfterHours.CountryCode,
                        afterhours_country_name = AfterHours.CountryName,
                        afterhours_ext = AfterHours.Extension,
                    },
                    email = new
                    {
                        email_1 = Email1,
                        email_2 = Email2,
                        email_3 = Email3,
                    },
                    geodata = new
                    {
                        latitude = GeoCode.Latitude,
                        longitude = GeoCode.Longitude,
                    },
                    tags = string.Join(",", Tags.ToArray()),
                    listcategory = ListCategories,
                    slogan = Slogan,
                    operatinghours = new
                    {
                        monday = OperatingHours.Monday,
                        tuesday = OperatingHours.Tuesday,
                        wednesday = OperatingHours.Wednesday,
                        thursday = OperatingHours.Thursday,
                        friday = OperatingHours.Friday,
                        saturday = OperatingHours.Saturday,
                        sunday = OperatingHours.Sunday,
                    },
                    description = JObject.FromObject(new
                    {
                        @short = DescriptionShort,
                        @long = DescriptionLong
                    }),
                    social = SocialLinks.ToJsonObject(),
                    card_expiry = (Audit.Expiry == null) ? null : Audit.Expiry.Value.ToString("yyyy-MM-dd"),
                    images = from Image in OriginalImages select new { shortcode = Image.Related, image = Image.Source, title = string.IsNullOrEmpty(Image.Description) ? Image.Title : string.Format("{0}\n{1}", Image.Title, Image.Description), product_link = Image.ProductLink, type = Image.Orientation, checksum = Image.Checksum, ad_shortcode = Image.Ad, },
                    thumbnail = (Thumbnail == null) ? null : Thumbnail.Source,
                    cover_image = CoverImage1Index,
                    cover_image_2 = CoverImage2Index,
                    displayad = Audit.DisplayAds ? 1 : 0,
                    aqrcode = new Dictionary<string, string>
                    {
                        { "normal", (QrCode.Normal == null) ? null : QrCode.Normal.Source },
                        { "plain", (QrCode.Plain == null) ? null : QrCode.Plain.Source },
                        { "mini", (QrCode.Mini == null) ? null : QrCode.Mini.Source }
                    },
                    bingmaps = new Dictionary<string, string>
                    {
                        { "default", BingMaps.Default },
                        { "marker", BingMaps.Marker },
                        { "tick", BingMaps.Tick },
                        { "frontofcard", BingMaps.FrontOfCard },
                        { "logo", BingMaps.Logo }
                    },
                    stubcard = Audit.IsStub ? "1" : "0",
                    owncard = Audit.IsOwned ? "1" : "0",
                    previewcard = Audit.IsPreview ? "1" : "0",
                }
            });
        }

        protected override void FromDocument(Document Document)
        {
            base.FromDocument(Document);

            CompanyName = Document.Get("Name.CompanyName");
            Alias = Document.Get("Name.Alias");
            ContactName1 = Document.Get("Name.ContactName1");
            ContactName2 = Document.Get("Name.ContactName2");
            Phone3 = new Phone("Phone_3", Document);
            Fax = new Phone("Fax", Document);
            Mobile = new Phone("Mobile", Document);
            AfterHours = new Phone("AfterHours", Document);
            TaxId = Document.Get("TaxId");
            Email1 = Document.Get("Email1");
            Email2 = Document.Get("Email2");
            Email3 = Document.Get("Email3");
            Slogan = Document.Get("Slogan");
            OperatingHours = new OperatingHours(Document);
        }

        /// <summary>
        /// The base document carries the shared fields; listing fields are appended only when
        /// non-null and non-empty, under names that must match the keys FromDocument reads.
        /// </summary>
        public override Document ToDocument()
        {
            Document Document = base.ToDocument();

            // Names are stored and analyzed, so they are tokenized for text search and can also be
            // read back.
            if (CompanyName != null && CompanyName != "") { Document.Add(new Field("Name.CompanyName", CompanyName, Field.Store.YES, Field.Index.ANALYZED)); }
            if (Alias != null && Alias != "") { Document.Add(new Field("Name.Alias", Alias, Field.Store.YES, Field.Index.ANALYZED)); }
            if (ContactName1 != null && ContactName1 != "") { Document.Add(new Field("Name.ContactName1", ContactName1, Field.Store.YES, Field.Index.ANALYZED)); }
            if (ContactName2 != null && ContactName2 != "") { Document.Add(new Field("Name.ContactName2", ContactName2, Field.Store.YES, Field.Index.ANALYZED)); }
            Phone3.ToDocument(Document);
            Fax.ToDocument(Document);
            Mobile.ToDocument(Document);
            AfterHours.ToDocument(Document);
            // NOT_ANALYZED indexes the tax id as one untokenized term, so it matches only on the
            // exact whole value.
            if (TaxId != null && TaxId != "") { Document.Add(new Field("TaxId", TaxId, Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            // Index.NO stores the emails for reading back but does not index them for search.
            if (Email1 != null && Email1 != "") { Document.Add(new Field("Email1", Email1, Field.Store.YES, Field.Index.NO)); }
            if (Email2 != null && Email2 != "") { Document.Add(new Field("Email2", Email2, Field.Store.YES, Field.Index.NO)); }
            if (Email3 != null && Email3 != "") { Document.Add(new Field("Email3", Email3, Field.Store.YES, Field.Index.NO)); }
            if (Slogan != null && Slogan != "") { Document.Add(new Field("Slogan", Slogan, Field.Store.YES, Field.Index.ANALYZED)); }
            // Operating hours add their own fields to the same document before it is returned.
            OperatingHours.ToDocument(Document);

            return Document;
        }
    }
}

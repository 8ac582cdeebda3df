#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

using Ralsalio.Card.Items;
using Lucene.Net.Documents;
using Ralsalio.Web;

using Newtonsoft.Json.Linq;

#endregion

namespace Ralsalio.Card
{
    public class Info : Base
    {
        #region Constuctors

        public Info()
            : base()
        {
            
        }

        public Info(JObject JsonObject)
            : base(JsonObject)
        {
            
        }

        public Info(Document Document)
            : base(Document)
        {
            
        }

        #endregion

        #region Public Properties

        public override string CardTypeDisplay
        {
            get { return "Info"; }
        }

        public override string CardSubTypeDisplay
        {
            get { return "Info"; }
        }

        public string Price { get; set; }

        public InfoPriceType PriceType { get; set; }

        /// <summary>
        /// Amount and Negotiable both display as "Price". Any other value displays its enum member
        /// name, so NotApplicable displays as "NotApplicable".
        /// </summary>
        public string PriceTypeDisplay
        {
            get 
            { 
                switch(PriceType)
                {
                    case InfoPriceType.Amount:
                    case InfoPriceType.Negotiable:
                        return "Price";
                }

                return PriceType.ToString();
            }
        }

        public InfoCondition Condition { get; set; }

        public string ConditionDisplay
        {
             get { return Condition.ToString(); }
        }

        public string Name { get; set; }

        public string Title { get; set; }

        public Phone Mobile { get; set; }

        public string Email1 { get; set; }

        public IList<string> RelatedContacts { get; set; }

        public bool HasRelatedContacts
        {
            // False both when the list is null and when it is empty.
            get { return RelatedContacts != null && RelatedContacts.Count > 0; }
        }

        /// <summary>
        /// Matches each code in RelatedContacts to the first entry in CardEx.Links that has the
        /// same ShortCode. The result keeps the order of RelatedContacts, and codes with no
        /// matching link are dropped. For example, codes ["A1","B2"] with only an A1 link give one
        /// card. A repeated code gives a repeated card. When CardEx is null the result is an empty
        /// list.
        /// </summary>
        public IList<Base> RelatedContactLinks
        {
            get 
            {
                var Cards = new List<Base>();

                if (CardEx != null)
                {
                    foreach (var RelatedContact in RelatedContacts)
                    {
                        // The loop value is copied into a local for the lambda, and FirstOrDefault
                        // runs the query immediately.
                        var Current = RelatedContact;

                        var Card = CardEx.Links.Where(Link => Link.ShortCode == Current).FirstOrDefault();
                        if (Card != null) Cards.Add(Card);               
                    }
                }

                return Cards;
            }
        }

        public bool HasRelatedContactLinks
        {
            // Rebuilds the list on each call. The getter never returns null, so this is true only
            // when at least one code resolves to a link.
            get { return RelatedContactLinks != null && RelatedContactLinks.Count > 0; }
        }

        public override string NameDisplay
        {
            // Shows Title, not Name.
            get { return Title; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Runs the base defaults first and then marks the card as Info. Mobile starts as a
        /// labelled empty Phone, and RelatedContacts starts as an empty list so later loops and
        /// Count checks have a list to work on.
        /// </summary>
        protected override void Initialise()
        {
            base.Initialise();

            CardType = CardType.Info;

            Price = null;
            PriceType = InfoPriceType.NotApplicable;
            Condition = InfoCondition.NotApplicable;
            Name = null;
            Title = null;
            Mobile = new Phone("Mobile");
            Email1 = null;
            RelatedContacts = new List<string>();
        }

        /// <summary>
        /// Appends the related contact codes to the base list of related codes. Codes that are
        /// already present are not removed, so duplicates stay.
        /// </summary>
        protected override IList<string> GetRelated()
        {
            var Related = base.GetRelated();
            foreach(var RelatedContact in RelatedContacts)
            { Related.Add(RelatedContact); }
            return Related;
        }

        /// <summary>
        /// Reads the Info-specific keys under "ralsaliocard" and then passes the object to the
        /// base. RelatedContacts is passed as an existing list, so the codes read end up in the
        /// list instance this card already holds.
        /// </summary>
        protected override void FromJson(JObject JsonObject)
        {
            Price = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.price");
            // NotApplicable is passed as the default enum value, which keeps a missing price type
            // consistent with the "absent" marker.
            PriceType = (InfoPriceType) JsonUtil.JsonEnumString(JsonObject, "ralsaliocard.pricetype", typeof (InfoPriceType),
                                                                         InfoPriceType.NotApplicable);

            Condition = (InfoCondition)JsonUtil.JsonEnumString(JsonObject, "ralsaliocard.condition", typeof(InfoCondition), 
                                                                           InfoCondition.NotApplicable);

            Name = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.name");
            Title = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.name.title");
            Mobile = new Phone("Mobile", JsonObject);
            Email1 = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.email.email_1");
            JsonUtil.JsonList(JsonObject, RelatedContacts, "ralsaliocard.related_contacts");
            
            base.FromJson(JsonObject);
        }

        /// <summary>
        /// Removes the JSON properties of fields that are still absent, after the base has stripped
        /// its own. SelectToken returns the value token, and its Parent is the JProperty, so Remove
        /// deletes both the key and the value. Every path must exist, as ToJsonObject writes it,
        /// because Json.NET's SelectToken returns null for a missing path.
        /// </summary>
        protected override void StripJson(JObject JsonObject)
        {
            base.StripJson(JsonObject);

            if(Price == null)
                (JsonObject.SelectToken("ralsaliocard.price").Parent).Remove();
            
            if(PriceType == InfoPriceType.NotApplicable)
                (JsonObject.SelectToken("ralsaliocard.pricetype").Parent).Remove();

            if(Condition == InfoCondition.NotApplicable)
                (JsonObject.SelectToken("ralsaliocard.condition").Parent).Remove();

            if(Name == null)
                (JsonObject.SelectToken("ralsaliocard.name.name").Parent).Remove();

            if(Title == null)
                (JsonObject.SelectToken("ralsaliocard.name.title").Parent).Remove();

            // Once both children are gone the name object is empty, so the whole name property is
            // removed too. The children must be removed before this step.
            if(Name == null && Title == null)
                (JsonObject.SelectToken("ralsaliocard.name").Parent).Remove();

            // The Phone object removes its own mobile keys.
            Mobile.StripJson(JsonObject);

            if (Email1 == null)
                (JsonObject.SelectToken("ralsaliocard.email.email_1").Parent).Remove();

            // email_1 is the only member of the email object, so a null Email1 leaves the object
            // empty and it is removed as well.
            if (Email1 == null)
                (JsonObject.SelectToken("ralsaliocard.email").Parent).Remove();

            if(RelatedContacts.Count == 0)
                (JsonObject.SelectToken("ralsaliocard.related_contacts").Parent).Remove();
        }
		
		/// <summary>
		/// Builds the whole card as anonymous objects and converts them with JObject.FromObject, so
		/// each property name becomes a JSON key. The base output is used only for the mailing
		/// address section.
		/// </summary>
		protected override JObject ToJsonObject() 
		{
            object QualityString = null;
            // The invariant culture makes a version such as "1.3" parse as 1.3 whatever the local
            // decimal separator is.
            var SchemaVersion = double.Parse(Audit.SchemaVersion, CultureInfo.InvariantCulture);

            // Quality is written as the lowercase enum name. When the schema version is below 1.4
            // it is written as the ToInt value instead, so version "1.3" gets a number. When there
            // is no quality the value stays null.
            if (ImageQuality != null)
            {
                QualityString = ImageQuality.Value.ToString().ToLower();

                if (SchemaVersion < 1.4)
                    QualityString = ImageQuality.Value.ToInt();
            }

            // Sections the base writes the same way for every card
            JToken BaseJson = base.ToJsonObject()["ralsaliocard"];

			// Price type and condition are written as "" when NotApplicable, and otherwise as the
			// lowercase enum name. ShortCode fills both shortcode and cardnum. The stub, own and
			// preview flags are the strings "1"/"0", while displayad is the number 1 or 0.
			return JObject.FromObject(new
			{
				ralsaliocard = new 
                {
				    schemaversion = Audit.SchemaVersion,
                    creation_time = Audit.JsonCreated == null ? null : DateTimeUtil.ToIsoString(Audit.JsonCreated.Value),
				    cardversion = CardVersion.ToString(),
                    checksum = Checksum,
				    type = CardType,
				    shortcode = ShortCode,
                    cardnum = ShortCode,
			      	cardid = CardId,
                    groupname = CardGroup,
				    preview = from Preview in PreviewList 
                              select Preview,
				    image_quality = QualityString,
                    price = Price,
                    pricetype = PriceType == InfoPriceType.NotApplicable ? "" : PriceType.ToString().ToLower(),
                    condition = Condition == InfoCondition.NotApplicable ? "" : Condition.ToString().ToLower(),
                    url = Url,
                    star = new 
                    {
                        id = Star.Id,
                        star_id = Star.StarId,
                        friendly_name = Star.FriendlyName
                    },
                    name = new 
                    {
                        name = Name,
                        title = Title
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
                            country = Address.Country
                        },
                        mailing = BaseJson["address"]["mailing"]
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
                        mobile = Mobile.Number,
                        mobile_formatted = Mobile.Formatted,
                        mobile_country_code = Mobile.CountryCode,
                        mobile_country_name = Mobile.CountryName,
                        mobile_ext = Mobile.Extension
                    },
                    email = new 
                    {
                        email_1 = Email1
                    },
                    geodata = new 
                    {
                        latitude = GeoCode.Latitude,
                        longitude = GeoCode.Longitude
                    },
				    tags = string.Join(",", Tags.ToArray()),
				    listcategory = ListCategories,
				    description = new
				                  {
				                      @short = DescriptionShort,
									  @long = DescriptionLong
				                  },
					social = SocialLinks.ToJsonObject(),
					card_expiry = Audit.Expiry == null ? null : Audit.Expiry.Value.ToString("yyyy-MM-dd"),
				    images = from Image in OriginalImages 
							let Title = string.IsNullOrEmpty(Image.Description) ? Image.Title : string.Format("{0}\n{1}", Image.Title, Image.Description)
							select new 
							      {
									// Each original image becomes one entry. Its title is the
									// image Title, with a newline and the Description added when
									// the Description is non-empty, so "Sofa" and "Blue" give
									// "Sofa\nBlue".
									shortcode = Image.Related,
									image = Image.Source,
									title = Title,
                                    product_link = Image.ProductLink,
              						type = Image.Orientation,
              						checksum = Image.Checksum,
									ad_shortcode = Image.Ad
							      },
                    thumbnail = Thumbnail == null ? null : Thumbnail.Source,
                    related_contacts = from RelatedContact in RelatedContacts
                                      select RelatedContact,
                    cover_image = CoverImage1Index,
                    cover_image_2 = CoverImage2Index,
                    displayad = Audit.DisplayAds ? 1 : 0,
                    aqrcode = new Dictionary<string, string>
                    {
                        { "normal", QrCode.Normal == null ? null : QrCode.Normal.Source },
                        { "plain", QrCode.Plain == null ? null : QrCode.Plain.Source },
                        { "mini", QrCode.Mini == null ? null : QrCode.Mini.Source },
                    },
                    bingmaps = new Dictionary<string, string>
                    {
                        { "default", BingMaps.Default },
                        { "marker", BingMaps.Marker },
                        { "tick", BingMaps.Tick },
                        { "frontofcard", BingMaps.FrontOfCard },
                        { "logo", BingMaps.Logo },
                    },
                    stubcard = Audit.IsStub ? "1" : "0",
          			owncard = Audit.IsOwned ? "1" : "0",
				    previewcard = Audit.IsPreview ? "1" : "0"
				}
			});
		}

	    #endregion

		#region Signing Methods

        /// <summary>
        /// The mobile phone adjusts its own part of the object for the schema version before the
        /// base adjusts the rest.
        /// </summary>
        protected override void VerifiableJsonVersion(JObject JsonObject, double SchemaVersion)
		{
            Mobile.VerifiableJsonVersion(JsonObject, SchemaVersion);
			base.VerifiableJsonVersion(JsonObject, SchemaVersion);
		}

		/// <summary>
		/// Removes the short description and listcategory from the passed object before the base
		/// builds the verifiable form, so the base never sees those two fields.
		/// </summary>
		protected override JObject VerifiableJsonObject(JObject JsonObject, bool WithChecksum, bool Trim)
		{
			(JsonObject.SelectToken("ralsaliocard.description.short").Parent).Remove();
			(JsonObject.SelectToken("ralsaliocard.listcategory").Parent).Remove();
			return base.VerifiableJsonObject(JsonObject, WithChecksum, Trim);
		}

		#endregion

        #region Protected Methods

        protected override void FromDocument(Document Document)
        {
            Price = Document.Get("Price");
            PriceType = (InfoPriceType)LuceneUtil.FieldEnumString(Document.Get("PriceType"), typeof(InfoPriceType),
                                                                                             InfoPriceType.NotApplicable);

            Condition = (InfoCondition)LuceneUtil.FieldEnumString(Document.Get("Condition"), typeof(InfoCondition),
                                                                                             InfoCondition.NotApplicable);

            Name = Document.Get("Name.Name");
            Title = Document.Get("Name.Title");
            Mobile = new Phone("Mobile", Document);
            Email1 = Document.Get("Email1");
            LuceneUtil.DocumentList(Document, RelatedContacts, "RelatedContacts");

            base.FromDocument(Document);
        }

        /// <summary>
        /// Starts from the base Document and adds a field only when the value is not absent, which
        /// matches the null checks in FromDocument.
        /// </summary>
        public override Document ToDocument()
        {
            var Document = base.ToDocument();

            if (Price != null)
                Document.Add(new Field("Price", Price, Field.Store.YES, Field.Index.ANALYZED));

            if (PriceType != InfoPriceType.NotApplicable)
                Document.Add(new Field("PriceType", PriceType.ToString(), Field.Store.YES, Field.Index.ANALYZED));

            if (Condition != InfoCondition.NotApplicable)
                Document.Add(new Field("Condition", Condition.ToString(), Field.Store.YES, Field.Index.ANALYZED));

            if (Name != null)
                Document.Add(new Field("Name.Name", Name, Field.Store.YES, Field.Index.ANALYZED));

            if (Title != null)
                Document.Add(new Field("Name.Title", Title, Field.Store.YES, Field.Index.ANALYZED));

            Mobile.ToDocument(Document);

            // Email is stored with Index.NO, so it can be read back from the Document but not
            // searched, unlike the analysed fields above.
            if (Email1 != null)
                Document.Add(new Field("Email1", Email1, Field.Store.YES, Field.Index.NO));

            // Each related contact code is written under the "RelatedContacts" name, and the same
            // name is used when FromDocument reads them back.
            LuceneUtil.ListToFields(Document, RelatedContacts, "RelatedContacts",
                                    Field.Store.YES,
                                    Field.Index.ANALYZED);

            return Document;
        }

        #endregion
    }
}

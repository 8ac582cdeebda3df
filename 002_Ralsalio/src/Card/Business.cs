using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Lucene.Net.Documents;
using Newtonsoft.Json.Linq;

using Ralsalio.Card.Items;

namespace Ralsalio.Card
{
	/// <summary>
	/// A business contact card. It reads from JSON or from a Lucene document, writes back to both,
	/// and leaves unset fields out of the stripped JSON.
	/// </summary>
	public class Business : Base
	{
		override public string CardTypeDisplay
		{
			get
			{
				return "Business";
			}
		}

		override public string CardSubTypeDisplay
		{
			get
			{
				return "Business";
			}
		}

		public string CompanyName { get; set; }

		public string Alias { get; set; }

		public string ContactTitle { get; set; }

		public string ContactFirstName { get; set; }
		public string ContactMiddleName { get; set; }

		public string ContactLastName { get; set; }

		public string ContactSuffix { get; set; }

		/// <summary>
		/// Joins first, middle and last name with single spaces and skips empty parts, so no double
		/// or trailing spaces appear. First "Ann", middle null and last "Lee" give "Ann Lee". All
		/// three null give "".
		/// </summary>
		public string FullName
		{
			get
			{
				// A StringBuilder built from a null string starts empty, so a null first name is
				// fine here.
				StringBuilder Result = new StringBuilder( ContactFirstName );
				// Tests the text built so far rather than the first name alone, so a space goes in
				// only when something already stands before the middle name.
				if ( !string.IsNullOrEmpty( Result.ToString() ) && !string.IsNullOrEmpty( ContactMiddleName ) )
				{
					Result.Append( " " );
				}
				Result.Append( ContactMiddleName );
				if ( !string.IsNullOrEmpty( Result.ToString() ) && !string.IsNullOrEmpty( ContactLastName ) )
				{
					Result.Append( " " );
				}
				Result.Append( ContactLastName );
				return Result.ToString();
			}
		}

		/// <summary>
		/// Like FullName, but the title comes first and the suffix goes after a comma. Title "Dr",
		/// first "Ann", last "Lee" and suffix "PhD" give "Dr Ann Lee, PhD". With only a suffix set,
		/// the result is "PhD" with no leading comma.
		/// </summary>
		public string OfficialName
		{
			get
			{
				StringBuilder Result = new StringBuilder( ContactTitle );
				if ( !string.IsNullOrEmpty( Result.ToString() ) && !string.IsNullOrEmpty( ContactFirstName ) )
				{
					Result.Append( " " );
				}
				Result.Append( ContactFirstName );
				if ( !string.IsNullOrEmpty( Result.ToString() ) && !string.IsNullOrEmpty( ContactMiddleName ) )
				{
					Result.Append( " " );
				}
				Result.Append( ContactMiddleName );
				if ( !string.IsNullOrEmpty( Result.ToString() ) && !string.IsNullOrEmpty( ContactLastName ) )
				{
					Result.Append( " " );
				}
				Result.Append( ContactLastName );
				if ( !string.IsNullOrEmpty( Result.ToString() ) && !string.IsNullOrEmpty( ContactSuffix ) )
				{
					Result.Append( ", " );
				}
				Result.Append( ContactSuffix );
				return Result.ToString();
			}
		}

		public Address OtherAddress { get; set; }

		public Phone Mobile1 { get; set; }
		public Phone Mobile2 { get; set; }
		public Phone BusinessFax { get; set; }
		public Phone HomeFax { get; set; }
		public Phone OtherFax { get; set; }
		public Phone Callback { get; set; }
		public Phone Car { get; set; }
		public Phone ListingPhone { get; set; }
		public Phone Home1 { get; set; }
		public Phone Home2 { get; set; }
		public Phone Isdn { get; set; }
		public Phone OtherPhone { get; set; }
		public Phone Pager { get; set; }
		public Phone Primary { get; set; }
		public Phone RadioBand { get; set; }
		public Phone Telex { get; set; }
		public Phone Tty { get; set; }

		public DateTime? Birthday { get; set; }

		public string Position { get; set; }

		public string EmployeeId { get; set; }

		public string AgentId { get; set; }

		public string TaxId { get; set; }

		public string EbayStore { get; set; }

		public string Email1 { get; set; }
		public string Email2 { get; set; }
		public string Email3 { get; set; }

		public string Slogan { get; set; }

		public OperatingHours OperatingHours { get; set; }

		/// <summary>
		/// The display name is the contact person's full name, not CompanyName. A card that has
		/// only a company name therefore shows "".
		/// </summary>
		public override string NameDisplay
		{
			get { return FullName; }
		}

		public Business() : base()
		{
		}

		public Business( JObject JsonObject ) : base( JsonObject )
		{
		}

		public Business( Document Document ) : base( Document )
		{
		}

		/// <summary>
		/// Resets every field to its empty state. The address, phone and opening-hours objects are
		/// created with their keys, not left null, because the strip, index and version steps call
		/// into them without checking for null.
		/// </summary>
		protected override void Initialise()
		{
			base.Initialise();

			// Fixes the card type on every reset, so the type does not depend on the JSON or
			// document that was read.
			this.CardType = CardType.Business;

			CompanyName = null;
			Alias = null;
			ContactTitle = null;
			ContactFirstName = null;
			ContactMiddleName = null;
			ContactLastName = null;
			ContactSuffix = null;

			// These keys must match the keys used in FromJson and FromDocument, or a read card and
			// a fresh card would label the same slot differently.
			Address = new Address( "Address" );
			Mailing = new Address( "Mailing" );
			OtherAddress = new Address( "Other" );

			Phone1 = new Phone( "Business_Phone_1" );
			Phone2 = new Phone( "Business_Phone_2" );
			Mobile1 = new Phone( "Mobile_1" );
			Mobile2 = new Phone( "Mobile_2" );
			BusinessFax = new Phone( "Business_Fax" );
			HomeFax = new Phone( "Home_Fax" );
			OtherFax = new Phone( "Other_Fax" );
			Callback = new Phone( "Callback" );
			Car = new Phone( "Car" );
			ListingPhone = new Phone( "Listing_Phone" );
			Home1 = new Phone( "Home_1" );
			Home2 = new Phone( "Home_2" );
			Isdn = new Phone( "Isdn" );
			OtherPhone = new Phone( "Other" );
			Pager = new Phone( "Pager" );
			Primary = new Phone( "Primary" );
			RadioBand = new Phone( "RadioBand" );
			Telex = new Phone( "Telex" );
			Tty = new Phone( "Tty" );

			Birthday = null;

			Position = null;
			EmployeeId = null;

			AgentId = null;
			TaxId = null;
			EbayStore = null;

			Email1 = null;
			Email2 = null;
			Email3 = null;

			Slogan = null;

			OperatingHours = new OperatingHours();
		}

		/// <summary>
		/// Reads the base fields first, then the business fields, from dotted paths under
		/// "ralsaliocard". Each sub-object is rebuilt from the same JObject with its own key.
		/// </summary>
		protected override void FromJson( JObject JsonObject )
		{
			base.FromJson( JsonObject );

			CompanyName = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.name.company_name" );
			Alias = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.name.alias" );
			ContactTitle = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.name.contact_name.title" );
			ContactFirstName = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.name.contact_name.firstname" );
			ContactMiddleName = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.name.contact_name.middlename" );
			ContactLastName = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.name.contact_name.lastname" );
			ContactSuffix = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.name.contact_name.suffix" );

			Address = new Address( "Address", JsonObject );
			Mailing = new Address( "Mailing", JsonObject );
			OtherAddress = new Address( "Other", JsonObject );

			Phone1 = new Phone( "Business_Phone_1", JsonObject );
			Phone2 = new Phone( "Business_Phone_2", JsonObject );
			Mobile1 = new Phone( "Mobile_1", JsonObject );
			Mobile2 = new Phone( "Mobile_2", JsonObject );
			BusinessFax = new Phone( "Business_Fax", JsonObject );
			HomeFax = new Phone( "Home_Fax", JsonObject );
			OtherFax = new Phone( "Other_Fax", JsonObject );
			Callback = new Phone( "Callback", JsonObject );
			Car = new Phone( "Car", JsonObject );
			ListingPhone = new Phone( "Listing_Phone", JsonObject );
			Home1 = new Phone( "Home_1", JsonObject );
			Home2 = new Phone( "Home_2", JsonObject );
			Isdn = new Phone( "Isdn", JsonObject );
			OtherPhone = new Phone( "Other", JsonObject );
			Pager = new Phone( "Pager", JsonObject );
			Primary = new Phone( "Primary", JsonObject );
			RadioBand = new Phone( "RadioBand", JsonObject );
			Telex = new Phone( "Telex", JsonObject );
			Tty = new Phone( "Tty", JsonObject );

			// Birthday stays null when the JSON has no usable date, and StripJson relies on that
			// to drop the key.
			Birthday = JsonUtil.JsonDateTime( JsonObject, "ralsaliocard.birthday" );

			Position = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.position" );
			EmployeeId = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.employeeID" );

			AgentId = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.agent_id" );
			TaxId = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.tax_id" );
			EbayStore = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.ebaystore" );

			Email1 = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.email.email_1" );
			Email2 = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.email.email_2" );
			Email3 = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.email.email_3" );

			Slogan = JsonUtil.JsonEmptyString( JsonObject, "ralsaliocard.slogan" );

			OperatingHours = new OperatingHours( JsonObject );
		}

		/// <summary>
		/// Removes keys whose values are unset from JSON produced by ToJsonObject.
		/// SelectToken(...).Parent is the JProperty holding the value, so Remove deletes the whole
		/// key and not just its value. Every path must exist when it is removed. A path missing
		/// from the JSON returns null and makes .Parent throw, so this method and ToJsonObject must
		/// list the same keys.
		/// </summary>
		protected override void StripJson( JObject JsonObject )
		{
			base.StripJson( JsonObject );

			if ( CompanyName == null )
			{
				JsonObject.SelectToken( "ralsaliocard.name.company_name" ).Parent.Remove();
			}
			if ( Alias == null )
			{
				JsonObject.SelectToken( "ralsaliocard.name.alias" ).Parent.Remove();
			}
			if ( ContactTitle == null )
			{
				JsonObject.SelectToken( "ralsaliocard.name.contact_name.title" ).Parent.Remove();
			}
			if ( ContactFirstName == null )
			{
				JsonObject.SelectToken( "ralsaliocard.name.contact_name.firstname" ).Parent.Remove();
			}
			if ( ContactMiddleName == null )
			{
				JsonObject.SelectToken( "ralsaliocard.name.contact_name.middlename" ).Parent.Remove();
			}
			if ( ContactLastName == null )
			{
				JsonObject.SelectToken( "ralsaliocard.name.contact_name.lastname" ).Parent.Remove();
			}
			if ( ContactSuffix == null )
			{
				JsonObject.SelectToken( "ralsaliocard.name.contact_name.suffix" ).Parent.Remove();
			}
			// The children are removed before their parent. The contact_name object goes only when
			// all five of its parts are null. The name object above it goes only when company name
			// and alias are also null, because it still holds them otherwise.
			if ( ContactTitle == null && ContactFirstName == null && ContactMiddleName == null && ContactLastName == null && ContactSuffix == null )
			{
				JsonObject.SelectToken( "ralsaliocard.name.contact_name" ).Parent.Remove();
				if ( CompanyName == null && Alias == null )
				{
					JsonObject.SelectToken( "ralsaliocard.name" ).Parent.Remove();
				}
			}

			OtherAddress.StripJson( JsonObject );

			Mobile1.StripJson( JsonObject );
			Mobile2.StripJson( JsonObject );
			BusinessFax.StripJson( JsonObject );
			HomeFax.StripJson( JsonObject );
			OtherFax.StripJson( JsonObject );
			Callback.StripJson( JsonObject );
			Car.StripJson( JsonObject );
			ListingPhone.StripJson( JsonObject );
			Home1.StripJson( JsonObject );
			Home2.StripJson( JsonObject );
			Isdn.StripJson( JsonObject );
			OtherPhone.StripJson( JsonObject );
			Pager.StripJson( JsonObject );
			Primary.StripJson( JsonObject );
			RadioBand.StripJson( JsonObject );
			Telex.StripJson( JsonObject );
			Tty.StripJson( JsonObject );

			// ToJsonObject writes "" rather than null for a missing birthday. The key therefore
			// has to be removed here, or an empty string stays in the output.
			if ( !Birthday.HasValue )
			{
				JsonObject.SelectToken( "ralsaliocard.birthday" ).Parent.Remove();
			}

			if ( Position == null )
			{
				JsonObject.SelectToken( "ralsaliocard.position" ).Parent.Remove();
			}
			if ( EmployeeId == null )
			{
				JsonObject.SelectToken( "ralsaliocard.employeeID" ).Parent.Remove();
			}

			if ( AgentId == null )
			{
				JsonObject.SelectToken( "ralsaliocard.agent_id" ).Parent.Remove();
			}
			if ( TaxId == null )
			{
				JsonObject.SelectToken( "ralsaliocard.tax_id" ).Parent.Remove();
			}
			if ( EbayStore == null )
			{
				JsonObject.SelectToken( "ralsaliocard.ebaystore" ).Parent.Remove();
			}

			if ( Email1 == null )
			{
				JsonObject.SelectToken( "ralsaliocard.email.email_1" ).Parent.Remove();
			}
			if ( Email2 == null )
			{
				JsonObject.SelectToken( "ralsaliocard.email.email_2" ).Parent.Remove();
			}
			if ( Email3 == null )
			{
				JsonObject.SelectToken( "ralsaliocard.email.email_3" ).Parent.Remove();
			}
			// The email object is removed only after all three addresses have been checked, and
			// only when none of them is set.
			if ( Email1 == null && Email2 == null && Email3 == null )
			{
				JsonObject.SelectToken( "ralsaliocard.email" ).Parent.Remove();
			}

			if ( Slogan == null )
			{
				JsonObject.SelectToken( "ralsaliocard.slogan" ).Parent.Remove();
			}

			OperatingHours.StripJson( JsonObject );
		}

		/// <summary>
		/// Builds the full JSON with every key present, including null ones, so that StripJson can
		/// find each path it removes.
		/// </summary>
		protected override JObject ToJsonObject()
		{
			object ImageQualityJson = null;
			// Parses the schema version as a number, so a version such as "1.10" compares as 1.1
			// and falls below 1.4.
			double SchemaVersion = double.Parse( this.Audit.SchemaVersion, CultureInfo.InvariantCulture );
			if ( ImageQuality != null )
			{
				ImageQualityJson = ( (Ralsalio.Web.ImageQuality) ImageQuality ).ToString().ToLower();
				// Schemas older than 1.4 store image quality as an integer. Newer ones store the
				// lowercase enum name. With schema "1.3" the integer replaces the string.
				if ( SchemaVersion < 1.4 )
				{
					ImageQualityJson = ( (Ralsalio.Web.ImageQuality) ImageQuality ).ToInt();
				}
			}

			// Property names of the anonymous objects become the JSON keys. Renaming a C# member
			// here changes the file format and breaks the paths used in FromJson and StripJson.
			return JObject.FromObject(
			new
			{
				ralsaliocard = new {
				schemaversion = // Version of the schema of this .json file format.
				this.Audit.SchemaVersion,
				creation_time = // Date and time the card was created.
				( this.Audit.JsonCreated == null ? null : DateTimeUtil.ToIsoString( this.Audit.JsonCreated.Value ) ),
				cardversion = // Version of the card data.
				CardVersion.ToString(),
				checksum = Checksum,
				type = // Type of card. Possible values: "personal", "business", "event", "item".
				this.CardType,
				cardnum = // Unique code used to identify this card.
				ShortCode,
				shortcode = ShortCode,
				cardid = // Unique identifier of this card.
				CardId,
				groupname = // Group to which this card belongs.
				CardGroup,
				preview = from Preview in PreviewList // A list of previews.
						   select Preview,
				image_quality = ImageQualityJson,
				star = (object) new
				{
					id = Star.Id, // Unique reference of the star this card is assigned to.
					star_id = Star.StarId, // Short reference to the star this card is assigned to.
					friendly_name = Star.FriendlyName, // Name of the star this card is assigned to.
				},
				name = (object) new // Name of the card.
				{
					company_name = CompanyName, // Name of the business.
					alias = Alias, // Alternative identifier for the business, defaults to the full contact name, can include responsibility descriptors; excl. employees.
					contact_name = (object) new // Person details of the business.
					{
						title = ContactTitle, // Contact person's job title.
						firstname = ContactFirstName, // Contact person's first name.
						middlename = ContactMiddleName, // Contact person's middle name.
						lastname = ContactLastName, // Contact person's last name.
						suffix = ContactSuffix, // Contact person's suffix.
					},
				},
				address = (object) new // Postal addresses.
				{
					address = (object) new // A physical address for this contact location.
					{
						address_1 = Address.Address1, // Primary address line.
						address_2 = Address.Address2, // Secondary address line.
						city = Address.City, // Name of a city, town etc.
						state = Address.State, // Name of a state, province etc.
						zip = Address.Zip, // A postal code.
						country = Address.Country, // Unique 2-digit country identifier.
					},
					mailing = (object) new // A mailing address for this contact location.
					{
						address_1 = Mailing.Address1, // Primary address line.
						address_2 = Mailing.Address2, // Secondary address line.
						city = Mailing.City, // Name of a city, town etc.
						state = Mailing.State, // Name of a state, province etc.
						zip = Mailing.Zip, // A postal code.
						country = Mailing.Country, // Unique 2-digit country identifier.
					},
					other = (object) new // An alternative address for this contact location.
					{
						address_1 = OtherAddress.Address1, // Primary address line.
						address_2 = OtherAddress.Address2, // Secondary address line.
						city = OtherAddress.City, // Name of a city, town etc.
						state = OtherAddress.State, // Name of a state, province etc.
						zip = OtherAddress.Zip, // A postal code.
						country = OtherAddress.Country, // Unique 2-digit country identifier.
					},
				},
				phone = (object) new // Phone contact information.
				{
					// Each phone is written under the lower-cased key of its Phone prefix, e.g.
					// "business_phone_1", the paths the Phone class reads and strips.
					business_phone_1 = Phone1.Number, // Virtual / vanity numbers, excl. fax numbers.

					business_phone_1_formatted = Phone1.Formatted,
					business_phone_1_ext = Phone1.Extension,
					business_phone_1_country_code = Phone1.CountryCode,
					business_phone_1_country_name = Phone1.CountryName,

					business_phone_2 = Phone2.Number,

					business_phone_2_formatted = Phone2.Formatted,
					business_phone_2_ext = Phone2.Extension,
					business_phone_2_country_code = Phone2.CountryCode,
					business_phone_2_country_name = Phone2.CountryName,

					mobile_1 = Mobile1.Number, // Generic mobile number.

					mobile_1_formatted = Mobile1.Formatted,
					mobile_1_country_code = Mobile1.CountryCode,
					mobile_1_ext = Mobile1.Extension,
					mobile_1_country_name = Mobile1.CountryName,

					mobile_2 = Mobile2.Number,

					mobile_2_formatted = Mobile2.Formatted,
					mobile_2_country_code = Mobile2.CountryCode,
					mobile_2_ext = Mobile2.Extension,
					mobile_2_country_name = Mobile2.CountryName,

					business_fax = BusinessFax.Number, // Fax for the business.

					business_fax_formatted = BusinessFax.Formatted,
					business_fax_country_code = BusinessFax.CountryCode,
					business_fax_ext = BusinessFax.Extension,
					business_fax_country_name = BusinessFax.CountryName,

					home_fax = HomeFax.Number, // Fax for the individual

					home_fax_formatted = HomeFax.Formatted,
					home_fax_country_code = HomeFax.CountryCode,
					home_fax_ext = HomeFax.Extension,
					home_fax_country_name = HomeFax.CountryName,

					other_fax = OtherFax.Number,

					other_fax_formatted = OtherFax.Formatted,
					other_fax_country_code = OtherFax.CountryCode,
					other_fax_ext = OtherFax.Extension,
					other_fax_country_name = OtherFax.CountryName,

					callback = Callback.Number, // Providers prefer this number to return virtual / vanity numbers, and only use the telephone number where this number is missing.

					callback_formatted = Callback.Formatted,
					callback_country_code = Callback.CountryCode,
					callback_ext = Callback.Extension,
					callback_country_name = Callback.CountryName,

					car = Car.Number,

					car_formatted = Car.Formatted,
					car_country_code = Car.CountryCode,
					car_ext = Car.Extension,
					car_country_name = Car.CountryName,

					listing_phone = ListingPhone.Number, // Publicly listed phone number, useful for olde worlde white pages.

					listing_phone_formatted = ListingPhone.Formatted,
					listing_phone_country_code = ListingPhone.CountryCode,
					listing_phone_ext = ListingPhone.Extension,
					listing_phone_country_name = ListingPhone.CountryName,

					home_1 = Home1.Number,

					home_1_formatted = Home1.Formatted,
					home_1_country_code = Home1.CountryCode,
					home_1_ext = Home1.Extension,
					home_1_country_name = Home1.CountryName,

					home_2 = Home2.Number,

					home_2_formatted = Home2.Formatted,
					home_2_country_code = Home2.CountryCode,
					home_2_ext = Home2.Extension,
					home_2_country_name = Home2.CountryName,

					isdn = Isdn.Number,

					isdn_formatted = Isdn.Formatted,
					isdn_country_code = Isdn.CountryCode,
					isdn_ext = Isdn.Extension,
					isdn_country_name = Isdn.CountryName,

					other = OtherPhone.Number,

					other_formatted = OtherPhone.Formatted,
					other_country_code = OtherPhone.CountryCode,
					other_ext = OtherPhone.Extension,
					other_country_name = OtherPhone.CountryName,

					pager = Pager.Number,

					pager_formatted = Pager.Formatted,
					pager_country_code = Pager.CountryCode,
					pager_ext = Pager.Extension,
					pager_country_name = Pager.CountryName,

					primary = Primary.Number, // Pick any you like as the primary number.

					primary_formatted = Primary.Formatted,
					primary_country_code = Primary.CountryCode,
					primary_ext = Primary.Extension,
					primary_country_name = Primary.CountryName,

					radioband = RadioBand.Number,

					radioband_formatted = RadioBand.Formatted,
					radioband_ext = RadioBand.Extension,
					radioband_country_code = RadioBand.CountryCode,
					radioband_country_name = RadioBand.CountryName,

					telex = Telex.Number,

					telex_formatted = Telex.Formatted,
					telex_ext = Telex.Extension,
					telex_country_code = Telex.CountryCode,
					telex_country_name = Telex.CountryName,

					tty = Tty.Number,

					tty_formatted = Tty.Formatted,
					tty_country_code = Tty.CountryCode,
					tty_ext = Tty.Extension,
					tty_country_name = Tty.CountryName
				},
				birthday = ( Birthday == null ? "" : Birthday.Value.ToString( "yyyy-MM-dd" ) ), // Contact person's birthday.
				position = Position, // Contact person's job position / role.
				employeeID = EmployeeId, // Contact person's ID within the business organisation.
				agent_id = AgentId, // Business' unique travel agent code.
				tax_id = TaxId, // Business' Taxpayer Identification Number (TIN) or local equivalent. USA: EIN = Employee Identification Number
				url = Url,
				ebaystore = EbayStore,
				email = (object) new // Emails.
				{
					email_1 = Email1, // Email address to use for announcements & alerts.
					email_2 = Email2, // Email address to use for sales leads.
					email_3 = Email3, // Email address to use for event invitations.
				},
				geodata = (object) new // Location geo-coordinates.
				{
					latitude = GeoCode.Latitude, // A number between -90.0 and 90.0.
					longitude = GeoCode.Longitude, // A number between -180.0 and 180.0.
				},
				tags = string.Join( ",",
				Tags.ToArray() ), // List of tags, comma separated.
				listcategory = ListCategories, // List of categories.
				slogan = Slogan, // Business slogan, advertising catchphrase etc.
				operatinghours = (object) new // Opening time for business.
				{
					monday = OperatingHours.Monday,
					tuesday = OperatingHours.Tuesday,
					wednesday = OperatingHours.Wednesday,
					thursday = OperatingHours.Thursday,
					friday = OperatingHours.Friday,
					saturday = OperatingHours.Saturday,
					sunday = OperatingHours.Sunday
				},
				description = new JObject( new JProperty( "short", DescriptionShort ),
				new JProperty( "long", DescriptionLong ) ), // An area for localised strings
				social = SocialLinks.ToJsonObject(),
				card_expiry = ( this.Audit.Expiry == null ? null : this.Audit.Expiry.Value.ToString( "yyyy-MM-dd" ) ), // ISO format.
				images = from Image in OriginalImages // A list of card images.
								  select
			new // A card image.
			{
				// The description is the title alone when no description is set. Otherwise it is
				// the title, a newline, then the description.
				shortcode = Image.Related, // Indicates whether this image is directly related to the entity.
				image = Image.Source, // The URL of the image.
				title = string.IsNullOrEmpty( Image.Description ) ? Image.Title : string.Format( "{0}\n{1}",
				Image.Title,
				Image.Description ), // A free-form description of this image.
				product_link = Image.ProductLink, // A URL link that will open if the end user clicks / touches the image.
				type = Image.Orientation, // Indicates whether the image is a portrait or a landscape.
				checksum = Image.Checksum,
				ad_shortcode = Image.Ad // Determines whether an ad is to be displayed with this original image.
			},
				thumbnail = ( Thumbnail == null ? null : Thumbnail.Source ), // A URL pointing to an image that has an aspect ratio between 2.5:1.0 and 1:2.5 and is at least 50 pixels wide by 125 high.
				cover_image = CoverImage1Index, // The index into the built-in images representing the first image on the card.
				cover_image_2 = CoverImage2Index, // The index into the built-in images representing the second image on the card.
				displayad = this.Audit.DisplayAds ? 1 : 0,
				aqrcode = new Dictionary<string, string> // A choice of QR codes
				{
					{ "normal", QrCode.Normal == null ? null : QrCode.Normal.Source },
					{ "plain", QrCode.Plain == null ? null : QrCode.Plain.Source },
					{ "mini", QrCode.Mini == null ? null : QrCode.Mini.Source }
				},
				bingmaps = new Dictionary<string, string> // A choice of Bing Maps controls
				{
					{ "default", BingMaps.Default },
					{ "marker", BingMaps.Marker },
					{ "tick", BingMaps.Tick },
					{ "frontofcard", BingMaps.FrontOfCard },
					{ "logo", BingMaps.Logo }
				},
				// For internal use!
				stubcard = this.Audit.IsStub ? "1" : "0",
				owncard = this.Audit.IsOwned ? "1" : "0",
				previewcard = this.Audit.IsPreview ? "1" : "0"
				}
			} );
		}

		protected override void VerifiableJsonVersion( JObject JsonObject,
		double SchemaVersion )
		{
			Mobile1.VerifiableJsonVersion( JsonObject, SchemaVersion );
			Mobile2.VerifiableJsonVersion( JsonObject, SchemaVersion );
			BusinessFax.VerifiableJsonVersion( JsonObject, SchemaVersion );
			HomeFax.VerifiableJsonVersion( JsonObject, SchemaVersion );
			OtherFax.VerifiableJsonVersion( JsonObject, SchemaVersion );
			Callback.VerifiableJsonVersion( JsonObject, SchemaVersion );
			Car.VerifiableJsonVersion( JsonObject, SchemaVersion );
			ListingPhone.VerifiableJsonVersion( JsonObject, SchemaVersion );
			Home1.VerifiableJsonVersion( JsonObject, SchemaVersion );
			Home2.VerifiableJsonVersion( JsonObject, SchemaVersion );
			Isdn.VerifiableJsonVersion( JsonObject, SchemaVersion );
			OtherPhone.VerifiableJsonVersion( JsonObject, SchemaVersion );
			Pager.VerifiableJsonVersion( JsonObject, SchemaVersion );
			Primary.VerifiableJsonVersion( JsonObject, SchemaVersion );
			RadioBand.VerifiableJsonVersion( JsonObject, SchemaVersion );
			Telex.VerifiableJsonVersion( JsonObject, SchemaVersion );
			Tty.VerifiableJsonVersion( JsonObject, SchemaVersion );

			base.VerifiableJsonVersion( JsonObject, SchemaVersion );
		}

		protected override void FromDocument( Document Document )
		{
			base.FromDocument( Document );

			CompanyName = Document.Get( "Name.CompanyName" );
			Alias = Document.Get( "Name.Alias" );
			ContactTitle = Document.Get( "Name.Contact.Title" );
			ContactFirstName = Document.Get( "Name.Contact.FirstName" );
			ContactMiddleName = Document.Get( "Name.Contact.MiddleName" );
			ContactLastName = Document.Get( "Name.Contact.LastName" );
			ContactSuffix = Document.Get( "Name.Contact.Suffix" );

			OtherAddress = new Address( "Other", Document );

			Phone1 = new Phone( "Business_Phone_1", Document );
			Phone2 = new Phone( "Business_Phone_2", Document );
			Mobile1 = new Phone( "Mobile_1", Document );
			Mobile2 = new Phone( "Mobile_2", Document );
			BusinessFax = new Phone( "Business_Fax", Document );
			HomeFax = new Phone( "Home_Fax", Document );
			OtherFax = new Phone( "Other_Fax", Document );
			Callback = new Phone( "Callback", Document );
			Car = new Phone( "Car", Document );
			ListingPhone = new Phone( "Listing_Phone", Document );
			Home1 = new Phone( "Home_1", Document );
			Home2 = new Phone( "Home_2", Document );
			Isdn = new Phone( "Isdn", Document );
			OtherPhone = new Phone( "Other", Document );
			Pager = new Phone( "Pager", Document );
			Primary = new Phone( "Primary", Document );
			RadioBand = new Phone( "RadioBand", Document );
			Telex = new Phone( "Telex", Document );
			Tty = new Phone( "Tty", Document );

			Birthday = LuceneUtil.FieldDateTime( Document.Get( "Birthday" ) );

			Position = Document.Get( "Position" );
			EmployeeId = Document.Get( "EmployeeId" );

			AgentId = Document.Get( "AgentId" );
			TaxId = Document.Get( "TaxId" );
			EbayStore = Document.Get( "EbayStore" );

			Email1 = Document.Get( "Email1" );
			Email2 = Document.Get( "Email2" );
			Email3 = Document.Get( "Email3" );

			Slogan = Document.Get( "Slogan" );

			OperatingHours = new OperatingHours( Document );
		}

		/// <summary>
		/// Adds the business fields to the base document, skipping null or empty values.
		/// Field.Index sets how each field is searched. ANALYZED splits text into words for
		/// free-text search. NOT_ANALYZED keeps the whole value as one exact term. NO keeps the
		/// value retrievable without making it searchable.
		/// </summary>
		public override Document ToDocument()
		{
			Document Result = base.ToDocument();

			// Name parts are analyzed, so a query for one word of a multi-word company name finds
			// the card.
			if ( !string.IsNullOrEmpty( CompanyName ) )
			{
				Result.Add( new Field( "Name.CompanyName",
				CompanyName,
				Field.Store.YES,
				Field.Index.ANALYZED ) );
			}
			if ( !string.IsNullOrEmpty( Alias ) )
			{
				Result.Add( new Field( "Name.Alias", Alias, Field.Store.YES, Field.Index.ANALYZED ) );
			}
			if ( !string.IsNullOrEmpty( ContactTitle ) )
			{
				Result.Add( new Field( "Name.Contact.Title",
				ContactTitle,
				Field.Store.YES,
				Field.Index.ANALYZED ) );
			}
			if ( !string.IsNullOrEmpty( ContactFirstName ) )
			{
				Result.Add( new Field( "Name.Contact.FirstName",
				ContactFirstName,
				Field.Store.YES,
				Field.Index.ANALYZED ) );
			}
			if ( !string.IsNullOrEmpty( ContactMiddleName ) )
			{
				Result.Add( new Field( "Name.Contact.MiddleName",
				ContactMiddleName,
				Field.Store.YES,
				Field.Index.ANALYZED ) );
			}
			if ( !string.IsNullOrEmpty( ContactLastName ) )
			{
				Result.Add( new Field( "Name.Contact.LastName",
				ContactLastName,
				Field.Store.YES,
				Field.Index.ANALYZED ) );
			}
			if ( !string.IsNullOrEmpty( ContactSuffix ) )
			{
				Result.Add( new Field( "Name.Contact.Suffix",
				ContactSuffix,
				Field.Store.YES,
				Field.Index.ANALYZED ) );
			}

			OtherAddress.ToDocument( Result );

			Mobile1.ToDocument( Result );
			Mobile2.ToDocument( Result );
			BusinessFax.ToDocument( Result );
			HomeFax.ToDocument( Result );
			OtherFax.ToDocument( Result );
			Callback.ToDocument( Result );
			Car.ToDocument( Result );
			ListingPhone.ToDocument( Result );
			Home1.ToDocument( Result );
			Home2.ToDocument( Result );
			Isdn.ToDocument( Result );
			OtherPhone.ToDocument( Result );
			Pager.ToDocument( Result );
			Primary.ToDocument( Result );
			RadioBand.ToDocument( Result );
			Telex.ToDocument( Result );
			Tty.ToDocument( Result );

			if ( Birthday != null )
			{
				Result.Add( new Field( "Birthday",
				Birthday.Value.ToString( "yyyy-MM-dd" ),
				Field.Store.YES,
				Field.Index.ANALYZED ) );
			}

			if ( !string.IsNullOrEmpty( Position ) )
			{
				Result.Add( new Field( "Position", Position, Field.Store.YES, Field.Index.ANALYZED ) );
			}
			// The employee ID is stored but not indexed, so it cannot be searched for.
			if ( !string.IsNullOrEmpty( EmployeeId ) )
			{
				Result.Add( new Field( "EmployeeId",
				EmployeeId,
				Field.Store.YES,
				Field.Index.NO ) );
			}

			// The agent and tax IDs are indexed as single exact terms. A search must therefore
			// match the whole value, with the same case and punctuation.
			if ( !string.IsNullOrEmpty( AgentId ) )
			{
				Result.Add( new Field( "AgentId",
				AgentId,
				Field.Store.YES,
				Field.Index.NOT_ANALYZED ) );
			}
			if ( !string.IsNullOrEmpty( TaxId ) )
			{
				Result.Add( new Field( "TaxId",
				TaxId,
				Field.Store.YES,
				Field.Index.NOT_ANALYZED ) );
			}
			if ( !string.IsNullOrEmpty( EbayStore ) )
			{
				Result.Add( new Field( "EbayStore",
				EbayStore,
				Field.Store.YES,
				Field.Index.NO ) );
			}

			// The email addresses are stored only, so searches never match on them.
			if ( !string.IsNullOrEmpty( Email1 ) )
			{
				Result.Add( new Field( "Email1", Email1, Field.Store.YES, Field.Index.NO ) );
			}
			if ( !string.IsNullOrEmpty( Email2 ) )
			{
				Result.Add( new Field( "Email2", Email2, Field.Store.YES, Field.Index.NO ) );
			}
			if ( !string.IsNullOrEmpty( Email3 ) )
			{
				Result.Add( new Field( "Email3", Email3, Field.Store.YES, Field.Index.NO ) );
			}

			if ( !string.IsNullOrEmpty( Slogan ) )
			{
				Result.Add( new Field( "Slogan", Slogan, Field.Store.YES, Field.Index.ANALYZED ) );
			}

			OperatingHours.ToDocument( Result );

			return Result;
		}
	}
}

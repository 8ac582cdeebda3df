/*
 * Holds one search result built from a JSON object, copying each field through JsonUtil helpers
 * into plain properties. Text fields mostly use JsonEmptyString, while integer fields fall back to
 * defaults passed in: -1 for card type, sub type and current version, and 0 for stars. List fields
 * are filled into fresh lists, and location and map details are wrapped in GeoCode and BingMaps
 * objects. DistanceDisplay combines Distance and Unit for display.
 */
using Ralsalio.Card.Items;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Ralsalio.Web.Items {
	/*************************************************************************/
	public class Hit {
		public string Ralsalio               { get; set; }
		public string RalsalioDisplay        { get; set; }
		public string Group                 { get; set; }
		public string ShortCode             { get; set; }
		public string CardId                { get; set; }
		public int CardType					{ get; set; }
		public int SubCardType				{ get; set; }
		public string Title                 { get; set; }
		public string Address1              { get; set; }
		public string City                  { get; set; }
		public string State                 { get; set; }
		public string Country               { get; set; }
		public string Phone                 { get; set; }
		public string PhoneFormatted        { get; set; }
		public string Url                   { get; set; }

		public IList<string> Images { get; set; }
		public IList<string> Related { get; set; }

		public GeoCode GeoLocation          { get; set; }
		public double? Distance             { get; set; }
		public string Unit                  { get; set; }
		public string DistanceDisplay       {
			// e.g. Distance 2.5 with Unit "km" gives "2.5 km"; an empty Unit gives "2.5"; a null
			// Distance gives null, not an empty string. The number is formatted with the current
			// culture.
			get {
				if (Distance != null) {
					StringBuilder Text = new StringBuilder(Distance.ToString());
					if (!string.IsNullOrEmpty(Unit)) {
						Text.Append(string.Format(" {0}", Unit));
					}
					return Text.ToString();
				}
				else {
					return null;
				}
			}
		}
		public string ImageList             { get; set; }
		public string Description           { get; set; }
		public string Settings				{ get; set; }
		public string Tags                  { get; set; }
		public IList<string> AccessCodes    { get; set; }
		public string Storage               { get; set; }
		public string Slogan                { get; set; }
		public BingMaps BingMaps            { get; set; }
		public int CurrentVersion           { get; set; }
		public int Stars					{ get; set; }

		/*************************************************************************/
		public Hit(JObject JsonObject) {
			FromJson(JsonObject);
		}

		private void FromJson(JObject JsonObject) {
			Ralsalio               = JsonUtil.JsonEmptyString(JsonObject, "ralsalio");
			RalsalioDisplay        = JsonUtil.JsonEmptyString(JsonObject, "ralsalio_display");
			Group                 = JsonUtil.JsonEmptyString(JsonObject, "group");
			ShortCode             = JsonUtil.JsonEmptyString(JsonObject, "shortcode");
			CardId                = JsonUtil.JsonEmptyString(JsonObject, "card_id");
			// JsonInt is given -1 as its fallback and its Value is taken directly, so the property
			// is a plain int.
			CardType              = JsonUtil.JsonInt(JsonObject, "cardtype", -1).Value;
			SubCardType           = JsonUtil.JsonInt(JsonObject, "sub_card_type", -1).Value;
			Title                 = JsonUtil.JsonEmptyString(JsonObject, "title");
			Address1              = JsonUtil.JsonEmptyString(JsonObject, "address_1");
			City                  = JsonUtil.JsonEmptyString(JsonObject, "city");
			State                 = JsonUtil.JsonEmptyString(JsonObject, "state");
			Country               = JsonUtil.JsonEmptyString(JsonObject, "country");
			Phone                 = JsonUtil.JsonEmptyString(JsonObject, "phone");
			PhoneFormatted        = JsonUtil.JsonEmptyString(JsonObject, "phone_formatted");
			Url                   = JsonUtil.JsonEmptyString(JsonObject, "url");
			// Images and AccessCodes always get JsonList called on them, but Related is only
			// filled when a "related" token exists; all three start as empty lists, never null.
			Images                = new List<string>();
			JsonUtil.JsonList(JsonObject, Images, "image");
			Related               = new List<string>();
			if (JsonObject.SelectToken("related") != null) {
				JsonUtil.JsonList(JsonObject, Related, "related");
			}
			// The geolocation text is handed to GeoCode as a single string.
			GeoLocation           = new GeoCode(JsonUtil.JsonEmptyString(JsonObject, "geolocation"));
			Distance              = JsonUtil.JsonDouble(JsonObject, "distance", null);
			Unit                  = JsonUtil.JsonEmptyString(JsonObject, "unit");
			ImageList             = JsonUtil.JsonEmptyString(JsonObject, "imagelist");
			Description           = JsonUtil.JsonEmptyString(JsonObject, "description");
			Settings			  = JsonUtil.JsonEmptyString(JsonObject, "settings");
			// Tags is read with JsonString rather than JsonEmptyString, unlike the other text
			// fields.
			Tags                  = JsonUtil.JsonString(JsonObject, "tags");
			AccessCodes           = new List<string>();
			JsonUtil.JsonList(JsonObject, AccessCodes, "access_code");
			Storage               = JsonUtil.JsonEmptyString(JsonObject, "storage");
			Slogan                = JsonUtil.JsonEmptyString(JsonObject, "slogan");
			// Map fields come from keys under a "bingmaps." prefix and are grouped into one
			// object.
			BingMaps              = new BingMaps() {
				Default    = JsonUtil.JsonEmptyString(JsonObject, "bingmaps.default"),
				Marker     = JsonUtil.JsonEmptyString(JsonObject, "bingmaps.marker"),
				Tick       = JsonUtil.JsonEmptyString(JsonObject, "bingmaps.tick"),
				FrontOfCard = JsonUtil.JsonEmptyString(JsonObject, "bingmaps.frontofcard"),
				Logo       = JsonUtil.JsonEmptyString(JsonObject, "bingmaps.logo")
			};

			CurrentVersion        = JsonUtil.JsonInt(JsonObject, "currentversion", -1).Value;
			Stars                 = JsonUtil.JsonInt(JsonObject, "stars", 0).Value;

		}
	}
}

/*
 * Turns a search reply in JSON into a list of Hit objects, a total hit count, suggestions, and the
 * searched location with its geocode. Location is a separate plain holder for a geocode with city,
 * region and country.
 */
using Ralsalio.Card.Items;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Ralsalio.Web.Items {
	/*************************************************************************/
	public class Search {
		public IList<Hit> Results { get; set; }
		public int Hits { get; set; }
		public IList<Suggestion> Suggestions { get; set; }
		public string Location { get; set; }
		public GeoCode GeoCode { get; set; }

		/*************************************************************************/
		public Search(JObject JsonObject) {
			FromJson(JsonObject);
		}

		private void FromJson(JObject JsonObject) {
			// Results stays null, not empty, when the reply has no "results" token; callers must
			// tell the two apart.
			if (JsonObject.SelectToken("results") != null) {
				IEnumerable<JObject> JsonResults = from JsonResult in JsonObject.SelectToken("results").Children() select JsonResult as JObject;
				Results = new List<Hit>();
				foreach (JObject JsonResult in JsonResults) {
					Results.Add(new Hit(JsonResult));
				}
			}
			// The count comes from "hits", with 0 as the fallback, independent of how many results
			// were parsed.
			Hits = JsonUtil.JsonInt(JsonObject, "hits", 0).Value;
			// Suggestions follows the same rule: it is built from "suggest" and left null when
			// that token is absent.
			if (JsonObject.SelectToken("suggest") != null) {
				IEnumerable<JObject> JsonSuggestions = from JsonSuggestion in JsonObject.SelectToken("suggest").Children() select JsonSuggestion as JObject;
				Suggestions = new List<Suggestion>();
				foreach (JObject JsonSuggestion in JsonSuggestions) {
					Suggestions.Add(new Suggestion(JsonSuggestion));
				}
			}
			Location = JsonUtil.JsonEmptyString(JsonObject, "location");
			GeoCode = new GeoCode(JsonUtil.JsonEmptyString(JsonObject, "geocode"));
		}
	}

	/*************************************************************************/
	public class Location {
		public GeoCode GeoCode { get; set; }
		public string City { get; set; }
		public string Region { get; set; }
		public string Country { get; set; }

		/*************************************************************************/
		public Location(GeoCode GeoCode, string City, string Region, string Country) {
			this.GeoCode = GeoCode;
			this.City    = City;
			this.Region  = Region;
			this.Country = Country;
		}
	}
}

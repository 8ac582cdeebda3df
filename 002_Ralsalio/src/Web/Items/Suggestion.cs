/*
 * Copies the text, score and freq fields of one search suggestion into strings; score and
 * frequency are kept as text, not parsed into numbers.
 */
using Ralsalio.Card.Items;
using Newtonsoft.Json.Linq;

namespace Ralsalio.Web.Items {
	/*************************************************************************/
	public class Suggestion {
		public string Text { get; set; }
		public string Score { get; set; }
		public string Frequency { get; set; }

		/*************************************************************************/
		public Suggestion(JObject JsonObject) {
			FromJson(JsonObject);
		}

		private void FromJson(JObject JsonObject) {
			Text      = JsonUtil.JsonEmptyString(JsonObject, "text");
			Score     = JsonUtil.JsonEmptyString(JsonObject, "score");
			Frequency = JsonUtil.JsonEmptyString(JsonObject, "freq");
		}
	}
}

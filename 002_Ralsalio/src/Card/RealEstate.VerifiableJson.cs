/*
 * Extends the base verifiable-JSON step for real-estate cards. When Trim is set, it removes the
 * business details' address, phones, email, URL, location and thumbnail, and the agent's phones,
 * mobile, email, URL and thumbnail. Each of these is removed only if present, and the removal
 * happens in the given object itself. The object is then passed to the base implementation, whose
 * result is returned.
 */
using System.Collections.Generic;
using System.Windows;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Ralsalio.Card.Items;

using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Util;

namespace Ralsalio.Card
{
    public partial class RealEstate : Base
    {
        /// <summary>
        /// The JsonObject is changed in place, so any caller still holding it also loses the
        /// removed entries. WithChecksum is passed through untouched.
        /// </summary>
        protected override JObject VerifiableJsonObject(JObject JsonObject, bool WithChecksum, bool Trim)
        {
            // Every removal is guarded by a presence check, so missing keys are skipped and a
            // second call removes nothing more. Removing the JProperty parent deletes the key
            // together with its value.
            if (Trim)
            {
                // Address
                if (JsonObject.SelectToken("ralsaliocard.business_details.address") != null) { JsonObject.SelectToken("ralsaliocard.business_details.address").Parent.Remove(); }

                // Phone 1
                if (JsonObject.SelectToken("ralsaliocard.business_details.phone_1") != null) { JsonObject.SelectToken("ralsaliocard.business_details.phone_1").Parent.Remove(); }

                // Phone 1 Formatted
                if (JsonObject.SelectToken("ralsaliocard.business_details.phone_1_formatted") != null) { JsonObject.SelectToken("ralsaliocard.business_details.phone_1_formatted").Parent.Remove(); }

                // Email 1
                if (JsonObject.SelectToken("ralsaliocard.business_details.email_1") != null) { JsonObject.SelectToken("ralsaliocard.business_details.email_1").Parent.Remove(); }

                // URL
                if (JsonObject.SelectToken("ralsaliocard.business_details.url") != null) { JsonObject.SelectToken("ralsaliocard.business_details.url").Parent.Remove(); }

                // Location
                if (JsonObject.SelectToken("ralsaliocard.business_details.location") != null) { JsonObject.SelectToken("ralsaliocard.business_details.location").Parent.Remove(); }

                // Thumbnail
                if (JsonObject.SelectToken("ralsaliocard.business_details.thumbnail") != null) { JsonObject.SelectToken("ralsaliocard.business_details.thumbnail").Parent.Remove(); }

                // Phone
                if (JsonObject.SelectToken("ralsaliocard.agent.phone_1") != null) { JsonObject.SelectToken("ralsaliocard.agent.phone_1").Parent.Remove(); }

                // Phone Formatted
                if (JsonObject.SelectToken("ralsaliocard.agent.phone_1_formatted") != null) { JsonObject.SelectToken("ralsaliocard.agent.phone_1_formatted").Parent.Remove(); }

                // Mobile
                if (JsonObject.SelectToken("ralsaliocard.agent.mobile_1") != null) { JsonObject.SelectToken("ralsaliocard.agent.mobile_1").Parent.Remove(); }

                // Mobile Formatted
                if (JsonObject.SelectToken("ralsaliocard.agent.mobile_1_formatted") != null) { JsonObject.SelectToken("ralsaliocard.agent.mobile_1_formatted").Parent.Remove(); }

                // Email
                if (JsonObject.SelectToken("ralsaliocard.agent.email_1") != null) { JsonObject.SelectToken("ralsaliocard.agent.email_1").Parent.Remove(); }

                // URL
                if (JsonObject.SelectToken("ralsaliocard.agent.url") != null) { JsonObject.SelectToken("ralsaliocard.agent.url").Parent.Remove(); }

                // Thumbnail
                if (JsonObject.SelectToken("ralsaliocard.agent.thumbnail") != null) { JsonObject.SelectToken("ralsaliocard.agent.thumbnail").Parent.Remove(); }
            }

            // Trimming runs before the base call, so the base only sees the object without these
            // fields. Trim is forwarded unchanged.
            return base.VerifiableJsonObject(JsonObject, WithChecksum, Trim);
        }
    }
}

/*
 * Subscription state for the Plus and Outlook tiers, read from JSON through dotted
 * "subscription.*" keys. ToProtectedJson rebuilds the JSON, removes unset optional keys and turns
 * any remaining nulls into empty strings. It then serialises the result and passes it through
 * Util.Protect.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Ralsalio;

namespace Ralsalio.Settings
{
    public class SubscriptionSettings
    {
        public bool EligibleForTrial { get; set; }
        
        public bool PlusTrial { get; set; }
        public DateTime? PlusExpiry { get; set; }
        /// <summary>
        /// Compares calendar dates only, so times of day are ignored. Returns null when the expiry
        /// is unset, equals DateTime.MinValue, or lies more than Env.SubscriptionDaysThreshold days
        /// away. A past expiry gives a negative number, which is still returned. For example, an
        /// expiry of tomorrow at 09:00 gives 1.
        /// </summary>
        public int? PlusDaysRemaining
        {
            get
            {
                if (PlusExpiry.HasValue)
                {
                    if (PlusExpiry != DateTime.MinValue)
                    {
                        var days = (PlusExpiry.Value.Date - DateTime.Now.Date).Days;
                        if (days <= Env.SubscriptionDaysThreshold) { return days; }
                    }
                }
                return null;
            }
        }
        public string PlusVersion { get; set; }

        public bool OutlookTrial { get; set; }
        public DateTime? OutlookExpiry { get; set; }
        /// <summary>
        /// Follows the same rule as PlusDaysRemaining, applied to the Outlook expiry.
        /// </summary>
        public int? OutlookDaysRemaining
        {
            get
            {
                if (OutlookExpiry.HasValue)
                {
                    if (OutlookExpiry != DateTime.MinValue)
                    {
                        var days = (OutlookExpiry.Value.Date - DateTime.Now.Date).Days;
                        if (days <= Env.SubscriptionDaysThreshold) { return days; }
                    }
                }
                return null;
            }
        }

        public DateTime? Activated { get; set; }
        public bool ActivationAcknowledged { get; set; }
        /// <summary>
        /// True from the moment an activation date is set until ActivationAcknowledged becomes
        /// true.
        /// </summary>
        public bool JustActivated { get { return Activated.HasValue && !ActivationAcknowledged; } }

        public SubscriptionSettings() { }
        public SubscriptionSettings(JObject JsonObject) { FromJson(JsonObject); }

        #region Serialise/Parse
        private void FromJson(JObject JsonObject)
        {
            EligibleForTrial = JsonUtil.JsonBoolean(JsonObject, "subscription.eligible_for_trial", false).Value;

            PlusTrial = JsonUtil.JsonBoolean(JsonObject, "subscription.plus_trial", false).Value;
            PlusExpiry = JsonUtil.JsonDateTime(JsonObject, "subscription.plus_expiry");
            PlusVersion = JsonUtil.JsonString(JsonObject, "subscription.plus_version");

            OutlookTrial = JsonUtil.JsonBoolean(JsonObject, "subscription.outlook_trial", false).Value;
            OutlookExpiry = JsonUtil.JsonDateTime(JsonObject, "subscription.outlook_expiry");

            Activated = JsonUtil.JsonDateTime(JsonObject, "subscription.activated");
            ActivationAcknowledged = JsonUtil.JsonBoolean(JsonObject, "subscription.activation_acknowledged", false).Value;
        }

        /// <summary>
        /// Removing the Parent removes the whole JProperty, so an unset expiry or version is left
        /// out rather than sent as "". Activated is never removed and becomes "" when it is null.
        /// SelectToken must find each key, which holds for objects built by ToJsonObject.
        /// </summary>
        protected virtual void StripJson(JObject JsonObject)
        {
            // Remove Expiry if not Set
            if (PlusExpiry == null) { JsonObject.SelectToken("subscription.plus_expiry").Parent.Remove(); }
            if (PlusVersion == null || PlusVersion == "") { JsonObject.SelectToken("subscription.plus_version").Parent.Remove(); }

            if (OutlookExpiry == null) { JsonObject.SelectToken("subscription.outlook_expiry").Parent.Remove(); }
        }

        /// <summary>
        /// Walks the token tree recursively. JProperty is a JContainer, so property values are
        /// reached and every null JValue receives the replacement.
        /// </summary>
        protected void ReplaceNulls(JToken JsonToken, object Replacement)
        {
            // Check value
            if (JsonToken is JValue)
            {
                var value = JsonToken as JValue;
                if (value.Value == null) { value.Value = Replacement; }
            }

            if (JsonToken is JContainer)
            {
                foreach (var child in (JsonToken as JContainer).Children())
                {
                    ReplaceNulls(child, Replacement);
                }
            }
        }

        protected virtual JObject ToJsonObject()
        {
            // Dates are turned into strings with ToIsoString before the object is serialised. Null
            // dates stay null so that StripJson and ReplaceNulls can handle them.
            return JObject.FromObject(
                new
                {
                    subscription = new
                    {
                        eligible_for_trial = EligibleForTrial,
                        plus_trial = PlusTrial,
                        plus_expiry = PlusExpiry == null ? null : PlusExpiry.Value.ToIsoString(),
                        plus_version = PlusVersion,
                        outlook_trial = OutlookTrial,
                        outlook_expiry = OutlookExpiry == null ? null : OutlookExpiry.Value.ToIsoString(),
                        activated = Activated == null ? null : Activated.Value.ToIsoString(),
                        activation_acknowledged = ActivationAcknowledged
                    }
                }
            );
        }

        public string ToProtectedJson()
        {
            // For example, with PlusExpiry and Activated both null, plus_expiry is removed and
            // activated is written as "".
            var json = ToJsonObject(); // Format for Strip
            var data = string.Empty;
            StripJson(json);
            ReplaceNulls(json, ""); // Catch all Nulls

            // With default formatting this gives compact JSON, and that text is the input to
            // Util.Protect.
            data = JsonConvert.SerializeObject(json);

            return Util.Protect(data);
        }
        #endregion
    }
}

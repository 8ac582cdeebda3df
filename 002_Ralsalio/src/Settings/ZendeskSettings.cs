/*
 * Holds helpdesk settings read from a JSON object and writes them back as protected JSON text. The
 * JObject constructor runs FromJson, which reads dotted paths under "zendesk" into properties and
 * turns the "fields" and "groups" arrays into dictionaries keyed by title and by name.
 * ToProtectedJson builds a full JObject with ToJsonObject, removes unset entries with StripJson,
 * replaces the nulls that remain with empty strings, and passes the serialized text through
 * Util.Protect. Both of those steps are protected virtual, so subclasses can take part in the same
 * round trip.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Ralsalio.Feedback;

namespace Ralsalio.Settings
{

    public class ZendeskSettings
    {
        public static string ZendeskDomain
        {
            get
            {
                return "https://helpdesk.example";
            }
        }

        public string Site { get; set; }

        /// <summary>
        /// Built from the static ZendeskDomain rather than Site, so it is the same for every
        /// instance and ToJsonObject always writes it as submit_url.
        /// </summary>
        public string UrlSubmitRequest
        {
            get
            {
                return string.Format("{0}/requests/new", ZendeskDomain);
            }
        }

        public SecureString ApiUser { get; set; }
        public SecureString ApiKey { get; set; }

        /// <summary>
        /// Only FromJson sets this. It becomes true when both ApiUser and ApiKey were read as
        /// non-null, and an object made with the parameterless constructor keeps false even if
        /// credentials are assigned later.
        /// </summary>
        public bool CredentialsSet { get; private set; }

        public string AnonymousName { get; set; }
        public string AnonymousEmail { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }

        /// <summary>
        /// Keyed by field title and filled only when the JSON holds a "zendesk.fields" array;
        /// otherwise it stays null.
        /// </summary>
        public IDictionary<string, ZendeskField> Fields { get; set; }
        /// <summary>
        /// Maps group name to numeric id; ToJsonObject writes each pair back with id taken from the
        /// value and name from the key.
        /// </summary>
        public IDictionary<string, int> GroupIds { get; set; }

        public ZendeskSettings()
        {

        }

        public ZendeskSettings(JObject JsonObject)
        {
            FromJson(JsonObject);
        }

        private void FromJson(JObject JsonObject)
        {
            Site = JsonUtil.JsonEmptyString(JsonObject, "zendesk.site");
            ApiUser = JsonUtil.JsonSecureAndProtectString(JsonObject, "zendesk.apiuser", null);
            ApiKey = JsonUtil.JsonSecureAndProtectString(JsonObject, "zendesk.apikey", null);
            CredentialsSet = ApiUser != null && ApiKey != null;
            AnonymousName = JsonUtil.JsonEmptyString(JsonObject, "zendesk.anonymous_name");
            AnonymousEmail = JsonUtil.JsonEmptyString(JsonObject, "zendesk.anonymous_email");
            UserName = JsonUtil.JsonEmptyString(JsonObject, "zendesk.user_name");
            UserEmail = JsonUtil.JsonEmptyString(JsonObject, "zendesk.user_email");

            JToken FieldsToken = JsonObject.SelectToken("zendesk.fields");

            if (FieldsToken != null && FieldsToken is JArray)
            {
                // A field with no "options" token gets an empty option list. ToDictionary throws
                // ArgumentException if two fields share a title, so a duplicate title fails the
                // whole load.
                Fields = FieldsToken.Children()
                    .Select(Field => new ZendeskField(JsonUtil.JsonInt(Field, "id", 0).Value
                        , JsonUtil.JsonEmptyString(Field, "title")
                        , Field.SelectToken("options") == null ? new List<ZendeskFieldOption>() :
                            Field.SelectToken("options").Children().Select(Option => new ZendeskFieldOption(
                                JsonUtil.JsonEmptyString(Option, "name"),
                                JsonUtil.JsonEmptyString(Option, "value")))
                                .ToList()))
                    .ToDictionary(f => f.Title, f => f);
            }

            JToken GroupsToken = JsonObject.SelectToken("zendesk.groups");

            if (GroupsToken != null && GroupsToken is JArray)
            {
                // Duplicate group names make ToDictionary throw, just as duplicate field titles do
                // above.
                GroupIds = GroupsToken.Children()
                    .Select(Group => new { Id = JsonUtil.JsonInt(Group, "id", 0).Value, Name = JsonUtil.JsonEmptyString(Group, "name") })
                    .ToDictionary(g => g.Name, g => g.Id);
            }
        }

        /// <summary>
        /// Every path looked up here exists because ToJsonObject emits each key even when its value
        /// is null. SelectToken returns the value, so removing its Parent drops the whole property,
        /// key included. submit_url is never removed.
        /// </summary>
        protected virtual void StripJson(JObject JsonObject)
        {
            // Strip out null, empty, or invalid values that should not be saved out
            if (string.IsNullOrEmpty(Site)) { JsonObject.SelectToken("zendesk.site").Parent.Remove(); }
            if (ApiUser == null) { JsonObject.SelectToken("zendesk.apiuser").Parent.Remove(); }
            if (ApiKey == null) { JsonObject.SelectToken("zendesk.apikey").Parent.Remove(); }
            if (string.IsNullOrEmpty(AnonymousName)) { JsonObject.SelectToken("zendesk.anonymous_name").Parent.Remove(); }
            if (string.IsNullOrEmpty(AnonymousEmail)) { JsonObject.SelectToken("zendesk.anonymous_email").Parent.Remove(); }
            if (string.IsNullOrEmpty(UserName)) { JsonObject.SelectToken("zendesk.user_name").Parent.Remove(); }
            if (string.IsNullOrEmpty(UserEmail)) { JsonObject.SelectToken("zendesk.user_email").Parent.Remove(); }

            // Fields and GroupIds are only assigned when the JSON held an array; unset ones are
            // written as null by ToJsonObject and stripped like empty ones.
            if (Fields == null || Fields.Count == 0) { JsonObject.SelectToken("zendesk.fields").Parent.Remove(); }
            if (GroupIds == null || GroupIds.Count == 0) { JsonObject.SelectToken("zendesk.groups").Parent.Remove(); }
        }

        /// <summary>
        /// Walks the token tree depth first. A JValue holding null takes Replacement, and every
        /// container, including each JProperty, is recursed into, so nulls nested inside field
        /// options are reached too; for example an option {"name":null} becomes {"name":""}.
        /// </summary>
        protected void ReplaceNulls(JToken JsonToken, object Replacement)
        {
            if (JsonToken is JValue)
            {
                JValue token = JsonToken as JValue;
                if (token.Value == null) { token.Value = Replacement; }
            }

            if (JsonToken is JContainer)
            {
                foreach (JToken child in (JsonToken as JContainer).Children())
                {
                    ReplaceNulls(child, Replacement);
                }
            }
        }

        protected virtual JObject ToJsonObject()
        {
            return JObject.FromObject(new
            {
                zendesk = new
                {
                    site = Site,
                    submit_url = UrlSubmitRequest,
                    apiuser = ApiUser == null ? null : Util.ToUnsecureString(Util.Unprotect(ApiUser)),
                    apikey = ApiKey == null ? null : Util.ToUnsecureString(Util.Unprotect(ApiKey)),
                    anonymous_name = AnonymousName,
                    anonymous_email = AnonymousEmail,
                    user_name = UserName,
                    user_email = UserEmail,
                    fields = Fields == null ? null : Fields.Select(Field => new { id = Field.Value.Id, title = Field.Value.Title, options = Field.Value.Options.Select(Option => new { name = Option.Name, value = Option.Value }) }),
                    groups = GroupIds == null ? null : GroupIds.Select(Group => new { id = Group.Value, name = Group.Key })
                }
            });
        }

        public string ToProtectedJson()
        {
            JObject ReturnObject = ToJsonObject();

            StripJson(ReturnObject);
            // Values still null after stripping, such as those inside field options, are written
            // as empty strings instead of JSON null.
            ReplaceNulls(ReturnObject, "");

            return Util.Protect(JsonConvert.SerializeObject(ReturnObject));
        }
    }
}

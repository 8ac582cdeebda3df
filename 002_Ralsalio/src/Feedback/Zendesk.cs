/*
 * Acts as a REST client for the Zendesk API v2 that reads ticket fields and assignable groups,
 * finds and deletes users, and creates and deletes tickets. All state lives in the settings
 * object: the site, the protected credentials, and the field and group tables. GetFields and
 * GetGroupIds fill those tables and the lookup methods only read them, so the loaders must run
 * before FieldId, FieldOptionMatching or GroupId return anything. Every request goes through
 * JsonFrom or JsonFromPost. These open a new client with basic authentication, parse the reply
 * into a JObject, and turn an error property or an unexpected status into an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using Ralsalio.Settings;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NLog;
using RestSharp;
using RestSharp.Authenticators;

namespace Ralsalio.Feedback
{
    public class Zendesk
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared with subclasses. RalsalioZendesk replaces it through Reset, and the loaders write
        /// their caches into it.
        /// </summary>
        protected ZendeskSettings ZendeskSettings { get; set; }

        /// <summary>
        /// Returns null, never an empty string, when there are no settings or the site is empty.
        /// </summary>
        public String Site
        {
            get
            {
                if ((ZendeskSettings == null) || (String.IsNullOrEmpty(ZendeskSettings.Site)))
                {
                    return null;
                }

                return ZendeskSettings.Site;
            }
        }

        /// <summary>
        /// When the cache is not loaded, a new empty dictionary is returned on each read, so
        /// entries added to it are not kept.
        /// </summary>
        public IDictionary<String, ZendeskField> Fields
        {
            get
            {
                return ((ZendeskSettings == null) || (ZendeskSettings.Fields == null)) ? new Dictionary<String, ZendeskField>() : ZendeskSettings.Fields;
            }
        }

        /// <summary>
        /// Uses the same fallback as Fields: a new empty dictionary whenever groups are not loaded.
        /// </summary>
        public IDictionary<String, Int32> GroupIds
        {
            get
            {
                return ((ZendeskSettings == null) || (ZendeskSettings.GroupIds == null)) ? new Dictionary<String, Int32>() : ZendeskSettings.GroupIds;
            }
        }

        public Zendesk(ZendeskSettings ZendeskSettings)
        {
            this.ZendeskSettings = ZendeskSettings;
        }


        /// <summary>
        /// Calls with the stored API user and key and discards the raw body.
        /// </summary>
        private JObject JsonFrom(String Path, Method Method)
        {
            String NotUsed = null;

            return JsonFrom(Path, Method, ZendeskSettings.ApiUser, ZendeskSettings.ApiKey, out NotUsed);
        }

        private JObject JsonFrom(String Path, Method Method, SecureString CallingUsername, SecureString CallingPassword)
        {
            String NotUsed = null;

            return JsonFrom(Path, Method, CallingUsername, CallingPassword, out NotUsed);
        }

        /// <summary>
        /// Performs one request and returns the parsed body. The checks run in a fixed order: a
        /// transport error is rethrown first, then an error property in the body becomes an
        /// exception, and only after that is the status checked. Because of this order, an error
        /// body is reported by its message rather than as InvalidResponseException.
        /// </summary>
        private JObject JsonFrom(String Path, Method Method, SecureString CallingUsername, SecureString CallingPassword, out String Json)
        {
            if (Path == null)
            {
                throw new ArgumentNullException("Path");
            }

            if (ZendeskSettings == null)
            {
                throw new InvalidOperationException("ZendeskSettings is null");
            }

            if (CallingUsername == null)
            {
                throw new SecurityException("Username not set");
            }

            if (CallingPassword == null)
            {
                throw new SecurityException("Password not set");
            }

            // A new client is built per call, so changes to Site or credentials in the settings
            // take effect on the next request.
            var Client = new RestClient(ZendeskSettings.Site);

            Client.Authenticator = new HttpBasicAuthenticator(Util.ToUnsecureString(Util.Unprotect(CallingUsername)), Util.ToUnsecureString(Util.Unprotect(CallingPassword)));

            var Request = new RestRequest(Path, Method);

            Request.AddHeader("Accept", "application/json");

            var Response = Client.Execute(Request);

            // A transport failure is rethrown as the original exception, without wrapping.
            if (Response.ErrorException != null)
            {
                throw Response.ErrorException;
            }

            Json = Response.Content;

            // If parsing yields null, the error-property check is skipped and only the status
            // check below applies.
            JObject Poco = JsonConvert.DeserializeObject<JObject>(Response.Content);

            if ((Poco != null))
            {
                try
                {
                    var ErrorToken = Poco.SelectToken("error");

                    if(ErrorToken != null)
                    {
                        // The message is lowered before comparing, so the match ignores case. That
                        // exact text raises SecurityException, keeping the service message in an
                        // inner WebException, and any other error text becomes a plain
                        // WebException.
                        if (ErrorToken.Value<String>().ToLower() == "couldn't authenticate you")
                        {
                            throw new SecurityException("Zendesk web service authentication failed!", new WebException(ErrorToken.Value<String>()));
                        }
                        else
                        {
                            throw new WebException(ErrorToken.Value<String>());
                        }
                    }
                }
                catch (JsonReaderException JsonReaderException)
                {
                    throw new WebException("Cannot read data from web service", JsonReaderException);
                }
            }

            // GET and DELETE must answer 200 OK, while any other method returns the parsed body
            // whatever the status.
            switch (Method)
            {
                case Method.GET:

                    if (Response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new InvalidResponseException("Retrieval failed", Json);
                    }

                    break;

                case Method.DELETE:

                    if (Response.StatusCode != HttpStatusCode.OK)
                    {
                        throw new InvalidResponseException("Delete failed", Json);
                    }

                    break;
            }

            return Poco;
        }

        /// <summary>
        /// Calls with the stored API user and key and discards the raw body.
        /// </summary>
        private JObject JsonFromPost(String Path, Object Poco)
        {
            String NotUsed = null;

            return JsonFromPost(Path, Poco, ZendeskSettings.ApiUser, ZendeskSettings.ApiKey, out NotUsed);
        }

        private JObject JsonFromPost(String Path, Object Poco, SecureString CallingUsername, SecureString CallingPassword)
        {
            String NotUsed = null;

            return JsonFromPost(Path, Poco, CallingUsername, CallingPassword, out NotUsed);
        }

        /// <summary>
        /// Works like JsonFrom for POST: the object is serialized as the JSON body, and the reply
        /// goes through the same transport and error-property checks.
        /// </summary>
        private JObject JsonFromPost(String Path, Object Poco, SecureString CallingUsername, SecureString CallingPassword, out String Json)
        {
            if (Path == null)
            {
                throw new ArgumentNullException("Path");
            }

            if (Poco == null)
            {
                throw new ArgumentNullException("Poco");
            }

            if (ZendeskSettings == null)
            {
                throw new InvalidOperationException("ZendeskSettings is null");
            }

            if (CallingUsername == null)
            {
                throw new SecurityException("Username not set");
            }

            if (CallingPassword == null)
            {
                throw new SecurityException("Password not set");
            }

            var Client = new RestClient(ZendeskSettings.Site);

            Client.Authenticator = new HttpBasicAuthenticator(Util.ToUnsecureString(Util.Unprotect(CallingUsername)), Util.ToUnsecureString(Util.Unprotect(CallingPassword)));

            var Request = new RestRequest(Path, Method.POST);

            Request.AddHeader("Accept", "application/json");
            Request.RequestFormat = DataFormat.Json;
            Request.AddBody(Poco);

            var Response = Client.Execute(Request);

            if (Response.ErrorException != null)
            {
                throw Response.ErrorException;
            }

            Json = Response.Content;

            JObject Result = JsonConvert.DeserializeObject<JObject>(Response.Content);

            if ((Result != null))
            {
                try
                {
                    var ErrorToken = Result.SelectToken("error");

                    if (ErrorToken != null)
                    {
                        if (ErrorToken.Value<String>().ToLower() == "couldn't authenticate you")
                        {
                            throw new SecurityException("Zendesk web service authentication failed!", new WebException(ErrorToken.Value<String>()));
                        }
                        else
                        {
                            throw new WebException(ErrorToken.Value<String>());
                        }
                    }
                }
                catch (JsonReaderException JsonReaderException)
                {
                    throw new WebException("Cannot read data from web service", JsonReaderException);
                }
            }

            // Success means exactly 201 Created. A 200 reply, for example, throws
            // InvalidResponseException carrying the raw body.
            if (Response.StatusCode != HttpStatusCode.Created)
            {
                throw new InvalidResponseException("Create failed", Json);
            }

            return Result;
        }


        /// <summary>
        /// Fetches all ticket fields and rebuilds the cache keyed by title, storing each field's id
        /// and any custom field options as name and value pairs. If the reply lacks a ticket_fields
        /// array, the existing cache is left as it was. The new dictionary is assigned before
        /// filling, so two fields with the same title make Add throw ArgumentException and leave a
        /// partly filled cache.
        /// </summary>
        public void GetFields()
        {
            if (ZendeskSettings == null)
            {
                throw new InvalidOperationException("ZendeskSettings is null");
            }

            JObject Json = JsonFrom("/api/v2/ticket_fields.json", Method.GET);

            var TicketFields = Json.SelectToken("ticket_fields");

            if ((TicketFields != null) && (TicketFields is JArray))
            {
                ZendeskSettings.Fields = new Dictionary<String, ZendeskField>();

                foreach (var TicketFieldToken in TicketFields.Children())
                {
                    var Field = new ZendeskField(TicketFieldToken.SelectToken("id").Value<Int32>(), TicketFieldToken.SelectToken("title").Value<String>(), null);
                    var CustomFieldOptions = TicketFieldToken.SelectToken("custom_field_options");

                    if ((CustomFieldOptions != null) && (CustomFieldOptions is JArray))
                    {
                        foreach (var OptionToken in CustomFieldOptions)
                        {
                            Field.Options.Add(new ZendeskFieldOption(OptionToken.SelectToken("name").Value<String>(), OptionToken.SelectToken("value").Value<String>()));
                        }
                    }

                    ZendeskSettings.Fields.Add(Field.Title, Field);
                }
            }
        }

        /// <summary>
        /// Returns the cached id for an exact title, or null if fields are not loaded or the title
        /// is unknown. It never fetches.
        /// </summary>
        public Int32? FieldId(String Name)
        {
            if (ZendeskSettings == null)
            {
                throw new InvalidOperationException("ZendeskSettings is null");
            }

            if (ZendeskSettings.Fields == null)
            {
                return null;
            }

            if (!ZendeskSettings.Fields.ContainsKey(Name) || ZendeskSettings.Fields[Name] == null)
            {
                return null;
            }

            return ZendeskSettings.Fields[Name].Id;
        }

        /// <summary>
        /// Delegates matching to the cached field's OptionMatching. It returns null when fields are
        /// not loaded or the title is absent, and it never fetches.
        /// </summary>
        public String FieldOptionMatching(String Name, String Pattern)
        {
            if (ZendeskSettings == null)
            {
                throw new InvalidOperationException("ZendeskSettings is null");
            }

            if (ZendeskSettings.Fields == null)
            {
                return null;
            }

            if (!ZendeskSettings.Fields.ContainsKey(Name) || ZendeskSettings.Fields[Name] == null)
            {
                return null;
            }

            return ZendeskSettings.Fields[Name].OptionMatching(Pattern);
        }


        /// <summary>
        /// Reads the assignable groups endpoint and replaces the group cache with a name-to-id map.
        /// A missing groups array leaves the cache unchanged. A repeated group name makes
        /// ToDictionary throw ArgumentException before the cache is assigned, so the old cache
        /// survives.
        /// </summary>
        public void GetGroupIds()
        {
            if (ZendeskSettings == null)
            {
                throw new InvalidOperationException("ZendeskSettings is null");
            }

            JObject Json = JsonFrom("/api/v2/groups/assignable.json", Method.GET);

            var AssignableGroups = Json.SelectToken("groups");

            if ((AssignableGroups != null) && (AssignableGroups is JArray))
            {
                ZendeskSettings.GroupIds = AssignableGroups.Children().Select(GroupToken => new { Id = GroupToken.SelectToken("id").Value<Int32>(), Name = GroupToken.SelectToken("name").Value<String>() }).ToDictionary(g => g.Name, g => g.Id); ;
            }
        }

        /// <summary>
        /// Performs a lookup only, returning null if groups are not loaded or the name is unknown.
        /// </summary>
        public Int32? GroupId(String Name)
        {
            if (ZendeskSettings == null)
            {
                throw new InvalidOperationException("ZendeskSettings is null");
            }

            if (ZendeskSettings.GroupIds == null)
            {
                return null;
            }

            if (!ZendeskSettings.GroupIds.Keys.Contains(Name))
            {
                return null;
            }

            return ZendeskSettings.GroupIds[Name];
        }


        /// <summary>
        /// Returns the id of the first user the search finds, or null if there is none. The email
        /// is escaped before it is placed in the query string.
        /// </summary>
        public Int32? User(String Email)
        {
            if (Email == null)
            {
                throw new ArgumentNullException("Email");
            }

            JObject Json = JsonFrom(String.Format("/api/v2/users/search.json?query={0}", Uri.EscapeDataString(Email)), Method.GET);
            
            var Users = Json.SelectToken("users");

            if ((Users != null) && (Users is JArray))
            {
                JArray UsersArray = Users as JArray;

                if (UsersArray.Count > 0)
                {
                    var Id = UsersArray[0].SelectToken("id");

                    if (Id != null)
                    {
                        Int32 IdValue;

                        // The id is read as text and parsed, so a non-numeric or out-of-range id
                        // yields null rather than throwing.
                        if (Int32.TryParse(Id.Value<String>(), out IdValue))
                        {
                            return IdValue;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// There are three outcomes. It returns null when no user matches the email, true when the
        /// delete reply's user.id equals the looked-up id, and false when that id is missing, not
        /// numeric or different. Example: the lookup finds 42 and the reply carries user.id 42,
        /// giving true. A non-200 reply throws from JsonFrom instead.
        /// </summary>
        public Boolean? DeleteUser(String Email)
        {
            if (Email == null)
            {
                throw new ArgumentNullException("Email");
            }

            var Id = User(Email);

            if (Id != null)
            {
                {
                    var Response = JsonFrom(String.Format("/api/v2/users/{0}.json", Id.Value.ToString()), Method.DELETE);

                    var Token = Response.SelectToken("user.id");

                    if (Token == null)
                    {
                        return false;
                    }

                    Int32 DeletedId;

                    if (!Int32.TryParse(Token.Value<String>(), out DeletedId))
                    {
                        return false;
                    }

                    return Id == DeletedId;
                }
            }

            return null;
        }


        /// <summary>
        /// Posts the payload and returns ticket.id from the reply, or null if that id is absent or
        /// not numeric. Failures throw from JsonFromPost.
        /// </summary>
        public Int32? CreateTicket(Object Poco)
        {
            if (Poco == null)
            {
                throw new ArgumentNullException("Poco");
            }

            JObject Json = JsonFromPost("/api/v2/tickets.json", Poco);

            var Ticket = Json.SelectToken("ticket.id");

            if (Ticket != null)
            {
                Int32 Id;

                if (Int32.TryParse(Ticket.Value<String>(), out Id))
                {
                    return Id;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true whenever the request completes. A non-200 status or an error property
        /// throws instead, so false is never returned.
        /// </summary>
        public Boolean DeleteTicket(Int32 TicketId)
        {
            JsonFrom(String.Format("/api/v2/tickets/{0}.json", TicketId.ToString()), Method.DELETE);

            return true;
        }
    }
}

// Stand-in for the help desk's REST API (Zendesk REST v2 subset the help-desk client calls): ticket fields, assignable
// groups, user search and deletion, ticket creation and deletion, behind HTTP Basic auth with the API credentials.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Ralsalio.Stubs.Server
{
    public class HelpDesk
    {
        private readonly StandInServer Server;
        private readonly object Lock = new object();
        private int NextId = 1000;
        /// <summary>Tickets by id, as posted.</summary>
        public readonly Dictionary<int, JObject> Tickets = new Dictionary<int, JObject>();
        /// <summary>Requesters by e-mail: id.</summary>
        private readonly Dictionary<string, int> Users = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public HelpDesk(StandInServer Server)
        {
            this.Server = Server;
        }

        /// <summary>Path is below /api/v2/ (e.g. "tickets.json"); Status is the HTTP status to send.</summary>
        public JObject Handle(string Method, string Path, string Query, string Authorization, string Body, out int Status)
        {
            JObject Data = Server.ReadData("helpdesk.json");
            string Expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", Data["apiuser"], Data["apikey"])));
            Status = 200;
            if (Authorization != Expected)
            {
                Status = 401;
                return new JObject { { "error", "Couldn't authenticate you" } };
            }
            lock (Lock)
            {
                if (Method == "GET" && Path == "ticket_fields.json")
                    return new JObject { { "ticket_fields", Data["ticket_fields"] } };
                if (Method == "GET" && Path == "groups/assignable.json")
                    return new JObject { { "groups", Data["groups"] } };
                if (Method == "GET" && Path == "users/search.json")
                {
                    // Only an exact e-mail match (case-insensitive) finds a user here, and the
                    // only users are requesters added by a posted ticket. Zendesk's search query
                    // also matches names and partial terms.
                    string Email = Uri.UnescapeDataString((Query ?? "").TrimStart('?').Split('&').Where(p => p.StartsWith("query=")).Select(p => p.Substring(6)).FirstOrDefault()?.Replace('+', ' ') ?? "");
                    var Found = new JArray();
                    if (Users.TryGetValue(Email, out int Id)) Found.Add(new JObject { { "id", Id }, { "email", Email } });
                    return new JObject { { "users", Found } };
                }
                if (Method == "DELETE" && Path.StartsWith("users/") && int.TryParse(Path.Substring(6).Replace(".json", ""), out int UserId))
                {
                    string Email = Users.Where(u => u.Value == UserId).Select(u => u.Key).FirstOrDefault();
                    if (Email == null) { Status = 404; return new JObject { { "error", "RecordNotFound" } }; }
                    Users.Remove(Email);
                    return new JObject { { "user", new JObject { { "id", UserId }, { "email", Email }, { "active", false } } } };
                }
                if (Method == "POST" && Path == "tickets.json")
                {
                    var Ticket = (JObject)StandInServer.Parse(Body)["ticket"];
                    if (Ticket == null || string.IsNullOrEmpty((string)Ticket["subject"]) && Ticket["comment"] == null)
                    {
                        Status = 422;
                        return new JObject { { "error", "RecordInvalid" } };
                    }
                    string Requester = (string)Ticket.SelectToken("requester.email");
                    if (!string.IsNullOrEmpty(Requester) && !Users.ContainsKey(Requester)) Users[Requester] = NextId++;
                    int Id = NextId++;
                    Ticket["id"] = Id;
                    Tickets[Id] = Ticket;
                    Status = 201;
                    return new JObject { { "ticket", Ticket } };
                }
                if (Method == "DELETE" && Path.StartsWith("tickets/") && int.TryParse(Path.Substring(8).Replace(".json", ""), out int TicketId))
                {
                    if (!Tickets.Remove(TicketId)) { Status = 404; return new JObject { { "error", "RecordNotFound" } }; }
                    // A deleted ticket gives 200 with an empty object in this stub, unlike
                    // Zendesk, which answers 204 No Content.
                    return new JObject();
                }
            }
            Status = 404;
            return new JObject { { "error", "InvalidEndpoint" } };
        }
    }
}

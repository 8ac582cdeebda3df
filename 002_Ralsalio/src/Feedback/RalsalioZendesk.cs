/*
 * Builds and submits support tickets for card reports and anonymous error reports on top of the
 * base Zendesk client. Field and group names are kept as constants and resolved to numeric ids
 * through the base class's cached field and group tables. The report and matching methods load
 * those tables on demand before using them. Each report checks its inputs, builds a nested
 * anonymous object with the requester, group, subject, comment, three or four custom fields and
 * tags, and hands it to CreateTicket. It then returns the new ticket id or null. Reset swaps in a
 * new settings object after validating it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ralsalio.Card;
using Ralsalio.Settings;

namespace Ralsalio.Feedback
{
    public class RalsalioZendesk : Zendesk
    {
        /// <summary>
        /// These are field titles that FieldId matches exactly, case included, against the cached
        /// field table. A title that differs in any character yields a null id.
        /// </summary>
        public const String ApiCategoryField = "Api PC Categories";
        public const String ApiErrorField = "Api Error";
        public const String RalsalioProductField = "RALSALIO Product";
        public const String RalsalioPlusVersionField = "RALSALIO PLUS Version";

        /// <summary>
        /// GroupId resolves this group name against the cached table of assignable groups.
        /// </summary>
        public const String SupportGroup = "PC Support";

        /// <summary>
        /// Each id is looked up again on every read. It is null until GetFields or GetGroupIds has
        /// filled the cache, and also when the title or name is not in it.
        /// </summary>
        public Int32? ApiCategoryId { get { return FieldId(ApiCategoryField); } }
        public Int32? ApiErrorId { get { return FieldId(ApiErrorField); } }
        public Int32? RalsalioProductId { get { return FieldId(RalsalioProductField); } }
        public Int32? RalsalioPlusVersionId { get { return FieldId(RalsalioPlusVersionField); } }
        public Int32? SupportGroupId { get { return GroupId(SupportGroup); } }

        public RalsalioZendesk(ZendeskSettings ZendeskSettings) : base(ZendeskSettings)
        {
        }

        /// <summary>
        /// Every required setting is checked before the current settings are replaced, so a failed
        /// check leaves the previous settings in place. Site, AnonymousName and AnonymousEmail must
        /// be non-empty, while ApiUser and ApiKey only need to be non-null. The field and group
        /// caches live in the settings object, so after the swap they come from the new object and
        /// are reloaded on demand if null.
        /// </summary>
        public void Reset(ZendeskSettings ZendeskSettings)
        {
            if (ZendeskSettings == null)
            {
                throw new NullReferenceException("ZendeskSettings");
            }

            if (String.IsNullOrEmpty(ZendeskSettings.Site))
            {
                throw new InvalidOperationException("ZendeskSettings.Site is null");
            }

            if (ZendeskSettings.ApiUser == null)
            {
                throw new InvalidOperationException("ZendeskSettings.ApiUser is null");
            }

            if (ZendeskSettings.ApiKey == null)
            {
                throw new InvalidOperationException("ZendeskSettings.ApiKey is null");
            }

            if (String.IsNullOrEmpty(ZendeskSettings.AnonymousName))
            {
                throw new InvalidOperationException("ZendeskSettings.AnonymousName is null");
            }

            if (String.IsNullOrEmpty(ZendeskSettings.AnonymousEmail))
            {
                throw new InvalidOperationException("ZendeskSettings.AnonymousEmail is null");
            }

            this.ZendeskSettings = ZendeskSettings;
        }

        /// <summary>
        /// Loads the field cache if needed, then delegates to FieldOptionMatching for the API
        /// category field. It returns null if the load finds no field with that title.
        /// </summary>
        public String ApiCategoryMatching(String Pattern)
        {
            if (ZendeskSettings == null)
            {
                throw new InvalidOperationException("ZendeskSettings is null");
            }

            if (ZendeskSettings.Fields == null)
            {
                GetFields();
            }

            return FieldOptionMatching(ApiCategoryField, Pattern);
        }

        /// <summary>
        /// Uses the same load-then-match steps as ApiCategoryMatching, applied to the product
        /// field.
        /// </summary>
        public String RalsalioProductMatching(String Pattern)
        {
            if (ZendeskSettings == null)
            {
                throw new InvalidOperationException("ZendeskSettings is null");
            }

            if (ZendeskSettings.Fields == null)
            {
                GetFields();
            }

            return FieldOptionMatching(RalsalioProductField, Pattern);
        }

        /// <summary>
        /// Uses the same load-then-match steps as ApiCategoryMatching, applied to the Plus version
        /// field.
        /// </summary>
        public String RalsalioPlusVersionMatching(String Pattern)
        {
            if (ZendeskSettings == null)
            {
                throw new InvalidOperationException("ZendeskSettings is null");
            }

            if (ZendeskSettings.Fields == null)
            {
                GetFields();
            }

            return FieldOptionMatching(RalsalioPlusVersionField, Pattern);
        }


        /// <summary>
        /// Appends Tag unless it is already present, then returns the list. A caller-supplied list
        /// is changed in place, and a null list is replaced by a new one holding only Tag. Example:
        /// ["beta"] with "api_source_plus" gives ["beta", "api_source_plus"], and a second call
        /// leaves it unchanged.
        /// </summary>
        private IList<String> Moosh(IList<String> Tags, String Tag)
        {
            if (Tags == null)
            {
                Tags = new List<String>();
            }

            if (!Tags.Contains(Tag))
            {
                Tags.Add(Tag);
            }

            return Tags;
        }


        /// <summary>
        /// With no extra tags, the ticket carries only the source tag.
        /// </summary>
        public Int32? ReportCard(Base Card, Request Request, AppSource AppSource)
        {
            return ReportCard(Card, Request, AppSource, null);
        }

        /// <summary>
        /// Returns the created ticket id, or null if the reply has no numeric ticket.id. Card,
        /// Request, and the request's Subject, Description, ApiCategory, RalsalioProduct and
        /// RalsalioVersion must all be non-null.
        /// </summary>
        public Int32? ReportCard(Base Card, Request Request, AppSource AppSource, IList<String> Tags)
        {
            if (Card == null)
            {
                throw new ArgumentNullException("Card");
            }

            if (Request == null)
            {
                throw new ArgumentNullException("Request");
            }

            if (ZendeskSettings == null)
            {
                throw new InvalidOperationException("ZendeskSettings is null");
            }

            if (Request.Subject == null)
            {
                throw new ArgumentNullException("Request.Subject");
            }

            if (Request.Description == null)
            {
                throw new ArgumentNullException("Request.Description");
            }

            if (Request.ApiCategory == null)
            {
                throw new ArgumentNullException("Request.Category");
            }

            if (Request.RalsalioProduct == null)
            {
                throw new ArgumentNullException("Request.RalsalioProduct");
            }

            if (Request.RalsalioVersion == null)
            {
                throw new ArgumentNullException("Request.RalsalioVersion");
            }

            // Anonymous requests take the requester from settings, so both anonymous values must
            // exist.
            if (Request.Anonymous && (ZendeskSettings.AnonymousName == null))
            {
                throw new InvalidOperationException("Anonymous request and ZendeskSettings.AnonymousName is null");
            }

            if (Request.Anonymous && (ZendeskSettings.AnonymousEmail == null))
            {
                throw new InvalidOperationException("Anonymous request and ZendeskSettings.AnonymousEmail is null");
            }

            // Both caches are loaded before the payload is built because the id properties read
            // inside the anonymous object only resolve against loaded caches. Without the load,
            // those ids would be sent as null.
            if (ZendeskSettings.GroupIds == null)
            {
                GetGroupIds();
            }

            if (ZendeskSettings.Fields == null)
            {
                GetFields();
            }

            // For named requests, non-empty name and email values are written into the shared
            // settings, so later calls using the same settings object see them.
            if (!Request.Anonymous && !String.IsNullOrEmpty(Request.Name))
            {
                ZendeskSettings.UserName = Request.Name;
            }

            if (!Request.Anonymous && !String.IsNullOrEmpty(Request.Email))
            {
                ZendeskSettings.UserEmail = Request.Email;
            }

            // The property names become the JSON keys when the payload is serialized. The comment
            // body is the description, a blank line, then the card title, followed by the group
            // display in brackets when that display is non-empty. Example: "Crash", "Invoice" and
            // "Sales" give "Crash\n\nInvoice (Sales)", and an empty group gives
            // "Crash\n\nInvoice".
            var Moose = new
            {
                ticket = new
                {
                    requester = new
                    {
                        name = Request.Anonymous ? ZendeskSettings.AnonymousName : Request.Name,
                        email = Request.Anonymous ? ZendeskSettings.AnonymousEmail : Request.Email
                    },
                    group_id = SupportGroupId,
                    subject = Request.Subject,
                    comment = new
                    {
                        body = String.Format("{0}\n\n{1}{2}", Request.Description, Card.CardTitle, String.IsNullOrEmpty(Card.CardGroupDisplay) ? "" : String.Format(" ({0})", Card.CardGroupDisplay)),
                    },
                    custom_fields = new[]
                    {
                        new
                        {
                            // Each custom field pairs a resolved field id with the request's
                            // value. A null id here means that field title was not found in the
                            // cache.
                            id = ApiCategoryId,
                            value = Request.ApiCategory
                        },
                        new
                        {
                            id = RalsalioProductId,
                            value = Request.RalsalioProduct
                        },
                        new
                        {
                            id = RalsalioPlusVersionId,
                            value = Request.RalsalioVersion
                        }
                    },
                    tags = Moosh(Tags, AppSource.Tag).ToArray()
                }
            };

            // CreateTicket throws on a transport error, on an error property in the reply, or on
            // any status other than 201 Created.
            return CreateTicket(Moose);
        }


        /// <summary>
        /// With no extra tags, the ticket carries only the source tag.
        /// </summary>
        public Int32? SendAnonymousReport(Request Request, Exception Bummer, AppSource AppSource)
        {
            return SendAnonymousReport(Request, Bummer, AppSource, null);
        }

        /// <summary>
        /// Files the report under the anonymous requester from settings, regardless of the
        /// request's own name, email or Anonymous flag, and writes nothing back to settings. Unlike
        /// ReportCard, no card is involved and ApiCategory is not checked for null.
        /// </summary>
        public Int32? SendAnonymousReport(Request Request, Exception Bummer, AppSource AppSource, IList<String> Tags)
        {
            if (Request == null)
            {
                throw new ArgumentNullException("Request");
            }

            if (Bummer == null)
            {
                throw new ArgumentNullException("Bummer");
            }

            if (ZendeskSettings == null)
            {
                throw new InvalidOperationException("ZendeskSettings is null");
            }

            if (Request.Subject == null)
            {
                throw new ArgumentNullException("Request.Subject");
            }

            if (Request.Description == null)
            {
                throw new ArgumentNullException("Request.Description");
            }

            if (Request.RalsalioProduct == null)
            {
                throw new ArgumentNullException("Request.RalsalioProduct");
            }

            if (Request.RalsalioVersion == null)
            {
                throw new ArgumentNullException("Request.RalsalioVersion");
            }

            if (ZendeskSettings.AnonymousName == null)
            {
                throw new InvalidOperationException("Anonymous request and ZendeskSettings.AnonymousName is null");
            }

            if (ZendeskSettings.AnonymousEmail == null)
            {
                throw new InvalidOperationException("Anonymous request and ZendeskSettings.AnonymousEmail is null");
            }

            // Both caches are filled before the payload is built so that the id properties below
            // resolve.
            if (ZendeskSettings.GroupIds == null)
            {
                GetGroupIds();
            }

            if (ZendeskSettings.Fields == null)
            {
                GetFields();
            }

            var Moose = new
            {
                ticket = new
                {
                    requester = new
                    {
                        name = ZendeskSettings.AnonymousName,
                        email = ZendeskSettings.AnonymousEmail
                    },
                    group_id = SupportGroupId,
                    subject = Request.Subject,
                    comment = new
                    {
                        body = Request.Description,
                    },
                    custom_fields = new[]
                    {
                        new
                        {
                            // There are four custom fields here: the same three as ReportCard plus
                            // the API error field. The API error field's value is the exception's
                            // stack trace, which is null for an exception that was never thrown.
                            id = ApiCategoryId,
                            value = Request.ApiCategory
                        },
                        new
                        {
                            id = RalsalioProductId,
                            value = Request.RalsalioProduct
                        },
                        new
                        {
                            id = RalsalioPlusVersionId,
                            value = Request.RalsalioVersion
                        },
                        new
                        {
                            id = ApiErrorId,
                            value = Bummer.StackTrace
                        }
                    },
                    tags = Moosh(Tags, AppSource.Tag).ToArray()
                }
            };

            // Returns the new ticket id or null, and throws as CreateTicket does on failure.
            return CreateTicket(Moose);
        }
    }
}

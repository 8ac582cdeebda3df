using System;
using System.Collections.Generic;
using Lucene.Net.Documents;
using Newtonsoft.Json.Linq;

namespace Ralsalio.Card.Items
{
    public class Star
    {
        #region Public Properties

        public string Id { get; set; }
        public string StarId { get; set; }

        public string FriendlyName { get; set; }

        /// <summary>
        /// The friendly name wins whenever it is non-empty; otherwise the full code is used, so the
        /// result is null when Id and StarId are both null. For example, FriendlyName "" with Id
        /// "A" and StarId "7" gives "A*7".
        /// </summary>
        public string Code 
        {
            get
            {
                string Code = "";
                if (!string.IsNullOrEmpty(FriendlyName))
                {
                    Code = FriendlyName;
                }
                else
                {
                    Code = FullCode;
                }

                return Code;
            }
        }

        /// <summary>
        /// A single null part becomes empty text rather than null, so Id "A" with StarId null gives
        /// "A*".
        /// </summary>
        public string FullCode 
        {
            get
            {
                if (Id == null && StarId == null)
                {
                    return null;
                }
                return string.Format("{0}*{1}", Id != null ? Id : "", StarId != null ? StarId : "");
            }
        }
        /// <summary>
        /// This has the same layout as FullCode but joins with an underscore and returns "" instead
        /// of null, so Id "A" with StarId "7" gives "A_7".
        /// </summary>
        public string SafeCode
        {
            get
            {
                if (Id == null && StarId == null)
                {
                    return "";
                }
                return string.Format("{0}_{1}", Id != null ? Id : "", StarId != null ? StarId : "");
            }
        }

        #endregion

        #region Constructors

        public Star()
        {
            Initialise();
        }

        /// <summary>
        /// FromJson is virtual, so a subclass override runs during construction, before the
        /// subclass constructor body.
        /// </summary>
        public Star(JObject JsonObject, string Prefix) : this()
        {
            FromJson(JsonObject, Prefix);
        }

        public Star(Document Document) : this()
        {
            FromDocument(Document);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// From must not be null, or a NullReferenceException is thrown before any field is copied.
        /// </summary>
        public void Copy(Star From)
        {
            Id = From.Id;
            StarId = From.StarId;
            FriendlyName = From.FriendlyName;
        }

        public void Initialise()
        {
            Id = null;
            StarId = null;
            FriendlyName = null;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// With Prefix "card", the paths read are "card.star.id", "card.star.star_id" and
        /// "card.star.friendly_name".
        /// </summary>
        protected virtual void FromJson(JObject JsonObject, string Prefix)
        {
            Id = JsonUtil.JsonEmptyString(JsonObject, string.Format("{0}.star.id", Prefix));
            StarId = JsonUtil.JsonEmptyString(JsonObject, string.Format("{0}.star.star_id", Prefix));
            FriendlyName = JsonUtil.JsonEmptyString(JsonObject, string.Format("{0}.star.friendly_name", Prefix));
        }

        /// <summary>
        /// Each selected path must exist in JsonObject. Removing Parent deletes the whole JSON
        /// property, not only its value.
        /// </summary>
        public virtual void StripJson(JObject JsonObject, string Prefix)
        {
            if (Id == null)
            {
                JsonObject.SelectToken(string.Format("{0}.star.id", Prefix)).Parent.Remove();
            }
            if (StarId == null)
            {
                JsonObject.SelectToken(string.Format("{0}.star.star_id", Prefix)).Parent.Remove();
            }
            if (FriendlyName == null)
            {
                JsonObject.SelectToken(string.Format("{0}.star.friendly_name", Prefix)).Parent.Remove();
            }

            // This runs after the field removals, so when all three fields are null the now-empty
            // star object is itself removed.
            if (Id == null && StarId == null && FriendlyName == null)
            {
                JsonObject.SelectToken(string.Format("{0}.star", Prefix)).Parent.Remove();
            }
        }

        /// <summary>
        /// Lucene's Document.Get returns null for a field that was not stored, so absent fields
        /// stay null.
        /// </summary>
        protected virtual void FromDocument(Document Document)
        {
            
            Id = Document.Get("Star.Id");
            StarId = Document.Get("Star.StarId");
            FriendlyName = Document.Get("Star.FriendlyName");
        }

        /// <summary>
        /// The fields are stored and not analysed, so each value is indexed as a single exact term.
        /// </summary>
        public virtual void ToDocument(Document Document)
        {
            if (Id != null)
            {
                Document.Add(new Field("Star.Id",Id, Field.Store.YES, Field.Index.NOT_ANALYZED));
            }
            if (StarId != null)
            {
                Document.Add(new Field("Star.StarId", StarId, Field.Store.YES, Field.Index.NOT_ANALYZED));
            }
            if (FriendlyName != null)
            {
                Document.Add(new Field("Star.FriendlyName", FriendlyName, Field.Store.YES, Field.Index.NOT_ANALYZED));
            }
        }


        #endregion
    }
}

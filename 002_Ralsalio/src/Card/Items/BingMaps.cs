using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Lucene.Net.Documents;

namespace Ralsalio.Card.Items
{
    public class BingMaps
    {
        public string Default { get; set; }
        public string Marker { get; set; }
        public string Tick { get; set; }
        public string FrontOfCard { get; set; }
        public string Logo { get; set; }

        public BingMaps()
        {
            Initialise();
        }

        public BingMaps(JObject JsonObject)
            : this()
        {
            FromJson(JsonObject);
        }

        public BingMaps(Document Document)
            : this()
        {
            FromDocument(Document);
        }

        /// <summary>
        /// Resets all five settings to null.
        /// </summary>
        public void Initialise()
        {
            Default = null;
            Marker = null;
            Tick = null;
            FrontOfCard = null;
            Logo = null;

        }

        protected virtual void FromJson(JObject JsonObject)
        {
            // The JSON key names are all lower-case while the document field names use mixed case,
            // so the two mappings must be edited together.
            Default = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.bingmaps.default");
            Marker = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.bingmaps.marker");
            Tick = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.bingmaps.tick");
            FrontOfCard = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.bingmaps.frontofcard");
            Logo = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.bingmaps.logo");
        }

        /// <summary>
        /// Only null settings lose their JSON property; a setting holding an empty string keeps it.
        /// </summary>
        public virtual void StripJson(JObject JsonObject)
        {
            if (this.Default == null && JsonObject.SelectToken("ralsaliocard.bingmaps.default") != null)
            {
                JsonObject.SelectToken("ralsaliocard.bingmaps.default").Parent.Remove();
            }
            if (this.Marker == null && JsonObject.SelectToken("ralsaliocard.bingmaps.marker") != null)
            {
                JsonObject.SelectToken("ralsaliocard.bingmaps.marker").Parent.Remove();
            }
            if (this.Tick == null && JsonObject.SelectToken("ralsaliocard.bingmaps.tick") != null)
            {
                JsonObject.SelectToken("ralsaliocard.bingmaps.tick").Parent.Remove();
            }
            if (this.FrontOfCard == null && JsonObject.SelectToken("ralsaliocard.bingmaps.frontofcard") != null)
            {
                JsonObject.SelectToken("ralsaliocard.bingmaps.frontofcard").Parent.Remove();
            }
            if (this.Logo == null && JsonObject.SelectToken("ralsaliocard.bingmaps.logo") != null)
            {
                JsonObject.SelectToken("ralsaliocard.bingmaps.logo").Parent.Remove();
            }
            // When all five settings are null, the bingmaps property itself is removed, including
            // any keys in it that this class does not read.
            if (this.Default == null && this.Marker == null && this.Tick == null && this.FrontOfCard == null && this.Logo == null && JsonObject.SelectToken("ralsaliocard.bingmaps") != null)
            {
                JsonObject.SelectToken("ralsaliocard.bingmaps").Parent.Remove();
            }
        }

        protected virtual void FromDocument(Document Document)
        {
            Default = Document.Get("BingMaps.Default");
            Marker = Document.Get("BingMaps.Marker");
            Tick = Document.Get("BingMaps.Tick");
            FrontOfCard = Document.Get("BingMaps.FrontOfCard");
            Logo = Document.Get("BingMaps.Logo");
        }

        /// <summary>
        /// Fields are stored but not indexed, so they can be read back from a hit but cannot be
        /// searched on.
        /// </summary>
        public virtual void ToDocument(Document Document)
        {
            if (!String.IsNullOrEmpty(Default))
            {
                Document.Add(new Field("BingMaps.Default", Default, Field.Store.YES, Field.Index.NO));
            }
            if (!String.IsNullOrEmpty(Marker))
            {
                Document.Add(new Field("BingMaps.Marker", Marker, Field.Store.YES, Field.Index.NO));
            }
            if (!String.IsNullOrEmpty(Tick))
            {
                Document.Add(new Field("BingMaps.Tick", Tick, Field.Store.YES, Field.Index.NO));
            }
            if (!String.IsNullOrEmpty(FrontOfCard))
            {
                Document.Add(new Field("BingMaps.FrontOfCard", FrontOfCard, Field.Store.YES, Field.Index.NO));
            }
            if (!String.IsNullOrEmpty(Logo))
            {
                Document.Add(new Field("BingMaps.Logo", Logo, Field.Store.YES, Field.Index.NO));
            }
        }
    }
}

using Ralsalio.Card.Items;
using Ralsalio.Sql;
using Ralsalio.Web;
using Lucene.Net.Documents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Linq;

namespace Ralsalio.Card
{
    public class Scanned
    {
        public Scanned(string Json)
        {
            Initialise();

            this.Json = Json;

            var JsonObject = JsonConvert.DeserializeObject(Json) as JObject;
            FromJson(JsonObject);
        }
        
        public Scanned(Document Document)
        {
            Initialise();
            FromDocument(Document);
        }

        public Scanned(Base Card)
        {
            // Initialise supplies the empty Star and Audit that Copy fills. Source, Reference and
            // Json stay null on this path.
            Initialise();

            Star.Copy(Card.Star);
            ShortCode = Card.ShortCode;
            CardId = Card.CardId;
            CardVersion = Card.CardVersion;
            CardType = Card.CardType;
            CardGroup = Card.CardGroup;
            // Related and Ads become space-joined short codes, so A1 and B2 give "A1 B2".
            Related = string.Join(" ", Card.Related);
            Ads = string.Join(" ", Card.Ads);

            Audit.Copy(Card.Audit);
        }

        protected virtual void Initialise()
        {
            Source = null;
            Reference = null;
            Filter = null;
            Star = new Star();
            ShortCode = null;
            CardId = null;
            CardVersion = null;
            CardType = CardType.Unknown;
            CardGroup = null;
            Related = null;
            Ads = null;
            Audit = new Audit();

            SourceInserted = null;
            SourceUpdated = null;
        }

        protected virtual void FromJson(JObject JsonObject)
        {
            ShortCode = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.shortcode");
            CardId = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.cardid");
            CardVersion = JsonUtil.JsonInt(JsonObject, "ralsaliocard.cardversion", -1).Value;

            CardType = (CardType)JsonUtil.JsonEnumInt(JsonObject, "ralsaliocard.type", typeof(CardType), CardType.Unknown);
            CardGroup = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.groupname");

            // Star and Audit are rebuilt from the JSON, replacing anything set earlier, including
            // the Star ids read by FromDocument.
            Star = new Star(JsonObject, "ralsaliocard");

            // The JSON is parsed into a full card only to read its Related and Ads lists.
            var CardObject = Base.JsonToCard(JsonObject);

            Related = string.Join(" ", 
                CardObject.Related.Select(
                    RelatedShortCode => RelatedShortCode)
                    );

            Ads = string.Join(" ",
                CardObject.Ads.Select( 
                    AdShortCode => AdShortCode)
                    );

            Audit = new Audit(JsonObject);
        }

        protected virtual void FromDocument(Document Document)
        {
            // Lucene's Get returns null for a missing field, so absent text fields become null.
            Source = Document.Get("Source");
            Reference = Document.Get("Reference");

            ShortCode = Document.Get("ShortCode");
            CardId = Document.Get("CardId");

            Filter = Document.Get("Filter");

            CardGroup = Document.Get("CardGroup");

            var CardVersionField = Document.Get("CardVersion");
            // int.Parse throws on stored text that is not a number; a missing field leaves
            // CardVersion null.
            if (CardVersionField != null)
                CardVersion = int.Parse(CardVersionField);
            var CardTypeField = Document.Get("CardType");
            if (CardTypeField != null)
                CardType = (CardType)int.Parse(CardTypeField);

            Related = (Document.Get("Related") as string);
            Ads = (Document.Get("Ads") as string);

            Star.Id = Document.Get("Star.Id") as string;
            Star.StarId = Document.Get("Star.StarId") as string;

            // Audit is restored only from this JSON, so without a Json field it stays empty.
            var JsonDocument = Document.Get("Json");
            if (JsonDocument != null)
            {
                Json = JsonDocument.ToString();
                var JsonObject = JsonConvert.DeserializeObject(Json) as JObject;
                FromJson(JsonObject);
            }

            SourceInserted = LuceneUtil.FieldDateTime(Document.Get("SourceInserted"), null);
            SourceUpdated = LuceneUtil.FieldDateTime(Document.Get("SourceUpdated"), null);
        }

        public Document ToDocument()
        {
            var Doc = new Document();

            if (Source != null)
                Doc.Add(new Field("Source", Source, Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (Reference != null)
                Doc.Add(new Field("Reference", Reference, Field.Store.YES, Field.Index.NOT_ANALYZED));

            // ShortCode and CardId are always written, as "" when null, so every document has both
            // terms. NOT_ANALYZED keeps each value as one exact term.
            Doc.Add(new Field("ShortCode", ShortCode == null ? "" : ShortCode, Field.Store.YES, Field.Index.NOT_ANALYZED));

            Doc.Add(new Field("CardId", CardId == null ? "" : CardId, Field.Store.YES, Field.Index.NOT_ANALYZED));

            if (CardVersion != null)
                Doc.Add(new Field("CardVersion", CardVersion.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));

            if (CardGroup != null)
                Doc.Add(new Field("CardGroup", CardGroup, Field.Store.YES, Field.Index.NOT_ANALYZED));
            // Unknown is left out, which matches the default that FromDocument falls back to.
            if (CardType != CardType.Unknown)
                Doc.Add(new Field("CardType", Convert.ToInt32(CardType).ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));

            if (!string.IsNullOrEmpty(Related))
                Doc.Add(new Field("Related", Related, Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (!string.IsNullOrEmpty(Ads))
                Doc.Add(new Field("Ads", Ads, Field.Store.YES, Field.Index.NOT_ANALYZED));

            if (!string.IsNullOrEmpty(Star.Id))
                Doc.Add(new Field("Star.Id", Star.Id, Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (!string.IsNullOrEmpty(Star.StarId))
                Doc.Add(new Field("Star.StarId", Star.StarId, Field.Store.YES, Field.Index.NOT_ANALYZED));

            // Json is the only ANALYZED field, so it is split into words for full-text search,
            // while every other field matches only on its whole value.
            if (!string.IsNullOrEmpty(Json))
                Doc.Add(new Field("Json", Json, Field.Store.YES, Field.Index.ANALYZED));

            Audit.ToDocument(Doc);

            if (SourceInserted != null)
                Doc.Add(new Field("SourceInserted", ((DateTime)SourceInserted).ToString("o"), Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (SourceUpdated != null)
                Doc.Add(new Field("SourceUpdated", ((DateTime)SourceUpdated).ToString("o"), Field.Store.YES, Field.Index.NOT_ANALYZED));

            // For filtering
            var FlatRef = (Reference ?? string.Empty).Split('\\').ToList();
            // Filter is Reference without its last backslash segment: "a\b\c" gives "a\b", "a"
            // stays "a", and null gives "". The Filter property itself is never written.
            if (FlatRef.Count > 1)
                FlatRef.RemoveAt(FlatRef.Count-1);

            Doc.Add(new Field("Filter", string.Join("\\", FlatRef), Field.Store.YES, Field.Index.NOT_ANALYZED));

            return Doc;
        }

        public bool Verify(RalsalioDatabase Database)
        {
            if (Database == null)
                throw new ArgumentNullException("Database");

            // Verified stays false when Json yields no card or the card is a stub.
            var Verified = false;

            var LiveCard = Base.JsonToCard(Json);

            // Skip stubs - these won't exist in the database
            if (LiveCard != null && !LiveCard.Audit.IsStub)
                Verified = LiveCard.Verify(Database);

            return Verified;
        }

        public string Source { get; set; }
        public string Reference { get; set; }
        public string Filter { get; set; }

        private Logger Log = LogManager.GetCurrentClassLogger();
        public Star Star { get; set; }

        public string ShortCode { get; set; }
        public string CardId { get; set; }
        public int? CardVersion { get; set; }
        public CardType CardType { get; set; }

        public string CardGroup { get; set; }

        public string Related { get; set; }
        public string Ads { get; set; }
        /// <summary>
        /// Set by the JSON constructor and by FromDocument; FromJson itself leaves it alone.
        /// </summary>
        public string Json { get; set; }
        public Audit Audit { get; set; }

        public DateTime? SourceInserted { get; set; }
        public DateTime? SourceUpdated { get; set; }
    }
}

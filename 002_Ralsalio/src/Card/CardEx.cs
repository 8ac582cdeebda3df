/*
 * Holds a card version's extended state and moves it between three stores: the CardEx table row
 * (columns plus a Json column), a JSON object under "ralsaliocardex", and a Lucene index document.
 * Each setter raises PropertyChanged only on a real change, and OnPropertyChanged marks the object
 * Dirty. The constructors, NewCardEx, a successful Load and Save clear Dirty once the fields are
 * filled. Load needs ShortCode and CardVersion set first, because they pick the row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lucene.Net.Documents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ralsalio.Card.Items;
using Ralsalio.Sql;

namespace Ralsalio.Card
{
    /// <summary>
    /// Extended per-card state kept beside a card version: the linked (related and ad) cards, the
    /// related and ad short codes with their update times, the verification flags and the state
    /// of the last verification exception. Stored in the CardEx table (row columns plus Json) and
    /// in the cards index (CardEx.* fields).
    /// </summary>
    public class CardEx : INotifyPropertyChanged
    {
        private string mShortCode = null;
        /// <summary>
        /// Value-compared setter: assigning an equal string raises nothing and leaves Dirty alone.
        /// </summary>
        public string ShortCode { get { return mShortCode; } set { if (mShortCode != value) { mShortCode = value; OnPropertyChanged("ShortCode"); } } }

        private int? mCardVersion = null;
        /// <summary>
        /// Null means no version; FromRow turns a stored -1 into null, and ToJson writes null as
        /// JSON null.
        /// </summary>
        public int? CardVersion { get { return mCardVersion; } set { if (mCardVersion != value) { mCardVersion = value; OnPropertyChanged("CardVersion"); } } }

        private CardType mCardType = CardType.Unknown;
        /// <summary>
        /// Unknown is the default that each reader passes when no value is found.
        /// </summary>
        public CardType CardType { get { return mCardType; } set { if (mCardType != value) { mCardType = value; OnPropertyChanged("CardType"); } } }

        private string mCardGroup = null;
        public string CardGroup { get { return mCardGroup; } set { if (mCardGroup != value) { mCardGroup = value; OnPropertyChanged("CardGroup"); } } }

        private Star mStar = null;
        /// <summary>
        /// Compared by reference, so changing Star's own fields (as FromRow does with Id and
        /// StarId) raises no change for Star.
        /// </summary>
        public Star Star { get { return mStar; } set { if (!object.ReferenceEquals(mStar, value)) { mStar = value; OnPropertyChanged("Star"); } } }

        // A new id is given on every Save, so a differing ExId tells that the stored row changed
        private string mExId = null;
        public string ExId { get { return mExId; } set { if (mExId != value) { mExId = value; OnPropertyChanged("ExId"); } } }

        private IList<string> mRelated = null;
        /// <summary>
        /// Reference-compared like Ads and Links: adding to or removing from the list in place
        /// raises nothing and does not set Dirty; only assigning a different list does.
        /// </summary>
        public IList<string> Related { get { return mRelated; } set { if (!object.ReferenceEquals(mRelated, value)) { mRelated = value; OnPropertyChanged("Related"); } } }

        private IList<string> mAds = null;
        public IList<string> Ads { get { return mAds; } set { if (!object.ReferenceEquals(mAds, value)) { mAds = value; OnPropertyChanged("Ads"); } } }

        private DateTime? mRelatedUpdated = null;
        /// <summary>
        /// When the related list was last updated. It is kept in the row, the Json and the index,
        /// where it is stored but not searchable.
        /// </summary>
        public DateTime? RelatedUpdated { get { return mRelatedUpdated; } set { if (mRelatedUpdated != value) { mRelatedUpdated = value; OnPropertyChanged("RelatedUpdated"); } } }

        private DateTime? mAdsUpdated = null;
        public DateTime? AdsUpdated { get { return mAdsUpdated; } set { if (mAdsUpdated != value) { mAdsUpdated = value; OnPropertyChanged("AdsUpdated"); } } }

        private DateTime? mAccessed = null;
        /// <summary>
        /// Written to the index NOT_ANALYZED as an ISO string, and CardsIndexAnalyser reads
        /// CardEx.Accessed whole.
        /// </summary>
        public DateTime? Accessed { get { return mAccessed; } set { if (mAccessed != value) { mAccessed = value; OnPropertyChanged("Accessed"); } } }

        private DateTime? mCreated = null;
        /// <summary>
        /// Set to the local time by each Save.
        /// </summary>
        public DateTime? Created { get { return mCreated; } set { if (mCreated != value) { mCreated = value; OnPropertyChanged("Created"); } } }

        // Linked related and ad cards, previews unless the linked card has been downloaded
        private IList<Base> mLinks = null;
        public IList<Base> Links { get { return mLinks; } set { if (!object.ReferenceEquals(mLinks, value)) { mLinks = value; OnPropertyChanged("Links"); } } }

        private bool? mVerifiedChecksum = null;
        /// <summary>
        /// Not part of the rating: RatingEquals and CopyRating leave it out, though Copy takes it
        /// separately.
        /// </summary>
        public bool? VerifiedChecksum { get { return mVerifiedChecksum; } set { if (mVerifiedChecksum != value) { mVerifiedChecksum = value; OnPropertyChanged("VerifiedChecksum"); } } }

        // Rating: the verification flags the web service reports for the card
        private bool? mVerifiedThirtyDays = null;
        public bool? VerifiedThirtyDays { get { return mVerifiedThirtyDays; } set { if (mVerifiedThirtyDays != value) { mVerifiedThirtyDays = value; OnPropertyChanged("VerifiedThirtyDays"); } } }

        private bool? mVerifiedPayment = null;
        public bool? VerifiedPayment { get { return mVerifiedPayment; } set { if (mVerifiedPayment != value) { mVerifiedPayment = value; OnPropertyChanged("VerifiedPayment"); } } }

        private bool? mVerifiedSms = null;
        public bool? VerifiedSms { get { return mVerifiedSms; } set { if (mVerifiedSms != value) { mVerifiedSms = value; OnPropertyChanged("VerifiedSms"); } } }

        private bool? mVerifiedLetterHead = null;
        public bool? VerifiedLetterHead { get { return mVerifiedLetterHead; } set { if (mVerifiedLetterHead != value) { mVerifiedLetterHead = value; OnPropertyChanged("VerifiedLetterHead"); } } }

        private bool? mVerifiedTaxId = null;
        public bool? VerifiedTaxId { get { return mVerifiedTaxId; } set { if (mVerifiedTaxId != value) { mVerifiedTaxId = value; OnPropertyChanged("VerifiedTaxId"); } } }

        // Each exception set counts as one more try; clearing it keeps the count
        private Exception mException = null;
        /// <summary>
        /// The Tries increment happens inside this setter, so the Tries change notice is raised
        /// before the Exception notice. Setting an exception, clearing it, then setting it again
        /// counts two tries.
        /// </summary>
        public Exception Exception { get { return mException; } set { if (!object.ReferenceEquals(mException, value)) { mException = value; if (value != null) { Tries++; } OnPropertyChanged("Exception"); } } }

        private ExceptionState mExceptionState = ExceptionState.None;
        public ExceptionState ExceptionState { get { return mExceptionState; } set { if (mExceptionState != value) { mExceptionState = value; OnPropertyChanged("ExceptionState"); } } }

        private int mTries = 0;
        /// <summary>
        /// Kept in the Json only: FromDocument never reads it, so a CardEx built from an index
        /// document keeps the 0 from Initialise.
        /// </summary>
        public int Tries { get { return mTries; } set { if (mTries != value) { mTries = value; OnPropertyChanged("Tries"); } } }

        private bool mDirty = false; // Unsaved changes
        /// <summary>
        /// Private set: only OnPropertyChanged, the constructors, NewCardEx, Load and Save change
        /// it.
        /// </summary>
        public bool Dirty { get { return mDirty; } private set { if (mDirty != value) { mDirty = value; OnPropertyChanged("Dirty"); } } }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every change of a property other than Dirty sets Dirty first, so a listener that reads
        /// Dirty while handling the notice already sees true.
        /// </summary>
        protected void OnPropertyChanged(string Name) { if (Name != "Dirty") { Dirty = true; } if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(Name)); } }

        // Constructors
        public CardEx() { Initialise(); Dirty = false; }
        /// <summary>
        /// this() runs Initialise and clears Dirty. The loader then sets properties again, which
        /// marks Dirty, so each constructor clears it a second time. Initialise's fresh lists are
        /// what FromDocument fills.
        /// </summary>
        public CardEx(Adapter Adapter) : this() { FromRow(Adapter); Dirty = false; }
        public CardEx(JObject JsonObject) : this() { FromJson(JsonObject); Dirty = false; }
        public CardEx(Document Document) : this() { FromDocument(Document); Dirty = false; }

        /// <summary>
        /// Sets every field to its empty state with new Star and list objects. It is virtual, so a
        /// subclass that adds fields can reset them too, and it runs from the base constructor
        /// before any subclass constructor body.
        /// </summary>
        protected virtual void Initialise()
        {
            ShortCode = null;
            CardVersion = null;
            CardType = CardType.Unknown;
            CardGroup = null;
            Star = new Star();
            ExId = null;
            Related = new List<string>();
            Ads = new List<string>();
            RelatedUpdated = null;
            AdsUpdated = null;
            Accessed = null;
            Created = null;
            Links = new List<Base>();
            VerifiedChecksum = null;
            VerifiedThirtyDays = null;
            VerifiedPayment = null;
            VerifiedSms = null;
            VerifiedLetterHead = null;
            VerifiedTaxId = null;
            // Exception is reset before Tries, and setting it to null adds no try, so Tries ends
            // at 0.
            Exception = null;
            ExceptionState = ExceptionState.None;
            Tries = 0;
        }

        /// <summary>
        /// A new CardEx for the card: its key fields, star and copies of its related and ad lists.
        /// </summary>
        public static CardEx NewCardEx(Base Base)
        {
            // Related and Ads get new lists, so later edits to the card's lists do not reach this
            // CardEx; Star is filled in place from the card's Star.
            CardEx CardEx = new CardEx()
            {
                ShortCode = Base.ShortCode,
                CardVersion = Base.CardVersion,
                CardType = Base.CardType,
                CardGroup = Base.CardGroup,
                Related = new List<string>(Base.Related),
                Ads = new List<string>(Base.Ads),
            };
            CardEx.Star.Copy(Base.Star);
            // The initialiser set properties and marked Dirty; a new CardEx made from a card
            // counts as unchanged until it is edited.
            CardEx.Dirty = false;
            return CardEx;
        }

        public void Copy(CardEx From)
        {
            // Copies values, but Star, Related, Ads, Links and Exception become the same objects
            // as From's, so changing one of them in place shows in both.
            ShortCode = From.ShortCode;
            CardVersion = From.CardVersion;
            CardType = From.CardType;
            CardGroup = From.CardGroup;
            Star = From.Star;
            ExId = From.ExId;
            Related = From.Related;
            Ads = From.Ads;
            RelatedUpdated = From.RelatedUpdated;
            AdsUpdated = From.AdsUpdated;
            Accessed = From.Accessed;
            Created = From.Created;
            Links = From.Links;
            VerifiedChecksum = From.VerifiedChecksum;
            CopyRating(From);
            // Setting a different non-null exception adds a try here, but the next line overwrites
            // the count: with Tries 2 here and From.Tries 5, Tries goes to 3 and then to 5.
            Exception = From.Exception;
            ExceptionState = From.ExceptionState;
            Tries = From.Tries;
        }

        public bool RatingEquals(CardEx Other)
        {
            // A null Other is never equal. Two null flags count as equal, since the lifted == on
            // bool? treats null == null as true.
            if (Other == null) { return false; }
            return VerifiedThirtyDays == Other.VerifiedThirtyDays
                && VerifiedPayment == Other.VerifiedPayment
                && VerifiedSms == Other.VerifiedSms
                && VerifiedLetterHead == Other.VerifiedLetterHead
                && VerifiedTaxId == Other.VerifiedTaxId;
        }

        public void CopyRating(CardEx From)
        {
            VerifiedThirtyDays = From.VerifiedThirtyDays;
            VerifiedPayment = From.VerifiedPayment;
            VerifiedSms = From.VerifiedSms;
            VerifiedLetterHead = From.VerifiedLetterHead;
            VerifiedTaxId = From.VerifiedTaxId;
        }

        /// <summary>
        /// Marks every link that has no download as a preview and stores each such preview in the
        /// previews table, so it can be opened later; a downloaded link stays a full card.
        /// </summary>
        public void MarkAndExtractPreviews(RalsalioDatabase Database)
        {
            // Each non-null link becomes a preview when the database has no downloads of its short
            // code. A count of 0 marks the link and stores it in the previews table; a count of 2
            // clears IsPreview and stores nothing. Null links are skipped.
            if (Database == null) { throw new ArgumentNullException("Database"); }
            foreach (Base Link in Links.Where(Link => Link != null))
            {
                Link.Audit.IsPreview = Database.DownloadsCount(Link.ShortCode) <= 0;
                if (Link.Audit.IsPreview)
                {
                    Database.PreviewsReplace(new Scanned(Link), Link.ToJsonDeck());
                }
            }
        }

        /// <summary>
        /// Reads the stored row for ShortCode and CardVersion; false (nothing changed) when there is
        /// none.
        /// </summary>
        public bool Load(RalsalioDatabase Database)
        {
            if (Database == null) { throw new ArgumentNullException("Database"); }
            // The key is the current ShortCode and CardVersion; the using block disposes the
            // adapter on every return path, including both early false returns.
            using (Adapter Adapter = Database.CardEx(ShortCode, CardVersion))
            {
                // Only the first row is read. Either false return leaves every field and Dirty as
                // they were.
                if (Adapter.Reader == null) { return false; }
                if (Adapter.Reader.Read() == false) { return false; }
                FromRow(Adapter);
                Dirty = false;
            }
            return true;
        }

        /// <summary>
        /// Stores the row with a fresh ExId and Created time.
        /// </summary>
        public void Save(RalsalioDatabase Database, bool IsPreview)
        {
            if (Database == null) { throw new ArgumentNullException("Database"); }
            // ExId and Created are set before the store so the row holds the same values as this
            // object. Both setters mark Dirty, which is cleared only after CardExReplace returns,
            // so a throwing store leaves Dirty true with the new ExId.
            ExId = Guid.NewGuid().ToString();
            Created = DateTime.Now;
            Database.CardExReplace(this, IsPreview);
            Dirty = false;
        }

        // Row of the CardEx table: the Json first, then the columns
        protected virtual void FromRow(Adapter Adapter)
        {
            // The Json column is applied first, and the columns then override the fields both
            // hold; the verification flags, exception state, tries and links come from the Json
            // alone.
            string Json = SqlUtil.FieldString(Adapter.Reader["Json"]);
            if (!string.IsNullOrEmpty(Json))
            {
                FromJson(JsonConvert.DeserializeObject(Json) as JObject);
            }
            ShortCode = SqlUtil.FieldString(Adapter.Reader["ShortCode"]);
            CardVersion = SqlUtil.FieldInt(Adapter.Reader["CardVersion"], null);
            // -1 in the column stands for no version and is read as null.
            if (CardVersion == -1) { CardVersion = null; }
            CardType = (CardType)SqlUtil.FieldEnum(Adapter.Reader["CardType"], typeof(CardType), CardType.Unknown);
            CardGroup = SqlUtil.FieldString(Adapter.Reader["CardGroup"]);
            // Set on the current Star object: the one FromJson just built, or otherwise the one
            // already held.
            Star.Id = SqlUtil.FieldString(Adapter.Reader["RalsalioId"]);
            Star.StarId = SqlUtil.FieldString(Adapter.Reader["RalsalioStarId"]);
            ExId = SqlUtil.FieldString(Adapter.Reader["ExId"]);
            // Space-separated codes: "AB12  CD34 " gives ["AB12", "CD34"], with empty entries
            // dropped.
            Related = SplitCodes(SqlUtil.FieldString(Adapter.Reader["Related"]));
            Ads = SplitCodes(SqlUtil.FieldString(Adapter.Reader["Ads"]));
            RelatedUpdated = SqlUtil.FieldDateTime(Adapter.Reader["RelatedUpdated"], null);
            AdsUpdated = SqlUtil.FieldDateTime(Adapter.Reader["AdsUpdated"], null);
            Accessed = SqlUtil.FieldDateTime(Adapter.Reader["Accessed"], null);
            Created = SqlUtil.FieldDateTime(Adapter.Reader["Created"], null);
        }

        private static IList<string> SplitCodes(string Codes)
        {
            // Null or empty gives a new empty list, never null, so callers can add to the result.
            if (string.IsNullOrEmpty(Codes)) { return new List<string>(); }
            return Codes.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        protected virtual void FromJson(JObject JsonObject)
        {
            // A null object leaves every field as it was; FromRow passes null when the Json column
            // does not parse to a JSON object.
            if (JsonObject == null) { return; }
            ShortCode = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocardex.shortcode");
            // Each key is a dotted path under "ralsaliocardex", matching the object that ToJson
            // writes.
            CardVersion = JsonUtil.JsonInt(JsonObject, "ralsaliocardex.cardversion", null);
            // ToJson passes the enum itself to JObject.FromObject, which writes it as a number by
            // default, whereas exceptionstate is written as its name.
            CardType = (CardType)JsonUtil.JsonEnumInt(JsonObject, "ralsaliocardex.cardtype", typeof(CardType), CardType.Unknown);
            CardGroup = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocardex.groupname");
            Star = new Star(JsonObject, "ralsaliocardex");
            ExId = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocardex.exid");
            Created = JsonUtil.JsonDateTime(JsonObject, "ralsaliocardex.created", null);
            Accessed = JsonUtil.JsonDateTime(JsonObject, "ralsaliocardex.accessed", null);
            // New lists, so the loaded codes replace earlier ones instead of being appended to
            // them.
            Related = new List<string>();
            JsonUtil.JsonList(JsonObject, Related, "ralsaliocardex.related");
            RelatedUpdated = JsonUtil.JsonDateTime(JsonObject, "ralsaliocardex.relatedupdated", null);
            Ads = new List<string>();
            JsonUtil.JsonList(JsonObject, Ads, "ralsaliocardex.ads");
            AdsUpdated = JsonUtil.JsonDateTime(JsonObject, "ralsaliocardex.adsupdated", null);
            VerifiedChecksum = JsonUtil.JsonBoolean(JsonObject, "ralsaliocardex.verified.checksum", null);
            VerifiedThirtyDays = JsonUtil.JsonBoolean(JsonObject, "ralsaliocardex.verified.thirtydays", null);
            VerifiedPayment = JsonUtil.JsonBoolean(JsonObject, "ralsaliocardex.verified.payment", null);
            VerifiedSms = JsonUtil.JsonBoolean(JsonObject, "ralsaliocardex.verified.sms", null);
            VerifiedLetterHead = JsonUtil.JsonBoolean(JsonObject, "ralsaliocardex.verified.letterhead", null);
            VerifiedTaxId = JsonUtil.JsonBoolean(JsonObject, "ralsaliocardex.verified.taxid", null);
            ExceptionState = (ExceptionState)JsonUtil.JsonEnumString(JsonObject, "ralsaliocardex.exceptionstate", typeof(ExceptionState), ExceptionState.None);
            // With the default 0 the result is never null when the key is missing, so Value
            // returns 0.
            Tries = JsonUtil.JsonInt(JsonObject, "ralsaliocardex.tries", 0).Value;
            Links = new List<Base>();
            JToken LinkList = JsonObject.SelectToken("ralsaliocardex.links");
            if (LinkList != null)
            {
                // Only object children become links; any other token in the list is skipped.
                foreach (JObject Link in LinkList.Children().OfType<JObject>())
                {
                    Links.Add(Base.JsonToCard(Link));
                }
            }
        }

        /// <summary>
        /// The JSON kept in the Json column (and given to the cards index as ExJson); the links are
        /// written as card JSON objects.
        /// </summary>
        public string ToJson()
        {
            // Dates become ISO strings or JSON null. The version is fixed at "1.0" and is not read
            // back by FromJson.
            JObject O = JObject.FromObject(new
            {
                ralsaliocardex = new
                {
                    version = "1.0",
                    shortcode = ShortCode,
                    cardversion = CardVersion,
                    cardtype = CardType,
                    groupname = CardGroup,
                    star = new
                    {
                        id = Star.Id,
                        star_id = Star.StarId,
                        friendly_name = Star.FriendlyName,
                    },
                    exid = ExId,
                    created = (Created == null) ? null : ((DateTime)Created).ToIsoString(),
                    accessed = (Accessed == null) ? null : ((DateTime)Accessed).ToIsoString(),
                    related = Related,
                    relatedupdated = (RelatedUpdated == null) ? null : ((DateTime)RelatedUpdated).ToIsoString(),
                    ads = Ads,
                    adsupdated = (AdsUpdated == null) ? null : ((DateTime)AdsUpdated).ToIsoString(),
                    verified = new
                    {
                        checksum = VerifiedChecksum,
                        thirtydays = VerifiedThirtyDays,
                        payment = VerifiedPayment,
                        sms = VerifiedSms,
                        letterhead = VerifiedLetterHead,
                        taxid = VerifiedTaxId,
                    },
                    exceptionstate = ExceptionState.ToString(),
                    tries = Tries,
                    links = Links.Where(Link => Link != null).Select(Link => JObject.Parse(Link.ToJson())),
                }
            });
            // Each link was parsed from the card's own JSON, so links nest as objects rather than
            // escaped strings; null links were left out.
            return JsonConvert.SerializeObject(O);
        }

        protected virtual void FromDocument(Document Document)
        {
            // Reads the card's own index fields (ShortCode, CardVersion, CardType, CardGroup,
            // Star) and the CardEx.* fields; Tries and Exception are not in the document.
            ShortCode = Document.Get("ShortCode");
            CardVersion = LuceneUtil.FieldInt(Document.Get("CardVersion"), null);
            CardType = (CardType)LuceneUtil.FieldEnumString(Document.Get("CardType"), typeof(CardType), CardType.Unknown);
            CardGroup = Document.Get("CardGroup");
            Star = new Star(Document);
            ExId = Document.Get("CardEx.ExId");
            Created = LuceneUtil.FieldDateTime(Document.Get("CardEx.Created"), null);
            Accessed = LuceneUtil.FieldDateTime(Document.Get("CardEx.Accessed"), null);
            RelatedUpdated = LuceneUtil.FieldDateTime(Document.Get("CardEx.RelatedUpdated"), null);
            AdsUpdated = LuceneUtil.FieldDateTime(Document.Get("CardEx.AdsUpdated"), null);
            VerifiedChecksum = LuceneUtil.FieldBoolean(Document.Get("CardEx.VerifiedChecksum"), null);
            VerifiedThirtyDays = LuceneUtil.FieldBoolean(Document.Get("CardEx.VerifiedThirtyDays"), null);
            VerifiedPayment = LuceneUtil.FieldBoolean(Document.Get("CardEx.VerifiedPayment"), null);
            VerifiedSms = LuceneUtil.FieldBoolean(Document.Get("CardEx.VerifiedSms"), null);
            VerifiedLetterHead = LuceneUtil.FieldBoolean(Document.Get("CardEx.VerifiedLetterHead"), null);
            VerifiedTaxId = LuceneUtil.FieldBoolean(Document.Get("CardEx.VerifiedTaxId"), null);
            ExceptionState = (ExceptionState)LuceneUtil.FieldEnumString(Document.Get("CardEx.ExceptionState"), typeof(ExceptionState), ExceptionState.None);
            // These append to the existing lists, which are empty only when the object came from a
            // constructor; on another instance they would add to its codes.
            LuceneUtil.DocumentList(Document, Related, "CardEx.Related");
            LuceneUtil.DocumentList(Document, Ads, "CardEx.Ads");
            LuceneUtil.DocumentList(Document, Links, "CardEx.Links");
        }

        /// <summary>
        /// Adds the CardEx fields to the card's index document; the card's own fields (ShortCode,
        /// CardVersion, ...) are written by the card.
        /// </summary>
        public virtual void ToDocument(Document Document)
        {
            // Each optional value is added only when it is set, so a missing field reads back as
            // null through FromDocument.
            if (ExId != null) { Document.Add(new Field("CardEx.ExId", ExId, Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (Created != null) { Document.Add(new Field("CardEx.Created", ((DateTime)Created).ToIsoString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (Accessed != null) { Document.Add(new Field("CardEx.Accessed", ((DateTime)Accessed).ToIsoString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            // Index.NO: the update times and links are stored for reading back but cannot be
            // searched.
            if (RelatedUpdated != null) { Document.Add(new Field("CardEx.RelatedUpdated", ((DateTime)RelatedUpdated).ToIsoString(), Field.Store.YES, Field.Index.NO)); }
            if (AdsUpdated != null) { Document.Add(new Field("CardEx.AdsUpdated", ((DateTime)AdsUpdated).ToIsoString(), Field.Store.YES, Field.Index.NO)); }
            // A nullable bool's ToString writes "True" or "False". CardEx.VerifiedChecksum is in
            // CardsIndexAnalyser's keyword set, so a query such as CardEx.VerifiedChecksum:True
            // matches the stored term unchanged.
            if (VerifiedChecksum != null) { Document.Add(new Field("CardEx.VerifiedChecksum", VerifiedChecksum.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (VerifiedThirtyDays != null) { Document.Add(new Field("CardEx.VerifiedThirtyDays", VerifiedThirtyDays.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (VerifiedPayment != null) { Document.Add(new Field("CardEx.VerifiedPayment", VerifiedPayment.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (VerifiedSms != null) { Document.Add(new Field("CardEx.VerifiedSms", VerifiedSms.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (VerifiedLetterHead != null) { Document.Add(new Field("CardEx.VerifiedLetterHead", VerifiedLetterHead.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (VerifiedTaxId != null) { Document.Add(new Field("CardEx.VerifiedTaxId", VerifiedTaxId.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            if (ExceptionState != ExceptionState.None) { Document.Add(new Field("CardEx.ExceptionState", ExceptionState.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED)); }
            // Related and Ads are written NOT_ANALYZED through LuceneUtil.ListToFields, under the
            // names that FromDocument reads back.
            LuceneUtil.ListToFields(Document, Related, "CardEx.Related", Field.Store.YES, Field.Index.NOT_ANALYZED);
            LuceneUtil.ListToFields(Document, Ads, "CardEx.Ads", Field.Store.YES, Field.Index.NOT_ANALYZED);
            // Null links are dropped before writing, as in ToJson.
            LuceneUtil.ListToFields(Document, Links.Where(Link => Link != null).ToList(), "CardEx.Links", Field.Store.YES, Field.Index.NO);
        }
    }
}

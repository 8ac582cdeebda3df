using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using Lucene.Net.Documents;
using Ralsalio.Sql;
using System.Data.SQLite;

namespace Ralsalio.Card
{
    public class Audit : INotifyPropertyChanged
    {
        /// <summary>
        /// The schema and user versions that a new or reset Audit takes, and that stand in when a
        /// stored value is missing.
        /// </summary>
        public static string CurrentSchemaVersion { get { return "1.4"; } }
        public static int CurrentUserVersion { get { return 4; } }

        /// <summary>
        /// A null or empty backing field reads back as CurrentSchemaVersion, so a source that had
        /// no version still reports "1.4".
        /// </summary>
        public string SchemaVersion { get { return string.IsNullOrEmpty(mSchemaVersion) ? CurrentSchemaVersion : mSchemaVersion; } set { mSchemaVersion = value; } }
        public bool IsSchemaVersionSupported {
            get {
                int VersionMajor;
                int VersionMinor;
                int CurrentMajor;
                int CurrentMinor;
                // Both versions must be "major.minor" with integer parts and the version may not
                // exceed the current one. Against "1.4", "1.3" and "0.9" pass, while "1.5", "2.0"
                // and "1.4.1" fail.
                string[] Parts = SchemaVersion.Split('.');
                string[] CurrentParts = CurrentSchemaVersion.Split('.');
                if (Parts.Length != 2 || CurrentParts.Length != 2)
                    return false;
                if (!int.TryParse(Parts[0], out VersionMajor))
                    return false;
                if (!int.TryParse(Parts[1], out VersionMinor))
                    return false;
                if (!int.TryParse(CurrentParts[0], out CurrentMajor))
                    return false;
                if (!int.TryParse(CurrentParts[1], out CurrentMinor))
                    return false;
                // The minor part is compared only when the majors are equal, so "0.9" passes
                // against "1.4" even though 9 > 4.
                if (VersionMajor > CurrentMajor)
                    return false;
                if (VersionMajor == CurrentMajor && VersionMinor > CurrentMinor)
                    return false;
                return true;
            }
        }

        public int? UserVersion { get; set; }
        public bool IsStub { get; set; }
        public CardOwnership CardOwnership { get; set; }
        /// <summary>
        /// Tests only the Owned bit, so a value that combines Owned with other flags still counts
        /// as owned.
        /// </summary>
        public bool IsOwned { get { return (CardOwnership & CardOwnership.Owned) == CardOwnership.Owned; } }
        /// <summary>
        /// IsPreview and IsReadOnly raise PropertyChanged only when the value actually changes;
        /// IsLocked depends on both but raises no event of its own.
        /// </summary>
        public bool IsPreview { get { return mIsPreview; } set { if (mIsPreview != value) { mIsPreview = value; OnPropertyChanged("IsPreview"); } } }
        public bool IsReadOnly { get { return mIsReadOnly; } set { if (mIsReadOnly != value) { mIsReadOnly = value; OnPropertyChanged("IsReadOnly"); } } }
        public bool IsLocked { get { return IsReadOnly || IsPreview; } }
        public string Serial { get; set; }
        public bool DisplayAds { get; set; }
        public DateTime? JsonCreated { get; set; }
        public DateTime? Expiry { get; set; }
        /// <summary>
        /// Any moment after Expiry counts, since TotalDays is fractional; with no Expiry the card
        /// never expires.
        /// </summary>
        public bool IsExpired { get { return Expiry.HasValue && (DateTime.Now - Expiry.Value).TotalDays > 0; } }
        public bool? FromFileSystem { get; set; }
        public bool? FromDownload { get; set; }
        public bool? FromAttachment { get; set; }
        public bool? IsContact { get; set; }
        /// <summary>
        /// Null only when both FromDownload and FromFileSystem are unknown; otherwise true if
        /// either is true. For example, FromDownload null and FromFileSystem false gives false.
        /// FromAttachment plays no part.
        /// </summary>
        public bool? CanBeContact {
            get {
                if (FromDownload == null && FromFileSystem == null)
                    return null;
                return (FromDownload == true && FromDownload != null) || (FromFileSystem == true && FromFileSystem != null);
            }
        }
        public bool? IsLatest { get; set; }
        public DateTime? Built { get; set; }
        public DateTime? Downloaded { get; set; }
        public HistoryAction LastDownloadAction { get; set; }

        private string mSchemaVersion;
        private bool mIsPreview;
        private bool mIsReadOnly;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sends the property name to every subscriber; does nothing when there are none.
        /// </summary>
        protected void OnPropertyChanged(string Name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(Name));
        }

        public Audit()
        {
            Initialise();
        }

        /// <summary>
        /// FromJson runs after Initialise, so UserVersion, the source flags and the build and
        /// download times keep their defaults.
        /// </summary>
        public Audit(JObject JsonObject)
            : this()
        {
            FromJson(JsonObject);
        }

        public Audit(Document Document)
            : this()
        {
            FromDocument(Document);
        }

        public Audit(Adapter Adapter)
            : this()
        {
            FromRow(Adapter);
        }

        /// <summary>
        /// Sets the defaults that every constructor starts from. Ownership starts as None here,
        /// while FromJson always sets Owned or Collected.
        /// </summary>
        public void Initialise()
        {
            SchemaVersion = CurrentSchemaVersion;
            UserVersion = CurrentUserVersion;
            Serial = null;
            IsStub = false;
            CardOwnership = CardOwnership.None;
            IsPreview = false;
            IsReadOnly = false;
            DisplayAds = true;
            JsonCreated = null;
            Expiry = null;
            FromFileSystem = null;
            FromDownload = null;
            FromAttachment = null;
            IsContact = null;
            IsLatest = null;
            Built = null;
            Downloaded = null;
            LastDownloadAction = HistoryAction.None;
        }

        /// <summary>
        /// Copies field by field. SchemaVersion is read through its getter, so an empty source
        /// version is copied as the current one. IsPreview and IsReadOnly go through their setters,
        /// so they may raise PropertyChanged on this object.
        /// </summary>
        public void Copy(Audit From)
        {
            SchemaVersion = From.SchemaVersion;
            UserVersion = From.UserVersion;
            Serial = From.Serial;
            IsStub = From.IsStub;
            CardOwnership = From.CardOwnership;
            IsPreview = From.IsPreview;
            IsReadOnly = From.IsReadOnly;
            DisplayAds = From.DisplayAds;
            JsonCreated = From.JsonCreated;
            Expiry = From.Expiry;
            FromFileSystem = From.FromFileSystem;
            FromDownload = From.FromDownload;
            FromAttachment = From.FromAttachment;
            IsContact = From.IsContact;
            IsLatest = From.IsLatest;
            Built = From.Built;
            Downloaded = From.Downloaded;
            LastDownloadAction = From.LastDownloadAction;
        }

        /// <summary>
        /// Turns the UTF-8 bytes of ShortCode into lowercase hex with no separators; for example,
        /// "AB" becomes bytes 0x41 0x42 and then "4142". Null or empty input gives null.
        /// </summary>
        public static string GenerateSerial(string ShortCode)
        {
            if (string.IsNullOrEmpty(ShortCode))
                return null;
            return BitConverter.ToString(Encoding.UTF8.GetBytes(ShortCode)).Replace("-", string.Empty).ToLower();
        }

        /// <summary>
        /// A missing schemaversion falls back to the current one. A missing or false owncard gives
        /// Collected, never None. A missing boolean gives false.
        /// </summary>
        protected virtual void FromJson(JObject JsonObject)
        {
            SchemaVersion = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.schemaversion", CurrentSchemaVersion);
            Serial = GenerateSerial(JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.shortcode"));
            IsStub = (JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.stubcard", false) ?? false);
            CardOwnership = (JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.owncard", false) ?? false) ? CardOwnership.Owned : CardOwnership.Collected;
            DisplayAds = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.displayad", false) ?? false;
            JsonCreated = JsonUtil.JsonDateTime(JsonObject, "ralsaliocard.creation_time");
            Expiry = JsonUtil.JsonDateTime(JsonObject, "ralsaliocard.card_expiry");
            IsPreview = JsonUtil.JsonBoolean(JsonObject, "ralsaliocard.previewcard", false) ?? false;
        }

        /// <summary>
        /// SelectToken finds the value, and its Parent is the JProperty, so removing it deletes
        /// both key and value. Each of the first five keys must be present whenever its condition
        /// holds, because those lookups are not null-checked. Only displayad is checked before
        /// removal.
        /// </summary>
        public virtual void StripJson(JObject JsonObject)
        {
            if (!IsStub) ((JToken)JsonObject.SelectToken("ralsaliocard.stubcard").Parent).Remove();
            if (!IsOwned) ((JToken)JsonObject.SelectToken("ralsaliocard.owncard").Parent).Remove();
            if (!IsPreview) ((JToken)JsonObject.SelectToken("ralsaliocard.previewcard").Parent).Remove();
            if (!JsonCreated.HasValue) ((JToken)JsonObject.SelectToken("ralsaliocard.creation_time").Parent).Remove();
            if (!Expiry.HasValue) ((JToken)JsonObject.SelectToken("ralsaliocard.card_expiry").Parent).Remove();
            if (IsStub && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("displayad")) != null)
                ((JToken)JsonObject.SelectToken(JsonUtil.RalsalioCardPath("displayad")).Parent).Remove();
        }

        /// <summary>
        /// The parameter hides the SchemaVersion property. For example, 1.1 removes displayad when
        /// it is present, while 1.2 and above leave the object unchanged.
        /// </summary>
        public void VerifiableJsonVersion(JObject JsonObject, double SchemaVersion)
        {
            if (SchemaVersion < 1.2 && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("displayad")) != null)
                ((JToken)JsonObject.SelectToken(JsonUtil.RalsalioCardPath("displayad")).Parent).Remove();
        }

        protected virtual void FromDocument(Document Document)
        {
            SchemaVersion = Document.Get("Audit.SchemaVersion");
            UserVersion = LuceneUtil.FieldInt(Document.Get("Audit.UserVersion"), 0);
            Serial = Document.Get("Audit.Serial");
            if (string.IsNullOrEmpty(Serial))
                Serial = GenerateSerial(Document.Get("ShortCode"));
            IsStub = LuceneUtil.FieldBoolean(Document.Get("Audit.IsStub"), false) ?? false;
            CardOwnership = (CardOwnership)LuceneUtil.FieldEnumString(Document.Get("Audit.CardOwnership"), typeof(CardOwnership), CardOwnership.None);
            DisplayAds = LuceneUtil.FieldBoolean(Document.Get("Audit.DisplayAds"), false) ?? false;
            JsonCreated = LuceneUtil.FieldDateTime(Document.Get("Audit.JsonCreated"));
            Expiry = LuceneUtil.FieldDateTime(Document.Get("Audit.Expiry"));
            FromFileSystem = LuceneUtil.FieldBoolean(Document.Get("Audit.FromFileSystem"));
            FromDownload = LuceneUtil.FieldBoolean(Document.Get("Audit.FromDownload"));
            FromAttachment = LuceneUtil.FieldBoolean(Document.Get("Audit.FromAttachment"));
            IsContact = LuceneUtil.FieldBoolean(Document.Get("Audit.IsContact"));
            IsLatest = LuceneUtil.FieldBoolean(Document.Get("Audit.IsLatest"));
            Built = LuceneUtil.FieldDateTime(Document.Get("Audit.Built"));
            Downloaded = LuceneUtil.FieldDateTime(Document.Get("Audit.Downloaded"));
            LastDownloadAction = (HistoryAction)LuceneUtil.FieldEnumString(Document.Get("Audit.LastDownloadAction"), typeof(HistoryAction), HistoryAction.None);
        }

        /// <summary>
        /// Six fields are always written. Each optional field is written only when it has a value,
        /// and LastDownloadAction only when it is not None, which matches the fallbacks in
        /// FromDocument.
        /// </summary>
        public virtual void ToDocument(Document Document)
        {
            Document.Add(new Field("Audit.SchemaVersion", SchemaVersion, Field.Store.YES, Field.Index.NOT_ANALYZED));
            // A null UserVersion is stored as the current version, not left out.
            Document.Add(new Field("Audit.UserVersion", (!UserVersion.HasValue ? CurrentUserVersion.ToString() : UserVersion.Value.ToString()), Field.Store.YES, Field.Index.NOT_ANALYZED));
            Document.Add(new Field("Audit.Serial", Serial ?? "", Field.Store.YES, Field.Index.NOT_ANALYZED));
            Document.Add(new Field("Audit.IsStub", IsStub.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            // CardOwnership and LastDownloadAction are ANALYZED, so they are tokenised for search.
            // The other indexed fields are NOT_ANALYZED and match only as whole values.
            Document.Add(new Field("Audit.CardOwnership", CardOwnership.ToString(), Field.Store.YES, Field.Index.ANALYZED));
            Document.Add(new Field("Audit.DisplayAds", DisplayAds.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (JsonCreated.HasValue)
                Document.Add(new Field("Audit.JsonCreated", JsonCreated.Value.ToIsoString(), Field.Store.YES, Field.Index.NO));
            if (Expiry.HasValue)
                Document.Add(new Field("Audit.Expiry", Expiry.Value.ToString("yyyy-MM-dd"), Field.Store.YES, Field.Index.NO));
            if (FromFileSystem.HasValue)
                Document.Add(new Field("Audit.FromFileSystem", FromFileSystem.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (FromDownload.HasValue)
                Document.Add(new Field("Audit.FromDownload", FromDownload.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (FromAttachment.HasValue)
                Document.Add(new Field("Audit.FromAttachment", FromAttachment.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (IsContact.HasValue)
                Document.Add(new Field("Audit.IsContact", IsContact.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (IsLatest.HasValue)
                Document.Add(new Field("Audit.IsLatest", IsLatest.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (Built.HasValue)
                Document.Add(new Field("Audit.Built", Built.Value.ToIsoString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (Downloaded.HasValue)
                Document.Add(new Field("Audit.Downloaded", Downloaded.Value.ToIsoString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (LastDownloadAction != HistoryAction.None)
                Document.Add(new Field("Audit.LastDownloadAction", LastDownloadAction.ToString(), Field.Store.YES, Field.Index.ANALYZED));
        }

        /// <summary>
        /// The CardJson column is parsed first, and then the other columns overwrite what it set.
        /// When CardJson is null, Serial, IsStub, ownership, DisplayAds, JsonCreated, Expiry and
        /// IsPreview keep their Initialise defaults.
        /// </summary>
        protected virtual void FromRow(Adapter Adapter)
        {
            string ObjectString = SqlUtil.FieldString(Adapter.Reader["CardJson"]);
            if (ObjectString != null)
            {
                JObject Object = JsonConvert.DeserializeObject<JObject>(ObjectString);
                FromJson(Object);
            }
            // This replaces the schema version read from the JSON; a null column then reads back
            // as CurrentSchemaVersion.
            SchemaVersion = SqlUtil.FieldString(Adapter.Reader["SchemaVersion"]);
            FromFileSystem = SqlUtil.FieldBoolean(Adapter.Reader["FromFileSystem"]);
            FromDownload = SqlUtil.FieldBoolean(Adapter.Reader["FromDownload"]);
            FromAttachment = SqlUtil.FieldBoolean(Adapter.Reader["FromAttachment"]);
            IsContact = SqlUtil.FieldBoolean(Adapter.Reader["IsContact"]);
            IsLatest = SqlUtil.FieldBoolean(Adapter.Reader["IsLatest"]);
            Built = SqlUtil.FieldDateTime(Adapter.Reader["Built"]);
            Downloaded = SqlUtil.FieldDateTime(Adapter.Reader["Downloaded"]);
            LastDownloadAction = (HistoryAction)SqlUtil.FieldEnum(Adapter.Reader["LastDownloadAction"], typeof(HistoryAction), HistoryAction.None);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

using Lucene.Net.Documents;

using Ralsalio.Card.Items;

namespace Ralsalio.Card.Items
{
    public class QrCode
    {
        #region Properties
        public CardImage Normal { get; private set; }
        public CardImage Plain { get; private set; }
        public CardImage Mini { get; private set; }
        #endregion

        #region Constructor
        public QrCode() { Initialise(); }
        public QrCode(JObject JsonObject) : this() { FromJson(JsonObject); }
        public QrCode(Document Document) : this() { FromDocument(Document); }
        #endregion

        #region Methods
        public void SetImageMeta(bool IsPreview, string FolderId, string FileName)
        {
            if (Normal != null)
            {
                if (Normal.Source != null)
                {
                    Normal.IsStripped = (Normal.Source.StartsWith("http://"));
                }

                Normal.IsPreview = IsPreview;
                Normal.FolderId = FolderId;
                Normal.FileId = string.Format("{0}_qr", FileName);
            }

            if (Plain != null)
            {
                if (Plain.Source != null)
                {
                    Plain.IsStripped = (Plain.Source.StartsWith("http://"));
                }

                Plain.IsPreview = IsPreview;
                Plain.FolderId = FolderId;
                Plain.FileId = string.Format("{0}_qr_plain", FileName);
            }

            if (Mini != null)
            {
                if (Mini.Source != null)
                {
                    Mini.IsStripped = (Mini.Source.StartsWith("http://"));
                }

                Mini.IsPreview = IsPreview;
                Mini.FolderId = FolderId;
                Mini.FileId = string.Format("{0}_qr_mini", FileName);
            }
        }
        
        #endregion

        #region Initialise
        public void Initialise()
        {
            Normal = null;
            Plain = null;
            Mini = null;
        }

        #endregion

        #region Json (Read)
        /// <summary>
        /// An image is created only when its token exists, so absent keys leave it null.
        /// JsonEmptyString supplies the value, and the other CardImage arguments are the same fixed
        /// values for all three.
        /// </summary>
        protected virtual void FromJson(JObject JsonObject)
        {
            if (JsonObject.SelectToken("ralsaliocard.aqrcode.normal") != null)
            {
                Normal = new CardImage(JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.aqrcode.normal"), null, null, "QR Code", "", "", Orientation.Landscape, "");
            }

            if (JsonObject.SelectToken("ralsaliocard.aqrcode.plain") != null)
            {
                Plain = new CardImage(JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.aqrcode.plain"), null, null, "QR Code", "", "", Orientation.Landscape, "");
            }

            if (JsonObject.SelectToken("ralsaliocard.aqrcode.mini") != null)
            {
                Mini = new CardImage(JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.aqrcode.mini"), null, null, "QR Code", "", "", Orientation.Landscape, "");
            }
        }

        /// <summary>
        /// Removes the key of each image that is null or has an empty source. Parent of the
        /// selected value is its JProperty, so Remove deletes key and value together. When aqrcode
        /// is left with no children, it is removed too. Each path has to be present whenever its
        /// image is null or empty.
        /// </summary>
        public virtual void StripJson(JObject JsonObject)
        {
            if (Normal == null || string.IsNullOrEmpty(Normal.Source))
            {
                JsonObject.SelectToken("ralsaliocard.aqrcode.normal").Parent.Remove();
            }

            if (Plain == null || string.IsNullOrEmpty(Plain.Source))
            {
                JsonObject.SelectToken("ralsaliocard.aqrcode.plain").Parent.Remove();
            }

            if (Mini == null || string.IsNullOrEmpty(Mini.Source))
            {
                JsonObject.SelectToken("ralsaliocard.aqrcode.mini").Parent.Remove();
            }

            // Remove AQrCode object if empty
            if (JsonObject.SelectToken("ralsaliocard.aqrcode") != null && JsonObject.SelectToken("ralsaliocard.aqrcode").Children().Count() == 0)
            {
                JsonObject.SelectToken("ralsaliocard.aqrcode").Parent.Remove();
            }
        }

        /// <summary>
        /// Example: with schema 1.0 and an aqrcode entry at the card path, the entry is removed;
        /// with 1.1 and above it is kept.
        /// </summary>
        public void VerifiableJsonVersion(JObject JsonObject, double SchemaVersion)
        {
            // Versions less than 1.1 the aqrcode was part of Base, from 1.1 it became an extension.
            if (SchemaVersion < 1.1 && JsonObject.SelectToken(JsonUtil.RalsalioCardPath("aqrcode")) != null)
            {
                JsonObject.SelectToken(JsonUtil.RalsalioCardPath("aqrcode")).Parent.Remove();
            }
        }
        #endregion
        #region Document (Read)
        /// <summary>
        /// All three images are always built. Lucene's Document.Get returns null for an absent
        /// field, so an image that was never saved ends up with a null source.
        /// </summary>
        protected virtual void FromDocument(Document Document)
        {
            Normal = new CardImage(Document.Get("QrCode.Normal"), null, null, "QR Code", "", "", Orientation.Landscape, "");
            Plain = new CardImage(Document.Get("QrCode.Plain"), null, null, "QR Code", "", "", Orientation.Landscape, "");
            Mini = new CardImage(Document.Get("QrCode.Mini"), null, null, "QR Code", "", "", Orientation.Landscape, "");
        }

        #endregion

        #region Document (Save)
        /// <summary>
        /// Each non-empty source is stored but not indexed, so FromDocument can read it back but it
        /// is not searchable. Skipped images leave no field, and FromDocument turns that into a
        /// null source.
        /// </summary>
        public virtual void ToDocument(Document Document)
        {
            if (Normal != null && !string.IsNullOrEmpty(Normal.Source))
            {
                Document.Add(new Field("QrCode.Normal", Normal.Source, Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NO));
            }

            if (Plain != null && !string.IsNullOrEmpty(Plain.Source))
            {
                Document.Add(new Field("QrCode.Plain", Plain.Source, Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NO));
            }

            if (Mini != null && !string.IsNullOrEmpty(Mini.Source))
            {
                Document.Add(new Field("QrCode.Mini", Mini.Source, Lucene.Net.Documents.Field.Store.YES, Lucene.Net.Documents.Field.Index.NO));
            }
        }
        #endregion
    }
}

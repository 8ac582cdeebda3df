using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Net;
using Ralsalio.Card;
using Ralsalio.Sql;
using NLog;
using Newtonsoft.Json.Linq;
using System.Data.Common;
using Ralsalio.Card.Items;
using Ralsalio.Actions.Items;
using Ralsalio.Web;


namespace Ralsalio.Actions
{
    /// <summary>
    /// Fetches a record by short code, saves its images and QR codes, stores the record with its
    /// previews, and decides whether the download counts as inserted, reset or updated.
    /// </summary>
    public class GrabAction
    {
        /// <summary>Handle to sql database interface</summary>
        private RalsalioDatabase Database { get; set; }

        public String Path { get; set; }

        public String ShortcutPath { get; set; }

        private Logger Log = LogManager.GetCurrentClassLogger();


        public GrabAction(RalsalioDatabase Database)
        {
            this.Database = Database;
        }


        /// <summary>
        /// Creates a new CardEx of the Supplied card and Json.  Links a collection of other cards not with full depth
        /// but instead serves as previews
        /// </summary>
        public CardEx ReplaceCardEx(JObject JsonObject, Base Card)
        {
            // Links are rebuilt from the JSON each time, so previews no longer in the response
            // drop out of the stored entry.
            CardEx newCardEx = CardEx.NewCardEx(Card);
            IList<JObject> previewCards = JsonUtil.ToPreviewDeck(JsonObject);

            Base linkedCard;
            foreach(JObject linkedCardJson in previewCards)
            {
                linkedCard = Base.JsonToCard(linkedCardJson);

                // Previews that fail IsValid are skipped silently rather than aborting the whole
                // replace.
                if(linkedCard.IsValid)
                    newCardEx.Links.Add(linkedCard);
            }

            // Previews are marked and extracted before the entry is written, so the replace stores
            // the processed links.
            newCardEx.MarkAndExtractPreviews(Database);

            Database.CardExReplace(newCardEx, Card.Audit.IsPreview);
            return newCardEx;
        }


        /// <summary>
        /// Replace the download with the most recent one.
        /// Override to deal with the Card object however you want
        /// </summary>
        public Base ReplaceDownload(string Json)
        {
            // prepare a list of json cards from our output source code
            IList<JObject> jsonAry = JsonUtil.ToJsonDeck(Json);

            // Only the first record in the JSON is used, and an empty list or a null first entry
            // yields null with nothing stored.
            JObject jsonObject = null;
            if (jsonAry.Count() > 0) jsonObject = jsonAry[0];
            if (jsonObject == null) return null;

            Base card = Base.JsonToCard(jsonObject);
            if (card == null) return null;

            // The extended entry is attached before Verify so verification can see the linked
            // previews.
            card.CardEx = ReplaceCardEx(jsonObject, card);
            try
            {
                card.Verify(Database);
            }
            catch (Exception e)
            {
                // A verification failure is only logged at debug level; the download is still
                // stored and returned.
                Log.Debug(String.Format("Unable to verify downlaoded Card {0} v{1} ({2}): {3}",
                        card.ShortCode, card.CardVersion, card.CardTitle, e.Message), e);
            }

            Database.DownloadsReplace(card, Json);
            Log.Info(String.Format("Downloaded '{0} Version {1}'", card.CardTitle, card.CardVersion.ToString()));
            return card;
        }


        /// <summary>
        /// Grabs a card from the 'com' API, performs some post processing on images and other auxiliary fields
        /// then extracts the card to its core data type.
        /// </summary>
        public Base GrabCard(string ShortCode, bool OverwriteImages)
        {
            // Stays null until the first valid record is processed, so only the first variant is
            // returned and classified.
            Base downloadedElement = null;

            // grab the downloaded history for comparison/action purposes
            List<Download> downloadsHistory = new List<Download>();
            // History is read before the new download is stored; otherwise the comparison below
            // would always find the current download.
            using (Adapter c = Database.Downloads(ShortCode))
            {
                while (c.Reader.Read())
                    downloadsHistory.Add(new Download(
                        String.IsNullOrEmpty(SqlUtil.FieldString(c.Reader["ShortCode"])) ? null : SqlUtil.FieldString(c.Reader["ShortCode"]),
                        SqlUtil.FieldInt(c.Reader["CardVersion"], -1).Value,
                        String.IsNullOrEmpty(SqlUtil.FieldString(c.Reader["CardId"])) ? null : SqlUtil.FieldString(c.Reader["CardId"]),
                        DateTimeUtil.ToEpoch(SqlUtil.FieldDateTime(c.Reader["JsonCreated"])),
                        Audit.CurrentUserVersion)
                    {
                        Id = String.IsNullOrEmpty(SqlUtil.FieldString(c.Reader["RalsalioId"])) ? null : SqlUtil.FieldString(c.Reader["RalsalioId"]),
                        StarId = String.IsNullOrEmpty(SqlUtil.FieldString(c.Reader["RalsalioStarId"])) ? null : SqlUtil.FieldString(c.Reader["RalsalioStarId"])
                    });
                // The reader is closed explicitly before the adapter is disposed.
                c.Close();
            }

            // prepare a list of json cards from our output source code
            try
            {
                // A KeyCodeException thrown here or while processing the records is logged at
                // debug level and leaves the result null.
                string output = Service.GrabCard(ShortCode, ImageQuality.XL);
                IList<JObject> jsonAry = JsonUtil.ToJsonDeck(output);

                foreach (JObject jsonObject in jsonAry)
                {
                    Base tempCard = Base.JsonToCard(jsonObject);
                    // An invalid record is skipped; if every record is invalid the method returns
                    // null.
                    if (!tempCard.IsValid)
                    {
                        Log.Warn(String.Format("Download failed ('{0}'). Malformed json - missing data.", ShortCode));
                        continue;
                    }

                    // bring over all the images from the asset/key_code
                    // if they dont already exist, or were requested to overwrite.
                    // queue the downloads in parallel so that we are faster than
                    // waiting for each image to come down one by one
                    List<Task<WebResponse>> downloadQueue = new List<Task<WebResponse>>();

                    // The index x is passed to DownloadAsync, so each image's position in the list
                    // goes with its download.
                    for (int x = 0; x < tempCard.Images.Count; x++)
                    {
                        CardImage cardImage = tempCard.Images[x];

                        if (cardImage != null && !String.IsNullOrEmpty(cardImage.Source))
                        {
                            // create folders just in case they dont already exist
                            Env.MakeFolderExist(cardImage.ImageFolder(Env.ImagesFolder));

                            string TempImageFile = cardImage.ImageFile(Env.ImagesFolder);
                            // Existing files are kept unless OverwriteImages is set, which avoids
                            // fetching again on repeat grabs.
                            if (!System.IO.File.Exists(TempImageFile) || OverwriteImages)
                            {
                                Task<WebResponse> T1 = cardImage.DownloadAsync(Env.ImagesFolder, OverwriteImages, true, x);
                                // The continuation returns the antecedent's Result, so a failed
                                // download rethrows there and surfaces through WaitAll.
                                Task<WebResponse> C1 = T1.ContinueWith((Antecedant) =>
                                {
                                    Log.Debug(String.Format("Downloaded image {0} for {1} Version {2}",
                                        cardImage.FileId, tempCard.CardTitle, tempCard.CardVersion.ToString()));
                                    return Antecedant.Result;
                                });
                                downloadQueue.Add(C1);
                            }
                        }
                    }

                    // bring down all the needed QR code for mobile download purposes
                    // The QR code is the normal one, the (thicker) CR code is to print
                    // legible when doing so at thumbnail/3in sizes.
                    if (tempCard.QrCode.Normal != null && !String.IsNullOrEmpty(tempCard.QrCode.Normal.Source))
                    {
                        // create folders just in case they dont already exist
                        Env.MakeFolderExist(tempCard.QrCode.Normal.ImageFolder(Env.ImagesFolder));

                        string TempQr = tempCard.QrCode.Normal.ImageFile(Env.ImagesFolder);
                        if (!System.IO.File.Exists(TempQr) || OverwriteImages)
                        {
                            Task<WebResponse> T2 = tempCard.QrCode.Normal.DownloadAsync(Env.ImagesFolder);
                            Task<WebResponse> C2 = T2.ContinueWith((Antecedant) =>
                            {
                                Log.Debug(String.Format("Downloaded QR Code {0} for {1} Version {2}",
                                    tempCard.QrCode.Normal.FileId, tempCard.CardTitle, tempCard.CardVersion.ToString()));
                                return Antecedant.Result;
                            });
                            downloadQueue.Add(C2);
                        }
                    }

                    if (tempCard.QrCode.Plain != null && !String.IsNullOrEmpty(tempCard.QrCode.Plain.Source))
                    {
                        // create folders just in case they dont already exist
                        Env.MakeFolderExist(tempCard.QrCode.Plain.ImageFolder(Env.ImagesFolder));

                        string TempQr = tempCard.QrCode.Plain.ImageFile(Env.ImagesFolder);
                        if (!System.IO.File.Exists(TempQr) || OverwriteImages)
                        {
                            Task<WebResponse> T3 = tempCard.QrCode.Plain.DownloadAsync(Env.ImagesFolder);
                            Task<WebResponse> C3 = T3.ContinueWith((Antecedant) =>
                            {
                                Log.Debug(String.Format("Downloaded QR Code (plain) {0} for {1} Version {2}",
                                    tempCard.QrCode.Plain.FileId, tempCard.CardTitle, tempCard.CardVersion.ToString()));
                                return Antecedant.Result;
                            });
                            downloadQueue.Add(C3);
                        }
                    }

                    if (tempCard.QrCode.Mini != null && !String.IsNullOrEmpty(tempCard.QrCode.Mini.Source))
                    {
                        // create folders just in case they dont already exist
                        Env.MakeFolderExist(tempCard.QrCode.Mini.ImageFolder(Env.ImagesFolder));

                        string TempQr = tempCard.QrCode.Mini.ImageFile(Env.ImagesFolder);
                        if (!System.IO.File.Exists(TempQr) || OverwriteImages)
                        {
                            Task<WebResponse> T4 = tempCard.QrCode.Mini.DownloadAsync(Env.ImagesFolder);
                            Task<WebResponse> C4 = T4.ContinueWith((Antecedant) =>
                            {
                                Log.Debug(String.Format("Downloaded QR Code (mini) {0} for {1} Version {2}",
                                    tempCard.QrCode.Mini.FileId, tempCard.CardTitle, tempCard.CardVersion.ToString()));
                                return Antecedant.Result;
                            });
                            downloadQueue.Add(C4);
                        }
                    }

                    // finally after everything resolve our core object into its normal
                    // object format - basically different than our interface format
                    Task.WaitAll(downloadQueue.ToArray());

                    // do a preliminary cast just so we can work with our result for
                    // viewing pursposes...
                    Base thisCard = ReplaceDownload(output);

                    if (downloadedElement == null)
                    {
                        Download.CompareOnPrimaryKey originalDownload = new Download.CompareOnPrimaryKey();
                        Download.CompareWithoutAction strictDownload = new Download.CompareWithoutAction();

                        // The candidate download is built from the stored record so it can be
                        // compared against the history read earlier.
                        Download download = new Download(thisCard.ShortCode, thisCard.CardVersion,
                            thisCard.CardId, DateTimeUtil.ToEpoch(thisCard.Audit.JsonCreated), Audit.CurrentUserVersion);
                        // With no history for this short code, the download counts as a first
                        // insert.
                        if (downloadsHistory.Count == 0)
                        {
                            thisCard.Audit.LastDownloadAction = HistoryAction.Inserted;
                        }
                        else
                        {
                            // Reset means a history row matches on the primary key but none
                            // matches when the action is left out of the comparison; every other
                            // case counts as Updated.
                            if (downloadsHistory.Contains(download, originalDownload) && !downloadsHistory.Contains(download, strictDownload))
                            {
                                thisCard.Audit.LastDownloadAction = HistoryAction.Reset;
                            }
                            else
                            {
                                thisCard.Audit.LastDownloadAction = HistoryAction.Updated;
                            }
                        }

                        // store the first of the card variants to our view data...
                        downloadedElement = thisCard;
                    }
                }

            }
            catch (KeyCodeException e)
            {
                Log.Debug(String.Format("{0} - {1}", e.Message, ShortCode), e);
            }

            return downloadedElement;
        }

        /// <summary>
        /// Rewrites the stored entry that links to this card so its preview becomes the freshly
        /// downloaded card.
        /// </summary>
        public void UpdateLinkedCardEx(Base LinkedTo)
        {
            using (Adapter a = Database.CardExLinked(LinkedTo.ShortCode))
            {
                // Does nothing when there is no linked entry, including a null reader.
                if (a.Reader == null || !a.Reader.Read())
                    return;

                CardEx ex = new CardEx(a);

                // update the card thats now linked to our updated/downloaded card
                for (int x = 0; x < ex.Links.Count; x++)
                {
                    // Every link with a matching short code is replaced, so duplicate links are
                    // all updated.
                    if(ex.Links[x].ShortCode == LinkedTo.ShortCode)
                        ex.Links[x] = LinkedTo;
                }

                // The stored IsPreview flag is reused, defaulting to false, so saving keeps the
                // entry's preview status.
                ex.Save(Database, SqlUtil.FieldBoolean(a.Reader["IsPreview"], false).Value);
                Log.Info(String.Format("Related Card {0} has been downloaded - updated Linked Card {1}", LinkedTo.ShortCode, ex.ShortCode));
            }
        }


        /// <summary>
        /// updates the history
        /// </summary>
        public void AddHistory(Base Card, HistoryAction DownloadAction)
        {
            // lets fetch the image for History refrence
            CardImage thumbnail = Card.CoverImageOrThumbnail;
            // Stays null when there is no usable thumbnail or it cannot be decoded; the history
            // row is still written without an image.
            string smallImage = null;

            if(thumbnail != null && !String.IsNullOrEmpty(thumbnail.Source)) {
                
                try
                {
                    // A stripped thumbnail is read from its saved file; otherwise Source is
                    // treated as base-64 image data.
                    var img = thumbnail.IsStripped
                        ? ImageUtil.FileToImage(thumbnail.ImageFile(Env.ImagesFolder))
                        : ImageUtil.Base64ToImage(thumbnail.Source);

                    if (img != null)
                        smallImage = ImageUtil.ImageToBase64ByDimension(img, CardImage.ThumbnailDimension);
                }
                catch (FormatException e)
                {
                    // Decode failures are logged as warnings and do not stop the history insert.
                    Log.Warn("String image source expected to be in base-64 format", e);
                }
                catch (NotSupportedException e)
                {
                    Log.Warn("String image source doesn't appear to be an image", e);
                }
            }

            Database.HistoryInsert(Env.DownloadsSource, Card, smallImage, DownloadAction);
        }
    }
}

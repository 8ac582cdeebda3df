/*
 * Removes a card's entry from the downloads table and records the removal in history. Delete reads
 * the stored JSON before deleting the row so the card can be returned, and AddHistory then writes
 * a history entry with a thumbnail when one can be made from the card's cover image.
 */
using System;
using Ralsalio.Card;
using Ralsalio.Card.Items;
using Ralsalio.Sql;
using NLog;

namespace Ralsalio.Actions
{
    public class DeleteDownloadAction
    {
        public DeleteDownloadAction(RalsalioDatabase Database, ScanIndex DownloadsIndex)
        {
            this.Database = Database;
            this.DownloadsIndex = DownloadsIndex;
        }

        private RalsalioDatabase Database { get; set; }
        private ScanIndex DownloadsIndex { get; set; }
        #region Logging
        private Logger Log = LogManager.GetCurrentClassLogger();
        #endregion

        /// <summary>
        /// Returns the first card parsed from the row's JSON deck, or null when there is no row or
        /// the deck is empty. The row is deleted in either case, after the reader has been
        /// disposed.
        /// </summary>
        public Base Delete(string ShortCode)
        {
            Base Card = null;
            using (Adapter Download = Database.Downloads(ShortCode))
            {
                if (Download.Reader != null && Download.Reader.Read())
                {
                    System.Collections.Generic.IList<Newtonsoft.Json.Linq.JObject> Deck = JsonUtil.ToJsonDeck(Download.Reader["Json"].FieldString());
                    foreach (Newtonsoft.Json.Linq.JObject Item in Deck)
                    {
                        Card = Base.JsonToCard(Item);
                        break;
                    }
                }
            }
            Database.DownloadsDelete(ShortCode);
            return Card;
        }

        public void AddHistory(Base Card, HistoryAction DownloadStatus)
        {
            // The history thumbnail comes from the cover image, or from the card's thumbnail when
            // that is what CoverImageOrThumbnail returns.
            CardImage Cover = Card.CoverImageOrThumbnail;
            string ThumbnailAsBase64 = null;
            if (Cover != null && !string.IsNullOrEmpty(Cover.Source))
            {
                try
                {
                    System.Windows.Media.Imaging.BitmapImage Image = null;
                    // Stripped images are loaded from their file under the images folder;
                    // otherwise the Source string holds the base-64 image data itself.
                    if (Cover.IsStripped)
                    {
                        Image = ImageUtil.FileToImage(Cover.ImageFile(Env.ImagesFolder));
                    }
                    else
                    {
                        Image = ImageUtil.Base64ToImage(Cover.Source);
                    }
                    if (Image != null)
                    {
                        // The image is scaled to the thumbnail dimension before being stored as
                        // base-64.
                        ThumbnailAsBase64 = ImageUtil.ImageToBase64ByDimension(Image, CardImage.ThumbnailDimension);
                    }
                }
                catch (FormatException Xception)
                {
                    Log.Warn("String image source expected to be in base-64 format", Xception);
                }
                catch (NotSupportedException Xception)
                {
                    Log.Warn("String image source doesn't appear to be an image", Xception);
                }
            }
            Database.HistoryInsert(Env.DownloadsSource, Card, ThumbnailAsBase64, DownloadStatus);
        }
    }
}

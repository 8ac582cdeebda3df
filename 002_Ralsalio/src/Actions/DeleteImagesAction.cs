/*
 * Deletes a card's image files from disk, but only once no non-stub instance of that card version
 * is left in the downloads or attachments index. TotalInstances counts the matching index records.
 * DeleteGrabbedImages stops at once if any remain; otherwise it clears the short code's preview
 * images and then the version's grabbed images. DeleteImages does the file work and also removes
 * the folder when it is left empty. The list overloads fold their per-item results into one
 * boolean. A false result means some delete failed, but the work always carries on past the
 * failure.
 */
namespace Ralsalio.Actions
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using NLog;
    using Lucene.Net.Index;
    using Lucene.Net.Search;
    using Newtonsoft.Json.Linq;
    using Quartz;

    using Ralsalio.Actions.Items;
    using Ralsalio.Card;
    using Ralsalio.Card.Items;
    using Ralsalio.Web;
    using Ralsalio.Sql;

    using Util = Ralsalio.Util;

    public class DeleteImagesAction
    {
        private ScanIndex DownloadsIndex { get; set; }
        private ScanIndex AttachmentsIndex { get; set; }
        private Logger Log = LogManager.GetCurrentClassLogger();

        #region Constructor

        public DeleteImagesAction(ScanIndex DownloadsIndex, ScanIndex AttachmentsIndex)
        {
            this.DownloadsIndex = DownloadsIndex;
            this.AttachmentsIndex = AttachmentsIndex;
        }

        #endregion

        /// <summary>
        /// Counts index records for a short code across both indexes. Each clause is MUST, so the
        /// filters are ANDed: with CardVersion 3 and IncludeStubs false, a record must match
        /// ShortCode, CardVersion "3" and Audit.IsStub "False". Two hits in downloads and one in
        /// attachments return 3.
        /// </summary>
        private int TotalInstances(string ShortCode, int? CardVersion, bool IncludeStubs)
        {
            int rc = 0;

            BooleanQuery Query = new BooleanQuery();

            Query.Add( // Bring all records with a shortcode field
                new TermQuery(new Term("ShortCode", ShortCode)),
                BooleanClause.Occur.MUST);
            if (CardVersion.HasValue)
            {
                Query.Add(new TermQuery(new Term("CardVersion", CardVersion.Value.ToString())), BooleanClause.Occur.MUST);
            }
            if (!IncludeStubs)
            {
                // Stubs are left out by matching the stored text "False", so a record whose
                // Audit.IsStub field is missing is not counted either.
                Query.Add(new TermQuery(new Term("Audit.IsStub", "False")), BooleanClause.Occur.MUST);
            }

            IList<Scanned> Scanned = DownloadsIndex.Cards(Query);
            rc += Scanned.Count;

            Scanned = AttachmentsIndex.Cards(Query);
            rc += Scanned.Count;

            return rc;
        }

        /// <summary>
        /// Path must exist, because the GetFiles call sits outside the try blocks. Returns false if
        /// any matching file or the emptied folder could not be deleted; each failure is caught and
        /// the loop goes on.
        /// </summary>
        public bool DeleteImages(
            string Path,
            string Filter
            )
        {
            bool rc = true;

            String[] ImageFiles = Directory.GetFiles(Path, Filter);

            foreach (string ImageFile in ImageFiles)
            {
                try
                {
                    System.IO.File.Delete(ImageFile);
                }
                catch (DirectoryNotFoundException)
                {
                    rc = false;
                }
                catch (IOException)
                {
                    rc = false;
                }
                catch (NotSupportedException)
                {
                    rc = false;
                }
                catch (UnauthorizedAccessException)
                {
                    rc = false;
                }
            }

            // This checks every file in the folder, not only those matching Filter, so a folder
            // that still holds other images is kept. Directory.Delete is not recursive, so a
            // folder that only has subfolders left throws IOException and yields false.
            if (Directory.GetFiles(Path).Length == 0)
            {
                try
                {
                    Directory.Delete(Path);
                }
                catch (DirectoryNotFoundException)
                {
                    rc = false;
                }
                catch (IOException)
                {
                    rc = false;
                }
                catch (NotSupportedException)
                {
                    rc = false;
                }
                catch (UnauthorizedAccessException)
                {
                    rc = false;
                }
            }

            return rc;
        }

        /// <summary>
        /// Nothing is deleted, and true is returned, while any non-stub instance of this exact
        /// version is still indexed.
        /// </summary>
        public bool DeleteGrabbedImages(string ShortCode, int CardVersion)
        {
            bool rc = true;

            if (TotalInstances(ShortCode, CardVersion, false) != 0)
                return rc;

            // The preview images are tried first and for the whole short code.
            rc = DeletePreviewImages(ShortCode) && rc;

            // Images sit in the card's folder "<ShortCode>_<serial>" (Base.SetImageMeta).
            String Folder = CardImage.ImageFolder(Env.ImagesFolder, String.Format("{0}_{1}", ShortCode, Audit.GenerateSerial(ShortCode)), false);
            // With no folder there is nothing grabbed to delete, so the result is only that of the
            // preview deletion.
            if (!Directory.Exists(Folder))
                return rc;

            // Grabbed image names start with the short code and version, for example "ABC_v3_*".
            rc = DeleteImages(
                Folder,
                String.Format("{0}_v{1}_*", ShortCode, CardVersion)) && rc;

            return rc;
        }

        /// <summary>
        /// Returns true for an empty list. Each call is placed before "&amp;&amp; rc" so it still
        /// runs after an earlier failure.
        /// </summary>
        public bool DeleteGrabbedImages(IList<Download> DeletedDownloads)
        {
            bool rc = true;

            foreach (Download Download in DeletedDownloads)
            {
                rc = DeleteGrabbedImages(Download.ShortCode, Download.CardVersion) && rc;
            }

            return rc;
        }

        public bool DeleteGrabbedImages(IList<Actions.Items.File> DeletedFiles)
        {
            bool rc = true;

            foreach (Actions.Items.File File in DeletedFiles)
            {
                rc = DeleteGrabbedImages(File.ShortCode, File.CardVersion) && rc;
            }

            return rc;
        }

        public bool DeleteGrabbedImages(IList<Attachment> DeletedAttachments)
        {
            bool rc = true;

            foreach (Attachment Attachment in DeletedAttachments)
            {
                rc = DeleteGrabbedImages(Attachment.ShortCode, Attachment.CardVersion) && rc;
            }

            return rc;
        }

        /// <summary>
        /// Passes true to ImageFolder where DeleteGrabbedImages passes false. The filter
        /// "&lt;ShortCode&gt;_*" (for "ABC", "ABC_*") matches every version's previews. A missing
        /// folder counts as success.
        /// </summary>
        public bool DeletePreviewImages(string ShortCode)
        {
            bool rc = true;

            // Called once a card is added (held in full) or a version of it is deleted: in either
            // case its preview images are no longer needed.
            String Folder = CardImage.ImageFolder(Env.ImagesFolder, String.Format("{0}_{1}", ShortCode, Audit.GenerateSerial(ShortCode)), true);
            if (!Directory.Exists(Folder))
                return rc;

            rc = DeleteImages(
                Folder,
                String.Format("{0}_*", ShortCode)) && rc;

            return rc;
        }

        /// <summary>
        /// Each item's previews are deleted whatever the earlier results were; an empty list gives
        /// true.
        /// </summary>
        public bool DeletePreviewImages(IList<Download> DeletedDownloads)
        {
            bool rc = true;

            foreach (Download Download in DeletedDownloads)
            {
                rc = DeletePreviewImages(Download.ShortCode) && rc;
            }

            return rc;
        }

        public bool DeletePreviewImages(IList<Actions.Items.File> DeletedFiles)
        {
            bool rc = true;

            foreach (Actions.Items.File File in DeletedFiles)
            {
                rc = DeletePreviewImages(File.ShortCode) && rc;
            }

            return rc;
        }

        public bool DeletePreviewImages(IList<Attachment> DeletedAttachments)
        {
            bool rc = true;

            foreach (Attachment Attachment in DeletedAttachments)
            {
                rc = DeletePreviewImages(Attachment.ShortCode) && rc;
            }

            return rc;
        }


    }
}

/*
 * Describes one image on a card and keeps a copy on disk under Root, then Preview or Grabbed, then
 * FolderId, then FileId. Download and DownloadAsync fetch bytes through Service, either as base-64
 * JPEG text or as a web response stream, and pass them to Save. Save first checks that the bytes
 * decode as a bitmap, then writes the file and, when asked, one resampled copy for each ImageSizes
 * preset. FolderId, FileId and IsPreview must be set before any of these calls, because they
 * choose the path. Related, Ad and ProductLink drive the link flags and the caption.
 */
using Ralsalio.Web;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Ralsalio.Card.Items
{
    public class CardImage
    {
        public string Source { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ProductLink { get; set; }
        public string LinkDisplay
        {
            get
            {
                // && binds tighter than ||, so an ad always gets this caption, and a null Title
                // gives "Open Card - ". A related image needs a non-blank Title, so Related set
                // with Title "Kitchen" gives "Open Card - Kitchen".
                if (IsAd || IsRelated && !string.IsNullOrWhiteSpace(Title))
                    return string.Format("Open Card - {0}", Title);

                // Otherwise the product link itself is the caption, and an empty link is turned
                // into null.
                if (string.IsNullOrEmpty(ProductLink))
                    return null;

                return ProductLink;
            }
        }

        public string Related { get; set; }
        public bool IsRelated
        {
            get
            {
                return !string.IsNullOrEmpty(Related);
            }
        }

        public string Ad { get; set; }
        public bool IsAd
        {
            get
            {
                return !string.IsNullOrEmpty(Ad);
            }
        }

        public bool IsLink
        {
            get 
            {
                // True when any of the three link sources is non-empty. This holds even when
                // LinkDisplay is null, as for a related image with a blank title and no product
                // link.
                return IsRelated || IsAd || !string.IsNullOrEmpty(ProductLink);
            }
        }

        public bool IsValid
        {
            get
            {
                // Only checks that Source is non-empty; whether the image can be fetched or
                // decoded is known only after Download or Save.
                return !string.IsNullOrEmpty(Source);
            }
        }

        public string FolderId { get; set; }
        public string FileId { get; set; }
        /// <summary>
        /// False after construction and set true by Save's quantise pass, even if every preset was
        /// skipped or failed.
        /// </summary>
        public bool IsQuantised { get; set; }
        public bool IsStripped { get; set; }
        /// <summary>
        /// Picks the Preview folder over Grabbed, and makes Save rewrite existing files even
        /// without Overwrite.
        /// </summary>
        public bool IsPreview { get; set; }
        public Orientation Orientation { get; set; }
        public string Checksum { get; set; }


        /// <summary>
        /// An image known only by its source, such as a thumbnail.
        /// </summary>
        public CardImage(string Source) :
            this(Source, null, null, null)
        {
        }

        /// <summary>
        /// An image with its links and title but no description, product link or checksum.
        /// </summary>
        public CardImage(string Source, string Related, string Ad, string Title) :
            this(Source, Related, Ad, Title, null, null, Orientation.Landscape, null)
        {
        }

        /// <summary>
        /// Defaults IsStripped to true.
        /// </summary>
        public CardImage(string Source, string Related, string Ad, string Title, string Description, string ProductLink, Orientation Orientation, string Checksum) :
            this(Source, Related, Ad, Title, Description, ProductLink, Orientation, Checksum, true)
        {
        }

        /// <summary>
        /// Copies content fields only. FolderId, FileId and IsPreview stay unset and IsQuantised is
        /// false, so set the path again before saving the copy.
        /// </summary>
        public CardImage(CardImage SourceCardImage) :
            this(SourceCardImage.Source, 
            SourceCardImage.Related,
            SourceCardImage.Ad,
            SourceCardImage.Title,
            SourceCardImage.Description,
            SourceCardImage.ProductLink,
            SourceCardImage.Orientation,
            SourceCardImage.Checksum, 
            SourceCardImage.IsStripped)
        {
        }


        private Logger Log = LogManager.GetCurrentClassLogger();
        public CardImage(string Source, string Related, string Ad, string Title, string Description, string ProductLink, Orientation Orientation, string Checksum, bool IsStripped)
        {
            this.Source = Source;
            this.Related = Related;
            this.Ad = Ad;
            this.Title = Title;
            this.Description = Description;
            this.ProductLink = ProductLink;
            this.Orientation = Orientation;
            this.Checksum = Checksum;
            IsQuantised = false;

            this.IsStripped = IsStripped;
        }

        public static string ImageFolder(string Root, string FolderId, bool IsPreview)
        {
            // With Root "D:\cards", FolderId "42" and IsPreview false this gives
            // "D:\cards\Grabbed\42". A null FolderId leaves the path ending in a backslash.
            return string.Format("{0}\\{1}\\{2}", Root, IsPreview ? PreviewImagesFolder : GrabbedImagesFolder, FolderId);
        }

        public static string ImageFile(string Root, string FolderId, string FileId, bool IsPreview)
        {
            // Adds FileId as the last segment, for example "D:\cards\Grabbed\42\7.jpg".
            return string.Format("{0}\\{1}", ImageFolder(Root, FolderId, IsPreview), FileId);
        }

        public string ImageFolder(string Root) { return ImageFolder(Root, FolderId, IsPreview); }
        public string ImageFile(string Root) { return ImageFile(Root, FolderId, FileId, IsPreview); }

        public bool Download(string Root, bool Overwrite, bool Quantise)
        {
            // An existing file ends the call with true before any fetch, so no quantised copies
            // are made on this path even when Quantise is set.
            if (!Overwrite && System.IO.File.Exists(ImageFile(Root)))
                return true;

            var JpegBase64 = Service.GetJpeg(Source);
            // Base-64 text that does not parse throws FormatException here, outside Save's catch,
            // so the exception reaches the caller.
            var JpegData = Convert.FromBase64String(JpegBase64);
            return Save(Root, JpegData, Overwrite, Quantise);
        }

        /// <summary>
        /// Fetches and writes the image as it is (overwriting, not quantised), e.g. a QR code whose
        /// caller has already decided that the file is to be written.
        /// </summary>
        public Task<WebResponse> DownloadAsync(string Root)
        {
            return DownloadAsync(Root, true, false, null);
        }

        public Task<WebResponse> DownloadAsync(string Root, bool Overwrite, bool Quantise, object AsyncState)
        {
            var STask = Service.GetAsync(Source, AsyncState);

            // The continuation runs when the request ends. Reading Antecedant.Result rethrows a
            // failed request, so the returned task faults.
            return STask.ContinueWith(
                (Antecedant) =>
                {
                    // Save function must take byte[]
                    using (var Stream = Antecedant.Result.GetResponseStream())
                    using (var MemoryStream = new MemoryStream())
                    {
                        Stream.CopyTo(MemoryStream);
                        // Save's true or false result is dropped, so bytes that are not an image
                        // still let the task complete normally.
                        Save(Root, MemoryStream.ToArray(), Overwrite, Quantise);
                    }
                    // The response is handed back after its stream has been read and closed.
                    return Antecedant.Result;
                });
        }

        // Size preset for quantised images
        public static IList<ImageSize> ImageSizes = new List<ImageSize>()
        {
            new ImageSize() { Title = "step1_600", MaxHeight = 600, SampleHeight = 620 },
            new ImageSize() { Title = "step2_480", MaxHeight = 480, SampleHeight = 490 },
        };

        public static double ThumbnailDimension = 100;

        /// <summary>
        /// Public, static and writable, so changing it moves the folder that every image's path
        /// resolves to.
        /// </summary>
        public static string PreviewImagesFolder = "Preview";
        public static string GrabbedImagesFolder = "Grabbed";
        public bool Save(string Root, byte[] Data, bool Overwrite, bool Quantise)
        {
            // Null and empty Root both throw; a whitespace-only Root passes both checks.
            if (Root == null)
                throw new ArgumentNullException("Root");

            if (string.IsNullOrEmpty(Root))
                throw new ArgumentException("Root path is empty");

            // Null data returns false before any path is built or any file is touched.
            if (Data == null)
                return false;

            var SaveFile = ImageFile(Root);

            BitmapImage SampleImage = null;
            try
            {
                // If the import fails, the data doesn't appear to be a valid image
                SampleImage = new BitmapImage();
                SampleImage.BeginInit();
                SampleImage.StreamSource = new MemoryStream(Data);
                SampleImage.EndInit();
            }
            catch (FormatException FEx)
            {
                Log.Warn("String image source expected to be in base-64 format", FEx);
                return false;
            }
            catch (NotSupportedException NSX)
            {
                Log.Warn("String image source doesn't appear to be an image", NSX);
                return false;
            }

            // The raw bytes are written only after they have decoded, and only if the file is
            // missing, this is a preview, or Overwrite is set.
            if (!System.IO.File.Exists(SaveFile) || IsPreview || Overwrite)
                System.IO.File.WriteAllBytes(SaveFile, Data);

            var SampleFrame = ImageUtil.ImageToFrame(SampleImage);
            // A null frame returns false, although the raw file may already have been written
            // above.
            if (SampleFrame == null)
                return false;

            if (Quantise)
            {
                foreach (var Size in ImageSizes)
                {
                    // Each preset's title is appended to the full file name, for example
                    // "D:\cards\Grabbed\42\7.jpg_step1_600".
                    var QuantisedFile = string.Format("{0}_{1}", SaveFile, Size.Title);

                    if (!System.IO.File.Exists(QuantisedFile) || IsPreview || Overwrite)
                    {
                        try
                        {
                            // Resamples from the decoded image to the preset's SampleHeight, which
                            // is 620 for step1_600, not to MaxHeight.
                            SampleFrame = ImageUtil.ImageToFrameByHeight(SampleImage, Size.SampleHeight);
                            ImageUtil.FrameToFile(SampleFrame, QuantisedFile);
                        }
                        catch (NotSupportedException NSex)
                        {
                            // Log but don't process - failure to quantise is not fatal
                            Log.DebugException(NSex.Message, NSex);
                        }
                    }
                }

                IsQuantised = true;
            }

            return true;
        }
    }
}

/*
 * Turns a card image into a WPF bitmap, either by decoding a source string held on the card or,
 * for stripped images, by loading a file under Root. Quantise chooses a size title first, then
 * branches on IsStripped, and only the file path uses that title. A missing source, a missing file
 * or a caught decoding error gives null.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using Ralsalio.Card;
using Ralsalio.Card.Items;
using NLog;

namespace Ralsalio.Controls.Helpers
{
    // Wrapper for CardImage to handle instances of being stripped or quantised
    public class CardImageSource
    {
        /// <summary>
        /// Folder passed to CardImage.ImageFile to build the path of a stripped image.
        /// </summary>
        public string Root { get; set; }

        public CardImage CardImage { get; set; }

        private Logger Log = LogManager.GetCurrentClassLogger();

        public CardImageSource( string Root, CardImage CardImage )
        {
            this.Root = Root;
            this.CardImage = CardImage;
        }

        public BitmapImage Quantise( double Height )
        {
            string Size = null;

            // Find the right size...
            if ( CardImage.IsQuantised )
            {
                // The smallest size tall enough wins: with MaxHeights 200, 400 and 800 and Height
                // 300, the 400 entry is picked; Height 900 matches none, leaving Size null for the
                // full original.
                var availableSizes = ( from x in CardImage.ImageSizes
                                       where x.MaxHeight >= Height
                                       orderby x.MaxHeight
                                       select x );

                if ( availableSizes.Count() > 0 )
                {
                    Size = availableSizes.First().Title;
                }
            }

            if ( !CardImage.IsStripped )
            {
                return QuantiseInline( Height, Size );
            }

            return QuantiseFile( Height, Size );
        }

        private BitmapImage QuantiseInline( double Height, string Size )
        {
            BitmapImage image = null;

            try
            {
                // A null or empty source returns null without logging.
                if ( string.IsNullOrEmpty( CardImage.Source ) )
                {
                    return null;
                }

                image = ImageUtil.Base64ToImage( CardImage.Source );
            }
            catch ( FormatException ex )
            {
                Log.Warn( "String image source expected to be in base-64 format", ex );
                Log.Warn( "Source: {0}", CardImage.Source );

                // The decode threw before assignment, so image is still null here.
                return image;
            }
            catch ( NotSupportedException ex )
            {
                Log.Warn( "String image source doesn't appear to be an image", ex );
                Log.Warn( "Source: {0}", CardImage.Source );

                return image;
            }

            return image;
        }

        private BitmapImage QuantiseFile( double Height, string Size )
        {
            string ImageFile = null;

            // If 'full' just use the original file
            if ( Size == null )
            {
                ImageFile = CardImage.ImageFile( Root );
            }
            else
            {
                // A size title of 400 turns base path X into X_400.
                ImageFile = string.Format( "{0}_{1}", CardImage.ImageFile( Root ), Size );
            }

            // A missing file returns null rather than reaching the loader.
            if ( !File.Exists( ImageFile ) )
            {
                return null;
            }

            var image = ImageUtil.FileToImage( ImageFile );

            return image;
        }
    }
}

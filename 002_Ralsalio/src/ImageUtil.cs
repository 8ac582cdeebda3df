/*
 * Loads images from files, streams, base64 text and GDI+ bitmaps into frozen WPF BitmapImages, and
 * resizes or pads them by drawing into a RenderTargetBitmap at 96 DPI. For example,
 * ImageToBase64ByDimension resizes through ImageToFrameByWidth or ImageToFrameByHeight, which both
 * call ImageToFrameByWidthAndHeight. FrameToImage then encodes the frame as JPEG into a
 * BitmapImage whose StreamSource stays open, so ImageToBase64 can read those bytes back.
 */
#region

using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ralsalio.Card.Items;
using NLog;

#endregion

namespace Ralsalio {
    public static class ImageUtil {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// A missing file returns null. OnLoad decodes the whole image inside EndInit, so the file
        /// stream can be disposed straight away and the file is not held open. Freezing lets the
        /// image be used from other threads.
        /// </summary>
        public static BitmapImage FileToImage(string File) {
            if (!System.IO.File.Exists(File)) {
                return null;
            }
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = new FileStream(File, FileMode.Open, FileAccess.Read);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.StreamSource.Dispose();
            if (image.CanFreeze) {
                image.Freeze();
            }
            return image;
        }

        /// <summary>
        /// The caller's stream is disposed here, so it cannot be used after this call.
        /// </summary>
        public static BitmapImage StreamToImage(Stream Stream) {
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = Stream;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.StreamSource.Dispose();
            if (image.CanFreeze) {
                image.Freeze();
            }
            return image;
        }

        public static BitmapImage Base64ToImage(string Base64String) {
            BitmapImage imageSource = null;
            byte[] imageBytes = Convert.FromBase64String(Base64String);
            imageSource = new BitmapImage();
            imageSource.BeginInit();
            imageSource.StreamSource = new MemoryStream(imageBytes);
            imageSource.CacheOption = BitmapCacheOption.OnLoad;
            imageSource.EndInit();
            imageSource.StreamSource.Dispose();
            if (imageSource.CanFreeze) {
                imageSource.Freeze();
            }
            return imageSource;
        }

        /// <summary>
        /// Reads the raw bytes of StreamSource from position 0. An image with no stream or an empty
        /// stream gives an empty string. Disposing the BinaryReader also closes the image's
        /// StreamSource.
        /// </summary>
        public static string ImageToBase64(BitmapImage BitmapImage) {
            string result = "";
            Stream stream = BitmapImage.StreamSource;
            byte[] bytes = null;
            if ((stream != null) && (stream.Length > 0)) {
                stream.Position = 0;
                using (var br = new BinaryReader(stream)) {
                    bytes = br.ReadBytes((int)stream.Length);
                }
            }
            if ((bytes != null) && (bytes.Length > 0)) {
                result = Convert.ToBase64String(bytes);
            }
            return result;
        }

        /// <summary>
        /// Scales the longer side to Dimension and keeps the aspect ratio. For example, 800x600
        /// with Dimension 200 becomes 200x150. The result is JPEG bytes as base64, or null when no
        /// image is given.
        /// </summary>
        public static string ImageToBase64ByDimension(BitmapImage BitmapImage, double Dimension) {
            string result = null;
            BitmapFrame frame = null;
            if (BitmapImage != null) {
                if (BitmapImage.Height > BitmapImage.Width) {
                    frame = ImageToFrameByHeight(BitmapImage, Dimension);
                } else {
                    frame = ImageToFrameByWidth(BitmapImage, Dimension);
                }
            }
            if (frame != null) {
                result = ImageToBase64(FrameToImage(frame));
            }
            return result;
        }

        public static BitmapFrame ImageToFrame(ImageSource Source) {
            return ImageToFrameByWidthAndHeight(Source, Source.Width, Source.Height);
        }

        public static BitmapFrame ImageToFrameByWidth(ImageSource Source, double Width) {
            // For example, a 800x600 source at width 400 gives height 300.
            double height = Source.Height * (Width / Source.Width);
            return ImageToFrameByWidthAndHeight(Source, Width, height);
        }

        public static BitmapFrame ImageToFrameByHeight(ImageSource Source, double Height) {
            double width = Source.Width * (Height / Source.Height);
            return ImageToFrameByWidthAndHeight(Source, width, Height);
        }

        public static BitmapFrame ImageToFrameByWidthAndHeight(ImageSource Source, double Width, double Height) {
            var boxOutline = new Rect(0, 0, Width, Height);
            var group = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);
            group.Children.Add(new ImageDrawing(Source, boxOutline));

            var target = new DrawingVisual();
            using (DrawingContext dc = target.RenderOpen()) {
                dc.DrawDrawing(group);
            }

            // The pixel size is truncated by the int casts, so a height of 150.7 gives a 150-pixel
            // bitmap. At 96 DPI one layout unit equals one pixel.
            var renderTarget = new RenderTargetBitmap((int)Width, (int)Height, 96, 96, PixelFormats.Default);
            renderTarget.Render(target);
            return BitmapFrame.Create(renderTarget);
        }

        /// <summary>
        /// The JPEG bytes are copied into a new MemoryStream that stays as the StreamSource and is
        /// never disposed here. That is what lets ImageToBase64 read this image later.
        /// </summary>
        public static BitmapImage FrameToImage(BitmapFrame Frame) {
            var encoder = new JpegBitmapEncoder();
            var jpegStream = new MemoryStream();
            encoder.Frames.Add(Frame);
            encoder.Save(jpegStream);
            var targetImage = new BitmapImage();
            targetImage.BeginInit();
            targetImage.StreamSource = new MemoryStream(jpegStream.ToArray());
            targetImage.CacheOption = BitmapCacheOption.OnLoad;
            targetImage.EndInit();
            jpegStream.Close();
            jpegStream.Dispose();
            if (targetImage.CanFreeze) {
                targetImage.Freeze();
            }
            return targetImage;
        }

        public static void FrameToFile(BitmapFrame Frame, string File) {
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(Frame);
            // FileMode.Create replaces any existing file at this path.
            using (FileStream fileStream = new FileStream(File, FileMode.Create)) {
                encoder.Save(fileStream);
            }
        }

        public static BitmapFrame Pad(ImageSource Source, double Width, double Height, System.Windows.Media.Brush BackgroundBrush) {
            // Each axis is tested on its own and scaled by the smaller canvas ratio. For example, a
            // 400x300 source padded to 200x200 gives a 200x150 image rectangle. A source that fits on
            // an axis fills that axis of the canvas.
            double scale = Math.Min(Width / Source.Width, Height / Source.Height);
            double imageWidth = (Source.Height > Height) ? Source.Width * scale : Width;
            double imageHeight = (Source.Width > Width) ? Source.Height * scale : Height;

            var outline = new Rect(0, 0, Width, Height);
            // Centres the image rectangle on the canvas. The 200x150 example is placed at (0, 25).
            var imageOutline = new Rect(Width / 2 - (imageWidth / 2), Height / 2 - (imageHeight / 2), imageWidth, imageHeight);

            var group = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);
            // The background rectangle is added first, so it is drawn under the image.
            group.Children.Add(new GeometryDrawing(BackgroundBrush, null, new RectangleGeometry(outline)));
            group.Children.Add(new ImageDrawing(Source, imageOutline));

            var target = new DrawingVisual();
            using (DrawingContext dc = target.RenderOpen()) {
                dc.DrawDrawing(group);
            }

            var renderTarget = new RenderTargetBitmap((int)Width, (int)Height, 96, 96, PixelFormats.Default);
            renderTarget.Render(target);
            return BitmapFrame.Create(renderTarget);
        }

        /// <summary>
        /// A portrait source gets a canvas with width and height swapped. For example, a 300x400
        /// source gives a 400x300 canvas: the scale is min(400/300, 300/400) = 0.75, the image
        /// width is 225 because the height of 400 is over 300, and the image height stays 300. The
        /// image is then centred at x = 87.5.
        /// </summary>
        public static BitmapFrame PadPortrait(ImageSource Source, System.Windows.Media.Brush BackgroundBrush) {
            if (Source.Height > Source.Width) {
                return Pad(Source, Source.Height, Source.Width, BackgroundBrush);
            }
            return Pad(Source, Source.Width, Source.Height, BackgroundBrush);
        }

        public static BitmapImage PngBitmapToImage(Bitmap Bitmap) {
            using (MemoryStream memory = new MemoryStream()) {
                Bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                // The position is reset so the decoder reads the PNG from its start. StreamToImage
                // disposes the stream, and the using block then disposes it again.
                memory.Position = 0;
                return StreamToImage(memory);
            }
        }

        private static Logger Log = LogManager.GetCurrentClassLogger();
    }
}

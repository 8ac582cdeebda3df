/*
 * Each property reads one embedded resource by its name under Ralsalio.Outlook.Resources and
 * returns a new Icon or Bitmap on every get, which the caller owns and may dispose. The icon
 * properties all read blank.ico and the bitmap properties all read blank.png.
 */
using System.Drawing;
using System.IO;

namespace Ralsalio.Outlook.Properties
{
    /// <summary>
    /// The add-in's images and icons (ribbon buttons, card types), read from the assembly's embedded files. All are blank
    /// placeholders.
    /// </summary>
    internal class Resources
    {
        private static Stream Open(string Name)
        {
            // GetManifestResourceStream returns null when no resource has that name.
            return typeof(Resources).Assembly.GetManifestResourceStream("Ralsalio.Outlook.Resources." + Name);
        }

        private static Icon BlankIcon()
        {
            using (Stream s = Open("blank.ico")) { return new Icon(s); }
        }

        private static Bitmap BlankImage()
        {
            // The bitmap is copied because a Bitmap read from a stream needs that stream open for
            // its lifetime; the copy outlives both using blocks.
            using (Stream s = Open("blank.png")) using (Bitmap b = new Bitmap(s)) { return new Bitmap(b); }
        }

        internal static Icon refresh
        {
            get { return BlankIcon(); }
        }

        internal static Icon ralsalio
        {
            get { return BlankIcon(); }
        }

        internal static Bitmap mycards
        {
            get { return BlankImage(); }
        }

        internal static Bitmap allcards
        {
            get { return BlankImage(); }
        }

        internal static Bitmap mysignnature
        {
            get { return BlankImage(); }
        }

        internal static Bitmap magnify
        {
            get { return BlankImage(); }
        }

        internal static Bitmap business_dir
        {
            get { return BlankImage(); }
        }

        internal static Bitmap listing24
        {
            get { return BlankImage(); }
        }

        internal static Bitmap business24
        {
            get { return BlankImage(); }
        }

        internal static Bitmap personal24
        {
            get { return BlankImage(); }
        }
    }
}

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
            return typeof(Resources).Assembly.GetManifestResourceStream("Ralsalio.Outlook.Resources." + Name);
        }

        internal static Icon refresh
        {
            get { using (Stream s = Open("blank.ico")) { return new Icon(s); } }
        }

        internal static Icon ralsalio
        {
            get { using (Stream s = Open("blank.ico")) { return new Icon(s); } }
        }

        internal static Bitmap mycards
        {
            get { using (Stream s = Open("blank.png")) using (Bitmap b = new Bitmap(s)) { return new Bitmap(b); } }
        }

        internal static Bitmap allcards
        {
            get { using (Stream s = Open("blank.png")) using (Bitmap b = new Bitmap(s)) { return new Bitmap(b); } }
        }

        internal static Bitmap mysignnature
        {
            get { using (Stream s = Open("blank.png")) using (Bitmap b = new Bitmap(s)) { return new Bitmap(b); } }
        }

        internal static Bitmap magnify
        {
            get { using (Stream s = Open("blank.png")) using (Bitmap b = new Bitmap(s)) { return new Bitmap(b); } }
        }

        internal static Bitmap business_dir
        {
            get { using (Stream s = Open("blank.png")) using (Bitmap b = new Bitmap(s)) { return new Bitmap(b); } }
        }

        internal static Bitmap listing24
        {
            get { using (Stream s = Open("blank.png")) using (Bitmap b = new Bitmap(s)) { return new Bitmap(b); } }
        }

        internal static Bitmap business24
        {
            get { using (Stream s = Open("blank.png")) using (Bitmap b = new Bitmap(s)) { return new Bitmap(b); } }
        }

        internal static Bitmap personal24
        {
            get { using (Stream s = Open("blank.png")) using (Bitmap b = new Bitmap(s)) { return new Bitmap(b); } }
        }
    }
}

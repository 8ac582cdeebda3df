using System;
using System.Collections.Generic;
using System.IO;
using NLog;

namespace Ralsalio.Outlook
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Mail and folder helpers of the ribbon, the form regions and the Synchronise window.
    /// </summary>
    public class Functions
    {
        private Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>Columns the card-contacts folder's table view shows besides Outlook's own.</summary>
        private static readonly string[] CardColumns = { "ShortCode", "Card Type" };

        /// <summary>
        /// A new mail with each stub file attached and the cover image of the same index (none for "") shown in the
        /// body; the stub files are deleted once attached.
        /// </summary>
        public void EmbedImageInNewMail(List<string> images, List<string> attachments)
        {
            Outlook.MailItem Mail = (Outlook.MailItem)Globals.ThisAddIn.Application.CreateItem(Outlook.OlItemType.olMailItem);
            string Body = "";

            for (int i = 0; i < attachments.Count; i++)
            {
                Mail.Attachments.Add(attachments[i], Outlook.OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                File.Delete(attachments[i]);

                if (i < images.Count && !string.IsNullOrEmpty(images[i]))
                {
                    Body += string.Format("<p><img src=\"{0}\"></p>", ContentId(Mail, images[i]));
                }
            }

            Mail.HTMLBody = string.Format("<html><body>{0}</body></html>", Body);
            Mail.Display(false);
        }

        /// <summary>
        /// Inserts the signature "&lt;name&gt; [Ralsalio].htm" of the signatures folder at the end of the mail being
        /// composed; its card files are attached and its images embedded.
        /// </summary>
        public void AttachHTML(string signatureName)
        {
            Outlook.Inspector Inspector = Globals.ThisAddIn.Application.ActiveInspector();
            Outlook.MailItem Mail = Inspector == null ? null : Inspector.CurrentItem as Outlook.MailItem;
            if (Mail == null)
            {
                return;
            }

            string Signature = string.Format(@"{0}\{1} [Ralsalio].htm", GlobalClass.SignatureFolder, signatureName);
            string FilesFolder = string.Format(@"{0}\{1} [Ralsalio]_files", GlobalClass.SignatureFolder, signatureName);
            string Html = BodyOf(File.ReadAllText(Signature));

            if (Directory.Exists(FilesFolder))
            {
                foreach (string FileName in Directory.GetFiles(FilesFolder))
                {
                    if (Path.GetExtension(FileName) == "." + Env.FileExtension)
                    {
                        Mail.Attachments.Add(FileName, Outlook.OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                    }
                    else
                    {
                        // an image of the signature, referred to by its path relative to the signatures folder
                        string Relative = string.Format("{0} [Ralsalio]_files/{1}", signatureName, Path.GetFileName(FileName));
                        string Cid = ContentId(Mail, FileName);
                        Html = Html.Replace(Relative, Cid).Replace(Uri.EscapeUriString(Relative), Cid).Replace(Relative.Replace('/', '\\'), Cid);
                    }
                }
            }

            string MailHtml = Mail.HTMLBody ?? "";
            int End = MailHtml.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
            Mail.HTMLBody = End < 0 ? MailHtml + Html : MailHtml.Insert(End, Html);
        }

        /// <summary>
        /// Attaches an image hidden in the mail and returns its "cid:" reference for the body.
        /// </summary>
        private static string ContentId(Outlook.MailItem Mail, string ImageFile)
        {
            string Id = Path.GetFileName(ImageFile);
            Outlook.Attachment Image = Mail.Attachments.Add(ImageFile, Outlook.OlAttachmentType.olByValue, 0, Id);
            Image.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001F", Id);
            return "cid:" + Id;
        }

        private static string BodyOf(string Html)
        {
            int Start = Html.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
            int End = Html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
            if (Start < 0 || End < 0)
            {
                return Html;
            }
            Start = Html.IndexOf('>', Start) + 1;
            return Html.Substring(Start, End - Start);
        }

        /// <summary>
        /// The "&lt;Ralsalio&gt; Contacts" folder below the default contacts folder, marked by the user-defined property
        /// Constants.MessageClassRalsalio; made when it is not there.
        /// </summary>
        public Outlook.Folder GetRalsalioRootFolder()
        {
            string Name = string.Format("{0} Contacts", Product.Ralsalio);
            Outlook.Folder Contacts = Globals.ThisAddIn.Application.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderContacts) as Outlook.Folder;

            foreach (Outlook.Folder Folder in Contacts.Folders)
            {
                if (Folder.Name == Name)
                {
                    return Folder;
                }
            }

            Outlook.Folder Root = Contacts.Folders.Add(Name, Outlook.OlDefaultFolders.olFolderContacts) as Outlook.Folder;
            Root.UserDefinedProperties.Add(Constants.MessageClassRalsalio, Outlook.OlUserPropertyType.olText);
            Log.Info(string.Format("Made the folder '{0}'", Root.FolderPath));
            return Root;
        }

        /// <summary>
        /// Shows the card columns in the card-contacts folder's table view.
        /// </summary>
        public void ChangeViewFieldForTableView()
        {
            Outlook.TableView View = GetRalsalioRootFolder().CurrentView as Outlook.TableView;
            if (View == null)
            {
                return;
            }

            foreach (string Column in CardColumns)
            {
                bool Shown = false;
                foreach (Outlook.ViewField Field in View.ViewFields)
                {
                    Shown = Shown || Field.ViewXMLSchemaName == Column;
                }
                if (!Shown)
                {
                    View.ViewFields.Add(Column);
                }
            }
            View.Save();
        }
    }
}

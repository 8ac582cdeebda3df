/*
 * Edits the card signatures in Outlook's signatures folder in a WebBrowser whose body is made
 * content-editable once each document loads. A hosted WPF chooser lists the signatures and a
 * hosted WPF toolbar drives ExecCommand calls on the document. GlobalClass.SItem holds the current
 * signature name, and the path helpers, save, image, card and removal actions all act on it.
 * Switching signatures saves the current one before navigating to the next. Attached cards are
 * stub files in the signature's files folder, tracked through the toolbar's _Attachment and
 * _CardRemove values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Ralsalio.Outlook.WPF;

namespace Ralsalio.Outlook.WinForms
{
    /// <summary>
    /// The signature editor: the card signatures "&lt;name&gt; [Ralsalio].htm" of Outlook's signatures folder, with their
    /// card file and card images in "&lt;name&gt; [Ralsalio]_files", edited in an HTML editor under the editor toolbar.
    /// </summary>
    public class Signature : Form
    {
        private NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        private GlobalErrorHandler erh = new GlobalErrorHandler();

        /// <summary>
        /// The chooser and toolbar are WPF controls, placed on the form through ElementHost.
        /// </summary>
        private WPF.ComboBox Chooser = new WPF.ComboBox();
        private EditorToolBar ToolBar = new EditorToolBar();
        private WebBrowser Editor = new WebBrowser();
        /// <summary>
        /// Holds the chooser's current index as text; it is handed only to the InsertRalsalioCard
        /// dialog.
        /// </summary>
        private string ItemIndex = "";

        public Signature()
        {
            Text = string.Format("{0} Signatures - {1}", Product.Ralsalio, Product.OutlookAddIn);
            Size = new Size(720, 520);

            Editor.Dock = DockStyle.Fill;
            // Editing can only be enabled after the asynchronous navigation finishes, hence the
            // handler rather than a call after Navigate.
            Editor.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(Editor_DocumentCompleted);

            // Right-to-left flow puts the first button added, Close, at the right edge, with Save
            // and New to its left.
            FlowLayoutPanel Buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            Buttons.Controls.Add(NewButton("Close", (s, e) => Close()));
            Buttons.Controls.Add(NewButton("Save", (s, e) => SaveSignature()));
            Buttons.Controls.Add(NewButton("New", (s, e) => NewSignature()));

            // Docking is laid out in reverse add order: the buttons take the bottom, the chooser
            // the top, the toolbar the strip below it, and the editor, added first, fills what
            // remains.
            Controls.Add(Editor);
            Controls.Add(new ElementHost { Dock = DockStyle.Top, Height = 34, Child = ToolBar });
            Controls.Add(new ElementHost { Dock = DockStyle.Top, Height = 30, Child = Chooser });
            Controls.Add(Buttons);

            // The order matters: SaveSignature still sees the old GlobalClass.SItem here, and only
            // OpenSignature switches it to the new name.
            Chooser.ItemNameChange += (s, e) => { SaveSignature(); OpenSignature(e.ComboBoxItemName); };
            Chooser.ItemIndexChange += (s, e) => ItemIndex = e.ComboBoxItemIndex.ToString();

            ToolBar.FontNameChange += (s, e) => Command("FontName", e.FontName);
            ToolBar.FontSizeChange += (s, e) => Command("FontSize", e.FontSize);
            ToolBar.BoldButtonClick += (s, e) => Command("Bold", null);
            ToolBar.ItalicButtonClick += (s, e) => Command("Italic", null);
            ToolBar.UnderlineButtonClick += (s, e) => Command("Underline", null);
            ToolBar.LeftButtonClick += (s, e) => Command("JustifyLeft", null);
            ToolBar.CenterButtonClick += (s, e) => Command("JustifyCenter", null);
            ToolBar.RightButtonClick += (s, e) => Command("JustifyRight", null);
            ToolBar.FillButtonClick += (s, e) => Command("JustifyFull", null);
            ToolBar.FontColorButtonClick += (s, e) => FontColor();
            // Passing true for the UI argument lets the browser show its own link dialog.
            ToolBar.HyperlinkButtonClick += (s, e) => Editor.Document.ExecCommand("CreateLink", true, null);
            ToolBar.ImageButtonClick += (s, e) => InsertImage();
            ToolBar.RalsalioImageButtonClick += (s, e) => new InsertRalsalioCard(GlobalClass.SItem, ItemIndex, ToolBar).ShowDialog(this);
            ToolBar.RalsalioCardButtonClick += (s, e) => AttachCard();
            ToolBar.RemoveButtonClick += (s, e) => RemoveCard();
            ToolBar.RemoveImageButtonClick += (s, e) => RemoveImage(e.ImageRemove);

            // With null, the first signature found is opened.
            Load += (s, e) => ListSignatures(null);
        }

        private static Button NewButton(string Text, EventHandler Click)
        {
            Button Button = new Button { Text = Text, Width = 80 };
            Button.Click += Click;
            return Button;
        }

        private string HtmPath(string Name) { return string.Format(@"{0}\{1} [Ralsalio].htm", GlobalClass.SignatureFolder, Name); }
        private string FilesFolder(string Name) { return string.Format(@"{0}\{1} [Ralsalio]_files", GlobalClass.SignatureFolder, Name); }

        /// <summary>Fills the chooser with the card signatures and opens Select (or the first).</summary>
        private void ListSignatures(string Select)
        {
            // Only files ending in " [Ralsalio].htm" are listed, and the marker is removed to get
            // the name. For example, "Work [Ralsalio].htm" becomes "Work". A missing folder gives
            // an empty list.
            GlobalClass.SignatureList = Directory.Exists(GlobalClass.SignatureFolder)
                ? Directory.GetFiles(GlobalClass.SignatureFolder, "* [Ralsalio].htm").Select(f => Path.GetFileNameWithoutExtension(f).Replace(" [Ralsalio]", "")).ToList()
                : new List<string>();
            Chooser.UpdateItemList();
            if (GlobalClass.SignatureList.Count > 0)
            {
                Chooser.SelectComboBoxItem(Select ?? GlobalClass.SignatureList[0]);
                OpenSignature(Select ?? GlobalClass.SignatureList[0]);
            }
            else
            {
                // With no signature, the toolbar is locked, so no command can run against an empty
                // editor.
                ToolBar.LockToolBar();
            }
        }

        private void OpenSignature(string Name)
        {
            // The name is set before Navigate, so the save and file helpers target this signature
            // from now on.
            GlobalClass.SItem = Name;
            ToolBar.UnlockToolBar();
            Editor.Navigate(HtmPath(Name));
        }

        private void Editor_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Publishes the loaded DOM through GlobalClass for use elsewhere.
            GlobalClass.doc = Editor.Document.DomDocument as mshtml.IHTMLDocument2;
            if (Editor.Document.Body != null)
            {
                Editor.Document.Body.SetAttribute("contentEditable", "true");
            }
        }

        private void NewSignature()
        {
            string Name = Microsoft.VisualBasic.Interaction.InputBox("Name of the new signature:", Text, "");
            // A cancelled input box returns an empty string, so nothing is created.
            if (string.IsNullOrWhiteSpace(Name))
            {
                return;
            }

            Directory.CreateDirectory(FilesFolder(Name));
            // An existing signature of the same name is overwritten with an empty body.
            File.WriteAllText(HtmPath(Name), "<html><body></body></html>");
            ListSignatures(Name);
        }

        /// <summary>Writes the edited signature back; images keep their path relative to the signatures folder.</summary>
        private void SaveSignature()
        {
            // Nothing is written before a signature is chosen and its document has loaded.
            if (string.IsNullOrEmpty(GlobalClass.SItem) || Editor.Document == null || Editor.Document.Body == null)
            {
                return;
            }

            string Html = Editor.Document.Body.InnerHtml ?? "";
            string Folder = new Uri(GlobalClass.SignatureFolder + "\\").AbsoluteUri;
            // Both the percent-escaped and the plain form of the folder's file URI are stripped,
            // so an image stored as <folder URI>Name [Ralsalio]_files/logo.png is saved as Name
            // [Ralsalio]_files/logo.png. Only the body is kept; the file gets a fresh html and
            // body wrapper.
            Html = Html.Replace(Folder, "").Replace(Uri.UnescapeDataString(Folder), "");
            File.WriteAllText(HtmPath(GlobalClass.SItem), string.Format("<html><body>{0}</body></html>", Html));
        }

        private void Command(string Name, object Value)
        {
            // False suppresses the browser's own UI; the value is passed on unchanged, e.g. a font
            // name or "#RRGGBB".
            Editor.Document.ExecCommand(Name, false, Value);
        }

        private void FontColor()
        {
            using (ColorDialog Dialog = new ColorDialog())
            {
                if (Dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Command("ForeColor", ColorTranslator.ToHtml(Dialog.Color));
                }
            }
        }

        private void InsertImage()
        {
            using (OpenFileDialog Dialog = new OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.gif;*.bmp" })
            {
                if (Dialog.ShowDialog(this) == DialogResult.OK)
                {
                    string Target = Path.Combine(FilesFolder(GlobalClass.SItem), Path.GetFileName(Dialog.FileName));
                    // The image is copied into the signature's files folder, overwriting a file of
                    // the same name, and inserted by its full path; SaveSignature later makes that
                    // path relative.
                    File.Copy(Dialog.FileName, Target, true);
                    Command("InsertImage", Target);
                }
            }
        }

        /// <summary>The signature's card: one of my cards as a stub file in the files folder, attached with the signature.</summary>
        private void AttachCard()
        {
            try
            {
                IList<string> Cards = WPF.Selection.ShowMyCards(System.Windows.Controls.SelectionMode.Single);
                // An empty selection means the picker was dismissed, so the current card stays
                // attached.
                if (Cards.Count == 0)
                {
                    return;
                }

                // Any earlier card file is deleted first, so the folder holds at most the one new
                // stub.
                RemoveCard();
                // The callback records the stub's file name and the card's ShortCode on the
                // toolbar before its menu is rebuilt.
                CardUtil.GenerateStubs(Cards, FilesFolder(GlobalClass.SItem), (Card, File) =>
                {
                    ToolBar._Attachment = Path.GetFileName(File);
                    ToolBar._CardRemove = Card.ShortCode;
                });
                ToolBar.CustomisingMenu();
            }
            catch (Exception ex)
            {
                Log.ErrorException(ex.ToString(), ex);
                // Errors are logged and shown; choosing Abort in the dialog ends the application.
                if (erh.ShowThreadExceptDialog(ex) == DialogResult.Abort)
                {
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        private void RemoveCard()
        {
            string Folder = FilesFolder(GlobalClass.SItem);
            if (Directory.Exists(Folder))
            {
                // Deletes every file with the card extension in the folder, not just the one
                // recorded on the toolbar.
                foreach (string Card in Directory.GetFiles(Folder, "*." + Env.FileExtension))
                {
                    File.Delete(Card);
                }
            }
            ToolBar._Attachment = null;
            ToolBar._CardRemove = null;
            ToolBar.CustomisingMenu();
        }

        private void RemoveImage(string ShortCode)
        {
            if (string.IsNullOrEmpty(ShortCode))
            {
                return;
            }

            // A card image is expected as "<ShortCode>.png" in the files folder; every img element
            // whose src ends with that name is removed from the document.
            string Image = Path.Combine(FilesFolder(GlobalClass.SItem), ShortCode + ".png");
            foreach (HtmlElement Element in Editor.Document.Images)
            {
                if (Element.GetAttribute("src").EndsWith(ShortCode + ".png"))
                {
                    Element.OuterHtml = string.Empty;
                }
            }
            if (File.Exists(Image))
            {
                File.Delete(Image);
            }
            ToolBar._Image = null;
            ToolBar._ImageRemove = null;
            ToolBar.CustomisingMenu();
        }
    }
}

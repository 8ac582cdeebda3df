/*
 * Shows the Outlook contacts that carry card data in a list, previews the stored card image of the
 * chosen one, and inserts that image into the HTML document held in GlobalClass.doc. Load calls
 * GetOutlookInfo, which fills listForListView from GlobalClass.CardListForImage after
 * UpdateCard.GetOutlookInfo runs, then builds one icon and one row per entry in the same order.
 * Selecting a row loads its preview through SizePictureBox. OK, Enter, a double-click on the list
 * and a double-click on the picture all call AddImage, which writes a thumbnail PNG, swaps it into
 * the document and closes the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Application = System.Windows.Forms.Application;



using Ralsalio.Controls;
using Ralsalio.Outlook.WPF;
using Ralsalio.Outlook.Properties;
using Ralsalio;
using Ralsalio.Outlook;
using Ralsalio.Card.Items;
using Ralsalio.Card;
using System.IO;
using System.Reflection;

namespace Ralsalio.Outlook.WinForms
{
    public partial class InsertRalsalioCard : System.Windows.Forms.Form
    {
        NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shows the error dialog when GetOutlookInfo fails; an Abort answer exits the application.
        /// </summary>
        GlobalErrorHandler erh;
        /// <summary>
        /// Folder name used only by Thumbnail to build the path the PNG is saved to.
        /// </summary>
        string itemname = "";
        string indexname = "";
        /// <summary>
        /// Row model: entry k becomes list row k and uses image k, so order must stay the same
        /// between both Load loops.
        /// </summary>
        List<InsertCard> listForListView;
        /// <summary>
        /// Set only by the three-argument constructor; AddImage reads and writes its _ImageRemove
        /// and _Image members.
        /// </summary>
        Ralsalio.Outlook.WPF.EditorToolBar EditorToolBar;
        
        /// <summary>
        /// Leaves itemname empty and EditorToolBar null, so only the list and preview are set up
        /// for AddImage's later use.
        /// </summary>
        public InsertRalsalioCard()
        {
            InitializeComponent();
            erh = new GlobalErrorHandler();
            listForListView = new List<InsertCard>();
            this.Text = string.Format("Add {0} Image - {1}", Product.Ralsalio, Product.OutlookAddIn);
        }
        
        public InsertRalsalioCard(string item, string index, Ralsalio.Outlook.WPF.EditorToolBar wpf)
        {
            InitializeComponent();
            erh = new GlobalErrorHandler();
            listForListView = new List<InsertCard>();
            itemname = item;
            indexname = index;
            EditorToolBar = wpf;
            this.Text = string.Format("Add {0} Image - {1}", Product.Ralsalio, Product.OutlookAddIn);
        }
        
        /// <summary>
        /// When no entries are found, the list view gets no columns or rows and no preview is
        /// loaded.
        /// </summary>
        private void InsertRalsalioCard_Load(object sender, EventArgs e)
        {
            GetOutlookInfo();
            ImageList il = new ImageList();

            if (listForListView.Count > 0)
            {
                // Initialize the images property.
                il.ImageSize = new Size(20, 20);
                
                for (int i = 0; i < listForListView.Count; i++)
                {
                    InsertCard ca = listForListView[i];

                    // Card types "1", "2" and "3" map to the listing, business and personal icons.
                    if (ca.CardType == "1")
                    {
                        Bitmap objImage1 = new Bitmap(Ralsalio.Outlook.Properties.Resources.listing24);
                        il.Images.Add(objImage1);
                        objImage1 = null;
                    }
                    else if (ca.CardType == "2")
                    {
                        Bitmap objImage2 = new Bitmap(Ralsalio.Outlook.Properties.Resources.business24);
                        il.Images.Add(objImage2);
                        objImage2 = null;
                    }
                    else if (ca.CardType == "3")
                    {
                        Bitmap objImage3 = new Bitmap(Ralsalio.Outlook.Properties.Resources.personal24);
                        il.Images.Add(objImage3);
                        objImage3 = null;
                    }

                    ca = null;
                }

                listView1.View = View.Details;
                listView1.LabelEdit = false;
                listView1.SmallImageList = il;

                listView1.GridLines = false;
                listView1.HideSelection = false;
                listView1.FullRowSelect = true;
                // Six columns: an icon column, three visible text columns, then Image Uri and
                // Short Code kept at width zero.
                listView1.Columns.Add("", 10, HorizontalAlignment.Left);
                listView1.Columns.Add("Filed As", 300, HorizontalAlignment.Left);
                listView1.Columns.Add("Full Name", 150, HorizontalAlignment.Left);
                listView1.Columns.Add("Company", 150, HorizontalAlignment.Left);
                listView1.Columns.Add("Image Uri", 0, HorizontalAlignment.Left);
                listView1.Columns.Add("Short Code", 0, HorizontalAlignment.Left);

                listView1.Items.Clear();

                for (int k = 0; k < listForListView.Count; k++)
				{
                    InsertCard ic = listForListView[k];
                    // Sub-item order is fixed: 1 FileAs, 2 FullName, 3 Company, 4 Uri, 5
                    // ShortCode, 6 CardVersion; the handlers read 5 and 6 by index, and 6 has no
                    // column, so it is never shown.
                    ListViewItem item = new ListViewItem("");
                    item.SubItems.Add(ic.FileAs);
                    item.SubItems.Add(ic.FullName);
                    item.SubItems.Add(ic.Company);
                    item.SubItems.Add(ic.Uri);
                    item.SubItems.Add(ic.ShortCode);
                    item.SubItems.Add(ic.CardVersion);
                    listView1.Items.Add(item);
                    listView1.Items[k].ImageIndex = k;
                    item = null;
                    ic = null;
                }

                listView1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
                // Auto-resizing sizes every column to its content, so the two hidden columns are
                // set back to zero afterwards.
                listView1.Columns[4].Width = 0;//hide image
                listView1.Columns[5].Width = 0;//hide shortcode

                //show first entry card image in pictureBox
                string sc = "";
                string vs = "";
                string img = "";

                // The first preview comes from the first entry with a non-empty Uri, not
                // necessarily the first row.
                for (int j = 0; j < listForListView.Count; j++)
                {
                    InsertCard ica = listForListView[j];
                    
                    if (!string.IsNullOrEmpty(ica.Uri))
                    {
                        sc = ica.ShortCode;
                        vs = ica.CardVersion;
                        img = ica.Uri;
                        break;
                     }
                    ica = null;
                }

                // Builds the image path from the short code and version; for short code "AB1" and
                // version "2" the third argument is "AB1_v2_0", and the second is "AB1_" followed
                // by its serial.
                string imagepath = CardImage.ImageFile(Env.ImagesFolder, string.Format("{0}_{1}", sc, Audit.GenerateSerial(sc)), string.Format("{0}_0", string.Format("{0}_v{1}", sc, vs)), false);

                if (System.IO.File.Exists(imagepath))
                {
                    Bitmap objBImage4 = new Bitmap(imagepath);

                    // The PictureBox holds a copy of the bitmap loaded from file; the preview
                    // appears only if that file exists.
                    Picture.Image = new Bitmap(objBImage4);
                    SizePictureBox(PicturePanel, Picture);
                    
                    objBImage4 = null;
                }
            }
            il = null;
        }

        /// <summary>
        /// Rebuilds listForListView from the shared contact collection and releases the Outlook COM
        /// objects once their values are copied.
        /// </summary>
        private void GetOutlookInfo()
        {
            try
            {
                listForListView.Clear();
                UpdateCard uc = new UpdateCard();
                uc.GetOutlookInfo("Image List");
                uc = null;

                foreach (var contact in GlobalClass.CardListForImage)
                {
                    Microsoft.Office.Interop.Outlook.UserProperty objUserPropertyCardType;
                    objUserPropertyCardType = contact.Value.UserProperties.Find("Card Type", System.Reflection.Missing.Value);
                    Microsoft.Office.Interop.Outlook.UserProperty objUserPropertyShortCode;
                    objUserPropertyShortCode = contact.Value.UserProperties.Find("ShortCode", System.Reflection.Missing.Value);
                    
                    Microsoft.Office.Interop.Outlook.UserProperty objUserPropertyCardVersion;
                    objUserPropertyCardVersion = contact.Value.UserProperties.Find("Card Version", System.Reflection.Missing.Value);

                    Microsoft.Office.Interop.Outlook.UserProperty objUserPropertyUri;
                    objUserPropertyUri = contact.Value.UserProperties.Find("Image Uri", System.Reflection.Missing.Value);

                    // Find returns null when a contact lacks one of these user properties; reading
                    // .Value then throws, the catch below handles it and the loop stops for the
                    // remaining contacts.
                    InsertCard insertCard = new InsertCard(contact.Value.FileAs, contact.Value.FullName, contact.Value.CompanyName, objUserPropertyCardType.Value.ToString(), objUserPropertyShortCode.Value.ToString(), objUserPropertyCardVersion.Value.ToString(), objUserPropertyUri.Value.ToString());
                    listForListView.Add(insertCard);

                    insertCard = null;

                    //release objUserProperty
                    if (objUserPropertyCardType != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(objUserPropertyCardType);
                        objUserPropertyCardType = null;
                    }

                    if (objUserPropertyShortCode != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(objUserPropertyShortCode);
                        objUserPropertyShortCode = null;
                    }

                    //release contact
                    if (contact.Value != null)
                    {
                        // The contact's values are already copied into InsertCard, so its COM
                        // reference can be released here.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(contact.Value);
                    }

                }

                // The shared collection is emptied and set to null once read, so it cannot feed a
                // second pass.
                GlobalClass.CardListForImage.Clear();
                GlobalClass.CardListForImage = null;
            }
            catch (Exception ex)
            {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dr = erh.ShowThreadExceptDialog(ex);
                if (dr == DialogResult.Abort)
                    Application.Exit();
            }
        }
        
        private void OKButton_Click(object sender, EventArgs e)
        {
            this.AddImage();
        }

        /// <summary>
        /// Saves a 200-pixel-high thumbnail of the card image as shortcode.png in the signature's
        /// files folder; the insertion later points at that file.
        /// </summary>
        private void Thumbnail(string imagePath, string shortcode)
        {
            //generate thumbnail for preview purposes
            string path2 = GlobalClass.SignatureFolder + "\\" + itemname + " [Ralsalio]_files\\" + shortcode + ".png";
            Bitmap originalImg;
            try
            {
                // Loading first checks the file is a readable image; on failure a message is shown
                // and no thumbnail is written.
                originalImg = new Bitmap(imagePath);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString(), Product.OutlookAddInR);
                return;
            }
            // Both branches give the same result: height is fixed at 200 and width keeps the
            // aspect ratio; a 400x300 image gives 266x200, and a 300x600 one gives 100x200.
            int thumbWidth = 0;
            int thumbHeight = 0;

            if(originalImg.Height > originalImg.Width)
            {
                double ratio = (double)originalImg.Width / (double)originalImg.Height;

                thumbHeight = 200;
                thumbWidth = (int)(thumbHeight * ratio);
            }
            else
            {
                double ratio = (double)originalImg.Width / (double)originalImg.Height;

                thumbHeight = 200;
                thumbWidth = (int)(thumbHeight * ratio);
            }


            try
            {
                using (System.Drawing.Image img = System.Drawing.Image.FromFile(imagePath))
                {
                    using (System.Drawing.Image thumb = img.GetThumbnailImage(thumbWidth, thumbHeight, null, IntPtr.Zero))
                    {
                        thumb.Save(path2);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString(), Product.OutlookAddInR);
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reads short code and version from hidden sub-items 5 and 6; if the image file is
        /// missing, the previous preview stays on screen.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                string imagepath = CardImage.ImageFile(Env.ImagesFolder, string.Format("{0}_{1}", listView1.SelectedItems[0].SubItems[5].Text, Audit.GenerateSerial(listView1.SelectedItems[0].SubItems[5].Text)), string.Format("{0}_0", string.Format("{0}_v{1}", listView1.SelectedItems[0].SubItems[5].Text, listView1.SelectedItems[0].SubItems[6].Text)), false);

                if (System.IO.File.Exists(imagepath))
                {
                    Bitmap objBImage3 = new Bitmap(imagepath);

                    Picture.Image = new Bitmap(objBImage3);
                    SizePictureBox(PicturePanel, Picture);
                    objBImage3 = null;
                }
            }
        }
        
        /// <summary>
        /// Resizes the panel so the docked, stretched picture keeps the image's aspect ratio at the
        /// box's current height, and shifts it to keep its centre.
        /// </summary>
        private void SizePictureBox(Panel Panel, PictureBox PictureBox)
        {
            if (PictureBox.Image != null)
            {
                // ratio is image height over box height; the zero check guards the divisions
                // below.
                double ratio = ((double)PictureBox.Image.Height) / ((double)PictureBox.Height);
                if (ratio != 0)
                {
                    int iheightest = PictureBox.Image.Height;
                    int iwidthest = PictureBox.Image.Width;

                    Point ptpos = Panel.Location;

                    int itopest = ptpos.X;

                    int iPanelest = Panel.Width;
                    int iPanelAdjust = (int)(PictureBox.Image.Width / ratio);

                    int diff = iPanelest - iPanelAdjust;

                    // Worked example: box 200 high, panel 200 wide, image 400x800 gives ratio 4,
                    // new width 100, diff 100, so the panel moves right by 50 and stays centred;
                    // because diff uses the current width, repeated calls keep the same centre.
                    Panel.Width = (int)(PictureBox.Image.Width / ratio);
                    Panel.Location = new Point(Panel.Location.X + (diff / 2), Panel.Location.Y);
                }
            }
        }

        /// <summary>
        /// Enter inserts the selected card, the same as OK.
        /// </summary>
        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Enter)
            {
               AddImage();
            }
        }

        private void listView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.AddImage();
        }

        /// <summary>
        /// The form closes whether or not a row is selected; with no selection nothing is inserted.
        /// </summary>
        private void AddImage()
        {
            if (listView1.SelectedItems.Count > 0)
            {

                string path1 = GlobalClass.SignatureFolder;
                string path2a = GlobalClass.SignatureFolder + "\\" + GlobalClass.SItem + " [Ralsalio]_files";

                // Deletes the PNG recorded by the previous insertion, named from _ImageRemove,
                // before the new thumbnail is written, and clears that name.
                if (Directory.Exists(path2a))
                {
                    DirectoryInfo di = new DirectoryInfo(path2a);

                    foreach (FileInfo file in di.GetFiles())
                    {
                        if (file.Name == EditorToolBar._ImageRemove + ".png")
                        {
                            file.Delete();
                            EditorToolBar._ImageRemove = "";
                            break;
                        }
                    }
                }

                {
                    
                    // Same path scheme as the preview, built from hidden sub-items 5 and 6 of the
                    // selected row.
                    string imagepath = CardImage.ImageFile(Env.ImagesFolder, string.Format("{0}_{1}", listView1.SelectedItems[0].SubItems[5].Text, Audit.GenerateSerial(listView1.SelectedItems[0].SubItems[5].Text)), string.Format("{0}_0", string.Format("{0}_v{1}", listView1.SelectedItems[0].SubItems[5].Text, listView1.SelectedItems[0].SubItems[6].Text)), false);
                    
                    this.Thumbnail(imagepath, listView1.SelectedItems[0].SubItems[5].Text);
                    GlobalClass.ShortCode = listView1.SelectedItems[0].SubItems[5].Text;
                    {
                        string path = GlobalClass.SignatureFolder + "\\" + GlobalClass.SItem + " [Ralsalio]_files\\" + GlobalClass.ShortCode + ".png";
                        {
                            string filesFolder = GlobalClass.SignatureFolder + "\\" + GlobalClass.SItem + " [Ralsalio]_files\\";

                            // Flags the toolbar that an image is being inserted and lets it
                            // rebuild its menu.
                            EditorToolBar._Image = "True";//image is being inserted, indicator for wpf
                            EditorToolBar.CustomisingMenu();

                            // Records this short code so the next insertion deletes this thumbnail
                            // file.
                            EditorToolBar._ImageRemove = GlobalClass.ShortCode;

                            // Removes the first document image whose HTML refers to the files
                            // folder, so one card image is replaced instead of being added beside
                            // it.
                            mshtml.IHTMLElementCollection collection = (mshtml.IHTMLElementCollection)GlobalClass.doc.images;
                            foreach (mshtml.IHTMLElement ie in collection)
                            {
                                if (ie.outerHTML.Contains(filesFolder))
                                {
                                    ie.outerHTML = string.Empty;
                                    break;
                                }
                            }

                            // MSHTML inserts the new thumbnail at the document's current
                            // selection.
                            GlobalClass.doc.execCommand("InsertImage", false, path);
                        }
                    }
                }
            }

            this.Close();
        }

        private void Picture_DoubleClick(object sender, EventArgs e)
        {
            this.AddImage();
        }


    }
}

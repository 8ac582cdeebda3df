/*
 * Shows a contact's Outlook categories as tags in a wrapping panel, lets the user remove a tag,
 * and sizes the tags and their host panel to fit. InitCategories fills the bound Tagging
 * collection from the contact's category string. Size_Changed then picks a tags-per-row count from
 * the panel width, and Calculate sets each tag's width and stores the row count in rowno.
 * TopPanelSizeChanged reads rowno to set the height of the Windows Forms host panel, so it must
 * run after Size_Changed. Removing a tag rewrites and saves the contact's categories, then repeats
 * the same sizing steps.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices;

using Microsoft.Office.Interop.Outlook;
using Ralsalio.Outlook.WPF;

namespace Ralsalio.Outlook.WPF
{
    /// <summary>
    /// Interaction logic for CategoryPanel.xaml
    /// </summary>
    public partial class CategoryPanel : UserControl
    {
        private NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Number of tag rows from the last Calculate run, which TopPanelSizeChanged turns into the
        /// host panel height. It keeps its old value while the panel has no width yet, because
        /// Calculate is not called then.
        /// </summary>
        public int rowno;
        GlobalErrorHandler erh = new GlobalErrorHandler();
        ContactItem contactItem;
        ObservableCollection<OutlookCategories> mTagging;
        /// <summary>
        /// Tags bound to ItemsControl by Init. It must be set before InitCategories runs, since
        /// that method clears it without a null check.
        /// </summary>
        public ObservableCollection<OutlookCategories> Tagging { get { return mTagging; } set { mTagging = value; } }
        private System.Windows.Forms.Panel mTopPanel;
        /// <summary>
        /// Windows Forms panel hosting this control, whose Height follows the row count. It is
        /// optional: every use is guarded by a null check.
        /// </summary>
        public System.Windows.Forms.Panel TopPanel { get { return mTopPanel; } set { mTopPanel = value; } }
        List<Border> CategoryList = new List<Border>();
     
        public CategoryPanel()
        {
            this.InitializeComponent();
        }
        public void Init(object sender, RoutedEventArgs e)
        {
            // Clearing ItemsSource first makes the ItemsControl rebind even when the same
            // collection instance is assigned again.
            ItemsControl.ItemsSource = null;
            ItemsControl.ItemsSource = Tagging;
        }

        //Allows contact property window categories reflect in the viewing of a contact card and vice versa.
        public void InitCategories(ContactItem contactItem)
        {
            // Kept so later edits act on this contact. The close handler replaces it with the
            // contact of the active inspector's form region.
            this.contactItem = contactItem;
            
            //Checks to see if card has categories
            if (contactItem.Categories != null)
            {
                //Resource paths for images
                string TagImage = (@"/Ralsalio.Outlook;component/Resources/tag.png");
                string XImage = (@"/Ralsalio.Outlook;component/Resources/x.png");

                string cats = contactItem.Categories;
                // Splits only on a comma followed by a space, the same separator the close handler
                // writes back; e.g. "Work, Family" gives "Work" and "Family".
                string[] words = System.Text.RegularExpressions.Regex.Split(cats, ", ");
              
                //Checks to see if categories in card match existing categories in Outlook
                Tagging.Clear();
                // Each category name is looked up in the session's master category list. The COM
                // references from these lookups are released as soon as they have been used.
                Microsoft.Office.Interop.Outlook.Categories LanCategories = Globals.ThisAddIn.Application.Session.Categories;
                UpdateCard color = new UpdateCard();
                for (int i = 0; i < words.Length; i++)
                {
                    string oCategory = words[i];
                    Microsoft.Office.Interop.Outlook.Category LanCategory = LanCategories[oCategory];
                    // A known category gets its Outlook colour converted for display and the
                    // OutlookTag type. An unknown name is still shown, fully transparent and typed
                    // ViewerTag, unless it is "Ralsalio", which stays hidden. A Ralsalio entry
                    // that is a defined Outlook category is shown by the first branch.
                    if (LanCategory != null)
                    {
                        //Show in card category that is matching Outlook
                        Tagging.Add(new OutlookCategories(TagImage, LanCategory.Name,XImage,color.ConvertColorCode(LanCategory.Color), "OutlookTag", "Visible", 0));
                        Marshal.ReleaseComObject(LanCategory);
                        LanCategory = null;

                    }
                    else if (oCategory != "Ralsalio")
                    {
                        //Show category in card although category is not matching Outlook.
                        Tagging.Add(new OutlookCategories(TagImage, oCategory, XImage,"#00FFFFFF","ViewerTag", "Visible", 0));
                    }

                }

                color = null;
                if (LanCategories != null)
                {
                    Marshal.ReleaseComObject(LanCategories);
                    LanCategories = null;
                }
                // Size_Changed must run first, because it sets rowno, which TopPanelSizeChanged
                // reads.
                Size_Changed();
                if (TopPanel != null)
                {
                    TopPanelSizeChanged();
                }
            }
            else if (contactItem.Categories == null)
            {
                //Clears categories in the card
                Tagging.Clear();
                if (TopPanel != null)
                {
                    // No categories means no rows, so the host panel collapses to zero height.
                    TopPanel.Height = 0;
                }
            }


        }

        //Resizes card parent container
        private void TopPanelSizeChanged()
        {
            // One row gives a height of 26 and more rows give 28 each, e.g. 3 rows give 84. Zero
            // rows give 0.
            if (rowno > 0)
            {
                if (rowno == 1)
                {
                    TopPanel.Height = 26 * rowno;
                }
                else if (rowno >= 2)
                {
                    TopPanel.Height = 28 * rowno;
                }
            }
            else
            {
                TopPanel.Height = 0;
            }
        }

        /// <summary>
        /// Picks how many tags go on one row: one more for every 150 pixels of panel width, from 1
        /// below 300 up to 13 at 1950 or more. For example, a width of 1000 falls in the 900 band
        /// and gives 6. Nothing is resized while the panel has no width yet.
        /// </summary>
        public void Size_Changed()
        {
            if (Tagging != null)
            {
                int count = Tagging.Count;
                // The WrapPanel is found by type under UsrCtrl, and its measured width drives the
                // layout.
                var wrapPanel = WpfUtil.FindByType(typeof(WrapPanel), UsrCtrl) as WrapPanel;
                if (wrapPanel.ActualWidth > 0)
                {
                    int padding = 7;
                    
                    if (wrapPanel.ActualWidth >= 1950)
                    {
                        int standardRowNumber = 13;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    else if (wrapPanel.ActualWidth >= 1800)
                    {
                        int standardRowNumber = 12;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    else if (wrapPanel.ActualWidth >= 1650)
                    {
                        int standardRowNumber = 11;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    else if (wrapPanel.ActualWidth >= 1500)
                    {
                        int standardRowNumber = 10;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    else if (wrapPanel.ActualWidth >= 1350)
                    {
                        int standardRowNumber = 9;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    
                    else if (wrapPanel.ActualWidth >= 1200)
                    {
                        int standardRowNumber = 8;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    else if (wrapPanel.ActualWidth >= 1050)
                    {
                        int standardRowNumber = 7;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    else if (wrapPanel.ActualWidth >= 900)
                    {
                        int standardRowNumber = 6;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    else if (wrapPanel.ActualWidth >= 750)
                    {
                        int standardRowNumber = 5;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    else if (wrapPanel.ActualWidth >= 600)
                    {
                        int standardRowNumber = 4;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    else if (wrapPanel.ActualWidth >= 450)
                    {
                        int standardRowNumber = 3;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    else if (wrapPanel.ActualWidth >= 300)
                    {
                        int standardRowNumber = 2;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    else if (wrapPanel.ActualWidth >= 150)
                    {
                        int standardRowNumber = 1;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }
                    //When all the tags in the user control needs to distribute in 1 per row.
                    else
                    {
                        // Below 150 pixels, one tag per row is still used, the same as in the band
                        // above.
                        int standardRowNumber = 1;
                        Calculate(count, standardRowNumber, (int)wrapPanel.ActualWidth, padding);
                    }

                }
                wrapPanel = null;
            }
        }

        //Calculation for resizing each tag
        private void Calculate(int count, int standardRowNumber, int actualWidth, int padding)
        {
            // Sets rowno and each tag's Width. Full rows split the width evenly among
            // standardRowNumber tags, and the last partial row splits it among its own tags. All
            // widths use integer division and then subtract padding.
            int localRowMark = 0;
            int multiplerMark = 0;
            // The first loop steps once per row start, so accLastRow ends as the row count rounded
            // up and multiplerMark as the number of rows before the last. E.g. 14 tags at 6 per
            // row visit 0, 6 and 12, giving 3 and 2. With no tags both stay 0.
            int accLastRow = 0;
            //Calculates row number
            for (int i = 0; i < count; i += standardRowNumber)
            {
                if (i != 0)
                {
                    multiplerMark++;
                }
                accLastRow++;
           }
                        
            //Output row length according to calculation above
            rowno = accLastRow;
            OutlookCategories cat;
            for (int i = 0; i < Tagging.Count; i++)
            {
                localRowMark++;
                    cat = Tagging[i];
                // With 14 tags, 6 per row and a width of 1000, the first 12 tags get 1000 / 6 - 7
                // = 159 and the last 2 get 1000 / 2 - 7 = 493. With fewer tags than one row holds,
                // e.g. 4, each gets 1000 / 4 - 7 = 243.
                if (count >= standardRowNumber)
                {
                    
                    // Tags left for the last row. When count is an exact multiple of the row size
                    // this equals a full row, so all widths match.
                    int lastRowndex = count - multiplerMark * standardRowNumber;
                    if (localRowMark <= multiplerMark * standardRowNumber)
                    {
                        if (actualWidth > 0)
                            cat.Width = (actualWidth / standardRowNumber) - padding;
                    }
                    else
                    {
                        if(actualWidth > 0)
                        cat.Width = (actualWidth / lastRowndex) - padding;
                    }
                }
                else
                {
                    if(actualWidth>0)
                    cat.Width = (actualWidth / count) - padding;
                }
                cat = null;
            }
        }


        //Removes tag from contact item
        private void CloseButtonImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Removes the clicked tag, then rewrites the contact's category string from the tags
            // that remain and saves it.
            if (sender is Image)
            {
                Image image = sender as Image;
                // The close image's Tag carries the tag text, and only the first tag with equal
                // text is removed.
                string deleteTagString = image.Tag.ToString();
                int i;
                OutlookCategories labelCats;
                for ( i = 0; i < Tagging.Count; i++)
                {
                    labelCats = Tagging[i];
                    if (labelCats.Text == deleteTagString)
                    {
                        Tagging.Remove(labelCats);
                        labelCats = null;
                        break;
                    }
                    else
                    {
                        labelCats = null;
                    }
                }
                
                image = null;

                // The contact is taken from the first non-null of the three form regions of the
                // active inspector. If none is set, the contact stored by InitCategories stays in
                // use.
                WindowFormRegionCollection windowFormRegionCollection = Globals.FormRegions[Globals.ThisAddIn.Application.ActiveInspector()];

                if (windowFormRegionCollection.FormRegion1 != null)
                {
                    contactItem = windowFormRegionCollection.FormRegion1.contactItem;
                }
                else if (windowFormRegionCollection.FormRegion2 != null)
                {
                    contactItem = windowFormRegionCollection.FormRegion2.contactItem;
                }
                else if (windowFormRegionCollection.FormRegion3 != null)
                {
                    contactItem = windowFormRegionCollection.FormRegion3.contactItem;
                }
                windowFormRegionCollection = null;
                string previousCategories = contactItem.Categories;
                // This is true when the saved categories held the hidden Ralsalio entry, the user
                // did not remove Ralsalio itself, and no remaining tag is Ralsalio. Without it,
                // the rewrite below would drop that entry.
                bool keepInternal = previousCategories != null
                    && System.Text.RegularExpressions.Regex.Split(previousCategories, ", ").Contains("Ralsalio")
                    && deleteTagString != "Ralsalio"
                    && !Tagging.Any(t => t.Text == "Ralsalio");
                // The string is rebuilt from empty so the first name gets no separator. E.g.
                // remaining tags A and B with keepInternal set give "A, B, Ralsalio", which moves
                // Ralsalio to the end.
                contactItem.Categories = "";
                for (int j = 0; j < Tagging.Count; j++)
                {
                    OutlookCategories labelCatsName = Tagging[j];
                    if (string.IsNullOrEmpty(contactItem.Categories))
                    {
                        contactItem.Categories = labelCatsName.Text;
                    }
                    else
                    {
                        contactItem.Categories = contactItem.Categories + ", " + labelCatsName.Text;
                    }
                    labelCatsName = null;
                }
                // The internal category is not shown as a tag, so it is carried over here.
                if (keepInternal)
                {
                    contactItem.Categories = string.IsNullOrEmpty(contactItem.Categories) ? "Ralsalio" : contactItem.Categories + ", Ralsalio";
                }
                // The new categories are written to the item before the tags are resized to the
                // smaller set.
                contactItem.Save();
                Size_Changed();

                if (TopPanel != null)
                {
                    TopPanelSizeChanged();
                }
            }
        }

        //Shows the close button of category tag
        private void DockPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Each tag's DockPanel holds its own CloseImage, so hovering shows only that tag's
            // close button.
            DockPanel dp = sender as DockPanel;
            Image image = WpfUtil.FindByName("CloseImage", dp) as Image;
          
            image.Visibility = Visibility.Visible;
        }
        private void DockPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            DockPanel dp = sender as DockPanel;
            Image image = WpfUtil.FindByName("CloseImage", dp) as Image;
           
            // Hidden, unlike Collapsed, keeps the image's layout space, so the tag does not reflow
            // when the pointer leaves.
            image.Visibility = Visibility.Hidden;
        }
    }
}

/*
 * Shows a real estate listing as a flow document inside a zoomable view and hides the parts that
 * don't apply to the current listing. Each time DataContext changes to a Base, Tidy puts back the
 * full set of document blocks and agent-name inlines captured on its first run. If the context is
 * a RealEstate, it then removes the sale, rent, auction, price, size and agent sections that have
 * no data. The zoom properties read and write ZoomControl's scale directly, and the zoom commands
 * go through a ZoomAndPanHelper built in the constructor.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Ralsalio.Card;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Interaction logic for RealEstateSummary.xaml
    /// </summary>
    public partial class RealEstateSummary : UserControl, IDynamicControl, IZoomable
    {
        #region private zoom and pan
        /// <summary>
        /// Needs the named XAML elements, so it can only be built after InitializeComponent;
        /// DecreaseZoom, IncreaseZoom and ZoomFit all delegate to it.
        /// </summary>
        private ZoomAndPanHelper ZoomAndPanHelper;
        #endregion
        /// <summary>
        /// Snapshot of Details' blocks taken on the first Tidy call, before anything has been
        /// removed; later calls rebuild the document from it.
        /// </summary>
        private List<Block> AllBlocks;
        /// <summary>
        /// Snapshot of AgentName's inlines, so AgentCover can come back after one listing removes
        /// it.
        /// </summary>
        private List<Inline> AllAgentNameInlines;
        #region public properties
        /// <summary>
        /// Always false; the control holds nothing editable.
        /// </summary>
        public bool Dirty
        {
            get
            {
                return false;
            }
        }
        #region IZoom properties
        public double Zoom
        {
            get
            {
                return ZoomControl.ContentScale;
            }
            set
            {
                ZoomControl.ContentScale = value;
            }
        }
        public double MinZoom
        {
            get
            {
                return ZoomControl.MinContentScale;
            }
            set
            {
                ZoomControl.MinContentScale = value;
            }
        }
        public double MaxZoom
        {
            get
            {
                return ZoomControl.MaxContentScale;
            }
            set
            {
                ZoomControl.MaxContentScale = value;
            }
        }
        /// <summary>
        /// Only stored here; CanZoomFit is its one reader in this class.
        /// </summary>
        public ZoomMode ZoomMode { get; set; }
        /// <summary>
        /// False while already in Fit mode, so fitting is offered only from another mode.
        /// </summary>
        public bool CanZoomFit
        {
            get { return ZoomMode != ZoomMode.Fit; }
        }
        #endregion
        #endregion

        public RealEstateSummary()
        {
            InitializeComponent();
            ZoomAndPanHelper = new ZoomAndPanHelper(this, ZoomControl, ZoomContent, DragZoomCanvas, DragZoomBorder);
        }
        #region IDynamicControl Methods
        /// <summary>
        /// Always reports ready, and the cleanup and reset handlers below do nothing.
        /// </summary>
        public bool DynamicControlReady()
        {
            return true;
        }
        public void DynamicControlCleanUp(IInputElement Target)
        {
        }
        public void DynamicControlReset(DependencyObject Target)
        {
        }
        #endregion

        #region IZoomControl Methods
        public void DecreaseZoom()
        {
            ZoomAndPanHelper.DecreaseZoom();
        }
        public void IncreaseZoom()
        {
            ZoomAndPanHelper.IncreaseZoom();
        }
        public void ZoomFit()
        {
            ZoomAndPanHelper.ZoomFit();
        }
        #endregion
        /// <summary>
        /// Remove control if not visible
        /// </summary>
        private void Tidy()
        {
            // Blocks are removed from the document rather than hidden; the full set is put back
            // at the start of each pass, so every DataContext starts from all blocks.
            if (AllBlocks == null)
            {
                // Tidy is the only code that removes blocks, so at this first call these lists
                // hold the full markup content.
                AllBlocks = new List<Block>(Details.Blocks);
                AllAgentNameInlines = new List<Inline>(AgentName.Inlines);
            }
            else
            {
                // Clearing before re-adding keeps the original block order and avoids adding
                // blocks twice.
                Details.Blocks.Clear();
                Details.Blocks.AddRange(AllBlocks);
                AgentName.Inlines.Clear();
                AgentName.Inlines.AddRange(AllAgentNameInlines);
            }
            // A Base that is not a RealEstate keeps the full, unpruned document.
            if (DataContext is RealEstate)
            {
                RealEstate realestate = DataContext as RealEstate;
                Business business = null;
                // business stays null if the link or card is missing or the card is not a
                // Business; each agent check below then removes its line.
                if (realestate.AgentLink != null
                    && realestate.AgentLink.Card != null)
                {
                    business = realestate.AgentLink.Card as Business;                    
                }
                if (!realestate.Property.IsForSale)
                {
                    Details.Blocks.Remove(ForSale);
                }
                // Price stays only for a sale with a positive price, and PricePoa only for a price
                // of exactly 0. So 250000 keeps Price and drops PricePoa, 0 does the reverse, and
                // a null price fails both tests and drops both.
                if (!realestate.Property.IsForSale
                    || !(realestate.Price.Sale.Price > 0 && realestate.Price.Sale.Price != null))
                {
                    Details.Blocks.Remove(Price);
                }
                if (!realestate.Property.IsForSale
                    || !(realestate.Price.Sale.Price == 0 && realestate.Price.Sale.Price != null))
                {
                    Details.Blocks.Remove(PricePoa);
                }
                if (!realestate.Property.IsForRent)
                {
                    Details.Blocks.Remove(ForRent);
                }
                // Same rule as the sale price, applied to the rent blocks.
                if (!realestate.Property.IsForRent
                    || !(realestate.Price.Rent.Price > 0 && realestate.Price.Rent.Price != null))
                {
                    Details.Blocks.Remove(Rent);
                }
                if (!realestate.Property.IsForRent
                    || !(realestate.Price.Rent.Price == 0 && realestate.Price.Rent.Price != null))
                {
                    Details.Blocks.Remove(RentPoa);
                }
                // Both auction blocks depend only on IsForAuction; there is no price test for
                // auctions.
                if (!realestate.Property.IsForAuction)
                {
                    Details.Blocks.Remove(ForAuction);
                }
                if (!realestate.Property.IsForAuction)
                {
                    Details.Blocks.Remove(Auction);
                }
                // Each size block is kept only for a positive value, so zero or null removes it.
                if (!(realestate.Land.BuildingSize > 0 && realestate.Land.BuildingSize != null))
                {
                    Details.Blocks.Remove(BuildingSize);
                }
                if (!(realestate.Land.LandSize > 0 && realestate.Land.LandSize != null))
                {
                    Details.Blocks.Remove(LandSize);
                }
                if (!(realestate.Land.TotalSize > 0 && realestate.Land.TotalSize != null))
                {
                    Details.Blocks.Remove(TotalSize);
                }

                // With no agent short code, the whole agent section is removed, whatever card is
                // linked.
                if (realestate.Agent.ShortCode == null)
                {
                    Details.Blocks.Remove(AgentHeading);
                    Details.Blocks.Remove(AgentName);
                    Details.Blocks.Remove(AgentPhone);
                    Details.Blocks.Remove(AgentMobile);
                    Details.Blocks.Remove(AgentEmail);
                    Details.Blocks.Remove(AgentWeb);                    
                } else
                {
                    if (business == null
                        || business.CoverImageOrThumbnail == null)
                    {
                        // AgentCover is an inline inside AgentName, so it is removed from
                        // AgentName's inlines rather than from the document's blocks.
                        AgentName.Inlines.Remove(AgentCover);
                    }
                    if (business == null
                        || string.IsNullOrEmpty(business.FullName))
                    {
                        Details.Blocks.Remove(AgentName);
                    }
                    if (business == null
                        || business.Phone1.IsEmpty)
                    {
                        Details.Blocks.Remove(AgentPhone);
                    }
                    if (business == null
                        || business.Mobile1.IsEmpty)
                    {
                        Details.Blocks.Remove(AgentMobile);
                    }
                    if (business == null
                        || string.IsNullOrEmpty(business.Email1))
                    {
                        Details.Blocks.Remove(AgentEmail);
                    }
                    if (business == null
                        || string.IsNullOrEmpty(business.Url))
                    {
                        Details.Blocks.Remove(AgentWeb);
                    }
                }                                      
            }
        }
        /// <summary>
        /// Hands the link's target and the current Base context to NetUtil.RedirectUrl; a click
        /// with no Base context does nothing.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink
                && DataContext is Base)
            {
                Hyperlink link = (Hyperlink)sender;

                NetUtil.RedirectUrl(DataContext as Base, link.NavigateUri.ToString(), false);
            }
        }

        private void Email_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Hyperlink)
            {
                Hyperlink link = (Hyperlink)sender;

                string email = link.NavigateUri.ToString();

                // A bare address gets the mailto: scheme added in front; an address that already
                // contains it is passed on as it is.
                if (!email.Contains("mailto:"))
                {
                    email = string.Format("{0}{1}", "mailto:", email);
                }

                NetUtil.Email(email);
            }
        }

        /// <summary>
        /// Tidy runs only when the new context is a Base. A change to null or to another type
        /// leaves the document as it was last pruned.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is Base)
            {
                Tidy();
            }
        }
    }
}

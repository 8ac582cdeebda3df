/*
 * Ties three Outlook form regions to card contacts of three message classes and fills each one
 * with the card behind the contact. Each nested factory builds its region's manifest once and
 * gives Outlook a new region on request. On load, FormRegion1 and FormRegion3 keep the open item
 * as a contact and run LoadRegion. LoadRegion resets the tag list and sets up the card control.
 * Only for a contact item does it then hook the Write event, wrap the item in OutlookData, look up
 * the card through FormRegionCard.Of, and show its categories and flag state. Any exception is
 * logged and reported in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Ralsalio.Outlook
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Tools = Microsoft.Office.Tools.Outlook;

    /// <summary>
    /// The card of a card contact: the card of its "Card Num" in the cards index.
    /// </summary>
    internal static class FormRegionCard
    {
        /// <summary>
        /// Returns null when the contact has no "Card Num" property or the property holds no value.
        /// Otherwise it opens the cards index in Env.CardsIndexFolder for this single lookup.
        /// </summary>
        public static Ralsalio.Card.Base Of(Outlook.ContactItem Contact)
        {
            // Find gives null when the contact has no user property of that name, and the next
            // check turns that into a null card.
            Outlook.UserProperty CardNum = Contact.UserProperties.Find("Card Num");
            if (CardNum == null || CardNum.Value == null)
            {
                return null;
            }

            // The using block disposes the index even if Open or the lookup throws. On success,
            // Close runs first and the card is returned after it.
            using (CardsIndex Index = new CardsIndex())
            {
                Index.Open(Env.CardsIndexFolder);
                // The lookup key is the property's value as text; a stored number 42 is looked up
                // as "42".
                Ralsalio.Card.Base Card = Index.Card(CardNum.Value.ToString());
                Index.Close();
                return Card;
            }
        }
    }

    partial class FormRegion1
    {
        /// <summary>
        /// Passes the VSTO factory and Outlook's form region to the base class before the designer
        /// parts are built.
        /// </summary>
        public FormRegion1(Outlook.FormRegion formRegion)
            : base(Globals.Factory, formRegion)
        {
            this.InitializeComponent();
        }

        private void FormRegion1_Load(object sender, EventArgs e)
        {
            // Any item other than a contact item gives null here, and LoadRegion then stops after
            // setting up the card control.
            contactItem = this.OutlookItem as Outlook.ContactItem;
            LoadRegion();
        }

        /// <summary>
        /// Shows the contact's card, its category tags and its follow-up flag, and starts the tag colour timer.
        /// </summary>
        private void LoadRegion()
        {
            // The tag list and tag collection are replaced and the card control is set up first.
            // That way, a region opened on a non-contact item still has a ready, empty card
            // control.
            try
            {
                categoryList = new List<System.Windows.Controls.Label>();
                CategoryControl.Tagging = new ObservableCollection<OutlookCategories>();
                CategoryControl.TopPanel = TopPanel;
                SetupCardControl();

                if (contactItem == null)
                {
                    // Leaving here means no Write handler is hooked and no card is shown.
                    return;
                }

                ((Outlook.ItemEvents_10_Event)contactItem).Write += new Outlook.ItemEvents_10_WriteEventHandler(ContactItem_Write);
                OutlookData = new Ralsalio.Card.Auxiliary.Outlook(contactItem);
                // When no card is found, Card and ShortCode keep their earlier values. Only a
                // found card goes into the card control's view model, and a DataContext that is
                // not a CardControlViewModel makes the cast throw into the catch below.
                Card = FormRegionCard.Of(contactItem);
                if (Card != null)
                {
                    ShortCode = Card.ShortCode;
                    ((Ralsalio.Controls.CardControlViewModel)CardControl.DataContext).Card = Card;
                }

                AddCategories();
                // The flag is shown or cleared on every load, so the region follows the contact's
                // current follow-up state.
                if (contactItem.IsMarkedAsTask)
                {
                    AddFlags();
                }
                else
                {
                    RemoveFlags();
                }
                // Sizing and the colour timer run only after the categories and flags are in
                // place.
                CategorySizeChanged();
                Initial_Timer();
            }
            catch (Exception ex)
            {
                Log.ErrorException(ex.ToString(), ex);
                // Abort ends the application through Application.Exit. Any other answer leaves the
                // region as far as it got.
                DialogResult result = erh.ShowThreadExceptDialog(ex);
                if (result == DialogResult.Abort)
                    System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Registers the region for card contacts of this class; Outlook makes the region for each inspector of one.
        /// </summary>
        [Tools.FormRegionMessageClass("IPM.Contact.Ralsalio.BusinessCard")]
        [Tools.FormRegionName("Ralsalio.Outlook.FormRegion1")]
        public partial class FormRegion1Factory : Tools.IFormRegionFactory
        {
            /// <summary>
            /// Built once per factory and returned by every read of Manifest.
            /// </summary>
            private Tools.FormRegionManifest _Manifest;

            public FormRegion1Factory()
            {
                // The VSTO factory creates an empty manifest, and the region's InitializeManifest
                // then fills it.
                this._Manifest = Globals.Factory.CreateFormRegionManifest();
                FormRegion1.InitializeManifest(this._Manifest, Globals.Factory);
            }

            public Tools.FormRegionManifest Manifest
            {
                get { return this._Manifest; }
            }

            public Tools.IFormRegion CreateFormRegion(Outlook.FormRegion formRegion)
            {
                // Each call makes a new region, so no region state is shared between open
                // contacts.
                return new FormRegion1(formRegion);
            }
        }
    }

    partial class FormRegion2
    {
        /// <summary>
        /// Shows the contact's card, its category tags and its follow-up flag, and starts the tag colour timer.
        /// </summary>
        private void LoadRegion()
        {
            // Same steps and order as in FormRegion1: without a contact item, only the card
            // control is set up.
            try
            {
                categoryList = new List<System.Windows.Controls.Label>();
                CategoryControl.Tagging = new ObservableCollection<OutlookCategories>();
                CategoryControl.TopPanel = TopPanel;
                SetupCardControl();

                if (contactItem == null)
                {
                    return;
                }

                ((Outlook.ItemEvents_10_Event)contactItem).Write += new Outlook.ItemEvents_10_WriteEventHandler(ContactItem_Write);
                OutlookData = new Ralsalio.Card.Auxiliary.Outlook(contactItem);
                // The card comes from the same "Card Num" lookup, and a missing card leaves the
                // card control as it was.
                Card = FormRegionCard.Of(contactItem);
                if (Card != null)
                {
                    ShortCode = Card.ShortCode;
                    ((Ralsalio.Controls.CardControlViewModel)CardControl.DataContext).Card = Card;
                }

                AddCategories();
                if (contactItem.IsMarkedAsTask)
                {
                    AddFlags();
                }
                else
                {
                    RemoveFlags();
                }
                CategorySizeChanged();
                Initial_Timer();
            }
            catch (Exception ex)
            {
                Log.ErrorException(ex.ToString(), ex);
                // As in FormRegion1, Abort ends the application and any other answer keeps the
                // region open.
                DialogResult result = erh.ShowThreadExceptDialog(ex);
                if (result == DialogResult.Abort)
                    System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Registers the region for card contacts of this class; Outlook makes the region for each inspector of one.
        /// </summary>
        [Tools.FormRegionMessageClass("IPM.Contact.Ralsalio.ListCard")]
        [Tools.FormRegionName("Ralsalio.Outlook.FormRegion2")]
        public partial class FormRegion2Factory : Tools.IFormRegionFactory
        {
            private Tools.FormRegionManifest _Manifest;

            public FormRegion2Factory()
            {
                this._Manifest = Globals.Factory.CreateFormRegionManifest();
                // Filled by FormRegion2's own InitializeManifest, so this manifest describes only
                // this region.
                FormRegion2.InitializeManifest(this._Manifest, Globals.Factory);
            }

            public Tools.FormRegionManifest Manifest
            {
                get { return this._Manifest; }
            }

            public Tools.IFormRegion CreateFormRegion(Outlook.FormRegion formRegion)
            {
                // Unlike the other two factories, this one passes Globals.Factory to the region's
                // constructor itself.
                return new FormRegion2(Globals.Factory, formRegion);
            }
        }
    }

    partial class FormRegion3
    {
        public FormRegion3(Outlook.FormRegion formRegion)
            : base(Globals.Factory, formRegion)
        {
            // The shared logger and error handler are taken from GlobalClass before the designer
            // parts are built, so LoadRegion's catch block can use them.
            Log = GlobalClass.Log;
            erh = GlobalClass.ErrorHandler;
            functions = new Functions();
            this.InitializeComponent();
        }

        private void FormRegion3_Load(object sender, EventArgs e)
        {
            // A non-contact item gives null, and LoadRegion then returns after setting up the card
            // control.
            contactItem = this.OutlookItem as Outlook.ContactItem;
            LoadRegion();
        }

        /// <summary>
        /// Shows the contact's card, its category tags and its follow-up flag, and starts the tag colour timer.
        /// </summary>
        private void LoadRegion()
        {
            try
            {
                categoryList = new List<System.Windows.Controls.Label>();
                CategoryControl.Tagging = new ObservableCollection<OutlookCategories>();
                CategoryControl.TopPanel = TopPanel;
                SetupCardControl();

                if (contactItem == null)
                {
                    return;
                }

                ((Outlook.ItemEvents_10_Event)contactItem).Write += new Outlook.ItemEvents_10_WriteEventHandler(ContactItem_Write);
                OutlookData = new Ralsalio.Card.Auxiliary.Outlook(contactItem);
                // Same lookup as the other regions; the card is null when the contact carries no
                // usable "Card Num".
                Card = FormRegionCard.Of(contactItem);
                if (Card != null)
                {
                    ShortCode = Card.ShortCode;
                    ((Ralsalio.Controls.CardControlViewModel)CardControl.DataContext).Card = Card;
                }

                AddCategories();
                if (contactItem.IsMarkedAsTask)
                {
                    AddFlags();
                }
                else
                {
                    RemoveFlags();
                }
                CategorySizeChanged();
                // The timer starts last, after the categories, flags and sizing are done.
                Initial_Timer();
            }
            catch (Exception ex)
            {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult result = erh.ShowThreadExceptDialog(ex);
                if (result == DialogResult.Abort)
                    System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Registers the region for card contacts of this class; Outlook makes the region for each inspector of one.
        /// </summary>
        [Tools.FormRegionMessageClass("IPM.Contact.Ralsalio.PersonalCard")]
        [Tools.FormRegionName("Ralsalio.Outlook.FormRegion3")]
        public partial class FormRegion3Factory : Tools.IFormRegionFactory
        {
            private Tools.FormRegionManifest _Manifest;

            public FormRegion3Factory()
            {
                this._Manifest = Globals.Factory.CreateFormRegionManifest();
                // The manifest is built once here and shared by every region this factory creates.
                FormRegion3.InitializeManifest(this._Manifest, Globals.Factory);
            }

            public Tools.FormRegionManifest Manifest
            {
                get { return this._Manifest; }
            }

            public Tools.IFormRegion CreateFormRegion(Outlook.FormRegion formRegion)
            {
                // Called for each form region Outlook asks for; every call makes a new
                // FormRegion3.
                return new FormRegion3(formRegion);
            }
        }
    }
}

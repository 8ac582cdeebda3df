/*
 * Builds an adjoining Outlook form region for contact items that hosts three WPF controls inside
 * WinForms ElementHosts: a category tag strip at the top, a task and flag summary strip, and a
 * card view that fills the remaining space. The write handler reloads the categories from the
 * contact, then either rebuilds the task summary or clears it, depending on whether the contact is
 * marked as a task. A one-second timer, marshalled to the UI thread, keeps recolouring the
 * category tags from the session's category list. When the region closes, pending card edits are
 * committed and saved, the contact COM object is released, the timer is torn down and the hosts
 * are disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools;
using Microsoft.Win32;
using NLog;
using outlook = Microsoft.Office.Interop.Outlook;
using MvvmFoundation.Wpf;
using Quartz;

namespace Ralsalio.Outlook
{
    [ToolboxItem(false)]
    internal partial class FormRegion3 : Microsoft.Office.Tools.Outlook.FormRegionBase
    {
        /// <summary>
        /// Live COM reference to the contact; the close handler releases it with
        /// Marshal.ReleaseComObject and then nulls it.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.ContactItem contactItem;
        /// <summary>
        /// Created by Initial_Timer and destroyed by Finish_Timer; while it is null, timer ticks do
        /// nothing.
        /// </summary>
        private System.Timers.Timer TimerForInspector;

        // card object
        private Ralsalio.Card.Base Card;
        private string ShortCode;

        // active category tag list
        private List<System.Windows.Controls.Label> categoryList;

        /// <summary>
        /// Read back from CardElementHost.Child in SetupCardControl; the close handler dereferences
        /// it whenever Card and Card.Meta are set, so SetupCardControl must have run by then.
        /// </summary>
        private Ralsalio.Outlook.WPF.CardControl CardControl;
        private Logger Log;
        private GlobalErrorHandler erh;
        private Functions functions;
        private Ralsalio.Card.Auxiliary.Outlook mOutlookData;
        private System.ComponentModel.IContainer components;

        public Ralsalio.Card.Auxiliary.Outlook OutlookData
        {
            get { return mOutlookData; }
            set { mOutlookData = value; }
        }

        /// <summary>
        /// Cancel is never changed, so the write always proceeds; any exception is logged and shown
        /// in a dialog, and choosing Abort exits the application.
        /// </summary>
        private void ContactItem_Write(ref bool Cancel)
        {
            try
            {
                if (contactItem != null)
                {
                    AddCategories();
                    // A flagged contact gets its summary rebuilt and an unflagged one has it
                    // cleared, so the strip follows the flag state at every save.
                    if (contactItem.IsMarkedAsTask == false)
                    {
                        RemoveFlags();
                    }
                    else
                    {
                        AddFlags();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dr = erh.ShowThreadExceptDialog(ex);
                if (dr == DialogResult.Abort) System.Windows.Forms.Application.Exit();
            }
        }


        /// <summary>
        /// Disables the timer for the duration of the pass and re-enables it at the end, so ticks
        /// do not queue up while the tags are being recoloured.
        /// </summary>
        public void ChangeCategoryColor()
        {
            if (TimerForInspector != null)
            {
                TimerForInspector.Enabled = false;
            }
            if (CategoryControl != null)
            {
                UpdateCard updateCard = new UpdateCard();
                Categories categories = Globals.ThisAddIn.Application.Session.Categories;
                try
                {
                    // Each tag's text is used as a category name in the session list, and the tag
                    // takes that category's colour when the lookup returns one.
                    if (CategoryControl.Tagging != null && CategoryControl.Tagging.Count > 0)
                    {
                        for (int i = 0; i < CategoryControl.Tagging.Count; i++)
                        {
                            OutlookCategories tagging = CategoryControl.Tagging[i];
                            Category category = categories[tagging.Text];
                            if (category != null)
                            {
                                tagging.Background = updateCard.ConvertColorCode(category.Color);
                            }
                            tagging = null;
                        }
                    }
                }
                catch { }
                if (categories != null)
                {
                    // A fresh Categories collection is fetched on every pass, so it is released
                    // every time to avoid piling up COM references.
                    Marshal.ReleaseComObject(categories);
                    categories = null;
                }
                updateCard = null;
            }
            if (TimerForInspector != null)
            {
                TimerForInspector.Enabled = true;
            }
        }
        /// <summary>
        /// Ignores any parameter that is not a string and passes the string on as the card to open.
        /// </summary>
        void OpenCard_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null) return;
            if (!(e.Parameter is string)) return;
            GlobalClass.OpenCard((string)e.Parameter);
        }

        /// <summary>
        /// Wires a new view model with its own Messenger to the card control and routes "OpenCard"
        /// messages to Card_OpenCard. The init action is empty, so running the command only
        /// exercises the async command path.
        /// </summary>
        private void SetupCardControl()
        {
            try
            {
                CardControl = this.CardElementHost.Child as Ralsalio.Outlook.WPF.CardControl;
                Ralsalio.Controls.CardControlViewModel CardControlViewModel = new Ralsalio.Controls.CardControlViewModel(new Messenger());
                CardControl.DataContext = CardControlViewModel;
                CardControlViewModel.Messenger.Register<String>("OpenCard", Card_OpenCard);
                System.Action initAction = () =>
                   {
                   };
                Ralsalio.Controls.AsyncDelegateCommand InitVmCommand = new Ralsalio.Controls.AsyncDelegateCommand(initAction);
                InitVmCommand.Execute(null);
            }
            catch (System.Exception ex)
            {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dr = erh.ShowThreadExceptDialog(ex);
                if (dr == DialogResult.Abort) System.Windows.Forms.Application.Exit();
            }
        }
        /// <summary>
        /// Commits the binding group before checking Dirty so edits still pending in the WPF
        /// bindings count toward the save. After that it releases the contact, drops references,
        /// stops the timer, disposes the hosts and forces a collection plus finalizer run.
        /// </summary>
        private void FormRegion3_FormRegionClosed(object sender, EventArgs e)
        {
            if (this.Card != null && this.Card.Meta != null)
            {
                if (CardControl.BindingGroup != null)
                {
                    CardControl.BindingGroup.CommitEdit();
                }
                if (this.Card.Dirty)
                {
                    this.Card.SaveMeta(SqlUtil.SharedDatabase);
                }
            }

            if (contactItem != null)
            {
                Marshal.ReleaseComObject(contactItem);
                contactItem = null;
            }

            this.CardControl = null;
            this.Card = null;
            this.functions = null;

            this.categoryList.Clear();
            this.categoryList = null;
            this.TaskControl = null;
            this.CategoryControl = null;
            this.OutlookData = null;

            // By this point CategoryControl is already null, so any tick that is still pending
            // leaves ChangeCategoryColor without doing any work.
            Finish_Timer();

            if (this.CardElementHost != null)
            {
                this.CardElementHost.Child = null;
                this.CardElementHost.Dispose();
                this.CardElementHost.Parent = null;
                this.CardElementHost = null;
            }
            if (this.TaskElementHost != null)
            {
                this.TaskElementHost.Child = null;
                this.TaskElementHost.Dispose();
                this.TaskElementHost.Parent = null;
                this.TaskElementHost = null;
            }
            if (this.CategoryElementHost != null)
            {
                this.CategoryElementHost.Child = null;
                this.CategoryElementHost.Dispose();
                this.CategoryElementHost.Parent = null;
                this.CategoryElementHost = null;
            }

            // The forced collection and WaitForPendingFinalizers let finalizers for the released
            // COM wrappers and disposed WPF hosts run before the region goes away.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Builds a one-line flag summary from the contact's task dates and flag text, then shows
        /// the strip at 26 pixels or collapses it to 0 when the text is empty.
        /// </summary>
        public void AddFlags()
        {
            if (contactItem.IsMarkedAsTask)
            {
                try
                {
                    // The strings are taken by fixed index from the culture-dependent list that
                    // GetDateTimeFormats returns.
                    string[] arrStartDateFormat = contactItem.TaskStartDate.GetDateTimeFormats();
                    string strStartDate = arrStartDateFormat[11].ToString();
                    string[] arrDueDateFormat = contactItem.TaskDueDate.GetDateTimeFormats();
                    string strDueDate = arrDueDateFormat[11].ToString();
                    string[] arrReminderDateFormat = contactItem.ReminderTime.GetDateTimeFormats();
                    string strReminderDate = arrReminderDateFormat[13].ToString();
                    string[] arrDateCompletedFormat = contactItem.TaskCompletedDate.GetDateTimeFormats();
                    string strCompletedDate = arrDateCompletedFormat[13].ToString();

                    string myText = "";
                    // Each compare is negative when the contact's date is earlier than
                    // GlobalClass.OutlookMinDate, and the branches below test those signs.
                    int myCompare = DateTime.Compare(contactItem.TaskStartDate, GlobalClass.OutlookMinDate);
                    int myDueCompare = DateTime.Compare(contactItem.TaskDueDate, GlobalClass.OutlookMinDate);
                    int myReminderCompare = DateTime.Compare(contactItem.ReminderTime, GlobalClass.OutlookMinDate);
                    int myCompletedCompare = DateTime.Compare(contactItem.TaskCompletedDate, GlobalClass.OutlookMinDate);
                    PropertyAccessor oAccessor = contactItem.PropertyAccessor;
                    string flagvalue = "urn:schemas:httpmail:messageflag";
                    string strText = "";
                    // The flag text comes from the messageflag property through PropertyAccessor,
                    // and every non-empty branch starts with it.
                    strText = oAccessor.GetProperty(flagvalue).ToString();
                    // The branches are tried in order and the first match wins. Example: flag text
                    // "Follow up", a completed compare that is not negative, a negative start
                    // compare and a due compare that is not negative give "Follow up.  Start by
                    // <start>.".
                    if (!string.IsNullOrEmpty(strText) && myCompletedCompare < 0)
                    {
                        myText = strText + ".  Completed on " + strCompletedDate + ".";
                    }
                    else if (!string.IsNullOrEmpty(strText) && myCompare < 0 && myDueCompare < 0 && myReminderCompare < 0 && contactItem.ReminderSet)
                    {
                        myText = strText + ".  Start by " + strStartDate + ".  Due by " + strDueDate + ".  Reminder: " + strReminderDate + ".";
                    }
                    else if (!string.IsNullOrEmpty(strText) && myCompare < 0 && myDueCompare < 0)
                    {
                        myText = strText + ".  Start by " + strStartDate + ".  Due by " + strDueDate + ".";
                    }
                    else if (!string.IsNullOrEmpty(strText) && myCompare < 0)
                    {
                        myText = strText + ".  Start by " + strStartDate + ".";
                    }
                    else if (!string.IsNullOrEmpty(strText))
                    {
                        myText = strText + ".";
                    }
                    else
                    {
                        myText = "";
                    }
                    // The summary is written to the WPF control before the panel is sized, so the
                    // text is there when the strip appears.
                    TaskControl.CurrentText = myText;
                    if (oAccessor != null)
                    {
                        Marshal.ReleaseComObject(oAccessor);
                        oAccessor = null;
                    }
                    arrStartDateFormat = null;
                    arrDueDateFormat = null;
                    arrReminderDateFormat = null;
                    // Showing or hiding works through the height of TaskPanel, which is docked at
                    // the top.
                    if (string.IsNullOrEmpty(myText))
                    {
                        TaskPanel.Height = 0;
                    }
                    else
                    {
                        TaskPanel.Height = 26;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.ErrorException(ex.ToString(), ex);
                    DialogResult dr = erh.ShowThreadExceptDialog(ex);
                    if (dr == DialogResult.Abort) System.Windows.Forms.Application.Exit();
                }
            }
            else
            {
                // A contact that is not marked as a task always gets a collapsed strip here.
                TaskPanel.Height = 0;
            }
        }
        /// <summary>
        /// Rechecks the flag itself, so calling it on a flagged contact changes nothing.
        /// </summary>
        public void RemoveFlags()
        {
            if (contactItem.IsMarkedAsTask == false)
            {
                this.TaskControl.CurrentText = "";
                TaskPanel.Height = 0;
            }
        }
        /// <summary>
        /// Passes the live contact to the category control to rebuild its tags, and does nothing
        /// when there is no contact.
        /// </summary>
        public void AddCategories()
        {
            if (contactItem != null)
            {
                this.CategoryControl.InitCategories(contactItem);
            }
        }
        /// <summary>
        /// Recomputes the row count and height first, then gives the panel to the category control;
        /// setting the height inside this handler can raise it again.
        /// </summary>
        private void TopPanel_SizeChanged(object sender, EventArgs e)
        {
            CategorySizeChanged();
            this.CategoryControl.TopPanel = TopPanel;
        }
        /// <summary>
        /// The height depends on the row count the control reports after Size_Changed. Example: 1
        /// row gives 26 pixels, 3 rows give 28 * 3 = 84, and 0 or fewer rows collapse the panel to
        /// 0.
        /// </summary>
        public void CategorySizeChanged()
        {
            try
            {
                CategoryControl.Size_Changed();
                if (this.CategoryControl.rowno > 0)
                {
                    if (this.CategoryControl.rowno == 1)
                    {
                        TopPanel.Height = 26 * this.CategoryControl.rowno;
                    }
                    else if (this.CategoryControl.rowno >= 2)
                    {
                        TopPanel.Height = 28 * this.CategoryControl.rowno;
                    }
                }
                else
                {
                    TopPanel.Height = 0;
                }
            }
            catch (System.Exception ex)
            {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult dr = erh.ShowThreadExceptDialog(ex);
                if (dr == DialogResult.Abort) System.Windows.Forms.Application.Exit();
            }
        }
        /// <summary>
        /// The timer ticks every second on the form's UI thread and drives ChangeCategoryColor.
        /// </summary>
        private void Initial_Timer()
        {
            TimerForInspector = new System.Timers.Timer();
            // Setting SynchronizingObject to the region marshals Elapsed onto the UI thread, so
            // ChangeCategoryColor can touch the WPF tags safely.
            TimerForInspector.SynchronizingObject = this;
            TimerForInspector.Interval = 1000;
            TimerForInspector.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent_Inspector);
            TimerForInspector.Enabled = true;
            TimerForInspector.Start();
        }
        /// <summary>
        /// Does nothing when no timer exists; otherwise stops it, unhooks the handler, disposes it
        /// and nulls the field so that later ticks are ignored.
        /// </summary>
        private void Finish_Timer()
        {
            if (TimerForInspector == null)
            {
                return;
            }
            TimerForInspector.Enabled = false;
            TimerForInspector.Stop();
            TimerForInspector.Elapsed -= new System.Timers.ElapsedEventHandler(OnTimedEvent_Inspector);
            TimerForInspector.Dispose();
            TimerForInspector = null;
        }
        /// <summary>
        /// The null check catches a tick that was queued before Finish_Timer ran.
        /// </summary>
        public void OnTimedEvent_Inspector(Object sender, System.Timers.ElapsedEventArgs e)
        {
            if (TimerForInspector != null)
            {
                ChangeCategoryColor();
            }
        }

        #region for my WPF code - add this as well

        /// <summary>
        /// Each host wraps one WPF control; the close handler detaches the child, disposes the host
        /// and nulls the field.
        /// </summary>
        System.Windows.Forms.Integration.ElementHost CardElementHost;

        System.Windows.Forms.Integration.ElementHost TaskElementHost;

        System.Windows.Forms.Integration.ElementHost CategoryElementHost;


        #endregion

        /// <summary>
        /// InitializeComponent places this instance into CardElementHost, and SetupCardControl
        /// later reads it back as CardControl.
        /// </summary>
        Ralsalio.Outlook.WPF.CardControl RalsalioCard;

        Ralsalio.Outlook.WPF.TaskPanel TaskControl;

        /// <summary>
        /// Besides holding the tags, it supplies Tagging for recolouring and rowno for sizing the
        /// top panel.
        /// </summary>
        Ralsalio.Outlook.WPF.CategoryPanel CategoryControl;

        #region margin and layout panels

        private System.Windows.Forms.Panel BottomMarginPanel;

        // task panel, just another panel that currently hosts one instance only
	    public System.Windows.Forms.Panel TaskPanel;

        private System.Windows.Forms.Panel RightMarginPanel;

        private System.Windows.Forms.Panel LeftMarginPanel;

        private System.Windows.Forms.Panel TopMarginPanel;

        private System.Windows.Forms.Panel TopPanel;

        #endregion

        #region Initial Stuff

        /// <summary>
        /// Only the components container is disposed here; the hosts and the COM contact are
        /// cleaned up in the close handler.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // pretty standard initialisation
        private void InitializeComponent()
        {
            this.CardElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.RalsalioCard = new Ralsalio.Outlook.WPF.CardControl();

            BottomMarginPanel = new System.Windows.Forms.Panel();

            // horrible bug in winforms -suspend_resume prevents the task control from updating when it needs to
            // replaced with a panel that's shown or hidden
            TaskPanel = new System.Windows.Forms.Panel();
            TaskElementHost = new System.Windows.Forms.Integration.ElementHost();
            TaskControl = new Ralsalio.Outlook.WPF.TaskPanel();

            RightMarginPanel = new System.Windows.Forms.Panel();
            LeftMarginPanel = new System.Windows.Forms.Panel();
            TopMarginPanel = new System.Windows.Forms.Panel();
            TopPanel = new System.Windows.Forms.Panel();

            this.CategoryElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.CategoryControl = new Ralsalio.Outlook.WPF.CategoryPanel();
            this.TaskPanel.SuspendLayout();
            this.TopPanel.SuspendLayout();
            this.SuspendLayout();


            #region CardElementHost control
            this.CardElementHost.BackColor = System.Drawing.Color.Gainsboro;
            // Docks it onto the FormRegion, filling the remaining space.
            this.CardElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CardElementHost.Location = new System.Drawing.Point(10, 7);
            this.CardElementHost.Name = "CardElementHost";
            this.CardElementHost.TabIndex = 0;
            this.CardElementHost.Text = "CardElementHost";
            // Adds the control as the only child control of the ElementHost.
            this.CardElementHost.Child = this.RalsalioCard;

            #endregion

            #region margining and layout positioning

            BottomMarginPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            BottomMarginPanel.Location = new System.Drawing.Point(0, 635);
            BottomMarginPanel.Name = "BottomMarginPanel";
            BottomMarginPanel.Size = new System.Drawing.Size(1136, 10);
            BottomMarginPanel.TabIndex = 5;


            TaskPanel.Controls.Add(this.TaskElementHost);
            TaskPanel.Dock = System.Windows.Forms.DockStyle.Top;
            TaskPanel.Location = new System.Drawing.Point(0, 0);
            TaskPanel.Name = "TaskPanel";
            TaskPanel.Size = new System.Drawing.Size(1136, 2);
            TaskPanel.TabIndex = 2;

            #region TaskElementHost control



            this.TaskElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TaskElementHost.Location = new System.Drawing.Point(0, 0);
            this.TaskElementHost.Name = "TaskElementHost";
            this.TaskElementHost.TabIndex = 0;
            this.TaskElementHost.Text = "TaskElementHost";
            // Adds the control as the only child control of the ElementHost.
            this.TaskElementHost.Child = this.TaskControl;
            #endregion


            RightMarginPanel.Dock = System.Windows.Forms.DockStyle.Right;
            RightMarginPanel.Location = new System.Drawing.Point(1126, 2);
            RightMarginPanel.Name = "RightMarginPanel";
            RightMarginPanel.Size = new System.Drawing.Size(10, 633);
            RightMarginPanel.TabIndex = 7;

            LeftMarginPanel.Dock = System.Windows.Forms.DockStyle.Left;
            LeftMarginPanel.Location = new System.Drawing.Point(0, 2);
            LeftMarginPanel.Name = "LeftMarginPanel";
            LeftMarginPanel.Size = new System.Drawing.Size(10, 633);
            LeftMarginPanel.TabIndex = 8;

            TopMarginPanel.Dock = System.Windows.Forms.DockStyle.Top;
            TopMarginPanel.Location = new System.Drawing.Point(10, 2);
            TopMarginPanel.Name = "TopMarginPanel";
            TopMarginPanel.Size = new System.Drawing.Size(1116, 5);
            TopMarginPanel.TabIndex = 9;

            TopPanel.Controls.Add(this.CategoryElementHost);
            TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
            TopPanel.Location = new System.Drawing.Point(10, 2);
            TopPanel.Name = "TopPanel";
            TopPanel.Size = new System.Drawing.Size(1116, 0);
            TopPanel.TabIndex = 10;
            TopPanel.SizeChanged += new System.EventHandler(this.TopPanel_SizeChanged);
            #region CategoryElementHost control

            // Docks it onto the panel, filling the remaining space.
            this.CategoryElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CategoryElementHost.Location = new System.Drawing.Point(0, 0);
            this.CategoryElementHost.Name = "CategoryElementHost";
            this.CategoryElementHost.TabIndex = 0;
            this.CategoryElementHost.Text = "CategoryElementHost";
            // Adds the control as the only child control of the ElementHost.
            this.CategoryElementHost.Child = this.CategoryControl;


            #endregion
            #endregion



            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

            this.BackColor = System.Drawing.Color.Gainsboro;
            this.Controls.Add(this.CardElementHost);
            this.Controls.Add(this.TopMarginPanel);
            this.Controls.Add(this.TopPanel);

            this.Controls.Add(this.RightMarginPanel);
            this.Controls.Add(this.LeftMarginPanel);
            this.Controls.Add(this.BottomMarginPanel);
            this.Controls.Add(this.TaskPanel);
            this.Name = "FormRegion3";
            this.Size = new System.Drawing.Size(1136, 645);
            this.FormRegionClosed += new System.EventHandler(this.FormRegion3_FormRegionClosed);
            this.Load += new System.EventHandler(FormRegion3_Load);
            this.TaskPanel.ResumeLayout(false);
            this.TopPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Form Region Factory

        /// <summary>
        /// The manifest is filled in only when GlobalClass.IsExchangePresent is false; otherwise it
        /// keeps its default values.
        /// </summary>
        private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest, Microsoft.Office.Tools.Outlook.Factory factory)
        {
            if (!GlobalClass.IsExchangePresent)
            {
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRegion3));

                // Read Form Region Manifest data.
                manifest.FormRegionName = Product.OutlookAddIn;
                // Adjoining places the region beside the standard contact form rather than
                // replacing it.
                manifest.FormRegionType = Microsoft.Office.Tools.Outlook.FormRegionType.Adjoining;
                manifest.Icons.Default = ((System.Drawing.Icon)(resources.GetObject("FormRegion3.Manifest.Icons.Default")));
                manifest.Icons.Read = ((System.Drawing.Icon)(resources.GetObject("FormRegion3.Manifest.Icons.Read")));
                manifest.Icons.Unread = ((System.Drawing.Icon)(resources.GetObject("FormRegion3.Manifest.Icons.Unread")));
                manifest.Icons.Window = ((System.Drawing.Icon)(resources.GetObject("FormRegion3.Manifest.Icons.Window")));
                // The region is not shown in the reading pane.
                manifest.ShowReadingPane = false;
                manifest.Title = Product.OutlookAddIn;
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Receives "OpenCard" messages from the card view model and forwards the string to
        /// GlobalClass.OpenCard.
        /// </summary>
        private static void Card_OpenCard(String p)
        {
            GlobalClass.OpenCard(p);
        }
    }
}

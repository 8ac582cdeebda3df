namespace Ralsalio.Outlook
{
    using System;
    using System.Windows;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools.Outlook;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Ralsalio.Controls;
    using MvvmFoundation.Wpf;
    using System.Windows.Input;
    using System.Timers;
    using System.Collections.Generic;
    using Ralsalio.Card;
    using System.Reflection;
    using System.Threading;
    using NLog;
    using Microsoft.Exchange.WebServices.Data;
    using Ralsalio.Outlook.WPF;

    partial class FormRegion2
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public Microsoft.Office.Interop.Outlook.ContactItem contactItem = null;

        private System.Timers.Timer TimerForInspector;
        private Ralsalio.Card.Base Card;
        private string ShortCode;
        private List<System.Windows.Controls.Label> categoryList;
        private CardControl CardControl;
        private Logger Log;
        private GlobalErrorHandler erh;
        private Functions functions;
        private Ralsalio.Card.Auxiliary.Outlook mOutlookData;
        public Ralsalio.Card.Auxiliary.Outlook OutlookData
        {
            get { return mOutlookData; }
            set { mOutlookData = value; }
        }





        private void ContactItem_Write(ref bool Cancel)
        {
            try
            {
                if (contactItem != null)
                {
                    AddCategories();

                    if (!contactItem.IsMarkedAsTask)
                    {
                        //remove flags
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
                System.Windows.Forms.DialogResult result = erh.ShowThreadExceptDialog(ex);
                if (result == System.Windows.Forms.DialogResult.Abort) System.Windows.Forms.Application.Exit();
            }

        }

        public void ChangeCategoryColor()
        {
            if (TimerForInspector != null) TimerForInspector.Enabled = false;
            if (CategoryControl != null)
            {
                UpdateCard updateCard = new UpdateCard();
                Categories Categories = Globals.ThisAddIn.Application.Session.Categories;
                try
                {
                    if (CategoryControl.Tagging != null && CategoryControl.Tagging.Count > 0)
                    {
                        for (int i = 0; i < CategoryControl.Tagging.Count; i++)
                        {
                            var categorize = CategoryControl.Tagging[i];
                            Category category = Categories[categorize.Text];
                            if (category != null)
                            {
                                categorize.Background = updateCard.ConvertColorCode(category.Color);
                            }
                            categorize = null;
                        }
                    }
                }
                catch
                {
                    ;
                }


                if (Categories != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(Categories);
                    Categories = null;
                }
                updateCard = null;
            }
            if (TimerForInspector != null) TimerForInspector.Enabled = true;
        }

        private void OpenCard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null)
                return;

            if (e.Parameter as string == null)
                return;

            GlobalClass.OpenCard(e.Parameter as string);
        }

        private void SetupCardControl()
        {
            try
            {
                CardControl = CardElementHost.Child as CardControl;
                CardControlViewModel CardControlViewModel = new CardControlViewModel(new Messenger());

                CardControl.DataContext = CardControlViewModel;

                CardControlViewModel.Messenger.Register<string>("OpenCard", p => GlobalClass.OpenCard(p));
                System.Action action = async delegate ()
                {
                };
                AsyncDelegateCommand updateCard = new AsyncDelegateCommand(action);
                updateCard.Execute(null);
            }
            catch (System.Exception ex)
            {
                Log.ErrorException(ex.ToString(), ex);
                System.Windows.Forms.DialogResult result = erh.ShowThreadExceptDialog(ex);
                if (result == System.Windows.Forms.DialogResult.Abort) System.Windows.Forms.Application.Exit();
            }
        }

        private void FormRegion2_FormRegionClosed(object sender, System.EventArgs e)
        {
            if (this.Card != null)
            {
                if (this.Card.Meta != null)
                {
                    if (CardControl.BindingGroup != null)
                        CardControl.BindingGroup.CommitEdit(); //in this case we don't want to cancel
                    if (this.Card.Dirty)
                    {
                        this.Card.SaveMeta(SqlUtil.SharedDatabase);
                    }
                }
            }
            if (contactItem != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(contactItem);
                contactItem = null;
            }
            CardControl = null;
            this.Card = null;
            functions = null;

            categoryList.Clear();
            categoryList = null;
            TaskControl = null;
            CategoryControl = null;
            OutlookData = null;
            Finish_Timer();
            
            if (CardElementHost != null)
            {
                CardElementHost.Child = null;
                CardElementHost.Dispose();
                CardElementHost.Parent = null;
                CardElementHost = null;
            }
            if (TaskElementHost != null)
            {
                TaskElementHost.Child = null;
                TaskElementHost.Dispose();
                TaskElementHost.Parent = null;
                TaskElementHost = null;
            }
            if (CategoryElementHost != null)
            {
                CategoryElementHost.Child = null;
                CategoryElementHost.Dispose();
                CategoryElementHost.Parent = null;
                CategoryElementHost = null;
            }
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void AddFlags()
        {
            if (contactItem.IsMarkedAsTask)
            {
                try
                {
                    var startdate = contactItem.TaskStartDate.GetDateTimeFormats();
                    string start = startdate[11].ToString();
                    var duedate = contactItem.TaskDueDate.GetDateTimeFormats();
                    string due = duedate[11].ToString();
                    var reminder = contactItem.ReminderTime.GetDateTimeFormats();
                    string remindertime = reminder[13].ToString();
                    var completed = contactItem.TaskCompletedDate.GetDateTimeFormats();
                    string completedtime = completed[13].ToString();

                    string txt = "";

                    int cs = DateTime.Compare(contactItem.TaskStartDate, GlobalClass.OutlookMinDate);
                    int cd = DateTime.Compare(contactItem.TaskDueDate, GlobalClass.OutlookMinDate);
                    int cr = DateTime.Compare(contactItem.ReminderTime, GlobalClass.OutlookMinDate);
                    int cc = DateTime.Compare(contactItem.TaskCompletedDate, GlobalClass.OutlookMinDate);
                    var accessor = contactItem.PropertyAccessor;
                    string item = "urn:schemas:httpmail:messageflag";
                    string flag = accessor.GetProperty(item).ToString();
                    if (!string.IsNullOrEmpty(flag) && cc < 0)
                    {
                        txt = flag + ".  Completed on " + completedtime + ".";
                    }
                    else if (!string.IsNullOrEmpty(flag) && cs < 0 && cd < 0 && cr < 0 && contactItem.ReminderSet)
                    {
                        txt = flag + ".  Start by " + start + ".  Due by " + due + ".  Reminder: " + remindertime + ".";
                    }
                    else if (!string.IsNullOrEmpty(flag) && cs < 0 && cd < 0)
                    {
                        txt = flag + ".  Start by " + start + ".  Due by " + due + ".";
                    }
                    else if (!string.IsNullOrEmpty(flag) && cs < 0)
                    {
                        txt = flag + ".  Start by " + start + ".";
                    }
                    else if (!string.IsNullOrEmpty(flag))
                    {
                        txt = flag + ".";
                    }
                    else
                    {
                        txt = "";
                    }
                    TaskControl.CurrentText = txt;
                    
                    if(accessor != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(accessor);
                        accessor = null;
                    }
                    startdate = null;
                    duedate = null;
                    reminder = null;

                    #region Task Panel
                    if (string.IsNullOrEmpty(txt))
                    {
                        TaskPanel.Height = 0;
                    }
                    else
                    {
                        TaskPanel.Height = 26;
                    }
                    #endregion
                }
                catch (System.Exception ex)
                {
                    Log.ErrorException(ex.ToString(), ex);
                    System.Windows.Forms.DialogResult result = erh.ShowThreadExceptDialog(ex);
                    if (result == System.Windows.Forms.DialogResult.Abort) System.Windows.Forms.Application.Exit();
                }
            }
            else
            {
                TaskPanel.Height = 0;
            }
        }
        public void RemoveFlags()
        {
            if (!contactItem.IsMarkedAsTask)
            {
                TaskControl.CurrentText = "";
                
                TaskPanel.Height = 0;
            }
        }

        public void AddCategories()
        {
            if (contactItem != null)
            {
                CategoryControl.InitCategories(contactItem);
            }
        }


        #region TopPanel

        private void TopPanel_SizeChanged(object sender, EventArgs e)
        {
            CategorySizeChanged();
            CategoryControl.TopPanel = TopPanel;
        }

        public void CategorySizeChanged()
        {
            try
            {
                CategoryControl.Size_Changed();
                if (CategoryControl.rowno > 0)
                {
                    if (CategoryControl.rowno == 1)
                    {
                        TopPanel.Height = 26 * CategoryControl.rowno;
                    }
                    else if (CategoryControl.rowno >= 2)
                    {
                        TopPanel.Height = 28 * CategoryControl.rowno;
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
                System.Windows.Forms.DialogResult result = erh.ShowThreadExceptDialog(ex);
                if (result == System.Windows.Forms.DialogResult.Abort) System.Windows.Forms.Application.Exit();
            }

        }

        #endregion
        #region keep alive

        private void Initial_Timer()
        {
            this.TimerForInspector = new System.Timers.Timer();
            this.TimerForInspector.Interval = 1000; // 1000 milliseconds = 1 second
            this.TimerForInspector.SynchronizingObject = this;
            this.TimerForInspector.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedEvent_Inspector);
            TimerForInspector.Enabled = true;
            TimerForInspector.Start();
        }

        private void Finish_Timer()
        {
            if (TimerForInspector == null) return;
            this.TimerForInspector.Enabled = false;
            this.TimerForInspector.Stop();
            this.TimerForInspector.Elapsed -= new System.Timers.ElapsedEventHandler(this.OnTimedEvent_Inspector);
            this.TimerForInspector.Dispose();
            this.TimerForInspector = null;
        }

        public void OnTimedEvent_Inspector(Object sender, ElapsedEventArgs e)
        {
            if (TimerForInspector != null)
            {
                ChangeCategoryColor();
            }
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.CardElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.RalsalioCard = new Ralsalio.Outlook.WPF.CardControl();
            this.BottomMarginPanel = new System.Windows.Forms.Panel();
            this.TaskPanel = new System.Windows.Forms.Panel();
            this.TaskElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.TaskControl = new Ralsalio.Outlook.WPF.TaskPanel();
            this.RightMarginPanel = new System.Windows.Forms.Panel();
            this.LeftMarginPanel = new System.Windows.Forms.Panel();
            this.TopMarginPanel = new System.Windows.Forms.Panel();
            this.TopPanel = new System.Windows.Forms.Panel();
            this.CategoryElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.CategoryControl = new Ralsalio.Outlook.WPF.CategoryPanel();
            this.TaskPanel.SuspendLayout();
            this.TopPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // CardElementHost
            // 
            this.CardElementHost.BackColor = System.Drawing.Color.Gainsboro;
            this.CardElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CardElementHost.Location = new System.Drawing.Point(10, 7);
            this.CardElementHost.Name = "CardElementHost";
            this.CardElementHost.TabIndex = 0;
            this.CardElementHost.Text = "CardElementHost";
            this.CardElementHost.Child = this.RalsalioCard;
            // 
            // BottomMarginPanel
            // 
            this.BottomMarginPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.BottomMarginPanel.Location = new System.Drawing.Point(0, 635);
            this.BottomMarginPanel.Name = "BottomMarginPanel";
            this.BottomMarginPanel.Size = new System.Drawing.Size(1136, 10);
            this.BottomMarginPanel.TabIndex = 5;
            // 
            // TaskPanel
            // 
            this.TaskPanel.Controls.Add(this.TaskElementHost);
            this.TaskPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TaskPanel.Location = new System.Drawing.Point(0, 0);
            this.TaskPanel.Name = "TaskPanel";
            this.TaskPanel.Size = new System.Drawing.Size(1136, 2);
            this.TaskPanel.TabIndex = 2;
            // 
            // TaskElementHost
            // 
            this.TaskElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TaskElementHost.Location = new System.Drawing.Point(0, 0);
            this.TaskElementHost.Name = "TaskElementHost";
            this.TaskElementHost.TabIndex = 0;
            this.TaskElementHost.Text = "TaskElementHost";
            this.TaskElementHost.Child = this.TaskControl;
            // 
            // RightMarginPanel
            // 
            this.RightMarginPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.RightMarginPanel.Location = new System.Drawing.Point(1126, 2);
            this.RightMarginPanel.Name = "RightMarginPanel";
            this.RightMarginPanel.Size = new System.Drawing.Size(10, 633);
            this.RightMarginPanel.TabIndex = 7;
            // 
            // LeftMarginPanel
            // 
            this.LeftMarginPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.LeftMarginPanel.Location = new System.Drawing.Point(0, 2);
            this.LeftMarginPanel.Name = "LeftMarginPanel";
            this.LeftMarginPanel.Size = new System.Drawing.Size(10, 633);
            this.LeftMarginPanel.TabIndex = 8;
            // 
            // TopMarginPanel
            // 
            this.TopMarginPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopMarginPanel.Location = new System.Drawing.Point(10, 2);
            this.TopMarginPanel.Name = "TopMarginPanel";
            this.TopMarginPanel.Size = new System.Drawing.Size(1116, 5);
            this.TopMarginPanel.TabIndex = 9;
            // 
            // TopPanel
            // 
            this.TopPanel.Controls.Add(this.CategoryElementHost);
            this.TopPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TopPanel.Location = new System.Drawing.Point(10, 2);
            this.TopPanel.Name = "TopPanel";
            this.TopPanel.Size = new System.Drawing.Size(1116, 0);
            this.TopPanel.TabIndex = 10;
            this.TopPanel.SizeChanged += new System.EventHandler(this.TopPanel_SizeChanged);
            // 
            // CategoryElementHost
            // 
            this.CategoryElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.CategoryElementHost.Location = new System.Drawing.Point(0, 0);
            this.CategoryElementHost.Name = "CategoryElementHost";
            this.CategoryElementHost.TabIndex = 0;
            this.CategoryElementHost.Text = "CategoryElementHost";
            this.CategoryElementHost.Child = this.CategoryControl;
            // 
            // FormRegion2
            // 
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
            this.Name = "FormRegion2";
            this.Size = new System.Drawing.Size(1136, 645);
            this.FormRegionClosed += new System.EventHandler(this.FormRegion2_FormRegionClosed);
            this.Load += new System.EventHandler(this.FormRegion2_Load);
            this.TaskPanel.ResumeLayout(false);
            this.TopPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        private System.Windows.Forms.Integration.ElementHost CardElementHost;
        private System.Windows.Forms.Integration.ElementHost TaskElementHost;
        private System.Windows.Forms.Integration.ElementHost CategoryElementHost;
        private Ralsalio.Outlook.WPF.CardControl RalsalioCard;
        private Ralsalio.Outlook.WPF.TaskPanel TaskControl;
        private Ralsalio.Outlook.WPF.CategoryPanel CategoryControl;
        private System.Windows.Forms.Panel BottomMarginPanel;
        public System.Windows.Forms.Panel TaskPanel;
        private System.Windows.Forms.Panel RightMarginPanel;
        private System.Windows.Forms.Panel LeftMarginPanel;
        private System.Windows.Forms.Panel TopMarginPanel;
        private System.Windows.Forms.Panel TopPanel;


        private static void InitializeManifest(FormRegionManifest manifest, Factory factory)
        {
            if (!GlobalClass.IsExchangePresent)
            {
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRegion2));

                manifest.FormRegionName = "Ralsalio";

                manifest.FormRegionType = Microsoft.Office.Tools.Outlook.FormRegionType.Replacement;

                manifest.Icons.Default = ((System.Drawing.Icon)(resources.GetObject("FormRegion2.Manifest.Icons.Default")));
                manifest.Icons.Read = ((System.Drawing.Icon)(resources.GetObject("FormRegion2.Manifest.Icons.Read")));
                manifest.Icons.Unread = ((System.Drawing.Icon)(resources.GetObject("FormRegion2.Manifest.Icons.Unread")));
                manifest.Icons.Window = ((System.Drawing.Icon)(resources.GetObject("FormRegion2.Manifest.Icons.Window")));

                manifest.ShowReadingPane = false;

                manifest.Title = Ralsalio.Product.OutlookAddIn;


            }
        }

        #endregion
    }
}

/*
 * Drives the Ralsalio contact form region. It holds the open ContactItem and, when the item is
 * written, rebuilds the category labels and the task-flag strip above the card. Once Initial_Timer
 * has run, a one-second timer, raised on the UI thread, recolours the category labels from the
 * session's Outlook categories. Resizing TopPanel recomputes its height from the category row
 * count. On close it saves dirty card metadata, releases the COM contact, stops the timer, tears
 * down the three element hosts and forces a garbage collection. Finish_Timer nulls
 * TimerForInspector, and that field is the signal the tick path checks before doing any work.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Office.Tools.Outlook;
using Ralsalio.Card;
using System.Timers;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;

using NLog;
using MvvmFoundation.Wpf;

using Microsoft.Office.Tools;
using System.Windows.Controls;

namespace Ralsalio.Outlook
{
    [System.ComponentModel.ToolboxItemAttribute(false)]
    partial class FormRegion1
    {
        /// <summary>
        /// This is a live COM reference, released and set to null when the region closes.
        /// ContactItem_Write and AddCategories test it for null, but AddFlags and RemoveFlags read
        /// it directly, so they expect it to be set.
        /// </summary>
        public Microsoft.Office.Interop.Outlook.ContactItem contactItem;
        /// <summary>
        /// The timer is null until Initial_Timer runs and again after Finish_Timer. The tick path
        /// depends on that null state to stop.
        /// </summary>
        private System.Timers.Timer TimerForInspector;
        /// <summary>
        /// If this card has metadata when the region closes, that metadata is saved whenever Dirty
        /// is true.
        /// </summary>
        private Ralsalio.Card.Base Card;
        string ShortCode;
        /// <summary>
        /// The list is cleared and set to null on close.
        /// </summary>
        private List<System.Windows.Controls.Label> categoryList;
        /// <summary>
        /// SetupCardControl sets this to the WPF child of CardElementHost. The close handler reads
        /// its BindingGroup.
        /// </summary>
        private WPF.CardControl CardControl;

        private Logger Log = LogManager.GetCurrentClassLogger();
        private GlobalErrorHandler erh = new GlobalErrorHandler();
        Functions functions = new Functions();

        #region Subscribe Item Event
        /// <summary>
        /// Has the signature of Outlook's item Write event. It leaves Cancel untouched, so the save
        /// goes ahead. It refreshes the category labels first, then shows or clears the task strip
        /// depending on whether the contact is flagged.
        /// </summary>
        private void ContactItem_Write(ref bool Cancel)
        {
            try
            {
                if (contactItem != null)
                {
                    AddCategories();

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
            catch (Exception ex)
            {
                // The full exception is logged before the dialog appears. Only an Abort answer
                // exits the application, and any other answer lets Outlook carry on.
                Log.ErrorException(ex.ToString(), ex);
                DialogResult result = erh.ShowThreadExceptDialog(ex);
                if (result == DialogResult.Abort)
                    System.Windows.Forms.Application.Exit();
            }
        }
        #endregion

        #region on Inspector
        /// <summary>
        /// Runs on the form region's UI thread each second. The timer is paused during the pass so ticks do
        /// not pile up, and re-enabling it restarts the 1000 ms interval.
        /// </summary>
        public void ChangeCategoryColor()
        {
            // After Finish_Timer the field is null, so both the pause here and the re-enable at
            // the end are skipped.
            if (TimerForInspector != null) //Stop when close:v1.3.5.4803
                TimerForInspector.Enabled = false;

            // This is false once the close handler has set CategoryControl to null, so a late tick
            // does nothing.
            if (this.CategoryControl is WPF.CategoryPanel)
            {
                UpdateCard updatecard = new UpdateCard();

                // The Categories collection is a COM object, released below even when the loop
                // fails, because the catch swallows every exception.
                Microsoft.Office.Interop.Outlook.Categories cs = Globals.ThisAddIn.Application.Session.Categories;

                try
                {
                    // For each tag label the Outlook category with the same name is looked up. A
                    // non-null result sets the label background to the converted colour; a null
                    // result leaves the label as it is.
                    if (CategoryControl.Tagging != null)
                        if (CategoryControl.Tagging.Count > 0)
                        {
                            for (int i = 0; i < CategoryControl.Tagging.Count; i++)
                            {
                                OutlookCategories ckb = CategoryControl.Tagging[i];
                                Microsoft.Office.Interop.Outlook.Category c = cs[ckb.Text];
                                if (c != null)
                                    ckb.Background = updatecard.ConvertColorCode(c.Color);
                                ckb = null;
                            }
                        }
                }
                catch { }

                if (cs != null)
                {
                    // Releasing the collection every second keeps repeated passes from piling up
                    // COM references.
                    Marshal.ReleaseComObject(cs);
                    cs = null;
                }
                updatecard = null;
            }
            // Re-enabling the timer starts a fresh 1000 ms interval from the end of this pass.
            if (TimerForInspector != null) //Stop when close:v1.3.5.4803
                TimerForInspector.Enabled = true;
        }

        /// <summary>
        /// Builds the one-line task text from the flag status and the task dates. Each date is
        /// formatted by taking a fixed index of the culture-dependent list that GetDateTimeFormats
        /// returns.
        /// </summary>
        public void AddFlags()
        {
            if (contactItem.IsMarkedAsTask == true)
            {
                try
                {
                    string[] startdate = contactItem.TaskStartDate.GetDateTimeFormats();
                    string sdate = startdate[11].ToString();

                    string[] enddate = contactItem.TaskDueDate.GetDateTimeFormats();
                    string edate = enddate[11].ToString();

                    string[] remind = contactItem.ReminderTime.GetDateTimeFormats();
                    string rdate = remind[13].ToString();

                    string[] completed = contactItem.TaskCompletedDate.GetDateTimeFormats();
                    string cdate = completed[13].ToString();
                    string TaskText = "";

                    // A result below zero means the date lies before GlobalClass.OutlookMinDate,
                    // and only such dates are put into the text.
                    int sint = DateTime.Compare(contactItem.TaskStartDate, GlobalClass.OutlookMinDate);
                    int eint = DateTime.Compare(contactItem.TaskDueDate, GlobalClass.OutlookMinDate);
                    int rint = DateTime.Compare(contactItem.ReminderTime, GlobalClass.OutlookMinDate);
                    int cint = DateTime.Compare(contactItem.TaskCompletedDate, GlobalClass.OutlookMinDate);

                    // The flag text is read through the DAV property name. Any exception from
                    // reading it or calling ToString jumps to the catch, which leaves the current
                    // text and strip height unchanged.
                    Microsoft.Office.Interop.Outlook.PropertyAccessor propertyAccessor = contactItem.PropertyAccessor;

                    string tag = "urn:schemas:httpmail:messageflag";

                    string FlagStatus = "";
                    FlagStatus = propertyAccessor.GetProperty(tag).ToString();

                    //v.1.3.2.5341
                    if (!string.IsNullOrEmpty(FlagStatus) && cint < 0)//the day of complete is minus
                    {
                        // The branches are tried in order. With a completion date the text is
                        // "Status.  Completed on ..." whatever the other dates are. Otherwise,
                        // start, due and reminder dates plus ReminderSet give the full text, start
                        // and due alone give two dates, and a due date without a start date falls
                        // through to the status alone.
                        TaskText = FlagStatus + ".  Completed on " + cdate + ".";
                    }
                    else if (!string.IsNullOrEmpty(FlagStatus) && sint < 0 && eint < 0 && rint < 0 && contactItem.ReminderSet == true)
                        TaskText = FlagStatus + ".  Start by " + sdate + ".  Due by " + edate + ".  Reminder: " + rdate + ".";
                    else if (!string.IsNullOrEmpty(FlagStatus) && sint < 0 && eint < 0)
                        TaskText = FlagStatus + ".  Start by " + sdate + ".  Due by " + edate + ".";
                    else if (!string.IsNullOrEmpty(FlagStatus) && sint < 0)
                        TaskText = FlagStatus + ".  Start by " + sdate + ".";
                    else if (!string.IsNullOrEmpty(FlagStatus))
                        TaskText = FlagStatus + ".";
                    else
                        TaskText = "";
                    // The text is handed to the WPF task control before the panel is resized.
                    this.TaskControl.CurrentText = TaskText;

                    if (propertyAccessor != null)
                    {
                        Marshal.ReleaseComObject(propertyAccessor);
                        propertyAccessor = null;
                    }

                    startdate = null;
                    enddate = null;
                    remind = null;

                    // A height of 0 hides the top-docked strip, so the filled card area takes back
                    // the space; 26 shows a single line.
                    if (string.IsNullOrEmpty(TaskText))
                        this.TaskPanel.Height = 0;
                    else
                        this.TaskPanel.Height = 26;
                }
                catch (Exception ex)
                {
                    Log.ErrorException(ex.ToString(), ex);
                    DialogResult result = erh.ShowThreadExceptDialog(ex);
                    if (result == DialogResult.Abort)
                        System.Windows.Forms.Application.Exit();
                }
            }
            else
                this.TaskPanel.Height = 0;
        }

        /// <summary>
        /// This does anything only for an unflagged contact; for a flagged one it leaves the strip
        /// as it is.
        /// </summary>
        public void RemoveFlags()
        {
            if (contactItem.IsMarkedAsTask == false)
            {
                this.TaskControl.CurrentText = "";
                this.TaskPanel.Height = 0;
            }
        }

        /// <summary>
        /// The label set is rebuilt from the item by CategoryControl; a null item leaves it
        /// untouched.
        /// </summary>
        public void AddCategories()
        {
            if (contactItem != null)
            {
                this.CategoryControl.InitCategories(contactItem);
            }
        }

        /// <summary>
        /// This is wired in the designer. Setting TopPanel.Height inside CategorySizeChanged can
        /// raise this event again, and the loop stops once the height no longer changes.
        /// </summary>
        private void TopPanel_SizeChanged(object sender, EventArgs e)
        {
            CategorySizeChanged();
            this.CategoryControl.TopPanel = TopPanel;
        }
        #endregion

        /// <summary>
        /// Sets TopPanel's height from the row count after the category control has re-laid itself
        /// out. One row gives 26 px and n rows give 28·n, so 3 rows give 84 px; zero or negative
        /// gives 0 and hides the panel.
        /// </summary>
        public void CategorySizeChanged()
        {
            try
            {
                CategoryControl.Size_Changed();

                if (CategoryControl.rowno > 0)
                {
                    if (CategoryControl.rowno == 1)
                        this.TopPanel.Height = 26 * CategoryControl.rowno;
                    else if (CategoryControl.rowno >= 2)
                        this.TopPanel.Height = 28 * CategoryControl.rowno;
                }
                else
                    this.TopPanel.Height = 0;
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
        /// With the form region as its SynchronizingObject, the timer raises Elapsed on the UI thread.
        /// </summary>
        private void Initial_Timer()
        {
            TimerForInspector = new System.Timers.Timer();
            TimerForInspector.SynchronizingObject = this;
            TimerForInspector.Interval = 1000;
            // Each Elapsed tick goes to OnTimedEvent_Inspector, which runs ChangeCategoryColor.
            TimerForInspector.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedEvent_Inspector);
            TimerForInspector.Enabled = true;
            TimerForInspector.Start();
        }


        /// <summary>
        /// Disables, stops, unhooks and disposes the timer, then nulls the field. Unhooking with a
        /// new delegate works because delegates compare equal by target and method.
        /// </summary>
        private void Finish_Timer()
        {
            if (TimerForInspector != null)
            {
                this.TimerForInspector.Enabled = false;
                this.TimerForInspector.Stop();

                this.TimerForInspector.Elapsed -= new System.Timers.ElapsedEventHandler(this.OnTimedEvent_Inspector);
                this.TimerForInspector.Dispose();
                this.TimerForInspector = null;
            }
        }


        /// <summary>
        /// A tick that arrives after Finish_Timer finds the field null and is ignored.
        /// </summary>
        public void OnTimedEvent_Inspector(object sender, ElapsedEventArgs e)
        {
            if (TimerForInspector != null)
                ChangeCategoryColor();
        }
        #region Card control near lb void
        /// <summary>
        /// Only non-null string parameters are passed to GlobalClass.OpenCard; anything else is
        /// dropped without error.
        /// </summary>
        private void OpenCard_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter == null)
                return;
            if (!(e.Parameter is string))
                return;

            GlobalClass.OpenCard(e.Parameter as string);

        }

        #endregion

        /// <summary>
        /// Gives the card control a new view model with its own Messenger. An "OpenCard" message
        /// carrying a string opens that card. If the host's child is not a CardControl, the `as`
        /// cast yields null and the DataContext assignment throws into the error dialog.
        /// </summary>
        private void SetupCardControl()
        {
            try
            {
                CardControl = CardElementHost.Child as WPF.CardControl;
                var CardControlViewModel = new Ralsalio.Controls.CardControlViewModel(new Messenger());
                CardControl.DataContext = CardControlViewModel;


                CardControlViewModel.Messenger.Register<string>("OpenCard", p => GlobalClass.OpenCard(p));

                //Delegateの初期化
                //async的に処理する場合は、CommandをAsyncDelegateCommand ...Ralsalio.Controlsが望ましい
                Action asyncDelegate = () =>
                {
                };

                // The delegate handed to AsyncDelegateCommand has an empty body, and Execute is
                // called with a null parameter.
                var task = new Ralsalio.Controls.AsyncDelegateCommand (asyncDelegate);
                task.Execute(null);
            }
            catch (Exception ex)
            {
                Log.ErrorException(ex.ToString(), ex);
                DialogResult result = erh.ShowThreadExceptDialog(ex);
                if (result == DialogResult.Abort)
                    System.Windows.Forms.Application.Exit();
            }

        }

        #region contact item property changed

        /// <summary>
        /// Order matters here. Binding edits are committed before Dirty is read, then the card is
        /// saved, and only after that are the COM object, the references, the timer and the hosts
        /// released.
        /// </summary>
        private void FormRegion1_FormRegionClosed(object sender, EventArgs e)
        {
            if (this.Card != null && this.Card.Meta != null)
            {
                // This assumes SetupCardControl has run. It pushes any pending edits in the card
                // into the bound source before Dirty is tested.
                if (CardControl.BindingGroup != null)
                    CardControl.BindingGroup.CommitEdit();//v.1.3.6.1022

                //Save Card Method
                if (this.Card.Dirty)
                    this.Card.SaveMeta(SqlUtil.SharedDatabase);
            }

            if (contactItem != null)// v.1.3.5.5197
            {
                // ReleaseComObject drops this wrapper's hold on the Outlook item, so Outlook can
                // free it.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(contactItem);
                contactItem = null;
            }
            CardControl = null;

            this.Card = null;
            functions = null;

            // Clearing and nulling the list drops the label references it holds.
            this.categoryList.Clear();
            this.categoryList = null;

            TaskControl = null;//cancel null dereference warning on v.1.3.8
            CategoryControl = null;//cancel null dereference warning on v.1.3.8
            // Once these fields are null, a tick still queued finds no CategoryControl.
            // Finish_Timer then nulls the timer itself.
            OutlookData = null;//cancel null dereference warning on v.1.3.8

            //timer clear
            Finish_Timer();

            //v.1.3.5.5130
            //close時にメモリ解放する
            if (CardElementHost != null)
            {
                // Each host has its WPF child detached, is disposed, and is unparented from the
                // region.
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

            // The collect-then-wait pair lets finalizers of the released COM and WPF objects run
            // before the close returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();//v.1.3.33.13549

        }
        #endregion

    }
}

/*
 * Builds the replacement form region and, when it loads, keeps the Outlook item as contactItem
 * only if it is a ContactItem, then calls LoadRegion. The logger, error handler and Functions are
 * set before InitializeComponent wires up the Load, Closed and SizeChanged handlers that use them.
 */
namespace Ralsalio.Outlook
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;

    using Ralsalio.Card;
    using Ralsalio.Controls;

    using Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools.Outlook;

    using MvvmFoundation.Wpf;

    using NLog;

    using Ralsalio.Outlook.WPF;
    using System.Timers;

    [System.ComponentModel.ToolboxItem(false)]
    internal partial class FormRegion2 : Microsoft.Office.Tools.Outlook.FormRegionBase
    {

        public FormRegion2(Factory factory, Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            : base(factory, formRegion)
        {
            Log = GlobalClass.Log;
            erh = GlobalClass.ErrorHandler;
            functions = new Functions();
            this.InitializeComponent();


        }

        private void FormRegion2_Load(object sender, System.EventArgs e)
        {
            try
            {
                if (this.OutlookItem is ContactItem)
                {
                    // For any other item type, contactItem stays null, and the Write and close
                    // handlers check for that before using it.
                    contactItem = this.OutlookItem as ContactItem;


                }
                LoadRegion();
            }
            catch (System.Exception ex)
            {
                // The error is logged, then the shared dialog is shown, and choosing Abort exits
                // the application.
                Log.ErrorException(ex.ToString(), ex);
                System.Windows.Forms.DialogResult result = erh.ShowThreadExceptDialog(ex);
                if (result == System.Windows.Forms.DialogResult.Abort) System.Windows.Forms.Application.Exit();
            }
        }

    }
}

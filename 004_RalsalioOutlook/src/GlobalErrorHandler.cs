using System;
using System.Windows.Forms;

namespace Ralsalio.Outlook
{
    /// <summary>
    /// Shows an error in the WinForms thread-exception dialog; callers quit when the user chooses Quit (Abort).
    /// </summary>
    public class GlobalErrorHandler
    {
        public DialogResult ShowThreadExceptDialog(Exception ex)
        {
            using (ThreadExceptionDialog Dialog = new ThreadExceptionDialog(ex))
            {
                Dialog.Text = Product.OutlookAddInR;
                return Dialog.ShowDialog();
            }
        }
    }
}

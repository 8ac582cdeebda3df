using System;
using System.Collections.Generic;
using NLog;

namespace Ralsalio.Outlook
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// State shared by the ribbon, the form regions and the signature editor, set up by ThisAddIn at start.
    /// </summary>
    public static class GlobalClass
    {
        public static Logger Log = LogManager.GetLogger("Ralsalio.Outlook");
        public static GlobalErrorHandler ErrorHandler = new GlobalErrorHandler();

        /// <summary>The profile has an Exchange account; read by the form-region manifests, so ThisAddIn sets it first.</summary>
        public static bool IsExchangePresent = false;
        /// <summary>The local database opened with its key.</summary>
        public static bool DatabaseDecrypted = false;

        public static bool Sync_Automatically = false;
        public static int Sync_Interval = 0;
        /// <summary>True while the Synchronise window is open.</summary>
        public static bool SyncWindowOpened = false;

        /// <summary>Outlook's "no date" (4501-01-01): a task date earlier than this is set.</summary>
        public static readonly DateTime OutlookMinDate = new DateTime(4501, 1, 1);

        /// <summary>The folder of the card signatures (Env.SignaturesFolder).</summary>
        public static string SignatureFolder = Env.SignaturesFolder;
        /// <summary>Names of the card signatures, for the signature editor's chooser.</summary>
        public static List<string> SignatureList = new List<string>();
        /// <summary>Name of the signature being edited.</summary>
        public static string SItem = "";
        /// <summary>Short code of the card image being inserted into the signature.</summary>
        public static string ShortCode = "";
        /// <summary>The signature editor's document.</summary>
        public static mshtml.IHTMLDocument2 doc = null;
        /// <summary>Card contacts by EntryID, filled by UpdateCard.GetOutlookInfo("Image List").</summary>
        public static Dictionary<string, Outlook.ContactItem> CardListForImage = new Dictionary<string, Outlook.ContactItem>();

        /// <summary>
        /// Opens the card with the given short code in Plus, as the ribbon does.
        /// </summary>
        public static void OpenCard(string ShortCode)
        {
            if (!System.IO.File.Exists(Env.PlusPath))
            {
                System.Windows.Forms.MessageBox.Show(string.Format(@"Can't find {0} ('{1}'). Is Plus installed?", Product.Plus, Env.PlusPath), Product.OutlookAddInR, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return;
            }

            System.Diagnostics.Process.Start(Env.PlusPath, ShortCode);
        }
    }
}

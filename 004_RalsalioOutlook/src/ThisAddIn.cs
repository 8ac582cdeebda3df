/*
 * Starts and stops the add-in's services with Outlook. Startup prepares folders and logging,
 * copies the sync settings into GlobalClass and opens the shared database. It then detects an
 * Exchange account, starts the Quartz scheduler from a job file, watches new inspectors and, when
 * Exchange is present, starts Exchange synchronisation. Shutdown undoes these steps in reverse
 * order and disposes the database last. Each new inspector gets a wrapper, kept in a table by its
 * Id until the wrapper reports that it has closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Exchange.WebServices.Data;
using NLog;

namespace Ralsalio.Outlook
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Office = Microsoft.Office.Core;

    /// <summary>
    /// The add-in: Outlook starts it (Startup) and stops it (Shutdown), and asks it for the ribbon.
    /// </summary>
    public partial class ThisAddIn
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The add-in's Quartz scheduler, loaded from Outlook Jobs.xml (scans and synchronisation); the ribbon pauses and
        /// resumes the settings job through it.
        /// </summary>
        public static QuartzScheduler Scheduler { get; private set; }

        /// <summary>Set by Ribbon_Load.</summary>
        public Office.IRibbonUI RibbonUI { get; set; }

        /// <summary>
        /// Held in a field because an Outlook object whose events are hooked must stay referenced;
        /// otherwise its COM wrapper can be collected and NewInspector stops firing.
        /// </summary>
        private Outlook.Inspectors Inspectors;
        /// <summary>
        /// Holds each open wrapper until its Closed event removes it.
        /// </summary>
        private Dictionary<Guid, InspectorWrapper> InspectorWrappers = new Dictionary<Guid, InspectorWrapper>();
        private ExchangeWebService ExchangeSync;

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            Env.CheckFolders();
            LogUtil.ConfigureLogging(Env.OutlookPath);

            GlobalClass.Sync_Automatically = Properties.Settings.Default.Sync_Automatically;
            GlobalClass.Sync_Interval = Properties.Settings.Default.Sync_Interval;

            try
            {
                // Reading SharedDatabase opens the database. Both a null result and an exception
                // leave DatabaseDecrypted false.
                GlobalClass.DatabaseDecrypted = SqlUtil.SharedDatabase != null;
            }
            catch (Exception ex)
            {
                GlobalClass.DatabaseDecrypted = false;
                Log.ErrorException("The database cannot be opened; the ribbon stays hidden", ex);
            }

            // Before any form-region manifest is asked for: InitializeManifest reads it.
            string ExchangeAddress = ExchangeAccountAddress();
            GlobalClass.IsExchangePresent = ExchangeAddress != null;

            // The job file is copied from the assembly only when it is absent, so an existing
            // file, edited or not, is kept across restarts.
            if (!File.Exists(Env.OutlookJobFilePath))
            {
                using (Stream Jobs = typeof(ThisAddIn).Assembly.GetManifestResourceStream("Ralsalio.Outlook.Outlook Jobs.xml"))
                using (FileStream Target = File.Create(Env.OutlookJobFilePath))
                {
                    Jobs.CopyTo(Target);
                }
            }
            // The scheduler is created only after the job file is certain to exist.
            Scheduler = new QuartzScheduler(Product.OutlookAddIn, Env.OutlookJobFilePath);
            Scheduler.Start();

            Inspectors = this.Application.Inspectors;
            Inspectors.NewInspector += new Outlook.InspectorsEvents_NewInspectorEventHandler(Inspectors_NewInspector);

            // ExchangeAddress is non-null here, since IsExchangePresent was set from it.
            if (GlobalClass.IsExchangePresent)
            {
                try
                {
                    ExchangeService Service = new ExchangeService();
                    Service.UseDefaultCredentials = true;
                    // Autodiscover finds the Exchange Web Services endpoint from the SMTP address
                    // and logs on with the Windows user's credentials. Any failure in this block
                    // is logged, and the add-in runs on without Exchange sync.
                    Service.AutodiscoverUrl(ExchangeAddress);
                    ExchangeSync = new ExchangeWebService(Service);
                    ExchangeSync.Start();
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Exchange synchronisation cannot start", ex);
                }
            }
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            if (ExchangeSync != null)
            {
                ExchangeSync.Stop();
                ExchangeSync = null;
            }

            if (Inspectors != null)
            {
                // Removed with a new delegate for the same method and target, which matches the
                // one added at startup.
                Inspectors.NewInspector -= new Outlook.InspectorsEvents_NewInspectorEventHandler(Inspectors_NewInspector);
                Inspectors = null;
            }
            InspectorWrappers.Clear();

            if (Scheduler != null)
            {
                Scheduler.Stop(true);
            }

            // Disposed last, after Exchange sync and the scheduler have been stopped.
            SqlUtil.DisposeSharedDatabase();
        }

        protected override Office.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            // VSTO asks for this before Startup runs, so the Ribbon is constructed before the
            // GlobalClass state set in Startup exists.
            return new Ribbon(this.Application);
        }

        /// <summary>
        /// Makes the ribbon ask again for the automatic-synchronisation toggle and interval.
        /// </summary>
        public void RefreshCombobox()
        {
            // RibbonUI is null until Ribbon_Load sets it. Invalidate makes Outlook call the
            // ribbon's callbacks again for every control.
            if (RibbonUI != null)
            {
                RibbonUI.Invalidate();
            }
        }

        /// <summary>
        /// The SMTP address of the profile's Exchange account, or null without one.
        /// </summary>
        private string ExchangeAccountAddress()
        {
            // The first Exchange account in the session's order wins. For example, with a POP
            // account listed before an Exchange one, the Exchange account's address is returned.
            foreach (Outlook.Account Account in this.Application.Session.Accounts)
            {
                if (Account.AccountType == Outlook.OlAccountType.olExchange)
                {
                    return Account.SmtpAddress;
                }
            }
            return null;
        }

        private void Inspectors_NewInspector(Outlook.Inspector Inspector)
        {
            // Mail items get the mail wrapper and any other item the general one. A null result
            // leaves the inspector unwatched.
            InspectorWrapper Wrapper = Inspector.CurrentItem is Outlook.MailItem ? InspectorWrapper.GetMailWrapperFor(Inspector) : InspectorWrapper.GetWrapperFor(Inspector);
            if (Wrapper != null)
            {
                Wrapper.Closed += new InspectorWrapperClosedEventHandler(Wrapper_Closed);
                // Each Id is a new Guid, so the indexer adds an entry rather than replacing one.
                InspectorWrappers[Wrapper.Id] = Wrapper;
            }
        }

        private void Wrapper_Closed(Guid Id)
        {
            // Remove with an Id not in the table returns false without error.
            InspectorWrappers.Remove(Id);
        }
    }
}

/*
 * Provides a Quartz job base that reaches Outlook over COM to find and open mail folders in the
 * default store. The Outlook application is created lazily and kept in a field. GetFolderList
 * walks the store from its root to collect matching folder paths and records the root path as a
 * prefix, which SetOutlookFolder later strips when turning a path into a folder object. Namespace,
 * store and intermediate folder objects are released with FinalReleaseComObject after use, while
 * the resolved folder and the application are held until ReleaseOutlookObjects runs from Dispose
 * or the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NLog;
using Quartz;
using System.Runtime.InteropServices;

namespace Ralsalio.Outlook.Scheduler.Jobs
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    public class ScanOutlook : Ralsalio.Scheduler.Jobs.Base, IDisposable
    {
        /// <summary>
        /// Set by SetOutlookFolder; this object holds the COM reference and frees it in
        /// ReleaseOutlookObjects.
        /// </summary>
        protected Outlook.Folder OutlookFolder = null;
        /// <summary>
        /// Null until GetFolderList runs, which replaces it with a new list on every call, even
        /// when Outlook cannot be reached.
        /// </summary>
        protected List<string> Folders = null;

        private Logger Log = LogManager.GetCurrentClassLogger();

        // If we are asked to filter folders, make it emails only.  The default is to return the specified folder and all others recursively
        protected Outlook.OlItemType FilterFoldersByType = Outlook.OlItemType.olMailItem;

        /// <summary>
        /// Set by GetFolderList to the root folder's path; while it is empty, SetOutlookFolder
        /// treats paths as already relative to the root.
        /// </summary>
        protected string RootFolderPrefix = "";

        #region Instantiation and destruction
        /// <summary>
        /// Stops the COM objects from being released a second time when Dispose is called more than
        /// once.
        /// </summary>
        private bool Disposed = false;

        ~ScanOutlook()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Disposing flag does not change what is freed; both Dispose and the finalizer release
        /// the same Outlook objects.
        /// </summary>
        public virtual void Dispose(bool Disposing)
        {
            if (!Disposed)
            {
                ReleaseOutlookObjects();
                Disposed = true;
            }
        }

        protected void ReleaseOutlookObjects()
        {
            Folders = null;
            if (OutlookFolder != null)
            {
                Marshal.FinalReleaseComObject(OutlookFolder);
                OutlookFolder = null;
            }
            if (mOutlookApplication != null)
            {
                Marshal.FinalReleaseComObject(mOutlookApplication);
                mOutlookApplication = null;
            }
        }
        #endregion

        #region Properties
        protected Outlook.Application mOutlookApplication = null;
        protected Outlook.Application OutlookApplication
        {
            get 
            {
                // A failed creation leaves the field null, so callers get null and the next access
                // tries again.
                if (mOutlookApplication == null)
                {
                    try
                    {
                        mOutlookApplication = new Outlook.Application();
                    }
                    catch (COMException ex)
                    {
                        // Something wrong with Outlook
                        SetLastException(ex);
                        Log.WarnException("Unable to create or connect to an instance of Outlook", ex);
                    }
                }
                return mOutlookApplication; 
            }
        }
        #endregion

        protected void SetOutlookFolder(string Path)
        {
            // With prefix "\\\\Mailbox" and path "\\\\Mailbox\\Inbox\\Work", the replace leaves
            // "\\Inbox\\Work", trimming gives "Inbox\\Work", and the split yields "Inbox" and
            // "Work".
            string sPath = (string.IsNullOrEmpty(RootFolderPrefix) ? Path : Path.Replace(RootFolderPrefix, "")).TrimStart('\\');
            string[] sFolders = sPath.Split('\\');

            Outlook.NameSpace outlookNS = null;
            Outlook.Store store = null;
            Outlook.Folder rootFolder = null;
            Outlook.Folder subFolder = null;

            try
            {
                outlookNS = OutlookApplication.GetNamespace("MAPI");
                store = outlookNS.DefaultStore;
                rootFolder = store.GetRootFolder() as Outlook.Folder;
                // An empty path splits into one empty segment, so the loop is skipped and the
                // store root becomes the folder.
                for (int i = 0; i < sFolders.Length && sFolders[0] != ""; i++)
                {
                    subFolder = rootFolder.Folders[sFolders[i]] as Outlook.Folder;
                    if (subFolder == null)
                    {
                        // Sub folder does not exist !!!
                        break;
                    }
                    // The parent is released before stepping down, so only the deepest folder
                    // reached stays referenced.
                    if (rootFolder != null) { Marshal.FinalReleaseComObject(rootFolder); rootFolder = null; }
                    rootFolder = subFolder;
                }
                // If a segment is not found, the walk stops early and the deepest folder found so
                // far is kept.
                OutlookFolder = rootFolder;
            }
            catch (COMException ex)
            {
                SetLastException(ex);
                Log.ErrorException("Cannot gain access to Outlook data store/root folder", ex);
            }
            finally
            {
                // The folder now held in OutlookFolder must stay alive, so these locals are only
                // cleared, not released.
                subFolder = null;
                rootFolder = null;
                if (store != null)
                {
                    Marshal.FinalReleaseComObject(store);
                    store = null;
                }
                if (outlookNS != null)
                {
                    Marshal.FinalReleaseComObject(outlookNS);
                    outlookNS = null;
                }
            }
        }

        protected void GetFolderList(Outlook.Folder Folder)
        {
            foreach (Outlook.Folder subFolder in Folder.Folders)
            {
                // Only folders whose default item type matches the filter are listed, but every
                // subfolder is still searched, so mail folders nested below other kinds of folders
                // are found.
                if (subFolder.DefaultItemType == FilterFoldersByType)
                {
                    Folders.Add(subFolder.FolderPath);
                }
                GetFolderList(subFolder);
            }
        }

        protected void GetFolderList()
        {
            Folders = new List<string>();

            if (OutlookApplication == null)
            {
                return;
            }

            Outlook.NameSpace outlookNS = null;
            Outlook.Folder rootFolder = null;
            Outlook.Store store = null;

            try
            {
                outlookNS = OutlookApplication.GetNamespace("MAPI");
                store = outlookNS.DefaultStore;
                string SDF = store.FilePath;
                rootFolder = store.GetRootFolder() as Outlook.Folder;
                // Stored so that SetOutlookFolder can turn the full paths in Folders back into
                // paths relative to the root.
                RootFolderPrefix = rootFolder.FolderPath;
                if (rootFolder.DefaultItemType == FilterFoldersByType)
                {
                    Folders.Add(rootFolder.FolderPath);
                }
                GetFolderList(rootFolder);
                // Exclude "Deleted Items" folder always
                string Excluded = string.Format("{0}\\Deleted Items", rootFolder.FolderPath);
                // Only this exact path is removed; folders beneath Deleted Items stay in the list.
                if (Folders.Contains(Excluded))
                {
                    Folders.Remove(Excluded);
                }
            }
            catch (COMException ex)
            {
                SetLastException(ex);
                // A store that is in use is logged as a warning rather than an error; Folders
                // keeps whatever paths were collected before the failure.
                if (ex.Message.Contains("is in use and cannot be accessed"))
                {
                    Log.WarnException(string.Format("Cannot gain access to Outlook data store/root folder - {0}", ex.Message), ex);
                }
                else
                {
                    Log.ErrorException(string.Format("Cannot gain access to Outlook data store/root folder - {0}", ex.Message), ex);
                }
            }
            finally
            {
                if (rootFolder != null)
                {
                    Marshal.FinalReleaseComObject(rootFolder);
                    rootFolder = null;
                }
                if (store != null)
                {
                    Marshal.FinalReleaseComObject(store);
                    store = null;
                }
                if (outlookNS != null)
                {
                    Marshal.FinalReleaseComObject(outlookNS);
                    outlookNS = null;
                }
            }
        }

        protected override bool Initialise(JobExecutionContext Context)
        {
            try
            {
                if (!Env.OutlookAddinInstalled)
                {
                    Log.Info("Outlook/Outlook add-in not installed - disabling schedule!");

                    // After its trigger is removed, the job still goes on to base.Initialise
                    // below.
                    Context.Scheduler.UnscheduleJob(Context.Trigger.Name, Context.Trigger.Group);
                }
            }
            catch (Exception ex)
            {
                SetLastException(ex);
                Log.ErrorException(ex.Message, ex);
                SaveData(Context);
                // Any failure here, including from unscheduling, ends initialisation with false
                // after SaveData is called.
                return false;
            }
            return base.Initialise(Context);
        }
    }
}

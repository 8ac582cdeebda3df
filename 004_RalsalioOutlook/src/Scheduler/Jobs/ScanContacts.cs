/*
 * Reconciles the Ralsalio card contacts held in Outlook contact folders with the contacts scan
 * index, one folder at a time. Execute opens a fresh Outlook session and fetches the folder list
 * if none was carried over. It then loops up to a threshold: GetItemList takes the first folder,
 * lists its card contacts, compares them with the index entries for that folder and marks each
 * difference Add or Delete, and ProcessItem applies one item per pass. The pending folders and
 * items are written back to the job data map, so a capped or interrupted run resumes where it
 * stopped. All index writes in a run fall within one transaction, which is committed in Execute's
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Ralsalio;
using Ralsalio.Actions.Items;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Microsoft.Office.Interop.Outlook;
using Ralsalio.Actions;
using Ralsalio.Outlook.Properties;
using Ralsalio.Scheduler.Jobs;
using Quartz;
using Task = System.Threading.Tasks.Task;
using Exception = System.Exception;

namespace Ralsalio.Outlook.Scheduler.Jobs
{
    public class ScanContacts : ScanOutlook, Quartz.IJob, Quartz.IStatefulJob
    {
        public ScanContacts() { }

        private readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private string DownloadsIndexFolder = "";
        private string ContactsIndexFolder = "";
        private string CardsIndexFolder = "";
        private string CurrentFolder = "";

        private ScanIndex DownloadsIndex;
        private ScanIndex ContactsIndex;
        private CardsIndex CardsIndex;

        /// <summary>
        /// Pending work for the current folder, with the next item at index 0. Null means the list
        /// must be rebuilt from the next folder in Folders.
        /// </summary>
        private List<Contact> Contacts = null;

        /// <summary>
        /// Only the three index folders are stored here. Missing or empty values are replaced with
        /// the Env defaults in LoadData.
        /// </summary>
        public static JobDetail Create(string Name, string Group, string DownloadsIndexFolder, string ContactsIndexFolder, string CardsIndexFolder)
        {
            var jobDetail = new JobDetail(Name, Group, typeof(ScanContacts));

            var jobData = new JobDataMap();

            jobData["DownloadsIndexFolder"] = DownloadsIndexFolder;
            jobData["ContactsIndexFolder"] = ContactsIndexFolder;
            jobData["CardsIndexFolder"] = CardsIndexFolder;

            jobDetail.JobDataMap = jobData;

            return jobDetail;
        }

        /// <summary>
        /// Reads the merged map, so trigger data can override job data. The "as" casts yield null
        /// when Folders or Items are absent or of another type, and Execute then rebuilds them.
        /// </summary>
        public override void LoadData(JobExecutionContext Context)
        {
            var jobData = Context.MergedJobDataMap;

            DownloadsIndexFolder = jobData.GetString("DownloadsIndexFolder");
            ContactsIndexFolder = jobData.GetString("ContactsIndexFolder");
            CardsIndexFolder = jobData.GetString("CardsIndexFolder");

            Folders = jobData["Folders"] as List<string>;

            Contacts = jobData["Items"] as List<Contact>;

            if (string.IsNullOrEmpty(DownloadsIndexFolder)) { DownloadsIndexFolder = Env.DownloadsIndexFolder; }
            if (string.IsNullOrEmpty(ContactsIndexFolder)) { ContactsIndexFolder = Env.ContactsIndexFolder; }
            if (string.IsNullOrEmpty(CardsIndexFolder)) { CardsIndexFolder = Env.CardsIndexFolder; }
        }

        /// <summary>
        /// Writes to the job's own map rather than the merged one, because Quartz keeps that map
        /// between runs of a stateful job.
        /// </summary>
        public override void SaveData(JobExecutionContext Context)
        {
            // Put persistent data back into the context for the restart
            var jobData = Context.JobDetail.JobDataMap;

            jobData["CurrentFolder"] = CurrentFolder;

            jobData["Folders"] = Folders;

            jobData["Items"] = Contacts;

            jobData["Errors"] = Errors;
            jobData["LastException"] = LastException;
        }

        /// <summary>
        /// Returns false before opening anything if any of the three folders is null or empty,
        /// leaving all indexes unopened.
        /// </summary>
        public override bool Arm()
        {
            if (DownloadsIndexFolder == null) { return false; }
            if (DownloadsIndexFolder == "") { return false; }
            if (ContactsIndexFolder == null) { return false; }
            if (ContactsIndexFolder == "") { return false; }
            if (CardsIndexFolder == null) { return false; }
            if (CardsIndexFolder == "") { return false; }

            DownloadsIndex = new ScanIndex(Env.DownloadsSource);
            DownloadsIndex.Open(DownloadsIndexFolder);

            ContactsIndex = new ScanIndex(Env.ContactsSource);
            ContactsIndex.Open(ContactsIndexFolder);

            CardsIndex = new CardsIndex();
            CardsIndex.Open(CardsIndexFolder);

            return true;
        }

        /// <summary>
        /// Each index is null-checked and then set to null, so a call after a partial Arm, or a
        /// second call, skips whatever is already released. Contacts is cleared here, which is why
        /// Execute must call SaveData first.
        /// </summary>
        public override void Disarm()
        {
            Contacts = null;

            // Release OutlookFolder.Items
            ReleaseOutlookObjects();

            if (CardsIndex != null)
            {
                CardsIndex.Close();
                CardsIndex.Dispose();
                CardsIndex = null;
            }

            if (ContactsIndex != null)
            {
                ContactsIndex.Close();
                ContactsIndex.Dispose();
                ContactsIndex = null;
            }

            if (DownloadsIndex != null)
            {
                DownloadsIndex.Close();
                DownloadsIndex.Dispose();
                DownloadsIndex = null;
            }
        }

        /// <summary>
        /// Contacts is reset to an empty list before anything else, so with no folders left the
        /// result is an empty list, which Execute treats as nothing to do.
        /// </summary>
        private void GetItemList()
        {
            Contacts = new List<Contact>();

            if (Folders.Count <= 0) { Log.Debug("No items to process"); return; }

            Items OutlookItems = null;

            try
            {
                CurrentFolder = Folders[0];

                Log.Trace("Processing folder '{0}'", CurrentFolder);

                SetOutlookFolder(CurrentFolder);

                // Restricts to items whose message class starts with IPM.Contact.Ralsalio, so only
                // card contacts are listed.
                string OlFilter = "@SQL=\"http://schemas.microsoft.com/mapi/proptag/0x001a001e\" LIKE 'IPM.Contact.Ralsalio%'";

                OutlookItems = OutlookFolder.Items.Restrict(OlFilter);

                // Each item's COM objects are released in the inner finally, so references do not
                // pile up while a large folder is enumerated.
                foreach (var OutlookFolderItem in OutlookItems)
                {
                    Microsoft.Office.Interop.Outlook.ContactItem OlItem = null;
                    Microsoft.Office.Interop.Outlook.UserProperties OlItemProperties = null;
                    Microsoft.Office.Interop.Outlook.UserProperty OlItemProperty = null;
                    Microsoft.Office.Interop.Outlook.UserProperty OlItemPropertyCardNum = null;

                    try
                    {
                        OlItem = OutlookFolderItem as Microsoft.Office.Interop.Outlook.ContactItem;

                        OlItemProperties = OlItem.UserProperties;
                    }
                    catch (COMException CErr)
                    {
                        SetLastException(CErr);
                        Log.ErrorException("Cannot reference Outlook User Property 'Card Num'", CErr);
                    }
                
                    try
                    {
                        OlItemPropertyCardNum = OlItemProperties.Find("Card Num");
                        OlItemProperty = OlItemProperties.Find("ShortCode");

                        // Only items carrying a "Card Num" property are listed. ShortCode is
                        // optional and is passed as null when absent.
                        if (OlItemPropertyCardNum != null)
                        {
                            Contacts.Add(new Contact(
                                CurrentFolder,
                                OlItem.EntryID,
                                (OlItemProperty != null) ? OlItemProperty.Value as string : null,
                                OlItemPropertyCardNum.Value as string,
                                OlItem.CreationTime,
                                OlItem.LastModificationTime,
                                Ralsalio.Card.Audit.CurrentUserVersion
                                )
                            );
                        }
                    }
                    catch (COMException CErr)
                    {
                        SetLastException(CErr);
                        Log.ErrorException("Error adding Outlook ContactItem entry to list", CErr);
                    }
                    finally
                    {
                        if (OlItemPropertyCardNum != null) { Marshal.FinalReleaseComObject(OlItemPropertyCardNum); OlItemPropertyCardNum = null; }
                        if (OlItemProperties != null) { Marshal.FinalReleaseComObject(OlItemProperties); OlItemProperties = null; }
                        if (OlItem != null) { Marshal.FinalReleaseComObject(OlItem); OlItem = null; }
                    }

                    continue;
                }

                // Get Indexed Contacts
                var FilterQuery = new BooleanQuery();

                FilterQuery.Add(new BooleanClause(new TermQuery(new Term("Source", Env.ContactsSource)), BooleanClause.Occur.MUST));
                FilterQuery.Add(new BooleanClause(new TermQuery(new Term("Filter", CurrentFolder)), BooleanClause.Occur.MUST ));

                var DocumentRows = ContactsIndex.Documents(FilterQuery, new string[] { "Filter", "Reference", "ShortCode", "CardId", "SourceInserted", "SourceUpdated", "Audit.UserVersion" });

                var IndexedContacts = DocumentRows.Select<Document, Actions.Items.Contact>(delegate(Document DocumentRow)
                {
                    return new Actions.Items.Contact(DocumentRow);

                }).ToList();
                                
                // Uses Contact equality through Contains. Example: Outlook holds A and B and the
                // index holds B and C; Contacts becomes A marked Add, B unmarked, and C appended
                // and marked Delete.
                IdentifyFilesToDelete(IndexedContacts);
                IdentifyFilesToAdd(IndexedContacts);

                // The folder is removed only after both lists are built; after a COM failure above,
                // the catch below removes it so the scan moves on to the next one.
                Folders.RemoveAt(0);
            }
            catch (COMException CErr)
            {
                SetLastException(CErr);
                Log.ErrorException("Error referring to Outlook Folder items", CErr);
                Folders.RemoveAt(0);
            }
            finally
            {
                if (OutlookItems != null) { Marshal.FinalReleaseComObject(OutlookItems); OutlookItems = null; }
                if (OutlookFolder != null) { Marshal.FinalReleaseComObject(OutlookFolder); OutlookFolder = null; }
            }
        }

        private void IdentifyFilesToAdd(List<Contact> IndexedContacts)
        {
            // Contacts not found among the indexed entries are the ones the index lacks.
            var FilesToAdd = Contacts.Where(Contact => !IndexedContacts.Contains(Contact));

            foreach (var Item in FilesToAdd)
            {
                Item.Action = "Add";
            }
        }

        private void IdentifyFilesToDelete(List<Contact> IndexedContacts)
        {
            // Indexed entries missing from Outlook are appended to Contacts, so the same work list
            // drives both adds and deletes.
            var FilesToDelete = IndexedContacts.Where(IndexedContact => !Contacts.Contains(IndexedContact));

            foreach (var Item in FilesToDelete)
            {
                Item.Action = "Delete";
                Contacts.Add(Item);
            }
        }

        public override void Execute(JobExecutionContext Context)
        {
            Queue = false;

            if (!Initialise(Context))
            {
                return;
            }

            FilterFoldersByType = OlItemType.olContactItem;

            // The transaction is opened before the loop, so every add and delete in this run is
            // committed together in the finally block.
            try
            {
                ContactsIndex.BeginTransaction();

                SetErrors(false);

                // This is important, each scan MUST have
                // a fresh Outlook session if the defaults
                // database changes after an import!
                if (mOutlookApplication != null)
                {
                    Marshal.FinalReleaseComObject(mOutlookApplication);
                    mOutlookApplication = null;
                }

                // Folders is null only when there is no carried-over list, for example on a first
                // run or after a previous run finished every folder.
                if (Folders == null) { GetFolderList(); }

                var Count = 0;

                // Each counted pass handles one item, so Env.OutlookCountThreshold caps the items
                // processed per run. The rest are saved for the next run.
                while ((Count < Env.OutlookCountThreshold) && (Folders != null))
                {
                    if (Interrupted) { break; }

                    if (Contacts == null) { GetItemList(); }

                    // With no folders left and nothing pending, setting Folders to null ends the
                    // loop after the continue below.
                    if ((Folders.Count == 0) && (Contacts.Count == 0)) { Folders = null; }

                    // An empty list is cleared so the next pass builds one from the next folder.
                    // The continue skips the count, so empty folders do not use up the threshold.
                    if (Contacts.Count == 0) { Contacts = null; continue; }

                    try
                    {
                        ProcessItem();
                    }
                    catch (Exception Err)
                    {
                        var TestFolder = "";
                        var TestItem = "";
                        var TestCard = "";

                        // Logs the folder, entry id and card id of the item now at the head of the
                        // list, to give the error some context.
                        if (Contacts.Count > 0) { TestFolder = Contacts[0].Folder; TestItem = Contacts[0].EntryId; TestCard = Contacts[0].CardId; }
                        SetLastException(Err);
                        Log.ErrorException(string.Format("{0} - {1} | {2} | {3}", Err.Message, TestFolder, TestItem, TestCard), Err);
                    }

                    // Counts the pass whether or not the item succeeded.
                    Count += 1;                    
                }
            }
            catch (Exception Err)
            {
                SetLastException(Err);
                Log.ErrorException(Err.Message, Err);
            }
            finally
            {
                // Commits whatever changes were made, even if the loop threw. SaveData runs before
                // Disarm because Disarm sets Contacts to null.
                if (ContactsIndex.InTransaction)
                {
                    ContactsIndex.Optimise(true);
                    ContactsIndex.CommitTransaction();
                }

                SaveData(Context);

                Disarm();
            }

            base.Execute(Context);

            // Forces collection so that unreferenced COM wrappers are finalised and their Outlook
            // references released before the job returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Takes the head of the list and always removes it in finally, whatever the outcome, so a
        /// failing item is dropped rather than retried, and each call shortens the list by one.
        /// </summary>
        private bool ProcessItem()
        {
            if (Contacts.Count <= 0)
            {
                Log.Debug("No items to process");
                return false;
            }

            var DeleteItem = Contacts[0];

            try
            {
                var ProcessOk = ProcessItem(DeleteItem);
                if (!ProcessOk) { return false; }

            }
            catch (Exception Err)
            {
                Log.Error(Err.Message);
                return false;
            }
            finally
            {
                Contacts.Remove(DeleteItem);
            }

            return true;
        }

        /// <summary>
        /// Returns a scanned card only if CardsIndex finds the card, its audit allows it to be a
        /// contact, and DownloadsIndex holds non-empty JSON for it. Otherwise it returns null.
        /// </summary>
        private Ralsalio.Card.Scanned GetItemJson(Actions.Items.Contact Item)
        {
            var DownloadsCard = CardsIndex.Card(Item.ShortCode, Item.CardId, new string[] { "ShortCode", "CardId", "Audit.FromFileSystem", "Audit.FromDownload", "Audit.FromAttachment", "Audit.IsContact", "Audit.IsLatest" });

            if (DownloadsCard != null)
            {
                // Comparing a nullable bool with true already excludes null.
                if ((DownloadsCard.Audit.CanBeContact == true) && (DownloadsCard.Audit.CanBeContact != null))
                {
                    // The downloads key joins ShortCode and CardId with a bar; for example, "AB"
                    // and "123" give "AB|123".
                    var Scanned = DownloadsIndex.Card(Env.DownloadsSource, string.Format("{0}|{1}", Item.ShortCode, Item.CardId), Item.ShortCode, Item.CardId);

                    if ((Scanned != null) && (!String.IsNullOrEmpty(Scanned.Json)))
                    {
                        return Scanned;
                    }
                }
            }

            return null;
        }
            
        /// <summary>
        /// Items present in both Outlook and the index carry neither action, fall through the
        /// switch and return true without changing the index.
        /// </summary>
        private bool ProcessItem(Actions.Items.Contact Item)
        {
            switch (Item.Action)
            {
                case "Add":

                    var Card = GetItemJson(Item);

                    if ((Card == null) || (String.IsNullOrEmpty(Card.Json)))
                    {
                        Log.Debug(string.Format("Unable to retrieve Card contents for Card Number {0}", Item.CardId));
                        return false;
                    }

                    // A null result means the index skipped the add, which is reported as a
                    // failure.
                    var AddContactOk = ContactsIndex.Add(Env.ContactsSource, Item.Reference, Card.Related, Card.Ads, Card.Json, Item.Created, Item.Updated);

                    if (AddContactOk == null) { Log.Debug(string.Format("Skipping contact '{0}' for Scan Index", Item.Reference)); return false; }

                    Log.Debug(string.Format("Added contact '{0}' to Scan Index", Item.Reference));

                    break;

                case "Delete":

                    var DeleteContactOk = ContactsIndex.Delete(Env.ContactsSource, Item.Reference);

                    if (!DeleteContactOk) { Log.Debug(string.Format("Skipping contact '{0}' for Scan Index", Item.Reference)); return false; }

                    Log.Debug(string.Format("Deleted contact '{0}' from Scan Index", Item.Reference));

                    break;
            }

            return true;
        }
    }
}

/*
 * Incrementally syncs card attachments found in Outlook mail folders into a Lucene scan index,
 * working through a bounded number of items each run and carrying the remainder over through the
 * job's data map. For the first pending folder, GetItemList gathers matching attachments and sets
 * an Action on each one: "Update", "Add" or "Delete". Execute then drains that list one item at a
 * time through ProcessItem, which reads the card JSON from the mail and updates the index and
 * database. LoadData and SaveData carry Folders, Items and CurrentFolder between runs. Arm and
 * Disarm open and close the index and database around each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quartz;
using Microsoft.Office.Interop.Outlook;
using Lucene;
using Lucene.Net;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using System.IO;
using Ralsalio.Actions.Items;
using System.Security;
using NLog;
using Ralsalio.Sql;
using Ralsalio.Card;
using Attachment = Ralsalio.Actions.Items.Attachment;
using Exception = System.Exception;
using File = System.IO.File;


namespace Ralsalio.Outlook.Scheduler.Jobs
{
  /// <summary>
  /// Stateful Quartz job, so the JobDataMap that SaveData writes back is what LoadData reads on the
  /// next execution.
  /// </summary>
  public class ScanAttachments : ScanOutlook, Ralsalio.Scheduler.Jobs.IJob, IStatefulJob
  {
    private NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
    private String ImagesFolder = "";
    private String AttachmentsIndexFolder = "";
    private String DatabasePath = "";

    /// <summary>
    /// Passed unchanged to the RalsalioDatabase constructor in Arm.
    /// </summary>
    private SecureString DatabaseKey;

    private String TemporaryFolder = "";
    /// <summary>
    /// Folder whose attachments are in the pending list. GetItemList sets it to Folders[0], and
    /// SaveData persists it.
    /// </summary>
    private String CurrentFolder = "";

    private ScanIndex AttachmentsIndex;
    private RalsalioDatabase Database;

    /// <summary>
    /// Work queue for the current folder, each entry carrying an Action. A null list means the next
    /// folder still has to be scanned, and an empty list means the folder is finished.
    /// </summary>
    private IList<Attachment> Attachments;
    /// <summary>
    /// Attachments successfully added and deleted during this run. Execute passes them to the
    /// DeleteImages job it queues at the end.
    /// </summary>
    private IList<Attachment> Added { get; set; }
    private IList<Attachment> Deleted { get; set; }

    /// <summary>
    /// Builds the job definition, storing every setting in the JobDataMap so LoadData can read it
    /// back when the job fires.
    /// </summary>
    public static JobDetail Create(String Name, String Group, String ImagesFolder, String TemporaryFolder, String AttachmentsIndexFolder, String DatabasePath, SecureString DatabaseKey)
    {
      JobDetail Detail = new JobDetail(Name, Group, typeof(ScanAttachments));
      JobDataMap Data = new JobDataMap();
      Data["ImagesFolder"] = ImagesFolder;
      Data["TemporaryFolder"] = TemporaryFolder;
      Data["AttachmentsIndexFolder"] = AttachmentsIndexFolder;
      Data["DatabasePath"] = DatabasePath;
      Data["DatabaseKey"] = DatabaseKey;
      Detail.JobDataMap = Data;
      return Detail;
    }

    /// <summary>
    /// Reads settings from the merged job and trigger data, then falls back to Env defaults (and
    /// the web service key) for any value that is null or empty.
    /// </summary>
    public override void LoadData(JobExecutionContext Context)
    {
      JobDataMap Data = Context.MergedJobDataMap;

      ImagesFolder = Data.GetString("ImagesFolder");
      TemporaryFolder = Data.GetString("TemporaryFolder");
      AttachmentsIndexFolder = Data.GetString("AttachmentsIndexFolder");
      DatabasePath = Data.GetString("DatabasePath");
      DatabaseKey = (SecureString)Data.Get("DatabaseKey");

      // Folder list and pending items left over from the previous run. They are null on the first
      // run, which makes Execute rebuild the folder list and scan a folder.
      Folders = Data["Folders"] as List<String>;
      Attachments = Data["Items"] as List<Attachment>;

      if (String.IsNullOrEmpty(ImagesFolder))
      {
        ImagesFolder = Env.ImagesFolder;
      }

      if (String.IsNullOrEmpty(TemporaryFolder))
      {
        TemporaryFolder = Env.TemporaryFolder;
      }

      if (String.IsNullOrEmpty(AttachmentsIndexFolder))
      {
        AttachmentsIndexFolder = Env.AttachmentsIndexFolder;
      }

      if (String.IsNullOrEmpty(DatabasePath))
      {
        DatabasePath = Env.RalsalioDatabasePath;
      }

      if (DatabaseKey == null)
      {
        DatabaseKey = Ralsalio.Web.Service.DatabaseKey;
      }
    }

    /// <summary>
    /// Writes to the JobDetail's own map rather than the merged one, so the progress state persists
    /// with the job. It must run before Disarm, which nulls Attachments.
    /// </summary>
    public override void SaveData(JobExecutionContext Context)
    {
      JobDataMap Data = Context.JobDetail.JobDataMap;
      Data["CurrentFolder"] = this.CurrentFolder;
      Data["Folders"] = this.Folders;
      Data["Items"] = this.Attachments;
      Data["Errors"] = this.Errors;
      Data["LastException"] = this.LastException;
    }

    /// <summary>
    /// Returns false when either the index folder or the database path is null or empty, before
    /// anything is opened.
    /// </summary>
    public override Boolean Arm()
    {
      if (AttachmentsIndexFolder == null)
      {
        return false;
      }

      if (AttachmentsIndexFolder == "")
      {
        return false;
      }

      if (DatabasePath == null)
      {
        return false;
      }

      if (DatabasePath == "")
      {
        return false;
      }

      // Fresh per-run result lists, created here so ProcessItem and the final check in Execute
      // always have them once Arm succeeds.
      Added = new List<Attachment>();
      Deleted = new List<Attachment>();

      AttachmentsIndex = new ScanIndex(Env.AttachmentsSource);
      AttachmentsIndex.Open(AttachmentsIndexFolder);


      Database = new RalsalioDatabase(DatabasePath, DatabaseKey);
      if (Database == null)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Releases everything Arm opened, plus Outlook COM objects. It also clears Attachments, which
    /// is why Execute calls SaveData first.
    /// </summary>
    public override void Disarm()
    {
      Attachments = null;
      ReleaseOutlookObjects();

      if (Database != null)
      {
        Database.Dispose();
        Database = null;
      }

      if (AttachmentsIndex != null)
      {
        AttachmentsIndex.Close();
        AttachmentsIndex.Dispose();
        AttachmentsIndex = null;
      }
    }

    /// <summary>
    /// Builds the action list for the first folder in Folders. It reads every mail with attachments
    /// whose file name ends in "." + Env.FileExtension, compares them with the index entries for
    /// that folder, and keeps only the entries that need an Update, Add or Delete. With an empty
    /// Folders list it leaves Attachments empty and returns.
    /// </summary>
    private void GetItemList()
    {
      Attachments = new List<Attachment>();

      if (Folders.Count <= 0)
      {
        Log.Debug("No items to process");
        return;
      }

      Items outlookItems = null;
      try
      {
        // Retrieve Items
        CurrentFolder = Folders[0];
        Log.Trace("Processing folder '{0}'", CurrentFolder);
        SetOutlookFolder(CurrentFolder);

        // DASL filter so that only items flagged as having attachments are enumerated.
        outlookItems = OutlookFolder.Items.Restrict("@SQL=(\"urn:schemas:httpmail:hasattachment\" = 1)");


        foreach (Object Item in outlookItems)
        {
          MailItem mailItem = null;
          Microsoft.Office.Interop.Outlook.Attachments attachments = null;
          try
          {
            // Items that aren't MailItem leave attachments null and are skipped. A COM failure
            // here is logged, and the loop moves to the next item.
            mailItem = Item as MailItem;
            if (mailItem != null)
            {
              attachments = mailItem.Attachments;
            }
          }
          catch (System.Runtime.InteropServices.COMException exception)
          {
            SetLastException(exception);
            Log.ErrorException("Cannot reference Outlook mail item and/or attachments", exception);

          }
          try
          {

            if (attachments != null)
            {
              foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in attachments)
              {
                // Only attachments with the card file extension are read. Other attachments on the
                // same mail are ignored.
                if (attachment.FileName.EndsWith(String.Format(".{0}", Env.FileExtension)))
                {
                  String json = null;
                  // The card is saved under a GUID-named file in TemporaryFolder so each
                  // attachment gets a distinct name. The file is deleted right after its text is
                  // read.
                  String tempFilename = String.Format("{0}\\{1}", TemporaryFolder, Guid.NewGuid().ToString());
                  attachment.SaveAsFile(tempFilename);
                  if (File.Exists(tempFilename))
                  {
                    json = File.ReadAllText(tempFilename);
                    File.Delete(tempFilename);
                  }
                  // Any failure parsing the card or building the entry is logged, and only that
                  // attachment is skipped. The rest of the mail and the folder continue.
                  try
                  {
                    Ralsalio.Card.Base cardBase = CardUtil.FirstCardFromString(json);

                    Attachments.Add(
                      new Attachment(CurrentFolder, mailItem.EntryID, attachment.FileName,
                              mailItem.CreationTime, mailItem.LastModificationTime, cardBase.Audit.JsonCreated, cardBase.Audit.UserVersion)
                              {
                                ShortCode = cardBase.ShortCode,
                                CardVersion = cardBase.CardVersion,
                                CardId = cardBase.CardId,
                                Id = cardBase.Star.Id,
                                StarId = cardBase.Star.StarId
                              }
                    );
                  }
                  catch (Exception exception)
                  {
                    SetLastException(exception);
                    Log.ErrorException(String.Format("Cannot read card data from attachment '{0}'", attachment.FileName), exception);
                  }
                }
              }
            }
          }
          catch (System.Runtime.InteropServices.COMException exception)
          {
            SetLastException(exception);
            Log.ErrorException("Error adding Outlook ContactItem entry to list", exception);
          }
          finally
          {
            // Each mail's COM wrappers are fully released inside the loop, so they are not kept
            // alive for the whole folder enumeration.
            if (attachments != null)
            {
              System.Runtime.InteropServices.Marshal.FinalReleaseComObject(attachments);
              attachments = null;
            }

            if (mailItem != null)
            {
              System.Runtime.InteropServices.Marshal.FinalReleaseComObject(mailItem);
              mailItem = null;
            }
          }
        }


        // Selects the index documents for this source that were stored with this folder as their
        // Filter, so the comparison stays scoped to one folder.
        BooleanQuery query = new BooleanQuery();
        query.Add(new BooleanClause(new TermQuery(new Term("Source", Env.AttachmentsSource)), BooleanClause.Occur.MUST));
        query.Add(new BooleanClause(new TermQuery(new Term("Filter", CurrentFolder)), BooleanClause.Occur.MUST));

        // Only these stored fields are loaded, and Attachment(Document) rebuilds comparable
        // entries from them.
        IList<Document> documentList = AttachmentsIndex.Documents(query, new String[] {"Reference", "Filter", "SourceInserted", "SourceUpdated", "ShortCode", "CardId",  "Star.Id", "Star.StarId", "Audit.JsonCreated", "Audit.UserVersion" });
        List<Attachment> indexedAttachments = documentList.Select(DocumentRow => new Attachment(DocumentRow)).ToList();
        // The order matters. Update runs first, while every scanned entry still has a null Action.
        // Delete then appends index-only entries already marked "Delete", so the Add pass, which
        // only looks at null Actions, skips them. For example, with mails A (unchanged), B
        // (changed) and C (new) and index entries A, B and D, the result is B Update, C Add and D
        // Delete, and A is dropped.
        IdentifyFilesToUpdate(indexedAttachments);
        IdentifyFilesToDelete(indexedAttachments);
        IdentifyFilesToAdd(indexedAttachments);
        // Removes items that have no action
        IEnumerable<Attachment> attachmentsWithoutAction = Attachments.Where(Attachment => Attachment.Action == null);
        IList<Attachment> replaceContents = new List<Attachment>();
        foreach (Attachment attachment in attachmentsWithoutAction)
        {
          replaceContents.Add(attachment);
        }
        foreach (Attachment attachment in replaceContents)
        {
          Attachments.Remove(attachment);
        }
        // The folder is removed only after its items are queued; if a COMException is thrown
        // earlier, the catch below removes the folder so the scan moves on to the next one.
        Folders.RemoveAt(0);

      }
      catch (System.Runtime.InteropServices.COMException exception)
      {
        // If the folder cannot be read, it is dropped so later runs don't retry it forever.
        // Whatever entries were already gathered for it stay in Attachments.
        SetLastException(exception);
        Log.ErrorException("Error referring to Outlook Folder items", exception);
        Folders.RemoveAt(0);
      }
      finally
      {
        // Releases the restricted item collection and the folder that SetOutlookFolder assigned,
        // whether or not the scan succeeded.
        if (outlookItems != null)
        {
          System.Runtime.InteropServices.Marshal.FinalReleaseComObject(outlookItems);
          outlookItems = null;
        }

        if (OutlookFolder != null)
        {
          System.Runtime.InteropServices.Marshal.FinalReleaseComObject(OutlookFolder);
          OutlookFolder = null;
        }
      }

    }

    /// <summary>
    /// Marks an entry "Update" when the index has an entry with the same Folder and EntryId but
    /// CompareWithoutAction finds no equal indexed entry, meaning the stored data differs from the
    /// mail.
    /// </summary>
    private void IdentifyFilesToUpdate(List<Attachment> IndexedAttachments)
    {
      Ralsalio.Actions.Items.Attachment.CompareWithoutAction CompareWithoutAction = new Ralsalio.Actions.Items.Attachment.CompareWithoutAction();
      IEnumerable<Ralsalio.Actions.Items.Attachment> itemsToBeUpdated = from Attachment in Attachments
                                                                         join IndexedAttachment in IndexedAttachments on new { Attachment.Folder, Attachment.EntryId }
                                                                              equals new { IndexedAttachment.Folder, IndexedAttachment.EntryId }
                                                                         where Attachment.Action == null && 
                                                                         !IndexedAttachments.Contains(Attachment, CompareWithoutAction)
                                                                         select Attachment;
      foreach (Ralsalio.Actions.Items.Attachment attachment in itemsToBeUpdated)
      {
        attachment.Action = "Update";
      }

    }

    /// <summary>
    /// Marks every still-unmarked scanned entry with no primary-key match in the index as "Add". It
    /// relies on running after IdentifyFilesToUpdate, so updated entries keep their action.
    /// </summary>
    private void IdentifyFilesToAdd(List<Attachment> IndexedAttachments)
    {
      // Add all non existing items
      Ralsalio.Actions.Items.Attachment.CompareOnPrimaryKey CompareOnPrimaryKey = new Ralsalio.Actions.Items.Attachment.CompareOnPrimaryKey();
      IEnumerable<Ralsalio.Actions.Items.Attachment> itemsToBeAddedAttachments = Attachments.Where(Attachment => Attachment.Action == null && !IndexedAttachments.Contains(Attachment, CompareOnPrimaryKey));
      foreach (Ralsalio.Actions.Items.Attachment attachment in itemsToBeAddedAttachments)
      {
        attachment.Action = "Add";
      }


    }

    /// <summary>
    /// Indexed entries with no primary-key match among the scanned attachments are marked "Delete"
    /// and appended to Attachments, so ProcessItem removes them from the index.
    /// </summary>
    private void IdentifyFilesToDelete(List<Attachment> IndexedAttachments)
    {

      Ralsalio.Actions.Items.Attachment.CompareOnPrimaryKey CompareOnPrimaryKey = new Ralsalio.Actions.Items.Attachment.CompareOnPrimaryKey();
      IEnumerable<Ralsalio.Actions.Items.Attachment> itemsToBeDeletedAttachments = IndexedAttachments.Where(IndexedAttachment => !Attachments.Contains(IndexedAttachment, CompareOnPrimaryKey));
      foreach (Ralsalio.Actions.Items.Attachment attachment in itemsToBeDeletedAttachments)
      {
        attachment.Action = "Delete";
        // The list is appended to while a lazy query over it is being enumerated. Each added item
        // already matches itself by primary key, so the filter result for later elements is
        // unchanged.
        Attachments.Add(attachment);
      }

    }

    /// <summary>
    /// Runs one batch: it builds the folder list if needed, then alternates scanning a folder and
    /// processing its items, until Env.OutlookCountThreshold items are handled, the folders run
    /// out, or the job is interrupted. Whatever is left is saved for the next run.
    /// </summary>
    public override void Execute(JobExecutionContext Context)
    {
      // Flag not to queue new jobs
      Queue = false;

      // Stops the run without touching the index when initialisation reports failure.
      if (!Initialise(Context))
      {
        return;
      }

      // Mail item type is assigned to the inherited folder filter before any folder list is built
      // below.
      FilterFoldersByType = OlItemType.olMailItem;

      try
      {

        // All index changes in this run go through one transaction, which the finally block
        // commits.
        AttachmentsIndex.BeginTransaction();

        // Reset Errors
        SetErrors(false);

        // Releases any Outlook application COM wrapper currently held in mOutlookApplication and
        // clears the field.
        if (mOutlookApplication != null)
        {
          System.Runtime.InteropServices.Marshal.FinalReleaseComObject(mOutlookApplication);
          mOutlookApplication = null;
        }

        // REFRESH FOLDER LIST

        if (Folders == null)
        {
          GetFolderList();
        }

        Int32 counter = 0;
        // Only processed items increment counter; scanning a folder that turns out empty does not.
        // For example, with a threshold of 50 and 120 pending items, this run handles 50 and saves
        // the remaining 70.
        while (counter < Env.OutlookCountThreshold && Folders != null)
        {
          if (Interrupted)
          {
            break;
          }

          // A null list means the previous folder was finished, so the next one in Folders is
          // scanned.
          if (Attachments == null)
          {
            GetItemList();
          }

          // Set folder list to null if we have processed all items
          if (Folders.Count == 0 && Attachments.Count == 0)
          {
            // Ends the loop once every folder has been scanned and its items processed, and the
            // next run starts over with GetFolderList.
            Folders = null;
          }

          // An empty list is reset to null so the next iteration scans the following folder.
          if (Attachments.Count == 0)
          {
            Attachments = null;
          }
          else
          {
            // Process an item if we have some to process
            try
            {
              // The head item is always removed by ProcessItem, even on failure, so one bad
              // attachment cannot stall the queue.
              ProcessItem();
            }
            catch (Exception exception)
            {
              // The head item's folder, entry id and file name are added to the log message for
              // context. They stay blank if the list is already empty.
              String folderName = "";
              String entryId = "";
              String fileName = "";
              if (Attachments.Count > 0)
              {
                folderName = Attachments[0].Folder;
                entryId = Attachments[0].EntryId;
                fileName = Attachments[0].FileName;
              }
              SetLastException(exception);
              Log.ErrorException(String.Format("{0} - {1} | {2} | {3}", exception.Message, folderName, entryId, fileName), exception);
              // Ignore any errors from below here
            }

            counter += 1;
          }
        }

        // The follow-up job is queued only when this run actually added or deleted index entries.
        if (Added.Count > 0 || Deleted.Count > 0)
        {
          Dictionary<String, Object> impliedValues = new Dictionary<String, Object> { 
                { "ImagesFolder", ImagesFolder }, 
                { "AddedAttachments", Added },
                { "DeletedAttachments", Deleted }
            };

          QueueJob(Context, "DeleteImages", "Scan", "DeleteImages-Attachments-Trigger", Context.JobDetail.Group, impliedValues);
        }

      }
      catch (Exception exception)
      {
        SetLastException(exception);
        Log.ErrorException(exception.Message, exception);
      }
      finally
      {
        // The index is optimised and committed whenever a transaction is open, even after an
        // exception, so successful changes are kept.
        if (AttachmentsIndex.InTransaction)
        {
          AttachmentsIndex.Optimise(true);
          AttachmentsIndex.CommitTransaction();
        }

        // SaveData must come before Disarm, because Disarm clears Attachments and would otherwise
        // save a null Items list.
        SaveData(Context);
        Disarm();
      }
      base.Execute(Context);

      // Forces a full collection and waits for pending finalizers before returning.
      GC.Collect();
      GC.WaitForPendingFinalizers();
    }


    /// <summary>
    /// Processes and then removes the head of Attachments. It returns false when the list is empty,
    /// when processing fails, or when it throws, and any exception is logged and swallowed.
    /// </summary>
    private Boolean ProcessItem()
    {
      if (Attachments.Count <= 0)
      {
        Log.Debug("No items to process");
        return false;
      }
      Attachment attachment = Attachments[0];
      try
      {
        Boolean result = ProcessItem(attachment);
        if (!result)
        {
          return false;
        }
      }
      catch (Exception exception)
      {
        // Take no Action - Let ProcessItems ignore any errors
        Log.Error(exception.Message);
        return false;
      }
      finally
      {
        // Removal in finally means a failed item is dropped rather than retried on a later
        // iteration or run.
        Attachments.Remove(attachment);
      }
      return true;
    }


    /// <summary>
    /// Re-opens the mail by EntryID through the MAPI namespace and returns the text of its
    /// attachment whose FileName matches exactly. It returns null when there is no Outlook
    /// application, the item isn't a mail, no name matches, or a COM error occurs.
    /// </summary>
    public String GetItemJson(Attachment Attachment)
    {
      String result = null;
      String entryId = Attachment.EntryId;
      String fileName = Attachment.FileName;

      if (OutlookApplication == null)
      {
        return null;
      }

      NameSpace outlookNameSpace = null;
      MailItem mailItem = null;
      Microsoft.Office.Interop.Outlook.Attachments attachments = null;
      try
      {
        outlookNameSpace = OutlookApplication.GetNamespace("MAPI");
        mailItem = outlookNameSpace.GetItemFromID(entryId) as MailItem;
        if (mailItem != null)
        {
          attachments = mailItem.Attachments;
          foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in attachments)
          {
            // If several attachments share the name, each one is saved in turn and the last one
            // read is returned.
            if (attachment.FileName == fileName)
            {
              // The temporary file is named after the entry id, so it is written and deleted
              // within this loop step.
              String tempFilename = String.Format("{0}\\{1}", TemporaryFolder, entryId);
              attachment.SaveAsFile(tempFilename);
              if (File.Exists(tempFilename))
              {
                result = File.ReadAllText(tempFilename);
                File.Delete(tempFilename);
              }
            }
          }
        }
      }
      catch (System.Runtime.InteropServices.COMException exception)
      {
        SetLastException(exception);
        Int32 errorCode = exception.ErrorCode;
        // One specific error code is logged at debug level with the message below. Every other COM
        // error is logged as an error, and in both cases null is returned.
        switch (errorCode)
        {
          case (unchecked((Int32)0x80040115)):
            {
              Log.DebugException("Mail Message doesn't exist. It's probably been deleted since last Attachment Scan", exception);

              break;
            }
          default:
            {
              Log.ErrorException("Cannot gain access to Outlook data store/root folder", exception);
              break;
            }
        }
      }
      finally
      {
        if (attachments != null)
        {
          System.Runtime.InteropServices.Marshal.FinalReleaseComObject(attachments);
          attachments = null;
        }

        if (mailItem != null)
        {
          System.Runtime.InteropServices.Marshal.FinalReleaseComObject(mailItem);
          mailItem = null;
        }

        if (outlookNameSpace != null)
        {
          System.Runtime.InteropServices.Marshal.FinalReleaseComObject(outlookNameSpace);
          outlookNameSpace = null;
        }
      }

      return result;
    }


    /// <summary>
    /// Applies one entry's Action to the index. Update and Add re-read the card JSON from the mail,
    /// then write it with AddDeck and verify each resulting card against the database. Delete only
    /// removes the index entry. Any other Action value does nothing and returns true.
    /// </summary>
    private Boolean ProcessItem(Attachment Attachment)
    {
      String cardContents = null;
      IList<Scanned> scannedCards = null;
      switch (Attachment.Action)
      {
        case "Update":
          // Retrieve Card Contents from Email
          cardContents = GetItemJson(Attachment);
          if (cardContents == null)
          {
            Log.Debug(String.Format("Unable to retrieve Card contents for Email {0} in folder {1}", Attachment.EntryId, Attachment.Folder));
            return false;
          }
          // Delete Card Contents from Scan Index
          AttachmentsIndex.Delete(Env.AttachmentsSource, Attachment.Reference);
          // Add Card Contents to Scan Index
          scannedCards = AttachmentsIndex.AddDeck(Env.AttachmentsSource, Attachment.Reference, cardContents, Attachment.Created, Attachment.Updated, ImagesFolder);
          // A null result from AddDeck means the deck was not indexed. For Update the old entry
          // has already been deleted at this point.
          if (scannedCards == null)
          {
            Log.Warn(String.Format("Skipping attachment '{0}' for Scan Index", Attachment.Reference));
            return false;
          }
          foreach (Scanned scannedCard in scannedCards)
          {
            scannedCard.Verify(Database);
          }
          Log.Debug(String.Format("Updated attachment '{0}' in Scan Index", Attachment.Reference));
          break;
        case "Add":
          // Retrieve Card Contents from Email
          cardContents = GetItemJson(Attachment);
          if (cardContents == null)
          {
            Log.Debug(String.Format("Unable to retrieve Card contents for Email {0} in folder {1}", Attachment.EntryId, Attachment.Folder));
            return false;
          }
          // Add Card Contents to Scan Index
          scannedCards = AttachmentsIndex.AddDeck(Env.AttachmentsSource, Attachment.Reference, cardContents, Attachment.Created, Attachment.Updated, ImagesFolder);
          if (scannedCards == null)
          {
            Log.Warn(String.Format("Skipping attachment '{0}' for Scan Index", Attachment.Reference));
            return false;
          }
          foreach (Scanned scannedCard in scannedCards)
          {
            scannedCard.Verify(Database);
          }
          Log.Debug(String.Format("Added attachment '{0}' to Scan Index", Attachment.Reference));
          // Only successful adds and deletes are recorded here. Updates are not passed to the
          // DeleteImages job.
          Added.Add(Attachment);
          break;
        case "Delete":
          // Delete Card Contents from Scan Index
          if (!AttachmentsIndex.Delete(Env.AttachmentsSource, Attachment.Reference))
          {
            Log.Warn(String.Format("Skipping attachment '{0}' for Scan Index", Attachment.Reference));
            return false;
          }
          Log.Debug(String.Format("Deleted attachment '{0}' from Scan Index", Attachment.Reference));
          // A Delete counts as successful only when the index reports that it removed the entry.
          Deleted.Add(Attachment);
          break;
      }

      return true;
    }
  }
}

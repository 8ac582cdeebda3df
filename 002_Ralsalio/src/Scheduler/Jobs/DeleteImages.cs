/*
 * A stateful Quartz job that deletes two kinds of images: grabbed images for downloads and
 * attachments that were deleted, and preview images for those that were added. Create packs the
 * folder paths and the four item lists into a job data map. LoadData reads them back from the
 * merged map and falls back to Env folders when a path is missing. Arm opens one ScanIndex per
 * index folder, DeleteImagesAction works through those indexes, and Disarm closes them in a
 * finally block. Because Execute turns Queue off, a run is skipped while the scheduler counts
 * another instance of the same job.
 */
using System;
using System.Collections.Generic;
using Quartz;
using NLog;
using Ralsalio;
using Ralsalio.Actions;
using Ralsalio.Actions.Items;

namespace Ralsalio.Scheduler.Jobs
{
    // ==========================================================================================================
    // Deletes unused images
    // ==========================================================================================================
    public class DeleteImages : Base, IJob, IStatefulJob // stateful data save in object is OK
    {
        private Logger Log = LogManager.GetCurrentClassLogger();
        private IList<Download> DeletedDownloads { get; set; }
        private IList<Attachment> DeletedAttachments { get; set; }
        private IList<Download> AddedDownloads { get; set; }
        private IList<Attachment> AddedAttachments { get; set; }

        private string ImagesFolder = "";
        private string DownloadsIndexFolder = "";
        private string AttachmentsIndexFolder = "";
        private ScanIndex DownloadsIndex;
        private ScanIndex AttachmentsIndex;

        #region Create/Initialise

        /// <summary>
        /// The lists go into the map as references. Any list may be null, and Execute skips the
        /// matching step. Empty folder paths are replaced by Env defaults when the data is loaded.
        /// </summary>
        public static JobDetail Create(string Name, string Group, string ImagesFolder, IList<Download> DeletedDownloads, IList<Attachment> DeletedAttachments, IList<Download> AddedDownloads, IList<Attachment> AddedAttachments, string DownloadsIndexFolder, string AttachmentsIndexFolder)
        {
            var job = new JobDetail(Name, Group, typeof(DeleteImages));
            var data = new JobDataMap();
            data["ImagesFolder"] = ImagesFolder;
            data["DownloadsIndexFolder"] = DownloadsIndexFolder;
            data["AttachmentsIndexFolder"] = AttachmentsIndexFolder;
            data["DeletedDownloads"] = DeletedDownloads;
            data["DeletedAttachments"] = DeletedAttachments;
            data["AddedDownloads"] = AddedDownloads;
            data["AddedAttachments"] = AddedAttachments;
            job.JobDataMap = data;
            return job;
        }

        public override void LoadData(JobExecutionContext Context)
        {
            var data = Context.MergedJobDataMap;
            ImagesFolder = data.GetString("ImagesFolder");
            DownloadsIndexFolder = data.GetString("DownloadsIndexFolder");
            AttachmentsIndexFolder = data.GetString("AttachmentsIndexFolder");
            // The "as" cast gives null both for a missing key and for a value of another type, and
            // Execute treats null as nothing to process.
            DeletedDownloads = data.Get("DeletedDownloads") as IList<Download>;
            DeletedAttachments = data.Get("DeletedAttachments") as IList<Attachment>;
            AddedDownloads = data.Get("AddedDownloads") as IList<Download>;
            AddedAttachments = data.Get("AddedAttachments") as IList<Attachment>;

            // IsNullOrEmpty makes both an absent key and an empty string fall back to the Env
            // folder.
            if (string.IsNullOrEmpty(ImagesFolder)) { ImagesFolder = Env.ImagesFolder; }
            if (string.IsNullOrEmpty(DownloadsIndexFolder)) { DownloadsIndexFolder = Env.DownloadsIndexFolder; }
            if (string.IsNullOrEmpty(AttachmentsIndexFolder)) { AttachmentsIndexFolder = Env.AttachmentsIndexFolder; }
        }

        /// <summary>
        /// Writes to JobDetail.JobDataMap rather than to the merged map, so Quartz keeps Errors and
        /// LastException between runs of this stateful job.
        /// </summary>
        public override void SaveData(JobExecutionContext Context)
        {
            // Barebones save, this is a stateful job. Doing whole sale save to be sure saved if
            // for some reason the standard save gets skipped - which it should never do!
            var data = Context.JobDetail.JobDataMap;
            data["Errors"] = Errors;
            data["LastException"] = LastException;
        }

        public override bool Arm()
        {
            // After the fallbacks in LoadData, these checks fail only when the Env folders
            // themselves are null or empty. Returning false makes Initialise record an error and
            // skip the run.
            if (DownloadsIndexFolder == null) { return false; }
            if (DownloadsIndexFolder == "") { return false; }
            if (AttachmentsIndexFolder == null) { return false; }
            if (AttachmentsIndexFolder == "") { return false; }

            // Each index is built from its Env source and opened on its folder. An exception
            // thrown here is caught by Initialise, and the run is skipped.
            DownloadsIndex = new ScanIndex(Env.DownloadsSource);
            DownloadsIndex.Open(DownloadsIndexFolder);

            AttachmentsIndex = new ScanIndex(Env.AttachmentsSource);
            AttachmentsIndex.Open(AttachmentsIndexFolder);

            return true;
        }

        public override void Disarm()
        {
            // Closes the indexes in the reverse order of opening and nulls the fields, so a second
            // call does nothing.
            if (AttachmentsIndex != null) { AttachmentsIndex.Close(); AttachmentsIndex.Dispose(); AttachmentsIndex = null; }
            if (DownloadsIndex != null) { DownloadsIndex.Close(); DownloadsIndex.Dispose(); DownloadsIndex = null; }
        }
        #endregion

        #region Execute and Interrupt
        public override void Execute(JobExecutionContext Context)
        {
            // Set before Initialise so that the base duplicate-run check applies to this job.
            Queue = false;
            if (!Initialise(Context)) { return; }

            DeleteImagesAction da = null;
            try
            {
                // Clears Errors at the start of each run, but LastException from an earlier run is
                // kept until a new one replaces it.
                SetErrors(false);
                da = new DeleteImagesAction(DownloadsIndex, AttachmentsIndex);
                // Deleted items lose their grabbed images, and added items lose their preview
                // images. Null lists are skipped.
                if (DeletedDownloads != null) { da.DeleteGrabbedImages(DeletedDownloads); }
                if (DeletedAttachments != null) { da.DeleteGrabbedImages(DeletedAttachments); }

                if (AddedDownloads != null) { da.DeletePreviewImages(AddedDownloads); }
                if (AddedAttachments != null) { da.DeletePreviewImages(AddedAttachments); }
            }

            // Catch any Job Exceptions
            catch (Exception Ex) { SetLastException(Ex); Log.ErrorException(Ex.Message, Ex); }
            finally { SaveData(Context); Disarm(); }
            // Runs even after an error, because the catch above does not rethrow. The next job is
            // therefore queued whether or not this run succeeded.
            base.Execute(Context);
        }
        #endregion
    }
}

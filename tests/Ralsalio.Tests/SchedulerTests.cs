/*
 * Exercises the host job scheduler end to end. Each scheduler test writes a Quartz 1.x
 * job-scheduling XML file into a fresh folder and builds a uniquely named QuartzScheduler over it.
 * It then queues jobs through one-shot triggers and polls the underlying scheduler, through
 * TestEnv.Scheduler, until job data or files show the run's effect. MakeImage lays image files out
 * where the card model looks for them, so the DeleteImages job and DeleteImagesAction are judged
 * by which files remain. The three job classes at the end share static state with the tests:
 * BlockingJob's event, CountingJob's semaphore and counters, and TickingJob's tick count.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Quartz;
using Quartz.Impl;
using Ralsalio.Actions;
using Download = Ralsalio.Actions.Items.Download;
using Ralsalio.Card;
using Ralsalio.Card.Items;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// The job scheduler as the hosts use it (QuartzScheduler over a 1.x job file) and the jobs of 002 it runs.
    /// </summary>
    public class SchedulerTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so TestEnv.Init runs before each one.
        /// </summary>
        public SchedulerTests() { TestEnv.Init(); }

        /// <summary>The job file of a host: the image clean-up job and a chain that starts it, both 002 job classes.</summary>
        private static string JobFile(string Folder, string Extra = "")
        {
            // The index folders sit under the test's own folder, so each test's DeleteImages job
            // reads its own, initially empty, indexes.
            var downloads = Path.Combine(Folder, "Downloads");
            var attachments = Path.Combine(Folder, "Attachments");
            // Every job is durable, so it stays stored without a trigger and QueueJob can fire it
            // later. Start's Jobs entry lists name|group pairs that the chain checks before it
            // queues NextJobName/NextJobGroup. Counter's Runs begins at 0. Extra is inserted
            // inside the root element so a test can add jobs of its own with triggers.
            var xml = $@"<?xml version=""1.0"" encoding=""utf-8""?>
<quartz xmlns=""http://quartznet.sourceforge.net/JobSchedulingData"" version=""1.0"" overwrite-existing-jobs=""true"">
  <job>
    <job-detail>
      <name>DeleteImages</name><group>Ralsalio</group>
      <job-type>Ralsalio.Scheduler.Jobs.DeleteImages, Ralsalio</job-type>
      <durable>true</durable>
      <job-data-map>
        <entry><key>DownloadsIndexFolder</key><value>{downloads}</value></entry>
        <entry><key>AttachmentsIndexFolder</key><value>{attachments}</value></entry>
      </job-data-map>
    </job-detail>
  </job>
  <job>
    <job-detail>
      <name>Start</name><group>Ralsalio</group>
      <job-type>Ralsalio.Scheduler.Jobs.SynchronousChain, Ralsalio</job-type>
      <durable>true</durable>
      <job-data-map>
        <entry><key>Jobs</key><value>Blocking|Test,DeleteImages|Ralsalio</value></entry>
        <entry><key>NextJobName</key><value>DeleteImages</value></entry>
        <entry><key>NextJobGroup</key><value>Ralsalio</value></entry>
      </job-data-map>
    </job-detail>
  </job>
  <job>
    <job-detail>
      <name>Blocking</name><group>Test</group>
      <job-type>Ralsalio.Tests.BlockingJob, Ralsalio.Tests</job-type>
      <durable>true</durable>
    </job-detail>
  </job>
  <job>
    <job-detail>
      <name>Counter</name><group>Test</group>
      <job-type>Ralsalio.Tests.CountingJob, Ralsalio.Tests</job-type>
      <durable>true</durable>
      <job-data-map><entry><key>Runs</key><value>0</value></entry></job-data-map>
    </job-detail>
  </job>{Extra}
</quartz>";
            // Any Jobs.xml left in the folder is overwritten; the returned path is what
            // QuartzScheduler is built over.
            var path = Path.Combine(Folder, "Jobs.xml");
            File.WriteAllText(path, xml);
            return path;
        }

        /// <summary>An image file where the card model stores it (Base.SetImageMeta / CardImage.ImageFile).</summary>
        internal static string MakeImage(string ShortCode, string FileId, bool IsPreview)
        {
            // The tests expect one short code to give one folder: KEEP1's v1 and v2 files end up
            // side by side, and GONE1's folder disappears only when both of its files are gone.
            var folderId = string.Format("{0}_{1}", ShortCode, Audit.GenerateSerial(ShortCode));
            // File.WriteAllText does not create folders, so the image or preview folder must exist
            // first.
            Directory.CreateDirectory(CardImage.ImageFolder(Env.ImagesFolder, folderId, IsPreview));
            var file = CardImage.ImageFile(Env.ImagesFolder, folderId, FileId, IsPreview);
            // The tests check only whether the file exists, never its content.
            File.WriteAllText(file, "jpeg");
            return file;
        }

        [Fact]
        public void HostScheduler_RunsQueuedDeleteImagesJob_ThroughStartPauseResumeStop()
        {
            var folder = TestEnv.NewFolder("sched");
            // A unique name gives each test its own scheduler instance in the process, so job data
            // and triggers do not leak between tests.
            var name = "Agent-" + Guid.NewGuid().ToString("N");
            var scheduler = new QuartzScheduler(name, JobFile(folder));
            // GONE1 version 3: a grabbed image, a QR image of the same version, and a card preview
            // in the separate preview folder.
            var grabbed = MakeImage("GONE1", "GONE1_v3_0", false);
            var qr = MakeImage("GONE1", "GONE1_v3_qr", false);
            var preview = MakeImage("GONE1", "GONE1_0", true);

            scheduler.Start();
            Assert.Equal(QuartzSchedulerStatus.Started, scheduler.Status);

            // as 006 ScanDownloads does: data on the trigger of the stateful job
            scheduler.QueueJob("DeleteImages", "Ralsalio", "DeleteImages-Downloads-Trigger", "Ralsalio",
                new Dictionary<string, object> { { "DeletedDownloads", new List<Download> { new Download("GONE1", 3, "GONE1-3") } } });

            // The job runs on a scheduler thread, so the test polls until both files are gone
            // instead of checking once.
            Assert.True(TestEnv.WaitFor(() => !File.Exists(grabbed) && !File.Exists(preview)), "images of the deleted download were not deleted");
            // The QR file belongs to version 3 as well, so it is deleted with the rest.
            Assert.False(File.Exists(qr));
            // Once its last file is deleted, the card's image folder is removed too.
            Assert.False(Directory.Exists(Path.GetDirectoryName(grabbed)));
            // The job writes Errors back into its stored job detail after the run; false means the
            // run was clean and its data was saved.
            Assert.True(TestEnv.WaitFor(() => Equals(TestEnv.Scheduler(name).GetJobDetail("DeleteImages", "Ralsalio").JobDataMap.Get("Errors"), false)));

            // Pause and Resume switch the status between Paused and Started without shutting down;
            // Stop(true) leaves it Shutdown.
            scheduler.Pause();
            Assert.Equal(QuartzSchedulerStatus.Paused, scheduler.Status);
            scheduler.Resume();
            Assert.Equal(QuartzSchedulerStatus.Started, scheduler.Status);
            scheduler.Stop(true);
            Assert.Equal(QuartzSchedulerStatus.Shutdown, scheduler.Status);
        }

        // Job base: a job that fails on what its data (trigger data over job data) names records the error and the
        // exception in its job data.
        [Fact]
        public void FailedJob_RecordsErrorAndLastExceptionInItsJobData()
        {
            var folder = TestEnv.NewFolder("failed");
            var name = "Failed-" + Guid.NewGuid().ToString("N");
            var scheduler = new QuartzScheduler(name, JobFile(folder));
            // A plain file where the downloads index folder is expected, so opening the index
            // fails inside the job.
            var notAFolder = Path.Combine(folder, "file");
            File.WriteAllText(notAFolder, "");
            scheduler.Start();
            try
            {
                scheduler.QueueJob("DeleteImages", "Ralsalio", "Broken", "Ralsalio", new Dictionary<string, object>
                    { { "DownloadsIndexFolder", notAFolder }, { "DeletedDownloads", new List<Download> { new Download("GONE4", 1, "GONE4-1") } } });

                // The trigger's DownloadsIndexFolder overrides the job file's value, so the run
                // fails and Errors becomes true.
                Assert.True(TestEnv.WaitFor(() => Equals(TestEnv.Scheduler(name).GetJobDetail("DeleteImages", "Ralsalio").JobDataMap.Get("Errors"), true)));
                Assert.NotNull(TestEnv.Scheduler(name).GetJobDetail("DeleteImages", "Ralsalio").JobDataMap.Get("LastException"));
            }
            finally { scheduler.Stop(true); }
        }

        [Fact]
        public void SynchronousChain_StartsNextJobOnlyWhenNoListedJobRuns()
        {
            var folder = TestEnv.NewFolder("chain");
            var name = "Chain-" + Guid.NewGuid().ToString("N");
            var scheduler = new QuartzScheduler(name, JobFile(folder));
            scheduler.Start();
            try
            {
                // The event is static and an earlier run may have left it set, so it is reset
                // before it is waited on.
                BlockingJob.Running.Reset();
                scheduler.QueueJob("Blocking", "Test", "Block", "Test", new Dictionary<string, object>());
                // Wait until the blocking job is really running before testing the chain; this
                // gives up after 15 s.
                Assert.True(BlockingJob.Running.Wait(15000));
                // JobCount counts the running instances of a job, here exactly one.
                Assert.Equal(1, scheduler.JobCount("Blocking", "Test"));

                // a listed job runs: the chain does not queue its next job
                scheduler.QueueJob("Start", "Ralsalio", "Manual1", "Ralsalio", new Dictionary<string, object>());
                // The one-shot Manual1 trigger is gone and Start no longer runs, so the chain has
                // finished its pass.
                Assert.True(TestEnv.WaitFor(() => TestEnv.Scheduler(name).GetTrigger("Manual1", "Ralsalio") == null && scheduler.JobCount("Start", "Ralsalio") == 0));
                // No trigger of this name was created, which shows the chain did not queue
                // DeleteImages while Blocking|Test ran.
                Assert.Null(TestEnv.Scheduler(name).GetTrigger("Start-DeleteImages-Trigger", "Ralsalio"));
                // The job file sets no Errors entry, so null means DeleteImages has not run even
                // once.
                Assert.Null(TestEnv.Scheduler(name).GetJobDetail("DeleteImages", "Ralsalio").JobDataMap.Get("Errors"));

                // BlockingJob polls its Interrupted flag, so the interrupt ends its loop well
                // before its 30 s limit.
                scheduler.Interrupt();
                Assert.True(TestEnv.WaitFor(() => scheduler.JobCount("Blocking", "Test") == 0), "interrupted job still runs");

                // nothing listed runs: the chain queues DeleteImages, which runs and saves its state
                scheduler.QueueJob("Start", "Ralsalio", "Manual2", "Ralsalio", new Dictionary<string, object>());
                // With nothing listed running, this second pass reaches DeleteImages, whose clean
                // run stores Errors = false.
                Assert.True(TestEnv.WaitFor(() => Equals(TestEnv.Scheduler(name).GetJobDetail("DeleteImages", "Ralsalio").JobDataMap.Get("Errors"), false)), "chain did not start DeleteImages");
            }
            finally { scheduler.Stop(false); }
        }

        // 1.x semantics the Agent's jobs rest on: a stateful job's data (first from the job file) is kept from one
        // run to the next, and a second trigger waits until the running job ends.
        [Fact]
        public void StatefulJob_KeepsItsDataAcrossRuns_AndNeverRunsTwiceAtOnce()
        {
            var name = "State-" + Guid.NewGuid().ToString("N");
            var scheduler = new QuartzScheduler(name, JobFile(TestEnv.NewFolder("state")));
            scheduler.Start();
            try
            {
                // Two triggers for the same stateful job: the second must wait until the first run
                // ends.
                scheduler.QueueJob("Counter", "Test", "Run1", "Test", new Dictionary<string, object>());
                scheduler.QueueJob("Counter", "Test", "Run2", "Test", new Dictionary<string, object>());
                // The first run blocks on CountingJob.Gate, so exactly one instance shows as
                // running.
                Assert.True(TestEnv.WaitFor(() => scheduler.JobCount("Counter", "Test") == 1));
                // After 300 ms there is still only one instance, so the second trigger has not
                // started a parallel run.
                Thread.Sleep(300);
                Assert.Equal(1, scheduler.JobCount("Counter", "Test"));

                // One permit for each of the two runs.
                CountingJob.Gate.Release(2);

                // Runs reaches 2 only if the second run loaded the value 1 that the first run
                // saved.
                Assert.True(TestEnv.WaitFor(() => Equals(TestEnv.Scheduler(name).GetJobDetail("Counter", "Test").JobDataMap.Get("Runs"), 2)), "the second run did not see the first run's data");
                // MostAtOnce is static and is not reset here; a value of 1 means no two Counter
                // runs overlapped.
                Assert.Equal(1, CountingJob.MostAtOnce);
            }
            finally { scheduler.Stop(false); }
        }

        // A job file's simple trigger repeats at its interval; the add-in changes the interval as SynchroniseSettings
        // does (clone the trigger, RescheduleJob) and the ribbon pauses and resumes jobs and triggers.
        [Fact]
        public void JobFileTrigger_Repeats_IsRescheduledPausedAndResumed()
        {
            var name = "Trigger-" + Guid.NewGuid().ToString("N");
            // repeat-count -1 repeats without end, and repeat-interval is in milliseconds, so
            // Ticker fires about every 100 ms.
            var scheduler = new QuartzScheduler(name, JobFile(TestEnv.NewFolder("trigger"), @"
  <job>
    <job-detail><name>Ticker</name><group>Test</group><job-type>Ralsalio.Tests.TickingJob, Ralsalio.Tests</job-type></job-detail>
    <trigger><simple><name>TickerSchedule</name><group>Test</group><repeat-count>-1</repeat-count><repeat-interval>100</repeat-interval></simple></trigger>
  </job>"));
            scheduler.Start();
            try
            {
                // Ticks is static and keeps counting across tests, so the check is relative to
                // this baseline.
                var ticks = TickingJob.Ticks;
                // At least two fires after the baseline show that the trigger repeats rather than
                // firing once.
                Assert.True(TestEnv.WaitFor(() => TickingJob.Ticks >= ticks + 2), "the trigger did not repeat");

                // The raw Quartz scheduler provides GetTrigger, RescheduleJob and GetTriggerState
                // for the checks below.
                var raw = TestEnv.Scheduler(name);
                var current = raw.GetTrigger("TickerSchedule", "Test") as SimpleTrigger;
                Assert.Equal(TimeSpan.FromMilliseconds(100), current.RepeatInterval);
                // The stored trigger is cloned and the clone is changed; RescheduleJob then
                // replaces the trigger of that name with it.
                var changed = current.Clone() as SimpleTrigger;
                changed.RepeatInterval = TimeSpan.FromMinutes(30);
                raw.RescheduleJob(current.Name, current.Group, changed);
                Assert.Equal(TimeSpan.FromMinutes(30), ((SimpleTrigger)raw.GetTrigger("TickerSchedule", "Test")).RepeatInterval);

                scheduler.PauseTrigger("TickerSchedule", "Test");
                Assert.Equal(TriggerState.Paused, raw.GetTriggerState("TickerSchedule", "Test"));
                scheduler.ResumeTrigger("TickerSchedule", "Test");
                Assert.Equal(TriggerState.Normal, raw.GetTriggerState("TickerSchedule", "Test"));
                // Pausing a job pauses its triggers, so the trigger's state shows the job's pause
                // and resume.
                scheduler.PauseJob("Ticker", "Test");
                Assert.Equal(TriggerState.Paused, raw.GetTriggerState("TickerSchedule", "Test"));
                scheduler.ResumeJob("Ticker", "Test");
                Assert.Equal(TriggerState.Normal, raw.GetTriggerState("TickerSchedule", "Test"));
            }
            finally { scheduler.Stop(false); }
        }

        [Fact]
        public void QueueJob_RefusesDataForNonStatefulJobAndReusedTrigger_IgnoresUnknownJob()
        {
            var folder = TestEnv.NewFolder("queue");
            var scheduler = new QuartzScheduler("Queue-" + Guid.NewGuid().ToString("N"), JobFile(folder));
            scheduler.Start();
            // Paused, the scheduler keeps queued triggers stored without firing them, so T2 still
            // exists when it is reused.
            scheduler.Pause();      // triggers stay queued while paused
            try
            {
                var data = new Dictionary<string, object> { { "ImagesFolder", folder } };
                // Start is not a stateful job, so passing data to it throws.
                Assert.Throws<SchedulerException>(() => scheduler.QueueJob("Start", "Ralsalio", "T1", "Ralsalio", data));

                scheduler.QueueJob("DeleteImages", "Ralsalio", "T2", "Ralsalio", data);
                // T2 is still stored, so queuing a second trigger with the same name and group
                // throws.
                Assert.Throws<SchedulerException>(() => scheduler.QueueJob("DeleteImages", "Ralsalio", "T2", "Ralsalio", data));

                // An unknown job is ignored without throwing.
                scheduler.QueueJob("NoSuchJob", "Ralsalio", "T3", "Ralsalio", new Dictionary<string, object>());
                // Nothing runs while paused, so the DeleteImages trigger has not fired.
                Assert.Equal(0, scheduler.JobCount("DeleteImages", "Ralsalio"));
            }
            finally { scheduler.Stop(false); }
            // The static JobCount throws InvalidOperationException when given a null scheduler.
            Assert.Throws<InvalidOperationException>(() => QuartzScheduler.JobCount(null, "DeleteImages", "Ralsalio", null));
        }

        // Rules of the DeleteImages job's action: a version still downloaded keeps its images; a deleted version loses
        // its files and the card's previews; an added card's previews go; one failed delete does not stop the rest
        // of the list.
        [Fact]
        public void DeleteImagesAction_KeepsHeldVersions_CleansPreviews_AndGoesOnAfterAFailure()
        {
            var folder = TestEnv.NewFolder("delimg");
            // Two separate indexes, one per source; DeleteImagesAction checks both before it
            // deletes a version's images.
            var downloads = new ScanIndex(Env.DownloadsSource);
            var attachments = new ScanIndex(Env.AttachmentsSource);
            downloads.Open(Path.Combine(folder, "Downloads"));
            attachments.Open(Path.Combine(folder, "Attachments"));
            try
            {
                // The records are added inside transactions, and the commits make them visible to
                // the action.
                downloads.BeginTransaction();
                attachments.BeginTransaction();
                // KEEP1 version 2 is held in the downloads index; its version 1 is not.
                downloads.Add(Env.DownloadsSource, "KEEP1", "", "", @"{""ralsaliocard"":{""shortcode"":""KEEP1"",""cardversion"":""2"",""type"":2,""cardid"":""KEEP1-2""}}", null, null);
                downloads.Add(Env.DownloadsSource, "ADDED1", "", "", @"{""ralsaliocard"":{""shortcode"":""ADDED1"",""cardversion"":""1"",""type"":2,""cardid"":""ADDED1-1""}}", null, null);
                // STUB1 is in the attachments index only as a stub card.
                attachments.Add(Env.AttachmentsSource, "STUB1", "", "", @"{""ralsaliocard"":{""shortcode"":""STUB1"",""cardversion"":""1"",""type"":2,""cardid"":""STUB1-1"",""stubcard"":true}}", null, null);
                downloads.CommitTransaction();
                attachments.CommitTransaction();
                var keepV2 = MakeImage("KEEP1", "KEEP1_v2_0", false);
                var keepV1 = MakeImage("KEEP1", "KEEP1_v1_0", false);
                var keepPreview = MakeImage("KEEP1", "KEEP1_0", true);
                var addedPreview = MakeImage("ADDED1", "ADDED1_0", true);
                var stub = MakeImage("STUB1", "STUB1_v1_0", false);
                var stuck = MakeImage("GONE2", "GONE2_v1_0", false);
                // A subfolder keeps GONE2's image folder from being removed even after its file is
                // deleted.
                Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(stuck), "sub"));   // the folder cannot be removed
                var gone = MakeImage("GONE3", "GONE3_v1_0", false);
                var action = new DeleteImagesAction(downloads, attachments);

                // Version 2 is still downloaded, so nothing is deleted and the call returns true.
                Assert.True(action.DeleteGrabbedImages("KEEP1", 2));      // still downloaded
                Assert.True(File.Exists(keepV2));
                Assert.True(File.Exists(keepPreview));

                // Version 1 is not held, so its file and KEEP1's previews are deleted while the v2
                // file and the folder remain.
                Assert.True(action.DeleteGrabbedImages("KEEP1", 1));      // old version: its files and the previews go, the folder stays
                Assert.False(File.Exists(keepV1));
                Assert.True(File.Exists(keepV2));
                Assert.False(File.Exists(keepPreview));

                // A stub record does not count as holding the version, so the file is deleted.
                Assert.True(action.DeleteGrabbedImages("STUB1", 1));     // a stub record in the attachments keeps nothing
                Assert.False(File.Exists(stub));

                // ADDED1's previews are deleted even though the card itself is held in downloads.
                Assert.True(action.DeletePreviewImages(new List<Download> { new Download("ADDED1", 1, "ADDED1-1") }));
                Assert.False(File.Exists(addedPreview));

                // The result is false because GONE2's folder cannot be removed, yet GONE3 is still
                // processed.
                Assert.False(action.DeleteGrabbedImages(new List<Download> { new Download("GONE2", 1, "GONE2-1"), new Download("GONE3", 1, "GONE3-1") }));
                // GONE2's file is deleted before the folder removal fails.
                Assert.False(File.Exists(stuck));
                Assert.False(File.Exists(gone));
            }
            finally { downloads.Close(); attachments.Close(); }
        }
    }

    /// <summary>A stateful job of the test's job file: counts its runs in its job data and holds each run until released.</summary>
    public class CountingJob : Ralsalio.Scheduler.Jobs.Base, IStatefulJob
    {
        /// <summary>
        /// Starts with no permits, so each run blocks until the test releases one.
        /// </summary>
        public static readonly SemaphoreSlim Gate = new SemaphoreSlim(0);
        /// <summary>
        /// The highest number of runs seen in progress at once.
        /// </summary>
        public static int MostAtOnce;
        /// <summary>
        /// Runs in progress now, changed with Interlocked because runs happen on scheduler threads.
        /// </summary>
        private static int Running;
        /// <summary>
        /// Loaded at the start of each run from the merged data and written back by SaveData.
        /// </summary>
        private int Runs;

        /// <summary>
        /// Convert.ToInt32 accepts both the string "0" from the job file and the int that SaveData
        /// stored later.
        /// </summary>
        public override void LoadData(JobExecutionContext Context) { Runs = Convert.ToInt32(Context.MergedJobDataMap.Get("Runs")); }
        /// <summary>
        /// The value is written to the job detail's own map, which a stateful job keeps from one
        /// run to the next.
        /// </summary>
        public override void SaveData(JobExecutionContext Context) { Context.JobDetail.JobDataMap["Runs"] = Runs; }

        public override void Execute(JobExecutionContext Context)
        {
            Queue = false;
            // If Initialise fails, the run returns before it is counted or waits on Gate.
            if (!Initialise(Context)) { return; }
            MostAtOnce = Math.Max(MostAtOnce, Interlocked.Increment(ref Running));
            // The 15 s timeout ends a run that is never released, so a failed test does not block
            // the scheduler.
            Gate.Wait(15000);
            Runs++;
            Interlocked.Decrement(ref Running);
            // The count is saved before base.Execute so the next run sees it.
            SaveData(Context);
            base.Execute(Context);
        }
    }

    /// <summary>A job of the test's job file that counts the times its trigger fires.</summary>
    public class TickingJob : Ralsalio.Scheduler.Jobs.Base
    {
        public static int Ticks;

        public override void Execute(JobExecutionContext Context)
        {
            // Interlocked, because the trigger can fire runs on different scheduler threads.
            Interlocked.Increment(ref Ticks);
            base.Execute(Context);
        }
    }

    /// <summary>A job of the test's job file that runs until the scheduler interrupts it.</summary>
    public class BlockingJob : Ralsalio.Scheduler.Jobs.Base
    {
        /// <summary>
        /// Set once the job is running; tests reset it before each use.
        /// </summary>
        public static readonly ManualResetEventSlim Running = new ManualResetEventSlim(false);

        public override void Execute(JobExecutionContext Context)
        {
            Running.Set();
            var watch = Stopwatch.StartNew();
            // Polls every 20 ms until the scheduler interrupts the job or 30 s pass.
            while (!Interrupted && watch.ElapsedMilliseconds < 30000) { Thread.Sleep(20); }
            base.Execute(Context);
        }
    }
}

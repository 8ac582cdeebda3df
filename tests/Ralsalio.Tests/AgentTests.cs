using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Quartz;
using Quartz.Impl;
using Ralsalio.Actions;
using Ralsalio.Card;
using Ralsalio.Card.Items;
using Ralsalio.Sql;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// The Agent (006) as its App starts the scheduler: QuartzScheduler over the Agent Jobs.xml shipped beside it.
    /// The Reminders job is not run here: its Execute names the WPF Tasks window, so under Mono it fails before its
    /// first step (the reminder query it would make is CardsIndex.Reminders).
    /// </summary>
    public class AgentTests
    {
        public AgentTests() { TestEnv.Init(); }

        private static string JobFile { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Agent Jobs.xml"); } }

        /// <summary>A job's data as its last run saved it (the stateful jobs keep it).</summary>
        private static JobDataMap Saved(string Scheduler, string Job)
        {
            return TestEnv.Scheduler(Scheduler).GetJobDetail(Job, "Ralsalio").JobDataMap;
        }

        private static bool Ran(string Scheduler, string Job)
        {
            return Saved(Scheduler, Job).Get("Errors") != null;
        }

        private static IList<Base> Search(string Text)
        {
            using (var Cards = new CardsIndex())
            {
                Cards.Open(Env.CardsIndexFolder);
                return Cards.FullText(Text, (CardType)(-1), CardOwnership.Any, TaskStatus.Any, true);
            }
        }

        [Fact]
        public void ShippedAgentJobs_LoadWithEveryJobTypeTriggerAndChainResolved()
        {
            var path = JobFile;
            var file = XDocument.Load(path);
            var name = "Agent-" + Guid.NewGuid().ToString("N");
            var scheduler = new QuartzScheduler(name, path);

            // Start loads the file; a job-type that does not resolve makes it throw
            scheduler.Start();
            scheduler.Pause();
            try
            {
                var raw = TestEnv.Scheduler(name);
                Func<XElement, string, string> text = (e, n) => e.Elements().Single(c => c.Name.LocalName == n).Value;

                var jobs = file.Descendants().Where(e => e.Name.LocalName == "job-detail").ToList();
                foreach (var job in jobs)
                {
                    var detail = raw.GetJobDetail(text(job, "name"), text(job, "group"));
                    Assert.NotNull(detail);

                    // the chain: each next job and each job the "Start" chain waits for is there
                    var next = detail.JobDataMap.GetString("NextJobName");
                    if (next != null) { Assert.NotNull(raw.GetJobDetail(next, detail.JobDataMap.GetString("NextJobGroup"))); }
                    foreach (var listed in (detail.JobDataMap.GetString("Jobs") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    { Assert.NotNull(raw.GetJobDetail(listed.Split('|')[0], listed.Split('|')[1])); }
                }
                foreach (var trigger in file.Descendants().Where(e => e.Name.LocalName == "simple" || e.Name.LocalName == "cron"))
                { Assert.NotNull(raw.GetTrigger(text(trigger, "name"), text(trigger, "group"))); }

                // names the Agent's code queues by; jobs handed data on their trigger must be stateful
                Assert.True(raw.GetJobDetail("UpdateList", "Internet").Stateful);
                Assert.True(raw.GetJobDetail("Grab", "Internet").Stateful);
                Assert.True(raw.GetJobDetail("DeleteImages", "Ralsalio").Stateful);
                Assert.NotNull(raw.GetJobDetail("Start", "Ralsalio"));
                Assert.Equal(12, jobs.Count);
            }
            finally { scheduler.Stop(true); }
            Assert.Equal(QuartzSchedulerStatus.Shutdown, scheduler.Status);
        }

        // Job: the Agent started on its job file runs "Start" at once; the chain it declares (ScanDownloads ->
        // Catalogue -> Index -> Verify, DeleteImages queued by ScanDownloads) takes a downloaded card from the
        // Downloads table of the profile's database into the profile's cards index, where the search finds it. Once
        // the download is removed, the tray menu's manual "Start" takes the card out again, and the DeleteImages job
        // ScanDownloads hands the deleted download to removes its images.
        [Fact]
        public void AgentChain_FromStartJob_TakesDownloadIntoCardsIndexAndOutAgain()
        {
            TestEnv.NewSharedDatabase();
            Assert.NotNull(new GrabAction(SqlUtil.SharedDatabase).ReplaceDownload("{\"ralsalio\":[" + IndexTests.CardJson("AG01", 1, 2, "Agentive Chains") + "]}"));

            var name = "Agent-" + Guid.NewGuid().ToString("N");
            var scheduler = new QuartzScheduler(name, JobFile);
            scheduler.Start();
            try
            {
                Assert.True(TestEnv.WaitFor(() => Ran(name, "Verify")), "the chain did not reach Verify");
                foreach (var Job in new[] { "ScanDownloads", "Catalogue", "Index", "Verify", "DeleteImages" })
                {
                    Assert.Null(Saved(name, Job).Get("LastException"));
                    Assert.Equal(false, Saved(name, Job).Get("Errors"));
                }
                var Card = Assert.Single(Search("agentive"));
                Assert.Equal("AG01-1", Card.CardId);
                Assert.True(Card.Audit.FromDownload);

                var folder = CardImage.ImageFolder(Env.ImagesFolder, "AG01_" + Audit.GenerateSerial("AG01"), false);
                Directory.CreateDirectory(folder);
                var image = CardImage.ImageFile(Env.ImagesFolder, "AG01_" + Audit.GenerateSerial("AG01"), "AG01_v1_0", false);
                File.WriteAllText(image, "jpeg");
                SqlUtil.SharedDatabase.DownloadsDelete("AG01");
                scheduler.QueueJob("Start", "Ralsalio", "Manual", "Ralsalio", new Dictionary<string, object>());

                Assert.True(TestEnv.WaitFor(() => Search("agentive").Count == 0), "the removed download stays in the cards index");
                Assert.True(TestEnv.WaitFor(() => !File.Exists(image)), "the images of the removed download stay");
            }
            finally { scheduler.Stop(true); }
        }

        // Job: Verify takes the cards of the cards index in batches of Env.VerifyCountThreshold, carries the rest to
        // its next run in its job data, and starts again from the whole index once the list is used up. (Each card
        // reaches Card.Base.Verify, whose body names the WPF Application: under Mono that call fails and the job
        // logs it and goes on, so the signature check itself is not run here.)
        [Fact]
        public void Verify_CarriesRemainingCardsToNextRunAndStartsOverWhenDone()
        {
            var folder = TestEnv.NewFolder("verify");
            using (var Cards = new CardsIndex())
            {
                Cards.Open(folder);
                Cards.BeginTransaction();
                for (var i = 0; i <= Env.VerifyCountThreshold; i++)
                { Cards.Add(IndexTests.CardJson("VF" + i.ToString("00"), 1, 2, "Verified Goods"), null, null, new Audit { IsLatest = true, FromDownload = true }); }
                Cards.CommitTransaction();
                Cards.Close();
            }

            var name = "Agent-" + Guid.NewGuid().ToString("N");
            var scheduler = new QuartzScheduler(name, JobFile);
            scheduler.Start();
            try
            {
                // the start-up chain ends with Verify over the profile's index; then run it as the chain queues it
                Assert.True(TestEnv.WaitFor(() => Ran(name, "Verify")), "the start-up chain did not reach Verify");
                Func<int, int> Run = n =>
                {
                    scheduler.QueueJob("Verify", "Ralsalio", "Index-Verify-Trigger-" + n, "Ralsalio", new Dictionary<string, object> { { "CardsIndexFolder", folder } });
                    Assert.True(TestEnv.WaitFor(() => TestEnv.Scheduler(name).GetTrigger("Index-Verify-Trigger-" + n, "Ralsalio") == null && scheduler.JobCount("Verify", "Ralsalio") == 0));
                    Assert.Equal(false, Saved(name, "Verify").Get("Errors"));
                    return ((IList<CardsIndex.PrimaryKey>)Saved(name, "Verify").Get("References")).Count;
                };
                Assert.Equal(1, Run(1));
                Assert.Equal(0, Run(2));
                Assert.Equal(1, Run(3));
            }
            finally { scheduler.Stop(true); }
        }
    }
}

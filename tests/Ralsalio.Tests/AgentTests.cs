using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Quartz;
using Quartz.Impl;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// The Agent (006) as its App starts the scheduler: QuartzScheduler over the Agent Jobs.xml shipped beside it.
    /// </summary>
    public class AgentTests
    {
        public AgentTests() { TestEnv.Init(); }

        [Fact]
        public void ShippedAgentJobs_LoadWithEveryJobTypeTriggerAndChainResolved()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Agent Jobs.xml");
            var file = XDocument.Load(path);
            var name = "Agent-" + Guid.NewGuid().ToString("N");
            var scheduler = new QuartzScheduler(name, path);

            // Start loads the file; a job-type that does not resolve makes it throw
            scheduler.Start();
            scheduler.Pause();
            try
            {
                var raw = new StdSchedulerFactory(new NameValueCollection { { "quartz.scheduler.instanceName", name } }).GetScheduler();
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
    }
}

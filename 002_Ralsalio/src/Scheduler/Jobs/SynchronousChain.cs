/*
 * A Quartz job that fires its base execution only when none of a configured set of other jobs is
 * currently running. Create packs the watched jobs into the job data map as one string. On each
 * firing, Initialise parses that string through LoadData into Jobs. Execute then sums the running
 * count of every listed job. The base execution runs only when that sum is zero.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Quartz;
using NLog;
using Ralsalio;


namespace Ralsalio.Scheduler.Jobs
{
    /// <summary>
    /// Quartz job that runs only when none of the listed jobs are currently running
    /// </summary>
    
    public class SynchronousChain : Ralsalio.Scheduler.Jobs.Base
    {
        #region Private Properties

        private NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private IList<Job> Jobs { get; set; }
        /// <summary>
        /// One watched job. JobGroup stays null when its entry has no '|' part.
        /// </summary>
        private class Job
        {
            public string JobName { get; set; }
            public string JobGroup { get; set; }
        }

        #endregion

        #region Public Properties




        #endregion

        #region Construcors
        #endregion

        #region Public Methods

        /// <summary>
        /// Jobs is a comma-separated list of "name|group" entries. For example,
        /// "Import|Nightly,Export" watches Import in group Nightly and Export with a null group.
        /// </summary>
        public static Quartz.JobDetail Create(string Name, string Group, string Jobs)
        {
            Quartz.JobDetail jobDetail = new Quartz.JobDetail(Name, Group, typeof(SynchronousChain));
            Quartz.JobDataMap jobDataMap = new Quartz.JobDataMap();

            jobDataMap["Jobs"] = Jobs;

            jobDetail.JobDataMap = jobDataMap;

            return jobDetail;
        }

        public override void LoadData(Quartz.JobExecutionContext Context)
        {
            Quartz.JobDataMap jobDataMap = Context.MergedJobDataMap;

            // The list is rebuilt on every load, so entries from an earlier firing do not
            // accumulate.
            Jobs = new List<Job>();
            // An empty Jobs string still yields one entry, whose name is empty.
            string[] Items = jobDataMap.GetString("Jobs").Split(',');
            string[] SubItems;
            string JobName, JobGroup;
            foreach (string Item in Items)
            {
                SubItems = Item.Split('|');
                JobName = null;
                JobGroup = null;

                // Split always returns at least one element, so JobName is always set. Any parts
                // after the second are ignored.
                if (SubItems.Length > 0) { JobName = SubItems[0]; }
                if (SubItems.Length > 1) { JobGroup = SubItems[1]; }

                Jobs.Add(new Job() { JobName = JobName, JobGroup = JobGroup });
            }

        }

        public override void Execute(Quartz.JobExecutionContext Context)
        {
            Queue = false;                                      // This job does not require queuing running it however does

            if (!Initialise(Context))                           // Performs the LoadData and Validate Steps.
            {
                return;
            }



            string NextJobName =
                Context.MergedJobDataMap.GetString("NextJobName");
            string NextJobGroup =
                Context.MergedJobDataMap.GetString("NextJobGroup");

            // Any non-zero total skips this firing; this method does not retry or reschedule it.
            int RunningJobs = 0;
            foreach (Job Job in Jobs)
            {
                RunningJobs += QuartzScheduler.JobCount(Context.Scheduler, Job.JobName, Job.JobGroup, Context);
            }

            if (RunningJobs == 0)
            {
                base.Execute(Context);
            }
            

        }


        #endregion

        #region Protected Methods
        #endregion

        #region Private Methods
        #endregion

        #region Events

        //this job does not have event handlers

        #endregion
    }
} //namespace

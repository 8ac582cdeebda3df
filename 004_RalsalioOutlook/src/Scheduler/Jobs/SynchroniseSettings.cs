/*
 * Quartz job that reloads the stored settings, keeps the card-synchronisation trigger's repeat
 * interval equal to the configured Sync_Interval minutes, then asks UpdateCard to check for
 * settings changes. Execution stops early when Initialise rejects the context. Any exception is
 * recorded and logged, while SaveData and Disarm run either way before the base Execute.
 */
#region Use
using System;
using System.Collections.Generic;

namespace Ralsalio.Outlook.Scheduler.Jobs
{
    using Ralsalio.Scheduler;
    using Ralsalio.Scheduler.Jobs;
#endregion
    public class SynchroniseSettings : Ralsalio.Scheduler.Jobs.Base, Ralsalio.Scheduler.Jobs.IJob, Quartz.IStatefulJob, Quartz.IJob
    {
#region Initialise
        private NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        public static Quartz.JobDetail Create(string Name, string Group)
        {
            Quartz.JobDetail j = new Quartz.JobDetail(Name, Group, typeof(Ralsalio.Outlook.Scheduler.Jobs.SynchroniseSettings));
            Quartz.JobDataMap d = new Quartz.JobDataMap();
            j.JobDataMap = d;
            return j;
        }
#endregion
#region IJob

        public override void Execute(Quartz.JobExecutionContext Context)
        {
            UpdateCard c;
            Queue = false;
            if (!Initialise(Context))
            {
                return;
            }
            try
            {
                SetErrors(false);
                // Reload rereads persisted values, so an interval saved since the last run is seen
                // here.
                Ralsalio.Outlook.Properties.Settings.Default.Reload();
                Quartz.SimpleTrigger t = Context.Scheduler.GetTrigger("SynchroniseCardsSchedule", "Synchronise") as Quartz.SimpleTrigger;
                // A paused trigger is left as it is; otherwise, for example, a 15-minute trigger
                // with Sync_Interval 30 is replaced by one repeating every 30 minutes.
                if (t.RepeatInterval.TotalMinutes != Ralsalio.Outlook.Properties.Settings.Default.Sync_Interval && Context.Scheduler.GetTriggerState("SynchroniseCardsSchedule", "Synchronise") != Quartz.TriggerState.Paused)
                {
                    // The clone keeps the trigger's name, group and job, so only the interval
                    // changes.
                    Quartz.SimpleTrigger tn = t.Clone() as Quartz.SimpleTrigger;
                    tn.RepeatInterval = TimeSpan.FromMinutes(Ralsalio.Outlook.Properties.Settings.Default.Sync_Interval);
                    Context.Scheduler.RescheduleJob(t.Name, t.Group, tn);
                }
            c = new UpdateCard();
            c.CheckChangesForSettings();
            c = default(UpdateCard);
            }
            catch (Exception l)
            {
                SetLastException(l);
                Log.ErrorException(l.Message, l);
            }
            finally
            {
                SaveData(Context);
                Disarm();
            }
            base.Execute(Context);
        }
#endregion
    };
}

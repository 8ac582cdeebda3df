// Stand-in for Quartz.NET 1.x, no 1.x type of its own: moves jobs, triggers and data between the
// 1.x shapes of this tree and Quartz 3.x, and calls Quartz 3.x's async API synchronously.
extern alias Quartz3;

using System;
using System.Threading.Tasks;
using Q3 = Quartz3::Quartz;

namespace Quartz.Core
{
    internal static class Bridge
    {
        internal const string DefaultGroup = "DEFAULT";

        /// <summary>
        /// Runs a Quartz 3.x call on the thread pool and waits for it (no caller's
        /// synchronisation context is captured). Quartz 3.x failures become SchedulerException.
        /// </summary>
        internal static T Call<T>(Func<Task<T>> call)
        {
            // Every Quartz 3.x SchedulerException, subtypes included, comes out as the plain
            // SchedulerException, whereas Quartz.NET 1.x throws its own subtypes such as
            // ObjectAlreadyExistsException, so a catch for a subtype never fires here; other
            // exceptions pass through unwrapped.
            try { return Task.Run(call).GetAwaiter().GetResult(); }
            catch (Q3.SchedulerException Ex) { throw new SchedulerException(Ex.Message, Ex); }
        }

        internal static void Call(Func<Task> call)
        {
            Call(async () => { await call().ConfigureAwait(false); return true; });
        }

        internal static string Group(string group) { return group ?? DefaultGroup; }

        internal static Q3.JobDataMap ToQuartz3(JobDataMap map)
        {
            var result = new Q3.JobDataMap();
            if (map != null) { foreach (var entry in map.Entries) { result.Put(entry.Key, entry.Value); } }
            return result;
        }

        internal static JobDataMap FromQuartz3(Q3.JobDataMap map)
        {
            var result = new JobDataMap();
            if (map != null) { foreach (var entry in map) { result.Put(entry.Key, entry.Value); } }
            return result;
        }

        /// <summary>
        /// The Quartz 3.x job runs a shell (JobShell&lt;T&gt; or, for an IStatefulJob,
        /// StatefulJobShell&lt;T&gt;) whose type argument is the 1.x job class.
        /// </summary>
        internal static Q3.IJobDetail ToQuartz3(JobDetail job)
        {
            // The job class is checked only here, when the job is handed to Quartz 3.x, and a bad
            // one gives a SchedulerException; the Quartz.NET 1.x JobDetail already refuses such a
            // type with an ArgumentException when it is set.
            if (job.JobType == null || !typeof(IJob).IsAssignableFrom(job.JobType))
            { throw new SchedulerException(string.Format("Job class {0} of job {1}.{2} does not implement Quartz.IJob", job.JobType, Group(job.Group), job.Name)); }
            var shell = (job.Stateful ? typeof(StatefulJobShell<>) : typeof(JobShell<>)).MakeGenericType(job.JobType);
            return Q3.JobBuilder.Create(shell)
                .WithIdentity(job.Name, Group(job.Group))
                .WithDescription(job.Description)
                .StoreDurably(job.Durable)
                .RequestRecovery(job.RequestsRecovery)
                .UsingJobData(ToQuartz3(job.JobDataMap))
                .Build();
        }

        internal static JobDetail FromQuartz3(Q3.IJobDetail job)
        {
            return new JobDetail(job.Key.Name, job.Key.Group, job.JobType.GetGenericArguments()[0])
            {
                Description = job.Description,
                Durable = job.Durable,
                RequestsRecovery = job.RequestsRecovery,
                JobDataMap = FromQuartz3(job.JobDataMap)
            };
        }

        private static DateTimeOffset Utc(DateTime time)
        {
            return new DateTimeOffset(time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc));
        }

        internal static Q3.ITrigger ToQuartz3(Trigger trigger)
        {
            var builder = Q3.TriggerBuilder.Create()
                .WithIdentity(trigger.Name, Group(trigger.Group))
                .WithDescription(trigger.Description)
                .StartAt(Utc(trigger.StartTimeUtc))
                .UsingJobData(ToQuartz3(trigger.JobDataMap));
            if (trigger.EndTimeUtc.HasValue) { builder = builder.EndAt(Utc(trigger.EndTimeUtc.Value)); }
            if (trigger.JobName != null) { builder = builder.ForJob(trigger.JobName, Group(trigger.JobGroup)); }

            var simple = trigger as SimpleTrigger;
            var cron = trigger as CronTrigger;
            if (simple != null)
            {
                var schedule = Q3.SimpleScheduleBuilder.Create().WithInterval(simple.RepeatInterval);
                schedule = simple.RepeatCount < 0 ? schedule.RepeatForever() : schedule.WithRepeatCount(simple.RepeatCount);
                builder = builder.WithSchedule(schedule);
            }
            else if (cron != null)
            {
                Q3.CronScheduleBuilder schedule;
                try { schedule = Q3.CronScheduleBuilder.CronSchedule(cron.CronExpressionString); }
                catch (FormatException Ex) { throw new SchedulerException(string.Format("Trigger {0}.{1}: {2}", Group(trigger.Group), trigger.Name, Ex.Message), Ex); }
                if (cron.TimeZone != null) { schedule = schedule.InTimeZone(cron.TimeZone); }
                builder = builder.WithSchedule(schedule);
            }

            var result = builder.Build();
            ((Q3.Spi.IMutableTrigger)result).MisfireInstruction = trigger.MisfireInstruction;
            return result;
        }

        internal static Trigger FromQuartz3(Q3.ITrigger trigger)
        {
            Trigger result;
            var simple = trigger as Q3.ISimpleTrigger;
            var cron = trigger as Q3.ICronTrigger;
            if (simple != null)
            {
                result = new SimpleTrigger(trigger.Key.Name, trigger.Key.Group, trigger.StartTimeUtc.UtcDateTime)
                { RepeatInterval = simple.RepeatInterval, RepeatCount = simple.RepeatCount };
            }
            else if (cron != null)
            {
                result = new CronTrigger(trigger.Key.Name, trigger.Key.Group, cron.CronExpressionString) { TimeZone = cron.TimeZone };
            }
            else { throw new SchedulerException(string.Format("Trigger {0} is neither a simple nor a cron trigger", trigger.Key)); }

            result.StartTimeUtc = trigger.StartTimeUtc.UtcDateTime;
            result.EndTimeUtc = trigger.EndTimeUtc.HasValue ? trigger.EndTimeUtc.Value.UtcDateTime : (DateTime?)null;
            result.MisfireInstruction = trigger.MisfireInstruction;
            result.Description = trigger.Description;
            result.JobName = trigger.JobKey.Name;
            result.JobGroup = trigger.JobKey.Group;
            result.JobDataMap = FromQuartz3(trigger.JobDataMap);
            return result;
        }

        internal static TriggerState FromQuartz3(Q3.TriggerState state)
        {
            return (TriggerState)Enum.Parse(typeof(TriggerState), state.ToString());
        }
    }
}

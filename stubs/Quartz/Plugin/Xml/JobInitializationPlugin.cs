// Stand-in for Quartz.NET 1.x: the XML job file plugin (quartz.plugin.xml.type with
// quartz.plugin.xml.fileNames). A Quartz 3.x plugin that, when the scheduler first starts, loads
// each named 1.x job file into the Quartz 3.x RAM job store.
extern alias Quartz3;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Quartz.Core;
using Q3 = Quartz3::Quartz;

namespace Quartz.Plugin.Xml
{
    /// <summary>
    /// The job file (namespace ignored):
    /// <code>
    /// &lt;quartz version="1.0" overwrite-existing-jobs="true"&gt;
    ///   &lt;job&gt;
    ///     &lt;job-detail&gt;
    ///       &lt;name/&gt; &lt;group/&gt; &lt;description/&gt; &lt;job-type&gt;Namespace.Class, Assembly&lt;/job-type&gt;
    ///       &lt;volatile/&gt; &lt;durable&gt;true&lt;/durable&gt; &lt;recover/&gt;
    ///       &lt;job-data-map&gt;&lt;entry&gt;&lt;key/&gt;&lt;value/&gt;&lt;/entry&gt;&lt;/job-data-map&gt;
    ///     &lt;/job-detail&gt;
    ///     &lt;trigger&gt;
    ///       &lt;simple&gt; &lt;name/&gt; &lt;group/&gt; &lt;job-name/&gt; &lt;job-group/&gt; &lt;start-time/&gt; &lt;end-time/&gt;
    ///         &lt;repeat-count&gt;-1 = for ever&lt;/repeat-count&gt; &lt;repeat-interval&gt;milliseconds&lt;/repeat-interval&gt;
    ///         &lt;job-data-map/&gt; &lt;/simple&gt;
    ///       (or &lt;cron&gt; with &lt;cron-expression/&gt; and &lt;time-zone/&gt; instead of the repeat elements)
    ///     &lt;/trigger&gt;
    ///   &lt;/job&gt;
    /// &lt;/quartz&gt;
    /// </code>
    /// Groups default to "DEFAULT", a trigger's job to the job-detail it stands beside, start-time to
    /// now. Data values are strings. Jobs and triggers of the same name are replaced. A job with
    /// no trigger must be durable. A missing file stops the scheduler's start.
    /// </summary>
    internal sealed class JobInitializationPlugin : Q3.Spi.ISchedulerPlugin
    {
        private Q3.IScheduler Scheduler;

        /// <summary>Job files, separated by commas.</summary>
        public string FileNames { get; set; }

        public Task Initialize(string pluginName, Q3.IScheduler scheduler, CancellationToken cancellationToken = default(CancellationToken))
        {
            Scheduler = scheduler;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Files are read once, on the scheduler's first start; the Quartz.NET 1.x plugin can also
        /// rescan them on a scan interval, which this stub does not do.
        /// </summary>
        public async Task Start(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Without quartz.plugin.xml.fileNames this stub loads nothing, whereas the Quartz.NET
            // 1.x plugin then falls back to a default file name.
            if (FileNames == null) { return; }
            foreach (var name in FileNames.Split(','))
            {
                var file = name.Trim();
                if (file.Length > 0) { await Load(file, cancellationToken).ConfigureAwait(false); }
            }
        }

        public Task Shutdown(CancellationToken cancellationToken = default(CancellationToken)) { return Task.CompletedTask; }

        private async Task Load(string file, CancellationToken cancellationToken)
        {
            if (!File.Exists(file)) { throw new Q3.SchedulerException(string.Format("Job file {0} not found", file)); }

            XDocument document;
            try { document = XDocument.Load(file); }
            catch (XmlException Ex) { throw new Q3.SchedulerException(string.Format("Job file {0}: {1}", file, Ex.Message), Ex); }

            var jobs = new List<Q3.IJobDetail>();
            var triggers = new List<Q3.ITrigger>();
            try
            {
                foreach (var element in document.Descendants().Where(e => e.Name.LocalName == "job-detail"))
                { jobs.Add(Bridge.ToQuartz3(ReadJob(element))); }
                foreach (var element in document.Descendants().Where(e => e.Name.LocalName == "trigger"))
                {
                    var beside = element.Parent == null ? null : Child(element.Parent, "job-detail");
                    foreach (var kind in element.Elements()) { triggers.Add(Bridge.ToQuartz3(ReadTrigger(kind, beside))); }
                }
            }
            catch (Exception Ex) when (!(Ex is Q3.SchedulerException))
            { throw new Q3.SchedulerException(string.Format("Job file {0}: {1}", file, Ex.Message), Ex); }

            foreach (var job in jobs)
            {
                var own = triggers.Where(t => t.JobKey.Equals(job.Key)).ToList();
                // The overwrite-existing-jobs attribute is never read: jobs and their triggers are
                // always replaced, whereas Quartz.NET 1.x keeps an existing job when the file sets
                // that attribute to false.
                if (own.Count > 0) { await Scheduler.ScheduleJob(job, own, true, cancellationToken).ConfigureAwait(false); }
                else { await Scheduler.AddJob(job, true, cancellationToken).ConfigureAwait(false); }
            }
            foreach (var trigger in triggers.Where(t => !jobs.Any(j => j.Key.Equals(t.JobKey))))
            {
                if (await Scheduler.CheckExists(trigger.Key, cancellationToken).ConfigureAwait(false))
                { await Scheduler.RescheduleJob(trigger.Key, trigger, cancellationToken).ConfigureAwait(false); }
                else { await Scheduler.ScheduleJob(trigger, cancellationToken).ConfigureAwait(false); }
            }
        }

        private static JobDetail ReadJob(XElement element)
        {
            var name = Text(element, "name");
            var typeName = Text(element, "job-type");
            if (string.IsNullOrEmpty(name)) { throw new FormatException("a job-detail has no name"); }
            if (string.IsNullOrEmpty(typeName)) { throw new FormatException(string.Format("job {0} has no job-type", name)); }
            Type type;
            try { type = Type.GetType(typeName, true); }
            catch (Exception Ex) { throw new FormatException(string.Format("job {0}: job-type {1} not found ({2})", name, typeName, Ex.Message), Ex); }

            return new JobDetail(name, Text(element, "group"), type)
            {
                Description = Text(element, "description"),
                Durable = Bool(element, "durable"),
                RequestsRecovery = Bool(element, "recover"),
                JobDataMap = Data(element)
            };
        }

        private static Trigger ReadTrigger(XElement element, XElement beside)
        {
            var name = Text(element, "name");
            var group = Text(element, "group");
            if (string.IsNullOrEmpty(name)) { throw new FormatException("a trigger has no name"); }

            Trigger trigger;
            if (element.Name.LocalName == "simple")
            {
                var simple = new SimpleTrigger(name, group, DateTime.UtcNow);
                var count = Text(element, "repeat-count");
                var interval = Text(element, "repeat-interval");
                simple.RepeatCount = string.IsNullOrEmpty(count) ? 0 : int.Parse(count, CultureInfo.InvariantCulture);
                simple.RepeatInterval = TimeSpan.FromMilliseconds(string.IsNullOrEmpty(interval) ? 0 : long.Parse(interval, CultureInfo.InvariantCulture));
                trigger = simple;
            }
            else if (element.Name.LocalName == "cron")
            {
                var cron = new CronTrigger(name, group, Text(element, "cron-expression"));
                var zone = Text(element, "time-zone");
                if (!string.IsNullOrEmpty(zone)) { cron.TimeZone = TimeZoneInfo.FindSystemTimeZoneById(zone); }
                trigger = cron;
            }
            else { throw new FormatException(string.Format("trigger {0}: unknown kind {1}", name, element.Name.LocalName)); }

            trigger.Description = Text(element, "description");
            var start = Text(element, "start-time");
            var end = Text(element, "end-time");
            trigger.StartTimeUtc = string.IsNullOrEmpty(start) ? DateTime.UtcNow : Time(start);
            if (!string.IsNullOrEmpty(end)) { trigger.EndTimeUtc = Time(end); }
            trigger.JobName = Text(element, "job-name");
            trigger.JobGroup = Text(element, "job-group");
            if (trigger.JobName == null && beside != null) { trigger.JobName = Text(beside, "name"); trigger.JobGroup = Text(beside, "group"); }
            trigger.JobDataMap = Data(element);
            return trigger;
        }

        private static XElement Child(XElement element, string name)
        {
            return element.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }

        private static string Text(XElement element, string name)
        {
            var child = Child(element, name);
            return child == null ? null : child.Value.Trim();
        }

        private static bool Bool(XElement element, string name)
        {
            var text = Text(element, name);
            return !string.IsNullOrEmpty(text) && XmlConvert.ToBoolean(text);
        }

        /// <summary>xs:dateTime; without an offset it is local time.</summary>
        private static DateTime Time(string text)
        {
            return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Utc);
        }

        private static JobDataMap Data(XElement element)
        {
            var data = new JobDataMap();
            var map = Child(element, "job-data-map");
            if (map == null) { return data; }
            foreach (var entry in map.Elements().Where(e => e.Name.LocalName == "entry"))
            {
                var key = Text(entry, "key");
                if (!string.IsNullOrEmpty(key)) { data.Put(key, Text(entry, "value")); }
            }
            return data;
        }
    }
}

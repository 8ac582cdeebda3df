// Stand-in for Quartz.NET 1.x: StdSchedulerFactory(NameValueCollection). It translates the 1.x
// properties this tree sets for Quartz 3.x and hands out the scheduler Quartz 3.x builds.
extern alias Quartz3;

using System.Collections.Specialized;
using Quartz.Core;
using Q3 = Quartz3::Quartz;

namespace Quartz.Impl
{
    public class StdSchedulerFactory : ISchedulerFactory
    {
        private readonly Q3.Impl.StdSchedulerFactory Inner;

        public StdSchedulerFactory(NameValueCollection props)
        {
            try { Inner = new Q3.Impl.StdSchedulerFactory(Translate(props)); }
            catch (Q3.SchedulerException Ex) { throw new SchedulerException(Ex.Message, Ex); }
        }

        /// <summary>
        /// The scheduler named by quartz.scheduler.instanceName; made on the first call, the same
        /// one afterwards until it is shut down.
        /// </summary>
        public IScheduler GetScheduler()
        {
            return StdScheduler.For(Bridge.Call(() => Inner.GetScheduler()));
        }

        /// <summary>
        /// 1.x names that Quartz 3.x lacks: the SimpleThreadPool (jobs on their own threads,
        /// threadCount/threadPriority) becomes the DedicatedThreadPool, and the 1.x XML job file
        /// plugin becomes this assembly's Quartz.Plugin.Xml.JobInitializationPlugin, which reads
        /// 1.x job files. Every other property is passed on as it is.
        /// </summary>
        private static NameValueCollection Translate(NameValueCollection props)
        {
            var result = new NameValueCollection();
            foreach (string key in props.AllKeys)
            {
                var value = props[key];
                if (key == "quartz.threadPool.type" && value != null && value.Replace(" ", "") == "Quartz.Simpl.SimpleThreadPool,Quartz")
                { value = "Quartz.Simpl.DedicatedThreadPool, Quartz"; }
                else if (key.StartsWith("quartz.plugin.") && key.EndsWith(".type") && value != null && value.Replace(" ", "") == "Quartz.Plugin.Xml.JobInitializationPlugin,Quartz")
                { value = typeof(Plugin.Xml.JobInitializationPlugin).AssemblyQualifiedName; }
                result[key] = value;
            }
            return result;
        }
    }
}

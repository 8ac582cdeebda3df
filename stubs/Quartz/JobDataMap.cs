// Stand-in for Quartz.NET 1.x: JobDataMap (written from this tree's callers).
using System;
using System.Globalization;
using Quartz.Util;

namespace Quartz
{
    /// <summary>
    /// Data of a job or a trigger. Values read from a job XML file are strings.
    /// </summary>
    public class JobDataMap : StringKeyMap
    {
        public JobDataMap() { }

        public string GetString(string key) { return (string)Get(key); }

        /// <summary>
        /// Takes an int, an enum value or a number written as a string.
        /// </summary>
        public int GetInt(string key) { return Convert.ToInt32(Get(key), CultureInfo.InvariantCulture); }

        internal JobDataMap Copy()
        {
            var copy = new JobDataMap();
            copy.PutAll(this);
            return copy;
        }
    }
}

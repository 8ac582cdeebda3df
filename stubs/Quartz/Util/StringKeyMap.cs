// Stand-in for Quartz.NET 1.x: the string-keyed map under JobDataMap (namespace Quartz.Util)
// (written from this tree's callers).
using System.Collections.Generic;

namespace Quartz.Util
{
    /// <summary>
    /// A map of string keys to objects. Reading a key that is not there gives null.
    /// </summary>
    public class StringKeyMap
    {
        private readonly Dictionary<string, object> map = new Dictionary<string, object>();

        public object this[string key]
        {
            get { object value; return map.TryGetValue(key, out value) ? value : null; }
            set { map[key] = value; }
        }

        public void Put(string key, object value) { map[key] = value; }

        public object Get(string key) { return this[key]; }

        internal IEnumerable<KeyValuePair<string, object>> Entries { get { return map; } }

        internal void PutAll(StringKeyMap other)
        {
            if (other == null) { return; }
            foreach (var entry in other.map) { map[entry.Key] = entry.Value; }
        }
    }
}

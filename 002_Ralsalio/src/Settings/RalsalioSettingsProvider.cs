/*
 * Stores .NET application settings as one indented JSON object in Settings.json under
 * Env.ProfileFolder. Initialize creates that folder if needed. SetPropertyValues reads the current
 * file, merges each property's serialized value in by name, and rewrites the whole file.
 * GetPropertyValues reads the same file and returns one value per requested property; a property
 * with no stored entry gets no serialized value. The static ReadOnly flag turns saving into a
 * no-op while reads still work.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections.Specialized;
using System.Configuration;
using System.Xml;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralsalio.Settings
{
    public class RalsalioSettingsProvider:SettingsProvider
    {
        public override string ApplicationName
        {
            get { return "Ralsalio"; }
            set { }
        }

        public override string Description
        {
            get { return "Settings Provider that takes into account multi-user settings within the same Windows Profile"; }
        }

        public override string Name
        {
            get { return "Ralsalio Settings Provider"; }
        }

        /// <summary>
        /// Rebuilt from Env.ProfileFolder on every access, so a later change to that folder
        /// redirects both reads and writes.
        /// </summary>
        public string Path { get { return string.Format(@"{0}\Settings.json", Env.ProfileFolder); } }

        /// <summary>
        /// Static, so it applies to every instance in the process; only SetPropertyValues checks
        /// it.
        /// </summary>
        public static bool ReadOnly { get; set; }

        public RalsalioSettingsProvider()
            : base()
        { }

        public override void Initialize(string name, NameValueCollection col)
        {
            if (!Directory.Exists(System.IO.Path.GetDirectoryName(Path)))
            {
                Env.MakeFolderExist(System.IO.Path.GetDirectoryName(Path));
            }
            // Registers under ApplicationName rather than the name argument.
            base.Initialize(ApplicationName, col);
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection propvals)
        {
            if (ReadOnly) { return; }

            Dictionary<string, object> dict = new Dictionary<string, object>();
            string json = "";

            if (File.Exists(Path))
            {
                json = File.ReadAllText(Path);
                dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            }
            // An empty file or a JSON null deserializes to null, so this keeps the merge below
            // working.
            if (dict == null) { dict = new Dictionary<string, object>(); }

            // Keys not in propvals survive. For example, a file holding {"A":1,"B":2} saved with
            // only A changed still keeps B.
            foreach (SettingsPropertyValue value in propvals)
            {
                if (dict.ContainsKey(value.Name))
                {
                    dict[value.Name] = value.SerializedValue;
                }
                else
                {
                    dict.Add(value.Name, value.SerializedValue);
                }
            }
            JObject newobj = JObject.FromObject(dict);
            json = JsonConvert.SerializeObject(newobj, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(Path, json);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection props)
        {
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            Dictionary<string, object> dict = null;

            if (File.Exists(Path))
            {
                string json = File.ReadAllText(Path);
                dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            }
            if (dict == null) { dict = new Dictionary<string, object>(); }

            foreach (SettingsProperty prop in props)
            {
                SettingsPropertyValue newV = new SettingsPropertyValue(prop);
                // Freshly loaded values start clean, so they don't count as unsaved changes.
                newV.IsDirty = false;
                if (dict!=null && dict.ContainsKey(prop.Name))
                {
                    newV.SerializedValue = dict[prop.Name];
                }
                values.Add(newV);
            }
            return values;
        }
    }
}

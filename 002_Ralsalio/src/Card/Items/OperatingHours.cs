using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Lucene.Net.Documents;

namespace Ralsalio.Card.Items
{
    /// <summary>
    /// Holds restaurant's operating hours
    /// </summary>
    public class OperatingHours
    {
        #region PROPERTIES
        public string Monday { get; set; }

        public string Tuesday { get; set; }

        public string Wednesday { get; set; }

        public string Thursday { get; set; }

        public string Friday { get; set; }

        public string Saturday { get; set; }

        public string Sunday { get; set; }

        /// <summary>
        /// Builds one line per non-empty day in Monday-to-Sunday order, putting a newline only
        /// between lines and a tab pad after each label; for example, Monday "9-5" and Wednesday
        /// "10-2" give "Monday:\t\t9-5\nWednesday:\t10-2".
        /// </summary>
        public string Schedule
        {
            get
            {
                string st = "";
                if (!string.IsNullOrEmpty(Monday))
                {
                    // The newline is added only when st already holds an earlier day, so the text
                    // never starts with a line break.
                    st = string.Format("{0}{1}{2}", st, (string.IsNullOrEmpty(st) || string.IsNullOrEmpty(Monday)) ? "" : "\n", string.Format("Monday:\t\t{0}", Monday));
                }
                if (!string.IsNullOrEmpty(Tuesday))
                {
                    st = string.Format("{0}{1}{2}", st, (string.IsNullOrEmpty(st) || string.IsNullOrEmpty(Tuesday)) ? "" : "\n", string.Format("Tuesday:\t\t{0}", Tuesday));
                }
                if (!string.IsNullOrEmpty(Wednesday))
                {
                    // Longer day names get one tab instead of two.
                    st = string.Format("{0}{1}{2}", st, (string.IsNullOrEmpty(st) || string.IsNullOrEmpty(Wednesday)) ? "" : "\n", string.Format("Wednesday:\t{0}", Wednesday));
                }
                if (!string.IsNullOrEmpty(Thursday))
                {
                    st = string.Format("{0}{1}{2}", st, (string.IsNullOrEmpty(st) || string.IsNullOrEmpty(Thursday)) ? "" : "\n", string.Format("Thursday:\t{0}", Thursday));
                }
                if (!string.IsNullOrEmpty(Friday))
                {
                    st = string.Format("{0}{1}{2}", st, (string.IsNullOrEmpty(st) || string.IsNullOrEmpty(Friday)) ? "" : "\n", string.Format("Friday:\t\t{0}", Friday));
                }
                if (!string.IsNullOrEmpty(Saturday))
                {
                    st = string.Format("{0}{1}{2}", st, (string.IsNullOrEmpty(st) || string.IsNullOrEmpty(Saturday)) ? "" : "\n", string.Format("Saturday:\t{0}", Saturday));
                }
                if (!string.IsNullOrEmpty(Sunday))
                {
                    st = string.Format("{0}{1}{2}", st, (string.IsNullOrEmpty(st) || string.IsNullOrEmpty(Sunday)) ? "" : "\n", string.Format("Sunday:\t\t{0}", Sunday));
                }
                // Every added line carries its day label, so st is blank only when no day had
                // text; that case yields null rather than an empty string.
                return !string.IsNullOrWhiteSpace(st) ? st : null;
            }
        }

        /// <summary>
        /// Is the Operating hours completely empty?
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Same all-days-empty test that StripJson uses to decide whether to drop the whole
                // operatinghours object.
                return string.IsNullOrEmpty(Monday) && string.IsNullOrEmpty(Tuesday) && string.IsNullOrEmpty(Wednesday) && string.IsNullOrEmpty(Thursday) && string.IsNullOrEmpty(Friday) && string.IsNullOrEmpty(Saturday) && string.IsNullOrEmpty(Sunday);
            }
        }
        #endregion

        #region CONSTRUCT/DESTRUCT
        /// <summary>
        /// The other constructors chain here through this(), so every day is reset to null before
        /// it is filled.
        /// </summary>
        public OperatingHours()
          : base()
        {
            Initialise();
        }

        public OperatingHours(JObject JsonObject)
          : this()
        {
            FromJson(JsonObject);
        }

        public OperatingHours(Document Document)
          : this()
        {
            FromDocument(Document);
        }
        #endregion

        #region MEMBERS
        /// <summary>
        /// Clears all seven days; afterwards IsEmpty is true and Schedule is null.
        /// </summary>
        public void Initialise()
        {
            Monday = null;
            Tuesday = null;
            Wednesday = null;
            Thursday = null;
            Friday = null;
            Saturday = null;
            Sunday = null;
        }

        protected virtual void FromJson(JObject JsonObject)
        {
            // Each key is a dotted path from the card root, ralsaliocard.operatinghours.<day>.
            Monday = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.operatinghours.monday");
            Tuesday = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.operatinghours.tuesday");
            Wednesday = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.operatinghours.wednesday");
            Thursday = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.operatinghours.thursday");
            Friday = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.operatinghours.friday");
            Saturday = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.operatinghours.saturday");
            Sunday = JsonUtil.JsonEmptyString(JsonObject, "ralsaliocard.operatinghours.sunday");
        }

        /// <summary>
        /// Expects every day path and the operatinghours path to be present in JsonObject.
        /// SelectToken returns the value token, and its Parent is the enclosing property, so Remove
        /// deletes the whole name/value pair rather than just the value.
        /// </summary>
        public virtual void StripJson(JObject JsonObject)
        {
            // Each day is checked on its own, so only empty days lose their property; filled days
            // stay in the JSON.
            if (string.IsNullOrEmpty(Monday)) (JsonObject.SelectToken("ralsaliocard.operatinghours.monday").Parent as JToken).Remove();
            if (string.IsNullOrEmpty(Tuesday)) (JsonObject.SelectToken("ralsaliocard.operatinghours.tuesday").Parent as JToken).Remove();
            if (string.IsNullOrEmpty(Wednesday)) (JsonObject.SelectToken("ralsaliocard.operatinghours.wednesday").Parent as JToken).Remove();
            if (string.IsNullOrEmpty(Thursday)) (JsonObject.SelectToken("ralsaliocard.operatinghours.thursday").Parent as JToken).Remove();
            if (string.IsNullOrEmpty(Friday)) (JsonObject.SelectToken("ralsaliocard.operatinghours.friday").Parent as JToken).Remove();
            if (string.IsNullOrEmpty(Saturday)) (JsonObject.SelectToken("ralsaliocard.operatinghours.saturday").Parent as JToken).Remove();
            if (string.IsNullOrEmpty(Sunday)) (JsonObject.SelectToken("ralsaliocard.operatinghours.sunday").Parent as JToken).Remove();

            // Runs after the per-day removals and removes the operatinghours property itself when
            // no day has text, leaving no empty object behind.
            if (string.IsNullOrEmpty(Monday) && string.IsNullOrEmpty(Tuesday) && string.IsNullOrEmpty(Wednesday)
                && string.IsNullOrEmpty(Thursday) && string.IsNullOrEmpty(Friday) && string.IsNullOrEmpty(Saturday) && string.IsNullOrEmpty(Sunday))
                (JsonObject.SelectToken("ralsaliocard.operatinghours").Parent as JToken).Remove();
        }

        protected virtual void FromDocument(Document Document)
        {
            Monday = Document.Get("OperatingHours.Monday");
            Tuesday = Document.Get("OperatingHours.Tuesday");
            Wednesday = Document.Get("OperatingHours.Wednesday");
            Thursday = Document.Get("OperatingHours.Thursday");
            Friday = Document.Get("OperatingHours.Friday");
            Saturday = Document.Get("OperatingHours.Saturday");
            Sunday = Document.Get("OperatingHours.Sunday");
        }

        /// <summary>
        /// Stored fields keep the exact text for FromDocument; NOT_ANALYZED indexes each value as a
        /// single untokenised term. Empty days are not written at all, so no blank fields reach the
        /// index.
        /// </summary>
        public virtual void ToDocument(Document Document)
        {
            if (!string.IsNullOrEmpty(Monday)) Document.Add(new Field("OperatingHours.Monday", Monday, Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (!string.IsNullOrEmpty(Tuesday)) Document.Add(new Field("OperatingHours.Tuesday", Tuesday, Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (!string.IsNullOrEmpty(Wednesday)) Document.Add(new Field("OperatingHours.Wednesday", Wednesday, Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (!string.IsNullOrEmpty(Thursday)) Document.Add(new Field("OperatingHours.Thursday", Thursday, Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (!string.IsNullOrEmpty(Friday)) Document.Add(new Field("OperatingHours.Friday", Friday, Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (!string.IsNullOrEmpty(Saturday)) Document.Add(new Field("OperatingHours.Saturday", Saturday, Field.Store.YES, Field.Index.NOT_ANALYZED));
            if (!string.IsNullOrEmpty(Sunday)) Document.Add(new Field("OperatingHours.Sunday", Sunday, Field.Store.YES, Field.Index.NOT_ANALYZED));
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Lucene.Net.Documents;

namespace Ralsalio.Card.Items
{
    public class Address
    {
        /// <summary>
        /// Kept with its casing for document field names and lower-cased for JSON paths; the JSON
        /// methods call ToLower on it, so it must not be null there.
        /// </summary>
        public string Prefix { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }

        /// <summary>
        /// True when all six address fields are null, empty or whitespace; Prefix plays no part.
        /// </summary>
        public bool IsEmpty { get { return (String.IsNullOrWhiteSpace(Address1) && String.IsNullOrWhiteSpace(Address2) && String.IsNullOrWhiteSpace(City) && String.IsNullOrWhiteSpace(State) && String.IsNullOrWhiteSpace(Zip) && String.IsNullOrWhiteSpace(Country)); } }

        public string MultiLine
        {
            get
            {
                // Builds up to three lines. The street lines each end in a newline, then comes
                // "City, State" with a newline, then "Country, Zip" with no trailing newline; a
                // comma appears only when both of its neighbours are present. For example Address1
                // "1 High St", City "Leeds", blank State, Zip "LS1" and Country "UK" give "1 High
                // St\nLeeds\nUK, LS1".
                string address = String.Format("{0}{1}{2}{3}",
                    String.IsNullOrWhiteSpace(Address1) ? "" : String.Format("{0}\n", Address1.Trim()),
                    String.IsNullOrWhiteSpace(Address2) ? "" : String.Format("{0}\n", Address2.Trim()),
                    String.Format("{0}{1}{2}{3}",
                        String.IsNullOrWhiteSpace(City) ? "" : City.Trim(),
                        String.IsNullOrWhiteSpace(City) || String.IsNullOrWhiteSpace(State) ? "" : ", ",
                        String.IsNullOrWhiteSpace(State) ? "" : State.Trim(),
                        (String.IsNullOrWhiteSpace(City) && String.IsNullOrWhiteSpace(State)) ? "" : "\n"),
                    String.Format("{0}{1}{2}",
                        String.IsNullOrWhiteSpace(Country) ? "" : Country.Trim(),
                        (String.IsNullOrWhiteSpace(Country) || String.IsNullOrWhiteSpace(Zip)) ? "" : ", ",
                        String.IsNullOrWhiteSpace(Zip) ? "" : Zip.Trim()));
                // When every field is blank the formatted text is empty, so the property yields
                // null rather than an empty string.
                return (!String.IsNullOrWhiteSpace(address) ? address : null);
            }
        }
        public string OneLine
        {
            get
            {
                // Joins the parts on one line, putting a period after City, Country and Zip. For
                // example Address1 "1 High St", no Address2, City "Leeds", State "Yorks", Country
                // "UK" and Zip "LS1" give "1 High St, Leeds. Yorks, UK. LS1."; with every field
                // blank the result is an empty string, not null.
                return string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}",
                    String.IsNullOrWhiteSpace(Address1) ? "" : Address1.Trim(),
                    String.IsNullOrWhiteSpace(Address1) || String.IsNullOrEmpty(Address2) ? "" : ", ",
                    String.IsNullOrWhiteSpace(Address2) ? "" : Address2.Trim(),
                    ((String.IsNullOrWhiteSpace(Address1) && String.IsNullOrWhiteSpace(Address2)) || String.IsNullOrWhiteSpace(City)) ? "" : ", ",
                    String.IsNullOrWhiteSpace(City) ? "" : String.Format("{0}. ", City.Trim()),
                    String.IsNullOrWhiteSpace(State) ? "" : State.Trim(),
                    (String.IsNullOrWhiteSpace(State) || String.IsNullOrWhiteSpace(Country)) ? "" : ", ",
                    String.IsNullOrWhiteSpace(Country) ? "" : String.Format("{0}. ", Country.Trim()),
                    String.IsNullOrWhiteSpace(Zip) ? "" : String.Format("{0}.", Zip.Trim())
                    );
            }
        }

        public string Map
        {
            get
            {
                // Joins the trimmed non-blank fields with single spaces in street, city, state,
                // country order; Zip is never added, and the result is empty when nothing is set.
                StringBuilder map = new StringBuilder();
                if (!String.IsNullOrWhiteSpace(Address1))
                {
                    if (map.Length > 0)
                        map.Append(" ");
                    map.Append(Address1.Trim());
                }
                if (!String.IsNullOrWhiteSpace(Address2))
                {
                    if (map.Length > 0)
                        map.Append(" ");
                    map.Append(Address2.Trim());
                }
                if (!String.IsNullOrWhiteSpace(City))
                {
                    if (map.Length > 0)
                        map.Append(" ");
                    map.Append(City.Trim());
                }
                if (!String.IsNullOrWhiteSpace(State))
                {
                    if (map.Length > 0)
                        map.Append(" ");
                    map.Append(State.Trim());
                }
                if (!String.IsNullOrWhiteSpace(Country))
                {
                    if (map.Length > 0)
                        map.Append(" ");
                    map.Append(Country.Trim());
                }
                return map.ToString();
            }
        }

        /// <summary>
        /// Both other constructors chain here, so Prefix is set and the fields are cleared before
        /// any source is read.
        /// </summary>
        public Address(string Prefix)
        {
            this.Prefix = Prefix;
            Initialise();
        }

        public Address(string Prefix, JObject JsonObject)
            : this(Prefix)
        {
            FromJson(JsonObject);
        }

        public Address(string Prefix, Document Document)
            : this(Prefix)
        {
            FromDocument(Document);
        }

        /// <summary>
        /// Resets the six address fields to null but leaves Prefix unchanged.
        /// </summary>
        public void Initialise()
        {
            Address1 = null;
            Address2 = null;
            City = null;
            State = null;
            Zip = null;
            Country = null;
        }

        protected virtual void FromJson(JObject JsonObject)
        {
            // Each field is read from ralsaliocard.address.<prefix>.<name> with the prefix
            // lower-cased; for Prefix "Home" the city comes from ralsaliocard.address.home.city.
            Address1 = JsonUtil.JsonEmptyString(JsonObject, String.Format("ralsaliocard.address.{0}.address_1", Prefix.ToLower()));
            Address2 = JsonUtil.JsonEmptyString(JsonObject, String.Format("ralsaliocard.address.{0}.address_2", Prefix.ToLower()));
            City = JsonUtil.JsonEmptyString(JsonObject, String.Format("ralsaliocard.address.{0}.city", Prefix.ToLower()));
            State = JsonUtil.JsonEmptyString(JsonObject, String.Format("ralsaliocard.address.{0}.state", Prefix.ToLower()));
            Zip = JsonUtil.JsonEmptyString(JsonObject, String.Format("ralsaliocard.address.{0}.zip", Prefix.ToLower()));
            Country = JsonUtil.JsonEmptyString(JsonObject, String.Format("ralsaliocard.address.{0}.country", Prefix.ToLower()));
        }

        /// <summary>
        /// Removes JSON properties only for fields that are null here, so fields holding empty
        /// strings keep their properties. Removal goes leaves first, then the prefix object, then
        /// the address container.
        /// </summary>
        public virtual void StripJson(JObject JsonObject)
        {
            // SelectToken returns the value, so Parent is the owning property, and removing it
            // deletes the key along with its value.
            if (this.Address1 == null && JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}.address_1", Prefix.ToLower())) != null)
            {
                JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}.address_1", Prefix.ToLower())).Parent.Remove();
            }
            if (this.Address2 == null && JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}.address_2", Prefix.ToLower())) != null)
            {
                JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}.address_2", Prefix.ToLower())).Parent.Remove();
            }
            if (this.City == null && JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}.city", Prefix.ToLower())) != null)
            {
                JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}.city", Prefix.ToLower())).Parent.Remove();
            }
            if (this.State == null && JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}.state", Prefix.ToLower())) != null)
            {
                JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}.state", Prefix.ToLower())).Parent.Remove();
            }
            if (this.Zip == null && JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}.zip", Prefix.ToLower())) != null)
            {
                JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}.zip", Prefix.ToLower())).Parent.Remove();
            }
            if (this.Country == null && JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}.country", Prefix.ToLower())) != null)
            {
                JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}.country", Prefix.ToLower())).Parent.Remove();
            }
            // When all six fields are null, the whole prefix object is dropped, along with any
            // other keys it may still hold.
            if (this.Address1 == null && this.Address2 == null && this.City == null && this.State == null && this.Zip == null && this.Country == null && JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}", Prefix.ToLower())) != null)
            {
                JsonObject.SelectToken(String.Format("ralsaliocard.address.{0}", Prefix.ToLower())).Parent.Remove();
            }
            // Runs last so that an address container emptied by the removals above, or by earlier
            // calls for other prefixes, is removed as well.
            if (JsonObject.SelectToken("ralsaliocard.address") != null && JsonObject.SelectToken("ralsaliocard.address").Children().Count() == 0)
            {
                JsonObject.SelectToken("ralsaliocard.address").Parent.Remove();
            }
        }

        protected virtual void FromDocument(Document Document)
        {
            // Document field names use Prefix as given, not lower-cased, so Prefix "Home" reads
            // Address.Home.City; a field absent from the document yields null.
            Address1 = Document.Get(String.Format("Address.{0}.Address1", Prefix));
            Address2 = Document.Get(String.Format("Address.{0}.Address2", Prefix));
            City = Document.Get(String.Format("Address.{0}.City", Prefix));
            State = Document.Get(String.Format("Address.{0}.State", Prefix));
            Zip = Document.Get(String.Format("Address.{0}.Zip", Prefix));
            Country = Document.Get(String.Format("Address.{0}.Country", Prefix));
        }

        /// <summary>
        /// Writes only non-null, non-empty fields, stored and analysed so they can be both
        /// retrieved and searched. Whitespace-only values are still written, and FromDocument turns
        /// a skipped field back into null.
        /// </summary>
        public virtual void ToDocument(Document Document)
        {
            if (!String.IsNullOrEmpty(Address1))
            {
                Document.Add(new Field(String.Format("Address.{0}.Address1", Prefix), Address1, Field.Store.YES, Field.Index.ANALYZED));
            }
            if (!String.IsNullOrEmpty(Address2))
            {
                Document.Add(new Field(String.Format("Address.{0}.Address2", Prefix), Address2, Field.Store.YES, Field.Index.ANALYZED));
            }
            if (!String.IsNullOrEmpty(City))
            {
                Document.Add(new Field(String.Format("Address.{0}.City", Prefix), City, Field.Store.YES, Field.Index.ANALYZED));
            }
            if (!String.IsNullOrEmpty(State))
            {
                Document.Add(new Field(String.Format("Address.{0}.State", Prefix), State, Field.Store.YES, Field.Index.ANALYZED));
            }
            if (!String.IsNullOrEmpty(Zip))
            {
                Document.Add(new Field(String.Format("Address.{0}.Zip", Prefix), Zip, Field.Store.YES, Field.Index.ANALYZED));
            }
            if (!String.IsNullOrEmpty(Country))
            {
                Document.Add(new Field(String.Format("Address.{0}.Country", Prefix), Country, Field.Store.YES, Field.Index.ANALYZED));
            }        
        }
    }
}

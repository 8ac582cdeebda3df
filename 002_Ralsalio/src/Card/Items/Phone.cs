using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Lucene.Net.Documents;
using Newtonsoft.Json.Linq;

namespace Ralsalio.Card.Items
{
    /**
     * A field class for storing phone numbers. It's not really all that exciting
     * but it was necessary to ensure that all the different ways of storing the 
     * data that all the schema-versions had could be represented.
     */
	public class Phone : INotifyPropertyChanged
	{

        private bool mShowFormatted = true;

        // Data storage properties (what's actually stored and/or serialized

        public string Prefix { get; set; }
        public string CountryCode { get; set; }

		public string CountryName { get; set; }

        public string CountryCodeToLower {
		    get {
				// Don't bother doing anything in the disign mode
			    if (WpfUtil.IsInDesignMode)
			    {
				    return null;
			    }

				return CountryCode != null ? CountryCode.ToLower() : null;
            }
        }

		public string Number { get; set; }

		public string Formatted { get; set; }

        public string Extension { get; set; }

        // Display properties

        public string Display {
            get {
                var display = new System.Text.StringBuilder(Number);

                // The formatted form replaces Number only when it is shown and not blank. A null
                // Number gives an empty builder.
                if (ShowFormatted && !String.IsNullOrWhiteSpace(Formatted))
                {
                    display = new System.Text.StringBuilder(Formatted);
                }

                if (!string.IsNullOrWhiteSpace(Extension))
                {
                    // The comma is added only when there is text before the extension. For
                    // example, "555 1234" with extension "12" gives "555 1234, Ext: 12", while a
                    // blank number gives just "Ext: 12".
                    if (!string.IsNullOrWhiteSpace(display.ToString())) { display.Append(", "); }
                    display.Append(String.Format("Ext: {0}", Extension));
                }

                return display.ToString();
            }
        }

		public bool ShowFormatted {
            get {
                return mShowFormatted;
            }
            set {
                // The events are raised only on an actual change. Display is raised too because
                // its text depends on ShowFormatted.
                if (value != mShowFormatted)
                {
                    mShowFormatted = value;
                    RaisePropertyChanged("ShowFormatted");
                    RaisePropertyChanged("Display");
                }
            }
        }

		public bool IsEmpty {
			get {
				// The country code and name are not considered, so an entry with only a country
				// counts as empty.
				return String.IsNullOrWhiteSpace(Number) && String.IsNullOrWhiteSpace(Extension) && String.IsNullOrWhiteSpace(Formatted);
			}
		}

		// INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(String Name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(Name));
			}
		}

        // Constructors
		public Phone(string Prefix)
		{
		    this.Prefix = Prefix;
			Initialise();
		}

		/// <summary>
		/// The chained constructor sets Prefix before FromJson, because every key is built from it.
		/// </summary>
		public Phone(String Prefix, JObject JsonObject) : this(Prefix)
		{
			FromJson(JsonObject);
		}

		public Phone(String Prefix, Document Document) : this(Prefix)
		{
			FromDocument(Document);
		}

		/** 
		 * Kind of like a constructor, but used to reset to an effectively initial 
		 * state. This gets a bit tricky when mixing in WPF code for some reason (I
		 * think it gets around object instantiation) and so I'm just doing what I
		 * need to do to get it work, a bit like this when I wrote it:
		 * 
		 * http://stackoverflow.com/questions/6010165/is-there-a-more-elegant-way-to-re-initialize-an-object
		 */
		public void Initialise()
		{
		    // Prefix is not reset, so the object keeps its slot after reinitialising.
		    CountryCode = null;
		    CountryName = null;
		    Number = null;
		    Formatted = null;
		    Extension = null;
		}

		protected virtual void FromJson(JObject JsonObject)
		{
		    // JSON keys use the lowercased Prefix, while index field names use Prefix unchanged.
		    // For example, Prefix "Home" gives "ralsaliocard.phone.home_country_code" here but
		    // "Phone.Home.CountryCode" in the index. A null Prefix throws here.
		    CountryCode = JsonUtil.JsonEmptyString(JsonObject, string.Format("ralsaliocard.phone.{0}_country_code", Prefix.ToLower()));
		    CountryName = JsonUtil.JsonEmptyString(JsonObject, string.Format("ralsaliocard.phone.{0}_country_name", Prefix.ToLower()));
		    Number = JsonUtil.JsonEmptyString(JsonObject, string.Format("ralsaliocard.phone.{0}", Prefix.ToLower()));
		    Formatted = JsonUtil.JsonEmptyString(JsonObject, string.Format("ralsaliocard.phone.{0}_formatted", Prefix.ToLower()));
		    Extension = JsonUtil.JsonEmptyString(JsonObject, string.Format("ralsaliocard.phone.{0}_ext", Prefix.ToLower()));
        }

		/**
		 * Cleans up the JSON to remove any empty fields. There was cases earlier
		 * of the auto-numbering system selecting a non-existant field and applying
		 * it instead - there's other cases where fields are set to empty when this
		 * isn't neccessary. This method strips those out.
		 */
		public virtual void StripJson(JObject JsonObject)
        {
		    // Only null values are stripped. An empty string is kept. SelectToken returns the
		    // value, so its Parent (the JProperty) is removed to drop the whole key, not just the
		    // value.
		    if (CountryCode == null && JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}_country_code", Prefix.ToLower())) != null)
		    {
		        JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}_country_code", Prefix.ToLower())).Parent.Remove();
		    }
            if (CountryName == null && JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}_country_name", Prefix.ToLower())) != null)
		    {
		        JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}_country_name", Prefix.ToLower())).Parent.Remove();
		    }
		    if (Number == null && JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}", Prefix.ToLower())) != null)
		    {
		        JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}", Prefix.ToLower())).Parent.Remove();
		    }
            if (Formatted == null && JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}_formatted", Prefix.ToLower())) != null)
		    {
		        JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}_formatted", Prefix.ToLower())).Parent.Remove();
		    }
		    if (Extension == null && JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}_ext", Prefix.ToLower())) != null)
		    {
		        JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}_ext", Prefix.ToLower())).Parent.Remove();
            }
            // This runs after the per-field removals so that a "phone" object they emptied is
            // dropped too. For example, {"ralsaliocard":{"phone":{}}} becomes {"ralsaliocard":{}}.
            if (JsonObject.SelectToken("ralsaliocard.phone") != null && JsonObject.SelectToken("ralsaliocard.phone").Children().Count() == 0)
            {
                JsonObject.SelectToken("ralsaliocard.phone").Parent.Remove();
            }
        }

        /**
         * Makes a JSON object for this field compatible with the minimum JSON
         * schema version required to use this. In this case that means that
         * any country-related details are removed.
         */
        public void VerifiableJsonVersion(JObject JsonObject, double SchemaVersion)
        {
            // Below schema 1.3 the country code and name keys are removed. At 1.3 or above the
            // JSON is left as it is.
            if (SchemaVersion < 1.3 && JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}_country_code", Prefix.ToLower())) != null)
            {
                JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}_country_code", Prefix.ToLower())).Parent.Remove();
            }
            if (SchemaVersion < 1.3 && JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}_country_name", Prefix.ToLower())) != null)
            {
                JsonObject.SelectToken(string.Format("ralsaliocard.phone.{0}_country_name", Prefix.ToLower())).Parent.Remove();
            }
        }

		protected virtual void FromDocument(Document Document)
		{
		    CountryCode = Document.Get(string.Format("Phone.{0}.CountryCode", Prefix));
		    CountryName = Document.Get(string.Format("Phone.{0}.CountryName", Prefix));
			Number = Document.Get(string.Format("Phone.{0}.Number", Prefix));
			Formatted = Document.Get(string.Format("Phone.{0}.Formatted", Prefix));
			Extension = Document.Get(string.Format("Phone.{0}.Extension", Prefix));
		}

		public virtual void ToDocument(Document Document) {

			// IsNullOrEmpty lets whitespace-only values through, so they are still indexed. Each
			// field is stored and analyzed so it can be both read back and searched.
			if (!String.IsNullOrEmpty(CountryCode))
			{
			    Document.Add(new Field(string.Format("Phone.{0}.CountryCode", Prefix), CountryCode, Field.Store.YES, Field.Index.ANALYZED));
			}
		    if (!String.IsNullOrEmpty(CountryName))
			{
			    Document.Add(new Field(string.Format("Phone.{0}.CountryName", Prefix), CountryName, Field.Store.YES, Field.Index.ANALYZED));
            }
		    if (!String.IsNullOrEmpty(Number))
		    {
		        Document.Add(new Field(string.Format("Phone.{0}.Number", Prefix), Number, Field.Store.YES, Field.Index.ANALYZED));
		    }
            if (!String.IsNullOrEmpty(Formatted))
		    {
		        Document.Add(new Field(string.Format("Phone.{0}.Formatted", Prefix), Formatted, Field.Store.YES, Field.Index.ANALYZED));
		    }
            if (!String.IsNullOrEmpty(Extension))
		    {
		        Document.Add(new Field(string.Format("Phone.{0}.Extension", Prefix), Extension, Field.Store.YES, Field.Index.ANALYZED));
		    }
		}

	}
}

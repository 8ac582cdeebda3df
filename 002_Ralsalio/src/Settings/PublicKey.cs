/*
 * Holds a public key as a schema version and a SecureString. Both property setters reject null or
 * empty input with InvalidOperationException. Both constructors assign through those setters, so
 * an instance can only be built with valid values.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Security;


namespace Ralsalio.Settings
{
    /// <summary>
    /// The public key container
    /// </summary>
    public class PublicKey
    {
        #region Private Properties

        private string mSchemaVersion;
        private SecureString mKey;

        #endregion

        #region Public Properties

        public string SchemaVersion
        {
            get
            {
                return mSchemaVersion;

            }
            set
            {
                if (String.IsNullOrEmpty(value))
                { throw new InvalidOperationException("SchemaVersion can't be null or empty"); }

                // The field is assigned only when the value differs; for the SecureString key,
                // this compares references.
                if (mSchemaVersion != value)
                {
                    mSchemaVersion = value;
                }
            }
        }

        public SecureString Key
        {
            get
            {
                return mKey;
            }
            set
            {

                if (value == null)
                { throw new InvalidOperationException("Key can't be null"); }

                // The key's text is turned back into a plain string only for this test, so a
                // SecureString of zero length is rejected as well as null.
                if (String.IsNullOrEmpty(Util.ToUnsecureString(value)))
                { throw new InvalidOperationException("Key can't be null or empty"); }
                
                if (mKey != value)
                {
                    mKey = value;
                }
            }
        }

        #endregion

        #region Constructors
        public PublicKey(string SchemaVersion, SecureString Key)
        {
            // Assignment goes through the validating setters, so invalid arguments make the
            // constructor throw.
            this.SchemaVersion = SchemaVersion;
            this.Key = Key;
        }

        public PublicKey(JObject JsonObject)
        {
            FromJson(JsonObject);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The values read from "publickey.schemaversion" and "publickey.key" pass through the same
        /// setters, so they must be non-empty or construction fails.
        /// </summary>
        private void FromJson(JObject JsonObject)
        {
            SchemaVersion = JsonUtil.JsonEmptyString(JsonObject, "publickey.schemaversion");
            Key = Util.ToSecureString(JsonUtil.JsonEmptyString(JsonObject, "publickey.key"));
        }

        #endregion




    }
}

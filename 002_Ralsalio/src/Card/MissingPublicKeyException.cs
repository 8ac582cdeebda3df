/*
 * Signals that no public key is configured for a given schema version. As a ChecksumException it
 * is caught by handlers for that type, and it keeps the version in a public field.
 */
using System;

namespace Ralsalio.Card
{
    public class MissingPublicKeyException : ChecksumException
    {
        /// <summary>
        /// Set by every constructor; the first constructor also builds the default message from it.
        /// </summary>
        public String MissingSchemaVersion;

        public MissingPublicKeyException(string MissingSchemaVersion)
            : base(String.Format("Public key has not been configured for schema {0}. Is the Agent running (this setting is configured by the Agent each time it starts)?", MissingSchemaVersion))
        {
            this.MissingSchemaVersion = MissingSchemaVersion;
        }

        public MissingPublicKeyException(string MissingSchemaVersion, string Message)
            : base(Message)
        {
            this.MissingSchemaVersion = MissingSchemaVersion;
        }

        public MissingPublicKeyException(string MissingSchemaVersion, string Message, Exception InnerException)
            : base(Message, InnerException)
        {
            this.MissingSchemaVersion = MissingSchemaVersion;
        }
    }
}

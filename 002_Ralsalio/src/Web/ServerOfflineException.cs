/*
 * Web exception that keeps the URL that could not be reached in a public field.
 */
using System;
using System.Net;

namespace Ralsalio.Web
{
    public class ServerOfflineException : WebException
    {
        /// <summary>
        /// Set by every constructor; the single-argument form also builds the message from it.
        /// </summary>
        public string Url;

        public ServerOfflineException(string Url)
            : base(String.Format("Cannot access url '{0}'", Url))
        {
            this.Url = Url;
        }

        public ServerOfflineException(string Url, string Message)
            : base(Message)
        {
            this.Url = Url;
        }

        public ServerOfflineException(string Url, string Message, Exception InnerException)
            : base(Message, InnerException)
        {
            this.Url = Url;
        }

    }
}

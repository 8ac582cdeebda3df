/*
 * Web exception for subscription failures; built without arguments, it carries the message "No
 * Internet Access".
 */
using System;
using System.Net;

namespace Ralsalio.Web
{
    public class SubscriptionException : WebException
    {
        public SubscriptionException()
            : base("No Internet Access")
        {
        }

        public SubscriptionException(string Message)
            : base(Message)
        {
        }

        public SubscriptionException(string Message, Exception InnerException)
            : base(Message, InnerException)
        {
        }
    }
}

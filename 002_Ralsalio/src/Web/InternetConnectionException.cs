/*
 * Reports missing internet access as a WebException subtype, so existing WebException handlers
 * also catch it. The parameterless form uses a fixed message.
 */
using System;
using System.Net;

namespace Ralsalio.Web
{
    public class InternetConnectionException:WebException
    {
        public InternetConnectionException()
            : base("No Internet Access")
        { }
        public InternetConnectionException(string Message)
            : base(Message)
        { }
        public InternetConnectionException(string Message,Exception InnerException)
            : base(Message, InnerException)
        { }
    }
}

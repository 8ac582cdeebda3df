/*
 * Web exception raised for rating failures, adding no data beyond the message and optional inner
 * exception.
 */
using System;
using System.Net;

namespace Ralsalio.Web
{
    public class RatingException : WebException
    {
        public RatingException(string Message)
            : base(Message)
        {
        }

        public RatingException(string Message, Exception InnerException)
            : base(Message, InnerException)
        {
        }
    }
}

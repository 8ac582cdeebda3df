/*
 * Exception that carries the raw response body next to its message. It is raised when a web
 * service reply has an unexpected HTTP status.
 */
using System;

namespace Ralsalio.Feedback
{
    public class InvalidResponseException : SystemException
    {
        public String Content { get; set; }

        public InvalidResponseException(String Message, String Content)
            : base(Message)
        {
            this.Content = Content;
        }

        public InvalidResponseException(String Message, String Content, Exception InnerException)
            : base(Message, InnerException)
        {
            this.Content = Content;
        }
    }
}

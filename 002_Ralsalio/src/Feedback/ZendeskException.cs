/*
 * Exception type with a message-only constructor and a message-plus-cause constructor, both passed
 * straight to SystemException.
 */
using System;

namespace Ralsalio.Feedback
{
    public class ZendeskException : SystemException
    {
        public ZendeskException(String Message)
            : base(Message)
        {
        }

        public ZendeskException(String Message, Exception InnerException)
            : base(Message, InnerException)
        {
        }
    }
}

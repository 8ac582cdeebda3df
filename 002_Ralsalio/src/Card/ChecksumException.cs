/*
 * Exception for checksum failures that carries only a message and an optional inner exception;
 * MissingPublicKeyException derives from it.
 */
using System;

namespace Ralsalio.Card
{
    public class ChecksumException : SystemException
    {
        public ChecksumException(string Message)
            : base(Message)
        {
        }

        public ChecksumException(string Message, Exception InnerException)
            : base(Message, InnerException)
        {
        }
    }
}

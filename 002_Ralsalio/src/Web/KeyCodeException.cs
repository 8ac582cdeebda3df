/*
 * WebException subtype with message-only constructors, so handlers that catch WebException also
 * catch it.
 */
using System;
using System.Net;

namespace Ralsalio.Web {
	/*************************************************************************/
	public class KeyCodeException : WebException {
		public KeyCodeException(string Message) : base(Message) { }
		public KeyCodeException(string Message, Exception InnerException) : base(Message, InnerException) { }
	}
}

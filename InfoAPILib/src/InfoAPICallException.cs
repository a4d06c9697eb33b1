/*
 * Exception wrapping call error details and using their error_message as its message; the details
 * object must not be null.
 */
using System;
using RestSharp;

namespace InfoAPILib
{
    public class InfoAPICallException : Exception
    {
        public InfoAPICallErrorEventArgs ErrorInfo;
        public InfoAPICallException(InfoAPICallErrorEventArgs e) : base(e.error_message)
        {
            this.ErrorInfo = e;
        }
    }
}

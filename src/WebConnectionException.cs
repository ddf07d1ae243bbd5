using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// A web request or the reading of its reply failed. For HTTP errors InnerException is the
    /// WebException, whose Response still holds the server's status and body.
    /// </summary>
    [Serializable]
    public class WebConnectionException : Exception
    {
        public WebConnectionException()
        {
        }

        public WebConnectionException(string message) : base(message)
        {
        }

        public WebConnectionException(string message, Exception inner) : base(message, inner)
        {
        }

        protected WebConnectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

/*
 * A SwitchingException subtype with the usual constructors, so callers can catch it on its own.
 */
using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
    [Serializable()]
    public class InstagramException : SwitchingException
    {
        public InstagramException()
        {
        }

        public InstagramException(string message)
            : base(message)
        {
        }

        public InstagramException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization calls this constructor to rebuild the exception through the base class.
        /// </summary>
        protected InstagramException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

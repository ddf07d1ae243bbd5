/*
 * Error type for Pexels failures, thrown for unparseable replies, a blocked quota and wrapped
 * connection errors. Its protected constructor lets it be serialized through the
 * SwitchingException base.
 */
using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
    [Serializable()]
    public class PexelsException : SwitchingException
    {
        public PexelsException()
        {
        }

        public PexelsException(string message)
            : base(message)
        {
        }

        public PexelsException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected PexelsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

/*
 * Separates failures of the Google source by type while deriving from SwitchingException, and
 * offers the usual constructors, including the protected serialization one that [Serializable]
 * needs.
 */
using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
    [Serializable]
    public class GoogleException : SwitchingException
    {
        public GoogleException()
        {
        }

        public GoogleException(string message)
            : base(message)
        {
        }

        public GoogleException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected GoogleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

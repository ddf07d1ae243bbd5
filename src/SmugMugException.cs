using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Raised by the SmugMug client and switcher. Serializable, with the protected constructor the
    /// runtime needs to rebuild it.
    /// </summary>
    [Serializable()]
    public class SmugMugException : SwitchingException
    {
        public SmugMugException()
        {
        }

        public SmugMugException(string message)
            : base(message)
        {
        }

        public SmugMugException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected SmugMugException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

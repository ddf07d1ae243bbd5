using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Raised by the Vladstudio client and switcher. Serializable, with the protected constructor
    /// the runtime needs to rebuild it.
    /// </summary>
    [Serializable()]
    public class VladException : SwitchingException
    {
        public VladException()
        {
        }

        public VladException(string message)
            : base(message)
        {
        }

        public VladException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected VladException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

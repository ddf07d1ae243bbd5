using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Raised by the Unsplash client and switcher. Serializable, with the protected constructor the
    /// runtime needs to rebuild it.
    /// </summary>
    [Serializable()]
    public class UnsplashException : SwitchingException
    {
        public UnsplashException()
        {
        }

        public UnsplashException(string message)
            : base(message)
        {
        }

        public UnsplashException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected UnsplashException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

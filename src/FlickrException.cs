using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Raised by the Flickr client and switcher. Serializable, with the protected constructor the
    /// runtime needs to rebuild it.
    /// </summary>
    [Serializable()]
    public class FlickrException : SwitchingException
    {
        public FlickrException()
        {
        }

        public FlickrException(string message)
            : base(message)
        {
        }

        public FlickrException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected FlickrException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

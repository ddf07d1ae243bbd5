/*
 * Raised by the Wallhaven client for unparsable responses and wrapped network errors; its
 * constructors only forward to SwitchingException.
 */
using System;

namespace BackgroundSwitcher
{
    [Serializable]
    public class WallhavenException : SwitchingException
    {
        public WallhavenException() { }
        public WallhavenException(string message) : base(message) { }
        public WallhavenException(string message, Exception inner) : base(message, inner) { }
        protected WallhavenException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}

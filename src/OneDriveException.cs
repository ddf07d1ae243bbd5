using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher.Providers.OneDrive
{
    /// <summary>
    /// Raised by the OneDrive client and switcher. Serializable, with the protected constructor the
    /// runtime needs to rebuild it.
    /// </summary>
    [Serializable()]
    public class OneDriveException : SwitchingException
    {
        public OneDriveException()
        {
        }

        public OneDriveException(string message)
            : base(message)
        {
        }

        public OneDriveException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected OneDriveException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

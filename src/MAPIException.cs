using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// Simple MAPI answered with an error code, so the mail could not be handed to a mail program.
    /// </summary>
    [Serializable]
    public class MAPIException : Exception
    {
        public MAPIException(int error_code)
            : base(string.Format(CultureInfo.InvariantCulture, "MAPISendMail failed with error {0}", error_code))
        {
        }

        protected MAPIException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

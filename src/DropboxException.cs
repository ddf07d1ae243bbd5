/*
 * Exception for Dropbox failures that also reports, through IsFatal, whether the failure is fatal.
 * Only the constructors taking a bool set the flag, and all others leave it false. In Dropbox,
 * CheckResponse sets it for API error fields.
 */
using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
    [Serializable]
    public class DropboxException : SwitchingException, ExceptionInfo
    {
        private bool _fatal;

        public DropboxException() { }
        public DropboxException(string message) : base(message) { }
        public DropboxException(string message, Exception inner): base(message, inner) { }
        public DropboxException(string message, bool fatal): base(message) { _fatal = fatal; }
        public DropboxException(string message, Exception inner, bool fatal) : base(message, inner) { _fatal = fatal; }
        protected DropboxException(SerializationInfo info, StreamingContext context): base(info, context) { }

        #region ExceptionInfo Members

        public bool IsFatal
        {
            get { return _fatal; }
        }

        #endregion
    }
}

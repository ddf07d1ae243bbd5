/*
 * Signals folder-switching failures without adding any members to SwitchingException. The
 * protected constructor lets the serializer rebuild instances, which the Serializable attribute
 * requires.
 */
using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
    [Serializable]
    public class FolderSwitcherException : SwitchingException
    {
        public FolderSwitcherException() { }
        public FolderSwitcherException(string message) : base(message) { }
        public FolderSwitcherException(string message, Exception inner) : base(message, inner) { }
        protected FolderSwitcherException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
}

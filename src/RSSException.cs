/*
 * An exception type derived from SwitchingException; RSSDialog catches it to decide whether a feed
 * URL gets one retry.
 */
using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher {
  [Serializable]
  public class RSSException : SwitchingException {
    public RSSException() {
    }

    public RSSException(string message) : base(message) {
    }

    public RSSException(string message, Exception inner) : base(message, inner) {
    }

    protected RSSException(SerializationInfo info, StreamingContext context) : base(info, context) {
    }
  }
}

/*
 * Exception type for Facebook-related failures, with the usual four constructors, including one
 * that rebuilds it from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
  [ Serializable ]
  public class FacebookException : Exception
  {
    public FacebookException() { }
    public FacebookException(string message) : base(message) { }
    public FacebookException(string message, Exception inner) : base(message, inner) { }
    protected FacebookException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}

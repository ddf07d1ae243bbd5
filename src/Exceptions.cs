/*
 * Two exception types are defined here. SwitcherException carries a display message next to its
 * Message: its three shorter constructors chain into the four-argument one and reuse the message
 * as the display message when none is given. Serialization writes both strings under their own
 * keys in GetObjectData, and the private constructor reads them back, so the key names in the two
 * places must match. SwitchingException only forwards each constructor to System.Exception.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BackgroundSwitcher
  {
  [Serializable()]
  public sealed class SwitcherException : System.Exception
    {
    /// <summary>
    /// With only a message, the display message is the same text and there is no inner exception.
    /// </summary>
    public SwitcherException(string message) : this(message, message, null)
      {
      }

    public SwitcherException(string message, string display_message) : this(message, display_message, null)
      {
      }

    public SwitcherException(string message, System.Exception inner_exception) : this(message, message, inner_exception)
      {
      }

    /// <summary>
    /// The message goes to the base and is also kept in _message, because the Message override
    /// below returns the field.
    /// </summary>
    public SwitcherException(string message, string display_message, System.Exception inner_exception) : base(message, inner_exception)
      {
      this._message = message;
      this._display_message = display_message;
      }

    /// <summary>
    /// This constructor is used during deserialization. Being private is allowed because the class
    /// is sealed.
    /// </summary>
    private SwitcherException(SerializationInfo info, StreamingContext context) : base(info, context)
      {
      // These keys must match the ones written in GetObjectData, or deserialization fails to find
      // the values.
      this._message = info.GetString("SwitcherException_Message");
      this._display_message = info.GetString("SwitcherException_DisplayMessage");
      }

    public override string Message
      {
      get { return this._message; }
      }

    public string DisplayMessage
      {
      get { return this._display_message; }
      }

    /// <summary>
    /// LinkDemand makes the immediate caller hold the SerializationFormatter permission.
    /// </summary>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
      // The base call comes first so the standard exception state is saved along with the two
      // extra strings.
      base.GetObjectData(info, context);
      info.AddValue("SwitcherException_Message", this._message);
      info.AddValue("SwitcherException_DisplayMessage", this._display_message);
      }

    private string _message;
    private string _display_message;
    }

  [Serializable]
  public class SwitchingException : System.Exception
    {
    public SwitchingException()
      {}

    public SwitchingException(string message) : base(message)
      {}

    public SwitchingException(string message, Exception inner) : base(message, inner)
      {}

    protected SwitchingException(SerializationInfo info, StreamingContext context) : base(info, context)
      {}
    }
  }

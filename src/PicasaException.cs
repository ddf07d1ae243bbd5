using System;
using System.Runtime.Serialization;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The exception that is thrown if a Picasa specific error has occurred.
    /// </summary>
    [Serializable]
    public class PicasaException : SwitchingException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PicasaException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public PicasaException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PicasaException"/> class.
        /// </summary>
        public PicasaException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PicasaException"/> class.
        /// </summary>
        /// <param name="info">The data needed to serialize or deserialize an object.</param>
        /// <param name="context">Describes the source and destination of a given serialized stream, and provides an additional caller-defined context.</param>
        protected PicasaException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context) 
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PicasaException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public PicasaException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}

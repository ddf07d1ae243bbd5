/*
 * Exception type for Pixabay failures. It adds no members of its own, and each constructor,
 * including the serialization constructor that goes with the Serializable attribute, passes
 * straight through to SwitchingException.
 */
namespace BackgroundSwitcher
{
    #region Using directives

    using System;

    #endregion

    [Serializable]
    public class PixabayException : SwitchingException
    {
        public PixabayException()
        {
        }

        public PixabayException(string message)
            : base(message)
        {
        }

        public PixabayException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected PixabayException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            :
            base(info, context)
        {
        }
    }
}

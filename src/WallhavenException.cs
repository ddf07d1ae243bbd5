/*
 * Exception type for Wallhaven failures, derived from SwitchingException, with the usual
 * constructors including the protected one used for serialization.
 */
using System;
using System.Runtime.Serialization;


namespace BackgroundSwitcher
{
	[Serializable]
		public class WallhavenException : SwitchingException
	{
		public WallhavenException() : base()
		{
		}

		public WallhavenException(string message)
			: base(message)
		{
		}

		public WallhavenException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected WallhavenException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}

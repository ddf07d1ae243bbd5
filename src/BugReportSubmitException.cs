using System;

namespace BackgroundSwitcher
{
    #region BugReportSubmitException

    /// <summary>
    /// Thrown when a bug report submission failed.
    /// </summary>
    [Serializable]
    public class BugReportSubmitException : SystemException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BugReportSubmitException"/> class.
        /// </summary>
        /// <param name="message"> The message that describes the acknowledge error. </param>
        public BugReportSubmitException(string message) : base(message)
        {
        }
    }

    #endregion
}

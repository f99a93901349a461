using System;

namespace Zenlelin.Domain.Core.Exceptions
{
    /// <summary>
    /// Thrown for a file whose size is not accepted; it derives from ApplicationException, unlike
    /// the schedule exceptions here, which derive from Exception.
    /// </summary>
    public class UnsupportedFileSizeException: ApplicationException
    {
        /// <summary>
        /// Creates a new instance of <see cref="UnsupportedFileSizeException"/> class with specified message
        /// </summary>
        /// <param name="message"> Message of the exception </param>
        public UnsupportedFileSizeException(string message) : base(message)
        { }

        /// <summary>
        /// Creates a new instance of <see cref="UnsupportedFileSizeException"/> class with default message
        /// </summary>
        public UnsupportedFileSizeException() { }
    }
}

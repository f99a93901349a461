using System;

namespace Zenlelin.Domain.Core.Exceptions
{
    /// <summary>
    /// Thrown when a requested record is not found; derives from ApplicationException, so callers
    /// may catch that base type.
    /// </summary>
    public class RecordNotFoundException : ApplicationException
    {
        /// <summary>
        /// Creates a new instance of <see cref="RecordNotFoundException"/> class with specified message
        /// </summary>
        /// <param name="message"> Message of the exception </param>
        public RecordNotFoundException(string message) : base(message)
        { }

        /// <summary>
        /// Creates a new instance of <see cref="RecordNotFoundException"/> class with default message
        /// </summary>
        public RecordNotFoundException() { }
    }
}

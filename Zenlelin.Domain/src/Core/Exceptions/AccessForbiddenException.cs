using System;

namespace Zenlelin.Domain.Core.Exceptions
{
    /// <summary>
    /// Thrown when access is refused outright; an ApplicationException, so handlers catching
    /// ApplicationException also catch it.
    /// </summary>
    public class AccessForbiddenException : ApplicationException
    {
        /// <summary>
        /// Creates a new instance of <see cref="AccessForbiddenException"/> class with specified message
        /// </summary>
        /// <param name="message"> Message of the exception </param>
        public AccessForbiddenException(string message) : base(message)
        { }

        /// <summary>
        /// Creates a new instance of <see cref="AccessForbiddenException"/> class with default message
        /// </summary>
        public AccessForbiddenException() { }
    }
}

using System;

namespace Zenlelin.Domain.Core.Exceptions
{
    /// <summary>
    /// Thrown when access is restricted; kept as a separate type from AccessForbiddenException so
    /// callers can tell the two cases apart.
    /// </summary>
    public class AccessRestrictedException : ApplicationException
    {
        /// <summary>
        /// Creates a new instance of <see cref="AccessRestrictedException"/> class with specified message
        /// </summary>
        /// <param name="message"> Message of the exception </param>
        public AccessRestrictedException(string message) : base(message)
        { }

        /// <summary>
        /// Creates a new instance of <see cref="AccessRestrictedException"/> class with default message
        /// </summary>
        public AccessRestrictedException() { }
    }
}

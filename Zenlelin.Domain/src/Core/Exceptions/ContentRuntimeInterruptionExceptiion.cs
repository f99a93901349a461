using System;

namespace Zenlelin.Domain.Core.Exceptions
{
    /// <summary>
    /// Thrown when running content is interrupted; the doubled "i" in the name is part of the type
    /// name, so catch it by that exact spelling.
    /// </summary>
    public class ContentRuntimeInterruptionExceptiion : ApplicationException
    {
        /// <summary>
        /// Creates a new instance of <see cref="ContentRuntimeInterruptionExceptiion"/> class with specified message
        /// </summary>
        /// <param name="message"> Message of the exception </param>
        public ContentRuntimeInterruptionExceptiion(string message) : base(message)
        { }

        /// <summary>
        /// Creates a new instance of <see cref="ContentRuntimeInterruptionExceptiion"/> class with default message
        /// </summary>
        public ContentRuntimeInterruptionExceptiion() { }
    }
}

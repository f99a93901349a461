/*
 * ApplicationException subtype with only an empty constructor and a message constructor; it
 * carries nothing more.
 */
using System;

namespace Zenlelin.Domain.Exceptions
{
    public class ContentRuntimeInterruptionExceptiion : ApplicationException
    {
        public ContentRuntimeInterruptionExceptiion() { }

        public ContentRuntimeInterruptionExceptiion(string message) : base(message) { }
    }
}

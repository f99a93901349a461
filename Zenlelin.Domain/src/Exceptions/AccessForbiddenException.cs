/*
 * ApplicationException subtype with an empty constructor and a message constructor; it adds no
 * state.
 */
using System;

namespace Zenlelin.Domain.Exceptions
{
    public class AccessForbiddenException : ApplicationException
    {
        public AccessForbiddenException() { }

        public AccessForbiddenException(string message) : base(message) { }
    }
}

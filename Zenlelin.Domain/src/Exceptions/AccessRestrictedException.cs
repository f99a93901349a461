/*
 * ApplicationException subtype offering an empty constructor and a message constructor, with no
 * extra state.
 */
using System;

namespace Zenlelin.Domain.Exceptions
{
    public class AccessRestrictedException : ApplicationException
    {
        public AccessRestrictedException() { }

        public AccessRestrictedException(string message) : base(message) { }
    }
}

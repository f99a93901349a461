/*
 * ApplicationException subtype with an empty constructor and a message constructor and no added
 * fields.
 */
using System;

namespace Zenlelin.Domain.Exceptions
{
    public class RecordNotFoundException : ApplicationException
    {
        public RecordNotFoundException() { }

        public RecordNotFoundException(string message) : base(message) { }        
    }
}

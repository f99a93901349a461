/*
 * Derives directly from System.Exception and builds its message from the rejected ScheduleType:
 * ByDate gives "value = ByDate" and an undefined value such as 7 gives "value = 7". The second
 * constructor also keeps an inner exception.
 */
using Zenlelin.Domain.Enumerations;
using System;

namespace Zenlelin.Domain.Exceptions
{
    public class UnsupportedScheduleTypeException : System.Exception
    {
        public UnsupportedScheduleTypeException(ScheduleType type) : base($"Unsupported schedule type received: value = {type}") 
        {
        }

        public UnsupportedScheduleTypeException(ScheduleType type, Exception inner) : base($"Unsupported schedule type received: value = {type}", inner)
        {
        }
    }
}

/*
 * Exception type for schedule timing errors, carrying a message and, optionally, the exception
 * that caused it.
 */
using System;

namespace Zenlelin.Models.Utils.Exceptions
{
    public class ScheduleTimingException : Exception
    {
        public ScheduleTimingException(string message)
            : base(message)
        {
        }

        public ScheduleTimingException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}

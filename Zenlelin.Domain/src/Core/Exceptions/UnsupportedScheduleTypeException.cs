using System;

using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.Exceptions
{
    /// <summary>
    /// Exception for attempting to add and use schedule time of unsupported type
    /// </summary>
    public class UnsupportedScheduleTypeException : Exception
    {
        /// <summary>
        /// The message always includes the received ScheduleType value, so callers need not format
        /// it themselves.
        /// </summary>
        public UnsupportedScheduleTypeException ( ScheduleType type ) : base ( $"Unsupported schedule type received: value = {type}" ) {}

        public UnsupportedScheduleTypeException ( ScheduleType type, Exception inner ) : base ( $"Unsupported schedule type received: value = {type}", inner ) {}
    }
}

using System;

namespace Zenlelin.Domain.Core.Exceptions
{
    /// <summary>
    /// Exception for attempting to add schedule time to entity, where it is already guaranteeing that it will shown
    /// </summary>
    public class ScheduleTimeOverlappingException : Exception
    {
        /// <summary>
        /// Thrown when a schedule time would repeat a period the entity is already shown in.
        /// </summary>
        public ScheduleTimeOverlappingException( string message ) : base( message ) {}

        public ScheduleTimeOverlappingException( string message, Exception inner ) : base( message, inner ) {}
    }
}

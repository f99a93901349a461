using System.ComponentModel;

namespace Zenlelin.Domain.Enumerations
{
    /// <summary>
    /// Represents the current running state for a current schedule on the client application.
    /// </summary>
    public enum ScheduleState
    {
        /// <summary>
        /// [Value: 0] - Not Applied
        /// </summary>
        [Description("Not Applied")]
        None = 0,

        /// <summary>
        /// [Value: 1] - Started (Running)
        /// </summary>
        [Description("Started (Running)")]
        Started = 1,

        /// <summary>
        /// [Value: 2] - Stopped
        /// </summary>
        [Description("Stopped")]
        Stopped = 2,

        /// <summary>
        /// [Value: 3] - Interrupted
        /// </summary>
        [Description("Interrupted")]
        Interrupted = 3
    }
}

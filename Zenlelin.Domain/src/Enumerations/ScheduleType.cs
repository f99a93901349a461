using System.ComponentModel;

namespace Zenlelin.Domain.Enumerations
{
    /// <summary>
    /// Repesents calendar scheduling types and their mapped integer values
    /// </summary>
    public enum ScheduleType
    {
        /// <summary>
        /// A [Daily] schedule [Value: 1]
        /// </summary>
        [Description("Daily")]
        Daily = 1,

        /// <summary>
        /// A [Weekly] schedule [Value: 2]
        /// </summary>
        [Description("Weekly")]
        Weekly = 2,

        /// <summary>
        /// A [By-Date] schedule [Value: 3]
        /// </summary>
        [Description("By-Date")]
        ByDate = 3
    }
}

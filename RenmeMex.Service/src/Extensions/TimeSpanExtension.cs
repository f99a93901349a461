using System;

namespace RenmeMex.Service.Extensions
{
    /// <summary>
    /// Formatting of times of day.
    /// </summary>
    public static class TimeSpanExtension
    {
        /// <summary>
        /// Formats hours and minutes as "hh:mm", for example 7 and 5 as "07:05".
        /// </summary>
        public static string FormatToGeneralString(int hours, int minutes)
        {
            return new TimeSpan(hours, minutes, 0).ToString(@"hh\:mm");
        }
    }
}

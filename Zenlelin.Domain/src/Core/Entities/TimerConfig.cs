using System;

using Zenlelin.Domain.Core.Enumerations;

namespace Zenlelin.Domain.Core.Entities
{
    /// <summary>
    /// The clock or countdown shown over a playlist item.
    /// </summary>
    public class TimerConfig
    {
        public int Id { get; set; }

        public int PlaylistItemId { get; set; }

        public TimerType TimerType { get; set; }

        public TimeSpan TimerInterval { get; set; }
    }
}

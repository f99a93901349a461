using System;
using Zenlelin.Domain.Core.Entities;

namespace AldeLix.DraroLio.Util
{
    /// <summary>
    /// Whether a trigger starts or stops a schedule's playlist.
    /// </summary>
    public enum TokenEvent
    {
        Start,
        Stop
    }

    /// <summary>
    /// A moment at which a schedule's playlist is started or stopped on a screen.
    /// </summary>
    public class ScheduleTrigger
    {
        public Schedule Schedule { get; set; }

        public TokenEvent TokenEvent { get; set; }

        public DateTime TriggerTime { get; set; }
    }
}

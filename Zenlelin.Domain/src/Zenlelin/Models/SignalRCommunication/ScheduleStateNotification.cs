/*
 * Pairs a schedule id with its current ScheduleState, such as Started or Interrupted.
 */
using Zenlelin.Domain.Enumerations;

namespace Zenlelin.Models.SignalRCommunication
{
    public class ScheduleStateNotification
    {
        public int ScheduleId { get; set; }
        public ScheduleState ScheduleState { get; set; }
    }
}

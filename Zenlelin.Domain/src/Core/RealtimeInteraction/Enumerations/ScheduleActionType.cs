/*
 * Schedule events numbered from 1, a separate type from the same-named machine schedule enum.
 */
namespace Zenlelin.Domain.Core.RealtimeInteraction.Enumerations
{
    public enum ScheduleActionType
    {
        Created = 1,
        Updated = 2,
        TurnedOn = 3,
        TurnedOff = 4
    }
}

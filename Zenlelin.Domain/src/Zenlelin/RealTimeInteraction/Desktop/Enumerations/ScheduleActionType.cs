/*
 * Schedule lifecycle events numbered from 1: created, updated, turned on, turned off.
 */
namespace Zenlelin.RealTimeInteraction.Desktop.Enumerations
{
    public enum ScheduleActionType
    {
        Created = 1,
        Updated = 2,
        TurnedOn = 3,
        TurnedOff = 4
    }
}

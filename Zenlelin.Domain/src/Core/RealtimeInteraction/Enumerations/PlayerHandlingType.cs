/*
 * Realtime player commands numbered 1 to 8, so a zero value matches no command.
 */
namespace Zenlelin.Domain.Core.RealtimeInteraction.Enumerations
{
    public enum PlayerHandlingType
    {
        Forwards = 1,
        Backwards = 2,
        Refresh = 3,
        Start = 4,
        Stop = 5,
        DelayedStart = 6,
        OneTimeNonLead = 7,
        OneTimeLead = 8
    }
}

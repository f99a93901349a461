/*
 * Device power states; TurnOn is 0, so a default value means TurnOn.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum DeviceState
    {
        TurnOn = 0,
        TurnOff = 1
    }
}

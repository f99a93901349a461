/*
 * Holds a pointer position as integer X and Y, plus whether the button is held.
 */
namespace Zenlelin.Services.Interfaces.Dtos
{
    public class MouseClickHoldMovementInput
    {
        public bool IsHold { get; set; }
        public int XPos { get; set; }
        public int YPos { get; set; }
    }
}

namespace AldeLix.Walls.Interfaces
{
    /// <summary>
    /// Shows or hides an overlay on each wall screen with its address and number.
    /// </summary>
    public interface IScreenIdentifierService
    {
        void TurnOnIdentifyScreens();

        void TurnOffIdentifyScreens();
    }
}

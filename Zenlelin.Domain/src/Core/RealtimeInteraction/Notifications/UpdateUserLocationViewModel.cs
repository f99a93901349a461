namespace Zenlelin.Domain.Core.RealtimeInteraction.Notifications
{
    /// <summary>
    /// A null PhysicalAddress clears the user's location.
    /// </summary>
    public class UpdateUserLocationViewModel
    {
        public string UserId { get; set; }

        public string PhysicalAddress { get; set; }
    }
}

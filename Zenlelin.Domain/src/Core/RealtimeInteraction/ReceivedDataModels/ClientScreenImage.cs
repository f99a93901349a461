namespace Zenlelin.Domain.Core.RealtimeInteraction.ReceivedDataModels
{
    /// <summary>
    /// One picture that the agent sends at a rate of its own, apart from the regular snapshots:
    /// of a screen, or of one window shown in full screen.
    /// </summary>
    public class ClientScreenImage
    {
        public string MachinePhysicalAddress { get; set; }

        /// <summary>
        /// The screen's id, or the window's handle as a number.
        /// </summary>
        public string Handler { get; set; }

        /// <summary>
        /// A JPEG picture, base64-encoded.
        /// </summary>
        public string Image { get; set; }
    }
}

namespace Zenlelin.Domain.Core.RealtimeInteraction.Notifications
{
    /// <summary>
    /// An agent's answer to a device command, passed on to the user who sent the command. Sender
    /// names the command answered; Message carries its result, whose shape depends on the command,
    /// or Error the failure.
    /// </summary>
    public class AdbNotification
    {
        public string UserId { get; set; }

        public string PhysicalAddress { get; set; }

        public string Sender { get; set; }

        public dynamic Message { get; set; }

        public string Error { get; set; }
    }
}

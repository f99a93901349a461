/*
 * Pairs a user id with a text message for delivery.
 */
namespace Zenlelin.Common.Domain.Models.RealTimeInteraction
{
    public class Notification
    {
        public string UserId { get; set; }

        public string Message { get; set; }
    }
}

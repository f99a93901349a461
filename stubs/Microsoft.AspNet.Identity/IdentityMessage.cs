// Stand-in for ASP.NET Identity's IIdentityMessageService and IdentityMessage (not served): what
// UserManager.SendEmailAsync hands to UserManager.EmailService.
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public interface IIdentityMessageService
    {
        Task SendAsync(IdentityMessage message);
    }

    public class IdentityMessage
    {
        public string Destination { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }
    }
}

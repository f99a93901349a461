/*
 * Carries the client installer path, server domain and server port, which are set together through
 * the constructor.
 */
namespace Zenlelin.Domain.Core.ViewModels.ScheduleViewModels
{
    public class UpdateClientViewModel
    {
        /// <summary>
        /// This is the only constructor, so every instance must be built with all three values.
        /// </summary>
        public UpdateClientViewModel(string clientInstallerPath, string serverDomain, int serverPortNumber)
        {
            ClientInstallerPath = clientInstallerPath;
            ServerDomain = serverDomain;
            ServerPortNumber = serverPortNumber;
        }

        public string ClientInstallerPath { get; set; }
        public string ServerDomain { get; set; }
        public int ServerPortNumber { get; set; }
    }
}

using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Models.RealTimeInteraction.CommandPackages
{
    public class ChangeScreenCommandPackage : AbstractCommandPackage
    {
        /// <summary>
        /// The whole monitor entity travels with the command, not only its key.
        /// </summary>
        public Monitor Screen { get; set; }
    }
}

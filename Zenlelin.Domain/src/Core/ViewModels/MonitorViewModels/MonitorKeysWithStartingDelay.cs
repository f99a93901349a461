/*
 * Carries a monitor tag id together with a delay given in whole seconds.
 */
namespace Zenlelin.Domain.Core.ViewModels.MonitorViewModels
{
    public class MonitorKeysWithStartingDelay
    {
        public int MonitorTagId { get; set; }

        /// <summary>
        /// Seconds
        /// </summary>
        public int Delay { get; set; }
    }
}

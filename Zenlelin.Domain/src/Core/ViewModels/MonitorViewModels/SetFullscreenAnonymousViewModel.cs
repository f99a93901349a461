/*
 * Carries a machine physical address, a handler string and an allowed flag.
 */
namespace Zenlelin.Domain.Core.ViewModels.MonitorViewModels
{
    public class SetFullscreenAnonymousViewModel
    {
        public string PhysicalAddress { get; set; }
        public string Handler { get; set; }
        public bool IsAllowed { get; set; }
    }
}

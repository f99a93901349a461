/*
 * Carries fullscreen settings for a handler on a machine, with a refresh period in milliseconds
 * and an optional size.
 */
namespace Zenlelin.Domain.Core.ViewModels.MonitorViewModels
{
    public class SetFullscreenParametersViewModel
    {
        public string PhysicalAddress { get; set; }
        public string Handler { get; set; }
        public bool IsFullscreen { get; set; }
        public int RefreshRateMiliseconds { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
    }
}

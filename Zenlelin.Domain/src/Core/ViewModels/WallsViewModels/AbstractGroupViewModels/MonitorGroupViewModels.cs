using Zenlelin.Domain.Core.Enumerations.WallsEnums;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallMonitorViewModels;
using System.Collections.Generic;

namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.AbstractGroupViewModels
{
    /// <summary>
    /// Response shape for a stored monitor group with its monitors.
    /// </summary>
    public class MonitorGroupViewModel
    {
        public int Id { get; set; }
        public int PresetId { get; set; }

        public MonitorGroupTypes MonitorGroupType { get; set; }
        public IEnumerable<WallMonitorViewModel> Monitors { get; set; }
    }

    /// <summary>
    /// Response form of the adjusted group request; it carries no validation attributes and adds
    /// WallAngle, which the create request does not take.
    /// </summary>
    public class AdjustedMonitorsGroupViewModel : MonitorGroupViewModel
    {
        /// <summary>
        /// It is needed to help you find this big screen within your entire list of groups.
        /// </summary>
        public int? GroupId { get; set; }

        /// <summary>
        /// The big screen index comes from a migration that was introduced in the PES project. 
        /// It is used to determine the index or order of wall in video-wall. 
        /// It is an internal solution that will help us to optimize a problem of a monitor rotation. 
        /// </summary>
        public int? WallIndex { get; set; }

        /// Title of the big screen will be shown at the left-up corner of the big screen during the setup phase.
        public string Title { get; set; }

        /// <summary>
        /// The resolution width and height define the native pixel resolution of the video that will be displayed.
        /// All the video content sent to the client PC needs to be in this resolution.
        /// </summary>
        public int ResolutionWidth { get; set; }
        /// <summary>
        /// Pixel height of the video sent to the client, paired with ResolutionWidth.
        /// </summary>
        public int ResolutionHeight { get; set; }

        /// <summary>
        /// The width and height properties are the physical size (in mm) of the big screen.
        /// The whole screen surface then must have a size of width x height in mm.
        /// 
        /// Then all the timelines inside the big screen are of the same size. The screen size does not need to be exact, 
        /// but it is important for the client to know the proportions of the timelines. 
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// Physical height in mm, paired with Width.
        /// </summary>
        public int Height { get; set; }
        public int WallAngle { get; set; }
        public bool? IsInit { get; set; }
    }
}

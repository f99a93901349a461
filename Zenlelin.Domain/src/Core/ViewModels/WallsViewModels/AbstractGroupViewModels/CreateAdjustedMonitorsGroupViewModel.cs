using System.ComponentModel.DataAnnotations;

namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.AbstractGroupViewModels
{
    /// <summary>
    /// Request to create a group whose monitors form one big screen; it adds a title, pixel
    /// resolution and physical size to the base group request.
    /// </summary>
    public class CreateAdjustedMonitorsGroupViewModel : CreateMonitorGroupViewModel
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
        [Range(0, 31)]
        public int? WallIndex { get; set; }
        /// Title of the big screen will be shown at the left-up corner of the big screen during the setup phase.
        [Required]
        public string Title { get; set; }

        /// <summary>
        /// The resolution width and height define the native pixel resolution of the video that will be displayed.
        /// All the video content sent to the client PC needs to be in this resolution.
        /// </summary>
        [Required]
        [Range(0, int.MaxValue)]
        public int ResolutionWidth { get; set; }
        /// <summary>
        /// Same rule as the width: zero or more, so a zero height passes validation.
        /// </summary>
        [Required]
        [Range(0, int.MaxValue)]
        public int ResolutionHeight { get; set; }
        /// <summary>
        /// The width and height properties are the physical size (in mm) of the big screen.
        /// The whole screen surface then must have a size of width x height in mm.
        /// 
        /// Then all the timelines inside the big screen are of the same size. The screen size does not need to be exact, 
        /// but it is important for the client to know the proportions of the timelines. 
        /// </summary>
        [Required]
        [Range(0, int.MaxValue)]
        public int Width { get; set; }
        /// <summary>
        /// Physical height in mm, zero or more; only the ratio of Width to Height matters for
        /// timeline proportions.
        /// </summary>
        [Required]
        [Range(0, int.MaxValue)]
        public int Height { get; set; }

        /// <summary>
        /// Nullable, so an absent value can be told apart from false.
        /// </summary>
        public bool? IsInit { get; set; }
    }
}

/*
 * Base input for creating a monitor group, made up of a required group type and the monitors to
 * place in it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Zenlelin.Domain.Core.Enumerations.WallsEnums;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallMonitorViewModels;

namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.AbstractGroupViewModels
{
    public class CreateMonitorGroupViewModel
    {
        /// <summary>
        /// Range checks the enum's underlying value and rejects a negative one, such as
        /// (MonitorGroupTypes)(-1).
        /// </summary>
        [Required]
        [Range(0, int.MaxValue)]
        public MonitorGroupTypes MonitorGroupType { get; set; }
        public IEnumerable<CreateWallMonitorViewModel> Monitors { get; set; }
    }
}

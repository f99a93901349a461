using System.ComponentModel.DataAnnotations;

namespace Zenlelin.Domain.Core.ViewModels.AndroidViewModels
{
    public class ConnectDeviceViewModel
    {
        public string Code { get; set; }
        public string LocationName { get; set; }
        /// <summary>
        /// Null means the location belongs to no category.
        /// </summary>
        public int? CategoryId { get; set; }
    }
}

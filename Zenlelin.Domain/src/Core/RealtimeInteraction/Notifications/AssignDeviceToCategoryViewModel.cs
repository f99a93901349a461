using System.Collections.Generic;

namespace Zenlelin.Domain.Core.RealtimeInteraction.Notifications
{
    /// <summary>
    /// Machines to move into one category; a null CategoryId takes them out of any category.
    /// </summary>
    public class AssignDeviceToCategoryViewModel
    {
        public AssignDeviceToCategoryViewModel()
        {
        }

        public AssignDeviceToCategoryViewModel(string machineAddress, int? categoryId)
        {
            MachineAddresses = new List<string> { machineAddress };
            CategoryId = categoryId;
        }

        public List<string> MachineAddresses { get; set; }

        public int? CategoryId { get; set; }
    }
}

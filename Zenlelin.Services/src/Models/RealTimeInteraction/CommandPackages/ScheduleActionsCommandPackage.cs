using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;

namespace Zenlelin.Models.RealTimeInteraction.CommandPackages
{
    public class ScheduleActionsCommandPackage : AbstractCommandPackage
    {
        public Schedule Schedule { get; set; }

        public ScheduleActionType ScheduleActionType { get; set; }
    }
}

/*
 * Reports whether the Windows service named by SpacedeskServiceKeyName is installed and in any
 * state other than Stopped or Paused. It first searches the installed services, so a missing
 * service yields false and is never opened by name.
 */
using AldeLix.Walls.Constants;
using System.Linq;
using System.ServiceProcess;

namespace AldeLix.Walls.Helpers
{
    public static class SpacedeskHelper
    {
        public static bool CheckIsSpaceDeskServiceRunOrExists()
        {
            var isExists = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == SpacedeskConstants.SpacedeskServiceKeyName) != null;

            if (!isExists)
            {
                return false;
            }

            var service = new ServiceController(SpacedeskConstants.SpacedeskServiceKeyName);

            // Only Stopped and Paused give false. Start, stop, continue and pause pending states
            // all count as running here.
            switch (service.Status)
            {
                case ServiceControllerStatus.Stopped:

                    return false;
                case ServiceControllerStatus.Paused:

                    return false;
            }

            return true;
        }
    }
}

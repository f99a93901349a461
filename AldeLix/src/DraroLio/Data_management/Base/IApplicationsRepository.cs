using System.Collections.Generic;
using AldeLix.DraroLio.Info_classes;

namespace AldeLix.DraroLio.Data_management.Base
{
    /// <summary>
    /// The applications registered for the agent's screens.
    /// </summary>
    public interface IApplicationsRepository
    {
        void GetApplicationsByScreenID(ref List<ApplicationInfo> list, string screenID);
    }
}

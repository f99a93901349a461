using System.Collections.Generic;
using Zenlelin.Domain.Core.Entities;

namespace AldeLix.DraroLio.Data_management.Base
{
    /// <summary>
    /// The schedules last received from the server, kept for the agent's screens.
    /// </summary>
    public interface ISchedulesRepository
    {
        List<Schedule> GetByScreen(string ScreenId);

        void Update(Schedule target);

        void Remove(Schedule target);

        void ReWriteAll(List<Schedule> data);
    }
}

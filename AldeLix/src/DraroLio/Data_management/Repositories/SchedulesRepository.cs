namespace AldeLix.DraroLio.Data_management.Repositories
{
    using System.Collections.Generic;
    using System.Linq;
    using Base;
    using Zenlelin.Domain.Core.Entities;
    using AldeLix.DraroLio.Info_classes;

    public class SchedulesRepository : BaseRepository, Base.ISchedulesRepository
    {
        /// <summary> Get all schedules </summary>
        /// <returns> List of schedules </returns>
        public List<Schedule> GetAll()
        {
            var DataSet = ReadInstance();
            // The list belongs to a freshly read data set, so editing it changes nothing stored
            // unless it is passed to ReWriteAll.
            return DataSet.SchedulesCollection;
        }

        /// <summary> Get schedules by Screen ID </summary>
        /// <param name="ScreenId"> Screen ID </param>
        /// <returns> List os schedules </returns>
        public List<Schedule> GetByScreen(string ScreenId)
        {
            return GetAll().Where(x => x.MonitorHandler == ScreenId).ToList();
        }

        public Schedule GetOne(int id)
        {
            // Returns null when no schedule has this Id.
            return GetAll().FirstOrDefault(x => x.Id == id);
        }

        public void Update(Schedule target)
        {
            var DataSet = ReadInstance();
            // A missing Id makes FirstOrDefault return null and IndexOf then return -1, so the
            // target is appended instead of replaced.
            var indexTarget = DataSet.SchedulesCollection.IndexOf(DataSet.SchedulesCollection.FirstOrDefault(x => x.Id == target.Id));
            if (indexTarget >= 0) DataSet.SchedulesCollection[indexTarget] = target;
            else DataSet.SchedulesCollection.Add(target);
            this.WriteInstance(DataSet);
        }

        public void Remove(Schedule target)
        {
            var DataSet = ReadInstance();
            // Removes every schedule sharing target's Id; no other field is compared.
            DataSet.SchedulesCollection.RemoveAll(x => x.Id == target.Id);
            WriteInstance(DataSet);
        }

        /// <summary> Rewrites all schedules in database </summary>
        /// <param name="data"> New collection of schedules </param>
        public void ReWriteAll(List<Schedule> data)
        {
            var DataSet = this.ReadInstance();
            // The caller's list becomes the stored collection as is, with no Id checks or
            // de-duplication.
            DataSet.SchedulesCollection = data;
            WriteInstance(DataSet);
        }
    }
}

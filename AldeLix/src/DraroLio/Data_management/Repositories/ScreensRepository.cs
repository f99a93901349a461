namespace AldeLix.DraroLio.Data_management.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Base;
    using AldeLix.DraroLio.Info_classes;

    /// <summary> Repository with methods, that manage screens </summary>
    public class ScreensRepository : BaseRepository, Base.IScreensRepository
    {
        public List<ScreenInfo1> GetAllScreensFromDB()
        {
            return ReadInstance().ScreensCollection;
        }

        /// <summary> Null when no stored screen has that unique id </summary>
        public string GetIDByScreenUniqueID(string screenUniqueId)
        {
            return GetAllScreensFromDB().FirstOrDefault(x => x.ScreenUniqueID == screenUniqueId)?.ScreenID;
        }

        public string GetScreenNamebyID(string screenId)
        {
            return GetAllScreensFromDB().FirstOrDefault(x => x.ScreenID == screenId)?.Name;
        }

        public string GetScreenUniqueIDByID(string screenId)
        {
            return GetAllScreensFromDB().FirstOrDefault(x => x.ScreenID == screenId)?.ScreenUniqueID;
        }

        /// <summary> Replaces the stored screens with the given ones. A screen without an id gets a
        /// new one here, so every stored screen has an id. </summary>
        public void InsertAllScreensAtOnce(ref List<ScreenInfo1> screens)
        {
            if (screens == null)
            {
                return;
            }

            foreach (var screen in screens.Where(x => x.ScreenID == null))
            {
                screen.ScreenID = Guid.NewGuid().ToString();
            }

            var DataSet = ReadInstance();
            DataSet.ScreensCollection = screens.ToList();
            WriteInstance(DataSet);
        }

        /// <summary> False for a screen that is not stored </summary>
        public bool IsAutomaticMode(string screenId)
        {
            return GetAllScreensFromDB().FirstOrDefault(x => x.ScreenID == screenId)?.AutomaticMode == true;
        }

        public void UpdateAutomaticMode(string screenId, bool isAutomaticMode)
        {
            var DataSet = ReadInstance();
            var screen = DataSet.ScreensCollection.FirstOrDefault(x => x.ScreenID == screenId);
            if (screen != null)
            {
                screen.AutomaticMode = isAutomaticMode;
                WriteInstance(DataSet);
            }
        }

        public void UpdateScreenBackgoundImagePath(ScreenInfo1 screenInfo)
        {
            var DataSet = ReadInstance();
            var screen = DataSet.ScreensCollection.FirstOrDefault(x => x.ScreenID == screenInfo.ScreenID);
            if (screen != null)
            {
                screen.BackgroundImage = screenInfo.BackgroundImage;
                screen.DisplayBackgroundImage = screenInfo.DisplayBackgroundImage;
                WriteInstance(DataSet);
            }
        }

        public void ClearScreensData()
        {
            var DataSet = ReadInstance();
            DataSet.ScreensCollection.Clear();
            WriteInstance(DataSet);
        }
    }
}

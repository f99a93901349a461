using System.Collections.Generic;
using AldeLix.DraroLio.Info_classes;

namespace AldeLix.DraroLio.Data_management.Base
{
    /// <summary>
    /// The agent's screens as last stored: their ids, names, layout and background settings.
    /// </summary>
    public interface IScreensRepository
    {
        List<ScreenInfo1> GetAllScreensFromDB();

        string GetIDByScreenUniqueID(string screenUniqueId);

        string GetScreenNamebyID(string screenId);

        string GetScreenUniqueIDByID(string screenId);

        void InsertAllScreensAtOnce(ref List<ScreenInfo1> screens);

        bool IsAutomaticMode(string screenId);

        void UpdateAutomaticMode(string screenId, bool isAutomaticMode);

        void UpdateScreenBackgoundImagePath(ScreenInfo1 screenInfo);

        void ClearScreensData();
    }
}

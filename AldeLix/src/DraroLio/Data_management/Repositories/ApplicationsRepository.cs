namespace AldeLix.DraroLio.Data_management.Repositories
{
    using System.Collections.Generic;
    using System.Linq;
    using Base;
    using Info_classes;
    using AldeLix.DraroLio.Info_classes;

    /// <summary> Repository with methods, that manage applications </summary>
    public class ApplicationsRepository : BaseRepository, Base.IApplicationsRepository
    {
        /// <summary>  Database is updated text </summary>
        private readonly string _databaseIsUpdatedMessage = "Database is updated";

        /// <summary> Insert application to database.
        /// + Read database as object
        /// + Add new application into collection in object
        /// + Write updated object into database </summary>
        /// <param name="app"> Application to add in database </param>
        public void InsertApplicationToDb(ref ApplicationInfo app)
        {
            // Each change reads the whole data set, edits it in memory and writes it back in one
            // piece, so nothing is stored until WriteInstance runs.
            var DataSet = ReadInstance();
            // A new object is stored instead of app itself, so later changes to app's own fields
            // do not reach the stored record. List-valued members such as Parameters still point
            // to the same list objects. The ID is taken as given, so a repeated ID adds a second
            // record.
            DataSet.ApplicationInfoCollection.Add(new ApplicationInfo()
            {
                FullPath = app.FullPath,
                ID = app.ID,
                Parameters = app.Parameters,
                ScreenID = app.ScreenID,
                HideIconInTaskbar = app.HideIconInTaskbar,
                TimeDuration = app.TimeDuration,
                UseExactFolderDuration = app.UseExactFolderDuration,
                SkipIfNoInternet = app.SkipIfNoInternet,
                IsMuted = app.IsMuted,
                IsContentStretched = app.IsContentStretched,
                RssConfigs = app.RssConfigs,
                BordersSettings = app.BordersSettings,
                IncognitoMode = app.IncognitoMode,
                WindowStateMaximized = app.WindowStateMaximized,
                Theme = app.Theme
            });
            WriteInstance(DataSet);
        }

        /// <summary> Delete application from database.
        /// + Read database as object
        /// + Remove all applications by ID
        /// + Write updated object into database </summary>
        /// <param name="id"> Application ID </param>
        public void DeleteApplicationFromDbByApplicationID(int id)
        {
            var DataSet = ReadInstance();
            // Removes every record with this ID, duplicates included. An unknown ID removes
            // nothing but the data set is still written back.
            DataSet.ApplicationInfoCollection.RemoveAll(x => x.ID == id);
            WriteInstance(DataSet);
        }

        /// <summary> Get applications by screens ids. </summary>
        /// <param name="list"> List of applications </param>
        /// <param name="screenID"> Screen ID </param>
        public void GetApplicationsByScreenID(ref List<ApplicationInfo> list, string screenID)
        {
            // Replaces the caller's list with a new one rather than filling it. The result is
            // empty when no record has this screen ID, and the comparison is case-sensitive.
            list = ReadInstance().ApplicationInfoCollection.Where(x => x.ScreenID == screenID).ToList();
        }

        /// <summary> Update HideIconInTaskbar property in application record </summary>
        /// <param name="id"> Application id </param>
        /// <param name="hideIcon"> Value </param>
        /// <returns> Return a response </returns>
        public string UpdateApplicationHideIconInTaskbar(int id, bool hideIcon)
        {
            try
            {
                var dataSet = ReadInstance();

                // Only the first record with this ID is changed, whereas deletion removes all
                // matches.
                var application = dataSet.ApplicationInfoCollection.FirstOrDefault(x => x.ID == id);
                if (application != null)
                {
                    var index = dataSet.ApplicationInfoCollection.IndexOf(application);
                    dataSet.ApplicationInfoCollection[index].HideIconInTaskbar = hideIcon;
                    WriteInstance(dataSet);
                }
                // The same message is returned when no record has this ID and nothing was written.
                return this._databaseIsUpdatedMessage;
            }
            catch (System.Exception E)
            {
                // Read and write failures come back as text rather than being thrown, so callers
                // must compare the result with the success message to detect an error.
                return E.Message;
            }
        }

        /// <summary> Update time duration in application record </summary>
        /// <param name="id"> Application id </param>
        /// <param name="overridePlaylistSettings"> Override playlist settings flag </param>
        /// <param name="timeDuration"> Value </param>
        /// <returns> Return a response </returns>
        public string UpdateApplicationOverridePlaylistSettingsAndTimeDuration(int id, bool overridePlaylistSettings, System.TimeSpan timeDuration)
        {
            try
            {
                var dataSet = ReadInstance();

                // Follows the same lookup, write and return rules as the taskbar update above.
                var application = dataSet.ApplicationInfoCollection.FirstOrDefault(x => x.ID == id);
                if (application != null)
                {
                    var index = dataSet.ApplicationInfoCollection.IndexOf(application);
                    dataSet.ApplicationInfoCollection[index].TimeDuration = timeDuration;
                    WriteInstance(dataSet);
                }
                return this._databaseIsUpdatedMessage;
            }
            catch (System.Exception E)
            {
                return E.Message;
            }
        }

        /// <summary> Update application's full path info in db </summary>
        /// <param name="id"> Application id </param>
        /// <param name="newPath"> New path </param>
        /// <returns> Message with response </returns>
        public string UpdateApplicationFullPath(int id, string newPath)
        {
            try
            {
                var dataSet = ReadInstance();

                var application = dataSet.ApplicationInfoCollection.FirstOrDefault(x => x.ID == id);
                if (application != null)
                {
                    var index = dataSet.ApplicationInfoCollection.IndexOf(application);
                    dataSet.ApplicationInfoCollection[index].FullPath = newPath;
                    WriteInstance(dataSet);
                }
                return this._databaseIsUpdatedMessage;
            }
            catch (System.Exception E)
            {
                return E.Message;
            }
        }

        /// <summary> Update application's parameters info in db </summary>
        /// <param name="id"> Application id </param>
        /// <param name="newParameters"> New parameters </param>
        /// <returns> Message with response </returns>
        public string UpdateApplicationParameters(int id, List<string> newParameters)
        {
            try
            {
                var dataSet = ReadInstance();

                var application = dataSet.ApplicationInfoCollection.FirstOrDefault(x => x.ID == id);
                if (application != null)
                {
                    var index = dataSet.ApplicationInfoCollection.IndexOf(application);
                    dataSet.ApplicationInfoCollection[index].Parameters = newParameters;
                    WriteInstance(dataSet);
                }
                return this._databaseIsUpdatedMessage;
            }
            catch (System.Exception E)
            {
                return E.Message;
            }
        }

    }
}

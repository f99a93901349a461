using Zenlelin.Domain.Core;
using Zenlelin.Domain.Core.Constants.Desktop;

namespace AldeLix.DraroLio.Data_management.Base
{
    /// <summary>
    /// The agent's local store: one JSON file beside its other settings, read and written whole by
    /// every repository.
    /// </summary>
    public abstract class BaseRepository : JSONActions<DataSource>
    {
        /// <summary>
        /// Screens' content managers and the screen manager use the store from several threads;
        /// one lock keeps a read from meeting a half-written file.
        /// </summary>
        private static readonly object _fileLock = new object();

        protected override string ConfigFilename => DesktopConstants.DataFileName;

        protected override DataSource ReadInstance()
        {
            lock (_fileLock)
            {
                return base.ReadInstance();
            }
        }

        protected override void WriteInstance(DataSource data)
        {
            lock (_fileLock)
            {
                base.WriteInstance(data);
            }
        }
    }
}

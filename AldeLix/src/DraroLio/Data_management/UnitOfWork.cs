namespace AldeLix.DraroLio.Data_management
{
    using Base;
    using Repositories;

    /// <summary> Unit of work, that is aggregator for all my Repositories </summary>
    public class UnitOfWork : Base.IUnitOfWork
    {
        /// <summary> Repository variable for applications </summary>
        private Base.IApplicationsRepository _applicationRepository;

        /// <summary> Repository variable for schedules </summary>
        private Base.ISchedulesRepository _schedulesRepository;

        /// <summary> Repository variable for screens </summary>
        private Base.IScreensRepository _screensRepository;

        /// <summary> Gets schedules repository </summary>
        public Base.ISchedulesRepository SchedulesRepository
        {
            // Each repository is created on first access and the same instance is reused by this
            // UnitOfWork afterwards. A separate UnitOfWork builds its own instances.
            get => _schedulesRepository ?? (_schedulesRepository = new SchedulesRepository());
        }

        /// <summary> Gets screens repository </summary>
        public Base.IScreensRepository ScreensRepository
        {
            get => _screensRepository ?? (_screensRepository = new ScreensRepository());
        }

        /// <summary> Gets application repository </summary>
        public Base.IApplicationsRepository ApplicationsRepository
        {
            get => _applicationRepository ?? (_applicationRepository = new ApplicationsRepository());
        }
    }
}

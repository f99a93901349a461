namespace AldeLix.DraroLio.Data_management.Base
{
    /// <summary>
    /// The repositories of the agent's local store.
    /// </summary>
    public interface IUnitOfWork
    {
        ISchedulesRepository SchedulesRepository { get; }

        IScreensRepository ScreensRepository { get; }

        IApplicationsRepository ApplicationsRepository { get; }
    }
}

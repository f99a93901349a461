using Zenlelin.Infrastructure.Interfaces.Repositories;

namespace Zenlelin.Infrastructure.Interfaces
{
    /// <summary>
    /// The repositories the services work through, all on one database.
    /// </summary>
    public interface IUnitOfWork
    {
        /// <summary>
        /// Only getters are declared and no save or commit member, so callers cannot batch
        /// repository writes through this interface. Property names mix singular and plural
        /// (CompaniesRepository, UserRepository), so search by type rather than by name.
        /// </summary>
        IBackupsRepository BackupsRepository { get; }
        IBordersSettingsRepository BordersSettingsRepository { get; }
        ICompanyRepository CompaniesRepository { get; }
        IDeviceCategoryRepository DeviceCategoryRepository { get; }
        IFileRepository FilesRepository { get; }
        IInnerItemLinkRepository InnerItemLinksRepository { get; }
        ILauncherFeaturesRepository LauncherFeaturesRepository { get; }
        ILauncherRepository LaunchersRepository { get; }
        ILegalConsentRepository LegalConsentRepository { get; }
        IMachineRepository MachinesRepository { get; }
        IMonitorKeyRepository MonitorKeysRepository { get; }
        IMonitorTagRepository MonitorTagRepository { get; }
        IMonitorRepository MonitorsRepository { get; }
        IPdfPlaylistRepository PdfPlaylistRepository { get; }
        IPlaylistItemLinkRepository PlaylistItemLinksRepository { get; }
        IPlaylistItemRepository PlaylistItemsRepository { get; }
        IPlaylistRepository PlaylistsRepository { get; }
        IPresetRepository PresetRepository { get; }
        IRssTickerSettingsRepository RssTickerSettingsRepository { get; }
        IScheduleRepository SchedulesRepository { get; }
        ITimerConfigRepository TimerConfigRepository { get; }
        IUserRepository UserRepository { get; }
    }
}

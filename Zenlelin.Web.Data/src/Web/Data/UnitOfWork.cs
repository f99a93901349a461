using System;
using AutoMapper;
using Zenlelin.Domain.Core.Entities.WallEntities;
using Zenlelin.Infrastructure.Data.Repositories;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Repositories;

namespace Zenlelin.Web.Data
{
    /// <summary>
    /// Builds each repository on first use, all on the one connection string given. The backups
    /// repository is the exception: it reads the DefaultConnection connection string itself.
    /// </summary>
    public class UnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// The preset repository reads every monitor group as one row shape and turns it into the
        /// group's own type.
        /// </summary>
        private static readonly Lazy<IMapper> PresetMapper = new Lazy<IMapper>(() =>
            new MapperConfiguration(configuration =>
            {
                // A new group type needs its own map here, because AutoMapper throws when asked to
                // map to a type with no map.
                configuration.CreateMap<MapMonitorGroup, ExtendedGroup>();
                configuration.CreateMap<MapMonitorGroup, MirrorGroup>();
                configuration.CreateMap<MapMonitorGroup, Wall>();
            }).CreateMapper());

        /// <summary>
        /// This string is used for every repository but the backups one.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Each field stays null until its property is first read.
        /// </summary>
        private IBackupsRepository _backupsRepository;
        private IBordersSettingsRepository _bordersSettingsRepository;
        private ICompanyRepository _companiesRepository;
        private IDeviceCategoryRepository _deviceCategoryRepository;
        private IFileRepository _filesRepository;
        private IInnerItemLinkRepository _innerItemLinksRepository;
        private ILauncherFeaturesRepository _launcherFeaturesRepository;
        private ILauncherRepository _launchersRepository;
        private ILegalConsentRepository _legalConsentRepository;
        private IMachineRepository _machinesRepository;
        private IMonitorKeyRepository _monitorKeysRepository;
        private IMonitorTagRepository _monitorTagRepository;
        private IMonitorRepository _monitorsRepository;
        private IPdfPlaylistRepository _pdfPlaylistRepository;
        private IPlaylistItemLinkRepository _playlistItemLinksRepository;
        private IPlaylistItemRepository _playlistItemsRepository;
        private IPlaylistRepository _playlistsRepository;
        private IPresetRepository _presetRepository;
        private IRssTickerSettingsRepository _rssTickerSettingsRepository;
        private IScheduleRepository _schedulesRepository;
        private ITimerConfigRepository _timerConfigRepository;
        private IUserRepository _userRepository;

        /// <summary>
        /// The constructor only stores the string; no repository is built here.
        /// </summary>
        public UnitOfWork(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// This takes no argument, so the string given to this unit of work never reaches it.
        /// </summary>
        public IBackupsRepository BackupsRepository => _backupsRepository ?? (_backupsRepository = new BackupsRepository());

        /// <summary>
        /// Each property builds its repository once and returns that same instance for the life of
        /// this unit of work.
        /// </summary>
        public IBordersSettingsRepository BordersSettingsRepository => _bordersSettingsRepository ?? (_bordersSettingsRepository = new BordersSettingsRepository(_connectionString));

        public ICompanyRepository CompaniesRepository => _companiesRepository ?? (_companiesRepository = new CompaniesRepository(_connectionString));

        public IDeviceCategoryRepository DeviceCategoryRepository => _deviceCategoryRepository ?? (_deviceCategoryRepository = new DeviceCategoryRepository(_connectionString));

        public IFileRepository FilesRepository => _filesRepository ?? (_filesRepository = new FileRepository(_connectionString));

        public IInnerItemLinkRepository InnerItemLinksRepository => _innerItemLinksRepository ?? (_innerItemLinksRepository = new InnerItemLinkRepository(_connectionString));

        public ILauncherFeaturesRepository LauncherFeaturesRepository => _launcherFeaturesRepository ?? (_launcherFeaturesRepository = new LauncherFeatureRepository(_connectionString));

        public ILauncherRepository LaunchersRepository => _launchersRepository ?? (_launchersRepository = new LauncherRepository(_connectionString));

        public ILegalConsentRepository LegalConsentRepository => _legalConsentRepository ?? (_legalConsentRepository = new LegalConsentRepository(_connectionString));

        public IMachineRepository MachinesRepository => _machinesRepository ?? (_machinesRepository = new MachineRepository(_connectionString));

        public IMonitorKeyRepository MonitorKeysRepository => _monitorKeysRepository ?? (_monitorKeysRepository = new MonitorKeyRepository(_connectionString));

        public IMonitorTagRepository MonitorTagRepository => _monitorTagRepository ?? (_monitorTagRepository = new MonitorTagRepository(_connectionString));

        public IMonitorRepository MonitorsRepository => _monitorsRepository ?? (_monitorsRepository = new MonitorRepository(_connectionString));

        public IPdfPlaylistRepository PdfPlaylistRepository => _pdfPlaylistRepository ?? (_pdfPlaylistRepository = new PdfPlaylistRepository(_connectionString));

        public IPlaylistItemLinkRepository PlaylistItemLinksRepository => _playlistItemLinksRepository ?? (_playlistItemLinksRepository = new PlaylistItemLinkRepository(_connectionString));

        public IPlaylistItemRepository PlaylistItemsRepository => _playlistItemsRepository ?? (_playlistItemsRepository = new PlaylistItemRepository(_connectionString));

        public IPlaylistRepository PlaylistsRepository => _playlistsRepository ?? (_playlistsRepository = new PlaylistRepository(_connectionString));

        /// <summary>
        /// All preset repositories, from every unit of work, share one mapper. Lazy builds it on
        /// first use, and only once even under concurrent first use.
        /// </summary>
        public IPresetRepository PresetRepository => _presetRepository ?? (_presetRepository = new PresetRepository(_connectionString, PresetMapper.Value));

        public IRssTickerSettingsRepository RssTickerSettingsRepository => _rssTickerSettingsRepository ?? (_rssTickerSettingsRepository = new RssTickerSettingsRepository(_connectionString));

        /// <summary>
        /// This repository builds its own PlaylistRepository, separate from the one
        /// PlaylistsRepository returns.
        /// </summary>
        public IScheduleRepository SchedulesRepository => _schedulesRepository ?? (_schedulesRepository = new ScheduleRepository(_connectionString));

        public ITimerConfigRepository TimerConfigRepository => _timerConfigRepository ?? (_timerConfigRepository = new TimerConfigRepository(_connectionString));

        public IUserRepository UserRepository => _userRepository ?? (_userRepository = new UserRepository(_connectionString));
    }
}

using System;
using System.Web;
using AutoMapper;
using log4net;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.SignalR;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.RealtimeGatewayHub.SignalR;
using Zenlelin.Services;
using Zenlelin.Services.Business;
using Zenlelin.Services.Business.Walls;
using Zenlelin.Services.Interfaces;
using Zenlelin.Services.Interfaces.Walls;
using Zenlelin.Web.Data;

namespace Zenlelin.Web
{
    /// <summary>
    /// Builds the services for one request by hand (the tree has no DI container). Make it while
    /// the request is current, before the first await: CurrentUserDataService and PlaylistService
    /// read HttpContext.Current when they are built, and Mono loses it after an await, so the
    /// request's context is kept here and put back for a service first used later. Each service is
    /// built on first use and shared within the request.
    /// </summary>
    public class ServiceFactory
    {
        public static string ConnectionString { get; set; }

        public static IMapper Mapper { get; set; }

        /// <summary>
        /// One monitor cache for the application: it holds the monitors seen online.
        /// </summary>
        public static IMonitorCache MonitorCache { get; set; }

        /// <summary>
        /// One shared-folder watcher for the application, started by Application_Start.
        /// </summary>
        public static IDirectoriesCheckerService DirectoriesChecker { get; set; }

        private IMachineService _machineService;
        private IMonitorService _monitorService;
        private IPlaylistService _playlistService;
        private IScheduleService _scheduleService;
        private IClientService _clientService;
        private IAccountService _accountService;
        private ILicenseService _licenseService;
        private IValidationService _validationService;
        private IDeviceCategoriesService _deviceCategoriesService;
        private IMonitorTagService _monitorTagService;
        private IPlayerService _playerService;
        private IApplicationService _applicationService;
        private IUserDapperService _userDapperService;

        private readonly HttpContext _context;

        public ServiceFactory()
        {
            // Captured here for Build to put back; after an await on Mono, HttpContext.Current may
            // be null.
            _context = HttpContext.Current;
            // Every service this factory builds shares this unit of work and this user manager, so
            // they see the same pending changes.
            UnitOfWork = new UnitOfWork(ConnectionString);
            UserManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new ApplicationDbContext(ConnectionString)));
            // User names are e-mail addresses, as the installer's first administrator has.
            UserManager.UserValidator = new UserValidator<ApplicationUser>(UserManager)
            {
                AllowOnlyAlphanumericUserNames = false,
                RequireUniqueEmail = true
            };
            UserManager.EmailService = new EmailService();
            CurrentUser = new CurrentUserDataService(UserManager);
            // Hub context for services that push to clients outside a hub call.
            HubContext = GlobalHost.ConnectionManager.GetHubContext<GatewayHub>();
        }

        public IUnitOfWork UnitOfWork { get; }

        public UserManager<ApplicationUser> UserManager { get; }

        public ICurrentUserDataService CurrentUser { get; }

        public IHubContext HubContext { get; }

        /// <summary>
        /// A new RoleManager, with its own database context, on every get, unlike the cached
        /// services below. AccountService and DeviceCategoriesService each get a separate one.
        /// </summary>
        public RoleManager<IdentityRole> RoleManager => new RoleManager<IdentityRole>(new RoleStore<IdentityRole>(new ApplicationDbContext(ConnectionString)));

        /// <summary>
        /// Dependencies are built depth-first through these getters. For example, MonitorService
        /// builds LicenseService, which builds ClientService and AccountService. A cycle among them
        /// would recurse until the stack overflows.
        /// </summary>
        public IMachineService MachineService => Build(ref _machineService, () =>
            new MachineService(UnitOfWork, Log<MachineService>(), MonitorCache, CurrentUser, HubContext, DeviceCategoriesService));

        public IMonitorService MonitorService => Build(ref _monitorService, () =>
            new MonitorService(UnitOfWork, Log<MonitorService>(), MonitorCache, CurrentUser, HubContext, UserManager, LicenseService, DirectoriesCheckerService));

        public IPlaylistService PlaylistService => Build(ref _playlistService, () =>
            new PlaylistService(UnitOfWork, Log<PlaylistService>(), CurrentUser, UserManager, HubContext, DirectoriesCheckerService));

        public IScheduleService ScheduleService => Build(ref _scheduleService, () =>
            new ScheduleService(UnitOfWork, Log<ScheduleService>(), CurrentUser, HubContext));

        public IClientService ClientService => Build(ref _clientService, () =>
            new ClientService(UnitOfWork, HubContext, CurrentUser, MonitorCache, UserDapperService, ApplicationService, MachineService, Mapper, UserManager, Log<ClientService>()));

        public IAccountService AccountService => Build(ref _accountService, () =>
            new AccountService(UserManager, RoleManager, UnitOfWork, Log<AccountService>(), Mapper, UserDapperService, CurrentUser,
                PlayerService, PlaylistService, HubContext, MachineService, MonitorTagService, DeviceCategoriesService));

        public ILicenseService LicenseService => Build(ref _licenseService, () =>
            new LicenseService(ClientService, AccountService, CurrentUser, HubContext, Mapper));

        public IValidationService ValidationService => Build(ref _validationService, () =>
            new ValidationService(MonitorCache, LicenseService));

        public IDeviceCategoriesService DeviceCategoriesService => Build(ref _deviceCategoriesService, () =>
            new DeviceCategoriesService(UserManager, RoleManager, CurrentUser, UnitOfWork, Log<DeviceCategoriesService>(), HubContext));

        public IMonitorTagService MonitorTagService => Build(ref _monitorTagService, () =>
            new MonitorTagService(CurrentUser, UnitOfWork, Mapper, Log<MonitorTagService>(), HubContext, UserManager));

        public IPlayerService PlayerService => Build(ref _playerService, () =>
            new PlayerService(UserManager, CurrentUser, HubContext, Log<PlayerService>(), UnitOfWork));

        public IApplicationService ApplicationService => Build(ref _applicationService, () =>
            new ApplicationService(HubContext, CurrentUser));

        public IDirectoriesCheckerService DirectoriesCheckerService => DirectoriesChecker;

        public IUserDapperService UserDapperService => Build(ref _userDapperService, () =>
            new UserDapperService(UnitOfWork, Log<UserDapperService>()));

        /// <summary>
        /// From here down nothing is kept: each get builds a new service.
        /// </summary>
        public IAdbService AdbService => Build(() => new AdbService(HubContext, CurrentUser, MachineService, Log<AdbService>(), UnitOfWork, ValidationService, UserManager));

        public IBackupService BackupService => Build(() => new BackupService(CurrentUser, UnitOfWork, Log<BackupService>(), HubContext));

        public ILauncherService LauncherService => Build(() => new LauncherService(UnitOfWork, Log<LauncherService>(), CurrentUser));

        public ICompanyService CompanyService => Build(() => new CompanyService(UnitOfWork, Log<CompanyService>()));

        public IAndroidService AndroidService => Build(() => new AndroidService(ValidationService));

        public IPdfAssignerService PdfAssignerService => Build(() => new PdfAssignerService(MonitorService, MonitorTagService, UnitOfWork,
            Log<PdfAssignerService>(), CurrentUser, PlaylistService, Mapper, ValidationService, HubContext));

        public IPresetService PresetService => Build(() => new PresetsService(HubContext, CurrentUser, UnitOfWork, Mapper, ValidationService));

        public IWallDriversService WallDriversService => Build(() => new WallDriversService(HubContext, CurrentUser, ValidationService));

        public IOSBaseLicenseService OSBaseLicenseService => Build(() => new OSBaseLicenseService(HubContext, Log<OSBaseLicenseService>(), CurrentUser));

        public ISpaceWallManagementService SpaceWallManagementService => Build(() => new SpaceWallManagementService(Mapper, HubContext, ValidationService, CurrentUser));

        public IWallManagementService WallManagementService => Build(() => new WallManagementService(HubContext, CurrentUser, ValidationService, Log<WallManagementService>(), UnitOfWork));

        public ITransferUSBWallService TransferUSBWallService => Build(() => new TransferUSBWallService());

        public IRemoteControlService RemoteControlService => Build(() => new RemoteControlService(HubContext, CurrentUser, UnitOfWork));

        /// <summary>
        /// Builds at most once per factory, then hands back the same instance.
        /// </summary>
        private T Build<T>(ref T service, Func<T> create)
            where T : class
        {
            return service ?? (service = Build(create));
        }

        private T Build<T>(Func<T> create)
        {
            // An existing context is never replaced. One is put back only when the thread has
            // none, and it is cleared again in finally, so a pool thread is not left holding this
            // request.
            var putBack = HttpContext.Current == null;
            if (putBack)
            {
                HttpContext.Current = _context;
            }
            try
            {
                return create();
            }
            finally
            {
                if (putBack)
                {
                    HttpContext.Current = null;
                }
            }
        }

        /// <summary>
        /// One logger per service type.
        /// </summary>
        private static ILog Log<T>()
        {
            return LogManager.GetLogger(typeof(T));
        }
    }
}

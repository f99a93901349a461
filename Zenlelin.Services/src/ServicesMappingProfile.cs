using AutoMapper;
using Zenlelin.Common.Domain.Models.Licensing;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Entities.WallEntities;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;
using Zenlelin.Domain.Core.ViewModels.LicenseViewModels;
using Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels;
using Zenlelin.Domain.Core.ViewModels.PdfPlaylistViewModels;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.ArtisticOwnSizeViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.ExtendedGroupViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.LockedAreaViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.LockedCoordinatesViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.MirrorGroupViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.PresetViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallMonitorViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallViewModels;

namespace Zenlelin.Services
{
    /// <summary>
    /// The maps the services' IMapper runs. A model coming in checks its own members
    /// (MemberList.Source), since ids, owners and dates of the entity are set by the service or
    /// the database; a model going out checks the view model's members, and those the service
    /// fills in afterwards are ignored here.
    /// </summary>
    public class ServicesMappingProfile : Profile
    {
        public ServicesMappingProfile()
        {
            // A member added to MonitorTagViewModel with no match on MonitorTag would be reported
            // by configuration validation unless it is ignored here too.
            CreateMap<MonitorTag, MonitorTagViewModel>()
                .ForMember(d => d.IsSharedWithAllUsers, o => o.Ignore())
                .ForMember(d => d.SharedUsers, o => o.Ignore())
                .ForMember(d => d.AssignedMonitorKeys, o => o.Ignore());
            // The sharing fields are exempt from the source-member check, so they need no
            // MonitorTag counterpart.
            CreateMap<CreateMonitorTagViewModel, MonitorTag>(MemberList.Source)
                .ForSourceMember(s => s.IsSharedWithAllUsers, o => o.DoNotValidate())
                .ForSourceMember(s => s.UsersWhoHaveAccessIds, o => o.DoNotValidate());
            // The update model also carries Material and Cell, exempted the same way.
            CreateMap<UpdateMonitorTagViewModel, MonitorTag>(MemberList.Source)
                .ForSourceMember(s => s.IsSharedWithAllUsers, o => o.DoNotValidate())
                .ForSourceMember(s => s.UsersWhoHaveAccessIds, o => o.DoNotValidate())
                .ForSourceMember(s => s.Material, o => o.DoNotValidate())
                .ForSourceMember(s => s.Cell, o => o.DoNotValidate());

            // Default member list: every GeneralUserInfoViewModel member must find a source on
            // ApplicationUser.
            CreateMap<ApplicationUser, GeneralUserInfoViewModel>();
            // Roles and the available and shared lists stay empty after mapping.
            CreateMap<ApplicationUser, DisplayAccountViewModel>()
                .ForMember(d => d.Roles, o => o.Ignore())
                .ForMember(d => d.AvailableCategories, o => o.Ignore())
                .ForMember(d => d.AvailableMachines, o => o.Ignore())
                .ForMember(d => d.AvailableMonitors, o => o.Ignore())
                .ForMember(d => d.SharedMonitorTags, o => o.Ignore())
                .ForMember(d => d.SharedPlaylists, o => o.Ignore());

            // PDF playlist create and update models may only carry members that PdfPlaylist also
            // has.
            CreateMap<PdfPlaylist, PdfPlaylistViewModel>();
            CreateMap<CreatePdfPlaylistViewModel, PdfPlaylist>(MemberList.Source);
            CreateMap<UpdatePdfPlaylistViewModel, PdfPlaylist>(MemberList.Source);

            // Every create model must map all of its own members, so a new model field without an
            // entity member fails validation.
            CreateMap<CreatePresetViewModel, Preset>(MemberList.Source);
            CreateMap<CreateExtendedGroupViewModel, ExtendedGroup>(MemberList.Source);
            CreateMap<CreateMirrorGroupViewModel, MirrorGroup>(MemberList.Source);
            CreateMap<CreateWallViewModel, Wall>(MemberList.Source);
            CreateMap<CreateWallMonitorViewModel, WallMonitor>(MemberList.Source);
            CreateMap<CreateLockedCoordinatesViewModel, LockedCoordinates>(MemberList.Source);
            CreateMap<CreateArtisticOwnSizeViewModel, ArtisticOwnSize>(MemberList.Source);
            CreateMap<CreateLockedAreaViewModel, LockedArea>(MemberList.Source);

            // IsUpdated keeps its default after mapping.
            CreateMap<Preset, PresetViewModel>()
                .ForMember(d => d.IsUpdated, o => o.Ignore());
            CreateMap<ExtendedGroup, ExtendedGroupViewModel>();
            // WallAngle is left unmapped for mirror groups and walls alike.
            CreateMap<MirrorGroup, MirrorGroupViewModel>()
                .ForMember(d => d.WallAngle, o => o.Ignore());
            CreateMap<Wall, WallViewModel>()
                .ForMember(d => d.WallAngle, o => o.Ignore());
            CreateMap<WallMonitor, WallMonitorViewModel>();
            CreateMap<LockedCoordinates, LockedCoordinatesViewModel>();
            // TopPoint and LeftPoint are not filled from the entity.
            CreateMap<ArtisticOwnSize, ArtisticOwnSizeViewModel>()
                .ForMember(d => d.TopPoint, o => o.Ignore())
                .ForMember(d => d.LeftPoint, o => o.Ignore());
            CreateMap<LockedArea, LockedAreaViewModel>();

            // Unlike the other incoming maps, this one checks MonitorAdjustment's members, so
            // every entity member needs a source.
            CreateMap<MonitorAdjustmentViewModel, MonitorAdjustment>();
            // The calibration models are checked by their own members, like the create models.
            CreateMap<WallCalibrationViewModel, Wall>(MemberList.Source);
            CreateMap<WallMonitorCalibrationViewModel, WallMonitor>(MemberList.Source);

            CreateMap<CreateLicenseRequestViewModel, LicenseRequest>(MemberList.Source);
            CreateMap<LicenseInfo, LicenseInfoViewModel>();
            // Checks MachineSchedule's members, as the MonitorAdjustment map does.
            CreateMap<MachineScheduleViewModel, MachineSchedule>();
        }
    }
}

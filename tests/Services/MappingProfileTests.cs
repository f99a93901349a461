using System.Linq;
using AutoMapper;
using Xunit;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Entities.WallEntities;
using Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.PresetViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallMonitorViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallViewModels;
using Zenlelin.Services;

namespace Backend.Tests.Services
{
    public class MappingProfileTests
    {
        /// <summary>
        /// One configuration for all tests, built once.
        /// </summary>
        private static readonly MapperConfiguration Configuration = new MapperConfiguration(c => c.AddProfile<ServicesMappingProfile>());

        [Fact]
        public void ProfileConfigurationIsValid()
        {
            // Fails if any destination member of the profile's maps is neither mapped nor ignored.
            Configuration.AssertConfigurationIsValid();
        }

        [Fact]
        public void PresetModelMapsWithItsGroupsAndBack()
        {
            var mapper = Configuration.CreateMapper();
            var model = new CreatePresetViewModel
            {
                Title = "Lobby",
                Quality = 80,
                Walls = new[]
                {
                    new CreateWallViewModel { Title = "Wall", Rows = 2, Columns = 3, Zoom = 1.5m, Monitors = new[] { new CreateWallMonitorViewModel { MonitorHandler = "\\\\.\\DISPLAY1", Width = 1920 } } }
                }
            };

            var preset = mapper.Map<Preset>(model);
            var wall = Assert.Single(preset.Walls);
            // The zoom of 1.5 must arrive unchanged through the nested wall model.
            Assert.Equal(1.5, wall.Zoom);
            Assert.Equal("\\\\.\\DISPLAY1", Assert.Single(wall.Monitors).MonitorHandler);

            var viewModel = mapper.Map<PresetViewModel>(preset);
            Assert.Equal(2, viewModel.Walls.Single().Rows);
            // Mapping back marks the view model as updated.
            Assert.True(viewModel.IsUpdated);
        }

        [Fact]
        public void IncomingModelsLeaveWhatTheServiceSetsAlone()
        {
            var mapper = Configuration.CreateMapper();
            var tag = mapper.Map<MonitorTag>(new UpdateMonitorTagViewModel { Id = 4, Title = "Hall", IsSharedWithAllUsers = true });
            Assert.Equal(4, tag.Id);
            // The update model carries no creator, so CreatorUserId stays null for the service to
            // set.
            Assert.Null(tag.CreatorUserId);

            // Calibration maps onto Wall together with its monitors.
            var wall = mapper.Map<Wall>(new WallCalibrationViewModel { Width = 3840, IsCalibrated = true, Monitors = new[] { new WallMonitorCalibrationViewModel { ScreenName = "A", Width = 1920 } } });
            Assert.True(wall.IsCalibrated);
            Assert.Equal(1920, Assert.Single(wall.Monitors).Width);
        }
    }
}

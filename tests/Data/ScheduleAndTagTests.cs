using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.DeviceCategoriesViewModels;

namespace Backend.Tests.Data
{
    public class ScheduleAndTagTests
    {
        [Fact]
        public async Task SchedulesAreStoredWithTheirPlaylistAndFoundByMonitorAndTime()
        {
            var unitOfWork = Db.NewUnitOfWork();
            var schedules = unitOfWork.SchedulesRepository;
            var owner = await Db.NewUserAsync(await Db.NewCompanyAsync());
            var (machine, monitor) = await Db.NewMachineAsync(unitOfWork, owner.Id);
            int playlistId = await Db.NewPlaylistAsync(unitOfWork, owner);
            // 10:30 on this day falls inside the 9:00–17:00 window and the one-day date range.
            var day = new DateTime(2030, 6, 12, 10, 30, 0);

            var added = await schedules.AddAsync(new Schedule
            {
                MonitorHandler = monitor.MonitorHandler, MachinePhysicalAddress = machine.PhysicalAddress, PlaylistId = playlistId, On = true,
                StartTime = TimeSpan.FromHours(9), EndTime = TimeSpan.FromHours(17), StartDate = day.Date, EndDate = day.Date
            });
            // AddAsync returns the stored schedule with its new id and its playlist loaded.
            Assert.NotEqual(0, added.Id);
            Assert.Equal(playlistId, added.Playlist.Id);
            Assert.Equal(TimeSpan.FromHours(17), added.EndTime);
            Assert.Equal(added.Id, (await schedules.SelectByMonitorAsync(monitor.MonitorHandler, machine.PhysicalAddress)).Single().Id);
            Assert.Equal(added.Id, (await schedules.SelectByDatetimeAndMonitorAsync(day, monitor.MonitorHandler, machine.PhysicalAddress, false)).Single().Id);
            // The next day is outside the date range, so nothing matches even at the same time of
            // day.
            Assert.Empty(await schedules.SelectByDatetimeAndMonitorAsync(day.AddDays(1), monitor.MonitorHandler, machine.PhysicalAddress, false));

            added.EndTime = TimeSpan.FromHours(18);
            // UpdateAsync returns the schedule as stored, with the new end time.
            Assert.Equal(TimeSpan.FromHours(18), (await schedules.UpdateAsync(added)).EndTime);
            await schedules.TurnScheduleOff(added.Id);
            Assert.False((await schedules.GetOneAsync(added.Id)).On);
            // A schedule turned off is left out when the flag is false and included when it is
            // true.
            Assert.Empty(await schedules.SelectByMachineAsync(machine.PhysicalAddress, false));
            Assert.Single(await schedules.SelectByMachineAsync(machine.PhysicalAddress, true));

            await schedules.DeleteAsync(new[] { added.Id });
            Assert.Null(await schedules.GetOneAsync(added.Id));
        }

        [Fact]
        public async Task MonitorTagsAreAssignedSharedAndKeepTheirPdfSettingsOnUpdate()
        {
            var unitOfWork = Db.NewUnitOfWork();
            var tags = unitOfWork.MonitorTagRepository;
            int companyId = await Db.NewCompanyAsync();
            var creator = await Db.NewUserAsync(companyId);
            var colleague = await Db.NewUserAsync(companyId);
            var (machine, monitor) = await Db.NewMachineAsync(unitOfWork, creator.Id);
            var key = new MonitorKey { MachinePhysicalAddress = machine.PhysicalAddress, MonitorHandler = monitor.MonitorHandler };

            int tagId = await tags.CreateMonitorTagAsync(new MonitorTag { Title = "Lobby", Color = "#00ff00", CreatorUserId = creator.Id });
            // The same key is passed twice, yet the tag must be assigned to that monitor only
            // once.
            await tags.AssignMonitorTagToMonitorsAsync(tagId, new[] { key, key });
            Assert.Equal(monitor.MonitorHandler, (await tags.GetAssignedMonitorKeysByMonitorTagIdAsync(tagId)).Single().MonitorHandler);
            Assert.Equal(tagId, (await tags.GetMonitorTagsByMonitorKeyAsync(key)).Single().Id);
            Assert.Equal(tagId, (await tags.GetAllOwnedMonitorTagsByUserIdAsync(creator.Id)).Single().Id);
            // A colleague in the creator's company has no permission until the tag is shared.
            Assert.False(await tags.DoesUserHavePermissionToMonitorTagAsync(tagId, colleague.Id));

            await tags.ShareMonitorTagWithAllUsersAsync(tagId);
            Assert.True(await tags.DoesUserHavePermissionToMonitorTagAsync(tagId, colleague.Id));
            Assert.Equal(tagId, (await tags.GetAllSharedMonitorTagsByUserIdAsync(colleague.Id)).Single().Id);
            // Sharing with all users adds a relation for the colleague but none for the creator,
            // who is listed through ownership instead.
            Assert.Equal(colleague.Id, (await tags.SelectUserMonitorTagsRelationsByMonitorTagAsync(tagId)).Single().UserId);
            Assert.Equal(new[] { creator.Id, colleague.Id }.OrderBy(id => id), (await tags.SelectUsersRelatedToMonitorTagSharingConsideredAsync(tagId)).OrderBy(id => id));
            Assert.Equal(new[] { tagId }, (await tags.GetMonitorTagsSharedWithUsersAsync(new[] { colleague.Id }.ToList())).Select(t => t.Id));

            await tags.SetPdfPlaylistDelayToMonitorTagAsync(tagId, 15);
            var tag = await tags.GetMonitorTagByIdAsync(tagId);
            // This model leaves out CreatorUserId and StartDelay. The checks below require the
            // update to keep both stored values.
            await tags.UpdateMonitorTagAsync(new MonitorTag { Id = tagId, Title = "Lobby 2", Color = tag.Color, IsShared = true });
            tag = await tags.GetMonitorTagByIdAsync(tagId);
            Assert.Equal("Lobby 2", tag.Title);
            Assert.Equal(15, tag.StartDelay);
            Assert.Equal(creator.Id, tag.CreatorUserId);

            // Unsharing from the colleague removes this tag from the tags shared with them.
            await tags.UnShareAllMonitorTagsFromUserAsync(colleague.Id);
            Assert.Empty(await tags.GetAllSharedMonitorTagsByUserIdAsync(colleague.Id));
            await tags.UnAssignMonitorTagFromMonitorsAsync(tagId, new[] { key });
            Assert.Empty(await tags.GetAssignedMonitorKeysByMonitorTagIdAsync(tagId));
            await tags.DeleteMonitorTagAsync(tagId);
            Assert.False(await tags.DoesMonitorTagExistAsync(tagId));
        }

        [Fact]
        public async Task DeviceCategoriesAreGivenToUsersAndMachines()
        {
            var unitOfWork = Db.NewUnitOfWork();
            var categories = unitOfWork.DeviceCategoryRepository;
            // The manager's role does not grant category access by itself, as the first access
            // check shows.
            var manager = await Db.NewUserAsync(await Db.NewCompanyAsync(), "Category Manager");
            var (machine, _) = await Db.NewMachineAsync(unitOfWork, manager.Id);

            var category = await categories.AddAsync(new DeviceCategory { Name = Db.Unique("category"), Color = "#123456" });
            Assert.NotEqual(0, category.Id);
            Assert.False(await categories.CheckUserDeviceCategoryAccessAsync(manager.Id, category.Id));
            await categories.AddUserDeviceCategoryRelationsAsync(new UserDeviceCategoryRelation { UserId = manager.Id, CategoryId = category.Id });
            Assert.True(await categories.CheckUserDeviceCategoryAccessAsync(manager.Id, category.Id));
            Assert.Equal(category.Name, (await categories.GetByUserAsync(manager.Id)).Single().Name);
            Assert.Equal(category.Id, (await categories.SelectUserDeviceCategoriesAssignmentsByUserAsync(manager.Id)).Single().CategoryId);
            Assert.Equal(new[] { manager.Id }, await categories.SelectUsersRelatedToDeviceCategorySharingConsideredAsync(category.Id));

            category.Description = "Screens in the hall";
            Assert.Equal("Screens in the hall", (await categories.UpdateAsync(category)).Description);
            await unitOfWork.MachinesRepository.UpdateCategoryAsync(machine.PhysicalAddress, category.Id);
            Assert.Equal(category.Id, (await unitOfWork.MachinesRepository.GetOneAsync(machine.PhysicalAddress)).CategoryId);

            await categories.DeleteAsync(new[] { category.Id });
            Assert.Null(await categories.GetOneAsync(category.Id));
            // Deleting the category clears the machine's CategoryId to null and leaves the machine
            // in place.
            Assert.Null((await unitOfWork.MachinesRepository.GetOneAsync(machine.PhysicalAddress)).CategoryId);
        }
    }
}

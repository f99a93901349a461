using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using MySqlConnector;
using Xunit;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.DeviceCategoriesViewModels;
using Zenlelin.Web.Data.Repositories;
using File = System.IO.File;

namespace Backend.Tests.Data
{
    public class DatabaseRuleTests
    {
        [Fact]
        public async Task DeleteRangeRemovesExactlyTheListedMachinesWithTheirMonitors()
        {
            var unitOfWork = Db.NewUnitOfWork();
            var owner = await Db.NewUserAsync(await Db.NewCompanyAsync());
            var (first, _) = await Db.NewMachineAsync(unitOfWork, owner.Id);
            var (second, _) = await Db.NewMachineAsync(unitOfWork, owner.Id);
            var (kept, _) = await Db.NewMachineAsync(unitOfWork, owner.Id);

            // An empty list deletes nothing: all three machines remain.
            await unitOfWork.MachinesRepository.DeleteRangeAsync(new List<string>());
            Assert.Equal(3, (await unitOfWork.MachinesRepository.GetByUserAsync(owner.Id)).Count());

            // Deleting a machine also removes its monitors, while the kept machine keeps its one.
            await unitOfWork.MachinesRepository.DeleteRangeAsync(new List<string> { first.PhysicalAddress, second.PhysicalAddress });
            Assert.Equal(kept.PhysicalAddress, (await unitOfWork.MachinesRepository.GetByUserAsync(owner.Id)).Single().PhysicalAddress);
            Assert.Empty(await unitOfWork.MonitorsRepository.GetByMachineAsync(first.PhysicalAddress));
            Assert.Single(await unitOfWork.MonitorsRepository.GetByMachineAsync(kept.PhysicalAddress));
        }

        [Fact]
        public async Task UsersOfAnotherCompanyAreRefusedEveryObject()
        {
            var unitOfWork = Db.NewUnitOfWork();
            var owner = await Db.NewUserAsync(await Db.NewCompanyAsync());
            // The stranger belongs to a second company, so none of the owner's objects may reach
            // them.
            var stranger = await Db.NewUserAsync(await Db.NewCompanyAsync());
            var (machine, monitor) = await Db.NewMachineAsync(unitOfWork, owner.Id);
            int playlistId = await Db.NewPlaylistAsync(unitOfWork, owner);
            int tagId = await unitOfWork.MonitorTagRepository.CreateMonitorTagAsync(new MonitorTag { Title = "Tag", CreatorUserId = owner.Id });
            var category = await unitOfWork.DeviceCategoryRepository.AddAsync(new DeviceCategory { Name = Db.Unique("category") });
            // Sharing with all users stays inside the company: the stranger is still refused the
            // tag and the playlist below.
            await unitOfWork.MonitorTagRepository.ShareMonitorTagWithAllUsersAsync(tagId);
            await unitOfWork.PlaylistsRepository.SharePlaylistWithAllUsersAsync(playlistId);

            Assert.True(await unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(owner.Id, machine.PhysicalAddress));
            Assert.False(await unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(stranger.Id, machine.PhysicalAddress));
            // The sync and async access checks must agree.
            Assert.False(unitOfWork.MachinesRepository.CheckUserMachineAccess(stranger.Id, machine.PhysicalAddress));
            Assert.False(await unitOfWork.MonitorsRepository.CheckUserMonitorAccessAsync(stranger.Id, machine.PhysicalAddress, monitor.MonitorHandler));
            Assert.False(await unitOfWork.PlaylistsRepository.CheckUserPlaylistAccessAsync(stranger.Id, playlistId));
            Assert.False(await unitOfWork.MonitorTagRepository.DoesUserHavePermissionToMonitorTagAsync(tagId, stranger.Id));
            Assert.False(await unitOfWork.DeviceCategoryRepository.CheckUserDeviceCategoryAccessAsync(stranger.Id, category.Id));
            Assert.Empty(await unitOfWork.MachinesRepository.GetByUserAsync(stranger.Id));
            Assert.Empty(await unitOfWork.PlaylistsRepository.GetPlaylistsByUserAsync(stranger.Id));
        }

        [Fact]
        public async Task ANewPhysicalAddressCarriesTheMachinesMonitorsSharesAndSchedules()
        {
            var unitOfWork = Db.NewUnitOfWork();
            int companyId = await Db.NewCompanyAsync();
            var owner = await Db.NewUserAsync(companyId);
            var viewer = await Db.NewUserAsync(companyId);
            var (machine, monitor) = await Db.NewMachineAsync(unitOfWork, owner.Id);
            int playlistId = await Db.NewPlaylistAsync(unitOfWork, owner, machine.PhysicalAddress);
            // The viewer is in the owner's company and gets access through this monitor relation,
            // which must follow the address change.
            await unitOfWork.MonitorsRepository.AddUserMonitorRelationAsync(new UserMonitorRelation { UserId = viewer.Id, MachinePhysicalAddress = machine.PhysicalAddress, MonitorHandler = monitor.MonitorHandler });
            await unitOfWork.SchedulesRepository.AddAsync(new Schedule { MachinePhysicalAddress = machine.PhysicalAddress, MonitorHandler = monitor.MonitorHandler, PlaylistId = playlistId, AllDay = true, Monday = true });
            string newAddress = Db.NewMac();

            // The physical address keys the monitors, user relations, schedules and playlists. All
            // of them must move to the new address, and the old one must no longer be found.
            await unitOfWork.MachinesRepository.UpdatePhysicalAddressAsync(machine.PhysicalAddress, newAddress);

            Assert.Null(await unitOfWork.MachinesRepository.GetOneAsync(machine.PhysicalAddress));
            Assert.Equal(monitor.MonitorHandler, (await unitOfWork.MachinesRepository.GetOneAsync(newAddress)).Monitors.Single().MonitorHandler);
            Assert.True(await unitOfWork.MonitorsRepository.CheckUserMonitorAccessAsync(viewer.Id, newAddress, monitor.MonitorHandler));
            Assert.Single(await unitOfWork.SchedulesRepository.SelectByMonitorAsync(monitor.MonitorHandler, newAddress));
            Assert.Equal(playlistId, (await unitOfWork.PlaylistsRepository.GetPlaylistsByLocationAsync(newAddress)).Single().Id);
        }

        [Fact]
        public async Task BackupScriptRestoresAValueThatHoldsALineBreak()
        {
            // The description spans two lines. The script runner must not split the first INSERT
            // at the break inside its quoted value.
            string name = Db.Unique("category"), description = "first" + Environment.NewLine + "second";
            string script = Path.GetTempFileName();
            // One statement per line, as the backup export writes them.
            File.WriteAllText(script, $"INSERT INTO _DeviceCategories (Name, Description) VALUES ('{name}', '{description}')" + Environment.NewLine
                + $"INSERT INTO _DeviceCategories (Name, Description) VALUES ('{name}', 'third')");

            await new BackupsRepository().ExecuteSqlScriptAsync(script);
            File.Delete(script);

            using (var connection = new MySqlConnection(Db.ConnectionString))
            {
                // Ordering by Id returns the rows in insert order.
                Assert.Equal(new[] { description, "third" }, await connection.QueryAsync<string>("SELECT Description FROM _DeviceCategories WHERE Name = @name ORDER BY Id", new { name }));
            }
        }

        [Fact]
        public async Task TheGenericDeleteRefusesATableThatIsNotInTheSchema()
        {
            using (var connection = new MySqlConnection(Db.ConnectionString))
            {
                // The table name carries a backtick and a second statement. The procedure must
                // refuse any name not in the schema, with an "unknown table" error.
                var error = await Assert.ThrowsAsync<MySqlException>(() => connection.ExecuteAsync("usp_Delete_Generic",
                    new { Ids = "1", schema = "dbo", table = "_Machines` WHERE 1; DROP TABLE `_Files" }, commandType: CommandType.StoredProcedure));
                Assert.Contains("unknown table", error.Message);
            }
            // _Files can still be queried afterwards, so the DROP never ran.
            Assert.Empty(await Db.NewUnitOfWork().FilesRepository.GetFilesBySharedDirectoryAsync(Db.Unique("none")));
        }
    }
}

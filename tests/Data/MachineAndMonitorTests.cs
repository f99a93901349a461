using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zenlelin.Domain.Core.Entities;

namespace Backend.Tests.Data
{
    /// <summary>
    /// Each test builds its own company, users and machine. This keeps Single(), Empty and exact
    /// counts true when other tests share the same database.
    /// </summary>
    public class MachineAndMonitorTests
    {
        [Fact]
        public async Task MachinesAreRegisteredSharedAndFoundByOwnerCompanyAndSharing()
        {
            var unitOfWork = Db.NewUnitOfWork();
            var machines = unitOfWork.MachinesRepository;
            int companyId = await Db.NewCompanyAsync();
            var owner = await Db.NewUserAsync(companyId);
            var colleague = await Db.NewUserAsync(companyId);
            // The helper's machine already carries monitor "1", so after adding "2" the machine
            // has exactly the two handlers checked below.
            var (machine, _) = await Db.NewMachineAsync(unitOfWork, owner.Id);
            await Db.NewMonitorAsync(unitOfWork, machine, "2");

            var stored = await machines.GetOneAsync(machine.PhysicalAddress);
            Assert.Equal(machine.Title, stored.Title);
            // The handlers are sorted before comparing, so the check does not depend on the order
            // the monitors are read back in.
            Assert.Equal(new[] { "1", "2" }, stored.Monitors.Select(m => m.MonitorHandler).OrderBy(h => h));
            Assert.Contains(await machines.GetByCompanyAsync(companyId), m => m.PhysicalAddress == machine.PhysicalAddress);
            Assert.Contains(await machines.GetByUserAsync(owner.Id), m => m.PhysicalAddress == machine.PhysicalAddress);
            // Being in the owner's company gives the colleague no access. Access only comes from
            // the relation added further down.
            Assert.DoesNotContain(await machines.GetByUserAsync(colleague.Id), m => m.PhysicalAddress == machine.PhysicalAddress);

            await machines.UpdateTitleAsync(machine.PhysicalAddress, "Hall");
            await machines.UpdateIpAddressAsync(machine.PhysicalAddress, "10.0.0.7");
            Assert.Equal("Hall", machines.GetOne(machine.PhysicalAddress).Title);
            // The location name read back here is the machine title set just above.
            Assert.Equal("Hall", await machines.GetLocationNameByPhysicalAddressAsync(machine.PhysicalAddress));
            Assert.Equal("10.0.0.7", (await machines.GetMachineShortModelByPhysicalAddressAsync(machine.PhysicalAddress)).IpAddress);

            await machines.AddUserMachineRelationAsync(new UserMachineRelation { UserId = colleague.Id, MachinePhysicalAddress = machine.PhysicalAddress });
            Assert.True(await machines.CheckUserMachineAccessAsync(colleague.Id, machine.PhysicalAddress));
            Assert.Contains(await machines.GetByUserAsync(colleague.Id), m => m.PhysicalAddress == machine.PhysicalAddress);
            // The assignment is listed both by user and by machine address, and each side sees
            // exactly the one relation.
            Assert.Equal(machine.PhysicalAddress, (await machines.SelectUsersMachineAssignmentsByUserAsync(colleague.Id)).Single().MachinePhysicalAddress);
            Assert.Equal(colleague.Id, (await machines.SelectUsersMachineAssignmentsMonitorAsync(machine.PhysicalAddress)).Single().UserId);
            // The same procedure, called by the machine repository and by the monitor repository under another parameter name.
            Assert.Equal(new[] { owner.Id, colleague.Id }.OrderBy(id => id), machines.SelectUsersRelatedToMachine(machine.PhysicalAddress).OrderBy(id => id));
            // Unlike the machine repository's call above, this result holds only the shared user
            // and leaves the owner out.
            Assert.Equal(new[] { colleague.Id }, unitOfWork.MonitorsRepository.GetUsersRelatedToMachine(machine.PhysicalAddress));

            await machines.SetUserLocationAsync(colleague.Id, machine.PhysicalAddress);
            Assert.Equal(machine.PhysicalAddress, (await machines.GetUserLocationsAsync(colleague.Id)).Single().PhysicalAddress);
            // Setting the location makes the colleague the machine's last user. The owner does not
            // appear here.
            Assert.Equal(new[] { colleague.Id }, await machines.SelectLastMachineUser(machine.PhysicalAddress));

            await machines.RemoveUserMachineRelationAsync(new UserMachineRelation { UserId = colleague.Id, MachinePhysicalAddress = machine.PhysicalAddress });
            // Removing the relation takes back the access granted on the same key pair.
            Assert.False(await machines.CheckUserMachineAccessAsync(colleague.Id, machine.PhysicalAddress));
        }

        [Fact]
        public async Task MachinesOfAUserAreListedOwnedOrSharedAsAsked()
        {
            var unitOfWork = Db.NewUnitOfWork();
            int companyId = await Db.NewCompanyAsync();
            var owner = await Db.NewUserAsync(companyId);
            var colleague = await Db.NewUserAsync(companyId);
            var (shared, _) = await Db.NewMachineAsync(unitOfWork, owner.Id);
            var (own, _) = await Db.NewMachineAsync(unitOfWork, colleague.Id);
            await unitOfWork.MachinesRepository.AddUserMachineRelationAsync(new UserMachineRelation { UserId = colleague.Id, MachinePhysicalAddress = shared.PhysicalAddress });

            // The second argument selects machines the user owns and the third selects machines
            // shared with the user. Each flag alone yields exactly one machine.
            Assert.Equal(own.PhysicalAddress, (await unitOfWork.MachinesRepository.GetByUserAsync(colleague.Id, true, false)).Single().PhysicalAddress);
            Assert.Equal(shared.PhysicalAddress, (await unitOfWork.MachinesRepository.GetByUserAsync(colleague.Id, false, true)).Single().PhysicalAddress);
        }

        [Fact]
        public async Task MonitorsCarryTheirPlaylistSettingsAndUsers()
        {
            var unitOfWork = Db.NewUnitOfWork();
            var monitors = unitOfWork.MonitorsRepository;
            int companyId = await Db.NewCompanyAsync();
            var owner = await Db.NewUserAsync(companyId);
            var viewer = await Db.NewUserAsync(companyId);
            var (machine, monitor) = await Db.NewMachineAsync(unitOfWork, owner.Id);
            var second = await Db.NewMonitorAsync(unitOfWork, machine, "2");
            int playlistId = await Db.NewPlaylistAsync(unitOfWork, owner);
            // The folder path is unique, so the lookup by shared path below can expect a single
            // monitor.
            string folder = @"\\share\" + Db.Unique("folder");
            int itemId = await unitOfWork.PlaylistItemsRepository.AddAsync(new PlaylistItem { PlaylistId = playlistId, PlaylistItemType = 3, PlaylistItemTitle = "Folder" });
            await unitOfWork.PlaylistItemLinksRepository.AddAsync(new PlaylistItemLink { PlaylistItemId = itemId, Link = folder });

            // Argument order differs between methods. This call and DeleteAsync take the handler
            // first, while SetFullscreenAsync and the anonymous-handler calls take the address
            // first.
            await monitors.AssignPlaylistAsync(monitor.MonitorHandler, machine.PhysicalAddress, playlistId);
            await monitors.UpdateMonitorTitleAsync(monitor.MonitorHandler, machine.PhysicalAddress, "Entrance");
            var stored = await monitors.GetOneAsync(monitor.MonitorHandler, machine.PhysicalAddress);
            Assert.Equal("Entrance", stored.MonitorTitle);
            Assert.Equal(machine.Title, stored.Machine.Title);
            Assert.Equal(playlistId, stored.AssignedPlaylist.Id);
            Assert.Equal(itemId, stored.AssignedPlaylist.PlaylistItems.Single().Id);
            Assert.Equal(playlistId, await monitors.GetAssignedPlaylistIdAsync(monitor.MonitorHandler, machine.PhysicalAddress));
            // A monitor without a playlist gives null, not 0.
            Assert.Null(await monitors.GetAssignedPlaylistIdAsync(second.MonitorHandler, machine.PhysicalAddress));
            Assert.Equal(monitor.MonitorHandler, (await monitors.GetByAssignedPlaylistAsync(playlistId)).Single().MonitorHandler);
            // The monitor is found through the link of an item in its assigned playlist, not
            // through the playlist id.
            Assert.Equal(monitor.MonitorHandler, (await monitors.GetByAssignedSharedPlaylistPathAsync(folder)).Single().MonitorHandler);
            Assert.Equal(2, (await monitors.GetByMachineAsync(machine.PhysicalAddress)).Count());
            // Two monitors counted by company holds only because the company is fresh.
            Assert.Equal(2, (await monitors.GetByCompanyAsync(companyId)).Count());
            // These are compared without sorting, so the rows must come back in handler order.
            Assert.Equal(new[] { "1", "2" }, (await monitors.GetMonitorsByMachineAsync(new List<string> { machine.PhysicalAddress })).Select(r => r.MonitorHandler));
            Assert.Equal("Entrance", monitors.GetOne(monitor.MonitorHandler, machine.PhysicalAddress).MonitorTitle);

            await monitors.SetFullscreenAsync(machine.PhysicalAddress, second.MonitorHandler, true);
            Assert.Contains(await monitors.GetFullscreenAsync(), m => m.MachinePhysicalAddress == machine.PhysicalAddress && m.MonitorHandler == "2");
            // The fullscreen list spans all machines, so both checks filter on this machine's
            // address.
            Assert.DoesNotContain(monitors.GetFullscreen(), m => m.MachinePhysicalAddress == machine.PhysicalAddress && m.MonitorHandler == "1");

            // Monitors are matched by ScreenUniqueId, and the result is the number of rows
            // changed. An unknown id changes none and gives 0 without throwing.
            Assert.Equal(1, await monitors.AddActualMonitors(monitor.ScreenUniqueId, "1920", "0"));
            Assert.Equal(0, await monitors.AddActualMonitors(Db.Unique("unknown"), "0", "0"));
            Assert.Equal("1920", (await monitors.GetOneAsync(monitor.MonitorHandler, machine.PhysicalAddress)).BoundX);

            // Anonymous access starts off and can be switched on and back off for one handler.
            Assert.False(await monitors.IsAllowedAnonymousHandlerAsync(machine.PhysicalAddress, "1"));
            await monitors.SetAnonymousHandlerAsync(machine.PhysicalAddress, "1");
            Assert.True(await monitors.IsAllowedAnonymousHandlerAsync(machine.PhysicalAddress, "1"));
            await monitors.RemoveAnonymousHandlerAsync(machine.PhysicalAddress, "1");
            Assert.False(await monitors.IsAllowedAnonymousHandlerAsync(machine.PhysicalAddress, "1"));

            await monitors.AddUserMonitorRelationAsync(new UserMonitorRelation { UserId = viewer.Id, MachinePhysicalAddress = machine.PhysicalAddress, MonitorHandler = "2" });
            Assert.True(await monitors.CheckUserMonitorAccessAsync(viewer.Id, machine.PhysicalAddress, "2"));
            // A monitor relation grants that monitor only, not the other screen of the same
            // machine.
            Assert.False(await monitors.CheckUserMonitorAccessAsync(viewer.Id, machine.PhysicalAddress, "1"));
            Assert.Equal("2", (await monitors.GetByUserAsync(viewer.Id)).Single().MonitorHandler);
            Assert.Equal(viewer.Id, (await monitors.SelectUsersMonitorAssignmentsMonitorAsync(machine.PhysicalAddress, "2")).Single().UserId);
            Assert.Equal("2", (await monitors.SelectUsersMonitorAssignmentsByUserAsync(viewer.Id)).Single().MonitorHandler);
            // With both flags true the owner is included beside the viewer. The call below with
            // false returns only the viewer.
            Assert.Equal(new[] { owner.Id, viewer.Id }.OrderBy(id => id),
                monitors.SelectUsersRelatedToMonitorAndMachine(machine.PhysicalAddress, "2", true, true).OrderBy(id => id));
            Assert.Equal(new[] { viewer.Id }, await monitors.SelectUsersRelatedToMonitorAsync(machine.PhysicalAddress, "2", false));

            await monitors.DeleteAsync("2", machine.PhysicalAddress);
            Assert.Null(await monitors.GetOneAsync("2", machine.PhysicalAddress));
        }
    }
}

using System;
using System.Configuration;
using System.Data;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using MySqlConnector;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Xunit;
using Zenlelin.Web.Data;

namespace Backend.Tests.Data
{
    /// <summary>
    /// The real MariaDB database that .ci/run loads, reached as the programs reach it: the connection
    /// string named DefaultConnection, a UnitOfWork on it, and the Identity managers on ApplicationDbContext.
    /// Every test makes its own rows with fresh names, so the tests run in any order and again.
    /// </summary>
    internal static class Db
    {
        internal static string ConnectionString =>
            ConfigurationManager.ConnectionStrings[WebConstants.DataDefaultConnectionName].ConnectionString;

        internal static UnitOfWork NewUnitOfWork() => new UnitOfWork(ConnectionString);

        internal static UserManager<ApplicationUser> NewUserManager() =>
            new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(new ApplicationDbContext()));

        internal static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// A fresh 12-digit physical address, as the agents send them.
        /// </summary>
        internal static string NewMac() => Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();

        /// <summary>
        /// Companies are created by the installer's procedure; no repository writes them.
        /// </summary>
        internal static async Task<int> NewCompanyAsync()
        {
            using (var connection = new MySqlConnection(ConnectionString))
            {
                return await connection.QuerySingleAsync<int>("usp_Create_Company", new { CompanyName = Unique("company") },
                    commandType: CommandType.StoredProcedure);
            }
        }

        internal static async Task<ApplicationUser> NewUserAsync(int companyId, params string[] roles)
        {
            var userManager = NewUserManager();
            var user = new ApplicationUser
            {
                UserName = Unique("user"),
                Email = Unique("mail") + "@example.org",
                CompanyId = companyId,
                DateRegistered = DateTime.UtcNow,
                LastPasswordUpdateDate = DateTime.UtcNow,
                LastLoginDate = DateTime.UtcNow
            };
            var result = await userManager.CreateAsync(user, "Secret-123");
            Assert.True(result.Succeeded, string.Join("; ", result.Errors));
            if (roles.Length > 0)
            {
                Assert.True((await userManager.AddToRolesAsync(user.Id, roles)).Succeeded);
            }
            return user;
        }

        /// <summary>
        /// A machine of the owner with one monitor, registered as the agent registers them.
        /// </summary>
        internal static async Task<(Machine Machine, Monitor Monitor)> NewMachineAsync(UnitOfWork unitOfWork, string ownerId, string monitorHandler = "1")
        {
            var machine = new Machine { PhysicalAddress = NewMac(), Title = Unique("machine"), Version = "1.0", UserId = ownerId, HostName = "host" };
            await unitOfWork.MachinesRepository.RefreshAsync(machine);
            var monitor = await NewMonitorAsync(unitOfWork, machine, monitorHandler);
            return (machine, monitor);
        }

        internal static async Task<Monitor> NewMonitorAsync(UnitOfWork unitOfWork, Machine machine, string monitorHandler)
        {
            var monitor = new Monitor
            {
                MonitorHandler = monitorHandler,
                MachinePhysicalAddress = machine.PhysicalAddress,
                MonitorTitle = "Screen " + monitorHandler,
                ScreenUniqueId = Unique("screen")
            };
            await unitOfWork.MonitorsRepository.RefreshAsync(machine, monitor);
            return monitor;
        }

        internal static async Task<int> NewPlaylistAsync(UnitOfWork unitOfWork, ApplicationUser owner, string machineAddress = null)
        {
            return await unitOfWork.PlaylistsRepository.AddAsync(new Playlist
            {
                PlaylistTitle = Unique("playlist"),
                IsActive = true,
                UserId = owner.Id,
                CompanyId = owner.CompanyId,
                MachinePhysicalAddress = machineAddress
            });
        }
    }
}

/*
 * Reads and writes monitor records through SQL Server stored procedures called with Dapper, each
 * monitor identified by the pair of its machine's physical address and its monitor handler. Most
 * reads that return full monitors build a DynamicParameters set and pass it to selectMonitors. It
 * runs a seven-type multi-mapped query and folds the flat rows into one Monitor per address and
 * handler, with its machine, assigned playlist, playlist items and their launchers attached. Other
 * calls go through DbManager helpers, or open their own SqlConnection for boolean and string
 * results. The methods here keep no state between calls: each builds its own parameters and, where
 * needed, its own connection.
 */
using Dapper;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Web.Data.Helpers;
using Zenlelin.Web.Data.Repositories.Base;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace Zenlelin.Infrastructure.Data.Repositories
{
    public class MonitorRepository : GenericRepository<Monitor>, IMonitorRepository
    {
        /// <summary>
        /// The connection string is handed to the base class, while the methods below open their
        /// connections from DbManager.ConnectionString.
        /// </summary>
        public MonitorRepository(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Runs spName, usp_Select_Monitors by default, with whatever parameters the caller built,
        /// and returns the distinct monitors assembled from all rows. Every procedure passed here
        /// must return columns in the order the splitOn list expects.
        /// </summary>
        private async Task<IEnumerable<Monitor>> selectMonitors(DynamicParameters paramss, string spName = "usp_Select_Monitors")
        {
            // The connection is disposed when the using block ends, after the query has run and
            // every row has been folded into lookup.
            using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // Holds one Monitor per machine address and handler, so rows repeated by the
                // playlist, item and path joins all land on the same object.
                var lookup = new Dictionary<string, Monitor>();
                // Each row maps to seven objects, and the splitOn names mark, in order, the
                // columns where each next object starts. The sequence QueryAsync returns is
                // ignored; the result is read from lookup.
                await Connection.QueryAsync<Monitor, Machine, Playlist, PlaylistItem, File, Launcher, LauncherPath, Monitor>(
                    spName,
                    (mo, ma, p, i, f, la, pth) =>
                    {
                        // A monitor with address 00-1A-2B and handler 7 gets the key "00-1A-2B:7";
                        // the colon keeps the two parts apart.
                        string key = mo.MachinePhysicalAddress + ":" + mo.MonitorHandler;
                        Monitor monitor;
                        if (!lookup.TryGetValue(key, out monitor))
                        {
                            // Only the first row's monitor object is kept for a key. Monitor
                            // objects from later rows with the same key are dropped, so monitor
                            // columns come from that first row.
                            lookup.Add(key, monitor = mo);
                        }

                        // Every row that carries a machine replaces the one set before; rows
                        // without one leave it in place.
                        if (ma != null)
                            monitor.Machine = ma;

                        // The playlist is taken from the first row that has one. Later playlist
                        // objects are dropped, but their items still go into this kept playlist.
                        if (monitor.AssignedPlaylist == null)
                            monitor.AssignedPlaylist = p;

                        // The item list is created once per playlist, so items from later rows are
                        // added to it rather than replacing it.
                        if (monitor.AssignedPlaylist != null && monitor.AssignedPlaylist.PlaylistItems == null)
                            monitor.AssignedPlaylist.PlaylistItems = new List<PlaylistItem>();

                        // Each row with a non-null item adds that row's item object to the
                        // monitor's playlist.
                        if (i != null)
                        {
                            monitor.AssignedPlaylist.PlaylistItems.Add(i);
                        }

                        // The launcher belongs to this row's item, and it gets a new, empty path
                        // list.
                        if (la != null)
                        {
                            i.Launcher = la;
                            i.Launcher.Paths = new List<LauncherPath>();
                        }

                        // The path is added to the launcher of this row's item, the object filled
                        // just above.
                        if (pth != null)
                        {
                            i.Launcher.Paths.Add(pth);
                        }

                        // The returned value only feeds the ignored QueryAsync result; lookup
                        // holds the assembled monitors.
                        return monitor;
                    },
                    paramss, commandType: CommandType.StoredProcedure,
                    splitOn: "MonitorHandler,PhysicalAddress,Id,Id,Id,Id,Id");
                // With no rows the lookup stays empty, and an empty collection is returned.
                return lookup.Values;
            }
        }

        /// <summary>
        /// Both flags default to true, returning screens the user owns together with those shared
        /// with the user; passing false for either leaves that group out. The full model is read
        /// whatever isShortModel says.
        /// </summary>
        public async Task<IEnumerable<Monitor>> GetByUserAsync(
            string UserId,
            bool selectOwned = true,
            bool selectShared = true,
            bool isShortModel = false)
        {
            DynamicParameters param = new DynamicParameters();
            param.Add("@UserId", UserId);
            param.Add("@UserOwnedEnabled", selectOwned);
            param.Add("@UserSharedEnabled", selectShared);
            // Uses the default procedure through selectMonitors, so each monitor comes back with
            // machine, playlist and launcher data.
            return await selectMonitors(param);
        }

        public async Task<IEnumerable<Monitor>> GetByMachineAsync(string macAddress)
        {
            DynamicParameters param = new DynamicParameters();
            param.Add("@MachineMacAddress", macAddress);
            // Returns the monitors of the one machine address, assembled by selectMonitors.
            return await selectMonitors(param);
        }

        public IEnumerable<string> GetByMachineUser(string macAddress)
        {
            DynamicParameters param = new DynamicParameters();
            param.Add("@MachineMacAddress", macAddress);
            using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // ToList reads all rows while the connection is still open; the strings are the
                // procedure's single result column.
                return Connection.Query<string>(
                    "usp_Select_Monitors_By_User",
                    param, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public async Task<IEnumerable<Monitor>> GetByAssignedPlaylistAsync(int playlistId)
        {
            var param = new DynamicParameters();
            param.Add("@IdAssignedPlaylist", playlistId);
            // Gives every monitor with this playlist assigned, each with its machine and playlist
            // data filled in.
            return await selectMonitors(param);
        }

        public async Task<Monitor> GetOneAsync(string MonitorHandler, string MacAddress)
        {
            var param = new DynamicParameters();
            param.Add("@MonitorHandler", MonitorHandler);
            param.Add("@MachineMacAddress", MacAddress);
            var result = await selectMonitors(param);
            // Null when no monitor matches; if several came back, the first from the lookup's
            // values is taken.
            return result.FirstOrDefault();
        }

        /// <summary>
        /// The spelling of MacAddresss is kept as the parameter name.
        /// </summary>
        public async Task AssignPlaylistAsync(string MonitorHandler, string MacAddresss, int? IdPlaylist)
        {
            var param = new DynamicParameters();
            param.Add("@MonitorHandler", MonitorHandler);
            param.Add("@MachinePhysicalAddress", MacAddresss);
            // A null IdPlaylist is sent to the procedure as a database null.
            param.Add("@IdPlaylist", IdPlaylist);
            await DbManager.DataExecAsync("update_Monitor_assigned_playlist", param);
        }

        public async Task DeleteAsync(string handler, string mac)
        {
            DynamicParameters param = new DynamicParameters();
            param.Add("@MonitorHandler", handler);
            param.Add("@MachinePhysicalAddress", mac);
            // Identifies the monitor by handler and machine address, the same pair selectMonitors
            // uses as its key.
            await DbManager.DataExecAsync("delete_Monitor", param);
        }

        /// <summary>
        /// Sends monitor and machine fields together in one procedure call. Both arguments are read
        /// without a null check, so a null machine or entity throws before the database is reached.
        /// Returns the value DbManager.DataInsertAsync gives back.
        /// </summary>
        public async new Task<int> RefreshAsync(
            Machine machine,
            Monitor entity)
        {
            var param = new DynamicParameters();
            param.Add("@MonitorHandler", entity.MonitorHandler);
            param.Add("@MachinePhysicalAddress", entity.MachinePhysicalAddress);
            param.Add("@MonitorTitle", entity.MonitorTitle);
            param.Add("@StartOptions", entity.StartOptions);
            param.Add("@ScreenUniqueId", entity.ScreenUniqueId);
            param.Add("@IdAssignedPlaylist", entity.IdAssignedPlaylist);
            param.Add("@UserId", machine.UserId);
            param.Add("@Title", machine.Title);
            param.Add("@IsPrimary", entity.IsPrimary);
            param.Add("@Version", machine.Version);
            param.Add("@ShowPrimaryScreen", machine.ShowPrimaryScreen);
            return await DbManager.DataInsertAsync("refresh_Monitor_and_Machine", param);
        }

        public async Task UpdateMonitorTitleAsync(string MonitorHandler,
            string MacAddresss,
            string Title)
        {
            var param = new DynamicParameters();
            param.Add("@MonitorHandler", MonitorHandler);
            param.Add("@MachinePhysicalAddress", MacAddresss);
            param.Add("@MonitorTitle", Title);
            // Goes through DataUpdateAsync, where most other writes in this class use
            // DataExecAsync.
            await DbManager.DataUpdateAsync("update_Monitor_title", param);
        }

        public async Task UpdateMonitorStartOptionsAsync(string MonitorHandler,
            string MacAddresss,
            StartOptions StartOptions)
        {
            var param = new DynamicParameters();
            param.Add("@MonitorHandler", MonitorHandler);
            param.Add("@MachinePhysicalAddress", MacAddresss);
            // Dapper passes the StartOptions enum as its underlying integer value.
            param.Add("@StartOptions", StartOptions);
            await DbManager.DataExecAsync("update_Monitor_startOptions", param);
        }

        public async Task<bool> CheckIfUserAllowedToChangeScreen(string userId, string MonitorHandler, string MacAddress)
        {
            var param = new DynamicParameters();
            param.Add("@UserId", userId);
            param.Add("@MachinePhysicalAddress", MacAddress);
            using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // The procedure receives the user id and machine address. The answer is the first
                // column of the first row, and QueryFirstAsync throws if the procedure returns no
                // row.
                return await Connection.QueryFirstAsync<bool>(
                    "usp_Check_User_for_Machine_Permission",
                    param, commandType: CommandType.StoredProcedure);
            }
        }

        public List<string> GetUsersRelatedToMachine(string mac,bool includeOwner=false)
        {
            DynamicParameters param = new DynamicParameters();
            param.Add("@MachineMacAddress", mac);
            param.Add("@IncludeOwner", includeOwner);
            using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // The list is built inside the using block, so every name has been read before the
                // connection closes.
                return Connection.Query<string>(
                    "usp_Select_Users_RelatedToMachine",
                    param, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public async Task<List<string>> GetUsersRelatedToMachineAsync(string mac, bool includeOwner = false)
        {
            var param = new DynamicParameters();
            param.Add("@MachineMacAddress", mac);
            param.Add("@IncludeOwner", includeOwner);
            using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // Same procedure and parameters as GetUsersRelatedToMachine, awaited and copied
                // into a list before the connection is disposed.
                return (await Connection.QueryAsync<string>(
                    "usp_Select_Users_RelatedToMachine",
                    param, commandType: CommandType.StoredProcedure)).ToList();
            }
        }

        public IEnumerable<string> SelectUsersRelatedToMonitor(string macaddress, string MonitorHandler, bool includeOwner = true)
        {
            DynamicParameters param = new DynamicParameters();
            param.Add("@MachineMacAddress", macaddress);
            param.Add("@MonitorHandler", MonitorHandler);
            param.Add("@IncludeOwner", includeOwner);
            using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // Dapper buffers results by default, so every row has been read before the
                // connection is disposed.
                return Connection.Query<string>(
                    "usp_Select_Users_RelatedToMonitor",
                    param, commandType: CommandType.StoredProcedure);
            }
        }

        public async Task<IEnumerable<UserMonitorRelation>> SelectUsersMonitorAssignmentsByUserAsync(string uid)
        {
            var param = new DynamicParameters();
            param.Add("@UserId", uid);
            // Returns every user-to-monitor relation that the procedure finds for this user id.
            return await DbManager.DataQueryAsync<UserMonitorRelation>(
                "usp_Relation_Select_UserMonitors", param);
        }

        public async Task<IEnumerable<UserMonitorRelation>> SelectUsersMonitorAssignmentsMonitorAsync(
            String mac,
            string mh)
        {
            var param = new DynamicParameters();
            param.Add("@MachineMacAddress", mac);
            param.Add("@MonitorHandle", mh);
            // The same procedure as the by-user query, called here with a machine address and
            // handle instead of a user id.
            return await DbManager.DataQueryAsync<UserMonitorRelation>(
                "usp_Relation_Select_UserMonitors", param);
        }

        public async Task AddUserMonitorRelationsAsync(List<UserMonitorRelation> relationsToAdd)
        {
            // Makes one procedure call per relation, in list order, each awaited before the next.
            // An empty list makes no calls, and a failure stops the loop with the earlier
            // relations already sent.
            foreach (var relation in relationsToAdd)
            {
                var param = new DynamicParameters();
                param.Add("@UserId", relation.UserId);
                param.Add("@MachinePhysicalAddress", relation.MachinePhysicalAddress);
                param.Add("@MonitorHandler", relation.MonitorHandler);
                await DbManager.DataExecAsync("usp_Relation_Set_UserMonitors", param);
            }
        }

        public async Task RemoveUserMonitorRelationsAsync(List<UserMonitorRelation> relationsToRemove)
        {
            // Removes one relation per call in list order; as with adding, an exception leaves the
            // earlier removals already sent.
            foreach (var relation in relationsToRemove)
            {
                var param = new DynamicParameters();
                param.Add("@UserId", relation.UserId);
                param.Add("@MachinePhysicalAddress", relation.MachinePhysicalAddress);
                param.Add("@MonitorHandler", relation.MonitorHandler);
                await DbManager.DataExecAsync("usp_Relation_Remove_UserMonitor", param);
            }
        }

        public async Task<bool> CheckUserMonitorAccessAsync(string userId, string MacAddress, string MonitorHandler)
        {
            var param = new DynamicParameters();
            param.Add("@UserId", userId);
            param.Add("@MachinePhysicalAddress", MacAddress);
            param.Add("@MonitorHandler", MonitorHandler);
            using (SqlConnection Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // Checks access for one monitor, not the whole machine; it throws if the procedure
                // returns no row rather than returning false.
                return await Connection.QueryFirstAsync<bool>(
                    "usp_Check_User_for_Monitor_Permission",
                    param, commandType: CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// The monitors of every machine of the company.
        /// </summary>
        public async Task<IEnumerable<Monitor>> GetByCompanyAsync(int companyId)
        {
            var param = new DynamicParameters();
            param.Add("@CompanyId", companyId);
            // Uses the same row folding as the other full reads, so this procedure must return
            // columns in the layout selectMonitors splits on.
            return await selectMonitors(param, "usp_Select_Monitors_By_Company");
        }

        /// <summary>
        /// The monitors whose assigned playlist plays files from the shared directory.
        /// </summary>
        public async Task<IEnumerable<Monitor>> GetByAssignedSharedPlaylistPathAsync(string directoryPath)
        {
            var param = new DynamicParameters();
            param.Add("@SharedDirectoryPath", directoryPath);
            // Monitors are returned fully assembled, with the playlist items and launchers that
            // selectMonitors attaches.
            return await selectMonitors(param, "usp_Select_Monitors_By_Shared_Playlist_Path");
        }

        public async Task<IEnumerable<Monitor>> GetFullscreenAsync()
        {
            // The procedure takes no filter, so an empty parameter set is passed.
            return await selectMonitors(new DynamicParameters(), "usp_Select_Fullscreen_Monitors");
        }

        /// <summary>
        /// Monitor columns only, without the machine and playlist that GetFullscreenAsync adds.
        /// </summary>
        public IEnumerable<Monitor> GetFullscreen()
        {
            // Same procedure as GetFullscreenAsync but mapped straight to Monitor, with no
            // parameters passed.
            return DbManager.DataQuery<Monitor>("usp_Select_Fullscreen_Monitors");
        }

        /// <summary>
        /// Monitor columns only; null when no monitor matches the handler and address.
        /// </summary>
        public Monitor GetOne(string MonitorHandler, string MacAddress)
        {
            var param = new DynamicParameters();
            // Every parameter of usp_Select_Monitors is passed explicitly, with user id and
            // playlist id set to null and both ownership flags set to true.
            param.Add("@UserId", null);
            param.Add("@UserOwnedEnabled", true);
            param.Add("@UserSharedEnabled", true);
            param.Add("@MachineMacAddress", MacAddress);
            param.Add("@IdAssignedPlaylist", null);
            param.Add("@MonitorHandler", MonitorHandler);
            // Each row maps only onto Monitor, so repeated rows are not merged; the first row is
            // taken.
            return DbManager.DataQuery<Monitor>("usp_Select_Monitors", param).FirstOrDefault();
        }

        /// <summary>
        /// One row per monitor of the machines given; all the addresses go in one call, joined
        /// into one string.
        /// </summary>
        public async Task<IEnumerable<MachineMonitorsRelation>> GetMonitorsByMachineAsync(IList<string> machineAddresses)
        {
            var param = new DynamicParameters();
            // ParametersPreprocess.JoinIds turns the address list into the single string value the
            // procedure receives.
            param.Add("@MachineAddresses", ParametersPreprocess.JoinIds(machineAddresses));
            return await DbManager.DataQueryAsync<MachineMonitorsRelation>("usp_Select_Monitors_By_Machines", param);
        }

        /// <summary>
        /// Null when the monitor has no playlist assigned.
        /// </summary>
        public async Task<int?> GetAssignedPlaylistIdAsync(string MonitorHandler, string MacAddress)
        {
            var param = new DynamicParameters();
            param.Add("@MonitorHandler", MonitorHandler);
            param.Add("@MachinePhysicalAddress", MacAddress);
            // The nullable type lets a missing assignment come back as null instead of zero.
            return await DbManager.DataSingleAsync<int?>("usp_Select_Monitor_AssignedPlaylistId", param);
        }

        /// <summary>
        /// Records the position of a monitor the agent reports; returns what the procedure
        /// returns for it.
        /// </summary>
        public async Task<int> AddActualMonitors(string monitorUniqueKey, string boundX, string boundY)
        {
            var param = new DynamicParameters();
            param.Add("@MonitorUniqueKey", monitorUniqueKey);
            // Both bounds are passed as strings, as received.
            param.Add("@BoundX", boundX);
            param.Add("@BoundY", boundY);
            return await DbManager.DataInsertAsync("usp_Set_Actual_Monitor", param);
        }

        public async Task SetFullscreenAsync(string macAddress, string MonitorHandler, bool isFullscreen)
        {
            var param = new DynamicParameters();
            param.Add("@MachinePhysicalAddress", macAddress);
            param.Add("@MonitorHandler", MonitorHandler);
            // The flag is stored for the monitor identified by machine address and handler.
            param.Add("@IsFullscreen", isFullscreen);
            await DbManager.DataExecAsync("usp_Set_Monitor_Fullscreen", param);
        }

        /// <summary>
        /// True when the monitor may be watched without signing in.
        /// </summary>
        public async Task<bool> IsAllowedAnonymousHandlerAsync(string macAddress, string MonitorHandler)
        {
            // The parameters come from AnonymousHandlerParameters, as they do for setting and
            // removing the handler below.
            return await DbManager.DataSingleAsync<bool>("usp_Check_Monitor_Anonymous_Handler", AnonymousHandlerParameters(macAddress, MonitorHandler));
        }

        public async Task SetAnonymousHandlerAsync(string macAddress, string MonitorHandler)
        {
            // Uses the same address and handler parameters as the check and removal methods.
            await DbManager.DataExecAsync("usp_Set_Monitor_Anonymous_Handler", AnonymousHandlerParameters(macAddress, MonitorHandler));
        }

        public async Task RemoveAnonymousHandlerAsync(string macAddress, string MonitorHandler)
        {
            await DbManager.DataExecAsync("usp_Remove_Monitor_Anonymous_Handler", AnonymousHandlerParameters(macAddress, MonitorHandler));
        }

        public async Task<IEnumerable<string>> SelectUsersRelatedToMonitorAsync(string macaddress, string MonitorHandler, bool includeOwner = true)
        {
            var param = new DynamicParameters();
            param.Add("@MachineMacAddress", macaddress);
            param.Add("@MonitorHandler", MonitorHandler);
            param.Add("@IncludeOwner", includeOwner);
            // The asynchronous counterpart of SelectUsersRelatedToMonitor, going through DbManager
            // instead of a connection opened here.
            return await DbManager.DataQueryAsync<string>("usp_Select_Users_RelatedToMonitor", param);
        }

        /// <summary>
        /// Users of the monitor together with the users of its machine; includeMachineUsers false
        /// leaves the machine's users out.
        /// </summary>
        public IEnumerable<string> SelectUsersRelatedToMonitorAndMachine(string macaddress, string MonitorHandler, bool includeOwner, bool includeMachineUsers)
        {
            var param = new DynamicParameters();
            param.Add("@MachinePhysicalAddress", macaddress);
            param.Add("@MonitorHandler", MonitorHandler);
            param.Add("@IncludeOwner", includeOwner);
            param.Add("@IncludeMachineUsers", includeMachineUsers);
            // Both flags are passed straight through, so the procedure decides which groups of
            // users appear in the result.
            return DbManager.DataQuery<string>("usp_Select_Users_RelatedToMonitorAndMachine", param);
        }

        public async Task AddUserMonitorRelationAsync(UserMonitorRelation relationToAdd)
        {
            // Wraps the one relation in a list so it follows the same per-relation procedure call
            // as the bulk method.
            await AddUserMonitorRelationsAsync(new List<UserMonitorRelation> { relationToAdd });
        }

        public async Task RemoveUserMonitorRelationAsync(UserMonitorRelation relationToRemove)
        {
            // Delegates to the bulk removal with a one-element list.
            await RemoveUserMonitorRelationsAsync(new List<UserMonitorRelation> { relationToRemove });
        }

        /// <summary>
        /// Builds a fresh parameter set on each call for the three anonymous-handler procedures,
        /// which all take the machine address and monitor handler.
        /// </summary>
        private static DynamicParameters AnonymousHandlerParameters(string macAddress, string MonitorHandler)
        {
            var param = new DynamicParameters();
            param.Add("@MachinePhysicalAddress", macAddress);
            param.Add("@MonitorHandler", MonitorHandler);
            return param;
        }
    }
}

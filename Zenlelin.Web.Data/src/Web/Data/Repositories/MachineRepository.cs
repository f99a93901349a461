/*
 * Reads and writes machine records, their monitors and their links to users by calling named
 * stored procedures through Dapper. Each method builds a parameter set whose names must match the
 * procedure's parameters. Reads that need monitors go through selectMachinesAsync, which folds the
 * one-row-per-monitor result back into one Machine per physical address. Other reads map rows
 * straight to Machine, string or bool, and leave monitor lists unfilled. Every call either goes
 * through the DbManager helpers or opens a SqlConnection for that call alone, so no connection is
 * shared between methods.
 */
using AutoMapper;
using Dapper;
using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Infrastructure.Interfaces.Repositories;
using Zenlelin.Web.Data.Repositories.Base;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Zenlelin.Web.Data.Repositories
{
    public class MachineRepository : GenericRepository<Machine>, IMachineRepository
    {
        public MachineRepository(string connectionString) : base(connectionString)
        {
        }

        /// <summary>
        /// Sends all addresses in a single call, joined into one string, instead of one delete per
        /// machine; an empty list still makes the call, with an empty string.
        /// </summary>
        public async Task DeleteRangeAsync(IList<string> physicalAddresses)
        {
            using (var connection = new SqlConnection(DbManager.ConnectionString))
            {
                connection.Open();

                using (DataTable addressesTable = new DataTable())
                {
                    DataColumn column;

                    #region Initialize Data Tables
                    // Create new DataColumn, set DataType, ColumnName, and add to DataTable.    
                    column = new DataColumn("Address", typeof(System.String));

                    // Add the Column to the DataColumnCollection.
                    addressesTable.Columns.Add(column);
                    #endregion

                    // The rows keep the order of the input list. The parameter sent to the
                    // procedure is built from physicalAddresses itself, not from this table.
                    foreach (var address in physicalAddresses)
                    {
                        addressesTable.Rows.Add(address);
                    }

                    var paramss = new DynamicParameters();

                    // MySqlConnector cannot send a table-valued parameter, so the addresses go
                    // joined with DataConstants.DatabaseDelimiter.
                    paramss.Add("@MachineAddresses", Helpers.ParametersPreprocess.JoinIds(physicalAddresses));

                    // The result of QueryAsync is thrown away; the call only runs the procedure.
                    await connection.QueryAsync<MachineMonitorsRelation>(sql: "usp_Delete_Range_Machines", param: paramss, commandType: CommandType.StoredProcedure);
                }
            }
        }

        /// <summary>
        /// The two flags pick which machines the procedure returns for the user, owned ones and
        /// shared ones. The rows then go through the monitor-merging path, so each Machine comes
        /// back with its Monitors list filled.
        /// </summary>
        public async Task<IEnumerable<Machine>> GetByUserAsync(string UserId, bool selectOwned = true, bool selectShared = true)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", UserId);
            paramss.Add("@UserSharedEnabled", selectShared);
            paramss.Add("@UserOwnedEnabled", selectOwned);

            return await selectMachinesAsync(paramss);
        }

        public async Task<IEnumerable<Machine>> GetMachinesByLastUserAsync(string UserId, int companyId, bool selectOwned = true, bool selectShared = true)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@CompanyId", companyId);
            paramss.Add("@UserId", UserId);
            paramss.Add("@UserSharedEnabled", selectShared);
            paramss.Add("@UserOwnedEnabled", selectOwned);

            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // buffered: true reads every row into memory before returning, which is what lets
                // the sequence be returned from inside the using block after the connection is
                // disposed. Rows map straight to Machine, so Monitors is not filled here.
                return Connection.Query<Machine>(sql: "usp_Select_Machines_By_Login_User", param: paramss, buffered: true, commandType: CommandType.StoredProcedure);
            }
        }

        public async Task<IEnumerable<Machine>> GetByCompanyAsync(int id)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@CompanyId", id);

            return await selectMachinesAsync(paramss);
        }

        public async Task<Machine> GetOneAsync(string physicalAddress)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@PhysicalAddress", physicalAddress);

            // Returns null when no machine has this address. Otherwise it returns the single
            // merged Machine, with all of its monitors attached.
            return (await selectMachinesAsync(paramss)).FirstOrDefault();
        }

        public Machine GetOne(string physicalAddress)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@PhysicalAddress", physicalAddress);

            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // Uses the same procedure as GetOneAsync but without multi-mapping. If the machine
                // has several monitors, it comes back as several rows, and FirstOrDefault keeps
                // only the first one. Monitors is left unfilled.
                return Connection.Query<Machine>(sql: "usp_Select_Machines", param: paramss, buffered: true, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        public async Task<int> RefreshAsync(Machine entity)
        {
            var paramss = new DynamicParameters();

            // Every public property of Machine becomes an input parameter named "@" plus the
            // property name, unless it carries DatabaseIgnore. Adding a property to Machine
            // therefore adds a parameter to refresh_Machine. The procedure must accept that
            // parameter, or the property must be marked DatabaseIgnore.
            foreach (var col in typeof(Machine).GetProperties().Where(pi => !pi.GetCustomAttributes(typeof(DatabaseIgnore), false).Any()))
            {
                paramss.Add("@" + col.Name, col.GetValue(entity, null), direction: ParameterDirection.Input);
            };
            return await DbManager.DataInsertAsync("refresh_Machine", paramss);
        }

        public async Task UpdateRotationModeAsync(string physicalAddress, ScreenRotationMode rotationMode)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@PhysicalAddress", physicalAddress);
            // Dapper sends an enum parameter as its underlying integer value, not as its name.
            paramss.Add("@RotationMode", rotationMode);


            await DbManager.DataExecAsync("usp_Update_MachineRotationMode", paramss);
        }

        public async Task DeleteAsync(string physicalAddress)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@PhysicalAddress", physicalAddress);

            await DbManager.DataExecAsync("delete_Machine", paramss);
        }
        public async Task UpdateUserAsync(string physicalAddress, string UserId)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@PhysicalAddress", physicalAddress);
            paramss.Add("@UserId", UserId);

            await DbManager.DataExecAsync("update_Machine_user", paramss);
        }
        public async Task UpdateTitleAsync(string physicalAddress, string title)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@PhysicalAddress", physicalAddress);
            paramss.Add("@Title", title);

            await DbManager.DataExecAsync("update_Machine_title", paramss);
        }
        public async Task UpdateShowPrimaryAsync(string physicalAddress, bool showPrimary)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@PhysicalAddress", physicalAddress);
            paramss.Add("@ShowPrimaryScreen", showPrimary);

            await DbManager.DataExecAsync("update_Machine_showPrimary", paramss);
        }

        public async Task<bool> CheckUserMachineAccessAsync(string userId, string PhysicalAddress)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@UserId", userId);
            paramss.Add("@MachinePhysicalAddress", PhysicalAddress);

            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // QueryFirstAsync throws when the procedure returns no rows, so a missing row is
                // not read as false. Only the first column of the first row is used.
                return await Connection.QueryFirstAsync<bool>("usp_Check_User_for_Machine_Permission", paramss, commandType: CommandType.StoredProcedure);
            }
        }

        public bool CheckUserMachineAccess(string userId, string PhysicalAddress)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@UserId", userId);
            paramss.Add("@MachinePhysicalAddress", PhysicalAddress);

            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {

                // Same check as CheckUserMachineAccessAsync, but it blocks. It also throws if the
                // procedure returns no rows.
                return Connection.QueryFirst<bool>("usp_Check_User_for_Machine_Permission", paramss, commandType: CommandType.StoredProcedure);
            }
        }

        public async Task SetUserLocationAsync(string userId, string physicalAddress)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@UserId", userId);
            paramss.Add("@MachinePhysicalAddress", physicalAddress);

            await DbManager.DataExecAsync("usp_Set_User_Location", paramss);
        }

        public async Task DeleteUserLocationAsync(string userId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", userId);

            await DbManager.DataExecAsync("delete_User_location", paramss);
        }

        public async Task<IEnumerable<Machine>> GetUserLocationsAsync(string UserId)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", UserId);

            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // The rows are buffered before the connection is disposed. Each row maps straight
                // to Machine without monitors.
                return Connection.Query<Machine>(sql: "usp_Select_User_Location", param: paramss, buffered: true, commandType: CommandType.StoredProcedure);
            }
        }

        public async Task<IEnumerable<string>> SelectLastMachineUser(string physicalAddress)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@MachinePhysicalAddress", physicalAddress);

            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // Can return several user ids for one machine, in the order the procedure gives
                // them.
                return Connection.Query<string>(sql: "usp_Select_Last_Machine_User", param: paramss, buffered: true, commandType: CommandType.StoredProcedure);
            }
        }

        private async Task<IEnumerable<Machine>> selectMachinesAsync(DynamicParameters paramss)
        {
            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {
                // Maps each physical address to the one Machine instance that collects the
                // monitors from all of that machine's rows. A null PhysicalAddress in a row would
                // make Dictionary throw.
                var lookup = new Dictionary<string, Machine>();

                // Dapper splits each row into a Machine part and a Monitor part at the columns
                // named in splitOn, then calls this lambda once per row. For example, rows (A,
                // M1), (A, M2), (B, no monitor) give two machines: A with monitors [M1, M2], and B
                // with an empty list.
                await Connection.QueryAsync<Machine, Monitor, Machine>("usp_Select_Machines", (ma, mo) =>
                {
                    Machine maEntry;

                    // Later rows for an address that was already seen reuse the first Machine
                    // object. Their own Machine part is dropped, and only the monitor is kept.
                    if (!lookup.TryGetValue(ma.PhysicalAddress, out maEntry))
                    {
                        lookup.Add(ma.PhysicalAddress, maEntry = ma);
                    }

                    // The list is created on first use. A machine whose rows have no monitor still
                    // ends up with an empty list rather than null.
                    if (maEntry.Monitors == null)
                        maEntry.Monitors = new List<Monitor>();

                    // A row with no monitor gives a null mo. Skipping it keeps null entries out of
                    // the list.
                    if (mo != null)
                        maEntry.Monitors.Add(mo);

                    return maEntry;

                }, param: paramss, buffered: true, splitOn: "PhysicalAddress,MonitorHandler", commandType: CommandType.StoredProcedure);

                // The result comes from the dictionary and not from QueryAsync's return value,
                // which has one entry per row, so A would appear twice in the example above.
                return lookup.Values.ToList();
            }
        }

        public async Task<string> GetLocationNameByPhysicalAddressAsync(string physicalAddress)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@PhysicalAddress", physicalAddress);

            return await DbManager.DataSingleAsync<string>("usp_Select_Machine_Name_By_Physical_Address", paramss);
        }

        public async Task<Machine> GetMachineShortModelByPhysicalAddressAsync(string physicalAddress)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@PhysicalAddress", physicalAddress);

            return await DbManager.DataSingleAsync<Machine>("usp_Select_Machine_ShortModel_By_Physical_Address", paramss);
        }

        public async Task UpdatePhysicalAddressAsync(string oldPhysicalAddress, string newPhysicalAddress)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@OldPhysicalAddress", oldPhysicalAddress);
            paramss.Add("@NewPhysicalAddress", newPhysicalAddress);

            await DbManager.DataUpdateAsync("usp_Update_MachinePhysicalAddress", paramss);
        }

        public void UpdateLastSeenDate(string physicalAddress, DateTime lastSeen)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@PhysicalAddress", physicalAddress);
            paramss.Add("@LastSeen", lastSeen);

            DbManager.DataExec("usp_Update_MachineLastSeenDate", paramss);
        }

        public async Task UpdateIpAddressAsync(string physicalAddress, string ipAddress)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@PhysicalAddress", physicalAddress);
            paramss.Add("@IpAddress", ipAddress);

            await DbManager.DataUpdateAsync("usp_Update_IpAddress", paramss);
        }

        public async Task UpdateAgentVersionAsync(string physicalAddress, string agentVersion)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@PhysicalAddress", physicalAddress);
            paramss.Add("@Version", agentVersion);

            await DbManager.DataUpdateAsync("usp_Update_AgentVersion", paramss);
        }

        public async Task UpdateCategoryAsync(string physicalAddress, int? categoryId)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@PhysicalAddress", physicalAddress);
            // A null categoryId is sent as a database NULL.
            paramss.Add("@CategoryId", categoryId);

            await DbManager.DataUpdateAsync("usp_Update_DeviceCategory", paramss);
        }

        public async Task<bool> IsAndroidMachineAsync(string physicalAddress)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@MachinePhysicalAddress", physicalAddress);

            return await DbManager.DataSingleAsync<bool>("usp_Check_Machine_Is_Android", paramss);
        }

        public IEnumerable<string> SelectUsersRelatedToMachines(List<string> physicalAddresses, bool includeOwner = true)
        {
            var list = new List<string>();

            // Runs one procedure call per address, one after another, and each call opens its own
            // connection. An empty list makes no calls and returns an empty list.
            foreach (var physicalAddress in physicalAddresses)
            {
                var usersList = SelectUsersRelatedToMachine(physicalAddress, includeOwner);

                list.AddRange(usersList);
            }

            // Ids are trimmed before duplicates are removed. For example, " u1", "u1" and "u2"
            // give "u1" and "u2". Null ids stay null and collapse into a single null.
            return list?.Select(userId => userId?.Trim())?.Distinct()?.ToList();
        }

        public IEnumerable<string> SelectUsersRelatedToMachine(string physicalAddress, bool includeOwner = true)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@MachinePhysicalAddress", physicalAddress);
            paramss.Add("@IncludeOwner", includeOwner);

            using (var Connection = new SqlConnection(DbManager.ConnectionString))
            {
                return Connection.Query<string>(sql: "usp_Select_Users_RelatedToMachine", param: paramss, buffered: true, commandType: CommandType.StoredProcedure);
            }
        }

        public async Task<IEnumerable<UserMachineRelation>> SelectUsersMachineAssignmentsByUserAsync(string uid)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@UserId", uid);

            // Shares its procedure with SelectUsersMachineAssignmentsMonitorAsync. Here only
            // @UserId is set, so the relations are selected by user.
            return await DbManager.DataQueryAsync<UserMachineRelation>("usp_Relation_Select_UserMachines", paramss);
        }

        public async Task<IEnumerable<UserMachineRelation>> SelectUsersMachineAssignmentsMonitorAsync(string physicalAddress)
        {
            var paramss = new DynamicParameters();
            paramss.Add("@MachinePhysicalAddress", physicalAddress);

            // Only @MachinePhysicalAddress is set, so the same procedure selects relations by
            // machine.
            return await DbManager.DataQueryAsync<UserMachineRelation>("usp_Relation_Select_UserMachines", paramss);
        }

        public async Task AddUserMachineRelationsAsync(List<UserMachineRelation> relationsToAdd)
        {
            // Relations are added one at a time, in list order. If a call throws, the loop stops
            // there, and the relations already added are not undone here.
            foreach (var item in relationsToAdd)
            {
                await AddUserMachineRelationAsync(item);
            }
        }

        public async Task AddUserMachineRelationAsync(UserMachineRelation relationToAdd)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@UserId", relationToAdd.UserId);
            paramss.Add("@MachinePhysicalAddress", relationToAdd.MachinePhysicalAddress);

            await DbManager.DataExecAsync("usp_Relation_Set_UserMachine", paramss);
        }

        public async Task RemoveUserMachineRelationsAsync(List<UserMachineRelation> relationsToRemove)
        {
            // Works like AddUserMachineRelationsAsync: one call per relation in order, and it
            // stops at the first exception without undoing earlier removals.
            foreach (var item in relationsToRemove)
            {
                await RemoveUserMachineRelationAsync(item);
            }
        }

        public async Task RemoveUserMachineRelationAsync(UserMachineRelation relationToRemove)
        {
            var paramss = new DynamicParameters();

            paramss.Add("@UserId", relationToRemove.UserId);
            paramss.Add("@MachinePhysicalAddress", relationToRemove.MachinePhysicalAddress);

            await DbManager.DataExecAsync("usp_Relation_Remove_UserMachine", paramss);
        }
    }
}
